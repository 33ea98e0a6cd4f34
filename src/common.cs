/*
 * Collects the static helpers shared across the program: locale and charset detection, caption and
 * name formatting, registry reads and writes, resolving settings files and folders, converting
 * setting values in both directions, XML attribute lookup, and carrying table, chart and field
 * renames or removals into each loaded extension. Most shared state lives in AGPVars, which these
 * helpers read (PROJ, TemplateFolder, ExtensionRootFolder) or fill (CodePage, CharSet).
 * LoadRegDefault resolves a setting by trying the GitPath folder, then a registry value, then the
 * InstallPath folder, each folder lookup going through LoadPathName and ProperFolderName. Registry
 * helpers don't throw: failures come back as empty results and, when a project is open, as a
 * message in its ProjErr.
 */
#pragma warning disable 1574, 1587

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using System.Security.Cryptography;
using LibGit2Sharp;

namespace DORLERO
{
    /// <summary>
    /// Holds no instance state; the static fields below are the only data the class keeps itself.
    /// </summary>
    internal static class common
    {

        // Windows Registry keys
        public const string reg_HKLM = "HKLM";
        public static string reg_Section_AdvancedFilters = "";
        /// <summary>
        /// LoadRegValue and SaveRegValue use HKEY_CURRENT_USER for any class string other than
        /// "hklm" in any case, so this value and any unknown one behave alike.
        /// </summary>
        public const string reg_HKCU = "HKCU";
        /// <summary>
        /// Section paths start empty here; the registry helpers take them as the sSection subkey
        /// path, relative to the chosen hive.
        /// </summary>
        public static string reg_Section_Settings = "";
        /// <summary>
        /// The General section is where GitPath, InstallPath, WebPageClassNamePrefix and the
        /// fallback values in LoadRegDefault are read.
        /// </summary>
        public static string reg_Section_Settings_General = "";
        public static string reg_Section_Settings_Project = "";
        public static string reg_Section_Settings_Database = "";
        public static string reg_Section_Settings_Table = "";
        public static string reg_Section_Settings_Chart = "";
        public static string reg_Section_Settings_Field = "";
        public static string reg_Section_Settings_Trendline = "";
        public static string reg_Section_Extensions = "";
        public static string reg_Section_ODBC = "";
        public static string reg_Section_ODBCINST = "";
        public static string reg_ValueKey = "";
        public static string reg_Value = string.Empty;

        // Get locale values
        internal static void GetInfo()
        {
            // Uses the ANSI code page of the current culture, for example 1252, which getCharSet
            // turns into iso-8859-1.
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
            AGPVars.CodePage = ci.TextInfo.ANSICodePage;
            // CharSet is empty when the code page has no mapping in getCharSet, so any code using
            // it must cope with an empty name.
            AGPVars.CharSet = getCharSet(AGPVars.CodePage);
        }

        // Convert ANSI code page to character set
        private static string getCharSet(int cp)
        {
            // Groups related DOS, Mac, ISO and EBCDIC code pages under one ISO or regional charset
            // name; the comment on each case names its page.
            switch (cp)
            {
                case 29001:
                    return @"iso-8859-1"; // OEM Latin Amer.
                case 20106:
                    return @"iso-8859-1"; // German IA5
                case 20277:
                    return @"iso-8859-1"; // Danish IS O646 IA5
                case 1142:
                    return @"iso-8859-1"; // Danish EBCDIC
                case 20278:
                    return @"iso-8859-1"; // Finnish EBCDIC
                case 1143:
                    return @"iso-8859-1"; // Finnish EBCDIC
                case 1147:
                    return @"iso-8859-1"; // France EBCDIC
                case 20273:
                    return @"iso-8859-1"; // German EBCDIC
                case 1141:
                    return @"iso-8859-1"; // German EBCDIC
                case 20871:
                    return @"iso-8859-1"; // Icelandic EBCDIC
                case 1149:
                    return @"iso-8859-1"; // Icelandic EBCDIC
                case 1148:
                    return @"iso-8859-1"; // International EBCDIC
                case 20280:
                    return @"iso-8859-1"; // Italian EBCDIC
                case 1144:
                    return @"iso-8859-1"; // Italian EBCDIC
                case 20284:
                    return @"iso-8859-1"; // Spanish EBCDIC
                case 1145:
                    return @"iso-8859-1"; // Spanish EBCDIC
                case 20285:
                    return @"iso-8859-1"; // UK EBCDIC
                case 1146:
                    return @"iso-8859-1"; // UK EBCDIC
                case 37:
                    return @"iso-8859-1"; // US/Canada EBCDIC
                case 1140:
                    return @"iso-8859-1"; // US/Canada EBCDIC
                case 861:
                    return @"iso-8859-1"; // Icelandic
                case 10079:
                    return @"iso-8859-1"; // Icelandic
                case 20108:
                    return @"iso-8859-1"; // Norwegian
                case 437:
                    return @"iso-8859-1"; // MS-DOS Latin US
                case 20107:
                    return @"iso-8859-1"; // Swedish
                case 20127:
                    return @"iso-8859-1"; // US-ASCII
                case 850:
                    return @"iso-8859-1"; // Western European (DOS)
                case 20105:
                    return @"iso-8859-1"; // IA5
                case 28591:
                    return @"iso-8859-1"; // ISO 8859-1 Latin 1; Western European (ISO)
                case 10000:
                    return @"iso-8859-1"; // MAC Roman; Western European (Mac)
                case 1252:
                    return @"iso-8859-1"; // ANSI Latin 1; Western European (Windows)
                case 852:
                    return @"iso-8859-2"; // Central European (DOS)
                case 28592:
                    return @"iso-8859-2"; // Central Europe (ISO)
                case 10029:
                    return @"iso-8859-2"; // Central Europe (Mac)
                case 1250:
                    return @"iso-8859-2"; // Central Europe (Windows)
                case 870:
                    return @"iso-8859-2"; // ROECE (Latin-2) multiprotocol
                case 28593:
                    return @"iso-8859-3"; // Latin 3 (ISO)
                case 775:
                    return @"iso-8859-4"; // Baltic (DOS)
                case 28594:
                    return @"iso-8859-4"; // Baltic (ISO)
                case 1257:
                    return @"iso-8859-4"; // Baltic (Windows)
                case 866:
                    return @"iso-8859-5"; // Cyrillic (DOS)
                case 28595:
                    return @"iso-8859-5"; // Cyrillic (ISO)
                case 20866:
                    return @"iso-8859-5"; // Cyrillic (KOI8-R);
                case 21866:
                    return @"iso-8859-5"; // Cyrillic (KOI8-U);
                case 10007:
                    return @"iso-8859-5"; // Cyrillic (Mac)
                case 1251:
                    return @"iso-8859-5"; // Cyrillic (Windows);
                case 20880:
                    return @"iso-8859-5"; // Cyrillic EBCDIC
                case 21025:
                    return @"iso-8859-5"; // Cyrillic EBCDIC
                case 1026:
                    return @"iso-8859-5"; // Cyrillic EBCDIC
                case 708:
                    return @"iso-8859-6"; // Arabic (ASMO 708)
                case 720:
                    return @"iso-8859-6"; // Arabic (DOS)
                case 28596:
                    return @"iso-8859-6"; // Arabic (ISO)
                case 10004:
                    return @"iso-8859-6"; // Arabic (Mac)
                case 1256:
                    return @"iso-8859-6"; // Arabic (Windows)
                case 20420:
                    return @"iso-8859-6"; // Arabic EBCDIC
                case 737:
                    return @"iso-8859-7"; // Greek (DOS)
                case 28597:
                    return @"iso-8859-7"; // Greek (ISO)
                case 10006:
                    return @"iso-8859-7"; // Greek (Mac)
                case 1253:
                    return @"iso-8859-7"; // Greek (Windows)
                case 869:
                    return @"iso-8859-7"; // Greek, Modern (DOS)
                case 875:
                    return @"iso-8859-7"; // Greek, Modern (DOS)
                case 20423:
                    return @"iso-8859-7"; // Greek, Modern (DOS)
                case 862:
                    return @"iso-8859-8"; // Hebrew (DOS)
                case 38598:
                    return @"iso-8859-8"; // Hebrew (ISO-Visual)
                case 28598:
                    return @"iso-8859-8"; // Hebrew (ISO-Logical)
                case 10005:
                    return @"iso-8859-8"; // Hebrew (Mac)
                case 1255:
                    return @"iso-8859-8"; // Hebrew (Windows)
                case 20424:
                    return @"iso-8859-8"; // Hebrew EBCDIC
                case 20905:
                    return @"iso-8859-9"; // Turkish
                case 857:
                    return @"iso-8859-9"; // Turkish (DOS)
                case 28599:
                    return @"iso-8859-9"; // Turkish (ISO)
                case 10081:
                    return @"iso-8859-9"; // Turkish (Mac)
                case 1254:
                    return @"iso-8859-9"; // Turkish (Windows)
                case 28605:
                    return @"iso-8859-15"; // Western European (Euro)
                case 51936:
                    return @"gb2312"; // Simplified Chinese (EUC)
                case 936:
                    return @"gb2312"; // Simplified Chinese (GBK)
                case 52936:
                    return @"gb2312"; // Simplified Chinese (HZ)
                case 10008:
                    return @"gb2312"; // Simplified Chinese (Mac)
                case 50935:
                    return @"gb2312"; // Simplified Chinese (ISO 2022)
                case 950:
                    return @"big5"; // Traditional Chinese (Big5)
                case 20000:
                    return @"big5"; // Traditional Chinese (CNS)
                case 20002:
                    return @"big5"; // Traditional Chinese (EACC)
                case 10002:
                    return @"big5"; // Traditional Chinese (Mac)
                case 50937:
                    return @"big5"; // Chinese Traditional (EBCDIC)
                case 50930:
                    return @"shift_jis"; // Japanese (EBCDIC)
                case 20290:
                    return @"shift_jis"; // Japanese (Katakana) Extended
                case 50931:
                    return @"shift_jis"; // Japanese (Latin)
                case 51932:
                    return @"shift_jis"; // Japanese (EUC)
                case 50220:
                    return @"shift_jis"; // Japanese (JIS)
                case 50222:
                    return @"shift_jis"; // Japanese (JIS-Allow 1 byte Kana)
                case 50221:
                    return @"shift_jis"; // Japanese (JIS-Allow 1 byte Kana - SO/SI)
                case 10001:
                    return @"shift_jis"; // Japanese (Mac)
                case 932:
                    return @"shift_jis"; // Japanese (Shift-JIS)
                case 50939:
                    return @"shift_jis"; // Japanese (EBCDIC)
                case 50933:
                    return @"euc-kr"; // Korean (EUC)
                case 20833:
                    return @"euc-kr"; // Korean (EBCDIC)
                case 949:
                    return @"euc-kr"; // Korean
                case 51949:
                    return @"euc-kr"; // Korean (EUC)
                case 50225:
                    return @"euc-kr"; // Korean (ISO)
                case 1361:
                    return @"euc-kr"; // Korean (Johab)
                case 10003:
                    return @"euc-kr"; // Korean (Mac)
                case 20838:
                    return @"windows-874"; // Thai (IBM EBCDIC)
                case 874:
                    return @"windows-874"; // Thai (Windows)
                case 1258:
                    return @"windows-1258"; // Vietnamese (Windows)
                case 1200:
                    return @"utf-16"; // Unicode UTF-16, little endian byte order
                case 1201:
                    return @"utf-16"; // Unicode UTF-16, big endian byte order
                case 65000:
                    return @"utf-7"; // Unicode (UTF-7);
                case 65001:
                    return @"utf-8"; // Unicode (UTF-8);
                case 57006:
                    // These pages return an empty name, the same result as an unmatched page at
                    // the end of the method.
                    return string.Empty; // Oriya
                case 57003:
                    return string.Empty; // Assamese
                case 57002:
                    return string.Empty; // Devanagari
                case 57010:
                    return string.Empty; // Malayalam
                case 57008:
                    return string.Empty; // Kannada
                case 57009:
                    return string.Empty; // Malayalam
                case 57007:
                    return string.Empty; // Gujarati
                case 57011:
                    return string.Empty; // Punjabi
                case 57004:
                    return string.Empty; // Bengali
                case 57005:
                    return string.Empty; // Tamil
            }
            // Any code page not listed, 0 included, also yields an empty string.
            return string.Empty;
        }

        // Convert to caption
        internal static string caption(string str)
        {
            // Trims, turns hyphens and underscores into spaces and collapses runs of spaces before
            // splitting, so Split(' ') yields no empty words. For example, "order_DateID" becomes
            // "order DateID" and then, through GetWords, "order Date ID".
            string ret = str.Trim();
            ret = ret.Replace("-", " ").Replace("_", " ");
            do
            {
                // Each Replace only shortens a run of spaces, so the loop repeats until no double
                // space is left; "a    b" with four spaces needs two passes, going to two spaces
                // and then one.
                if (ret.IndexOf("  ") >= 0) ret = ret.Replace("  ", " ");
            }
            while (!(ret.IndexOf("  ") < 0));
            string[] arWords = ret.Split(' ');
            // GetUpperBound(0) is Length - 1, so every word is passed through GetWords.
            for (int i = 0; i <= arWords.GetUpperBound(0); i++)
            {
                arWords[i] = GetWords(arWords[i]);
            }
            return string.Join(" ", arWords);
        }

        /// <summary>
        /// Inserts a space before each uppercase letter, digit or opening bracket that directly
        /// follows any other character, and leaves runs of such characters together. "orderID"
        /// becomes "order ID", while "ID2" stays "ID2". Letter case is never changed.
        /// </summary>
        private static string GetWords(string str)
        {
            string cCase = @"ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789<([{";
            string c = "";
            StringBuilder sb = new StringBuilder();
            string cPrevCase = "";
            // The loop is 1-based, so the Substring start is i - 1; since i never exceeds Length,
            // Math.Min always gives a length of 1.
            for (int i = 1; i <= str.Length; i++)
            {
                c = str.Substring(i - 1, Math.Min(1, str.Length - (i - 1)));
                if (cCase.IndexOf(c) >= 0)
                {
                    // A space is added only on a change from the "l" state; cPrevCase starts
                    // empty, so the first character never gets one.
                    if (cPrevCase == "l")
                    {
                        sb.Append(" ");
                    }
                    cPrevCase = "s";
                }
                else
                {
                    // Lowercase letters, punctuation and every other character outside cCase count
                    // as "l".
                    cPrevCase = "l";
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        internal static string ProperPathName(string str)
        {
            // Removes every forward slash and space, so "Sales / Q1" becomes "SalesQ1";
            // backslashes and all other characters are kept.
            return str.Replace("/", "").Replace(" ", "");
        }

        internal static void ForceFolder(string sFolderName)
        {
            // An existing folder returns at once; otherwise CreateDirectory also builds any
            // missing parent folders.
            if (Directory.Exists(sFolderName)) return;
            try
            {
                Directory.CreateDirectory(sFolderName);
            }
            catch (Exception ex)
            {
                // Closes the status display before rethrowing, so a failed folder creation doesn't
                // leave it open; the caller still gets the exception.
                AGPVars.STATUS.CloseStatus();
                throw ex;
            }
        }

        /// <summary>
        /// Returns cnt as a whole percentage of cnt_all, capped at 100. A zero total is treated as
        /// 1 to avoid dividing by zero, and cnt above the total is clamped. For example, (3, 4)
        /// gives 75, (5, 4) gives 100, (1, 0) gives 100 and (0, 0) gives 0.
        /// </summary>
        internal static int GetPercent(int cnt, int cnt_all)
        {
            int paddcnt = cnt;
            int paddcnt_all = cnt_all;
            if (paddcnt_all == 0) paddcnt_all = 1;
            if (paddcnt > paddcnt_all) paddcnt = paddcnt_all;
            decimal e = Convert.ToDecimal(paddcnt) / paddcnt_all;
            // Convert.ToInt32 on a decimal rounds to the nearest integer with ties going to even,
            // so (1, 8) gives 12.5 and then 12.
            return Convert.ToInt32(e * 100);
        }

        internal static string ConvertDateTime(DateTime dt)
        {
            // DateTime.ToString() uses the current culture's default format, so the text differs
            // between machines with different regional settings.
            return dt.ToString();
        }

        internal static string ZeroPad(int m, int t)
        {
            // Left-pads the decimal text of m with zeros to width t; text already t or more
            // characters long comes back unchanged. For example, (7, 3) gives "007" and (1234, 3)
            // gives "1234".
            return m.ToString().Length >= t ? m.ToString() : new string('0', t - m.ToString().Length) + m.ToString();
        }

        internal static string SortKey(string sKey)
        {
            // Null or empty keys are returned as they are.
            if (string.IsNullOrEmpty(sKey)) return sKey;
            // Treats the key as CRLF-separated lines and sorts them with the default
            // culture-sensitive string comparison, so "b\r\na" becomes "a\r\nb". Lines separated
            // only by a bare LF stay inside one element and are not reordered.
            string[] arr = sKey.Split(new string[] {"\r\n"}, StringSplitOptions.None);
            Array.Sort(arr);
            return string.Join("\r\n", arr);
        }

        // Get Web Page Class Name Prefix
        public static string WebPageClassNamePrefix()
        {
            // Get Web Page Class Name Prefix in current version load
            string v = WebPageClassVersion(AGPVars.ProductMajorVersion);
            // A value stored under the General section overrides the built-in prefix; only an
            // empty or missing value falls back.
            string s = DORLERO.common.LoadRegValue(common.reg_HKCU, common.reg_Section_Settings_General, "WebPageClassNamePrefix");
            // The fallback joins a fixed literal, the version text from WebPageClassVersion and an
            // underscore; with ProductMajorVersion "13" the middle part is "2016".
            if (string.IsNullOrEmpty(s)) s = "AspNetReportMaker" + v + "_";
            return s;
        }

        // Get Web Page Class Name Prefix in exact version
        public static string CompatWebPageClassNamePrefix(string sProductName, string sVersion)
        {
            // v is only used for the fallback prefix; the registry probe below uses the raw
            // sVersion.
            string v = WebPageClassVersion(sVersion);
            string s = string.Empty;
            int i;
            // Probes minor versions 3 down to 0 under
            // HKCU\Software\<sProductName>\<sVersion>.<minor>\Settings\General and keeps the first
            // non-empty value, so the highest minor version that has one wins. With sVersion "13"
            // it tries 13.3, 13.2, 13.1 and 13.0.
            for (i = 3; i >= 0; i--)
            {
                string rs = "Software\\" + sProductName + "\\" + sVersion + "." + i + "\\Settings\\General";
                s = DORLERO.common.LoadRegValue(DORLERO.common.reg_HKCU, rs, "WebPageClassNamePrefix");
                if (!string.IsNullOrEmpty(s)) break;
            }
            // When no minor version holds a value, the same fallback as in WebPageClassNamePrefix
            // applies.
            if (string.IsNullOrEmpty(s)) s = "AspNetReportMaker" + v + "_";
            return s;
        }

        // Get Web Page Class Name Prefix version
        private static string WebPageClassVersion(string v)
        {
            // Version numbers of 13 or more become a year by adding 2003, so "13" gives "2016" and
            // "15" gives "2018". Anything lower or non-numeric comes back unchanged, because
            // TryParse leaves iVer at 0.
            int iVer = 0;
            Int32.TryParse(v, out iVer);
            if (iVer >= 13) return Convert.ToString(iVer + (2016 - 13));
            return v;
        }

        // GIT FEATURE CODE
        // Check if Git settings source to use
        internal static bool UseGitSource()
        {
            // Any non-empty GitPath setting counts, whether or not the folder exists; whether a
            // file or folder exists is checked later, per name, in LoadPathName.
            string path = DORLERO.common.GetGitPath();
            return !string.IsNullOrEmpty(path);
        }
        // Get Git folder path
        internal static string GetGitPath()
        {
            return DORLERO.common.LoadRegValue(common.reg_HKCU, common.reg_Section_Settings_General, "GitPath");
        }
        // END GIT FEATURE CODE

        // Get Install folder path
        internal static string GetInstallPath() {
            // Returns empty when InstallPath is unset or the registry read fails.
            return DORLERO.common.LoadRegValue(common.reg_HKCU, common.reg_Section_Settings_General, "InstallPath");
        }

        // Load default settings
        internal static string LoadRegDefault(string sName)
        {
            string s = string.Empty;
            string p = string.Empty;
            // Check Git source path first
            string gpath = DORLERO.common.LoadRegValue(common.reg_HKCU, common.reg_Section_Settings_General, "GitPath"); // Git source path
            // The GitPath folder comes first: if the named file or folder exists there, it is
            // returned without reading the registry value for sName.
            if (!string.IsNullOrEmpty(gpath)) {
                // LoadPathName returns empty both for a missing file and for a name it doesn't
                // handle, so names outside its list always fall through to the registry value.
                s = DORLERO.common.LoadPathName(gpath, sName);
                if (!string.IsNullOrEmpty(s)) return s;
            }
            // Second source: a value stored directly under sName in the General section.
            s = DORLERO.common.LoadRegValue(common.reg_HKCU, common.reg_Section_Settings_General, sName);
            // Fall back to install path
            if (string.IsNullOrEmpty(s)) {
                // The InstallPath folder is tried only when that value is empty; a non-empty
                // registry value is returned even if the path it names doesn't exist.
                p = DORLERO.common.LoadRegValue(common.reg_HKCU, common.reg_Section_Settings_General, "InstallPath");
                if (!string.IsNullOrEmpty(p)) {
                    s = DORLERO.common.LoadPathName(p, sName);
                    if (!string.IsNullOrEmpty(s)) return s;
                }
            }
            // Can still be empty when all three sources fail.
            return s;
        }

        internal static string LoadPathName(string sPath, string sName)
        {
            string s = "";
            // Matches sName case-insensitively, builds a fixed relative location under sPath, and
            // returns it only if that file or folder exists. For example, sPath "D:/tools" with
            // "ConfigFile" gives "D:\tools\src\settings.xml" when that file is present.
            switch (sName.ToLowerInvariant())
            {
                case "platformfile":
                    // File entries are checked with File.Exists and folder entries with
                    // Directory.Exists, so a folder named like an expected file doesn't count.
                    s = common.ProperFolderName(sPath) + "src\\platforms.xml";
                    if (!File.Exists(s)) s = string.Empty;
                    break;
                case "configfile":
                    s = common.ProperFolderName(sPath) + "src\\settings.xml";
                    if (!File.Exists(s)) s = string.Empty;
                    break;
                case "codebase":
                    s = common.ProperFolderName(sPath) + "src\\aspxrptcodebase.xml";
                    if (!File.Exists(s)) s = string.Empty;
                    break;
                case "keyword":
                    s = common.ProperFolderName(sPath) + "src\\keyword.xml";
                    if (!File.Exists(s)) s = string.Empty;
                    break;
                case "languagefolder":
                    // Folder results have no trailing backslash, so a separator is needed before a
                    // file name is appended.
                    s = common.ProperFolderName(sPath) + "languages";
                    if (!Directory.Exists(s)) s = string.Empty;
                    break;
                case "localefolder":
                    s = common.ProperFolderName(sPath) + "locales";
                    if (!Directory.Exists(s)) s = string.Empty;
                    break;
                case "themefolder":
                    s = common.ProperFolderName(sPath) + "themes";
                    if (!Directory.Exists(s)) s = string.Empty;
                    break;
                case "customviewtagsfolder":
                    s = common.ProperFolderName(sPath) + "customviewtags";
                    if (!Directory.Exists(s)) s = string.Empty;
                    break;
                case "customedittagsfolder":
                    s = common.ProperFolderName(sPath) + "customedittags";
                    if (!Directory.Exists(s)) s = string.Empty;
                    break;
                case "extensionfolder":
                    s = common.ProperFolderName(sPath) + "extensions";
                    if (!Directory.Exists(s)) s = string.Empty;
                    break;
                case "extensionfolder2":    // Compatible version
                    // extensionfolder2 resolves to the src folder itself, the same folder that
                    // holds the XML files above.
                    s = common.ProperFolderName(sPath) + "src";
                    if (!Directory.Exists(s)) s = string.Empty;
                    break;
                case "template":
                    s = common.ProperFolderName(sPath) + "template";
                    if (!Directory.Exists(s)) s = string.Empty;
                    break;
                case "syscode":
                    s = common.ProperFolderName(sPath) + "syscode";
                    if (!Directory.Exists(s)) s = string.Empty;
                    break;
                case "usercode":
                    s = common.ProperFolderName(sPath) + "src\\usercode.js";
                    if (!File.Exists(s)) s = string.Empty;
                    break;
            }
            // Names not listed leave s empty.
            return s;
        }

        // Load Windows Registry string value
        internal static string LoadRegValue(string sClass, string sSection, string sKey)
        {
            try
            {
                RegistryKey rk = null;
                // Only "hklm", in any case, selects HKEY_LOCAL_MACHINE; every other class string,
                // "HKCU" included, reads HKEY_CURRENT_USER.
                if (sClass.ToLowerInvariant() == "hklm") // Check HKEY_LOCAL_MACHINE
                    rk = Registry.LocalMachine;
                else // Default to check HKEY_CURRENT_USER
                    rk = Registry.CurrentUser;
                // Opens the section read-only; a missing section returns empty instead of
                // throwing.
                rk = rk.OpenSubKey(sSection);
                if (rk == null) return string.Empty;
                // A missing value also yields empty, through the default argument; non-string
                // values such as DWORDs come back as their ToString text.
                object o = rk.GetValue(sKey, string.Empty);
                rk.Close();
                return o != null ? o.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                // Errors set the project's ProjErr text, and only when a project is loaded; the
                // caller just sees an empty string, the same as for an unset value.
                if (AGPVars.PROJ != null) AGPVars.PROJ.ProjErr = "Load registry " + sClass + "\\" + sSection + "\\" + sKey + " error: " + ex.Message;
                return string.Empty;
            }
        }

        // Save Windows Registry string value
        internal static void SaveRegValue(string sClass, string sSection, string sKey, RegistryValueKind type, object val)
        {
            try
            {
                RegistryKey rk = null;
                if (sClass.ToLowerInvariant() == "hklm") // Check HKEY_LOCAL_MACHINE
                    rk = Registry.LocalMachine;
                else // Default to check HKEY_CURRENT_USER
                    rk = Registry.CurrentUser;
                // Opens the existing section for writing without creating it; if the section is
                // missing, OpenSubKey returns null and the exception from SetValue lands in the
                // catch below.
                rk = rk.OpenSubKey(sSection, true);
                object v = val;
                // A bool saved with the String kind is written as "True" or "False"; any other
                // value is passed through as is and must already fit the given kind.
                if (type == RegistryValueKind.String && val is bool)
                    v = (bool)val ? "True" : "False";
                rk.SetValue(sKey, v, type);
                rk.Close();
            }
            catch (Exception ex)
            {
                // Failures only set ProjErr when a project is loaded; nothing is returned or
                // thrown.
                if (AGPVars.PROJ != null) AGPVars.PROJ.ProjErr = "Save registry " + sClass + "\\" + sSection + "\\" + sKey + " error: " + ex.Message;
            }
        }

        // Convert type
        internal static string cType(string t) {
            // Normalizes a type name to its capitalized form, case-insensitively; unknown names
            // such as "date" become "String".
            switch (t.ToLowerInvariant()) {
                case "boolean":
                    return "Boolean";
                case "integer":
                    return "Integer";
                case "long":
                    return "Long";
                case "single":
                    return "Single";
                case "double":
                    return "Double";
                case "string":
                    return "String";
                default:
                    return "String";
            }
        }

        // Convert from .NET
        internal static object ConvertData(object v, string t) {
            try {
                // Converts a value by type name: booleans become the strings "1" or "0", numbers
                // are converted to the named type, and null gives a default. If conversion throws,
                // the original value is returned, so ConvertData("abc", "integer") gives "abc".
                switch (t.ToLowerInvariant()) {
                    case "boolean":
                        // A null boolean maps to "0", the same as false.
                        if (v == null) return "0";
                        return Convert.ToBoolean(v) ? "1" : "0";
                    case "integer":
                        if (v == null) return 0;
                        return Convert.ToInt32(v);
                    case "long":
                        if (v == null) return 0;
                        return Convert.ToInt64(v);
                    case "single":
                        // The null default for single and double is the boxed int 0, not a float
                        // or double zero.
                        if (v == null) return 0;
                        return Convert.ToSingle(v);
                    case "double":
                        if (v == null) return 0;
                        return Convert.ToDouble(v);
                    case "string":
                        if (v == null) return String.Empty;
                        return Convert.ToString(v);
                    default:
                        // Unknown type names pass the value through untouched.
                        return v;
                }
            } catch (Exception) {
                return v;
            }
        } // convert .NET type to Variant

        // Language string type to Windows type
        internal static string getTypeName(string fullname) {
            // Maps a CLR full type name, matched case-insensitively, to the names cType uses;
            // Int16 and Int32 both give "Integer", and any other type, such as System.Decimal,
            // gives an empty string.
            switch (fullname.ToLowerInvariant()) {
                case "system.boolean": // boolean
                    return "Boolean";
                case "system.int16": // short
                    return "Integer";
                case "system.int32": // int
                    return "Integer";
                case "system.int64": // long
                    return "Long";
                case "system.single": // float
                    return "Single";
                case "system.double": // double
                    return "Double";
                case "system.string": // string
                    return "String";
                default:
                    return "";
            }
        }

        // Convert type prior to save
        internal static object cData(object v, string t) {
            // Converts a value into the named type before saving. For booleans, only the strings
            // "1" and "true" in any case are true, so "yes" or "0" give false; non-string values
            // go through Convert.ToBoolean.
            try {
                switch (t.ToLowerInvariant()) {
                    case "boolean":
                        if (v is string) {
                            return (Convert.ToString(v) == "1" || Convert.ToString(v)?.ToLowerInvariant() == "true");
                        } else {
                            return Convert.ToBoolean(v);
                        }
                    case "integer":
                        return Convert.ToInt32(v);
                    case "long":
                        return Convert.ToInt64(v);
                    case "single":
                        return Convert.ToSingle(v);
                    case "double":
                        return Convert.ToDouble(v);
                    case "string":
                        // Strings are trimmed and lose any matching outer quotes through NoQuote,
                        // so a quoted abc is stored as plain abc.
                        return NoQuote(Convert.ToString(v));
                    default:
                        return v;
                }
            } catch (Exception) {
                // On a failed conversion the value is kept as it came in, so the saved value may
                // not have the named type.
                return v;
            }
        }

        // Convert type after open
        internal static object cData2(object v, string t) {
            try {
                // The reverse direction, used after opening: booleans become the strings "1" or
                // "0" instead of bool, using the same "1"/"true" rule for strings. There is no
                // "string" case, so strings pass through without the quote stripping that cData
                // applies.
                switch (t.ToLowerInvariant()) {
                    case "boolean":
                        if (v is string) {
                            return (Convert.ToString(v) == "1" || Convert.ToString(v)?.ToLowerInvariant() == "true") ? "1" : "0";
                        } else {
                            return Convert.ToBoolean(v) ? "1" : "0";
                        }
                    case "integer":
                        return Convert.ToInt32(v);
                    case "long":
                        return Convert.ToInt64(v);
                    case "single":
                        return Convert.ToSingle(v);
                    case "double":
                        return Convert.ToDouble(v);
                    default:
                        return v;
                }
            } catch (Exception) {
                // Failed conversions also return the input unchanged.
                return v;
            }
        }

        internal static string NoQuote(string str)
        {
            // Trims the text, then repeatedly removes one matching outer pair of double or single
            // quotes and trims again. A double-quoted value holding a single-quoted abc with
            // spaces around it loses both pairs and the spaces and ends as abc. A double quote at
            // one end and a single quote at the other are left alone.
            string s = str.Trim();
            bool bDone = false;
            while (!bDone)
            {
                bDone = true;
                // Requiring a length above 1 keeps a lone quote character from counting as both
                // the opening and the closing quote.
                if (s.Length > 1)
                {
                    if ((s.StartsWith("\"") && s.EndsWith("\"")) ||
                        (s.StartsWith("'") && s.EndsWith("'")))
                    {
                        s = s.Substring(1, s.Length - 2).Trim();
                        bDone = false;
                    }
                }
            }
            return s;
        }

        // Get MD5 hash value
        internal static string GetMD5Hash(string sValue)
        {
            // Create a new instance of the MD5CryptoServiceProvider object.
            MD5 md5Hasher = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(sValue));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // x2 writes each byte as two lowercase hex digits with a leading zero, so 10
                // becomes 0a and the 16-byte MD5 hash always gives 32 characters. Because the
                // input is encoded as ASCII, characters outside that range are replaced before
                // hashing.
                sBuilder.Append(data[i].ToString("x2"));
            }
            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        // Gets path
        internal static string GetFilePath(string sPath)
        {   
            // Returns the folder part without a trailing separator, so C:\a\b.txt gives C:\a; a
            // bare file name gives an empty string.
            return Path.GetDirectoryName(sPath);
        }

        // Gets file name
        internal static string GetFileName(string sPath)
        {   
            return Path.GetFileName(sPath);
        }

        // Gets file name without file extension
        internal static string GetFileNameWithoutExtension(string sPath)
        {
            // Only the last extension is removed, so report.tar.gz gives report.tar.
            return Path.GetFileNameWithoutExtension(sPath);
        }

        // Gets file extension
        internal static string GetFileExtension(string sPath)
        {   
            string ext = Path.GetExtension(sPath);
            // GetExtension includes the dot, which is dropped here: report.xml gives xml, and a
            // path without an extension gives an empty string.
            if (ext.StartsWith(".")) ext = ext.Substring(1);
            return ext;
        }

        // Get current template folder
        internal static string GetCurrentTemplateFolder(string ExtensionName)
        {
            // A named extension looks for its template under ExtensionRootFolder\ExtensionName;
            // otherwise the main TemplateFolder is used. In both cases GetTemplateRoot decides the
            // actual root.
            if (!string.IsNullOrEmpty(ExtensionName))
                return GetTemplateRoot(common.ProperFolderName(AGPVars.ExtensionRootFolder) + ExtensionName);
            return GetTemplateRoot(AGPVars.TemplateFolder);
        }

        internal static string GetTemplateRoot(string TemplateFolder)
        {
            // Walks down from TemplateFolder until it finds a folder that contains control.xml,
            // moving on only while a level has exactly one subfolder. If T lacks control.xml but
            // holds only T\v1, which has it, the result is T\v1.
            string templatePath = TemplateFolder;
            if (Directory.Exists(templatePath))
            {
                while (!File.Exists(templatePath + @"\control.xml"))
                {
                    string[] arSubFolders = Directory.GetDirectories(templatePath);
                    // With no subfolder, or with several, there is no single path to follow, so
                    // the search stops with an empty result.
                    if (arSubFolders.Length == 1)
                    {
                        templatePath = arSubFolders[0];
                    }
                    else
                    {
                        templatePath = string.Empty;
                        break;
                    }
                }
            }
            else
            {
                // A folder that doesn't exist also gives an empty string.
                templatePath = string.Empty;
            }
            return templatePath;
        }

        internal static string ProperFolderName(string sFolder)
        {
            // Trims the text, turns forward slashes into backslashes and adds a trailing backslash
            // if there isn't one, so " C:/a " becomes "C:\a\". Blank input gives an empty string
            // rather than a lone backslash.
            string s = sFolder.Trim();
            if (!string.IsNullOrEmpty(s))
            {
                s = s.Replace("/", "\\");
                if (!s.EndsWith("\\")) s += "\\";
            }
            return s;
        }

        internal static string GetNodeAtt(XmlNode node, string Name)
        {
            if (node != null)
            {
                // GetNamedItem matches the attribute name case-sensitively, unlike the cond lookup
                // in LoadNodeCondition; a null node or a missing attribute gives an empty string.
                XmlNode anode = node.Attributes.GetNamedItem(Name);
                if (anode != null)
                {
                    return anode.Value;
                }
            }
            return string.Empty;
        }

        internal static string LoadNodeCondition(XmlNode node)
        {
            if (node != null)
            {
                // Scans every attribute and returns the first whose name is cond in any case, such
                // as COND or Cond; no match, or a null node, gives empty.
                foreach (XmlAttribute attrib in node.Attributes)
                {
                    if (attrib.Name.ToLowerInvariant() == "cond")
                    {
                        return attrib.Value;
                    }
                }
            }
            return string.Empty;
        }

        internal static void RenameTableInExtensions(string sOldName, string sNewName)
        {
            // Carries a table rename into each extension of the current project, but only
            // extensions whose own table list holds the old name are changed.
            foreach (AGPExtension extn in AGPVars.PROJ._Extensions)
            {
                if (extn.PROJ.DB.TableExist(sOldName))
                    extn.PROJ.DB.ChangeTable(sOldName, sNewName);
            }
        }

        internal static void RemoveTableFromExtensions(string sTableName)
        {
            // Same pattern for deletion: each extension that holds the table drops it.
            foreach (AGPExtension extn in AGPVars.PROJ._Extensions)
            {
                if (extn.PROJ.DB.TableExist(sTableName))
                    extn.PROJ.DB.DeleteTable(sTableName);
            }
        }

        internal static void RenameChartInExtensions(string sTableName, string sOldName, string sNewName)
        {
            // Chart changes are scoped to a table: the extension's table is looked up by name
            // first, and extensions without that table are skipped before the chart check.
            foreach (AGPExtension extn in AGPVars.PROJ._Extensions)
            {
                AGPExtTable tbl = extn.PROJ.DB.TableItem(sTableName);
                if (tbl != null)
                {
                    if (tbl.ChartExist(sOldName))
                        tbl.ChangeChart(sOldName, sNewName);
                }
            }
        }

        internal static void RemoveChartFromExtensions(string sTableName, string sChartName)
        {
            // Removes the chart only from extensions that have both the table and a chart of that
            // name.
            foreach (AGPExtension extn in AGPVars.PROJ._Extensions)
            {
                AGPExtTable tbl = extn.PROJ.DB.TableItem(sTableName);
                if (tbl != null)
                {
                    if (tbl.ChartExist(sChartName))
                        tbl.DeleteChart(sChartName);
                }
            }
        }

        internal static void RenameFieldInExtensions(string sTableName, string sOldName, string sNewName)
        {
            // Field renames follow the same table-then-field checks as charts.
            foreach (AGPExtension extn in AGPVars.PROJ._Extensions)
            {
                AGPExtTable tbl = extn.PROJ.DB.TableItem(sTableName);
                if (tbl != null)
                {
                    if (tbl.FieldExist(sOldName))
                        tbl.ChangeField(sOldName, sNewName);
                }
            }
        }

        internal static void RemoveFieldFromExtensions(string sTableName, string sFieldName)
        {
            // Removes the field only from extensions whose copy of the table has it.
            foreach (AGPExtension extn in AGPVars.PROJ._Extensions)
            {
                AGPExtTable tbl = extn.PROJ.DB.TableItem(sTableName);
                if (tbl != null)
                {
                    if (tbl.FieldExist(sFieldName))
                        tbl.DeleteField(sFieldName);
                }
            }
        }

        internal static void RemoveTableFromCustomScripts(string sTableName)
        {
            // FindAll returns a separate list, so DeleteScript can change CustomScripts while the
            // loop walks the copy. Both the "Table" code type and the table name must match
            // exactly, including case.
            List<AGPCustomScript> scr = AGPVars.PROJ.CustomScripts.FindAll(s => s.ScriptCodeType == "Table" && s.ScriptL1Key == sTableName);
            // Each script is deleted by its full key: type, code type, name, language, control ID
            // and both level keys.
            foreach (AGPCustomScript s in scr)
                AGPVars.PROJ.DeleteScript(s.ScriptType, s.ScriptCodeType, s.ScriptName, s.ScriptLanguage, s.ScriptCtrlID, s.ScriptL1Key, s.ScriptL2Key);
        }

        internal static string LoadFile(string FilePath)
        {
            // Reads the whole file as text, decoding it as UTF-8 unless a byte-order mark names
            // another encoding; the reader is disposed even if reading throws.
            using (StreamReader sr = new StreamReader(FilePath, Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        // Get field type name from field data type integer
        // adVarNumeric, adVarWChar, and adWChar in ADO were mapped to new data types adNumeric, adWVarChar, and adWChar in OLE DB for consistency.
        internal static string GetFldTypeName(int iFldType, int iPrecision)
        {
            // Maps an ADO data type code from AGPVars.DataTypeEnum to an upper-case type name;
            // several codes share a name, such as adDate and adDBDate both giving DATE, and
            // adDBTime and adDBTime2 both giving TIME.
            switch (iFldType) {
                case (int)AGPVars.DataTypeEnum.adBigInt:
                    return "BIGINT";
                case (int)AGPVars.DataTypeEnum.adBoolean:
                    return "BOOLEAN";
                case (int)AGPVars.DataTypeEnum.adCurrency:
                    return "CURRENCY";
                case (int)AGPVars.DataTypeEnum.adDecimal:
                    return "DECIMAL";
                case (int)AGPVars.DataTypeEnum.adDouble:
                    return "DOUBLE";
                case (int)AGPVars.DataTypeEnum.adInteger:
                    return "INTEGER";
                case (int)AGPVars.DataTypeEnum.adNumeric:
                    return "NUMERIC";
                case (int)AGPVars.DataTypeEnum.adSingle:
                    return "SINGLE";
                case (int)AGPVars.DataTypeEnum.adSmallInt:
                    return "SMALLINT";
                case (int)AGPVars.DataTypeEnum.adTinyInt:
                    return "TINYINT";
                case (int)AGPVars.DataTypeEnum.adUnsignedBigInt:
                    return "UNSIGNEDBIGINT";
                case (int)AGPVars.DataTypeEnum.adUnsignedInt:
                    return "UNSIGNEDINT";
                case (int)AGPVars.DataTypeEnum.adUnsignedSmallInt:
                    return "UNSIGNEDSMALLINT";
                case (int)AGPVars.DataTypeEnum.adUnsignedTinyInt:
                    return "UNSIGNEDTINYINT";
                case (int)AGPVars.DataTypeEnum.adVarNumeric:
                    return "VARNUMERIC";
                case (int)AGPVars.DataTypeEnum.adBSTR:
                    return "BSTR";
                case (int)AGPVars.DataTypeEnum.adChar:
                    return "CHAR";
                case (int)AGPVars.DataTypeEnum.adDate:
                    return "DATE";
                case (int)AGPVars.DataTypeEnum.adDBDate:
                    return "DATE";
                case (int)AGPVars.DataTypeEnum.adDBTime:
                    return "TIME";
                case (int)AGPVars.DataTypeEnum.adDBTimeStamp:
                    // Timestamps are told apart by precision: 16 gives SMALLDATETIME, 23 gives
                    // DATETIME, 27 gives DATETIME2, and any other precision gives TIMESTAMP.
                    if (iPrecision == 16)
                        return "SMALLDATETIME";
                    else if (iPrecision == 23)
                        return "DATETIME";
                    else if (iPrecision == 27)
                        return "DATETIME2";
                    else
                        return "TIMESTAMP";
                case (int)AGPVars.DataTypeEnum.adLongVarChar:
                    return "LONGVARCHAR";
                case (int)AGPVars.DataTypeEnum.adLongVarWChar:
                    return "LONGVARWCHAR";
                case (int)AGPVars.DataTypeEnum.adVarChar:
                    return "VARCHAR";
                case (int)AGPVars.DataTypeEnum.adVarWChar:
                    return "VARWCHAR";
                case (int)AGPVars.DataTypeEnum.adWChar:
                    return "WCHAR";
                case (int)AGPVars.DataTypeEnum.adGUID:
                    return "GUID";
                case (int)AGPVars.DataTypeEnum.adLongVarBinary:
                    return "LONGVARBINARY";
                case (int)AGPVars.DataTypeEnum.adVarBinary:
                    return "VARBINARY";
                case 141:
                    return "XML";
                case (int)AGPVars.DataTypeEnum.adDBTime2:
                    return "TIME";
                case (int)AGPVars.DataTypeEnum.adDBTimeStampOffset:
                    return "DATETIMEOFFSET";
             }
             // Codes not matched above give an empty string.
             return string.Empty;
        }

        // Convert Report Security Default data for backward compatibility
        internal static string ReportSecDefault(string s)
        {
            string[] arValues = null;
            // Entries are separated by semicolons and the values in an entry by commas. Null input
            // is treated as empty and returns an empty string.
            string[] arEntries = (s ?? "").Split(';');
            for (int i = 0; i <= arEntries.GetUpperBound(0); i++) {
                arValues = (arEntries[i] ?? "").Split(',');
                // Only entries with at least three values are changed; their third value is
                // reduced to its bit with value 8, so "a,b,13;c" becomes "a,b,8;c" and "a,b,7"
                // becomes "a,b,0".
                if (arValues.GetUpperBound(0) >= 2) {
                    // The value is parsed as a double in the current culture and rounded to an
                    // integer before masking, so 12.6 becomes 13 and then 8. A non-numeric third
                    // value makes double.Parse throw, and nothing here catches it.
                    arValues[2] = (Convert.ToInt32(double.Parse(arValues[2])) & 8).ToString();
                }
                // Entries with fewer than three values are rejoined unchanged, so the count and
                // order of entries are kept.
                arEntries[i] = string.Join(",", arValues);
            }
            return String.Join(";", arEntries);
        }

    } // End common class
}
