/*
 * Prepares a generation run and keeps versioned copies of project files. GenCheck follows a fixed
 * sequence. It resolves the template folder from a git working copy or from a cached template
 * extraction, then loads control.xml and merges enabled extensions. Next it loads syscode and
 * language files, validates and normalises the project, writes the JSON script file, and calls
 * GenerateScript(true) to build the generation list. Each step reports failure by leaving
 * Project.ProjErr non-empty; GenCheck then closes the status window and returns 0. The git helpers
 * store the last HEAD in commit.txt so the next run copies only files reported by git diff and git
 * ls-files. GetProjectCommits, ResetProjectToCommit and CommitProject share one LibGit2Sharp
 * repository under AGPVars.BackupFolder, where CommitProject stores each project file in a folder
 * named by GetGitRelPath.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DORLERO
{
  using DORLERO;
  using System.Xml;
  using System.IO;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Xml.XPath;
  using System.Xml.Xsl;
  using System.Data.OleDb;
  using System.Data;
  using System.Data.Sql;
  using System.Data.SqlClient;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;
  using System.Xml.Linq;
  using LibGit2Sharp;

  public partial class AGP
  {
    /// <summary>
    /// Returns 0 on any failure, with the reason in Project.ProjErr when the failing step set one.
    /// Otherwise it returns the count from the test run of GenerateScript.
    /// </summary>
    public int GenCheck()
    {
      // Cleared first because every later step signals failure only through a non-empty ProjErr,
      // so a leftover message from an earlier call would abort this run at the first check.
      Project.ProjErr = string.Empty;
      if (string.IsNullOrEmpty(Project.Destination))
      {
        Project.ProjErr = "Destination folder is empty. Please check.";
        return 0;
      }

      // Without an explicit application root, output goes under the destination folder.
      if (string.IsNullOrEmpty(Project.AppRootFolder)) Project.AppRootFolder = Project.Destination;

      AGPVars.GenAllFiles = GetVBoolean("GenAll");

      AGPVars.STATUS.ShowStatus2(lhWnd, "Preparing for generation");
      AGPVars.STATUS.DispStatus("Please wait...");

      SetDefaultLogo();

      bool bUseGit = common.UseGitSource();
      string sGitCache = string.Empty;
      string sGitCacheFile = string.Empty;

      var sTemplate = Project.Template;
      var sTemplateName = common.GetFileNameWithoutExtension(sTemplate);

      // 20170405 clear cache
      if (Project.GenCache != null) Project.GenCache = null;
      // A fresh cache object is created for each run, keyed by the template's base name; the check
      // that follows catches a failure reported through ProjErr while it is created.
      Project.GenCache = new AGPCache(sTemplateName);
      if (!string.IsNullOrEmpty(Project.ProjErr))
      {
        AGPVars.STATUS.CloseStatus();
        return 0;
      }

      if (bUseGit)
      {
        // commit.txt holds the output of git log -1, written by SaveGitCache at the end of the
        // previous completed run.
        sGitCacheFile = common.ProperFolderName(Project.GenCache.CacheFolder) + "commit.txt";

        // An empty result means there is no usable previous commit, which makes CopyGitSource copy
        // the whole template instead of only the listed files.
        sGitCache = LoadGitCache(sGitCacheFile);

        // Replaces the template path with the matching folder in the git working copy when one
        // exists.
        sTemplate = LoadTemplateDefault(sTemplate);
        AGPVars.TemplateFolder = GetTemplateFolder(sTemplate, "Script", false, true, true, true);
        if (string.IsNullOrEmpty(AGPVars.TemplateFolder))
        {
          Project.ProjErr = "Create git cache folder for " + sTemplate + " failed. Delete template cache and try again.";
          AGPVars.STATUS.CloseStatus();
          return 0;
        }

        // In git mode the existing script folder is always kept; CopyGitSource then updates it
        // file by file.
        AGPVars.p_bKeep = true;
        CopyGitSource(sGitCache, sTemplate, AGPVars.TemplateFolder);
        if (!string.IsNullOrEmpty(Project.ProjErr))
        {
          AGPVars.STATUS.CloseStatus();
          return 0;
        }
      }
      else
      {
        AGPVars.p_UserKeep = false;
        // CheckCache results as used here: below 0 means the template file is missing, 0
        // unchanged, 1 changed. Any other positive value overwrites the folder without asking,
        // since p_bKeep is true only for 0.
        var n = CheckCache("template", "template", sTemplate);
        if (n < 0)
        {
          Project.ProjErr = "Template file " + common.GetFileName(sTemplate) + " not found! Generation aborted!";
          AGPVars.STATUS.CloseStatus();
          return 0;
        }

        AGPVars.p_bKeep = (n == 0);
        if (n == 1)
        {
          int m;
          // A result of 0, the first button "Keep", keeps the existing files; any other answer
          // overwrites them.
          m = AGPVars.STATUS.ShowStatus3("Template changed", "Do you want to keep the existing files in the template folder or overwrite from the zip file?", "Keep,Overwrite");

          AGPVars.p_bKeep = (m == 0);
          // p_UserKeep records that the user kept files despite a change; in that case the cache
          // record for the template is not rewritten below.
          AGPVars.p_UserKeep = AGPVars.p_bKeep;
        }

        AGPVars.TemplateFolder = GetTemplateFolder(sTemplate, "Script", false, true, !AGPVars.p_bKeep, false);
        if (string.IsNullOrEmpty(AGPVars.TemplateFolder))
        {
          Project.ProjErr = "Create script folder for " + sTemplate + " failed. Delete template cache and try again.";
          AGPVars.STATUS.CloseStatus();
          return 0;
        }

        if (!AGPVars.p_UserKeep)
        {
          WriteCache("template", "template", sTemplate);
          Project.GenCache.WriteCacheFile();
        }

        // When the template files are replaced, generated cache files with the cache extension and
        // their cache group are removed too, so nothing built from the old template is reused.
        if (!AGPVars.p_bKeep)
        {
          DelFiles(Project.GenCache.CacheFolder, Project.GenCacheExt, new List<string> { });
          Project.GenCache.DeleteCacheGroup(Project.GenCacheExt);
        }
      }

      AGPVars.STATUS.DispStatus("Loading control.xml...");

      // Load template first
      if (!Project.LoadControls(AGPVars.TemplateFolder + "\\control.xml", ref Project.Controls, ref Project.ControlFileMetaData, true))
      {
        AGPVars.STATUS.CloseStatus();
        return 0;
      }

      // Maps each extension's XML "type" attribute to the name of the first enabled extension of
      // that type; the merge loop disables later extensions that repeat a type.
      Dictionary<string, string> dictExtTypes = new Dictionary<string, string>();

      // Must run before both extension loops: it turns off every view and edit template extension
      // and re-enables only those that fields of generated tables refer to.
      SetupViewEditTemplates();

      foreach (var objExtension in Project._Extensions)
      {
        // The fusioncharts extension is always enabled. If the first file element in its XML names
        // a different template than the stored one, cached generated files are discarded and the
        // new name is stored; any error while reading the XML is ignored and leaves Template
        // unchanged.
        if (objExtension.Name.ToLowerInvariant() == "fusioncharts")
        {
          if (objExtension.Enabled != true) objExtension.Enabled = true;
          objExtension.Folder = GetExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, objExtension.XmlFile, false);

          var sXmlFile = common.ProperFolderName(objExtension.Folder) + objExtension.XmlFile;
          try
          {
            var oXmlDocument = new XmlDocument();
            oXmlDocument.Load(sXmlFile);
            var oRootNode = oXmlDocument.DocumentElement;
            var oFileNode = oRootNode.SelectSingleNode("//file");
            var sNewTemplate = (oFileNode != null ? oFileNode.InnerText : string.Empty);
            if (sNewTemplate != objExtension.Template)
            {
              DelFiles(Project.GenCache.CacheFolder, Project.GenCacheExt, new List<string> { });
              Project.GenCache.DeleteCacheGroup(Project.GenCacheExt);
              objExtension.Template = sNewTemplate;
            }
          }
          catch { }
        }
      }

      if (bUseGit)
      {
        // For Git source, copy files first for Git source control, i.e., files updated by extension installation will not appear as changed after code generation.

        AGPVars.STATUS.DispStatus("Copying source files from git folder...");

        // Extension sequence indexes are 1-based, up to and including ExtensionCount.
        for (int i = 1; i <= Project.ExtensionCount; i++)
        {
          var nExtension = Project.ExtensionSeq(i);
          if (nExtension.Enabled)
          {
            // View and edit template extensions live in their own folders, so the folder is
            // resolved by kind before the template path is built from it.
            if (nExtension.IsViewTemplate) nExtension.Folder = GetViewTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, nExtension.XmlFile);
            else if (nExtension.IsEditTemplate) nExtension.Folder = GetEditTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, nExtension.XmlFile);
            else nExtension.Folder = GetExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, nExtension.XmlFile, false);

          	var sExtTemplate = nExtension.Template;
            if (!string.IsNullOrEmpty(sExtTemplate))
            {
              // Strips the file extension so the path names a folder in the git source. For
              // "chart.zip", LastIndexOf gives 5, nDot 6, and Substring(0, 5) gives "chart"; with
              // no dot, LastIndexOf is -1, nDot is 0 and the name is kept whole.
              var nDot = sExtTemplate.LastIndexOf(".") + 1;
              if (nDot > 0) sExtTemplate = sExtTemplate.Substring(0, nDot - 1);
              sExtTemplate = common.ProperFolderName(nExtension.Folder) + sExtTemplate;
              var sItem = nExtension.Name;
              // Same folder arguments as the main template uses in git mode, with the extension
              // name as the item folder.
              var sExtFolder = GetTemplateFolder(sExtTemplate, sItem, true, true, true, true);
              if (string.IsNullOrEmpty(sExtFolder))
              {
                Project.ProjErr = "Get extension (" + sItem + ") folder failed. " + Project.ProjErr;
                AGPVars.STATUS.CloseStatus();
                return 0;
              }

              CopyGitSource(sGitCache, sExtTemplate, sExtFolder);
              if (!string.IsNullOrEmpty(Project.ProjErr))
              {
                AGPVars.STATUS.CloseStatus();
                return 0;
              }
            }
          }
        }
      }

      AGPVars.STATUS.DispStatus("Merging extensions...");

      // This loop runs in both modes, so the folder is resolved again here; in git mode the files
      // were already copied by the loop above.
      for (int i = 1; i <= Project.ExtensionCount; i++)
      {
        var nExtension = Project.ExtensionSeq(i);
        if (nExtension.Enabled)
        {
          if (nExtension.IsViewTemplate) nExtension.Folder = GetViewTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, nExtension.XmlFile);
          else if (nExtension.IsEditTemplate) nExtension.Folder = GetEditTemplateExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, nExtension.XmlFile);
          else nExtension.Folder = GetExtensionFolder(AGPVars.ProductName, AGPVars.ProductVersion, nExtension.XmlFile, false);

          // Type deduplication applies only to ordinary extensions. If the XML cannot be loaded,
          // the error is swallowed, the extension stays enabled and its type is not recorded.
          if (!(nExtension.IsViewTemplate || nExtension.IsEditTemplate))
          {
            var extXmlFile = common.ProperFolderName(nExtension.Folder) + nExtension.XmlFile;

            try
            {
              var oDocument = new XmlDocument();
              oDocument.Load(extXmlFile);
            
              var extType = common.GetNodeAtt(oDocument.DocumentElement, "type");
              if (dictExtTypes.ContainsKey(extType))
              {
                // disable the extension type
                nExtension.Enabled = false;
                // continue skips merging, so only the first extension of a type in sequence order
                // is merged.
                continue;
              }

              dictExtTypes.Add(extType, nExtension.Name);
            }
            catch (Exception)
            {}
          }

          var sExtTemplate = nExtension.Template;
          if (!string.IsNullOrEmpty(sExtTemplate))
          {
            // Unlike the git loop, the template name keeps its file extension here, as CheckCache
            // and GetTemplateFolder are given the template file itself.
            sExtTemplate = common.ProperFolderName(nExtension.Folder) + sExtTemplate;
            var sItem = nExtension.Name;
            var sExtFolder = string.Empty;
            if (bUseGit)
            {
              sExtFolder = GetTemplateFolder(sExtTemplate, sItem, true, true, true, true);
            }
            else
            {
              // A positive CheckCache result refreshes the extension folder; 0 reuses the cached
              // extraction.
              var n = CheckCache("extension", sItem, sExtTemplate);
              sExtFolder = GetTemplateFolder(sExtTemplate, sItem, true, true, (n > 0), false);
            }
            if (string.IsNullOrEmpty(sExtFolder))
            {
              Project.ProjErr = "Get extension (" + sItem + ") folder failed. " + Project.ProjErr;
              AGPVars.STATUS.CloseStatus();
              return 0;
            }

            // Extensions are merged in sequence order, after the main template's control.xml has
            // been loaded.
            MergeExtension(sExtFolder, sItem);
          }
        }
      }

      var sLang = "cs";
      ClearGenerateList();
      AGPVars.SyscodeFileName = "syscode.js";
      // LoadSyscodeFile reports failure through ProjErr, which is checked next.
      AGPVars.SyscodeFile = LoadSyscodeFile(AGPVars.SyscodeFileName);
      if (!string.IsNullOrEmpty(Project.ProjErr))
      {
        AGPVars.STATUS.CloseStatus();
        return 0;
      }

      AGPVars.STATUS.DispStatus("Validating project...");

      ValidateProject();
      if (!string.IsNullOrEmpty(Project.ProjErr))
      {
        AGPVars.STATUS.CloseStatus();
        return 0;
      }

      AGPVars.STATUS.DispStatus("Loading codebase file...");

      // The codebase file path comes from a stored default; if that file does not exist, this step
      // is skipped without error.
      var sCodeBaseFile = common.LoadRegDefault("CodeBase");
      if (File.Exists(sCodeBaseFile))
        Project.CodeBase.Load(sCodeBaseFile);

      AGPVars.STATUS.DispStatus("Validating language file...");

      Project.Language.ResetFiles();

      // With multi-language on, the value is a comma-separated list such as "a.xml,b.xml", and
      // each file is loaded in turn.
      var sLanguageFile = Project.MultiLanguage ? Project.LanguageFiles : Project.DefaultLanguageFile;
      if (!string.IsNullOrEmpty(sLanguageFile))
      {
        var sLanguageFiles = sLanguageFile.Split(new char[] { ',' });
        AGPVars.LanguageFolder = common.LoadRegDefault("LanguageFolder");
        foreach (var file in sLanguageFiles)
        {
          var sFile = AGPVars.doublequote(file);
          // On a failed load, the stored default language file is tried. The Yes/No prompt appears
          // only when that file loads; otherwise n stays No and generation aborts.
          if (!Project.Language.Load(AGPVars.LanguageFolder + "\\" + sFile))
          {
            // 20170512 no matter MultiLanguage, if language file failed to load, ask user to proceed by using the default language file
            DialogResult n = DialogResult.No;
            var sDefaultFile = common.LoadRegValue("HKCU", common.reg_Section_Settings_Project, "DefaultLanguageFile");
            if (Project.Language.Load(AGPVars.LanguageFolder + "\\" + sDefaultFile))
            {
              if (Project.MultiLanguage)
                n = MessageBox.Show("Load language file '" + sFile + "' failed. Do you want to use the default language file to continue generation? The multi-language setting will be reset.", AGPVars.ProductDispName, MessageBoxButtons.YesNo);
              else
                n = MessageBox.Show("Load language file '" + sFile + "' failed. Do you want to use the default language file to continue generation?", AGPVars.ProductDispName, MessageBoxButtons.YesNo);
            }
            if (n != DialogResult.Yes)
            {
              Project.ProjErr = AGPVars.ProductDispName + ": Error in loading the language file '" + sFile + "'. Generation aborted.";
              AGPVars.STATUS.CloseStatus();
              return 0;
            }

            // After the user accepts, the project switches to the single default file, and
            // sLanguageFile is replaced so the id list below is built from it.
            Project.MultiLanguage = false;
            Project.ProjErr = string.Empty;
            Project.DefaultLanguageFile = sDefaultFile;
            sLanguageFile = sDefaultFile;
          }
          else
          {
            var sFileVersion = Project.Language.GetFileVersion(sFile);
            // Any non-zero result from CheckVersion counts as a mismatch between the language file
            // and the product version.
            var m = CheckVersion(AGPVars.ProductFullVersion, sFileVersion);
            if (m != 0)
            {
              Project.ProjErr = "Language file " + sFile + " version (" + sFileVersion + ") not matched with the software version (" + AGPVars.ProductFullVersion + "). Generation aborted.";
              AGPVars.STATUS.CloseStatus();
              return 0;
            }
          }
        }
      }

      // Catches a project with no language file configured at all.
      if (string.IsNullOrEmpty(sLanguageFile))
      {
        Project.ProjErr = "No language file specified in project. Generation aborted.";
        AGPVars.STATUS.CloseStatus();
        return 0;
      }

      string sLanguageIds = string.Empty;
      // The ids keep the order of the file list and are joined by commas, so two files give
      // "id1,id2".
      var sIdLanguageFiles = sLanguageFile.Split(new char[] { ',' });
      foreach (var file in sIdLanguageFiles)
      {
        if (!string.IsNullOrEmpty(sLanguageIds)) sLanguageIds += ",";
        sLanguageIds += Project.Language.GetFileId(file);
      }

      Project.LanguageIds = sLanguageIds;

      AGPVars.STATUS.DispStatus("Sorting menu...");

      // Menu sorting, CheckTblVar and SortSeq run after validation and before the JSON script file
      // is written, so that file is saved after these changes.
      Project.SortMenu();

      CheckTblVar();

      SortSeq();

      // 20160319 for master/slave control sequence dependencies
      Project.Filter.Load();

      var sFolder = Project.GenCache.CacheFolder;

      // The script file is written into the template cache folder, not the destination.
      var sScriptFile = ScriptFileName(string.Empty, "json");

      AGPVars.STATUS.DispStatus("Generating " + sScriptFile + "...");

      sScriptFile = common.ProperFolderName(sFolder) + sScriptFile;

      SaveToJsonFile(sScriptFile);

      AGPVars.STATUS.DispStatus("Copying modules...");

      // Function controls other than syscode may name an include file. When that file exists in
      // the control's template folder, it is copied into the cache folder, overwriting any earlier
      // copy.
      for (var i = 1; i <= Project.ControlCount; i++)
      {
        var nCtrl = Project.ControlItem(i);
        if ((nCtrl.CtrlID != "syscode") && (nCtrl.CtrlType == "function") && (!string.IsNullOrEmpty(nCtrl.CtrlIFiles)))
        {
          var sCtrlFolder = common.GetCurrentTemplateFolder(nCtrl.CtrlExt);
          var sCtrlIFile = common.ProperFolderName(sCtrlFolder) + nCtrl.CtrlIFiles;
          if (File.Exists(sCtrlIFile))
            File.Copy(sCtrlIFile, common.ProperFolderName(Project.GenCache.CacheFolder) + nCtrl.CtrlIFiles, true);
        }
      }

      // Both lists are cleared so entries from a previous run are not carried into this one.
      objNodeJsScript.Clear();
      ExceptionFileList.Clear();

      SetupNodeJsScript();

      AGPVars.STATUS.DispStatus("Preparing generation list...");

      // Test run: GenerateScript fills Project.ControlList with the items that would be produced
      // and returns their count; a later real run reads each item's ItemGen flag.
      int ret = GenerateScript(true);

      AGPVars.STATUS.DispStatus("Building generation list...");

      BuildGenerateList();
      // The current HEAD is recorded only after the generation list is built, so a run that
      // stopped earlier leaves the previous commit as the diff base.
      if (bUseGit) SaveGitCache(sGitCacheFile);
      AGPVars.STATUS.CloseStatus();
      // 20170405 using cache object in form, it will be destroyed after close form
      Project.GenCache = null;

      return ret;
    }

    /// <summary>
    /// Looks for a folder named after the template's base name under the "Template" path of the git
    /// working copy; for example, template "...\abc.zip" gives "&lt;template path&gt;\abc". If no
    /// such folder exists, the original template path is returned.
    /// </summary>
    private string LoadTemplateDefault(string sTemplate)
    {
      var sGitPath = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "GitPath");
      if (!string.IsNullOrEmpty(sGitPath))
      {
        var sPath = common.LoadPathName(sGitPath, "Template");
        var sFileName = common.GetFileNameWithoutExtension(sTemplate);
        sPath = common.ProperFolderName(sPath) + sFileName;
        if (Directory.Exists(sPath)) return sPath;
      }

      return sTemplate;
    }

    /// <summary>
    /// Reads the commit hash from the saved git log output. It then collects files changed since
    /// that commit (git diff --stat) and untracked files (git ls-files -o) in the git working copy,
    /// and writes both outputs to gitcache.txt in the cache folder. Returns empty when there is no
    /// commit.txt or no hash in it.
    /// </summary>
    private string LoadGitCache(string sGitCacheFile)
    {
      string sGitStat = string.Empty;

      // 20170403
      if (File.Exists(sGitCacheFile))
      {
        var cache = File.ReadAllText(sGitCacheFile);
        // Takes the first word after "commit", which in git log output is the commit hash.
        Match m = Regex.Match(cache, @"\s*commit\s+(\w+)\s*", RegexOptions.IgnoreCase);
        if (m.Success) cache = m.Groups[1].Value; else cache = string.Empty;
        if (!string.IsNullOrEmpty(cache))
        {
          var sPath = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "GitPath");
          var sArguments = @"git diff --stat " + cache;
          sGitStat = AGPVars.STATUS.ExecuteCommand(sArguments, sPath);
          // An empty diff is replaced with a line break so the caller still gets a non-empty
          // result and copies only the listed files, here none, instead of falling back to a full
          // copy.
          if (string.IsNullOrEmpty(sGitStat)) sGitStat = "\r\n";

          var sContent = sArguments + "\r\n" + sGitStat + "\r\n";

          sArguments = @"git ls-files -o";
          var sOut = AGPVars.STATUS.ExecuteCommand(sArguments, sPath);

          sContent += sArguments + "\r\n" + sOut + "\r\n";
          // Untracked files are appended so new files in the working copy are copied too.
          if (!string.IsNullOrEmpty(sOut))
            sGitStat += "\r\n" + sOut + "\r\n";

          SaveDataToFile(common.ProperFolderName(Project.GenCache.CacheFolder) + "gitcache.txt", sContent, false);
        }
      }
      return sGitStat;
    }

    /// <summary>
    /// Overwrites commit.txt with the output of git log -1, run in the git working copy;
    /// LoadGitCache reads the hash from it on the next run.
    /// </summary>
    private void SaveGitCache(string sGitCacheFile)
    {
      if (File.Exists(sGitCacheFile)) File.Delete(sGitCacheFile);
      var sPath = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "GitPath");
      var sArguments = @"git log -1";
      var sOut = AGPVars.STATUS.ExecuteCommand(sArguments, sPath);
      SaveDataToFile(sGitCacheFile, sOut, false);
    }

    // 20170402
    private void CopyGitSource(string sGitCache, string sSourceFolder, string sDestFolder)
    {
      // A full copy is made when there is no change list, when the destination folder is missing,
      // or when it has no control.xml, since a partial update needs an earlier complete copy to
      // build on.
      if (string.IsNullOrEmpty(sGitCache) || !Directory.Exists(sDestFolder) || !File.Exists(common.ProperFolderName(sDestFolder) + "control.xml"))
      {
        CopyAllFilesAndFolders(sSourceFolder, sDestFolder, true);
        return;
      }

      var sGitPath = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "GitPath");
      sGitPath = common.ProperFolderName(sGitPath);
      // The source must exist and its path must be longer than the git root, so a relative folder
      // name can be cut from it.
      if (!Directory.Exists(sSourceFolder) || (sSourceFolder.Length <= sGitPath.Length))
      {
        Project.ProjErr = "Incorrect source folder: " + sSourceFolder + ". Copy failed.";
        return;
      }

      var sFolderName = sSourceFolder.Substring(sGitPath.Length);
      // Git prints paths with forward slashes, so the relative folder name is converted to match
      // its output.
      sFolderName = sFolderName.Replace(@"\", @"/");

      // Each match is a path under this folder in the change list, captured up to the first '|'
      // (diff --stat) or carriage return. For git root "C:\git\" and source "C:\git\Template\abc",
      // the line "Template/abc/x/y.cs | 3 +-" yields "/x/y.cs", then "\x\y.cs". The file
      // "C:\git\Template\abc\x\y.cs" is then copied to the same relative place under sDestFolder.
      foreach (Match m in Regex.Matches(sGitCache, this.EscapeRegEx(sFolderName) + @"([\s\S]*?)[\||\r]", RegexOptions.IgnoreCase))
      {
        var sData = m.Groups[1].Value.Trim();
        sData = sData.Replace(@"/", @"\");

        var sSourceFilePath = sSourceFolder + sData;
        var sDestFilePath = sDestFolder + sData;

        // The destination copy is deleted first, so a file deleted in git also disappears from the
        // script folder, since there is then no source to copy back.
        if (File.Exists(sDestFilePath))
        {
          try
          {
            File.Delete(sDestFilePath);
          }
          catch (UnauthorizedAccessException ex)
          {
            // Any failure stops the copy at the first bad file and reports it through ProjErr,
            // which GenCheck checks after the call.
            Project.ProjErr = "Delete file " + sData + " from GitPath failed. UnauthorizedAccessException: " + ex.Message;
            return;
          }
          catch (IOException ex)
          {
            Project.ProjErr = "Delete file " + sData + " from GitPath failed. IOException: " + ex.Message;
            return;
          }
          catch (Exception ex)
          {
            Project.ProjErr = "Delete file " + sData + " from GitPath failed. Exception: " + ex.Message;
            return;
          }
        }

        if (File.Exists(sSourceFilePath))
        {
          try
          {
            var sDestPath = common.GetFilePath(sDestFilePath);
            // Creates missing subfolders so newly added nested files can be copied.
            if (!Directory.Exists(sDestPath)) common.ForceFolder(sDestPath);
            File.Copy(sSourceFilePath, sDestFilePath, true);
          }
          catch (UnauthorizedAccessException ex)
          {
            Project.ProjErr = "Copy file " + sData + " to GitPath failed. UnauthorizedAccessException: " + ex.Message;
            return;
          }
          catch (IOException ex)
          {
            Project.ProjErr = "Copy file " + sData + " to GitPath failed. IOException: " + ex.Message;
            return;
          }
          catch (Exception ex)
          {
            Project.ProjErr = "Copy file " + sData + " to GitPath failed. Exception: " + ex.Message;
            return;
          }
        }
      }
    }

    /// <summary>
    /// Escapes regex metacharacters so a folder name containing characters such as '.' or '+' is
    /// matched literally.
    /// </summary>
    private string EscapeRegEx(string sPattern)
    {
      return Regex.Escape(sPattern);
    }

    /// <summary>
    /// Every view and edit template extension is disabled first, then re-enabled by the loop over
    /// generated tables, so only those still referenced by a field take part in generation.
    /// </summary>
    private void SetupViewEditTemplates()
    {
      foreach (var ext in Project._Extensions)
      {
        if (ext.IsViewTemplate) ext.Enabled = false;
        if (ext.IsEditTemplate) ext.Enabled = false;
      }

      foreach (var tbl in Project.DB._Tables)
      {
        if (tbl.TblGen)
        {
          foreach (var fld in tbl._Fields)
          {
            if (!string.IsNullOrEmpty(fld.FldViewTemplate)) SetupViewEditTemplate(fld.FldViewTemplate, true);
            if (!string.IsNullOrEmpty(fld.FldEditTemplate)) SetupViewEditTemplate(fld.FldEditTemplate, false);
          }
        }
      }
    }

    /// <summary>
    /// Template is a JSON object whose "id" names the extension. An existing extension is enabled
    /// and flagged as a view or edit template; otherwise one is added with the lower-cased id plus
    /// ".xml" as its XML file, so "MyView" gives "myview.xml". Invalid JSON or a missing id throws
    /// and is ignored, so that field adds nothing.
    /// </summary>
    private void SetupViewEditTemplate(string Template, bool IsView)
    {
      try
      {
        JObject joTemplate = JObject.Parse(Template);
        var sId = joTemplate["id"].ToString();
        if (!string.IsNullOrEmpty(sId))
        {
          if (Project.ExtensionExist(sId))
          {
            this.Extensions.Item(sId).Enabled = true;
            if (IsView) this.Extensions.Item(sId).IsViewTemplate = true;
            if (!IsView) this.Extensions.Item(sId).IsEditTemplate = true;
          }
          else
          {
            var sXmlFile = sId.ToLowerInvariant() + ".xml";
            if (IsView) this.AddViewTemplateExtension(sId, sXmlFile);
            if (!IsView) this.AddEditTemplateExtension(sId, sXmlFile);
          }
        }
      }
      catch(Exception)
      {
      }
    }

    /// <summary>
    /// Names are collected first and deleted afterwards, because collections such as List do not
    /// allow removal while a foreach is enumerating them.
    /// </summary>
    private void RemoveViewEditTemplates()
    {
      var AryExt = new List<string>();
      foreach (var ext in Project._Extensions)
      {
        if (ext.IsViewTemplate) AryExt.Add(ext.Name);
        if (ext.IsEditTemplate) AryExt.Add(ext.Name);
      }

      foreach (var sExt in AryExt)
        Project.DeleteExtension(sExt);
    }

    /// <summary>
    /// The extension branch depends on ExtensionRootFolder, which an earlier non-extension call
    /// sets; before that call it returns empty. A non-extension call resets TemplateRootFolder to
    /// RootFolder\Templates\TemplateName and ExtensionRootFolder to its "extensions" subfolder, and
    /// creates all of these folders plus the item's own.
    /// </summary>
    private string AddFolder(string TemplateName, string ItemName, bool IsExtension)
    {
      if (string.IsNullOrEmpty(TemplateName)) return string.Empty;

      if (IsExtension)
      {
        if (!string.IsNullOrEmpty(AGPVars.ExtensionRootFolder))
        {
          var sFolder = AGPVars.ExtensionRootFolder + "\\" + ItemName;
          common.ForceFolder(sFolder);
          return sFolder;
        }
        return string.Empty;
      }

      AGPVars.TemplateRootFolder = AGPVars.RootFolder + "\\Templates\\" + TemplateName;
      common.ForceFolder(AGPVars.TemplateRootFolder);

      AGPVars.ExtensionRootFolder = AGPVars.TemplateRootFolder + "\\extensions";
      common.ForceFolder(AGPVars.ExtensionRootFolder);

      var sItemFolder = AGPVars.TemplateRootFolder + "\\" + ItemName;
      common.ForceFolder(sItemFolder);

      return sItemFolder;
    }

    /// <summary>
    /// Fills Project._ProjectCommits with up to cnt commits that touched the backed-up project file
    /// and returns Project.CommitCount. Returns 0 without an error message when versioning is off
    /// or when the file or the repository is missing; exceptions set ProjErr.
    /// </summary>
    public int GetProjectCommits(string projFile, int cnt)
    {
      if (UseProjectVersioning() == false) return 0;
      if (!File.Exists(projFile)) return 0;

      try
      {
        // A non-positive count falls back to 20 commits.
        if (cnt <= 0) cnt = 20;

        AGPVars.STATUS.ShowStatus2(lhWnd, "Getting project versions");
        AGPVars.STATUS.DispStatus("Please wait...");

        var projName = common.GetFileNameWithoutExtension(projFile);
        var projExt = common.GetFileExtension(projFile);
        var sFolder = common.GetFilePath(projFile);

        var backupFolder = AGPVars.BackupFolder.Replace('\\', Path.DirectorySeparatorChar); // the native git library takes only the platform's separators
        // The relative folder is normally the project name plus a hash, the layout that
        // CommitProject writes.
        string relPath = GetGitRelPath(projFile);
        // 20170331 support multiple projects in the same folder
        if (IsSubDir(backupFolder, sFolder)) relPath = sFolder.Substring(common.ProperFolderName(backupFolder).Length);
        var folder = common.ProperFolderName(backupFolder) + relPath;
        var projFileName = projName + "." + projExt;
        // Paths inside the repository are joined with "/", the form QueryBy is given here.
        var projFileRelPath = relPath + "/" + projFileName;
        var projBackupFile = common.ProperFolderName(folder) + projFileName;

        var gitFolder = common.ProperFolderName(backupFolder) + ".git";
        // No repository means nothing has been committed yet, and the commit list is left as it
        // was.
        if (!Directory.Exists(gitFolder)) { AGPVars.STATUS.CloseStatus(); return 0; }

        using (var gitRepo = new Repository(backupFolder))
        {
          Project._ProjectCommits.Clear();
          // topological order: the git library's file history fails on time order when commits share a second
          foreach (var commit in gitRepo.Commits.QueryBy(projFileRelPath, new CommitFilter { SortBy = CommitSortStrategies.Topological }).Select(x => x.Commit).Take(cnt))
          {
            var projectCommit = new AGProjectCommit();
            projectCommit.CommitId = commit.Id.ToString();
            projectCommit.Author = commit.Author.Name;
            projectCommit._CommitDate = commit.Author.When;
            projectCommit.Message = commit.MessageShort;
            Project._ProjectCommits.Add(projectCommit);
          }

          AGPVars.STATUS.CloseStatus();
          return Project.CommitCount;
        }
      }
      catch (Exception ex)
      {
        Project.ProjErr = ex.Message;
        AGPVars.STATUS.CloseStatus();
        return 0;
      }
    }

    /// <summary>
    /// True only when dir2's immediate parent has exactly the same full path as dir1; a deeper
    /// descendant, or a path that differs only in letter case, gives false.
    /// </summary>
    private bool IsSubDir(string dir1, string dir2)
    {
      var di1 = new System.IO.DirectoryInfo(dir1);
      var di2 = new System.IO.DirectoryInfo(dir2);
      return (di2.Parent?.FullName == di1.FullName);
    }

    /// <summary>
    /// Copies the project file as stored at commitId back over projFile; "head", in any letter
    /// case, takes the version at the branch tip. Returns false with ProjErr set when versioning is
    /// off, the file or repository is missing, or an exception occurs. An unknown commit id returns
    /// false without a message.
    /// </summary>
    public bool ResetProjectToCommit(string projFile, string commitId)
    {
      if (UseProjectVersioning() == false)
      {
        Project.ProjErr = "Project versioning is not enabled";
        return false;
      }
      if (!File.Exists(projFile))
      {
        Project.ProjErr = "Project file '" + projFile + "' does not exist";
        return false;
      }

      try
      {
        var projName = common.GetFileNameWithoutExtension(projFile);
        var projExt = common.GetFileExtension(projFile);
        var sFolder = common.GetFilePath(projFile);

        var backupFolder = AGPVars.BackupFolder.Replace('\\', Path.DirectorySeparatorChar); // the native git library takes only the platform's separators
        string relPath = GetGitRelPath(projFile);
        // 20170331 support multiple projects in the same folder
        if (IsSubDir(backupFolder, sFolder)) relPath = sFolder.Substring(common.ProperFolderName(backupFolder).Length);
        var folder = common.ProperFolderName(backupFolder) + relPath;
        var projFileName = projName + "." + projExt;
        var projFileRelPath = relPath + "/" + projFileName;
        var projBackupFile = common.ProperFolderName(folder) + projFileName;

        var gitFolder = common.ProperFolderName(backupFolder) + ".git";
        if (!Directory.Exists(gitFolder))
        {
          Project.ProjErr = "GitPath '" + gitFolder + "' does not exist";
          return false;
        }

        AGPVars.STATUS.ShowStatus2(lhWnd, "Restoring project");
        AGPVars.STATUS.DispStatus("Please wait...");

        using (var gitRepo = new Repository(backupFolder))
        {
          // The first branch in the repository is taken as the branch to return to after a
          // temporary checkout.
          Branch currentBranch = gitRepo.Branches.ElementAt(0);

          if (commitId?.ToLower() == "head")
          {
            Commands.Checkout(gitRepo, currentBranch);
          }
          else
          {
            Commit commit = null;
            // topological order, as in GetProjectCommits
            foreach (var c in gitRepo.Commits.QueryBy(projFileRelPath, new CommitFilter { SortBy = CommitSortStrategies.Topological }).Select(x => x.Commit))
            {
              // Only commits that touched the project file are searched, so an id listed by
              // GetProjectCommits is found, while a commit that did not touch the file is not.
              if (c.Id.ToString() == commitId)
              {
                commit = c;
                break;
              }
            }
            if (commit == null)
            {
              AGPVars.STATUS.CloseStatus();
              return false;
            }

            // Checks out that commit so the backup file on disk holds that version while it is
            // copied.
            Commands.Checkout(gitRepo, commit);
          }
          try
          {
            File.Copy(projBackupFile, projFile, true);
          }
          finally
          {
            // Runs even when the copy throws, so the repository goes back to the branch instead of
            // staying at the old commit.
            if (commitId?.ToLower() != "head")
              Commands.Checkout(gitRepo, currentBranch);
          }
        }

        AGPVars.STATUS.CloseStatus();

        return true;
      }
      catch (Exception ex)
      {
        // An exception with an empty message still leaves a readable error.
        if (string.IsNullOrEmpty(ex.Message)) Project.ProjErr = "Restore failed";
        else Project.ProjErr = "Restore failed. Error: " + ex.Message;
        AGPVars.STATUS.CloseStatus();
        return false;
      }
    }

    /// <summary>
    /// Copies projFile into the backup repository and commits it when git reports it as anything
    /// other than unchanged or nonexistent. Returns true only when a commit was made, so an
    /// unchanged file returns false with no error.
    /// </summary>
    internal bool CommitProject(string projFile)
    {
      if (UseProjectVersioning() == false) return false;
      if (!File.Exists(projFile)) return false;

      try
      {
        AGPVars.STATUS.ShowStatus2(lhWnd, "Saving project version");
        AGPVars.STATUS.DispStatus("Please wait...");

        var backupFolder = AGPVars.BackupFolder.Replace('\\', Path.DirectorySeparatorChar); // the native git library takes only the platform's separators
        // Both the repository root and the per-project folder are created before the copy.
        common.ForceFolder(backupFolder);

        var projName = common.GetFileNameWithoutExtension(projFile);
        var projExt = common.GetFileExtension(projFile);

        string relPath = GetGitRelPath(projFile);
        var folder = common.ProperFolderName(backupFolder) + relPath;
        common.ForceFolder(folder);

        var projFileName = projName + "." + projExt;
        var projFileRelPath = relPath + "/" + projFileName;
        var projBackupFile = common.ProperFolderName(folder) + projFileName;

        File.Copy(projFile, projBackupFile, true);

        var gitFolder = common.ProperFolderName(backupFolder) + ".git";
        if (!Directory.Exists(gitFolder))
        {
          // The repository is created on first use.
          gitFolder = Repository.Init(backupFolder);
        }

        using (var gitRepo = new Repository(backupFolder))
        {
          var fileStat = gitRepo.RetrieveStatus(projFileRelPath);
          // Nonexistent and Unaltered are skipped; any other status, such as a new or modified
          // file, is staged and committed.
          if ((fileStat != FileStatus.Nonexistent) && !(fileStat == FileStatus.Unaltered))
          {
            Commands.Stage(gitRepo, projFileRelPath);

            var dt = DateTime.Now;
            // Author and committer are the Windows user name, with the domain name in the e-mail
            // field; the message carries the file name and the local save time.
            var author = new Signature(Environment.UserName, Environment.UserDomainName, dt);
            var committer = author;

            // Commit to the repository
            var commit = gitRepo.Commit(projFileName + " saved on " + dt.ToLongDateString() + " " + dt.ToLongTimeString(), author, committer);

            AGPVars.STATUS.CloseStatus();
            return true;
          }
        }

        AGPVars.STATUS.CloseStatus();

        return false;

      }
      catch (Exception ex)
      {
        Project.ProjErr = ex.Message;
        AGPVars.STATUS.CloseStatus();
        return false;
      }
    }

    /// <summary>
    /// Folder name for a project in the backup repository: the base name, an underscore, and
    /// common.GetMD5Hash of the projFile argument, so "demo.xml" gives "demo_" followed by the
    /// hash.
    /// </summary>
    private string GetGitRelPath(string projFile)
    {
      string sFile = common.GetFileNameWithoutExtension(projFile);
      string sHash = common.GetMD5Hash(projFile);
      return sFile + "_" + sHash;
    }

    /// <summary>
    /// Versioning is on only when the stored value is "true" in any letter case; a missing value
    /// means off.
    /// </summary>
    public bool UseProjectVersioning()
    {
      var sUse = common.LoadRegValue("HKCU", common.reg_Section_Settings_General, "UseProjectVersioning");
      return (!string.IsNullOrEmpty(sUse) && sUse.ToLowerInvariant() == "true");
    }
  }
}
