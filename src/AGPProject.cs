using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;

namespace DORLERO {
    [Serializable()]
	[XmlRoot("Project")]
	public partial class AGPProject { // Root element

		[JsonIgnore, XmlIgnore]
		public bool Cancelled { get; set; }
		[JsonIgnore, XmlIgnore]
		public string ProjErr { get; set; }
		[XmlIgnore, ComVisible(false)]
		public List<AGProperty> Properties = new List<AGProperty>(); // Define properties as list

		// Project
		[XmlAttribute("Product")]
		public string Product {
			get { return _Product; }
			set { AGPVars.IsDirty = true; _Product = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _Product = String.Empty;

		[XmlAttribute("Version")]
		public string Version {
			get { return _Version; }
			set { AGPVars.IsDirty = true; _Version = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _Version = String.Empty;

		[XmlAttribute("ProjID")]
		public string ProjID {
			get { return _ProjID; }
			set { AGPVars.IsDirty = true; _ProjID = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ProjID = String.Empty;

		[XmlAttribute("ProjName")]
		public string ProjName {
			get { return _ProjName; }
			set {
				AGPVars.IsDirty = true;
				_ProjName = String.IsNullOrEmpty(value) ? String.Empty : value;
                ProjVar = AGPVars.strfieldName(_ProjName, "");
			}
		}
		private string _ProjName = String.Empty;
        [XmlIgnore]
        public string ProjVar { get; set; }

        [XmlIgnore]
		public bool MultiLanguage {
			get { return _MultiLanguage; }
			set { AGPVars.IsDirty = true; _MultiLanguage = value; }
		}
		private bool _MultiLanguage = false;

		[JsonIgnore]
		[XmlAttribute("MultiLanguage")]
		public string MultiLanguage_Serialized {
			get { return MultiLanguage ? "1" : "0"; }
			set { MultiLanguage = value == "1"; }
		}

		[XmlAttribute("DefaultLanguageFile")]
		public string DefaultLanguageFile {
			get { return _DefaultLanguageFile; }
			set { AGPVars.IsDirty = true; _DefaultLanguageFile = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _DefaultLanguageFile = String.Empty;

		[XmlAttribute("LanguageFiles")]
		public string LanguageFiles {
			get { return _LanguageFiles; }
			set { AGPVars.IsDirty = true; _LanguageFiles = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _LanguageFiles = String.Empty;

		[XmlIgnore]
		public string LanguageIds { get; set; }
		[JsonIgnore, XmlIgnore]
		public string SyncLog { get; set; }
		[XmlIgnore]
		public bool AppCompat {
			get { return _AppCompat; }
			set { AGPVars.IsDirty = true; _AppCompat = value; }
		}
		private bool _AppCompat = false;

		[JsonIgnore]
		[XmlAttribute("AppCompat")]
		public string AppCompat_Serialized {
			get { return AppCompat ? "1" : "0"; }
			set { AppCompat = value == "1"; }
		}

		[XmlAttribute("AppHeader")]
		public string AppHeader {
			get { return _AppHeader; }
			set { AGPVars.IsDirty = true; _AppHeader = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _AppHeader;

		[XmlAttribute("AppFooter")]
		public string AppFooter {
			get { return _AppFooter; }
			set { AGPVars.IsDirty = true; _AppFooter = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _AppFooter;

		[XmlAttribute("AppLogin")]
		public string AppLogin {
			get { return _AppLogin; }
			set { AGPVars.IsDirty = true; _AppLogin = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _AppLogin;

		[XmlAttribute("AppLogout")]
		public string AppLogout {
			get { return _AppLogout; }
			set { AGPVars.IsDirty = true; _AppLogout = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _AppLogout;

		[XmlAttribute("AppDefault")]
		public string AppDefault {
			get { return _AppDefault; }
			set { AGPVars.IsDirty = true; _AppDefault = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _AppDefault;

		[XmlAttribute("AppCssFolder")]
		public string AppCssFolder {
			get { return _AppCssFolder; }
			set { AGPVars.IsDirty = true; _AppCssFolder = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _AppCssFolder;

		[XmlAttribute("AppChartCssFile")]
		public string AppChartCssFile {
			get { return _AppChartCssFile; }
			set { AGPVars.IsDirty = true; _AppChartCssFile = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _AppChartCssFile;

		[XmlIgnore]
		public bool AppExportMenu {
			get { return _AppExportMenu; }
			set { AGPVars.IsDirty = true; _AppExportMenu = value; }
		}
		private bool _AppExportMenu = false;

		[JsonIgnore]
		[XmlAttribute("AppExportMenu")]
		public string AppExportMenu_Serialized {
			get { return AppExportMenu ? "1" : "0"; }
			set { AppExportMenu = value == "1"; }
		}

		[XmlAttribute("ReportsEncryptKey")]
		public string ReportsEncryptKey {
			get { return _ReportsEncryptKey; }
			set { AGPVars.IsDirty = true; _ReportsEncryptKey = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ReportsEncryptKey;

		[XmlIgnore]
		public int AppCompatVersion {
			get { return _AppCompatVersion; }
			set { AGPVars.IsDirty = true; _AppCompatVersion = value; }
		}
		private int _AppCompatVersion = 0;

		[JsonIgnore]
		[XmlAttribute("AppCompatVersion")]
		public string AppCompatVersion_Serialized {
			get { return AppCompatVersion.ToString(); }
			set { AppCompatVersion = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("AppRelatedProject")]
		public string AppRelatedProject {
			get { return _AppRelatedProject; }
			set { AGPVars.IsDirty = true; _AppRelatedProject = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _AppRelatedProject = String.Empty;

		[XmlAttribute("SQLQuote")]
		public string SQLQuote {
			get { return _SQLQuote; }
			set { AGPVars.IsDirty = true; _SQLQuote = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SQLQuote = String.Empty;

		[XmlIgnore]
		public int CodePage {
			get { return _CodePage; }
			set { AGPVars.IsDirty = true; _CodePage = value; }
		}
		private int _CodePage = 0;

		[JsonIgnore]
		[XmlAttribute("CodePage")]
		public string CodePage_Serialized {
			get { return CodePage.ToString(); }
			set { CodePage = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlIgnore]
		public int LCID {
			get { return _LCID; }
			set { AGPVars.IsDirty = true; _LCID = value; }
		}
		private int _LCID = 0;

		[JsonIgnore]
		[XmlAttribute("LCID")]
		public string LCID_Serialized {
			get { return LCID.ToString(); }
			set { LCID = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlIgnore]
		public bool Cache {
			get { return _Cache; }
			set { AGPVars.IsDirty = true; _Cache = value; }
		}
		private bool _Cache = true;

		[JsonIgnore]
		[XmlAttribute("Cache")]
		public string Cache_Serialized {
			get { return Cache ? "1" : "0"; }
			set { Cache = value == "1"; }
		}

		[XmlAttribute("CharSet")]
		public string CharSet {
			get { return _CharSet; }
			set { AGPVars.IsDirty = true; _CharSet = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _CharSet = String.Empty;

		[XmlAttribute("CSS")]
		public string CSS {
			get { return _CSS; }
			set { AGPVars.IsDirty = true; _CSS = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _CSS = String.Empty;

		[XmlAttribute("OutputNameType")]
		public string OutputNameType {
			get { return _OutputNameType; }
			set { AGPVars.IsDirty = true; _OutputNameType = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _OutputNameType = String.Empty;

		[XmlAttribute("OutputNameExt")]
		public string OutputNameExt {
			get { return _OutputNameExt; }
			set { AGPVars.IsDirty = true; _OutputNameExt = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _OutputNameExt = String.Empty;

		[XmlIgnore]
		public bool OutputNameLCase {
			get { return _OutputNameLCase; }
			set { AGPVars.IsDirty = true; _OutputNameLCase = value; }
		}
		private bool _OutputNameLCase = false;

		[JsonIgnore]
		[XmlAttribute("OutputNameLCase")]
		public string OutputNameLCase_Serialized {
			get { return OutputNameLCase ? "1" : "0"; }
			set { OutputNameLCase = value == "1"; }
		}

		[XmlAttribute("BodyTitle")]
		public string BodyTitle {
			get { return _BodyTitle; }
			set { AGPVars.IsDirty = true; _BodyTitle = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _BodyTitle = String.Empty;

		[XmlAttribute("BodyFont")]
		public string BodyFont {
			get { return _BodyFont; }
			set { AGPVars.IsDirty = true; _BodyFont = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _BodyFont = String.Empty;

		[XmlAttribute("BodySize")]
		public string BodySize {
			get { return _BodySize; }
			set { AGPVars.IsDirty = true; _BodySize = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _BodySize = String.Empty;

		[XmlAttribute("BodyBgColor")]
		public string BodyBgColor {
			get { return _BodyBgColor; }
			set { AGPVars.IsDirty = true; _BodyBgColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _BodyBgColor = String.Empty;

		[XmlAttribute("BodyTextColor")]
		public string BodyTextColor {
			get { return _BodyTextColor; }
			set { AGPVars.IsDirty = true; _BodyTextColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _BodyTextColor = String.Empty;

		[XmlAttribute("BodyLnkColor")]
		public string BodyLnkColor {
			get { return _BodyLnkColor; }
			set { AGPVars.IsDirty = true; _BodyLnkColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _BodyLnkColor = String.Empty;

		[XmlAttribute("BodyVLnkColor")]
		public string BodyVLnkColor {
			get { return _BodyVLnkColor; }
			set { AGPVars.IsDirty = true; _BodyVLnkColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _BodyVLnkColor = String.Empty;

		[XmlAttribute("BodyALnkColor")]
		public string BodyALnkColor {
			get { return _BodyALnkColor; }
			set { AGPVars.IsDirty = true; _BodyALnkColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _BodyALnkColor = String.Empty;

		[XmlIgnore]
		public int BodyLeftMargin {
			get { return _BodyLeftMargin; }
			set { AGPVars.IsDirty = true; _BodyLeftMargin = value; }
		}
		private int _BodyLeftMargin = 0;

		[JsonIgnore]
		[XmlAttribute("BodyLeftMargin")]
		public string BodyLeftMargin_Serialized {
			get { return BodyLeftMargin.ToString(); }
			set { BodyLeftMargin = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlIgnore]
		public int BodyTopMargin {
			get { return _BodyTopMargin; }
			set { AGPVars.IsDirty = true; _BodyTopMargin = value; }
		}
		private int _BodyTopMargin = 0;

		[JsonIgnore]
		[XmlAttribute("BodyTopMargin")]
		public string BodyTopMargin_Serialized {
			get { return BodyTopMargin.ToString(); }
			set { BodyTopMargin = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("DocType")]
		public string DocType {
			get { return _DocType; }
			set { AGPVars.IsDirty = true; _DocType = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _DocType = String.Empty;

		[XmlAttribute("ApplicationTheme")]
		public string ApplicationTheme {
			get { return _ApplicationTheme; }
			set { AGPVars.IsDirty = true; _ApplicationTheme = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ApplicationTheme = String.Empty;

		[XmlAttribute("HeaderColor")]
		public string HeaderColor {
			get { return _HeaderColor; }
			set { AGPVars.IsDirty = true; _HeaderColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _HeaderColor = String.Empty;

		[XmlAttribute("HeaderLogo")]
		public string HeaderLogo {
			get { return _HeaderLogo; }
			set { AGPVars.IsDirty = true; _HeaderLogo = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _HeaderLogo = String.Empty;

		[XmlIgnore]
		public int HeaderHeight {
			get { return _HeaderHeight; }
			set { AGPVars.IsDirty = true; _HeaderHeight = value; }
		}
		private int _HeaderHeight = 0;

		[JsonIgnore]
		[XmlAttribute("HeaderHeight")]
		public string HeaderHeight_Serialized {
			get { return HeaderHeight.ToString(); }
			set { HeaderHeight = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("MenuColor")]
		public string MenuColor {
			get { return _MenuColor; }
			set { AGPVars.IsDirty = true; _MenuColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _MenuColor = String.Empty;

		[XmlAttribute("FooterColor")]
		public string FooterColor {
			get { return _FooterColor; }
			set { AGPVars.IsDirty = true; _FooterColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _FooterColor = String.Empty;

		[XmlAttribute("FooterFontColor")]
		public string FooterFontColor {
			get { return _FooterFontColor; }
			set { AGPVars.IsDirty = true; _FooterFontColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _FooterFontColor = String.Empty;

		[XmlAttribute("FooterText")]
		public string FooterText {
			get { return _FooterText; }
			set { AGPVars.IsDirty = true; _FooterText = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _FooterText = String.Empty;

		[XmlAttribute("TblWidth")]
		public string TblWidth {
			get { return _TblWidth; }
			set { AGPVars.IsDirty = true; _TblWidth = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _TblWidth = String.Empty;

		[XmlIgnore]
		public int TblPadding {
			get { return _TblPadding; }
			set { AGPVars.IsDirty = true; _TblPadding = value; }
		}
		private int _TblPadding = 0;

		[JsonIgnore]
		[XmlAttribute("TblPadding")]
		public string TblPadding_Serialized {
			get { return TblPadding.ToString(); }
			set { TblPadding = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlIgnore]
		public int TblBorder {
			get { return _TblBorder; }
			set { AGPVars.IsDirty = true; _TblBorder = value; }
		}
		private int _TblBorder = 0;

		[JsonIgnore]
		[XmlAttribute("TblBorder")]
		public string TblBorder_Serialized {
			get { return TblBorder.ToString(); }
			set { TblBorder = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlIgnore]
		public int TblSpacing {
			get { return _TblSpacing; }
			set { AGPVars.IsDirty = true; _TblSpacing = value; }
		}
		private int _TblSpacing = 0;

		[JsonIgnore]
		[XmlAttribute("TblSpacing")]
		public string TblSpacing_Serialized {
			get { return TblSpacing.ToString(); }
			set { TblSpacing = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("TblBgColor")]
		public string TblBgColor {
			get { return _TblBgColor; }
			set { AGPVars.IsDirty = true; _TblBgColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _TblBgColor = String.Empty;

		[XmlAttribute("TblHdrFontColor")]
		public string TblHdrFontColor {
			get { return _TblHdrFontColor; }
			set { AGPVars.IsDirty = true; _TblHdrFontColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _TblHdrFontColor = String.Empty;

		[XmlAttribute("TblHdrColor")]
		public string TblHdrColor {
			get { return _TblHdrColor; }
			set { AGPVars.IsDirty = true; _TblHdrColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _TblHdrColor = String.Empty;

		[XmlIgnore]
		public bool TblAltColor {
			get { return _TblAltColor; }
			set { AGPVars.IsDirty = true; _TblAltColor = value; }
		}
		private bool _TblAltColor = true;

		[JsonIgnore]
		[XmlAttribute("TblAltColor")]
		public string TblAltColor_Serialized {
			get { return TblAltColor ? "1" : "0"; }
			set { TblAltColor = value == "1"; }
		}

		[XmlAttribute("TblAltColor1")]
		public string TblAltColor1 {
			get { return _TblAltColor1; }
			set { AGPVars.IsDirty = true; _TblAltColor1 = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _TblAltColor1 = String.Empty;

		[XmlAttribute("TblAltColor2")]
		public string TblAltColor2 {
			get { return _TblAltColor2; }
			set { AGPVars.IsDirty = true; _TblAltColor2 = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _TblAltColor2 = String.Empty;

		[XmlAttribute("Template")]
		public string Template {
			get { return _Template; }
			set { AGPVars.IsDirty = true; _Template = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _Template = String.Empty;

		[XmlAttribute("Destination")]
		public string Destination {
			get { return _Destination; }
			set { AGPVars.IsDirty = true; _Destination = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _Destination = String.Empty;

		[XmlAttribute("SecType")]
		public string SecType {
			get { return _SecType; }
			set { AGPVars.IsDirty = true; _SecType = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SecType = String.Empty;

		[XmlAttribute("SecLoginID")]
		public string SecLoginID {
			get { return _SecLoginID; }
			set { AGPVars.IsDirty = true; _SecLoginID = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SecLoginID = String.Empty;

		[XmlAttribute("SecPasswd")]
		public string SecPasswd {
			get { return _SecPasswd; }
			set { AGPVars.IsDirty = true; _SecPasswd = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SecPasswd = String.Empty;

		[XmlAttribute("SecTbl")]
		public string SecTbl {
			get { return _SecTbl; }
			set { AGPVars.IsDirty = true; _SecTbl = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SecTbl = String.Empty;

		[XmlAttribute("SecLoginIDFld")]
		public string SecLoginIDFld {
			get { return _SecLoginIDFld; }
			set { AGPVars.IsDirty = true; _SecLoginIDFld = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SecLoginIDFld = String.Empty;

		[XmlAttribute("SecPasswdFld")]
		public string SecPasswdFld {
			get { return _SecPasswdFld; }
			set { AGPVars.IsDirty = true; _SecPasswdFld = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SecPasswdFld = String.Empty;

		[XmlAttribute("SecEmailFld")]
		public string SecEmailFld {
			get { return _SecEmailFld; }
			set { AGPVars.IsDirty = true; _SecEmailFld = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SecEmailFld = String.Empty;

		[XmlIgnore]
		public bool SecForgetPwdPage {
			get { return _SecForgetPwdPage; }
			set { AGPVars.IsDirty = true; _SecForgetPwdPage = value; }
		}
		private bool _SecForgetPwdPage = false;

		[JsonIgnore]
		[XmlAttribute("SecForgetPwdPage")]
		public string SecForgetPwdPage_Serialized {
			get { return SecForgetPwdPage ? "1" : "0"; }
			set { SecForgetPwdPage = value == "1"; }
		}

		[XmlIgnore]
		public bool SecChangePwdPage {
			get { return _SecChangePwdPage; }
			set { AGPVars.IsDirty = true; _SecChangePwdPage = value; }
		}
		private bool _SecChangePwdPage = false;

		[JsonIgnore]
		[XmlAttribute("SecChangePwdPage")]
		public string SecChangePwdPage_Serialized {
			get { return SecChangePwdPage ? "1" : "0"; }
			set { SecChangePwdPage = value == "1"; }
		}

		[XmlIgnore]
		public bool SecChangeEmail {
			get { return _SecChangeEmail; }
			set { AGPVars.IsDirty = true; _SecChangeEmail = value; }
		}
		private bool _SecChangeEmail = false;

		[JsonIgnore]
		[XmlAttribute("SecChangeEmail")]
		public string SecChangeEmail_Serialized {
			get { return SecChangeEmail ? "1" : "0"; }
			set { SecChangeEmail = value == "1"; }
		}

		[XmlIgnore]
		public bool SecRegisterPage {
			get { return _SecRegisterPage; }
			set { AGPVars.IsDirty = true; _SecRegisterPage = value; }
		}
		private bool _SecRegisterPage = false;

		[JsonIgnore]
		[XmlAttribute("SecRegisterPage")]
		public string SecRegisterPage_Serialized {
			get { return SecRegisterPage ? "1" : "0"; }
			set { SecRegisterPage = value == "1"; }
		}

		[XmlIgnore]
		public bool SecLoginCaptcha {
			get { return _SecLoginCaptcha; }
			set { AGPVars.IsDirty = true; _SecLoginCaptcha = value; }
		}
		private bool _SecLoginCaptcha = false;

		[JsonIgnore]
		[XmlAttribute("SecLoginCaptcha")]
		public string SecLoginCaptcha_Serialized {
			get { return SecLoginCaptcha ? "1" : "0"; }
			set { SecLoginCaptcha = value == "1"; }
		}

		[XmlIgnore]
		public bool SecRegisterActivate {
			get { return _SecRegisterActivate; }
			set { AGPVars.IsDirty = true; _SecRegisterActivate = value; }
		}
		private bool _SecRegisterActivate = false;

		[JsonIgnore]
		[XmlAttribute("SecRegisterActivate")]
		public string SecRegisterActivate_Serialized {
			get { return SecRegisterActivate ? "1" : "0"; }
			set { SecRegisterActivate = value == "1"; }
		}

		[XmlAttribute("SecRegisterActivateFld")]
		public string SecRegisterActivateFld {
			get { return _SecRegisterActivateFld; }
			set { AGPVars.IsDirty = true; _SecRegisterActivateFld = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SecRegisterActivateFld = String.Empty;

		[XmlIgnore]
		public bool SecRegisterEmail {
			get { return _SecRegisterEmail; }
			set { AGPVars.IsDirty = true; _SecRegisterEmail = value; }
		}
		private bool _SecRegisterEmail = false;

		[JsonIgnore]
		[XmlAttribute("SecRegisterEmail")]
		public string SecRegisterEmail_Serialized {
			get { return SecRegisterEmail ? "1" : "0"; }
			set { SecRegisterEmail = value == "1"; }
		}

		[XmlAttribute("SecSenderEmail")]
		public string SecSenderEmail {
			get { return _SecSenderEmail; }
			set { AGPVars.IsDirty = true; _SecSenderEmail = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SecSenderEmail = String.Empty;

		[XmlAttribute("SmtpServer")]
		public string SmtpServer {
			get { return _SmtpServer; }
			set { AGPVars.IsDirty = true; _SmtpServer = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SmtpServer = String.Empty;

		[XmlIgnore]
		public long SmtpServerPort {
			get { return _SmtpServerPort; }
			set { AGPVars.IsDirty = true; _SmtpServerPort = value; }
		}
		private long _SmtpServerPort = 0;

		[JsonIgnore]
		[XmlAttribute("SmtpServerPort")]
		public string SmtpServerPort_Serialized {
			get { return SmtpServerPort.ToString(); }
			set { SmtpServerPort = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("SmtpSecureOption")]
		public string SmtpSecureOption {
			get { return _SmtpSecureOption; }
			set { AGPVars.IsDirty = true; _SmtpSecureOption = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SmtpSecureOption = String.Empty;

		[XmlIgnore]
		public bool MemoCRLFReplace {
			get { return _MemoCRLFReplace; }
			set { AGPVars.IsDirty = true; _MemoCRLFReplace = value; }
		}
		private bool _MemoCRLFReplace = false;

		[JsonIgnore]
		[XmlAttribute("MemoCRLFReplace")]
		public string MemoCRLFReplace_Serialized {
			get { return MemoCRLFReplace ? "1" : "0"; }
			set { MemoCRLFReplace = value == "1"; }
		}

		[XmlIgnore]
		public int SessTimeOut {
			get { return _SessTimeOut; }
			set { AGPVars.IsDirty = true; _SessTimeOut = value; }
		}
		private int _SessTimeOut = 0;

		[JsonIgnore]
		[XmlAttribute("SessTimeOut")]
		public string SessTimeOut_Serialized {
			get { return SessTimeOut.ToString(); }
			set { SessTimeOut = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlIgnore]
		public int ServerScriptTimeout {
			get { return _ServerScriptTimeout; }
			set { AGPVars.IsDirty = true; _ServerScriptTimeout = value; }
		}
		private int _ServerScriptTimeout = 0;

		[JsonIgnore]
		[XmlAttribute("ServerScriptTimeout")]
		public string ServerScriptTimeout_Serialized {
			get { return ServerScriptTimeout.ToString(); }
			set { ServerScriptTimeout = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("SessionMode")]
		public string SessionMode {
			get { return _SessionMode; }
			set { AGPVars.IsDirty = true; _SessionMode = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SessionMode = String.Empty;

		[XmlAttribute("StateConnectionString")]
		public string StateConnectionString {
			get { return _StateConnectionString; }
			set { AGPVars.IsDirty = true; _StateConnectionString = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _StateConnectionString = String.Empty;

		[XmlIgnore]
		public int StateNetworkTimeout {
			get { return _StateNetworkTimeout; }
			set { AGPVars.IsDirty = true; _StateNetworkTimeout = value; }
		}
		private int _StateNetworkTimeout = 0;

		[JsonIgnore]
		[XmlAttribute("StateNetworkTimeout")]
		public string StateNetworkTimeout_Serialized {
			get { return StateNetworkTimeout.ToString(); }
			set { StateNetworkTimeout = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("SQLConnectionString")]
		public string SQLConnectionString {
			get { return _SQLConnectionString; }
			set { AGPVars.IsDirty = true; _SQLConnectionString = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SQLConnectionString = String.Empty;

		[XmlIgnore]
		public bool SessionCookieless {
			get { return _SessionCookieless; }
			set { AGPVars.IsDirty = true; _SessionCookieless = value; }
		}
		private bool _SessionCookieless = false;

		[JsonIgnore]
		[XmlAttribute("SessionCookieless")]
		public string SessionCookieless_Serialized {
			get { return SessionCookieless ? "1" : "0"; }
			set { SessionCookieless = value == "1"; }
		}

		[XmlAttribute("RequestEncoding")]
		public string RequestEncoding {
			get { return _RequestEncoding; }
			set { AGPVars.IsDirty = true; _RequestEncoding = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RequestEncoding = String.Empty;

		[XmlAttribute("ResponseEncoding")]
		public string ResponseEncoding {
			get { return _ResponseEncoding; }
			set { AGPVars.IsDirty = true; _ResponseEncoding = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ResponseEncoding = String.Empty;

		[XmlAttribute("FileEncoding")]
		public string FileEncoding {
			get { return _FileEncoding; }
			set { AGPVars.IsDirty = true; _FileEncoding = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _FileEncoding = String.Empty;

		[XmlIgnore]
		public bool TraceEnabled {
			get { return _TraceEnabled; }
			set { AGPVars.IsDirty = true; _TraceEnabled = value; }
		}
		private bool _TraceEnabled = false;

		[JsonIgnore]
		[XmlAttribute("TraceEnabled")]
		public string TraceEnabled_Serialized {
			get { return TraceEnabled ? "1" : "0"; }
			set { TraceEnabled = value == "1"; }
		}

		[XmlIgnore]
		public int TraceRequestLimit {
			get { return _TraceRequestLimit; }
			set { AGPVars.IsDirty = true; _TraceRequestLimit = value; }
		}
		private int _TraceRequestLimit = 0;

		[JsonIgnore]
		[XmlAttribute("TraceRequestLimit")]
		public string TraceRequestLimit_Serialized {
			get { return TraceRequestLimit.ToString(); }
			set { TraceRequestLimit = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlIgnore]
		public bool TracePageOutput {
			get { return _TracePageOutput; }
			set { AGPVars.IsDirty = true; _TracePageOutput = value; }
		}
		private bool _TracePageOutput = false;

		[JsonIgnore]
		[XmlAttribute("TracePageOutput")]
		public string TracePageOutput_Serialized {
			get { return TracePageOutput ? "1" : "0"; }
			set { TracePageOutput = value == "1"; }
		}

		[XmlAttribute("TraceMode")]
		public string TraceMode {
			get { return _TraceMode; }
			set { AGPVars.IsDirty = true; _TraceMode = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _TraceMode = String.Empty;

		[XmlIgnore]
		public bool TraceLocalOnly {
			get { return _TraceLocalOnly; }
			set { AGPVars.IsDirty = true; _TraceLocalOnly = value; }
		}
		private bool _TraceLocalOnly = true;

		[JsonIgnore]
		[XmlAttribute("TraceLocalOnly")]
		public string TraceLocalOnly_Serialized {
			get { return TraceLocalOnly ? "1" : "0"; }
			set { TraceLocalOnly = value == "1"; }
		}

		[XmlIgnore]
		public bool DebugEnabled {
			get { return _DebugEnabled; }
			set { AGPVars.IsDirty = true; _DebugEnabled = value; }
		}
		private bool _DebugEnabled = false;

		[JsonIgnore]
		[XmlAttribute("DebugEnabled")]
		public string DebugEnabled_Serialized {
			get { return DebugEnabled ? "1" : "0"; }
			set { DebugEnabled = value == "1"; }
		}

		[XmlAttribute("CustomErrors")]
		public string CustomErrors {
			get { return _CustomErrors; }
			set { AGPVars.IsDirty = true; _CustomErrors = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _CustomErrors = String.Empty;

		[XmlIgnore]
		public bool IdentityImpersonate {
			get { return _IdentityImpersonate; }
			set { AGPVars.IsDirty = true; _IdentityImpersonate = value; }
		}
		private bool _IdentityImpersonate = false;

		[JsonIgnore]
		[XmlAttribute("IdentityImpersonate")]
		public string IdentityImpersonate_Serialized {
			get { return IdentityImpersonate ? "1" : "0"; }
			set { IdentityImpersonate = value == "1"; }
		}

		[XmlIgnore]
		public int TestWebServer {
			get { return _TestWebServer; }
			set { AGPVars.IsDirty = true; _TestWebServer = value; }
		}
		private int _TestWebServer = 0;

		[JsonIgnore]
		[XmlAttribute("TestWebServer")]
		public string TestWebServer_Serialized {
			get { return TestWebServer.ToString(); }
			set { TestWebServer = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlIgnore]
		public int DefaultDateFormat {
			get { return _DefaultDateFormat; }
			set { AGPVars.IsDirty = true; _DefaultDateFormat = value; }
		}
		private int _DefaultDateFormat = 0;

		[JsonIgnore]
		[XmlAttribute("DefaultDateFormat")]
		public string DefaultDateFormat_Serialized {
			get { return _DefaultDateFormat.ToString(); }
			set { DefaultDateFormat = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("DateSeparator")]
		public string DateSeparator {
			get { return _DateSeparator; }
			set { AGPVars.IsDirty = true; _DateSeparator = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _DateSeparator = String.Empty;

		[XmlIgnore]
		public bool SetLocale {
			get { return _SetLocale; }
			set { AGPVars.IsDirty = true; _SetLocale = value; }
		}
		private bool _SetLocale = false;

		[JsonIgnore]
		[XmlAttribute("SetLocale")]
		public string SetLocale_Serialized {
			get { return SetLocale ? "1" : "0"; }
			set { SetLocale = value == "1"; }
		}

		[XmlAttribute("Locale")]
		public string Locale {
			get { return _Locale; }
			set { AGPVars.IsDirty = true; _Locale = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _Locale = String.Empty;

		[XmlAttribute("StartPage")]
		public string StartPage {
			get { return _StartPage; }
			set { AGPVars.IsDirty = true; _StartPage = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _StartPage = String.Empty;

		[XmlAttribute("XMLEncoding")]
		public string XMLEncoding {
			get { return _XMLEncoding; }
			set { AGPVars.IsDirty = true; _XMLEncoding = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _XMLEncoding = String.Empty;

		[XmlAttribute("RptColColor")]
		public string RptColColor {
			get { return _RptColColor; }
			set { AGPVars.IsDirty = true; _RptColColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RptColColor = String.Empty;

		[XmlAttribute("RptGrpColor1")]
		public string RptGrpColor1 {
			get { return _RptGrpColor1; }
			set { AGPVars.IsDirty = true; _RptGrpColor1 = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RptGrpColor1 = String.Empty;

		[XmlAttribute("RptGrpColor2")]
		public string RptGrpColor2 {
			get { return _RptGrpColor2; }
			set { AGPVars.IsDirty = true; _RptGrpColor2 = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RptGrpColor2 = String.Empty;

		[XmlAttribute("RptGrpColor3")]
		public string RptGrpColor3 {
			get { return _RptGrpColor3; }
			set { AGPVars.IsDirty = true; _RptGrpColor3 = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RptGrpColor3 = String.Empty;

		[XmlAttribute("RptGrpColor4")]
		public string RptGrpColor4 {
			get { return _RptGrpColor4; }
			set { AGPVars.IsDirty = true; _RptGrpColor4 = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RptGrpColor4 = String.Empty;

		[XmlAttribute("RptGrpSummaryColor1")]
		public string RptGrpSummaryColor1 {
			get { return _RptGrpSummaryColor1; }
			set { AGPVars.IsDirty = true; _RptGrpSummaryColor1 = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RptGrpSummaryColor1 = String.Empty;

		[XmlAttribute("RptGrpSummaryColor2")]
		public string RptGrpSummaryColor2 {
			get { return _RptGrpSummaryColor2; }
			set { AGPVars.IsDirty = true; _RptGrpSummaryColor2 = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RptGrpSummaryColor2 = String.Empty;

		[XmlAttribute("RptGrpSummaryColor3")]
		public string RptGrpSummaryColor3 {
			get { return _RptGrpSummaryColor3; }
			set { AGPVars.IsDirty = true; _RptGrpSummaryColor3 = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RptGrpSummaryColor3 = String.Empty;

		[XmlAttribute("RptGrpSummaryColor4")]
		public string RptGrpSummaryColor4 {
			get { return _RptGrpSummaryColor4; }
			set { AGPVars.IsDirty = true; _RptGrpSummaryColor4 = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RptGrpSummaryColor4 = String.Empty;

		[XmlAttribute("RptPageTotalColor")]
		public string RptPageTotalColor {
			get { return _RptPageTotalColor; }
			set { AGPVars.IsDirty = true; _RptPageTotalColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RptPageTotalColor = String.Empty;

		[XmlAttribute("RptGrandTotalColor")]
		public string RptGrandTotalColor {
			get { return _RptGrandTotalColor; }
			set { AGPVars.IsDirty = true; _RptGrandTotalColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RptGrandTotalColor = String.Empty;

		[XmlAttribute("ProgramStyle")]
		public string ProgramStyle {
			get { return _ProgramStyle; }
			set { AGPVars.IsDirty = true; _ProgramStyle = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ProgramStyle = String.Empty;

		[XmlAttribute("ProgramLanguage")]
		public string ProgramLanguage {
			get { return _ProgramLanguage; }
			set { AGPVars.IsDirty = true; _ProgramLanguage = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ProgramLanguage = String.Empty;

		[XmlAttribute("DotNetFrameworkVersion")]
		public string DotNetFrameworkVersion {
			get { return _DotNetFrameworkVersion; }
			set { AGPVars.IsDirty = true; _DotNetFrameworkVersion = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _DotNetFrameworkVersion = String.Empty;

		[XmlAttribute("PasswordFormat")]
		public string PasswordFormat {
			get { return _PasswordFormat; }
			set { AGPVars.IsDirty = true; _PasswordFormat = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _PasswordFormat = String.Empty;

		[XmlAttribute("MessageTextColor")]
		public string MessageTextColor {
			get { return _MessageTextColor; }
			set { AGPVars.IsDirty = true; _MessageTextColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _MessageTextColor = String.Empty;

		[XmlAttribute("EditBackColor")]
		public string EditBackColor {
			get { return _EditBackColor; }
			set { AGPVars.IsDirty = true; _EditBackColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _EditBackColor = String.Empty;

		[XmlAttribute("EditForeColor")]
		public string EditForeColor {
			get { return _EditForeColor; }
			set { AGPVars.IsDirty = true; _EditForeColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _EditForeColor = String.Empty;

		[XmlAttribute("PagerBackColor")]
		public string PagerBackColor {
			get { return _PagerBackColor; }
			set { AGPVars.IsDirty = true; _PagerBackColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _PagerBackColor = String.Empty;

		[XmlAttribute("SelectBackColor")]
		public string SelectBackColor {
			get { return _SelectBackColor; }
			set { AGPVars.IsDirty = true; _SelectBackColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SelectBackColor = String.Empty;

		[XmlAttribute("SelectForeColor")]
		public string SelectForeColor {
			get { return _SelectForeColor; }
			set { AGPVars.IsDirty = true; _SelectForeColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SelectForeColor = String.Empty;

		[XmlAttribute("FooterBackColor")]
		public string FooterBackColor {
			get { return _FooterBackColor; }
			set { AGPVars.IsDirty = true; _FooterBackColor = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _FooterBackColor = String.Empty;

		[XmlAttribute("UploadPath")]
		public string UploadPath {
			get { return _UploadPath; }
			set { AGPVars.IsDirty = true; _UploadPath = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _UploadPath = String.Empty;

		[XmlIgnore]
		public bool UseCss {
			get { return _UseCss; }
			set { AGPVars.IsDirty = true; _UseCss = value; }
		}
		private bool _UseCss = true;

		[JsonIgnore]
		[XmlAttribute("UseCss")]
		public string UseCss_Serialized {
			get { return UseCss ? "1" : "0"; }
			set { UseCss = value == "1"; }
		}

		[XmlAttribute("CssStyles")]
		public string CssStyles {
			get { return _CssStyles; }
			set { AGPVars.IsDirty = true; _CssStyles = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _CssStyles = String.Empty;

		[XmlIgnore]
		public bool WebConfigGen {
			get { return _WebConfigGen; }
			set { AGPVars.IsDirty = true; _WebConfigGen = value; }
		}
		private bool _WebConfigGen = true;

		[JsonIgnore]
		[XmlAttribute("WebConfigGen")]
		public string WebConfigGen_Serialized {
			get { return WebConfigGen ? "1" : "0"; }
			set { WebConfigGen = value == "1"; }
		}

		[XmlIgnore]
		public bool WebConfigOverwrite {
			get { return _WebConfigOverwrite; }
			set { AGPVars.IsDirty = true; _WebConfigOverwrite = value; }
		}
		private bool _WebConfigOverwrite = true;

		[JsonIgnore]
		[XmlAttribute("WebConfigOverwrite")]
		public string WebConfigOverwrite_Serialized {
			get { return WebConfigOverwrite ? "1" : "0"; }
			set { WebConfigOverwrite = value == "1"; }
		}

		[XmlIgnore]
		public bool AutoSync {
			get { return _AutoSync; }
			set { AGPVars.IsDirty = true; _AutoSync = value; }
		}
		private bool _AutoSync = true;

		[JsonIgnore]
		[XmlAttribute("AutoSync")]
		public string AutoSync_Serialized {
			get { return AutoSync ? "1" : "0"; }
			set { AutoSync = value == "1"; }
		}

		[XmlAttribute("AutoBrowseURL")]
		public string AutoBrowseURL {
			get { return _AutoBrowseURL; }
			set { AGPVars.IsDirty = true; _AutoBrowseURL = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _AutoBrowseURL = String.Empty;

		[XmlIgnore]
		public bool AutoBrowse {
			get { return _AutoBrowse; }
			set { AGPVars.IsDirty = true; _AutoBrowse = value; }
		}
		private bool _AutoBrowse = false;

		[JsonIgnore]
		[XmlAttribute("AutoBrowse")]
		public string AutoBrowse_Serialized {
			get { return AutoBrowse ? "1" : "0"; }
			set { AutoBrowse = value == "1"; }
		}

		[XmlAttribute("BodyStyle")]
		public string BodyStyle {
			get { return _BodyStyle; }
			set { AGPVars.IsDirty = true; _BodyStyle = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _BodyStyle = String.Empty;

		[JsonIgnore]
		[XmlAttribute("OtherGenList")]
		public string OtherGenList {
			get { return _OtherGenList; }
			set { AGPVars.IsDirty = true; _OtherGenList = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _OtherGenList = String.Empty;

		[XmlIgnore]
		public bool OtherGen {
			get { return _OtherGen; }
			set { AGPVars.IsDirty = true; _OtherGen = value; }
		}
		private bool _OtherGen = true;

		[JsonIgnore]
		[XmlAttribute("OtherGen")]
		public string OtherGen_Serialized {
			get { return OtherGen ? "1" : "0"; }
			set { OtherGen = value == "1"; }
		}

		[XmlIgnore]
		public bool OtherExpanded {
			get { return _OtherExpanded; }
			set { AGPVars.IsDirty = true; _OtherExpanded = value; }
		}
		private bool _OtherExpanded = false;

		[JsonIgnore]
		[XmlAttribute("OtherExpanded")]
		public string OtherExpanded_Serialized {
			get { return OtherExpanded ? "1" : "0"; }
			set { OtherExpanded = value == "1"; }
		}

		[XmlIgnore]
		public bool DynamicLoadDB {
			get { return _DynamicLoadDB; }
			set { AGPVars.IsDirty = true; _DynamicLoadDB = value; }
		}
		private bool _DynamicLoadDB = false;

		[JsonIgnore]
		[XmlAttribute("DynamicLoadDB")]
		public string DynamicLoadDB_Serialized {
			get { return DynamicLoadDB ? "1" : "0"; }
			set { DynamicLoadDB = value == "1"; }
		}

		[XmlIgnore]
		public bool MD5Password {
			get { return _MD5Password; }
			set { AGPVars.IsDirty = true; _MD5Password = value; }
		}
		private bool _MD5Password = false;

		[JsonIgnore]
		[XmlAttribute("MD5Password")]
		public string MD5Password_Serialized {
			get { return MD5Password ? "1" : "0"; }
			set { MD5Password = value == "1"; }
		}

		[XmlIgnore]
		public bool CaseSensitivePassword {
			get { return _CaseSensitivePassword; }
			set { AGPVars.IsDirty = true; _CaseSensitivePassword = value; }
		}
		private bool _CaseSensitivePassword = false;

		[JsonIgnore]
		[XmlAttribute("CaseSensitivePassword")]
		public string CaseSensitivePassword_Serialized {
			get { return CaseSensitivePassword ? "1" : "0"; }
			set { CaseSensitivePassword = value == "1"; }
		}

		[XmlIgnore]
		public bool ServerValidate {
			get { return _ServerValidate; }
			set { AGPVars.IsDirty = true; _ServerValidate = value; }
		}
		private bool _ServerValidate = false;

		[JsonIgnore]
		[XmlAttribute("ServerValidate")]
		public string ServerValidate_Serialized {
			get { return ServerValidate ? "1" : "0"; }
			set { ServerValidate = value == "1"; }
		}

		[XmlIgnore]
		public bool ClientValidate {
			get { return _ClientValidate; }
			set { AGPVars.IsDirty = true; _ClientValidate = value; }
		}
		private bool _ClientValidate = true;

		[JsonIgnore]
		[XmlAttribute("ClientValidate")]
		public string ClientValidate_Serialized {
			get { return ClientValidate ? "1" : "0"; }
			set { ClientValidate = value == "1"; }
		}

		[XmlIgnore]
		public int RecPerPage {
			get { return _RecPerPage; }
			set { AGPVars.IsDirty = true; _RecPerPage = value; }
		}
		private int _RecPerPage = 0;

		[JsonIgnore]
		[XmlAttribute("RecPerPage")]
		public string RecPerPage_Serialized {
			get { return RecPerPage.ToString(); }
			set { RecPerPage = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("RecPerPageList")]
		public string RecPerPageList {
			get { return _RecPerPageList; }
			set { AGPVars.IsDirty = true; _RecPerPageList = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RecPerPageList = String.Empty;

		[XmlIgnore]
		public bool PrinterFriendly {
			get { return _PrinterFriendly; }
			set { AGPVars.IsDirty = true; _PrinterFriendly = value; }
		}
		private bool _PrinterFriendly = false;

		[JsonIgnore]
		[XmlAttribute("PrinterFriendly")]
		public string PrinterFriendly_Serialized {
			get { return PrinterFriendly ? "1" : "0"; }
			set { PrinterFriendly = value == "1"; }
		}

		[XmlIgnore]
		public bool ExportHtml {
			get { return _ExportHtml; }
			set { AGPVars.IsDirty = true; _ExportHtml = value; }
		}
		private bool _ExportHtml = false;

		[JsonIgnore]
		[XmlAttribute("ExportHtml")]
		public string ExportHtml_Serialized {
			get { return ExportHtml ? "1" : "0"; }
			set { ExportHtml = value == "1"; }
		}

		[XmlIgnore]
		public bool ExportWord {
			get { return _ExportWord; }
			set { AGPVars.IsDirty = true; _ExportWord = value; }
		}
		private bool _ExportWord = false;

		[JsonIgnore]
		[XmlAttribute("ExportWord")]
		public string ExportWord_Serialized {
			get { return ExportWord ? "1" : "0"; }
			set { ExportWord = value == "1"; }
		}

		[XmlIgnore]
		public bool ExportExcel {
			get { return _ExportExcel; }
			set { AGPVars.IsDirty = true; _ExportExcel = value; }
		}
		private bool _ExportExcel = false;

		[JsonIgnore]
		[XmlAttribute("ExportExcel")]
		public string ExportExcel_Serialized {
			get { return ExportExcel ? "1" : "0"; }
			set { ExportExcel = value == "1"; }
		}

		[XmlIgnore]
		public bool ExportXml {
			get { return _ExportXml; }
			set { AGPVars.IsDirty = true; _ExportXml = value; }
		}
		private bool _ExportXml = false;

		[JsonIgnore]
		[XmlAttribute("ExportXml")]
		public string ExportXml_Serialized {
			get { return ExportXml ? "1" : "0"; }
			set { ExportXml = value == "1"; }
		}

		[XmlIgnore]
		public bool ExportCsv {
			get { return _ExportCsv; }
			set { AGPVars.IsDirty = true; _ExportCsv = value; }
		}
		private bool _ExportCsv = false;

		[JsonIgnore]
		[XmlAttribute("ExportCsv")]
		public string ExportCsv_Serialized {
			get { return ExportCsv ? "1" : "0"; }
			set { ExportCsv = value == "1"; }
		}

		[XmlIgnore]
		public bool ExportEmail {
			get { return _ExportEmail; }
			set { AGPVars.IsDirty = true; _ExportEmail = value; }
		}
		private bool _ExportEmail = false;

		[JsonIgnore]
		[XmlAttribute("ExportEmail")]
		public string ExportEmail_Serialized {
			get { return ExportEmail ? "1" : "0"; }
			set { ExportEmail = value == "1"; }
		}

		[XmlIgnore]
		public bool ExportPDF {
			get { return _ExportPDF; }
			set { AGPVars.IsDirty = true; _ExportPDF = value; }
		}
		private bool _ExportPDF = false;

		[JsonIgnore]
		[XmlAttribute("ExportPDF")]
		public string ExportPDF_Serialized {
			get { return ExportPDF ? "1" : "0"; }
			set { ExportPDF = value == "1"; }
		}

		[XmlAttribute("ExportType")]
		public string ExportType {
			get { return _ExportType; }
			set { AGPVars.IsDirty = true; _ExportType = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ExportType = String.Empty;

		[XmlIgnore]
		public int RecPerRow {
			get { return _RecPerRow; }
			set { AGPVars.IsDirty = true; _RecPerRow = value; }
		}
		private int _RecPerRow = 0;

		[JsonIgnore]
		[XmlAttribute("RecPerRow")]
		public string RecPerRow_Serialized {
			get { return RecPerRow.ToString(); }
			set { RecPerRow = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlIgnore]
		public bool MultiDelete {
			get { return _MultiDelete; }
			set { AGPVars.IsDirty = true; _MultiDelete = value; }
		}
		private bool _MultiDelete = false;

		[JsonIgnore]
		[XmlAttribute("MultiDelete")]
		public string MultiDelete_Serialized {
			get { return MultiDelete ? "1" : "0"; }
			set { MultiDelete = value == "1"; }
		}

		[XmlIgnore]
		public int SortType {
			get { return _SortType; }
			set { AGPVars.IsDirty = true; _SortType = value; }
		}
		private int _SortType = 0;

		[JsonIgnore]
		[XmlAttribute("SortType")]
		public string SortType_Serialized {
			get { return SortType.ToString(); }
			set { SortType = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlIgnore]
		public int PagerStyle {
			get { return _PagerStyle; }
			set { AGPVars.IsDirty = true; _PagerStyle = value; }
		}
		private int _PagerStyle = 0;

		[JsonIgnore]
		[XmlAttribute("PagerStyle")]
		public string PagerStyle_Serialized {
			get { return PagerStyle.ToString(); }
			set { PagerStyle = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlIgnore]
		public bool TopPageLink {
			get { return _TopPageLink; }
			set { AGPVars.IsDirty = true; _TopPageLink = value; }
		}
		private bool _TopPageLink = false;

		[JsonIgnore]
		[XmlAttribute("TopPageLink")]
		public string TopPageLink_Serialized {
			get { return TopPageLink ? "1" : "0"; }
			set { TopPageLink = value == "1"; }
		}

		[XmlIgnore]
		public bool BottomPageLink {
			get { return _BottomPageLink; }
			set { AGPVars.IsDirty = true; _BottomPageLink = value; }
		}
		private bool _BottomPageLink = true;

		[JsonIgnore]
		[XmlAttribute("BottomPageLink")]
		public string BottomPageLink_Serialized {
			get { return BottomPageLink ? "1" : "0"; }
			set { BottomPageLink = value == "1"; }
		}

		[XmlIgnore]
		public bool LinkOnLeft {
			get { return _LinkOnLeft; }
			set { AGPVars.IsDirty = true; _LinkOnLeft = value; }
		}
		private bool _LinkOnLeft = false;

		[JsonIgnore]
		[XmlAttribute("LinkOnLeft")]
		public string LinkOnLeft_Serialized {
			get { return LinkOnLeft ? "1" : "0"; }
			set { LinkOnLeft = value == "1"; }
		}

		[XmlIgnore]
		public int RepeatColumns {
			get { return _RepeatColumns; }
			set { AGPVars.IsDirty = true; _RepeatColumns = value; }
		}
		private int _RepeatColumns = 0;

		[JsonIgnore]
		[XmlAttribute("RepeatColumns")]
		public string RepeatColumns_Serialized {
			get { return RepeatColumns.ToString(); }
			set { RepeatColumns = Convert.ToInt32(String.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("AppRootFolder")]
		public string AppRootFolder {
			get { return _AppRootFolder; }
			set { AGPVars.IsDirty = true; _AppRootFolder = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _AppRootFolder = String.Empty;

		[XmlAttribute("RootRelativePath")]
		public string RootRelativePath {
			get { return _RootRelativePath; }
			set { AGPVars.IsDirty = true; _RootRelativePath = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RootRelativePath = String.Empty;

		[XmlAttribute("RecipientEmail")]
		public string RecipientEmail {
			get { return _RecipientEmail; }
			set { AGPVars.IsDirty = true; _RecipientEmail = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _RecipientEmail = String.Empty;

		[XmlAttribute("SMTPServerUsername")]
		public string SMTPServerUsername {
			get { return _SMTPServerUsername; }
			set { AGPVars.IsDirty = true; _SMTPServerUsername = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SMTPServerUsername = String.Empty;

		[XmlAttribute("SMTPServerPassword")]
		public string SMTPServerPassword {
			get { return _SMTPServerPassword; }
			set { AGPVars.IsDirty = true; _SMTPServerPassword = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _SMTPServerPassword = String.Empty;

		[XmlAttribute("FavIcon")]
		public string FavIcon {
			get { return _FavIcon; }
			set { AGPVars.IsDirty = true; _FavIcon = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _FavIcon = String.Empty;

		[XmlAttribute("LoginOption")]
		public string LoginOption {
			get { return _LoginOption; }
			set { AGPVars.IsDirty = true; _LoginOption = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _LoginOption = String.Empty;

		[XmlIgnore]
		public bool ChartMenuItems {
			get { return _ChartMenuItems; }
			set { AGPVars.IsDirty = true; _ChartMenuItems = value; }
		}
		private bool _ChartMenuItems = false;

		[JsonIgnore]
		[XmlAttribute("ChartMenuItems")]
		public string ChartMenuItems_Serialized {
			get { return ChartMenuItems ? "1" : "0"; }
			set { ChartMenuItems = value == "1"; }
		}

		[XmlIgnore]
		public bool UseDropDownForExport {
			get { return _UseDropDownForExport; }
			set { AGPVars.IsDirty = true; _UseDropDownForExport = value; }
		}
		private bool _UseDropDownForExport = false;

		[JsonIgnore]
		[XmlAttribute("UseDropDownForExport")]
		public string UseDropDownForExport_Serialized {
			get { return UseDropDownForExport ? "1" : "0"; }
			set { UseDropDownForExport = value == "1"; }
		}

		[JsonIgnore, XmlIgnore]
		public int MainFormHandle { get; set; }

		[XmlIgnore]
		public bool Publish {
			get { return _Publish; }
			set { AGPVars.IsDirty = true; _Publish = value; }
		}
		private bool _Publish = false;

		[JsonIgnore]
		[XmlAttribute("Publish")]
		public string Publish_Serialized {
			get { return Publish ? "1" : "0"; }
			set { Publish = value == "1"; }
		}

		// Return true if some tables need to be generated as report
		[XmlIgnore]
		public bool GenReports {
			get {
				foreach (AGPTable TBL in DB._Tables)
					if (TBL.TblGenReport) return true;
				return false;
			}
		}

		[XmlAttribute("ReportsTbl")]
		public string ReportsTbl {
			get { return _ReportsTbl; }
			set { AGPVars.IsDirty = true; _ReportsTbl = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ReportsTbl;

		[XmlAttribute("ReportsReportNameFld")]
		public string ReportsReportNameFld {
			get { return _ReportsReportNameFld; }
			set { AGPVars.IsDirty = true; _ReportsReportNameFld = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ReportsReportNameFld;

		[XmlAttribute("ReportsReportTypeFld")]
		public string ReportsReportTypeFld {
			get { return _ReportsReportTypeFld; }
			set { AGPVars.IsDirty = true; _ReportsReportTypeFld = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ReportsReportTypeFld;

		[XmlAttribute("ReportsFilterNameFld")]
		public string ReportsFilterNameFld {
			get { return _ReportsFilterNameFld; }
			set { AGPVars.IsDirty = true; _ReportsFilterNameFld = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ReportsFilterNameFld;

		[XmlAttribute("ReportsUserNameFld")]
		public string ReportsUserNameFld {
			get { return _ReportsUserNameFld; }
			set { AGPVars.IsDirty = true; _ReportsUserNameFld = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ReportsUserNameFld;

		[XmlAttribute("ReportsDateTimeFld")]
		public string ReportsDateTimeFld {
			get { return _ReportsDateTimeFld; }
			set { AGPVars.IsDirty = true; _ReportsDateTimeFld = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ReportsDateTimeFld;

		[XmlAttribute("ReportsUrlFld")]
		public string ReportsUrlFld {
			get { return _ReportsUrlFld; }
			set { AGPVars.IsDirty = true; _ReportsUrlFld = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ReportsUrlFld;

		[XmlAttribute("ReportsIpFld")]
		public string ReportsIpFld {
			get { return _ReportsIpFld; }
			set { AGPVars.IsDirty = true; _ReportsIpFld = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ReportsIpFld;

		[XmlAttribute("ReportsParmsFld")]
		public string ReportsParmsFld {
			get { return _ReportsParmsFld; }
			set { AGPVars.IsDirty = true; _ReportsParmsFld = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _ReportsParmsFld;

		[XmlAttribute("JavaScripts")]
		public string JavaScripts {
			get { return _JavaScripts; }
			set { AGPVars.IsDirty = true; _JavaScripts = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _JavaScripts;

		[XmlAttribute("StyleSheets")]
		public string StyleSheets {
			get { return _StyleSheets; }
			set { AGPVars.IsDirty = true; _StyleSheets = String.IsNullOrEmpty(value) ? String.Empty : value; }
		}
		private string _StyleSheets;

		// Custom properties
		[JsonIgnore]
		[XmlElement("Properties")]
		[ComVisible(false)]
		public XmlCDataSection Properties_Serialized {
			get {
				XmlDocument XML = new XmlDocument();
				return XML.CreateCDataSection(JsonConvert.SerializeObject(Properties));
			}
			set {
				Properties = JsonConvert.DeserializeObject<List<AGProperty>>(value.Value);
			}
		}

		internal AGProperty PropertyItem(string Name) {
			return Properties.Find(p => p.Id == Name);
		}

		// Database
		[XmlElement("Database")]
		public AGPDatabase DB = new AGPDatabase();

		[JsonIgnore, XmlIgnore]
		internal AGPDatabase DBSchema = null;

		[JsonIgnore, XmlIgnore]
		internal AGPDatabase LinkDBSchema = null;

		[JsonIgnore, XmlIgnore]
		internal AGPDatabase CustomViewSchema = null;

		// Link Databases

		[JsonProperty(PropertyName = "LINKDBS")]
		[XmlElement("LinkDatabase")]
		[ComVisible(false)]
		public List<AGPLinkDatabase> LinkDBs = new List<AGPLinkDatabase>();

		[JsonIgnore, XmlIgnore]
		public AGPDatabases LINKDBS = new AGPDatabases();

		[JsonIgnore, XmlIgnore]
		public string ProjErrDb = string.Empty;

		private int m_curDBSeq = 0;

		// Extensions
		[JsonProperty(PropertyName = "Extensions")]
		[XmlElement("Extension")]
		[ComVisible(false)]
		public List<AGPExtension> _Extensions = new List<AGPExtension>();

		[JsonIgnore, XmlIgnore]
		public AGPExtensions Extensions = new AGPExtensions();

		private string m_CurrentExtName = string.Empty;

		private int m_CurrentExtSeq = 0;

		// Master Detail
		[XmlElement("MasterDetail")]
		[ComVisible(false)]
		public List<AGPMasterDetail> MasterDetails = new List<AGPMasterDetail>();

		private int m_curMdSeq = 0;

		// Custom Scripts
		[XmlElement("CustomScript")]
		[ComVisible(false)]
		public List<AGPCustomScript> CustomScripts = new List<AGPCustomScript>();

		private int m_curScriptSeq = 0;

		// Menu
		[JsonProperty(PropertyName = "Menus")]
		[XmlElement("Menu")]
		[ComVisible(false)]
		public List<AGPMenu> _Menus = new List<AGPMenu>();

		[JsonIgnore, XmlIgnore]
		public AGPMenus Menus = new AGPMenus();

		// Language
		[JsonIgnore]
		[XmlElement("ProjectPhrase")]
		[ComVisible(false)]
		public List<AGPLanguage.AGProjectPhrase> ProjectPhrases = new List<AGPLanguage.AGProjectPhrase>();

		[JsonIgnore]
		[XmlElement("MenuPhrase")]
		[ComVisible(false)]
		public List<AGPLanguage.AGMenuPhrase> MenuPhrases = new List<AGPLanguage.AGMenuPhrase>();

		[JsonIgnore]
		[XmlElement("TablePhrase")]
		[ComVisible(false)]
		public List<AGPLanguage.AGTablePhrase> TablePhrases = new List<AGPLanguage.AGTablePhrase>();

		[JsonIgnore]
		[XmlElement("ChartPhrase")]
		[ComVisible(false)]
		public List<AGPLanguage.AGChartPhrase> ChartPhrases = new List<AGPLanguage.AGChartPhrase>();

		[JsonProperty(PropertyName = "FieldPhrases")]
		[XmlElement("FieldPhrase")]
		[ComVisible(false)]
		public List<AGPLanguage.AGFieldPhrase> FieldPhrases = new List<AGPLanguage.AGFieldPhrase>();

		// Controls

		[XmlIgnore, ComVisible(false)]
		public List<AGPControl> Controls = new List<AGPControl>();

		[JsonIgnore, XmlIgnore]
		internal Dictionary<string, string> ControlFileMetaData = new Dictionary<string, string>();

		[JsonIgnore, XmlIgnore]
		internal List<AGPControl> ExtControls = new List<AGPControl>();

		[JsonIgnore, XmlIgnore]
		internal Dictionary<string, string> ExtControlFileMetaData = new Dictionary<string, string>();

		private int m_CurrentControlIndex = 0;

		[JsonIgnore, XmlIgnore]
		public AGControlItems ControlList = new AGControlItems();

		internal List<AGProjectCommit> _ProjectCommits = new List<AGProjectCommit>();

		[XmlIgnore, ComVisible(false)]
		public AGPCodeBase CodeBase = new AGPCodeBase();

		// Language
		[JsonIgnore, XmlIgnore]
		public AGPLanguage Language = new AGPLanguage();

		// Keywords
		[JsonIgnore, XmlIgnore]
		public AGPKeyword Keyword = new AGPKeyword();

		// Filter
		[JsonIgnore, XmlIgnore]
		public AGPFilter Filter = new AGPFilter();

		[JsonProperty(PropertyName = "AdvancedFilters")]
		[XmlIgnore, ComVisible(false)]
		public List<AGPFilter.AGFilterGroup> Filters = new List<AGPFilter.AGFilterGroup>();

		// Cache
		[JsonIgnore, XmlIgnore]
		internal AGPCache GenCache = null;

		// File Cache
		[JsonIgnore, XmlIgnore]
		internal string GenCacheExt = "js";

		[JsonIgnore, XmlIgnore]
		internal AGPFileCache FileCache = new AGPFileCache();

		// Settings
		[JsonIgnore, XmlIgnore]
		internal AGPSettings Settings = new AGPSettings();

		// Constructor
		public AGPProject() {
			ProjID = AGPVars.STATUS.GetGUID();
			Product = AGPVars.ProductName;
			Version = AGPVars.ProductFullVersion;
			Settings.Load(ref Properties);
			Keyword.Load(common.LoadRegDefault("Keyword"));
		}

		[ComVisible(false)]
		public class AGProperty {
			public string Id;
			public string Type;
			public object Value;
		}
	}
}
