/*
 * Holds the program-wide static state: the shared status and schema-engine objects, the current
 * project, the dirty flag, product identity and version strings, folder and file paths, run flags
 * and counters, and lists of property names that are skipped when settings are copied between
 * databases, tables, fields and charts. All of it is static, so a value set by one caller is seen
 * by every other one. The helper functions classify ADO type codes into ControlType classes and
 * map a database type name to a DBMS enum value and its identifier quote (QuoteChr goes through
 * DBMSType). Other helpers build quoted names, variable names and JavaScript string literals;
 * ContentString relies on JsEncode2.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DORLERO
{
	// Field type classes returned by AGPVars.GetFieldType
	public static class ControlType
	{
		/// <summary>
		/// These are plain int constants, not an enum, because GetFieldType returns an int; Other
		/// (0) is also what it returns for any code it does not list.
		/// </summary>
		public const int Other = 0;
		public const int Num = 1;
		public const int Date = 2;
		public const int Str = 3;
		public const int Bool = 4;
		public const int Blob = 5;
		public const int Guid = 6;
	}

	public static class AGPVars
	{
		#region "Shared objects"
		// Created here, before any project (AGPProject's constructor calls STATUS.GetGUID())
		public static ewUtils.StatusForm STATUS = new ewUtils.StatusForm();
		/// <summary>
		/// A single schema-engine instance is created once, when the type is initialised, and is
		/// shared by every caller.
		/// </summary>
		public static ewsqlx2.ewSQL EWSQL = new ewsqlx2.ewSQL();
		/// <summary>
		/// Stays null until a project is assigned, so any code that reads it before then gets null.
		/// </summary>
		public static AGPProject PROJ = null;
		/// <summary>
		/// Setters such as AGPTrendline.TrendName set this on every assignment, even when the new
		/// value equals the old one.
		/// </summary>
		public static bool IsDirty = false;
		#endregion

		#region "Product"
		// Set in the AGP constructor
		public static string ProductName = string.Empty;
		public static string ProductDispName = string.Empty;
		public static string ProductCode = string.Empty;
		public static string ProjectType = string.Empty;
		public static string ProjectExt = string.Empty;
		public static string ProductMetaVersion = string.Empty;
		public static string ProductMajorVersion = string.Empty;
		public static string ProductMinorVersion = string.Empty;
		public static string ProductRevisionVersion = string.Empty;
		public static string ProjectFileVersion = string.Empty;
		public static string TemplateVersion = string.Empty;
		public static string SystemObjectName = string.Empty;
		public static string StringBuilderName = string.Empty;

		// "major.minor", as compared with project and template versions
		public static string ProductVersion
		{
			// Plain concatenation: major "12" and minor "4" give "12.4"; with both empty the
			// result is ".".
			get { return ProductMajorVersion + "." + ProductMinorVersion; }
		}
		// "major.minor.revision"
		public static string ProductFullVersion
		{
			get { return ProductVersion + "." + ProductRevisionVersion; }
		}
		// "meta.minor.revision", the major version when there is no meta version
		public static string ProductFullMetaVersion
		{
			// Meta "" with major "12", minor "4" and revision "1" gives "12.4.1"; meta "X" with
			// the same parts gives "X.4.1".
			get { return (string.IsNullOrEmpty(ProductMetaVersion) ? ProductMajorVersion : ProductMetaVersion) + "." + ProductMinorVersion + "." + ProductRevisionVersion; }
		}
		#endregion

		#region "Folders and files"
		public static string PersonalFolder = string.Empty;
		public static string RootFolder = string.Empty;
		public static string BackupFolder = string.Empty;
		public static string ReportFolder = string.Empty;
		public static string TemplateRootFolder = string.Empty;
		public static string TemplateFolder = string.Empty;
		public static string ExtensionRootFolder = string.Empty;
		public static string LanguageFolder = string.Empty;
		public static string CurrentFolder = string.Empty;
		public static string ProjectFileName = string.Empty;
		public static string SyscodeFileName = string.Empty;
		public static string SyscodeFile = string.Empty;
		public static string ExtensionName = string.Empty;
		#endregion

		#region "Flags and counters"
		public static int CodePage = 0;
		public static string CharSet = string.Empty;
		/// <summary>
		/// Starts as dbmsOther, the same value DBMSType returns for an unknown or empty type name.
		/// </summary>
		public static int CurrentDBMSType = (int)AGPTables.DBMSTypeEnum.dbmsOther;
		public static string SyncType = string.Empty; // "TABLE", "ALL" or empty
		public static bool GenAllFiles = false;
		public static bool LoadExtensionException = false;
		public static List<AGPProject.AGProperty> Properties_Loaded = new List<AGPProject.AGProperty>();
		public static int gen_count = 0;
		public static int gen_count_all = 0;
		public static bool p_bKeep = false;
		public static bool p_UserKeep = false;
		public static int p_projerrcode = 0;
		public static string p_projver_ext = string.Empty;
		public static string p_projtrace = string.Empty;
		public static string p_sOverwriteAll = string.Empty;
		#endregion

		#region "Exception lists"
		// Properties not copied from a loaded database onto a link database
		public static readonly List<string> LinkDbCopyExceptionList = new List<string>
		{
			"DBID", "DBSeq", "DBVar", "DBLinkTableList", "DBLoadSchema"
		};
		// Properties not copied from one table to another
		public static readonly List<string> TableSyncExceptionList = new List<string>
		{
			"TblName", "TblVar", "TblSeq", "TblKey", "TblType", "TblSchema", "TblLoaded", "TblCustomSQL",
			"TblCustomError", "TblSync", "TblSyncMessage", "TblRptSrc", "LinkDBID", "LinkTableName", "LinkTableType"
		};
		// Properties not copied from one field to another (schema and identity)
		public static readonly List<string> FieldSyncExceptionList = new List<string>
		{
			"FldName", "FldVar", "FldSeq", "Key", "FldAlias", "FldSourceName", "FldSourceTable", "FldSourceField",
			"FldType", "FldTypeName", "NativeDataType", "FldSQL", "FldIsCustom", "FldSupport", "FldSize",
			"FldUniqueIdx", "FldZeroLen", "FldReq", "FldIsPrimaryKey", "FldAutoIncrement", "FldAttribute",
			"FldQuoteS", "FldQuoteE", "FldSync", "FldSyncMessage"
		};
		// Properties not copied from one chart to another
		public static readonly List<string> ChartSyncExceptionList = new List<string>
		{
			"ChartName", "ChartSeq", "ChartVar"
		};
		#endregion

		#region "Enums"
		// ADO data types (ADODB.DataTypeEnum)
		public enum DataTypeEnum
		{
			/// <summary>
			/// The numbers are the ADO codes themselves. GetFieldType compares raw ints against
			/// them, so a caller may pass a stored code without casting it.
			/// </summary>
			adSmallInt = 2,
			adInteger = 3,
			adSingle = 4,
			adDouble = 5,
			adCurrency = 6,
			adDate = 7,
			adBSTR = 8,
			adBoolean = 11,
			adDecimal = 14,
			adTinyInt = 16,
			adUnsignedTinyInt = 17,
			adUnsignedSmallInt = 18,
			adUnsignedInt = 19,
			adBigInt = 20,
			adUnsignedBigInt = 21,
			adGUID = 72,
			adBinary = 128,
			adChar = 129,
			adWChar = 130,
			adNumeric = 131,
			adDBDate = 133,
			adDBTime = 134,
			adDBTimeStamp = 135,
			adPropVariant = 138,
			adVarNumeric = 139,
			adDBTime2 = 145,
			adDBTimeStampOffset = 146,
			adVarChar = 200,
			adLongVarChar = 201,
			adVarWChar = 202,
			adLongVarWChar = 203,
			adVarBinary = 204,
			adLongVarBinary = 205
		}

		// Results of AGPDatabase.LoadDb / LoadCustomView (0 = success)
		public enum NewProjErr
		{
			None = 0,
			GetDB = 1,
			GetViw = 2,
			GetViwDup = 3
		}
		#endregion

		#region "Functions"
		// Class of an ADO data type (see ControlType)
		public static int GetFieldType(int FldType)
		{
			// Example: 202 (adVarWChar) falls into the string group and returns Str (3). 138
			// (adPropVariant) is declared but not listed, so it gives Other, as does any unknown
			// code, 0 or a negative number.
			switch (FldType)
			{
				case (int)DataTypeEnum.adSmallInt:
				case (int)DataTypeEnum.adInteger:
				case (int)DataTypeEnum.adSingle:
				case (int)DataTypeEnum.adDouble:
				case (int)DataTypeEnum.adCurrency:
				case (int)DataTypeEnum.adDecimal:
				case (int)DataTypeEnum.adTinyInt:
				case (int)DataTypeEnum.adUnsignedTinyInt:
				case (int)DataTypeEnum.adUnsignedSmallInt:
				case (int)DataTypeEnum.adUnsignedInt:
				case (int)DataTypeEnum.adBigInt:
				case (int)DataTypeEnum.adUnsignedBigInt:
				case (int)DataTypeEnum.adNumeric:
				case (int)DataTypeEnum.adVarNumeric:
					return ControlType.Num;
				case (int)DataTypeEnum.adDate:
				case (int)DataTypeEnum.adDBDate:
				case (int)DataTypeEnum.adDBTime:
				case (int)DataTypeEnum.adDBTimeStamp:
				case (int)DataTypeEnum.adDBTime2:
				case (int)DataTypeEnum.adDBTimeStampOffset:
					return ControlType.Date;
				case (int)DataTypeEnum.adBSTR:
				case (int)DataTypeEnum.adChar:
				case (int)DataTypeEnum.adWChar:
				case (int)DataTypeEnum.adVarChar:
				case (int)DataTypeEnum.adLongVarChar:
				case (int)DataTypeEnum.adVarWChar:
				case (int)DataTypeEnum.adLongVarWChar:
					return ControlType.Str;
				case (int)DataTypeEnum.adBoolean:
					return ControlType.Bool;
				case (int)DataTypeEnum.adBinary:
				case (int)DataTypeEnum.adVarBinary:
				case (int)DataTypeEnum.adLongVarBinary:
					return ControlType.Blob;
				case (int)DataTypeEnum.adGUID:
					return ControlType.Guid;
				default:
					return ControlType.Other;
			}
		}

		// DBMS of a database type name (AGPTables.DBMSTypeEnum)
		public static int DBMSType(string sDbType)
		{
			// A null or empty name becomes "", which matches nothing and falls through to
			// dbmsOther. The comparison is done in upper case, so "mysql" and "MySQL" both match.
			// The name is not trimmed, so " MySQL" gives dbmsOther.
			string s = string.IsNullOrEmpty(sDbType) ? string.Empty : sDbType.ToUpperInvariant();
			// Only SQL Server is matched with Contains, so a name with more words around
			// "Microsoft SQL Server" still matches. Every other type must match exactly.
			if (s == "ACCESS")
				return (int)AGPTables.DBMSTypeEnum.dbmsAccess;
			else if (s.Contains("MICROSOFT SQL SERVER"))
				return (int)AGPTables.DBMSTypeEnum.dbmsMsSql;
			else if (s == "MYSQL")
				return (int)AGPTables.DBMSTypeEnum.dbmsMySql;
			else if (s == "POSTGRESQL")
				return (int)AGPTables.DBMSTypeEnum.dbmsPostgreSql;
			else if (s == "ORACLE")
				return (int)AGPTables.DBMSTypeEnum.dbmsOracle;
			else if (s == "SQLITE")
				return (int)AGPTables.DBMSTypeEnum.dbmsSqlite;
			return (int)AGPTables.DBMSTypeEnum.dbmsOther;
		}

		// Identifier quote of a database type; "NA" lets the database engine choose (ODBC, connection strings, others).
		// The connection method does not change the quote.
		public static string QuoteChr(string sDbType, string sMethod)
		{
			// Returns only the opening quote. For Access and SQL Server that is "[", so the
			// closing "]" is not part of this result.
			switch (DBMSType(sDbType))
			{
				case (int)AGPTables.DBMSTypeEnum.dbmsAccess:
				case (int)AGPTables.DBMSTypeEnum.dbmsMsSql:
					return "[";
				case (int)AGPTables.DBMSTypeEnum.dbmsMySql:
					return "`";
				case (int)AGPTables.DBMSTypeEnum.dbmsPostgreSql:
				case (int)AGPTables.DBMSTypeEnum.dbmsOracle:
				case (int)AGPTables.DBMSTypeEnum.dbmsSqlite:
					return "\"";
				default:
					return "NA";
			}
		}

		// Name between the quotes, the end quote doubled inside
		public static string QuotedName(string sName, string sQuoteS, string sQuoteE)
		{
			// With no end quote the name is appended unescaped: QuotedName("a", "[", "") gives
			// "[a". A null sName with an empty end quote gives just sQuoteS.
			if (string.IsNullOrEmpty(sQuoteE))
				return sQuoteS + sName;
			// Doubling escapes the end quote inside the name: ("a]b", "[", "]") gives "[a]]b]",
			// and ("x\"y", "\"", "\"") gives "\"x\"\"y\"". A null sName throws
			// NullReferenceException here, from Replace.
			return sQuoteS + sName.Replace(sQuoteE, sQuoteE + sQuoteE) + sQuoteE;
		}

		// Variable name: the prefix, then the name with every character other than a letter, digit or "_" made "_"
		public static string strfieldName(string sName, string sPrefix)
		{
			// A null prefix is treated as empty; the prefix itself is copied without being
			// filtered.
			StringBuilder sb = new StringBuilder(sPrefix ?? string.Empty);
			foreach (char c in sName ?? string.Empty)
				sb.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
			string s = sb.ToString();
			// The digit check runs on the combined string, so it only matters when the prefix is
			// empty or itself starts with a digit. ("1 st", "") gives "_1_st"; ("1 st", "x_")
			// gives "x_1_st"; an empty name and prefix give "".
			if (s.Length > 0 && char.IsDigit(s[0]))
				s = "_" + s;
			return s;
		}

		// { host, port } from the server of a (SQL Server) connection string, e.g. "Server=tcp:host,1433" gives { "host", "1433" };
		// empty strings when not found
		public static string[] GetHostPortFromConnstr(string sConnStr)
		{
			string sHost = string.Empty;
			string sPort = string.Empty;
			foreach (string part in (sConnStr ?? string.Empty).Split(';'))
			{
				int i = part.IndexOf('=');
				// Skips parts with no "=" and parts that start with "=" (an empty key), such as
				// the empty piece after a trailing ";".
				if (i <= 0)
					continue;
				string key = part.Substring(0, i).Trim().ToLowerInvariant();
				// Keys are trimmed and compared in lower case, so " SERVER " matches. The break
				// below means the first matching key wins.
				if (key == "data source" || key == "server" || key == "address" || key == "addr" || key == "network address")
				{
					// Whitespace is trimmed first and then any surrounding single or double
					// quotes.
					string value = part.Substring(i + 1).Trim().Trim('"', '\'');
					int j = value.IndexOf(':');
					// j is the first colon, which for these prefixes is the prefix's own colon. A
					// colon in any other value is kept, so "host:5000" stays the whole host.
					if (j >= 0 && (value.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase) || value.StartsWith("np:", StringComparison.OrdinalIgnoreCase) || value.StartsWith("lpc:", StringComparison.OrdinalIgnoreCase)))
						value = value.Substring(j + 1);
					// "tcp:db1, 1433" gives host "db1" and port "1433". "db1\inst" has no comma
					// and gives host "db1\inst" with port "".
					int k = value.IndexOf(',');
					if (k >= 0)
					{
						sHost = value.Substring(0, k).Trim();
						sPort = value.Substring(k + 1).Trim();
					}
					else
					{
						sHost = value;
						sPort = string.Empty;
					}
					break;
				}
			}
			// Always two elements, both "" when no server key is found, including for a null
			// connection string.
			return new string[] { sHost, sPort };
		}

		// Text for a single-quoted JavaScript string literal
		public static string JsEncode(string s)
		{
			// Null or empty input gives "" rather than an exception.
			if (string.IsNullOrEmpty(s))
				return string.Empty;
			// Backslashes are doubled first, so the backslashes added for quotes and control
			// characters are not doubled again. "a'b" becomes "a\'b". Double quotes and other
			// control characters are left as they are.
			return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
		}

		// Text for a double-quoted JavaScript string literal
		public static string JsEncode2(string s)
		{
			if (string.IsNullOrEmpty(s))
				return string.Empty;
			// Same order as JsEncode, but here the double quote is escaped and the single quote is
			// left as is.
			return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
		}

		// JavaScript string expressions for the content, one per line (each ends with its line break);
		// lines after the first start with the indent variable when given
		public static List<string> ContentString(string sContent, string sIndent)
		{
			List<string> list = new List<string>();
			// Null or empty content gives an empty list.
			if (string.IsNullOrEmpty(sContent))
				return list;
			int start = 0;
			while (start < sContent.Length)
			{
				int end = sContent.IndexOf('\n', start);
				// Each piece keeps its own "\n", so a "\r\n" ending is encoded as \r\n. The last
				// piece, with no newline, runs to the end of the text.
				string line = (end < 0) ? sContent.Substring(start) : sContent.Substring(start, end - start + 1);
				string s = "\"" + JsEncode2(line) + "\"";
				// start > 0 means this is not the first line.
				if (start > 0 && !string.IsNullOrEmpty(sIndent))
					s = sIndent + " + " + s;
				list.Add(s);
				// Content ending in "\n" stops once start reaches its length, so no empty string
				// is added. "a\nb" with indent "ind" gives "\"a\\n\"" and "ind + \"b\"".
				if (end < 0)
					break;
				start = end + 1;
			}
			return list;
		}

		// Mode 0: the value without its surrounding double quotes ("" inside becomes "); other modes: the value double-quoted
		public static string doublequote(string s, int mode = 0)
		{
			// Null is treated as empty in both modes, so mode 0 returns "" and other modes return
			// "\"\"".
			if (s == null)
				s = string.Empty;
			if (mode == 0)
			{
				// Trimming comes first, so spaces around the quotes are ignored and an unquoted
				// value is returned trimmed. " \"a\"\"b\" " gives a"b. A lone "\"" is shorter than
				// 2 characters and is returned unchanged.
				s = s.Trim();
				if (s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\""))
					s = s.Substring(1, s.Length - 2).Replace("\"\"", "\"");
				return s;
			}
			// Every nonzero mode lands here, and the value is not trimmed: a"b gives "a""b". Mode
			// 0 undoes this exactly when the value has no leading or trailing whitespace.
			return "\"" + s.Replace("\"", "\"\"") + "\"";
		}
		#endregion
	}
}
