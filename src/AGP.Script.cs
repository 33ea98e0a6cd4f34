/*
 * Builds the Node.js script that drives code generation for the current project and runs it with
 * node. GenScript checks the database, resolves the template and extension folders against the
 * generation cache, loads and version-checks control.xml, and merges extensions. It then validates
 * and caches each control and collects the script lines in objNodeJsScript before writing them to
 * the cache folder. SetupNodeJsScript writes the shared preamble used by both GenScript and
 * RunScriptFunction, and CreateSyscodeFile assembles the system-function module from XML-listed
 * fragments. Failures are reported through Project.ProjErr together with an empty-string or false
 * result.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace DORLERO
{
	public partial class AGP
	{
		/// <summary>
		/// Only names already stored under the Project (and, when DBCnt is non-zero, Database)
		/// settings keys are rewritten. Each one takes the current value of the same-named public
		/// property and keeps the stored value kind. Names with no matching property, or whose
		/// property is null, keep their old registry value.
		/// </summary>
		public void SaveDefault()
		{
			RegistryKey objReg; // Reg object
			string sSec; // Section name
			string[] arrName;
			int intCnt;
			int i;
			string sName;
			object objValue;
			RegistryValueKind regKind = new RegistryValueKind();
			PropertyInfo prop;
			object objDefault;
			objReg = Registry.CurrentUser;

			// Project
			sSec = common.reg_Section_Settings + "\\Project";
			objReg = Registry.CurrentUser;
			RegistryKey objRegKey = objReg.OpenSubKey(sSec);
			if (objRegKey != null) {
				arrName = objRegKey.GetValueNames();
				intCnt = arrName.Length;
				for (i = 0; i < intCnt; i++) {
					sName = arrName[i];
					objValue = objRegKey.GetValue(sName);
					regKind = objRegKey.GetValueKind(sName);
					// GetProperty matches names case-sensitively, so a registry value whose name
					// differs only in case from a property is skipped.
					prop = Project.GetType().GetProperty(sName);
					if (prop != null) {
						objDefault = prop.GetValue(Project, null);
						if (objDefault != null) common.SaveRegValue("HKCU", sSec, sName, regKind, objDefault);
					}
				}
				objRegKey.Close();
			}

			// Database
			if (DBCnt != 0) {
				sSec = common.reg_Section_Settings + "\\Database";
				objRegKey = objReg.OpenSubKey(sSec);
				if (objRegKey != null) {
					arrName = objRegKey.GetValueNames();
					intCnt = arrName.Length;
					for (i = 0; i < intCnt; i++) {
						sName = arrName[i];
						objValue = objRegKey.GetValue(sName);
						regKind = objRegKey.GetValueKind(sName);
						prop = Project.DB.GetType().GetProperty(sName);
						if (prop != null) {
							objDefault = prop.GetValue(Project.DB, null);
							if (objDefault != null) common.SaveRegValue("HKCU", sSec, sName, regKind, objDefault);
						}
					}
					objRegKey.Close();
				}
			}
			// The user code path is always saved, even when neither settings key exists.
			common.SaveRegValue("HKCU", common.reg_Section_Settings_General, "UserCode", RegistryValueKind.String, sUserfile);
		}

		/// <summary>
		/// Produces the operator list for a field search, with a "USER SELECT" entry placed before
		/// the type-specific operators, each on its own CRLF-separated line.
		/// </summary>
		public string FldSrchOprs(int ftype) {
			string cCrLf = "\r\n";
			return "USER SELECT" + cCrLf + FldSrchOprsList(ftype);
		}

		/// <summary>
		/// Boolean fields get only "=" and "&lt;&gt;". Other non-string fields add the five
		/// comparison operators, giving 7 entries. String fields also add the three pattern
		/// operators, giving 10.
		/// </summary>
		private string FldSrchOprsList(int ftype) {
			String cCrLf = "\r\n";
			string result = "=" + cCrLf + "<>";
			string comparison = "<" + cCrLf + "<=" + cCrLf + ">" + cCrLf + ">=" + cCrLf + "BETWEEN";
			string pattern = "LIKE" + cCrLf + "NOT LIKE" + cCrLf + "STARTS WITH";

			if (AGPVars.GetFieldType(ftype) == ControlType.Bool) {
			} else {
				if (AGPVars.GetFieldType(ftype) == ControlType.Str)  {
					result += cCrLf + comparison + cCrLf + pattern;
				} else {
					result += cCrLf + comparison;
				}
			}
			return result;
		}

		private void SetDefaultLogo() {
			if (AGPVars.STATUS.IsValidUser()) {
			} else {
				Project.HeaderLogo = AGPVars.ProductDispName + " " + AGPVars.ProductMetaVersion;
				Project.FooterText = "&copy;" + DateTime.Now.Year.ToString() + " pelbeDex Technology Ltd. All rights reserved.";
			}
		}

		/// <summary>
		/// Returns the full path of the generated script in the cache folder, or an empty string
		/// when any check fails or the user cancels. The reason is left in Project.ProjErr except
		/// on a plain cancellation.
		/// </summary>
		public string GenScript() {
			string result;
			if (Project.DB == null) {
				Project.ProjErr = "Database not loaded. Generation aborted.";
				return string.Empty;
			}
			if (Project.DB.TableCount <= 0) {
				Project.ProjErr = "No tables found in the Database. Generation aborted.";
				return string.Empty;
			}
			AGPVars.STATUS.SendMessage("Initializing generation...\r\n", false);
			Project.Cancelled = false;
			Project.ProjErr = string.Empty;
			bool bUseGit = common.UseGitSource();
			int nRetCode;
			bool bCtrlReload = false;

			string sTemplateFile = LoadTemplateDefault(Project.Template);
			string sCacheName = common.GetFileNameWithoutExtension(sTemplateFile);
			if (Project.GenCache != null) Project.GenCache = null;
			// The cache object is keyed on the template file name without its extension, so each
			// template keeps its own cache.
			Project.GenCache = new AGPCache(sCacheName); // Create object

			// Missing or updated controls are uploaded only when the keep flag is off.
			AGPVars.TemplateFolder = GetTemplateFolder(sTemplateFile, "Script",
				false, // Ifno prompt
				true, // Create folder if not exists
				!AGPVars.p_bKeep, // Upload missing/updated controls
				bUseGit // Use git
			);
			if (string.IsNullOrEmpty(AGPVars.TemplateFolder)) {
				Project.ProjErr = "Create script folder for " + sTemplateFile + " failed. Delete template cache and try again.";
				return string.Empty;
			}
			int nCacheCheck = 0;
			bool bRemovedExt = false;
			List<string> disabledExts = new List<string>();
			if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

		// Check extension files
			AGPVars.STATUS.SendMessage("Checking extension files...\r\n", false);
			foreach (AGPExtension ext in Project._Extensions)
			{
				nCacheCheck = 0;
				if (ext.Enabled)
				{
					if (ext.IsViewTemplate) ext.Folder = GetViewTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, ext.XmlFile);
					else if (ext.IsEditTemplate) ext.Folder = GetEditTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, ext.XmlFile);
					else ext.Folder = GetExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, ext.XmlFile, false);
					string sExtName = ext.Name;
					if (!string.IsNullOrEmpty(ext.Template)) {
						string sTemplateFileName = common.ProperFolderName(ext.Folder) + ext.Template;
						// With a git source the cache comparison is skipped and the template is
						// treated as unchanged (0). A negative result from CheckCache means the
						// template file was not found.
						if (bUseGit) nCacheCheck = 0; else nCacheCheck = CheckCache("extension", sExtName, sTemplateFileName);
						if (nCacheCheck < 0) {
							AGPVars.ExtensionName = sExtName;
							// The answer index follows the button order: 0 Delete, 1 Ignore, 2
							// Cancel. Ignore and Delete both disable the extension for this run,
							// and Delete also removes it from the project.
							int nOpt = AGPVars.STATUS.ShowStatus3("Extension " + sExtName + " not found", "Do you want to delete/ignore the extension or cancel generation?", "Delete,Ignore,Cancel");
							if (nOpt == 2) { // Cancel
								Project.ProjErr = "Error in loading the '" + sExtName + "' extension. Generation aborted.";
								return string.Empty;
							} else {
								if (nOpt == 0) // Delete
								{
									// Deletions are only recorded here and carried out after the
									// enumeration finishes.
									disabledExts.Add(sExtName);
								}
							}
							ext.Enabled = false;
							bRemovedExt = true;
						}
						if (!(nCacheCheck < 0)) {
							// A failing extension cache check marks the extension set as changed,
							// which later forces the template cache to be emptied.
							if (!CheckExtensionCache(sExtName)) bRemovedExt = true;
						}
					}
				}
			}
			foreach (string sExtName in disabledExts) Project.DeleteExtension(sExtName);
			// Enabled extensions with a template are compared with the cached extension group. If
			// an extension was added or removed since the last run, the group is dropped and the
			// cache is rebuilt.
			List<string> extsList = new List<string>();
			foreach (AGPExtension ext in Project._Extensions) {
				if (ext.Enabled && !string.IsNullOrEmpty(ext.Template)) extsList.Add(ext.Name);
			}
			if (!Project.GenCache.MatchCacheGroup("extension", extsList)) {
				Project.GenCache.DeleteCacheGroup("extension");
				bRemovedExt = true;
			}

			SaveControlList(); //Save template extensions
			SetDefaultLogo();
			if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

		// Check Control File
			AGPVars.STATUS.SendMessage("Checking control file...\r\n", false);
			// A negative result aborts because control.xml is missing. Any other non-zero result
			// means the file changed, so its cache entry is rewritten further down.
			nCacheCheck = CheckCache("control", "control", AGPVars.TemplateFolder + "\\control.xml");
			if (nCacheCheck < 0) {
				Project.ProjErr = AGPVars.ProductDispName + ": control file not found. Generation aborted.";
				return string.Empty;
			}
			bCtrlReload = (nCacheCheck != 0);
			// When LoadControls fails, generation stops here without this method setting an error
			// message.
			if (!Project.LoadControls(AGPVars.TemplateFolder + "\\control.xml", ref Project.Controls, ref Project.ControlFileMetaData, true)) {
				return string.Empty;
			}
			// A result of 2 means the template is newer than the software, and a negative result
			// means it is older than the minimum. Any other value lets generation continue.
			int v = CheckVersion(Project.ControlFileMetaData["version"], AGPVars.TemplateVersion);
			if (v == 2) { // SOURCEVERSION > TARGETVERSION
				Project.ProjErr = AGPVars.ProductDispName + ": Template version (" + Project.ControlFileMetaData["version"] + ") newer than software version (" + AGPVars.ProductFullVersion + "). Generation aborted.";
				return string.Empty;
			}
			if (v <= -1) { // SOURCEVERSION < TARGETVERSION
				Project.ProjErr = AGPVars.ProductDispName + ": Template version (" + Project.ControlFileMetaData["version"] + ") older than minimum required (" + AGPVars.TemplateVersion + "). Generation aborted.";
				return string.Empty;
			}
			// Load CodeBase
			if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;
			AGPVars.STATUS.SendMessage("Loading codebase file...\r\n", false);
			string sCodeBaseFile = common.LoadRegDefault("CodeBase");
			if (File.Exists(sCodeBaseFile)) Project.CodeBase.Load(sCodeBaseFile);

		// Empty cache if different version
			if (AGPVars.p_bKeep == false || bRemovedExt || bCtrlReload) {
				if (bRemovedExt || bCtrlReload || ((AGPVars.p_bKeep == false) && (!bUseGit))) {
					if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;
					AGPVars.STATUS.SendMessage("Deleting template cache...\r\n", false);
					// Files named in ExceptionFileList are passed as exceptions, so files such as
					// the syscode and user code copies can survive the purge.
					DelFiles(Project.GenCache.CacheFolder, Project.GenCacheExt, ExceptionFileList);
					Project.GenCache.DeleteCacheGroup(Project.GenCacheExt);
				}

				if (bRemovedExt) {
					if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;
					AGPVars.STATUS.SendMessage("Updating extension cache...\r\n", false);
					foreach (AGPExtension ext in Project._Extensions) {
						if (ext.Enabled) {
							string sExtName = ext.Name;
							string sTemplateName = ext.Template;
							if (!string.IsNullOrEmpty(sTemplateName)) {
								bool bExists = false;
								sTemplateName = common.ProperFolderName(ext.Folder) + ext.Template;
								if (bUseGit) {
									// Under git the template is a folder: the extension is cut
									// from the path, so "ext\foo.xml" becomes "ext\foo", and a
									// directory is checked instead of a file.
									int npos = sTemplateName.LastIndexOf(".");
									if (!(npos < 0)) sTemplateName = sTemplateName.Substring(0, npos); // Remove extensionFolder part
									bExists = Directory.Exists(sTemplateName);
								} else {
									bExists = File.Exists(sTemplateName);
								}
								if (bExists) {
									if (bUseGit) {
										WriteCache("extension", sExtName, sTemplateName);
									} else {
										WriteCache("extension", sExtName, sTemplateName);
									}
									WriteExtensionCache(sExtName);
								}
							}
						}
					}
				}

				if (bCtrlReload) {
					if (AGPVars.STATUS.StatusIsCancelled()) return string.Empty;
					AGPVars.STATUS.SendMessage("Updating control file cache...\r\n", false);
					WriteCache("control", "control", AGPVars.TemplateFolder + "\\control.xml");
				}
			}

		// Adjust wildcard/extensions
			string sExt = "cs";
			// The "*" wildcard in output extensions, input files, tag extensions and session input
			// files becomes "cs". Controls of type "copy" keep their wildcards.
			foreach (AGPControl ctrl in Project.Controls) {
				if (ctrl.CtrlType != "copy") {
					ctrl.CtrlOExt = ctrl.CtrlOExt.Replace("*", sExt);
					ctrl.CtrlIFiles = ctrl.CtrlIFiles.Replace("*", sExt);
					ctrl.CtrlTagExt = ctrl.CtrlTagExt.Replace("*", sExt);
					foreach(AGPSession sess in ctrl.SessionList) sess.SessIFile = sess.SessIFile.Replace("*", sExt);
				}
			}

		// Build output
			common.ForceFolder(Project.Destination);
			// ForceFolder or the earlier steps may have set ProjErr, so the destination must exist
			// cleanly before merging.
			if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

		// Merge with selected extensions
			AGPVars.STATUS.SendMessage("Merging extensions...\r\n", false);
			bool ext_ok = true;
			List<string> ext_err = new List<string>();
			foreach (AGPExtension ext in Project._Extensions) {
				if (ext.Enabled) {
					string sTemplateName = ext.Template;
					if (!string.IsNullOrEmpty(sTemplateName)) {
						string sExtName = ext.Name;
						// A failed merge disables the extension and drops its cache entry, so the
						// next run checks it again from scratch.
						if (!MergeExtension(common.GetCurrentTemplateFolder(sExtName), sExtName)) {
							ext.Enabled = false; // Disable
							Project.GenCache.DeleteCache("extension", sExtName); // Delete cache entry
							ext_err.Add(sExtName); // Add to error list
							ext_ok = false;
						}
					}
				}
			}
			if (!ext_ok) {
				int nOpt = AGPVars.STATUS.ShowStatus3("Error in loading extensions", "Extensions " + string.Join(", ", ext_err) + " are disabled due to error in loading the extensions. Do you want to continue generation?", "Yes,No");
				// Only the first answer continues. Any other answer saves the cache state and
				// aborts.
				if (nOpt != 0) { // Yes
					Project.ProjErr = "Error in loading extensions. Generation aborted.";
					Project.GenCache.WriteCacheFile();
					Project.GenCache = null;
					return string.Empty;
				}
			}

			// The preamble is rebuilt from an empty list, because SetupNodeJsScript only appends.
			objNodeJsScript.Clear();
			SetupNodeJsScript();

			if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

		// Validate control file
			AGPVars.STATUS.SendMessage("Validating control.xml...\r\n", false);
			// CtrlCreateScript returning 1 adds that control's session count, 2 aborts generation
			// at once, and other values skip the control. Function controls are excluded here but
			// are still cached in the loops below.
			script_cnt = 0;
			script_cnt_all = 0;
			FileCacheList.Clear();
			for (int i = 1; i <= Project.ControlCount; i++) {
				AGPControl ctrl = Project.ControlItem(i);
				if (ctrl.CtrlType.ToLowerInvariant() != "copy" && ctrl.CtrlType.ToLowerInvariant() != "folder" && ctrl.CtrlType.ToLowerInvariant() != "system" && ctrl.CtrlType.ToLowerInvariant() != "function") {
					nRetCode = CtrlCreateScript(ref ctrl);
					if (nRetCode == 1) script_cnt_all += ctrl.SessionList.Count;
					else if (nRetCode == 2) return string.Empty;
				}
			}

		// Process files
			if (script_cnt_all > 0) {
				if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

		// Load template
				AGPVars.STATUS.SendMessage("Loading template...\r\n", false);
				Project.FileCache.Clear();
				FileCacheList.Clear();
				int i = 0;
				int r_cnt = 0;
				// This first pass prepares each control's cache and counts the ones flagged
				// CtrlGen, so that progress can be shown as a percentage.
				for (int j = 1; j <= Project.ControlCount; j++) {
					AGPControl ctrl = Project.ControlItem(j);
					if (ctrl.CtrlType.ToLowerInvariant() != "copy" && ctrl.CtrlType.ToLowerInvariant() != "folder" && ctrl.CtrlType.ToLowerInvariant() != "system") {
						CtrlCreateCache(ctrl);
						if (ctrl.CtrlGen) r_cnt++;
					}
				}
				if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

		// Load template cache (outputs created in Controls.validate function)
				if (r_cnt > 0) {
					AGPVars.STATUS.SendMessage("Creating cache files...\r\n", false);
					ShowProgress(0);
				}
				// With r_cnt of 4, progress reports 25, 50, 75 and 100 as each flagged control is
				// merged.
				for (int j = 1; j <= Project.ControlCount; j++) {
					AGPControl ctrl = Project.ControlItem(j);
					if (ctrl.CtrlType.ToLowerInvariant() != "copy" && ctrl.CtrlType.ToLowerInvariant() != "folder" && ctrl.CtrlType.ToLowerInvariant() != "system") {
						// Pumping the message loop keeps the window responsive and lets a cancel
						// request reach StatusIsCancelled.
						Application.DoEvents();
						if (ctrl.CtrlGen) {
							i += 1;
							ShowProgress(Convert.ToInt32(Math.Round(i * 100.0 / r_cnt)));
							string sCtrl = ctrl.CtrlID;
							if (!string.IsNullOrEmpty(ctrl.CtrlTagExt)) sCtrl += "(" + ctrl.CtrlTagExt + ")";
							if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;
							AGPVars.STATUS.SendMessage("Creating cache file for '" + sCtrl + "'...\r\n", false);
							string sFile = GetTmpFileName(ctrl);	// *** Controls associated with Cache only
							MergePhase(ctrl, sFile);
						}
					}
				}

				if (!string.IsNullOrEmpty(Project.ProjErr) || AGPVars.STATUS.StatusIsCancelled()) return string.Empty;

		// Update cache
				AGPVars.STATUS.SendMessage("Updating cache...\r\n", false);
				// Every cache file except xml and txt is recorded with its write time and size
				// under the generation group, so the next run can tell which outputs changed.
				foreach (string sFile in Directory.GetFiles(Project.GenCache.CacheFolder)) {
					string sKey = common.GetFileName(sFile);
					string sFileExt = common.GetFileExtension(sFile);
					if (sFileExt.ToLowerInvariant() != "xml" && sFileExt.ToLowerInvariant() != "txt") {
						FileInfo fileObject = new FileInfo(sFile);
						Project.GenCache.AddCache(Project.GenCacheExt, sKey, fileObject.LastWriteTime, fileObject.Length);
					}
				}
				Project.GenCache.WriteCacheFile();
			}

			// Each scripted control gets a variable named after its temporary file's base name.
			// For example, a temp file "list.js" becomes "var list = require('./list.js');".
			for (int i = 1; i <= Project.ControlCount; i++) {
				AGPControl ctrl = Project.ControlItem(i);
				if (ctrl.CtrlType.ToLowerInvariant() != "copy" && ctrl.CtrlType.ToLowerInvariant() != "folder" && ctrl.CtrlType.ToLowerInvariant() != "system" && ctrl.CtrlType.ToLowerInvariant() != "function") {
					string sFileName = GetTmpFileName(ctrl);
					string sFileNameOnly = common.GetFileNameWithoutExtension(sFileName);
					sFileName = common.GetFileName(sFileName);

					objNodeJsScript.Add("var " + sFileNameOnly + " = require('./" + sFileName + "');\r\n");
				}
			}

			CreateOutputFolders();
			int done = GenerateScript(false);

			string sScriptFile;
			if (string.IsNullOrEmpty(Project.ProjErr) && ! AGPVars.STATUS.StatusIsCancelled()) {
				sScriptFile = common.ProperFolderName(Project.GenCache.CacheFolder) + ScriptFileName();
				// The %_cnt% placeholder in the preamble is filled only now, with the file count
				// that GenerateScript produced. For example, 5 gives "totalFileCount = 5*2".
				SaveDataToFile(sScriptFile, string.Join(string.Empty, objNodeJsScript.ToArray()).Replace("%_cnt%", gen_file_count.ToString()), false);
			} else {
				sScriptFile = string.Empty;
			}

			// The cache object is released on every path that reaches here. The script path is
			// returned only when no error was recorded.
			Project.GenCache = null;
			if (string.IsNullOrEmpty(Project.ProjErr)) {
				result = sScriptFile;
			} else {
				result = string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Appends the common script preamble to objNodeJsScript without clearing it, and resets
		/// gen_file_count to zero. Each local file it makes the script require is added to
		/// ExceptionFileList. It needs Project.GenCache to be set when a user code file is
		/// configured.
		/// </summary>
		internal void SetupNodeJsScript() {
			// using node writeFileSync
			bool nodeWriteFileSync = GetVBoolean("NodeWriteFileSync");

			gen_file_count = 0;

			// Syscode file
			objNodeJsScript.Add("// File system\r\n");
			objNodeJsScript.Add("var fs = require('fs');\r\n");

			// Util file
			objNodeJsScript.Add("// Util\r\n");
			objNodeJsScript.Add("var util = require('util');\r\n");

			// Project json
			objNodeJsScript.Add("// Project json\r\n");
			// The project JSON is named after ProjVar, so a ProjVar of "MyProj" requires
			// "./myproj.json".
			objNodeJsScript.Add("var json = require('./" + ScriptFileName("", "json") + "');\r\n");

			// Set up global objects
			objNodeJsScript.Add("// Set up global objects\r\n");
			objNodeJsScript.Add("global.InstallPath = \"" + AGPVars.JsEncode2(common.GetInstallPath()) + "\";\r\n");
			if (common.UseGitSource()) {
				objNodeJsScript.Add("global.GitPath = \"" + AGPVars.JsEncode2(common.GetGitPath()) + "\";\r\n");
			}
			objNodeJsScript.Add("global.PROJ = json;\r\n");
			objNodeJsScript.Add("global.DB = PROJ.DB;\r\n");
			objNodeJsScript.Add("global.CONTROLS = json.Controls;\r\n");

		// System module
			objNodeJsScript.Add("// System module\r\n");
			// An empty SyscodeFileName means the module bundled with the install is used, loaded
			// relative to global.InstallPath. Otherwise a local copy in the cache folder is
			// required.
			if (string.IsNullOrEmpty(AGPVars.SyscodeFileName)) {
				objNodeJsScript.Add("require(global.InstallPath + '" + AGPVars.JsEncode(AGPVars.SyscodeFile) + "');\r\n");
			} else {
				objNodeJsScript.Add("require('./" + AGPVars.SyscodeFileName + "');\r\n");
				if (!ExceptionFileList.Contains(AGPVars.SyscodeFileName)) ExceptionFileList.Add(AGPVars.SyscodeFileName);
			}

			// File count
			objNodeJsScript.Add("totalFileCount = %_cnt%*2, fileCount = 0;\r\n");

			// Each function control other than syscode that has an input file is exposed as a
			// variable named by its control ID.
			for (int i = 1; i <= Project.ControlCount; i++) {
				AGPControl ctrl = Project.ControlItem(i);
				if (ctrl.CtrlID != "syscode" && ctrl.CtrlType == "function" && !string.IsNullOrEmpty(ctrl.CtrlIFiles)) {
					objNodeJsScript.Add("var " + ctrl.CtrlID + " = require('./" + ctrl.CtrlIFiles + "');\r\n");
					if (!ExceptionFileList.Contains(ctrl.CtrlIFiles)) ExceptionFileList.Add(ctrl.CtrlIFiles);
				}
			}

			// User code
			string sUserFileToLoad = common.LoadRegDefault("UserCode");
			if (!string.IsNullOrEmpty(sUserFileToLoad)) {
				string sUserFileName = common.GetFileName(sUserFileToLoad);
				if (!ExceptionFileList.Contains(sUserFileName)) ExceptionFileList.Add(sUserFileName);
				string sUserFile = common.ProperFolderName(Project.GenCache.CacheFolder) + sUserFileName;
				// The user code file is copied into the cache folder, overwriting any earlier
				// copy, so that the relative require can find it.
				File.Copy(sUserFileToLoad, sUserFile, true);
				objNodeJsScript.Add("var usercode = require('./" + sUserFileName + "');\r\n");
			}
		}

		/// <summary>
		/// For ProjVar "MyProj": no arguments gives "myproj.js", ("", "json") gives "myproj.json",
		/// and ("Test") gives "myproj_Test.js". The key is not lowercased.
		/// </summary>
		internal string ScriptFileName(string sKey = "", string sExt = "js") {
			return Project.ProjVar.ToLowerInvariant() + (string.IsNullOrEmpty(sKey) ? string.Empty : "_" + sKey) + "." + sExt;
		}

		/// <summary>
		/// Runs a single function of the system object through node and returns its standard output
		/// without trailing line breaks. A cache object is created only for the duration of the
		/// call when none exists. The project JSON must already exist, or ProjErr is set and an
		/// empty string is returned.
		/// </summary>
		public string RunScriptFunction(string sName) {
			string result = string.Empty;
			bool bNew = (Project.GenCache == null);
			if (bNew) Project.GenCache = new AGPCache(common.GetFileNameWithoutExtension(Project.Template));
			string sCacheFolder = common.ProperFolderName(Project.GenCache.CacheFolder);
			if (File.Exists(sCacheFolder + ScriptFileName("", "json"))) {
				objNodeJsScript.Clear();
				SetupNodeJsScript();
				// Wrapping the call in String() writes any return value, including undefined, as
				// text.
				objNodeJsScript.Add("process.stdout.write(String(" + AGPVars.SystemObjectName + "." + sName + "()));\r\n");
				string sScriptFile = sCacheFolder + ScriptFileName(sName);
				SaveDataToFile(sScriptFile, string.Join(string.Empty, objNodeJsScript.ToArray()).Replace("%_cnt%", gen_file_count.ToString()), false);
				result = AGPVars.STATUS.ExecuteCommand("node \"" + sScriptFile + "\"", common.GetInstallPath() + @"\node").TrimEnd('\r', '\n');
			} else {
				Project.ProjErr = "Project not prepared for generation: " + sCacheFolder + ScriptFileName("", "json") + " not found.";
			}
			if (bNew) Project.GenCache = null;
			return result;
		}

		/// <summary>
		/// The cache folder is resolved through a temporary cache object, which is released before
		/// node runs. When the script file is absent nothing runs and no error is set.
		/// </summary>
		public void RunCacheScript() {
			bool bNew = (Project.GenCache == null);
			string sCacheFolder;
			if (bNew) {
				string sTemplateName = common.GetFileNameWithoutExtension(Project.Template);
				Project.GenCache = new AGPCache(sTemplateName);
			}
			sCacheFolder = common.ProperFolderName(Project.GenCache.CacheFolder);
			string sCacheFile = sCacheFolder + ScriptFileName();
			if (bNew) Project.GenCache = null;
			if (File.Exists(sCacheFile)) {
				string sWork = common.GetInstallPath() + @"\node";
				string sCmd = "node " + "\"" + sCacheFile + "\"";
				AGPVars.STATUS.ExecuteSend(sCmd, sWork);
			}
		}


		/// <summary>
		/// Builds syscode.js in the cache folder. If that fails without an error, because no
		/// syscode is configured, the method falls back to the bundled module and clears
		/// SyscodeFileName so the preamble loads it from the install path. In that case the
		/// returned path is relative to the install path, such as "\node\node_modules\abc\abc.js"
		/// for a product named "Abc".
		/// </summary>
		private string LoadSyscodeFile(string sSyscodeFileName) {
			string sSyscodeScriptFile = common.ProperFolderName(Project.GenCache.CacheFolder) + sSyscodeFileName;
			if (CreateSyscodeFile(sSyscodeScriptFile, false)) {
				return sSyscodeScriptFile;
			} else {
				if (!string.IsNullOrEmpty(Project.ProjErr)) { 
					return string.Empty;
				} else {
					string sDefaultSyscodeScriptFile = @"\node\node_modules\" + AGPVars.ProductName.ToLowerInvariant() +  @"\" + AGPVars.ProductName.ToLowerInvariant() + ".js";
					if (File.Exists(common.GetInstallPath() + sDefaultSyscodeScriptFile)) {
						AGPVars.SyscodeFileName = string.Empty;
						return sDefaultSyscodeScriptFile;
					} else {
						Project.ProjErr = "Load node module " + AGPVars.ProductName.ToLowerInvariant() + ".js failed. Please check.";
						return string.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Returns false with no error when no syscode source is configured at all. Otherwise it
		/// returns false with ProjErr set on any failure. Fragment sources come from the "syscode"
		/// folder default, or from the registry when that folder is incomplete.
		/// </summary>
		public bool CreateSyscodeFile(string SyscodeFile, bool IsBatch = true) { // Create syscodefile
			string sSyscodeXmlFile = string.Empty;
			string sSyscodePrefixFile = string.Empty;
			string sSyscodeSuffixFile = string.Empty;
			string sPath = common.LoadRegDefault("syscode");
			if (!string.IsNullOrEmpty(sPath)) {
				sSyscodeXmlFile = common.ProperFolderName(sPath) + "syscode.xml";
				sSyscodePrefixFile = common.ProperFolderName(sPath) + "syscodeprefix.js";
				sSyscodeSuffixFile = common.ProperFolderName(sPath) + "syscodesuffix.js";
				// If any of the three files is missing, the folder is rejected and the registry
				// paths are tried instead.
				if (!(File.Exists(sSyscodeXmlFile) && File.Exists(sSyscodePrefixFile)) || (!File.Exists(sSyscodeSuffixFile))) sSyscodeXmlFile = string.Empty;
			}
			if (string.IsNullOrEmpty(sSyscodeXmlFile)) {
				sSyscodeXmlFile = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "SYSCODE");
				sSyscodePrefixFile = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "SYSCODEPREFIX");
				sSyscodeSuffixFile = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "SYSCODESUFFIX");
			}
			if (string.IsNullOrEmpty(sSyscodeXmlFile)) return false; // No syscode
			string sSyscodeFile = SyscodeFile;
			try {
				if (!IsBatch) AGPVars.STATUS.DispStatus("Checking syscode.js...");
				XmlDocument oDOM = new XmlDocument();
				// A null XmlResolver stops the XML load from fetching external resources.
				oDOM.XmlResolver = null;
				oDOM.Load(sSyscodeXmlFile);
				string sSyscodePrefix = string.IsNullOrEmpty(sSyscodePrefixFile) ? string.Empty : common.LoadFile(sSyscodePrefixFile);
				string sSyscodeSuffix = string.IsNullOrEmpty(sSyscodeSuffixFile) ? string.Empty : common.LoadFile(sSyscodeSuffixFile);
				string sSyscodeRecFolder = common.GetFilePath(sSyscodeXmlFile);
				string data = string.Empty;
				string data_func = string.Empty;
				string sPathFile;
				XmlNode oRootNode = oDOM.DocumentElement;
				// The file is rebuilt when it is missing, always in batch mode, and otherwise only
				// when some fragment fails its cache check. Every fragment is still processed
				// first so that errors surface either way.
				bool needToSave = ! File.Exists(sSyscodeFile);
				XmlNodeList aFileList = oRootNode.SelectNodes("file");
				foreach (XmlNode oFileNode in aFileList) {
					string sFile = common.GetNodeAtt(oFileNode, "value");
					if (!string.IsNullOrEmpty(sFile)) {
						string sFuncName = string.Empty;
						string sParmName = string.Empty;
						string sFilePath = common.ProperFolderName(sSyscodeRecFolder) + sFile;
						if (IsBatch) needToSave = true; else if (! CheckSyscodeFileCache(sFile, sSyscodeRecFolder)) needToSave = true;
						string data1 = common.LoadFile(sFilePath);
						// Fragments marked function="1" become members of the SYSTEMFUNCTIONS
						// object literal. All other fragments are appended as top-level code.
						bool bFunc = (common.GetNodeAtt(oFileNode, "function") == "1");
						if (bFunc) {
							sFuncName = common.GetNodeAtt(oFileNode, "id").Trim();
							sParmName = common.GetNodeAtt(oFileNode, "parm").Trim();
						}
						bool bAddReturn = (common.GetNodeAtt(oFileNode, "override") == "1");
						bool bMultiLine = (common.GetNodeAtt(oFileNode, "multiline") == "1");
						//Indent work var when single line
						bool bIndent = (common.GetNodeAtt(oFileNode, "indent") == "1");
						data1 = CreateSyscodeScript(data1, bMultiLine, bIndent, sFuncName);
						string dataPre = string.Empty;
						string dataSuf = string.Empty;
						if (bFunc) {
							dataPre = sSyscodePrefix.Replace("<name>", sFuncName).Replace("{FunctionName}", sFuncName);
							dataPre = dataPre.Replace("<parm>", sParmName).Replace("{Parameter}", sParmName);
							// An id of "getX" and a parm of "a" give a "// getX" line followed by
							// "getX: function(a) {" and the expanded prefix.
							dataPre = "\r\n// " + sFuncName + "\r\n" + sFuncName + ": function(" + sParmName + ") {\r\n" + dataPre + "\r\n";
							dataSuf = sSyscodeSuffix.Replace("<name>", sFuncName).Replace("{FunctionName}", sFuncName);
							dataSuf = dataSuf.Replace("<parm>", sParmName).Replace("{Parameter}", sParmName);
							dataSuf += "\r\n}";
							// Unless override="1", everything from the user-code event marker
							// through "return args.code;" collapses to "return ewOut;".
							if (!bAddReturn) dataSuf = Regex.Replace(dataSuf, "// Fire event for User Code[\\s\\S]*return args.code;", "return ewOut;");
						}
						data1 = dataPre + data1 + dataSuf;
						// ProjErr here comes from parsing the fragment. The partial output and the
						// error are written beside the target file for inspection.
						if (!string.IsNullOrEmpty(Project.ProjErr)) {
							Project.ProjErr = sFile + ": " + Project.ProjErr;
							data1 += "\r\n" + Project.ProjErr;
							File.WriteAllText(common.ProperFolderName(common.GetFilePath(sSyscodeFile)) + sFile, data1);
							return false;
						}
						if (bFunc) {
							// The commas separate members of the object literal, so none is added
							// before the first function.
							if (!string.IsNullOrEmpty(data_func)) data_func += ",";
							data_func += "\r\n" + data1;
						} else {
							data += data1;
						}
					}
				}
				if (needToSave == false) {
					return true;
				} else {
					if (!(string.IsNullOrEmpty(sSyscodePrefixFile)) && !(string.IsNullOrEmpty(sSyscodeSuffixFile))) {
						if (!IsBatch) AGPVars.STATUS.DispStatus("Creating syscode.js...");
						string varClass = "SYSTEMFUNCTIONS";
						string varName = varClass;
						string sScript = data + "\r\nvar " + varName + " = {\r\n" + data_func + "\r\n};\r\n";
						sScript += "global.SYS = global." + varClass + " = " + varName + "; // *** Global to all modules\r\n";
						File.WriteAllText(sSyscodeFile, sScript);
						// In interactive mode each fragment's cache entry is recorded and saved,
						// so the next unchanged run can skip the rebuild.
						if (!IsBatch) {
							foreach (XmlNode oFileNode in aFileList) {
								string sFile = common.GetNodeAtt(oFileNode, "value");
								if (!string.IsNullOrEmpty(sFile)) {
									SaveSyscodeFileCache(sFile, sSyscodeRecFolder);
								}
							}
							Project.GenCache.WriteCacheFile();
						}
						return true;
					}
					Project.ProjErr = "Missing syscodeprefix or syscodesuffix.";
					return false;
				}
			} catch (Exception ex) {
				Project.ProjErr = "Load syscode file " + sSyscodeXmlFile + " failed: " + ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Turns a parsed template into JavaScript that builds its output in ewOut. Script blocks
		/// are copied as they are, function blocks append their named value, and content lines are
		/// emitted only when sFunc is non-empty. If parsing sets ProjErr, the source is returned
		/// unchanged.
		/// </summary>
		private string CreateSyscodeScript(string sSrc, bool bMultiLine, bool bIndent, string sFunc) {
			string v_ewOut = "ewOut";
			string data = string.Empty;
			string data1 = string.Empty;
			AGPParser oBlock = new AGPParser();
			oBlock.Parse(sSrc);

			if (!string.IsNullOrEmpty(Project.ProjErr)) return sSrc;

			for (int i = 1; i <= oBlock.Count; i++) {
				Application.DoEvents();
				oBlock.BlockID = i;
				switch (oBlock.BlockType) {
					case AGPParser.AGBlockType.Content:
						string sInd;
						data = oBlock.BlockValue;
						// In single-line mode all CRLFs are removed before the content is split,
						// so the block yields one line.
						if (!bMultiLine) data = data.Replace("\r\n", string.Empty);
						sInd = bIndent ? "ew_IndentWrk" : string.Empty;
						if (!string.IsNullOrEmpty(data)) {
							List<string> arrLine = AGPVars.ContentString(data, sInd); // Split by lines
							if (!string.IsNullOrEmpty(sFunc)) {
								foreach(string sLine in arrLine) data1 += v_ewOut + " += " + sLine + ";\r\n";
							}
						}
						break;
					case AGPParser.AGBlockType.Script:
						data = oBlock.BlockValue;
						data1 += data + "\r\n";
						break;
					case AGPParser.AGBlockType.Function:
						string sName = oBlock.BlockName;
						data1 += v_ewOut + " += " + sName + ";\r\n";
						break;
				}
			}
			return data1;
		}

		/// <summary>
		/// Builds a 16-character key from digits, capital letters and lowercase letters, using
		/// ASCII code ranges and a cryptographic random source.
		/// </summary>
		private string GetRandomKey()
		{
			int RandomNumLow = 48;
			int RandomNumHigh = 57;
			int RandomCapsLow = 65;
			int RandomCapsHigh = 90;
			int RandomLowLow = 97;
			int RandomLowHigh = 122;

			int count = 16;
			string sKey = "";
			int I = 0;
			int nCharCode = 0;


			RandomNumberGenerator r = RandomNumberGenerator.Create();
			while (I != count) {
				// nCharType falls in 2..10. Values 2–3 pick a digit (2/9 chance), 4–6 a capital
				// letter (3/9) and 7–10 a lowercase letter (4/9).
				int nCharType = Convert.ToInt32(Math.Floor((9 * NextSecureDouble(r) + 2)));
				if (nCharType <= 3) {
					// With a random value of 0.5, floor(10 * 0.5 + 48) gives 53, which is the
					// character '5'.
					nCharCode = Convert.ToInt32(Math.Floor(((RandomNumHigh - RandomNumLow + 1) * NextSecureDouble(r) + RandomNumLow)));
				} else if (nCharType <= 6) {
					nCharCode = Convert.ToInt32(Math.Floor(((RandomCapsHigh - RandomCapsLow + 1) * NextSecureDouble(r) + RandomCapsLow)));
				} else {
					nCharCode = Convert.ToInt32(Math.Floor(((RandomLowHigh - RandomLowLow + 1) * NextSecureDouble(r) + RandomLowLow)));
				}

				//add the new character to the key and increment our counter
				sKey += Convert.ToChar(nCharCode).ToString();
				I += 1;
			}
			r.Dispose();

			return sKey;
		}

		/// <summary>
		/// Dividing an unsigned 32-bit value by 2^32 gives a value in [0, 1). The maximum is (2^32
		/// - 1) / 2^32, so the floor computations in GetRandomKey never go past their high bound.
		/// </summary>
		private static double NextSecureDouble(RandomNumberGenerator rng)
		{
			byte[] buf = new byte[4];
			rng.GetBytes(buf);
			return BitConverter.ToUInt32(buf, 0) / 4294967296.0;
		}
	}
}
