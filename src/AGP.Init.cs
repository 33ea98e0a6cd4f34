/*
 * Sets up a report-generation engine and drives part of its output: the constructor fills shared
 * AGPVars product and version values, builds registry section paths, ensures per-user working
 * folders exist, creates the project object and loads theme styles and defaults. GenOtherScript
 * picks project controls by type and condition and queues one generateFile script call per output
 * file into objNodeJsScript. CopyAllFilesAndFolders, OutputFile and OutputFolder are helpers for
 * copying and overwrite decisions. Errors are not thrown but written to Project.ProjErr, which
 * callers and later steps check before going on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;

namespace DORLERO
{
	public partial class AGP
	{
		/// <summary>
		/// Recursively copies a folder, overwriting existing files. On the first failure it stores
		/// a message in Project.ProjErr and returns, leaving files already copied in place.
		/// Recursive calls do not check ProjErr, so a failure in one subfolder does not stop its
		/// siblings, and a later failure replaces the earlier message.
		/// </summary>
		private void CopyAllFilesAndFolders(string infolder, string outfolder, bool copySubDirs = true)
		{
			DirectoryInfo sourceDir = new DirectoryInfo(infolder);
			if (!sourceDir.Exists)
			{
				Project.ProjErr = "Copy folder " + infolder + " failed. Folder not exists.";
				return;
			}
			// Subfolders are listed before the destination is created, so a destination created
			// inside the source by this call is not copied into itself at this level.
			DirectoryInfo[] subDirs = sourceDir.GetDirectories();
			if (!Directory.Exists(outfolder))
			{
				try
				{
					Directory.CreateDirectory(outfolder);
				}
				catch (UnauthorizedAccessException ex)
				{
					Project.ProjErr = "Create directory " + outfolder + " failed. UnauthorizedAccessException: " + ex.Message;
					return;
				}
				catch (IOException ex)
				{
					Project.ProjErr = "Create directory " + outfolder + " failed. IOException: " + ex.Message;
					return;
				}
				catch (Exception ex)
				{
					Project.ProjErr = "Create directory " + outfolder + " failed. Exception: " + ex.Message;
					return;
				}
			}
			FileInfo[] files = sourceDir.GetFiles();
			foreach (FileInfo file in files)
			{
				string destFile = Path.Combine(outfolder, file.Name);
				try
				{
					file.CopyTo(destFile, true);
				}
				catch (UnauthorizedAccessException ex)
				{
					Project.ProjErr = "Copy file to " + destFile + " failed. UnauthorizedAccessException: " + ex.Message;
					return;
				}
				catch (IOException ex)
				{
					Project.ProjErr = "Copy file to " + destFile + " failed. IOException: " + ex.Message;
					return;
				}
				catch (Exception ex)
				{
					Project.ProjErr = "Copy file to " + destFile + " failed. Exception: " + ex.Message;
					return;
				}
			}
			if (copySubDirs)
			{
				foreach (DirectoryInfo subDir in subDirs)
				{
					string destSubDir = Path.Combine(outfolder, subDir.Name);
					CopyAllFilesAndFolders(subDir.FullName, destSubDir, copySubDirs);
				}
			}
		}

		/// <summary>
		/// Returns how many files a test run would write. The type list is split on commas and
		/// compared case-insensitively but not trimmed, so "page, report" only matches " report"
		/// with its leading space. Controls are visited from index 1 to ControlCount.
		/// </summary>
		private int GenOtherScript(bool testrun, string CtrlType, bool Overwrite)
		{
			int count = 0;
			string[] ctrlTypes = CtrlType.Split(',');
			for (int index = 1; index <= Project.ControlCount; index++)
			{
				AGPControl ctrl = Project.ControlItem(index);
				bool generate = false;
				foreach (string ctrlType in ctrlTypes)
				{
					if (ctrlType.ToLowerInvariant() == ctrl.CtrlType.ToLowerInvariant())
					{
						generate = true;
						break;
					}
				}
				if (generate)
					generate = CheckCond(ctrl.CtrlCond, null);
				if (generate)
				{
					ctrl.CtrlSkipHeaderFooter = false;
					string itemId = CtrlItemId(ctrl);
					// A matching ControlList entry decides the final outcome. It can switch off a
					// control that passed the type and condition checks, and it supplies the
					// header/footer flag.
					if (Project.ControlList.ItemExist(itemId))
					{
						generate = Project.ControlList.Item(itemId).ItemGen;
						ctrl.CtrlSkipHeaderFooter = Project.ControlList.Item(itemId).ItemSkipHeaderFooter;
					}
				}
				if (!generate)
					continue;
				// A test run only resolves and records the destination path. Because OutputFile
				// always returns true in a test run, every selected control is counted.
				if (testrun)
				{
					string fileName = GetFileNameByCtrl(ctrl, string.Empty, string.Empty);
					string folder = GetFolder(ctrl.CtrlOFolderID, ctrl.CtrlOFolder);
					string destFile = OutDSN(folder, fileName, testrun);
					if (Project.ControlList.ItemExist(ctrl.CtrlID))
						Project.ControlList.Item(ctrl.CtrlID).ItemDest = destFile;
					if (OutputFile(destFile, true, true, testrun))
						count++;
				}
				else
				{
					string tmpFileName = string.Empty;
					if (ctrl.CtrlType != "system")
						tmpFileName = GetTmpFileName(ctrl);
					string fileName = GetFileNameByCtrl(ctrl, string.Empty, string.Empty);
					if (ctrl.CtrlType != "system")
					{
						// Stops before queuing further work once an error is recorded or the
						// status object reports cancellation, returning the count so far.
						if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled())
							return count;
						AGPVars.STATUS.SendMessage("Preparing generation for file " + fileName + "...\r\n", false);
					}
					string folder = GetFolder(ctrl.CtrlOFolderID, ctrl.CtrlOFolder);
					string destFile = OutDSN(folder, fileName, testrun);
					if (ctrl.CtrlType != "system")
					{
						WriteGenLog(destFile);
						// Reduces the template path to a bare name. For example "C:\tpl\list.js"
						// becomes "list" once the folder up to the last backslash and the text
						// from the last dot are removed.
						string templateName = tmpFileName;
						if (tmpFileName.LastIndexOf("\\") >= 0)
							templateName = tmpFileName.Substring(tmpFileName.LastIndexOf("\\") + 1);
						if (templateName.LastIndexOf(".") >= 0)
							templateName = templateName.Substring(0, templateName.LastIndexOf("."));
						string destName = destFile;
						if (destFile.LastIndexOf("\\") >= 0)
							destName = destFile.Substring(destFile.LastIndexOf("\\") + 1);
						// Batch controls are logged but get no script call. Every other non-system
						// control adds a generateFile line; the template name goes in unquoted,
						// while the paths and ID are JS-encoded inside quotes.
						if (ctrl.CtrlType != "batch")
						{
							objNodeJsScript.Add("generateFile('" + AGPVars.JsEncode(destFile) + "', '" + AGPVars.JsEncode(destName) + "', " + templateName + ", '" + AGPVars.JsEncode(ctrl.CtrlID) + "', null, null, null, " + (ctrl.CtrlSkipHeaderFooter ? "true" : "false") + ");\r\n");
							// Outside a test run count is not raised here; queued files are
							// tallied in gen_file_count.
							gen_file_count++;
						}
					}
					if (Project.ControlList.ItemExist(ctrl.CtrlID))
						Project.ControlList.Item(ctrl.CtrlID).ItemDest = destFile;
					if (!string.IsNullOrEmpty(Project.ProjErr))
					{
						// Prefixes the stored error with the display name and control ID so the
						// message shows which control failed.
						Project.ProjErr = AGPVars.ProductDispName + ": Generate " + ctrl.CtrlID + " page error\r\n" + Project.ProjErr;
						return count;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Decides whether a file may be written: true in a test run, when the file does not exist,
		/// or when an exception is raised. Otherwise the Overwrite flag decides.
		/// </summary>
		private bool OutputFile(string FileName, bool Overwrite, bool prompt, bool testrun)
		{
			try
			{
				if (testrun)
					return true;
				if (!File.Exists(FileName))
					return true;
				return Overwrite;
			}
			catch (Exception)
			{
				return true;
			}
		}

		/// <summary>
		/// Same decision as OutputFile, applied to a folder.
		/// </summary>
		private bool OutputFolder(string foldername, bool Overwrite, bool prompt, bool testrun)
		{
			try
			{
				if (testrun)
					return true;
				if (!Directory.Exists(foldername))
					return true;
				return Overwrite;
			}
			catch (Exception)
			{
				return true;
			}
		}

		/// <summary>
		/// Receives the generateFile calls in control order.
		/// </summary>
		private List<string> objNodeJsScript = new List<string>();
		private List<string> ExceptionFileList = new List<string>();
		private List<string> objNodeJsBatchScript = new List<string>();
		private List<AGSyncItem> SyncList = new List<AGSyncItem>();
		private string sDBConnStr = "";
		private object sDb = null;
		private object sHost = null;
		private object sPass = null;
		private object sUser = null;
		private string sPort = "";
		private string sDefaultUrl = "";
		private string sDefaultFn = "";
		private string sDefaultExt = "";
		private string sDefaultFnX = "";
		private string sDefaultExtX = "";
		private string sUserfile = "";
		private string sArName = "";
		private int iArIdx = 0;
		private List<string> objContent = new List<string>();
		private List<string> objScript = new List<string>();
		private List<string> objScriptOut = new List<string>();
		private int script_cnt = 0;
		private int script_cnt_all = 0;
		private int gen_file_count = 0;
		private velriRio.Encrypt m_pwd = new velriRio.Encrypt();
		private XmlDocument m_extXml = new XmlDocument();
		public int lhWnd = 0;
		private velriRio.Unzip m_cUnzip = null;
		private string sLangFile = "";
		private string sDefaultLangFile = "";
		private string sKeywordFile = "";
		private int m_JSCount = 0;
		private AGJSCtrl[] m_JSCtrl = null;
		private List<string> FileCacheList = new List<string>();

		/// <summary>
		/// The version parts are assigned before ProductVersion is read for the project, template
		/// and registry section paths. PROJ is created before LoadBootstrapSettings and LoadDefault
		/// run.
		/// </summary>
		public AGP()
		{
			AGPVars.SystemObjectName = "SYSTEMFUNCTIONS";
			AGPVars.StringBuilderName = "StringBuilder";
			FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			int majorVersion = versionInfo.FileMajorPart;
			int minorVersion = versionInfo.FileMinorPart;
			int buildVersion = versionInfo.FileBuildPart;
			// Only major versions below 13 set ProductMetaVersion. For example 12 stores "12",
			// while 13 leaves the existing value unchanged.
			if (majorVersion < 13)
				AGPVars.ProductMetaVersion = majorVersion.ToString();
			AGPVars.ProductMajorVersion = majorVersion.ToString();
			AGPVars.ProductMinorVersion = minorVersion.ToString();
			AGPVars.ProductRevisionVersion = buildVersion.ToString();
			AGPVars.ProjectFileVersion = AGPVars.ProductVersion;
			AGPVars.TemplateVersion = AGPVars.ProductVersion;
			m_cUnzip = new velriRio.UnzipClass();
			AGPVars.ProjectType = "ASP.NET";
			AGPVars.ProjectExt = "nrp";
			AGPVars.ProductCode = "ASRX";
			AGPVars.ProductName = "ASPNETReportMaker";
			AGPVars.ProductDispName = "ASP.NET Report Maker";
			common.reg_Section_Settings = "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\Settings";
			common.reg_Section_Settings_General = common.reg_Section_Settings + "\\General";
			common.reg_Section_Settings_Project = common.reg_Section_Settings + "\\Project";
			common.reg_Section_Settings_Database = common.reg_Section_Settings + "\\Database";
			common.reg_Section_Settings_Table = common.reg_Section_Settings + "\\Table";
			common.reg_Section_Settings_Chart = common.reg_Section_Settings + "\\Chart";
			common.reg_Section_Settings_Trendline = common.reg_Section_Settings + "\\Trendline";
			common.reg_Section_Settings_Field = common.reg_Section_Settings + "\\Field";
			common.reg_Section_AdvancedFilters = "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\AdvancedFilters";
			common.reg_Section_Extensions = "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\Extensions";
			common.reg_Section_ODBC = "Software\\ODBC\\ODBC.INI";
			common.reg_Section_ODBCINST = "Software\\ODBC\\ODBCINST.INI";
			string installPath = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "InstallPath");
			// When InstallPath is missing or empty in the current-user settings,
			// CopyFromLocalMachine runs before any further settings are read.
			if (string.IsNullOrEmpty(installPath))
				CopyFromLocalMachine();
			common.reg_ValueKey = "Template";
			common.LoadRegValue("HKCU", common.reg_Section_Settings_Project, common.reg_ValueKey);
			AGPVars.PersonalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			AGPVars.RootFolder = AGPVars.PersonalFolder;
			// The working root is the user's Personal folder plus the product name passed through
			// ProperPathName. Its Backup and Report subfolders are each ensured by ForceFolder.
			AGPVars.RootFolder = AGPVars.RootFolder.Trim() + "\\" + common.ProperPathName(AGPVars.ProductName);
			common.ForceFolder(AGPVars.RootFolder);
			AGPVars.BackupFolder = AGPVars.RootFolder + "\\Backup";
			common.ForceFolder(AGPVars.BackupFolder);
			AGPVars.ReportFolder = AGPVars.RootFolder + "\\Report";
			common.ForceFolder(AGPVars.ReportFolder);
			AGPVars.PROJ = new AGPProject();
			LoadBootstrapSettings();
			LoadDefault();
			AGPVars.EWSQL = new ewsqlx2.ewSQL();
		}

		/// <summary>
		/// Applies style id/value pairs from bootstrap.xml in the theme folder, then from the
		/// project theme's own file. The theme file is read second, so its SetV calls come after
		/// the base ones for any shared id.
		/// </summary>
		private void LoadBootstrapSettings()
		{
			string themeFolder = common.LoadRegDefault("ThemeFolder");
			string bootstrapFile = common.ProperFolderName(themeFolder) + "bootstrap.xml";
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(bootstrapFile);
				XmlNodeList styles = doc.DocumentElement.SelectNodes("//theme/style");
				foreach (XmlNode style in styles)
				{
					string id = common.GetNodeAtt(style, "id");
					string value = common.GetNodeAtt(style, "value");
					SetV(id, value);
				}
			}
			catch
			{
			}
			if (!string.IsNullOrEmpty(Project.ApplicationTheme))
			{
				// The file name is the lower-cased theme name: a theme of "Dark" reads "dark.xml".
				string themeFile = common.ProperFolderName(themeFolder) + Project.ApplicationTheme.ToLowerInvariant() + ".xml";
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(themeFile);
					XmlNodeList styles = doc.DocumentElement.SelectNodes("//theme/style");
					foreach (XmlNode style in styles)
					{
						string id = common.GetNodeAtt(style, "id");
						string value = common.GetNodeAtt(style, "value");
						SetV(id, value);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Clears the shared PROJ reference when this instance is finalized.
		/// </summary>
		~AGP()
		{
			AGPVars.PROJ = null;
		}

		/// <summary>
		/// Entry type held in SyncList; every field starts as an empty string, not null.
		/// </summary>
		private class AGSyncItem
		{
			public string ItemAction = string.Empty;
			public string ItemType = string.Empty;
			public string ItemTableName = string.Empty;
			public string ItemFieldName = string.Empty;
			public string ItemMessage = string.Empty;
			public string ItemNewTableName = string.Empty;
			public string ItemNewFieldName = string.Empty;

			public AGSyncItem()
			{
			}
		}

		public struct AGJSScript
		{
			public string JSID;
			public string JSDefaultMsg;
			public string JSScript;

			/// <summary>
			/// Returns an instance whose strings are empty rather than null.
			/// </summary>
			public static AGJSScript CreateInstance()
			{
				return new AGJSScript { JSID = string.Empty, JSDefaultMsg = string.Empty, JSScript = string.Empty };
			}
		}

		public struct AGJSCtrl
		{
			public string JSCtrlID;
			public string JSCtrlType;
			public string JSCtrlIFile;
			public string JSCtrlFormScript;
			public string JSCtrlParm;
			public short JSCtrlJSCnt;
			public AGJSScript[] JSCtrlScript;

			/// <summary>
			/// Strings start empty, while JSCtrlScript stays null and JSCtrlJSCnt stays 0 until
			/// filled.
			/// </summary>
			public static AGJSCtrl CreateInstance()
			{
				return new AGJSCtrl { JSCtrlID = string.Empty, JSCtrlType = string.Empty, JSCtrlIFile = string.Empty, JSCtrlFormScript = string.Empty, JSCtrlParm = string.Empty };
			}
		}
	}
}
