/*
 * Builds and saves the list of output units (controls) to generate for the project, each table and
 * each chart. It also works out template folders and input and output file names, turns template
 * files into JavaScript generator scripts, and copies static files. ClearGenerateList empties the
 * project, table and chart ControlLists. BuildGenerateList refills them from Project.Controls.
 * MergeControlList then reapplies the flags saved in OtherGenList, TblGenList and ChartGenList,
 * and SaveControlList writes them back as "id=flags" strings. MergePhase and CreateScript share
 * the objContent, objScript and iArIdx state, while Project.ProjErr carries errors from one step
 * to the next instead of exceptions.
 */
namespace DORLERO
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using LibGit2Sharp;
    using ewUtils;

    public partial class AGP
    {
        /// <summary>
        /// Returns the folder that holds a template's content, or an empty string when TemplateFile
        /// is empty or any step throws. AddFolder gives the starting folder from the template's
        /// file name. When Unzip is set, an existing extracted root from common.GetTemplateRoot is
        /// reused unless ForceUnzip. Otherwise the folder is deleted, the archive is extracted into
        /// it, and the root found inside becomes the result. When bUseGitSource is true, the
        /// AddFolder result is returned unchanged.
        /// </summary>
        private string GetTemplateFolder(string TemplateFile, string ItemName, bool IsExtension, bool Unzip, bool ForceUnzip, bool bUseGitSource)
        {
            string sFolder = string.Empty;
            if (!string.IsNullOrEmpty(TemplateFile))
            {
                try
                {
                    string sFileName = common.GetFileNameWithoutExtension(TemplateFile);
                    sFolder = AddFolder(sFileName, ItemName, IsExtension); // Temp folder uses file name
                    if (bUseGitSource)
                    {
                    }
                    else
                    {
                        if (Unzip)
                        {
                            // ForceUnzip skips the search for an earlier extraction, so the
                            // archive is extracted again even when a usable root already exists.
                            bool bUnzip = ForceUnzip;
                            if (!bUnzip)
                            {
                                // An empty root means nothing usable has been extracted yet. A
                                // found root replaces sFolder and extraction is skipped.
                                string sRoot = common.GetTemplateRoot(sFolder);
                                if (string.IsNullOrEmpty(sRoot))
                                    bUnzip = true;
                                else
                                    sFolder = sRoot;
                            }
                            if (bUnzip) // Need to unzip
                            {
                                // If the archive file does not exist, nothing is extracted and
                                // sFolder is returned as computed.
                                if (File.Exists(TemplateFile))
                                {
                                    // The path is normalized to backslashes, and one trailing
                                    // backslash is dropped before the existence check and delete.
                                    // For example, "C:/t/x/" becomes "C:\t\x". Deleting first
                                    // means that files left from an earlier extraction, which the
                                    // archive no longer holds, do not survive.
                                    string sTempFolder = sFolder.Replace("/", "\\");
                                    if (sTempFolder.EndsWith("\\"))
                                        sTempFolder = sTempFolder.Substring(0, sTempFolder.Length - 1);
                                    if (Directory.Exists(sTempFolder))
                                        Directory.Delete(sTempFolder, true);
                                    // m_cUnzip is an instance field reused across calls, so every
                                    // option is set again here before each extraction.
                                    m_cUnzip.ZipName = TemplateFile;
                                    m_cUnzip.RetainAttributes = true;
                                    m_cUnzip.RecreateDirs = true;
                                    m_cUnzip.OverwriteMode = ewUtils.Unzip.UnzipOverwriteMode.Always;
                                    m_cUnzip.DestDir = sFolder;
                                    m_cUnzip.Unzip();
                                    // The archive may put its content in a subfolder. When a root
                                    // is found, it becomes the result; otherwise the extraction
                                    // folder is kept.
                                    string newFolder = common.GetTemplateRoot(sFolder);
                                    if (!string.IsNullOrEmpty(newFolder))
                                        sFolder = newFolder;
                                }
                            }
                        }
                    }
                    return sFolder;
                }
                catch (Exception e)
                {
                    // The message is kept in Project.ProjErr and an empty string is returned, so
                    // callers must treat an empty result as failure.
                    Project.ProjErr = e.Message;
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        // Get Generate Count()

        private int GetGenCount() {
            // Counts the units that generation will process. For each selected (ItemGen) list
            // item, every Project.Controls entry whose CtrlID equals the item's ItemId and whose
            // condition passes adds one. For example, two controls with ID "list" that both pass
            // add 2 for one selected "list" item. ControlList is indexed from 1 to Count().
            var cnt = 0;

            // Generate controls

            for (int i = 1; i <= Project.ControlList.Count(); i++) {
                var item = Project.ControlList.Item(i);

                if (item.ItemGen) {
                    foreach (var Ctrl in Project.Controls) {
                        if (Ctrl.CtrlID == item.ItemId && CheckCond(Ctrl.CtrlCond)) cnt++;
                    }
                }
            }

            // Generate tables and charts

            foreach (var Tbl in Project.DB._Tables) {
                // Table lists are counted the same way as the project list, for every table in
                // _Tables.
                for (int i = 1; i <= Tbl.ControlList.Count(); i++) {
                    var item = Tbl.ControlList.Item(i);

                    if (item.ItemGen) {
                        foreach (var Ctrl in Project.Controls) {
                            if (Ctrl.CtrlID == item.ItemId && CheckCond(Ctrl.CtrlCond)) cnt++;
                        }
                    }
                }
                foreach (var Chart in Tbl._Charts) {
                    for (int i = 1; i <= Chart.ControlList.Count(); i++) {
                        var item = Chart.ControlList.Item(i);
                        // Same rule as the loops above, written as a LINQ Count with a predicate.
                        if (item.ItemGen) cnt += Project.Controls.Count(Ctrl => Ctrl.CtrlID == item.ItemId && CheckCond(Ctrl.CtrlCond));
                    }
                }
            }

            return cnt;
        }

        // Clear Generate List

        private void ClearGenerateList() {
            // Empties the project list and the lists of every table and each chart of those
            // tables, ready for BuildGenerateList to refill.
            Project.ControlList.Clear();

            foreach (var Tbl in Project.DB._Tables) {
                Tbl.ControlList.Clear();

                foreach (var Chart in Tbl._Charts) {
                    Chart.ControlList.Clear();
                }
            }
        }

        // Build Generate List

        private void BuildGenerateList() {

            // Common controls and file names

            for (int i = 0; i < Project.Controls.Count; i++) {
                // Project.Controls is walked from 0 with ElementAt, unlike the 1-based
                // ControlList. Each control is routed by its type. Function, folder and field
                // controls are skipped. Table and report controls go to each matching table. Chart
                // controls go to each shown chart. All others go once to the project list.
                var Ctrl = Project.Controls.ElementAt(i);
                var sCtrlRemark = Ctrl.CtrlRemark;
                // The remark shown for an entry gets the extension in parentheses. For example,
                // remark "List page" with CtrlExt "Ext1" becomes "List page (Ext1)", and an empty
                // remark becomes "(Ext1)".
                if (!string.IsNullOrEmpty(Ctrl.CtrlExt)) {
                    if (sCtrlRemark != string.Empty) sCtrlRemark += " ";
                    sCtrlRemark += "(" + Ctrl.CtrlExt + ")";
                }

                // Type names are compared after ToLowerInvariant, so "Table" and "TABLE" route the
                // same way.
                if (Ctrl.CtrlType.ToLowerInvariant() == "function" || Ctrl.CtrlType.ToLowerInvariant() == "folder" ||
                    Ctrl.CtrlType.ToLowerInvariant() == "field") // Ignore
                {
                }

                // Table controls

                else if (Ctrl.CtrlType.ToLowerInvariant() == "table" || Ctrl.CtrlType.ToLowerInvariant() == "report")
                {
                    // Matched tables

                    for (int j = 1; j <= Project.DB.TableCount; j++) {
                        var Tbl = Project.DB.TableSeq(j);

                        // A table takes part when generation is on for it or it has system
                        // generation units. GenTableUnit then decides from the control's ID, type
                        // and condition whether this control applies to the table.
                        if (Tbl.TblGen || !string.IsNullOrEmpty(Tbl.TblSysGenUnits)) {
                            var bRes = GenTableUnit(Tbl, Ctrl.CtrlID, Ctrl.CtrlType, Ctrl.CtrlCond);
                            if (bRes) {
                                var sCtrlItemId = CtrlItemId(Ctrl);
                                // The entry's file name comes from GetFileNameByCtrl with this
                                // table's TblVar, under the key from CtrlItemId.
                                Tbl.ControlList.Add(sCtrlItemId, GetFileNameByCtrl(Ctrl, Tbl.TblVar), true, sCtrlRemark);
                                // The ItemExist check guards the Item lookup in case Add did not
                                // store the entry.
                                if (Tbl.ControlList.ItemExist(sCtrlItemId)) {
                                    // A "custom" control gets header and footer only when the
                                    // table includes files and the output extension is cshtml.
                                    // Other table controls get them whenever the extension is
                                    // cshtml, with any letter case.
                                    if (Ctrl.CtrlID == "custom")
                                        Tbl.ControlList.Item(sCtrlItemId).ItemHasHeaderFooter = Tbl.IncludeFiles && Ctrl.CtrlOExt.ToLowerInvariant() == "cshtml";
                                    else
                                        Tbl.ControlList.Item(sCtrlItemId).ItemHasHeaderFooter = Ctrl.CtrlOExt.ToLowerInvariant() == "cshtml";
                                }
                            }
                        }
                    }
                }

                // Chart controls

                else if (Ctrl.CtrlType.ToLowerInvariant() == "chart") {
                    // Matched charts

                    for (int j = 1; j <= Project.DB.TableCount; j++) {
                        var Tbl = Project.DB.TableSeq(j);

                        for (int k = 1; k <= Tbl.ChartCount; k++) {
                            var Chart = Tbl.ChartSeq(k);

                            // Only charts with ShowChart get an entry. Its file name is built from
                            // both the table var and the chart var, and the header and footer flag
                            // is copied from the control.
                            if (Chart.ShowChart) {
                                var sTableVar = Tbl.TblVar;
                                var sChartVar = Chart.ChartVar;
                                var sCtrlItemId = CtrlItemId(Ctrl);
                                Chart.ControlList.Add(sCtrlItemId, GetFileNameByCtrl(Ctrl, sTableVar, sChartVar), true, sCtrlRemark);
                                if (Chart.ControlList.ItemExist(sCtrlItemId))
                                    Chart.ControlList.Item(sCtrlItemId).ItemHasHeaderFooter = Ctrl.CtrlHasHeaderFooter;
                            }
                        }
                    }
                }
                else {
                    // All remaining types (copy, other, simple and so on) get at most one entry in
                    // the project list, and only when their condition passes.
                    if (CheckCond(Ctrl.CtrlCond)) {
                        var sCtrlItemId = CtrlItemId(Ctrl);
                        var sCtrlItemName = GetFileNameByCtrl(Ctrl); // Get a non-existing file name

                        // Replace * or *.* name with control name
                        if (sCtrlItemName == "*" || sCtrlItemName == "*.*")
                        {
                            // A wildcard name is replaced by the input folder, or by the control
                            // ID when there is none, with one trailing slash removed. For example,
                            // CtrlIFolder "images/" gives "images". An empty result adds no entry.
                            if (Ctrl.CtrlIFolder != string.Empty)
                                sCtrlItemName = Ctrl.CtrlIFolder;
                            else
                                sCtrlItemName = Ctrl.CtrlID;
                            if (sCtrlItemName.EndsWith("/") || sCtrlItemName.EndsWith("\\"))
                                sCtrlItemName = sCtrlItemName.Substring(0, sCtrlItemName.Length - 1);
                        }
                        if (sCtrlItemName != string.Empty)
                        {
                            Project.ControlList.Add(sCtrlItemId, sCtrlItemName, true, sCtrlRemark);
                            if (Project.ControlList.ItemExist(sCtrlItemId))
                                Project.ControlList.Item(sCtrlItemId).ItemHasHeaderFooter = Ctrl.CtrlHasHeaderFooter;
                        }
                    }
                }
            }

            // Merging runs after all lists are built, so saved flags can reach every new entry.
            AGPVars.STATUS.DispStatus("Merging generation list...");
            MergeControlList(); // Merge control list
        }

        // Control item ID

        private string CtrlItemId(AGPControl Ctrl)
        {
            // Forms the key used in lists and in saved flag strings. CtrlID "list" with CtrlTagExt
            // "m" gives "list_m"; without a tag, the key is just "list".
            var sCtrlItemId = Ctrl.CtrlID;
            if (!string.IsNullOrEmpty(Ctrl.CtrlTagExt))
                sCtrlItemId = sCtrlItemId + "_" + Ctrl.CtrlTagExt;
            return sCtrlItemId;
        }

        // Merge control list

        private void MergeControlList()
        {
            // Other controls

            string sGenList = Project.OtherGenList;
            // Saved strings have the form "id=flags,id=flags" written by SaveControlList. Trim
            // only removes spaces at the ends, so entries still have to follow commas directly, as
            // SaveControlList writes them.
            if (!string.IsNullOrEmpty(sGenList))
            {
                sGenList = sGenList.Trim();
                string[] arrGenList = sGenList.Split(new char[]{','});
                for (int i = 1; i <= Project.ControlList.Count(); i++) {
                    var ControlItem = Project.ControlList.Item(i);
                    MergeControlItem(ref ControlItem, arrGenList);
                }
            }

            // Tables

            for (int j = 1; j <= Project.DB.TableCount; j++) {
                // Every table is merged here, while SaveControlList writes strings only for tables
                // with TblGen or system generation units.
                var Tbl = Project.DB.TableSeq(j);

                sGenList = Tbl.TblGenList;
                if (!string.IsNullOrEmpty(sGenList))
                {
                    sGenList = sGenList.Trim();
                    string[] arrGenList = sGenList.Split(new char[]{','});
                    for (int i = 1; i <= Tbl.ControlList.Count(); i++) {
                        var ControlItem = Tbl.ControlList.Item(i);
                        MergeControlItem(ref ControlItem, arrGenList);
                    }
                }

                // Charts

                for (int k = 1; k <= Tbl.ChartCount; k++) {
                    var Chart = Tbl.ChartSeq(k);

                    sGenList = Chart.ChartGenList;
                    if (!string.IsNullOrEmpty(sGenList))
                    {
                        sGenList = sGenList.Trim();
                        string[] arrGenList = sGenList.Split(new char[]{','});
                        for (int i = 1; i <= Chart.ControlList.Count(); i++) {
                            var ControlItem = Chart.ControlList.Item(i);
                            MergeControlItem(ref ControlItem, arrGenList);
                        }
                    }
                }
            }
        }

        // Save control list

        private void SaveControlList()
        {
            // Writes each list back as "id=flags" pairs joined by commas. Bit 1 is ItemGen and bit
            // 2 is ItemSkipHeaderFooter. For example, gen on and skip off gives "list=1", both on
            // gives "list=3", and both off gives "list=0". The project string is always rebuilt,
            // and an empty list gives an empty string.
            var sValue = string.Empty;

            for (int i = 1; i <= Project.ControlList.Count(); i++) {
                var ControlItem = Project.ControlList.Item(i);
                if (sValue != string.Empty)
                    sValue += ",";
                sValue = sValue + ControlItem.ItemId + "=";
                int iFlags = 0;
                if (ControlItem.ItemGen)
                    iFlags |= 1;
                if (ControlItem.ItemSkipHeaderFooter)
                    iFlags |= 2;
                sValue += iFlags.ToString();
            }
            // The new value is assigned only when it differs from the stored one.
            if (Project.OtherGenList != sValue)
                Project.OtherGenList = sValue;
            for (int j = 1; j <= Project.DB.TableCount; j++) {
                var Tbl = Project.DB.TableSeq(j);

                // Strings are rebuilt only for tables in generation and for shown charts. Others
                // keep their earlier stored strings.
                if (Tbl.TblGen || !string.IsNullOrEmpty(Tbl.TblSysGenUnits)) {
                    sValue = string.Empty;
                    for (int i = 1; i <= Tbl.ControlList.Count(); i++) {
                        var ControlItem = Tbl.ControlList.Item(i);
                        if (sValue != string.Empty)
                            sValue += ",";
                        sValue = sValue + ControlItem.ItemId + "=";
                        int iFlags = 0;
                        if (ControlItem.ItemGen)
                            iFlags |= 1;
                        if (ControlItem.ItemSkipHeaderFooter)
                            iFlags |= 2;
                        sValue += iFlags.ToString();
                    }
                    if (Tbl.TblGenList != sValue)
                        Tbl.TblGenList = sValue;
                }
                for (int k = 1; k <= Tbl.ChartCount; k++) {
                    var Chart = Tbl.ChartSeq(k);

                    if (Chart.ShowChart) {
                        sValue = string.Empty;
                        for (int i = 1; i <= Chart.ControlList.Count(); i++) {
                            var ControlItem = Chart.ControlList.Item(i);
                            if (sValue != string.Empty)
                                sValue += ",";
                            sValue = sValue + ControlItem.ItemId + "=";
                            int iFlags = 0;
                            if (ControlItem.ItemGen)
                                iFlags |= 1;
                            if (ControlItem.ItemSkipHeaderFooter)
                                iFlags |= 2;
                            sValue += iFlags.ToString();
                        }
                        if (Chart.ChartGenList != sValue)
                            Chart.ChartGenList = sValue;
                    }
                }
            }
        }

        // Merge control item

        private void MergeControlItem(ref AGControlItem item, string[] ar)
        {
            // Finds the first entry that starts with "id=" and has at least one character after
            // it. The "=" in the key stops "list" from matching "list_m=1". Only the single
            // character after "=" is read as the flags digit; for item "list_m", "list_m=3" sets
            // both ItemGen and ItemSkipHeaderFooter. A non-digit throws FormatException, which is
            // caught, and the search continues with later entries. The first entry that parses
            // ends the loop.
            foreach (var s in ar) {
                string skey = item.ItemId + "=";
                if (s.Length > skey.Length && skey == s.Substring(0, skey.Length)) {
                    try {
                        var iValue = Convert.ToInt32(s.Substring(skey.Length,1));
                        item.ItemGen = (iValue & 1) == 1;
                        item.ItemSkipHeaderFooter = (iValue & 2) == 2;
                    }
                    catch {
                        continue;
                    }
                    break;
                }
            }
        }

        // Get input file name by ID

        private string GetInputFileNameByCtrlID(string CtrlID)
        {
            // Takes the input file list of the first control matching CtrlID and prefixes it with
            // the template folder. An empty string is returned when the control has no input files
            // or the built path is not an existing file.
            var sInputFile = GetCtrlIFiles(CtrlID);
            if (!string.IsNullOrEmpty(sInputFile)) {
                sInputFile = common.ProperFolderName(AGPVars.TemplateFolder) + sInputFile;
                if (!File.Exists(sInputFile))
                    sInputFile = string.Empty;
            }
            return sInputFile;
        }

        // Get control IFiles

        private string GetCtrlIFiles(string CtrlID)
        {
            // Returns the first control whose ID matches, ignoring case, or an empty string when
            // none does.
            foreach (var Ctrl in Project.Controls) {
                if (Ctrl.CtrlID.ToLowerInvariant() == CtrlID.ToLowerInvariant()) {
                    return Ctrl.CtrlIFiles;
                }
            }
            return string.Empty;
        }

        // Get file name by control ID

        private string GetFileNameByCtrlID(string CtrlID)
        {
            // Returns the file name of the first control whose ID matches, ignoring case, using
            // the default empty table var and field parameter.
            foreach (var Ctrl in Project.Controls) {
                if (Ctrl.CtrlID.ToLowerInvariant() == CtrlID.ToLowerInvariant()) {
                    return GetFileNameByCtrl(Ctrl);
                }
            }
            return string.Empty;
        }

        // Get file name by control

        private string GetFileNameByCtrl(
            AGPControl Ctrl,
            string TblVar = "",
            string FldParm = ""
        ) // Table var/Field parameter/Field var if FldParm is a stand-alone file name
        {
            // Builds an output file name for a control. Two cases return their own name early: a
            // copy control with no output name, and a custom table or report control. All other
            // types start from CtrlOFile (or its compat variant). That name is decorated by type,
            // may get the compat version, is lowercased when OutputNameLCase is set (except for
            // system controls), and then gets "." plus the extension.
            var sFileName = string.Empty;

            // Get control items

            var sCtrlOFile = Ctrl.CtrlOFile;
            var sCtrlOExt = LoadExt(Ctrl.CtrlOExt);
            // In compat mode, a non-empty compat output name replaces the normal one.
            if (Project.AppCompat)
            {
                if (!string.IsNullOrEmpty(Ctrl.CtrlOFileCompat))
                    sCtrlOFile = Ctrl.CtrlOFileCompat;
            }

            // Handle control types
            if (Ctrl.CtrlType.ToLowerInvariant() == "simple" || Ctrl.CtrlType.ToLowerInvariant() == "web.config") {
                // NOP
            }
            else if (Ctrl.CtrlType.ToLowerInvariant() == "copy") {
                // A copy control without an output name is named by its input file list, or by its
                // ID when there is none, and the name is returned without an extension. The test
                // uses CtrlOFile, so a compat name does not change this branch.
                if (string.IsNullOrEmpty(Ctrl.CtrlOFile)) {
                    if (!string.IsNullOrEmpty(Ctrl.CtrlIFiles)) {
                        sFileName = Ctrl.CtrlIFiles;
                    }
                    else {
                        sFileName = Ctrl.CtrlID;
                    }
                }
            }
            else if (Ctrl.CtrlType.ToLowerInvariant() == "other") {
                // With an empty table var, only the prefix, infix or suffix rule applies. With
                // type "prefix", ext "x_" and OFile "menu", the result is "x_menu". With "infix",
                // the empty base means the result is just "menu".
                sCtrlOFile = DynamicFileName("", "", sCtrlOFile); // Use dynamic file name
            }
            else if (Ctrl.CtrlType.ToLowerInvariant() == "table" || Ctrl.CtrlType.ToLowerInvariant() == "report") {
                // Custom names come from Project.DB.CurrentTableItem, not the TblVar argument, so
                // the current table must be set before the call. For example, TblName
                // "Order-Items" with lowercase on and ext "cshtml" gives "order_items.cshtml".
                // With a tag extension, the name becomes the table's TblVar plus "." plus the
                // loaded extension.
                if (Ctrl.CtrlID == "custom") { // Handle custom extensions
                    sFileName = Project.DB.CurrentTableItem.TblName;
                    if (Project.OutputNameLCase)
                        sFileName = sFileName.ToLowerInvariant();
                    sFileName = sFileName.Replace("-", "_");
                    if (Ctrl.CtrlOExt != string.Empty)
                        sFileName = sFileName + "." + Ctrl.CtrlOExt;
                    if (Ctrl.CtrlTagExt != string.Empty)
                    {
                        sFileName = Project.DB.CurrentTableItem.TblVar;
                        if (Project.OutputNameLCase)
                            sFileName = sFileName.ToLowerInvariant();
                        sFileName = sFileName + "." + sCtrlOExt;
                    }
                }
                else {
                    sCtrlOFile = DynamicFileName(TblVar, "", sCtrlOFile); // Use dynamic file name
                }
            }
            else if (Ctrl.CtrlType.ToLowerInvariant() == "chart") {
                sCtrlOFile = DynamicFileName(TblVar, FldParm, sCtrlOFile); // Use dynamic file name
            }
            else if (Ctrl.CtrlType.ToLowerInvariant() == "field") {
                sCtrlOFile = DynamicFileName(TblVar, FldParm, sCtrlOFile); // Use dynamic file name
            }

            // Add extension and get output file name
            if (!string.IsNullOrEmpty(sFileName)) // Custom
            {
                return sFileName;
            }
            else {
                // The null-conditional call skips a null CtrlParm. "usecompatversion" appends
                // AppCompatVersion before the extension is added; for example, "script" with
                // version "3" and extension "js" gives "script3.js".
                if (Ctrl.CtrlParm?.ToLowerInvariant() == "usecompatversion")
                    sCtrlOFile = sCtrlOFile + Project.AppCompatVersion;
                if (Project.OutputNameLCase && Ctrl.CtrlType.ToLowerInvariant() != "system") {
                    sCtrlOFile = sCtrlOFile.ToLowerInvariant();
                    sCtrlOExt = sCtrlOExt.ToLowerInvariant();
                }
                sFileName = sCtrlOFile;
                if (!string.IsNullOrEmpty(sCtrlOExt))
                    sFileName = sFileName + "." + sCtrlOExt;
                return sFileName;
            }
        }

        // Get dynamic file name

        private string DynamicFileName(string sTblVar, string sFldParm, string sCtrlFn)
        {
            return DynamicFileNameEx(sTblVar, sFldParm, sCtrlFn, Project.OutputNameType, Project.OutputNameExt, Project.OutputNameLCase);
        }

        // Get dynamic file name (advanced)

        private string DynamicFileNameEx(string sTblVar, string sFldParm, string sCtrlFn, string sOutputNameType, string sOutputNameExt, bool bOutputNameLCase)
        {
            // The base is the table var, plus "_" and the field parameter when that is given. With
            // base "orders_c1", control name "view" and ext "X": prefix gives "Xorders_c1view",
            // infix gives "orders_c1Xview", suffix gives "orders_c1viewX", and any other type
            // gives "orders_c1view". Infix with an empty base adds no separator.
            var sFn = sTblVar;
            if (!string.IsNullOrEmpty(sFldParm))
                sFn = sFn + "_" + sFldParm;
            if (sOutputNameType.ToLowerInvariant() == "prefix")
            {
                sFn = sOutputNameExt + sFn + sCtrlFn;
            }
            else if (sOutputNameType.ToLowerInvariant() == "infix")
            {
                if (!string.IsNullOrEmpty(sFn))
                    sFn = sFn + sOutputNameExt + sCtrlFn;
                else
                    sFn += sCtrlFn;
            }
            else if (sOutputNameType.ToLowerInvariant() == "suffix")
            {
                sFn = sFn + sCtrlFn + sOutputNameExt;
            }
            else
            {
                sFn += sCtrlFn;
            }
            if (bOutputNameLCase)
                sFn = sFn.ToLowerInvariant();
            return sFn;
        }

        // Get input file name
        private string indsn(string Folder, string infile)
        {
            // Returns the combined path when it names an existing file or folder. Otherwise it
            // closes the status display and returns an empty string, which callers treat as a
            // missing input.
            var sn = Path.Combine(Folder, infile);
            if (!File.Exists(sn) && !Directory.Exists(sn)) {
                AGPVars.STATUS.CloseStatus();
                return string.Empty;
            }

            return sn;
        }

        // Output folder and name
        private string OutDSN(
            string outfolder,
            string outfile,
            bool testrun
        ) {
            // An outfolder starting with "~\" or "~/" is resolved under the application root with
            // the two-character marker removed. Any other outfolder is resolved under the project
            // destination.
            string sAppRootFolder = string.Empty;
            string sOutFolder = string.Empty;
            if (outfolder.StartsWith("~\\") || outfolder.StartsWith("~/")) {
                sAppRootFolder = common.ProperFolderName(Project.AppRootFolder);
                sOutFolder = outfolder.Substring(2);
            } else {
                sAppRootFolder = common.ProperFolderName(Project.Destination);
                sOutFolder = outfolder;
            }

            // Output folder
            sOutFolder = sOutFolder.Replace("/", "\\");
            string sn = sAppRootFolder;
            // An empty folder leaves the root as the path. A test run computes the path without
            // creating any directories. outfile is appended to the path as given.
            if (sOutFolder != "") {
                sn += common.ProperFolderName(sOutFolder);
                if (!testrun)
                    common.ForceFolder(sn);
            }

            return sn + outfile;
        }

        // Scan file for code blocks and content blocks
        private void MergePhase(AGPControl Ctrl, string outfile) {

            // The control's input files are joined into one source. The shared index and both
            // block lists are reset because CreateScript only appends to them.
            var sSrc = GetFileContent(Ctrl.CtrlIFiles, Ctrl.CtrlExt);

            iArIdx = 0; // Global content index
            objContent.Clear(); // Content block array
            objScript.Clear(); // Script block array

            // Generate single script

            if (Ctrl.SessionCount <= 0) {
                AGPVars.STATUS.Refresh();
                CreateScript(sSrc);
                if (!string.IsNullOrEmpty(Project.ProjErr)) {
                    sSrc = sSrc + Project.ProjErr + "\r\n";
                    SaveDataToFile(outfile, sSrc, false);
                    Project.ProjErr = Ctrl.CtrlIFiles + ": " + Project.ProjErr;
                    return;
                }
            } else { // Generate multiple scripts (per session)
                for (int i = 0; i < Ctrl.SessionCount; i++) {
                    var Sess = Ctrl.SessionList.ElementAt(i);
                    AGPVars.STATUS.Refresh();
                    string s = string.Empty;
                    var inf = string.Empty;
                    // A "key" session whose condition passes extracts its section from its own
                    // input file, or else from the control's files. A key session whose condition
                    // fails still runs CreateScript on an empty string and gets its start and end
                    // markers.
                    if (Sess.SessType == "key" && CheckCond(Sess.SessCond)) {
                        if (!string.IsNullOrEmpty(Sess.SessIFile)) {
                            inf = Sess.SessIFile;
                            s = AGPParser.GetSession(inf, Sess.SessValue);
                        } else {
                            AGPVars.CurrentFolder = common.GetCurrentTemplateFolder(Ctrl.CtrlExt);
                            inf = Ctrl.CtrlIFiles;
                            s = AGPParser.GetSession(inf, Sess.SessValue);
                        }
                    }

                    // Handle include
                    else if (Sess.SessType == "include") {
                        // For example, "a/b/c" becomes "<!--##=Include(a,b,c)" followed by CRLF.
                        // Parts after the third are ignored, and fewer than three parts give empty
                        // text.
                        var parts = Sess.SessValue.Split(new char[]{'/'});
                        if (parts.Length >= 3) {
                            s = "<!--##=Include(" + parts[0] + "," + parts[1] + "," + parts[2] + ")\r\n";
                        } else {
                            s = "";
                        }
                    }
                    // Each session's output is wrapped in marker comments carrying the session
                    // value, its type and the current time.
                    objScript.Add("// *** Start Session " + Sess.SessValue + " (" + Sess.SessType + ", " + DateTime.Now.ToString() + ")\r\n");
                    AGPVars.STATUS.Refresh();
                    CreateScript(s);
                    objScript.Add("// *** End Session " + Sess.SessValue + " (" + Sess.SessType + ", " + DateTime.Now.ToString() + ")\r\n");
                    if (!string.IsNullOrEmpty(Project.ProjErr)) {
                        objScript.Add(Project.ProjErr + "\r\n");
                        // On error, the partial script built so far, with the message appended, is
                        // written to outfile, and the error is prefixed with that session's input
                        // file.
                        s = string.Join("", objScript.ToArray());
                        SaveDataToFile(outfile, s, false);
                        Project.ProjErr = inf + ": " + Project.ProjErr;
                        return;
                    }
                    // script_cnt grows only for sessions that finish without error.
                    script_cnt++;
                }
                AGPVars.STATUS.Refresh();
            }

            // Create final script code

            var scriptfn = ScriptFunctionName(Ctrl);
            // Wraps everything in one JavaScript function named by ScriptFunctionName and exported
            // with module.exports. Content assignments come before script statements, so every
            // ewAr element is set before any Append reads it. A thrown error is logged and ends
            // the process with exit code 1.
            objScriptOut.Clear(); // Final script block array
            objScriptOut.Add("function " + scriptfn + "() {\r\n");
            objScriptOut.Add("try {\r\n");
            objScriptOut.Add("var " + sArName + " = new Array();\r\n");
            objScriptOut.Add("var ewSB = new " + AGPVars.StringBuilderName + "();\r\n");
            objScriptOut.Add("ewSB.ProductVersion = \"" + AGPVars.ProductDispName + " v" + AGPVars.ProductFullMetaVersion + "\";\r\n");
            objScriptOut.Add("ew_LoadCurrent();\r\n");
            objScriptOut.Add(string.Join(string.Empty, objContent.ToArray()) + "\r\n");
            objScriptOut.Add(string.Join(string.Empty, objScript.ToArray()) + "\r\n");
            objScriptOut.Add("return ewSB.ToString();\r\n");
            objScriptOut.Add("} catch (err) {\r\n");
            objScriptOut.Add("console.log(err);\r\n");
            objScriptOut.Add("process.exit(1);\r\n");
            objScriptOut.Add("return null;\r\n");
            objScriptOut.Add("}\r\n");
            objScriptOut.Add("}\r\n");
            objScriptOut.Add("module.exports = " + scriptfn + ";\r\n");
            var strOut = string.Join(string.Empty, objScriptOut.ToArray());

            // Save script file
            SaveDataToFile(outfile, strOut, false);
        }

        // Script function name

        private string ScriptFunctionName(AGPControl Ctrl)
        {
            // Any language other than "C#" gives "vb". The tag extension is appended with no
            // separator, and dots become underscores. For example, C# with ID "web.config" gives
            // "ewEx_cs_web_config".
            string sFn = "";
            string sPrefix = "ewEx";
            string sScriptLang = AGPVars.PROJ.ProgramLanguage == "C#" ? "cs" : "vb";
            sFn = sPrefix + "_" + sScriptLang + "_" + Ctrl.CtrlID + Ctrl.CtrlTagExt;
            return sFn.Replace(".", "_");
        }

        // Create script
        private void CreateScript(string sSrc) {
            // Parses the source into blocks and appends JavaScript for each block to objContent
            // and objScript. It returns early if the parse leaves an error in
            // AGPVars.PROJ.ProjErr.
            sArName = "ewAr"; // Global array name
            string ewindent = "ew_IndentWrk";
            string bracketstart = "[";
            string bracketend = "]";
            string scEnd = ";";
            string dquote = "\\\"";
            string plus = "+";
            string ewNL = "\"\\r\\n\"";

            // Parse source
            var parser = new AGPParser();
            parser.Parse(sSrc);
            if (!string.IsNullOrEmpty(AGPVars.PROJ.ProjErr))
                return;

            // Store blocks
            var strFuncTitle = string.Empty;
            var strCont = string.Empty;
            for (int j = 1; j <= parser.Count; j++) {
                // DoEvents lets the window process messages during long templates.
                System.Windows.Forms.Application.DoEvents();
                parser.BlockID = j;
                switch (parser.BlockType) {

                    // Content
                    case AGPParser.AGBlockType.Content:
                        // ContentString splits a content block into pieces. Each piece becomes a
                        // numbered ewAr element plus an Append of that element.
                        strCont = parser.BlockValue;
                        var conts = AGPVars.ContentString(strCont, string.Empty);
                        foreach (var cont in conts) {
                            // iArIdx is not reset here, so numbering continues across sessions in
                            // one MergePhase. For example, a first session with 2 pieces uses
                            // ewAr[1] and ewAr[2], and the next starts at ewAr[3].
                            iArIdx++;
                            objContent.Add(sArName + bracketstart + iArIdx + bracketend + " = " + cont + scEnd + "\r\n");
                            objScript.Add("ewSB.Append(" + sArName + bracketstart + iArIdx + bracketend + ")" + scEnd + "\r\n");
                        }
                        break;

                    // Script
                    case AGPParser.AGBlockType.Script:
                        strCont = parser.BlockValue;
                        // A script block is copied into the output as written.
                        objScript.Add(strCont + "\r\n");
                        break;

                    // Function
                    case AGPParser.AGBlockType.Function:
                    case AGPParser.AGBlockType.FunctionIndent:
                        if (parser.BlockType == AGPParser.AGBlockType.FunctionIndent) { // Indented function
                            // An indented function first sets ew_IndentWrk to the block's indent
                            // text. It then appends the JavaScript escape "\r\n" plus that indent,
                            // so the function's output starts on a new, indented line.
                            strCont = ewindent + " = " + "\"" + parser.BlockIndent + "\"" + scEnd;
                            objScript.Add(strCont + "\r\n");
                            objScript.Add("ewSB.Append(" + ewNL + plus + ewindent + ")" + scEnd + "\r\n");
                        }
                        strFuncTitle = parser.BlockName;
                        // The block name is emitted unquoted, so it is evaluated as a JavaScript
                        // expression whose value is appended.
                        objScript.Add("ewSB.Append(" + strFuncTitle + ")" + scEnd + "\r\n");
                        break;

                    // Language
                    case AGPParser.AGBlockType.Language:
                        strFuncTitle = parser.BlockName;
                        // dquote is a backslash and a quote, so the phrase name stays escaped
                        // inside the JavaScript string. For example, "Save" emits
                        // ewSB.Append("@Html.Raw(ReportLanguage.Phrase(\"Save\"))").
                        strFuncTitle = dquote + strFuncTitle + dquote;
                        objScript.Add("ewSB.Append(\"@Html.Raw(ReportLanguage.Phrase(" + strFuncTitle + "))\")" + scEnd + "\r\n");
                        break;
                }
            }
        }

        // Get file content

        private string GetFileContent(
            string filelist, // File names (comma separated)
            string sExtension // Extension name
        )
        {
            // Sets the current template folder from the extension, then loads each listed file
            // from it. Missing files are skipped without error. Contents are joined with no
            // separator, and names are not trimmed, so a space after a comma stays part of the
            // next name.
            AGPVars.CurrentFolder = common.GetCurrentTemplateFolder(sExtension);
            var arFiles = new string[] { filelist };
            if (filelist.IndexOf(",") >= 0)
                arFiles = filelist.Split(new char[]{ ',' });
            var sContent = string.Empty;
            foreach (var fn in arFiles) {
                var sFn = indsn(AGPVars.CurrentFolder, fn);
                if (!string.IsNullOrEmpty(sFn) && File.Exists(sFn)) {
                    sContent += common.LoadFile(sFn);
                }
            }
            return sContent;
        }

        // Update Progress
        private void UpdateProgress() {
            // Increments the shared generation counter once per processed unit.
            AGPVars.gen_count++;
        }

        // Bring status to front
        public void BringToFront() {
            AGPVars.STATUS.BringStatusToFront();
        }

        // Load table variables
        private void LoadTableVariables(AGPTable Tbl) {
            // A null table is ignored. A table with no key has view, copy, edit, inline edit and
            // delete turned off, while a table with a key is left unchanged.
            if (Tbl == null)
                return;

            // Get key
            var sTblKey = Tbl.TblKey;
            if (string.IsNullOrEmpty(sTblKey)) {
                Tbl.TblView = false;
                Tbl.TblCopy = false;
                Tbl.TblEdit = false;
                Tbl.TblInlineEdit = false;
                Tbl.TblDelete = false;
            }
        }

        // Set table key
        private void SetTableKey()
        {
            foreach (var Tbl in Project.DB._Tables)
                Tbl.SetTblKey();
        }

        // Set table from key
        private void SetFldFromTblKey(string TblName)
        {
            // TblKey holds field names separated by CRLF, with empty entries dropped. Each field
            // is flagged as primary key exactly when its name is listed, with case counted. For
            // example, "ID\r\nLine" flags ID and Line. An unknown table name changes nothing.
            var Tbl = Project.DB.TableItem(TblName);
            if (Tbl != null) {
                var sTblKey = string.IsNullOrEmpty(Tbl.TblKey) ? string.Empty : Tbl.TblKey;
                var aTblKey = sTblKey.Split(new string[]{ "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList<String>();
                foreach (var Fld in Tbl._Fields) {
                    Fld.FldIsPrimaryKey = aTblKey.Contains(Fld.FldName);
                }
            }
        }

        // Copy source
        private int CopySource(
            bool testrun,
            int totalcnt = 0
        ) {
            // Handles controls whose type is exactly "copy", with case counted. Each needs a
            // passing condition and, when the project list has its ID, that entry's ItemGen. A
            // test run only counts, returning the number of controls that would be copied. Any
            // cancellation seen returns 0.
            var progcnt = 0;
            for (int i = 1; i <= Project.ControlCount; i++) {
                var Ctrl = Project.ControlItem(i);
                if (Ctrl.CtrlType != "copy")
                    continue;
                var bCheck = CheckCond(Ctrl.CtrlCond);
                if (bCheck) {
                    if (Project.ControlList.ItemExist(Ctrl.CtrlID))
                        bCheck = Project.ControlList.Item(Ctrl.CtrlID).ItemGen;
                }
                if (!bCheck)
                    continue;
                progcnt++;
                if (!testrun) {
                    AGPVars.CurrentFolder = common.GetCurrentTemplateFolder(Ctrl.CtrlExt);
                    // For example, 3 of 8 gives 37.5, which Math.Round rounds to the even 38.
                    if (totalcnt > 0)
                        ShowProgress(Convert.ToInt32(Math.Round(progcnt * 100.0 / totalcnt)));
                    // sInputFolder, without its trailing slash, is used only in status messages.
                    var sInputFolder = Ctrl.CtrlIFolder.Trim();
                    if (sInputFolder.EndsWith("\\") || sInputFolder.EndsWith("/"))
                        sInputFolder = sInputFolder.Substring(0, sInputFolder.Length - 1);
                    if (!string.IsNullOrEmpty(Ctrl.CtrlIFiles)) {
                        string infolder = indsn(AGPVars.CurrentFolder, Ctrl.CtrlIFolder);
                        string outfolder = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
                        // For "*.*", files already in the output folder (not its subfolders) are
                        // deleted first, then the input folder's top-level files are copied. A
                        // delete failure is reported and copying still goes on.
                        if (Ctrl.CtrlIFiles == "*.*") { // Copy all files in the folder (no subfolders)
                            if (AGPVars.STATUS.StatusIsCancelled())
                                return 0;
                            AGPVars.STATUS.SendMessage("Copying files from folder " + sInputFolder + "...\r\n");
                            string outdsn = OutDSN(outfolder, string.Empty, testrun);
                            if (Directory.Exists(outdsn)) {
                                try {
                                    foreach (string fil in Directory.GetFiles(outdsn)) File.Delete(fil);
                                }
                                catch (Exception ex) {
                                    AGPVars.STATUS.SendMessage("Deleting files from folder " + sInputFolder + " failed: " + ex.Message + "\r\n", true);
                                }
                            } else {
                                common.ForceFolder(outdsn);
                            }
                            if (Directory.Exists(infolder))
                                foreach (string fil in Directory.GetFiles(infolder)) File.Copy(fil, Path.Combine(outdsn, Path.GetFileName(fil)), true);
                        }
                        else if (Ctrl.CtrlIFiles == "*") { // Copy all files and folders
                            if (AGPVars.STATUS.StatusIsCancelled())
                                return 0;
                            AGPVars.STATUS.SendMessage("Copying folder " + sInputFolder + "...\r\n");
                            // For "*", the trailing backslash is removed from the output path and
                            // the whole input tree is copied.
                            string outdsn = OutDSN(outfolder, string.Empty, testrun);
                            if (outdsn.EndsWith("\\")) // Remove trailing "\"
                                outdsn = outdsn.Substring(0, outdsn.Length - 1);
                            if (Directory.Exists(infolder))
                                CopyAllFilesAndFolders(infolder, outdsn, true);
                        } else { // Copy multiple files
                            // For an explicit list, each name is looked up in the input folder.
                            // When an output folder is set, only the name's file part is kept;
                            // otherwise its relative path is kept. A single file with CtrlOFile is
                            // renamed through GetFileNameByCtrl.
                            string[] arFiles = Ctrl.CtrlIFiles.Split(new char[]{ ',' });
                            foreach (string str in arFiles) {
                                string infn = indsn(infolder, str);
                                string outfn = str;
                                if (Ctrl.CtrlOFolderID != string.Empty || Ctrl.CtrlOFolder != string.Empty) {
                                    outfn = outfn.Replace("/", "\\");
                                    outfn = common.GetFileName(outfn);
                                }
                                // Names whose input was not found are skipped. OutputFile decides
                                // from the overwrite setting whether each file is written, and the
                                // destination is recorded in ItemDest.
                                if (!string.IsNullOrEmpty(infn)) {
                                    string output = outfn;
                                    if (arFiles.Length == 1) {
                                        if (!string.IsNullOrEmpty(Ctrl.CtrlOFile))
                                            output = GetFileNameByCtrl(Ctrl);
                                    }
                                    outfolder = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
                                    var sOutDSN = OutDSN(outfolder, output, testrun);
                                    if (Project.ControlList.ItemExist(Ctrl.CtrlID))
                                        Project.ControlList.Item(Ctrl.CtrlID).ItemDest = sOutDSN;
                                    var bOverwrite = Ctrl.CtrlOverwrite;
                                    if (OutputFile(sOutDSN, bOverwrite, false, testrun)) {
                                        if (AGPVars.STATUS.StatusIsCancelled())
                                            return 0;
                                        AGPVars.STATUS.SendMessage("Copying file " + str + "...\r\n");
                                        try {
                                            // An existing destination is deleted before the copy.
                                            // A failure is reported as a message and does not stop
                                            // later files.
                                            if (File.Exists(sOutDSN))
                                                File.Delete(sOutDSN);
                                            File.Copy(infn, sOutDSN, true); // Copy a clean input file to the destination
                                        }
                                        catch (Exception e) {
                                            AGPVars.STATUS.SendMessage("Copying file " + str + " failed:" + e.Message + "\r\n", true);
                                        }

                                    }
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(Ctrl.CtrlIFolder)) {
                        // With a folder but no file list, the whole folder is copied into the
                        // given output folder, or else into the same relative folder under the
                        // destination. OutputFolder decides whether it is written, and trailing
                        // slashes are removed from both paths first.
                        string infolder = indsn(AGPVars.CurrentFolder, Ctrl.CtrlIFolder);
                        if (!string.IsNullOrEmpty(infolder)) {
                            string outfolder = string.Empty;
                            if (!string.IsNullOrEmpty(Ctrl.CtrlOFolderID) || !string.IsNullOrEmpty(Ctrl.CtrlOFolder)) {
                                string folder = GetFolder(Ctrl.CtrlOFolderID, Ctrl.CtrlOFolder);
                                outfolder = OutDSN(folder, string.Empty, testrun);
                            } else {
                                outfolder = OutDSN(Ctrl.CtrlIFolder, string.Empty, testrun);
                            }
                            if (infolder.EndsWith("\\") || infolder.EndsWith("/")) // Remove trailing "\"
                                infolder = infolder.Substring(0, infolder.Length - 1);
                            if (outfolder.EndsWith("\\") || outfolder.EndsWith("/")) // Remove trailing "\"
                                outfolder = outfolder.Substring(0, outfolder.Length - 1);
                            var bOverwrite = Ctrl.CtrlOverwrite;
                            if (OutputFolder(outfolder, bOverwrite, false, testrun)) {
                                if (AGPVars.STATUS.StatusIsCancelled())
                                    return 0;
                                AGPVars.STATUS.SendMessage("Copying folder " + sInputFolder + "...\r\n");
                                CopyAllFilesAndFolders(infolder, outfolder, true);
                            }
                        }
                    }
                    // The shared counter advances once for each copy control handled in a real
                    // run.
                    UpdateProgress();
                }
            }
            return progcnt;
        }

        // Show progress
        private void ShowProgress(int pct)
        {
            // The percentage is wrapped in ANSI escape codes that show it in green and then reset
            // the color.
            AGPVars.STATUS.SendMessage("\x1b[32m" + pct.ToString() + "%\x1b[0m");
        }
    }
}
