/*
 * Builds and checks a project's table list against the database. Reports and charts are loaded
 * into the project by copying settings from existing tables, fields, charts and trendlines through
 * reflection, and their translated phrases can be copied along with them. CheckDB counts
 * differences between the project and the live schema. It loads a fresh schema into
 * Project.DBSchema, then compares custom views, linked tables and reports, each through its own
 * temporary schema object. When ChkSchema finds differences it leaves Project.DBSchema loaded, and
 * SynchronizeDB reuses that schema instead of reading the database again. Errors go into
 * Project.ProjErr and Project.ProjErrDb rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DORLERO
{
    public partial class AGP
    {
        /// <summary>
        /// Copies every writable public property of one project table to another, then the settings
        /// of each same-named field, and optionally the table's phrases. Both tables must already
        /// be in Project.DB, or the method returns false and changes nothing. Properties named in
        /// TableSyncExceptionList and "_Serialized" properties are skipped. A null source value is
        /// never written, so the target keeps its own value for that property.
        /// </summary>
        private bool _CopyTableSettings(String SourceTable, String TargetTable, bool bCopyPhrase = false)
        {
            if (!Project.DB.TableExist(SourceTable))
                return false;
            AGPTable STbl = Project.DB.TableItem(SourceTable);

            if (!Project.DB.TableExist(TargetTable))
                return false;
            AGPTable TTbl = Project.DB.TableItem(TargetTable);

            var spis = STbl.GetType().GetProperties();
            foreach (var spi in spis)
            {
                if (AGPVars.TableSyncExceptionList.Contains(spi.Name))
                    continue;
                if (spi.Name.EndsWith("_Serialized"))
                    continue;
                var tpi = TTbl.GetType().GetProperty(spi.Name);
                if (tpi != null && tpi.CanWrite)
                {
                    var val = spi.GetValue(STbl, null);
                    if (val != null)
                        tpi.SetValue(TTbl, val, null);
                }
            }

            // Each source field is copied onto the target field of the same name; a field the
            // target lacks makes _CopyFieldSettings return false, so that field is skipped.
            foreach (AGPField SFld in STbl._Fields)
            {
                _CopyFieldSettings(SourceTable, SFld.FldName, TargetTable, SFld.FldName, true, bCopyPhrase);
            }

            // Copy phrase.
            if (bCopyPhrase)
            {
                // New phrases are gathered in a separate list and added after the loop, because
                // adding to Project.TablePhrases while enumerating it would throw. Existing target
                // phrases are left in place, so each call appends one more set.
                List<AGPLanguage.AGTablePhrase> newList = new List<AGPLanguage.AGTablePhrase>();
                foreach (AGPLanguage.AGTablePhrase AGPhrase in Project.TablePhrases)
                {
                    if (string.IsNullOrEmpty(AGPhrase.Phrase))
                        continue;
                    // Every language's non-empty phrase for the source table is cloned with only
                    // the table name changed. For example, an English and a French caption on
                    // Orders give two new phrases on the target.
                    if (AGPhrase.TableName == SourceTable)
                    {
                        AGPLanguage.AGTablePhrase newPhrase = new AGPLanguage.AGTablePhrase();
                        newPhrase.LanguageId = AGPhrase.LanguageId;
                        newPhrase.TableName = TargetTable;
                        newPhrase.TableAttribute = AGPhrase.TableAttribute;
                        newPhrase.Phrase = AGPhrase.Phrase;
                        newList.Add(newPhrase);
                    }
                }
                Project.TablePhrases.AddRange(newList);
            }

            return true;
        }

        /// <summary>
        /// Public entry point: applies FieldSyncExceptionList and also copies the field's
        /// translated phrases.
        /// </summary>
        public Boolean CopyFieldSettings(String SourceTable, String SourceField, String TargetTable, String TargetField)
        {
            return _CopyFieldSettings(SourceTable, SourceField, TargetTable, TargetField, true, true);
        }

        /// <summary>
        /// Copies writable public properties from one field to another through reflection and
        /// returns false if either table or field is missing. When bCheckException is false,
        /// properties in FieldSyncExceptionList are copied too; LoadReport relies on this to take a
        /// full clone of the source field. Null values are not written.
        /// </summary>
        private Boolean _CopyFieldSettings(String SourceTable, String SourceField, String TargetTable, String TargetField, bool bCheckException = true, bool bCopyPhrase = false)
        {
            if (!Project.DB.TableExist(SourceTable))
                return false;
            AGPTable STbl = Project.DB.TableItem(SourceTable);
            if (!STbl.FieldExist(SourceField))
                return false;
            AGPField SFld = STbl.FieldItem(SourceField);

            if (!Project.DB.TableExist(TargetTable))
                return false;
            AGPTable TTbl = Project.DB.TableItem(TargetTable);
            if (!TTbl.FieldExist(TargetField))
                return false;
            AGPField TFld = TTbl.FieldItem(TargetField);

            var spis = SFld.GetType().GetProperties();
            foreach (var spi in spis)
            {
                var ok = (!spi.Name.EndsWith("_Serialized"));
                if (ok & bCheckException)
                    ok = (!AGPVars.FieldSyncExceptionList.Contains(spi.Name));
                if (ok)
                {
                    var tpi = TFld.GetType().GetProperty(spi.Name);
                    if (tpi != null && tpi.CanWrite)
                    {
                        var val = spi.GetValue(SFld, null);
                        if (val != null)
                            tpi.SetValue(TFld, val, null);
                    }
                }
            }

            // Copy phrase.
            if (bCopyPhrase)
            {
                // Phrases are matched on both table and field name, then copied under the target
                // names once the enumeration of Project.FieldPhrases has finished.
                List<AGPLanguage.AGFieldPhrase> newList = new List<AGPLanguage.AGFieldPhrase>();
                foreach (AGPLanguage.AGFieldPhrase AGPhrase in Project.FieldPhrases)
                {
                    if (string.IsNullOrEmpty(AGPhrase.Phrase))
                        continue;
                    if (AGPhrase.TableName == SourceTable && AGPhrase.FieldName == SourceField)
                    {
                        AGPLanguage.AGFieldPhrase newPhrase = new AGPLanguage.AGFieldPhrase();
                        newPhrase.LanguageId = AGPhrase.LanguageId;
                        newPhrase.TableName = TargetTable;
                        newPhrase.FieldName = TargetField;
                        newPhrase.FieldAttribute = AGPhrase.FieldAttribute;
                        newPhrase.Phrase = AGPhrase.Phrase;
                        newList.Add(newPhrase);
                    }
                }
                Project.FieldPhrases.AddRange(newList);
            }

            return true;
        }

        /// <summary>
        /// Fills FldSourceTable and FldSourceField from a two-part FldSourceName such as
        /// table.field. It takes no action if the table, the field or the source name is missing. A
        /// name that does not split into exactly two parts, such as schema.table.field, is ignored.
        /// </summary>
        private void LoadSourceNames(String sTableName, String sFieldName)
        {
            AGPTable AGTbl = Project.DB.TableItem(sTableName);
            if (AGTbl == null)
                return;
            AGPField AGFld = AGTbl.FieldItem(sFieldName);
            if (AGFld == null)
                return;
            String sSourceName = AGFld.FldSourceName;
            if (!string.IsNullOrEmpty(sSourceName))
            {
                var arr = sSourceName.Split('.');
                if (arr.Length == 2)
                {
                    var tbl = arr[0].Trim();
                    // Quotes are removed only when a part both starts with DBQuoteS and ends with
                    // DBQuoteE, and then one character is dropped from each end. For example, with
                    // one-character quotes [ and ], "[Orders].[ID]" gives Orders and ID.
                    if (tbl.StartsWith(Project.DB.DBQuoteS) && tbl.EndsWith(Project.DB.DBQuoteE))
                        tbl = tbl.Substring(1, tbl.Length - 2);
                    var fld = arr[1].Trim();
                    if (fld.StartsWith(Project.DB.DBQuoteS) && fld.EndsWith(Project.DB.DBQuoteE))
                        fld = fld.Substring(1, fld.Length - 2);
                    // The names are stored only when the unquoted table and field actually exist
                    // in the project, so an unresolved source leaves the old values untouched.
                    if (Project.DB.TableExist(tbl) && Project.DB.TableItem(tbl).FieldExist(fld))
                    {
                        AGFld.FldSourceTable = tbl;
                        AGFld.FldSourceField = fld;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new REPORT table to the project, optionally cloning the fields of a loaded table
        /// or view. It fails with ProjErr set if no database is loaded, the name is already used,
        /// or the named source is missing or not loaded. An empty sFromTableName creates a report
        /// with no fields.
        /// </summary>
        public bool LoadReport(String sTableName, String sFromTableName)
        {
            if (DBCnt == 0)
            {
                Project.ProjErr = "Database not loaded.";
                return false;
            }
            if (Project.DB.TableExist(sTableName))
            {
                Project.ProjErr = "Table/View " + sTableName + " already exists.";
                return false;
            }
            AGPTable SrcTbl = null;
            if (!string.IsNullOrEmpty(sFromTableName))
            {
                SrcTbl = Project.DB.TableItem(sFromTableName);
                if (SrcTbl == null || !SrcTbl.TblLoaded)
                {
                    Project.ProjErr = "Table/View " + sFromTableName + " not exist or loaded.";
                    return false;
                }
            }

            String Msg = "Loading " + sTableName;
            AGPVars.STATUS.ShowStatus2(lhWnd, Msg);
            AGPVars.STATUS.DispStatus("Please wait...");
            // Lets the status window paint before the possibly slow AddTable call runs on the UI
            // thread.
            System.Windows.Forms.Application.DoEvents();
            if (Project.DB.AddTable(sTableName) == true)
            {
                AGPTable AGTbl = Project.DB.TableItem(sTableName);
                AGTbl.TblType = "REPORT";
                AGTbl.TblRptSrc = sFromTableName;
                AGTbl.TblLoaded = true;
                AGTbl.TblGen = true;
                // Defaults are loaded before the source's user ID field and security settings are
                // copied, so those two values replace the defaults.
                AGTbl.LoadTableDefault();
                if (!string.IsNullOrEmpty(sFromTableName))
                {
                    AGTbl.TblUserIDFld = SrcTbl.TblUserIDFld;
                    AGTbl.TblSecurity = SrcTbl.TblSecurity;
                    foreach (AGPField SFld in SrcTbl._Fields)
                    {
                        if (AGTbl.AddField(SFld.FldName))
                        {
                            AGPField TFld = AGTbl.FieldItem(SFld.FldName);
                            // bCheckException is false, so the report field receives even the
                            // properties normally excluded from syncing. Phrases are not copied.
                            _CopyFieldSettings(SrcTbl.TblName, SFld.FldName, AGTbl.TblName, TFld.FldName, false, false);
                            // Report fields are cloned from a table field but are turned off for
                            // the add, view, edit, search, basic search and register pages.
                            TFld.FldAdd = false;
                            TFld.FldView = false;
                            TFld.FldEdit = false;
                            TFld.FldSearch = false;
                            TFld.FldBasicSearch = false;
                            TFld.FldRegister = false;
                        }
                    }
                }
                AGPVars.STATUS.CloseStatus();

                // The menu is resynchronized so the new report appears in it. ProjErr is then
                // cleared to mark success.
                SyncMenu();
                Project.ProjErr = string.Empty;

                return true;
            }
            else
            {
                AGPVars.STATUS.CloseStatus();
                Project.ProjErr = "Add Report " + sTableName + " failed.";
                return false;
            }
        }

        /// <summary>
        /// Adds a new chart to an existing table and registers it with the extensions. Afterwards
        /// the menu is resynced and the new chart is made the table's current chart. A missing
        /// table, a duplicate chart name or a failed AddChart each return false with a ProjErr
        /// message.
        /// </summary>
        public bool LoadChart(String sChartName, String sTableName)
        {
            if (DBCnt == 0)
            {
                Project.ProjErr = "Database not loaded.";
                return false;
            }
            AGPTable AGTbl = Project.DB.TableItem(sTableName);
            if (AGTbl == null)
            {
                Project.ProjErr = "Chart source " + sTableName + " does not exist.";
                return false;
            }
            if (AGTbl.ChartExist(sChartName))
            {
                Project.ProjErr = "Chart " + sChartName + " already exists.";
                return false;
            }
            if (AGTbl.AddChart(sChartName))
            {
                Project.ProjErr = string.Empty;
                AddChartToExtensions(sTableName, sChartName);
                SyncMenu();
                AGTbl.SetChartItem(sChartName);
                return true;
            }
            else
            {
                Project.ProjErr = "Add Chart " + sChartName + " failed.";
                return false;
            }
        }

        /// <summary>
        /// Creates sNewChartName on the same table as a copy of sOldChartName, including its
        /// trendlines, then copies the chart's extension settings under the new name. The old chart
        /// must exist and the new name must be free.
        /// </summary>
        public bool CopyChart(String sOldChartName, String sNewChartName, String sTableName)
        {
            if (DBCnt == 0)
            {
                Project.ProjErr = "Database not loaded.";
                return false;
            }
            AGPTable AGTbl = Project.DB.TableItem(sTableName);
            if (AGTbl == null)
            {
                Project.ProjErr = "Chart source " + sTableName + " does not exist.";
                return false;
            }
            AGPChart AGChart = AGTbl.ChartItem(sOldChartName);
            if (AGChart == null)
            {
                Project.ProjErr = "Chart " + sOldChartName + " does not exist.";
                return false;
            }
            if (AGTbl.ChartExist(sNewChartName))
            {
                Project.ProjErr = "Chart " + sNewChartName + " already exists.";
                return false;
            }
            if (AGTbl.AddChart(sNewChartName))
            {
                var NChart = AGTbl.ChartItem(sNewChartName);

                var spis = AGChart.GetType().GetProperties();
                foreach (var spi in spis)
                {
                    if (AGPVars.ChartSyncExceptionList.Contains(spi.Name))
                        continue;
                    if (spi.Name.EndsWith("_Serialized"))
                        continue;
                    // The caption is not copied (case-insensitive match on ChartCaption), so the
                    // new chart keeps the caption it got from AddChart rather than duplicating the
                    // old one.
                    if (spi.Name.ToLowerInvariant() == "chartcaption")
                        continue;
                    var tpi = NChart.GetType().GetProperty(spi.Name);
                    if (tpi != null && tpi.CanWrite)
                    {
                        var val = spi.GetValue(AGChart, null);
                        if (val != null)
                            tpi.SetValue(NChart, val, null);
                    }
                }

                // Each trendline is recreated on the new chart under the same name before its
                // properties are copied.
                foreach (AGPTrendline ATln in AGChart._Trendlines)
                {
                    NChart.AddTrendline(ATln.TrendName);
                    var NTln = NChart.TrendlineItem(ATln.TrendName);
                    var ppis = ATln.GetType().GetProperties();
                    foreach (var ppi in ppis)
                    {
                        if (ppi.Name.EndsWith("_Serialized"))
                            continue;
                        // TrendSeq and TrendName are skipped so the new trendline keeps the
                        // sequence and name it was created with.
                        if (ppi.Name.ToLowerInvariant() == "trendseq")
                            continue;
                        if (ppi.Name.ToLowerInvariant() == "trendname")
                            continue;
                        var tpi = NTln.GetType().GetProperty(ppi.Name);
                        if (tpi != null && tpi.CanWrite)
                        {
                            var val = ppi.GetValue(ATln, null);
                            if (val != null)
                                tpi.SetValue(NTln, val, null);
                        }
                    }
                }

                // Extension settings are copied only after the chart and its trendlines exist. The
                // new chart is then selected as the table's current chart.
                CopyChartToExtensions(sTableName, sOldChartName, sNewChartName);
                SyncMenu();
                AGTbl.SetChartItem(sNewChartName);
                return true;
            }
            else
            {
                Project.ProjErr = "Add Chart " + sNewChartName + " failed.";
                return false;
            }
        }

        /// <summary>
        /// Resets the project to an empty state. It gives the project a new database object and
        /// empty link database, extension, custom script and menu lists, clears ProjErr and the
        /// login security settings, then forces a garbage collection. It does nothing when no
        /// database is loaded.
        /// </summary>
        public void UnLoadDB()
        {
            if (DBCnt == 0)
                return;

            Project.DB = null;
            Project.DB = new AGPDatabase();
            Project.LinkDBs = null;
            Project.LinkDBs = new List<AGPLinkDatabase>();
            Project._Extensions = null;
            Project._Extensions = new List<AGPExtension>();
            Project.CustomScripts = null;
            Project.CustomScripts = new List<AGPCustomScript>();
            Project._Menus = null;
            Project._Menus = new List<AGPMenu>();
            Project.ProjErr = string.Empty;

            ClearSecuritySetting();

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Sets security back to "None" and blanks the login ID, password and the security table
        /// and its field names.
        /// </summary>
        private void ClearSecuritySetting()
        {
            Project.SecType = "None";
            Project.SecLoginID = string.Empty;
            Project.SecPasswd = string.Empty;

            Project.SecTbl = string.Empty;
            Project.SecLoginIDFld = string.Empty;
            Project.SecPasswdFld = string.Empty;
        }

        /// <summary>
        /// Returns the total number of differences between the project and the live databases. That
        /// total covers schema tables, custom views, linked tables and reports. A return of 0 with
        /// ProjErr set means the main schema could not be loaded, so callers must check ProjErr to
        /// tell that apart from "in sync".
        /// </summary>
        public int CheckDB()
        {
            if (DBCnt == 0)
                return 0;
            Project.ProjErr = string.Empty;
            Project.ProjErrDb = string.Empty;

            int err;

            // ChkSchema reports a load failure only through ProjErr and returns 0, so ProjErr must
            // be checked here before the other checks run.
            err = ChkSchema();
            if (!string.IsNullOrEmpty(Project.ProjErr))
                return 0;

            err += ChkAllCustoms();
            err += ChkAllLinkTables();
            err += ChkAllReports();

            return err;
        }

        /// <summary>
        /// Checks a single project table and returns its difference count. It returns 1 with
        /// ProjErr set if the table is missing or is not a TABLE, VIEW, CUSTOMVIEW or LINKTABLE.
        /// Custom views and linked tables go to their own checks; a linked table is checked alone
        /// by passing a one-entry map from its link table name to its project name.
        /// </summary>
        public int CheckTable(String TableName)
        {
            if (DBCnt == 0)
                return 0;

            if (!Project.DB.TableExist(TableName))
            {
                Project.ProjErr = "Table not exist.";
                return 1;
            }

            var Tbl = Project.DB.TableItem(TableName);
            if (Tbl.TblType != "TABLE" && Tbl.TblType != "VIEW" && Tbl.TblType != "CUSTOMVIEW" && Tbl.TblType != "LINKTABLE")
            {
                Project.ProjErr = "Incorrect table type.";
                return 1;
            }

            if (Tbl.TblType == "CUSTOMVIEW")
                return ChkCustom(TableName);
            else if (Tbl.TblType == "LINKTABLE")
                return ChkLinkTables(Tbl.LinkDBID, new Dictionary<string, string> { { Tbl.LinkTableName, TableName } });

            return ChkSchema(TableName);
        }

        /// <summary>
        /// Loads the live schema into a new Project.DBSchema and counts differences from
        /// Project.DB. An empty TableName checks the whole database and shows a status window;
        /// otherwise only that table is compared. On load failure it sets ProjErr and ProjErrDb,
        /// clears DBSchema and returns 0. When differences are found, DBSchema is kept for
        /// SynchronizeDB.
        /// </summary>
        private int ChkSchema(String TableName = "")
        {
            if (Project.DBSchema != null)
                Project.DBSchema = null;
            Project.DBSchema = new AGPDatabase();
            Project.DBSchema.DBLoadSchema = true;

            // For SQL Server, the host and port parsed from the connection string take priority
            // over the stored DBHost and DBPort. They are only written back when the parsed host
            // is non-empty and differs from the stored one.
            if (Project.DB.DBType.ToUpperInvariant().Contains("MICROSOFT SQL SERVER"))
            {
                var Hosts = AGPVars.GetHostPortFromConnstr(Project.DB.DBConnstr);
                if (Hosts.Length >= 2 && !string.IsNullOrEmpty(Hosts[0]))
                {
                    if (Hosts[0] != Project.DB.DBHost)
                        Project.DB.DBHost = Hosts[0];
                    if (Hosts[1] != Project.DB.DBPort)
                        Project.DB.DBPort = Hosts[1];
                }
            }

            var err = Project.DBSchema.LoadDb(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath, Project.DB.DBUseServerMapPath,
                                              Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort,
                                              Project.DB.DBUID, Project.DB.DBPwd, Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding, TableName);
            if (err != 0)
            {
                Project.ProjErrDb = Project.DB.DBID;
                Project.ProjErr = "Load database " + Project.DB.DBName + "(" + Project.DB.DBType + ") failed. Reason: " + Project.ProjErr;
                Project.DBSchema = null;
                return 0;
            }

            bool bDispStatus = string.IsNullOrEmpty(TableName);
            if (bDispStatus)
            {
                string Msg = "Checking Database";
                AGPVars.STATUS.ShowStatus2(lhWnd, Msg);
                AGPVars.STATUS.DispStatus("Please wait...");
            }

            int AddTblCnt = 0, ReComTblCnt = 0, DropTblCnt = 0, ResyncTblCnt = 0, AddFldCnt = 0, ReComFldCnt = 0, DropFldCnt = 0;

            int i, j = 0, AddFldCntTmp = 0, ReComFldCntTmp = 0, IgnoreFldCntTmp = 0, DropFldCntTmp = 0;
            // Schema tables are 1-based. The loop counts additions and changes for tables already
            // in the project, and whole new tables.
            for (i = 1; i <= Project.DBSchema.TableCount; i++)
            {
                var STbl = Project.DBSchema.TableItem(i);
                if (!string.IsNullOrEmpty(TableName) && STbl.TblName != TableName)
                    continue;
                AddFldCntTmp = 0;
                ReComFldCntTmp = 0;
                DropFldCntTmp = 0;
                IgnoreFldCntTmp = 0;
                var hasTbl = Project.DB.TableExist(STbl.TblName);
                if (hasTbl)
                {
                    var Tbl = Project.DB.TableItem(STbl.TblName);
                    // Only non-custom project fields count toward the field total, since custom
                    // fields are not expected in the live schema.
                    var TblFldCnt = 0;
                    foreach (var Fld in Tbl._Fields)
                    {
                        if (!Fld.FldIsCustom)
                            TblFldCnt += 1;
                    }
                    if (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW")
                    {
                        Tbl.TblSchema = STbl.TblSchema;
                        if (Tbl.TblLoaded)
                        {
                            // A key change is counted only for tables, not views, and only when
                            // the two keys differ after both pass through common.SortKey.
                            if (Tbl.TblType == "TABLE")
                            {
                                if (common.SortKey(Tbl.TblKey) != common.SortKey(STbl.TblKey))
                                    ResyncTblCnt += 1;
                            }
                            var bFldChanged = false;
                            foreach (var SFld in STbl._Fields)
                            {
                                var hasFld = Tbl.FieldExist(SFld.FldName);
                                if (hasFld)
                                {
                                    var Fld = Tbl.FieldItem(SFld.FldName);
                                    // A schema column whose name matches a custom project field is
                                    // counted as an added field, because the project holds it only
                                    // as a custom field.
                                    if (Fld.FldIsCustom)
                                    {
                                        AddFldCntTmp += 1;
                                        bFldChanged = true;
                                    }
                                    else if (!ChkSchemaField(SFld, Fld))
                                    {
                                        ReComFldCntTmp += 1;
                                        bFldChanged = true;
                                    }
                                    else
                                    {
                                        IgnoreFldCntTmp += 1;
                                    }
                                }
                                else
                                {
                                    AddFldCntTmp += 1;
                                    bFldChanged = true;
                                }
                            }
                            // A table counts as needing recompute when its non-custom field count
                            // differs or any field was added or changed. For example, 5 project
                            // fields against 4 matching schema columns gives one recompute table.
                            if (STbl.FieldCount != TblFldCnt || bFldChanged)
                                ReComTblCnt += 1;
                            // Dropped fields are the non-custom project fields left unmatched. For
                            // example, 5 project fields with 3 unchanged and 1 changed match give
                            // 5 - (1 + 3) = 1 dropped.
                            DropFldCntTmp = TblFldCnt - (ReComFldCntTmp + IgnoreFldCntTmp);
                        }
                    }
                }
                if (!hasTbl)
                {
                    AddFldCntTmp = STbl.FieldCount;
                    AddTblCnt += 1;
                }
                AddFldCnt += AddFldCntTmp;
                DropFldCnt += DropFldCntTmp;
                ReComFldCnt += ReComFldCntTmp;
            }

            // Second pass: project tables and views that have no schema table of the same name and
            // type count as dropped, together with all their fields.
            for (j = 1; j <= Project.DB.TableCount; j++)
            {
                var Tbl = Project.DB.TableItem(j);
                if (!string.IsNullOrEmpty(TableName) && Tbl.TblName != TableName)
                    continue;
                if (Tbl.TblType != "TABLE" && Tbl.TblType != "VIEW") continue;
                var inSchema = Project.DBSchema._Tables.Find(t => t.TblName == Tbl.TblName && t.TblType == Tbl.TblType) != null;
                if (!inSchema)
                {
                    DropFldCnt += Tbl.FieldCount;
                    DropTblCnt += 1;
                }
            }

            if (bDispStatus)
                AGPVars.STATUS.CloseStatus();

            var TotalCnt = AddTblCnt + ReComTblCnt + DropTblCnt + ResyncTblCnt + AddFldCnt + ReComFldCnt + DropFldCnt;
            // DBSchema is cleared only when nothing differs; otherwise it is left loaded for a
            // following SynchronizeDB.
            if (TotalCnt == 0)
                Project.DBSchema = null;

            return TotalCnt;
        }

        /// <summary>
        /// Reports whether a project field still matches its schema field. It compares type, size,
        /// unique index, zero-length, auto increment, attribute and required flags, and any
        /// mismatch returns false. The same comparison serves the schema, custom view and linked
        /// table checks; a custom view field also compares the tag values passed for it.
        /// </summary>
        private Boolean ChkSchemaField(AGPField FldSchema, AGPField Fld, bool bCustomView = false, String sFldTagValues = "")
        {
            return FldSchema.FldType == Fld.FldType &&
                    FldSchema.FldSize == Fld.FldSize &&
                    FldSchema.FldUniqueIdx == Fld.FldUniqueIdx &&
                    FldSchema.FldZeroLen == Fld.FldZeroLen &&
                    FldSchema.FldAutoIncrement == Fld.FldAutoIncrement &&
                    FldSchema.FldAttribute == Fld.FldAttribute &&
                    FldSchema.FldReq == Fld.FldReq &&
                    (!bCustomView || string.IsNullOrEmpty(sFldTagValues) || CompareTagValues(sFldTagValues, Fld.FldTagValues));
        }

        /// <summary>
        /// Applies the same seven-property comparison to report fields against their source table
        /// fields.
        /// </summary>
        private bool ChkField(AGPField FldSchema, AGPField Fld)
        {
            return FldSchema.FldType == Fld.FldType &&
                    FldSchema.FldSize == Fld.FldSize &&
                    FldSchema.FldUniqueIdx == Fld.FldUniqueIdx &&
                    FldSchema.FldZeroLen == Fld.FldZeroLen &&
                    FldSchema.FldAutoIncrement == Fld.FldAutoIncrement &&
                    FldSchema.FldAttribute == Fld.FldAttribute &&
                    FldSchema.FldReq == Fld.FldReq;
        }

        /// <summary>
        /// Treats two "|"-separated tag lists as equal when they are identical strings, or when
        /// they have the same number of non-empty entries with the same text before the first
        /// comma, in the same order. For example, "A,1|B,2" and "A,9|B,8|" compare equal.
        /// </summary>
        private bool CompareTagValues(String TagVal1, String TagVal2)
        {
            if (TagVal1 == TagVal2)
                return true;

            String[] arr1 = TagVal1.Split(new String[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            String[] arr2 = TagVal2.Split(new String[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            if (arr1.Length != arr2.Length)
                return false;
            for (int i = 0; i < arr1.Length; i++)
            {
                var arrtmp1 = arr1[i].Split(',');
                var arrtmp2 = arr2[i].Split(',');
                if (arrtmp1[0] != arrtmp2[0])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns TagVal1's entries in their original order, each with its value after the comma
        /// taken from the first TagVal2 entry with the same key. Entries with no match stay as they
        /// were, and the result always ends with "|". For example, "A,x|B,y" merged with "B,2|C,3"
        /// gives "A,x|B,2|".
        /// </summary>
        private String MergeTagValues(String TagVal1, String TagVal2)
        {
            String[] arr1 = TagVal1.Split(new String[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            String[] arr2 = TagVal2.Split(new String[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < arr1.Length; i++)
            {
                var arrtmp1 = arr1[i].Split(',');
                for (int j = 0; j < arr2.Length; j++)
                {
                    var arrtmp2 = arr2[j].Split(',');
                    // TagVal2 entries without a comma have no value to take, so they are passed
                    // over.
                    if (arrtmp2.Length < 2)
                        continue;
                    if (arrtmp1[0] == arrtmp2[0])
                    {
                        arr1[i] = arrtmp1[0] + "," + arrtmp2[1];
                        break;
                    }
                }
            }

            string TagValues = string.Empty;
            for (int i = 0; i < arr1.Length; i++)
                TagValues += arr1[i] + "|";

            return TagValues;
        }

        /// <summary>
        /// Adds up ChkCustom's difference counts for every CUSTOMVIEW table, with a status window
        /// shown during the check.
        /// </summary>
        private int ChkAllCustoms()
        {
            string Msg = "Checking Custom View";
            AGPVars.STATUS.ShowStatus2(lhWnd, Msg);
            AGPVars.STATUS.DispStatus("Please wait...");

            var ret = 0;
            foreach (AGPTable AGTbl in Project.DB._Tables)
            {
                if (AGTbl.TblType == "CUSTOMVIEW")
                    ret += ChkCustom(AGTbl.TblName);
            }
            AGPVars.STATUS.CloseStatus();

            return ret;
        }

        /// <summary>
        /// Runs a custom view's SQL to get its live columns and counts added, changed and dropped
        /// fields against the project table. A load error is stored in the table's TblCustomError
        /// and counts as 0 differences; success clears that error. A missing table returns 0.
        /// </summary>
        private int ChkCustom(String sTable)
        {
            int AddFldCount = 0, ReComFldCount = 0, DropFldCount = 0, OkFldCount = 0;

            AGPTable Tbl = Project.DB.TableItem(sTable);
            if (Tbl == null)
                return 0;
            var TblFldCnt = 0;
            foreach (var FC in Tbl._Fields)
            {
                if (!FC.FldIsCustom)
                    TblFldCnt += 1;
            }

            Project.CustomViewSchema = new AGPDatabase();
            Project.CustomViewSchema.DBLoadSchema = true;
            var err = Project.CustomViewSchema.LoadCustomView(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath, Project.DB.DBUseServerMapPath,
                                                              Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort,
                                                              Project.DB.DBUID, Project.DB.DBPwd, Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding, Tbl.TblName, Tbl.TblCustomSQL);
            if (err > 0)
            {
                Tbl.TblCustomError = Project.ProjErr;
                return 0;
            }

            Tbl.TblCustomError = string.Empty;

            // The custom view loader yields one table, read at index 1 because schema tables are
            // 1-based.
            var STbl = Project.CustomViewSchema.TableItem(1);
            foreach (var SFld in STbl._Fields)
            {
                var hasFld = Tbl.FieldExist(SFld.FldName);
                if (hasFld)
                {
                    var Fld = Tbl.FieldItem(SFld.FldName);

                    // Get custom field tag values
                    String TagValues = string.Empty;
                    // For fields with these native data types that have a resolved source table
                    // and field, the source field's tag values are looked up and passed to the
                    // comparison.
                    if (Fld.NativeDataType == 247 || Fld.NativeDataType == 248)
                    {
                        if (!string.IsNullOrEmpty(Fld.FldSourceTable) && !string.IsNullOrEmpty(Fld.FldSourceField))
                            TagValues = GetFldTagValues(Fld.FldSourceTable, Fld.FldSourceField);
                    }

                    if (!ChkSchemaField(SFld, Fld, true, TagValues))
                    {
                        ReComFldCount += 1;
                    }
                    else
                    {
                        OkFldCount += 1;
                    }
                }
                else
                {
                    AddFldCount += 1;
                }
            }
            // Dropped fields are the non-custom project fields that matched no live column.
            DropFldCount = TblFldCnt - (ReComFldCount + OkFldCount);
            Project.CustomViewSchema = null;

            return AddFldCount + ReComFldCount + DropFldCount;
        }

        /// <summary>
        /// Groups linked tables by link database ID, mapping each link table name to its project
        /// table name. Each link database is then checked once, and the loop stops at the first
        /// link database that sets ProjErr. Dictionary.Add throws if two project tables use the
        /// same link table name in one link database.
        /// </summary>
        private int ChkAllLinkTables()
        {
            string Msg = "Checking Link Table";
            AGPVars.STATUS.ShowStatus2(lhWnd, Msg);
            AGPVars.STATUS.DispStatus("Please wait...");

            var ret = 0;
            Dictionary<String, Dictionary<String, String>> Tables = new Dictionary<string, Dictionary<string, string>>();
            foreach (var Tbl in Project.DB._Tables)
            {
                if (Tbl.TblType == "LINKTABLE")
                {
                    if (!Tables.ContainsKey(Tbl.LinkDBID))
                        Tables.Add(Tbl.LinkDBID, new Dictionary<string, string>());
                    Tables[Tbl.LinkDBID].Add(Tbl.LinkTableName, Tbl.TblName);
                }
            }

            foreach (var item in Tables)
            {
                ret += ChkLinkTables(item.Key, item.Value);
                if (!string.IsNullOrEmpty(Project.ProjErr))
                {
                    break;
                }
            }

            AGPVars.STATUS.CloseStatus();
            return ret;
        }

        /// <summary>
        /// Writes the same error message into TblCustomError for each project table named in the
        /// map's values that still exists.
        /// </summary>
        private void SetTblCustomError(Dictionary<String, String> Tables, String Msg)
        {
            foreach (var pair in Tables)
            {
                if (Project.DB.TableExist(pair.Value))
                {
                    var Tbl = Project.DB.TableItem(pair.Value);
                    Tbl.TblCustomError = Msg;
                }
            }
        }

        /// <summary>
        /// Loads the schema of one link database, restricted through DBLinkTableList to the given
        /// tables, and sums the field differences of each linked table. If the link database is not
        /// defined or fails to load, the method marks every listed table with the error, sets
        /// ProjErrDb, and returns 0.
        /// </summary>
        private int ChkLinkTables(String Dbid, Dictionary<String, String> LinkTables)
        {
            if (LinkTables.Count == 0)
                return 0;

            if (!Project.LinkDBExist(Dbid))
            {
                Project.ProjErrDb = Dbid;
                SetTblCustomError(LinkTables, "Link database not found");
                return 0;
            }
            var LinkDB = Project.LinkDBItem(Dbid);

            Project.LinkDBSchema = new AGPDatabase();
            Project.LinkDBSchema.DBLoadSchema = true;
            Project.LinkDBSchema.DBLinkTableList = LinkTables;
            var err = Project.LinkDBSchema.LoadDb(LinkDB.DBName, LinkDB.DBType, LinkDB.DBPath, LinkDB.DBPhyPath, LinkDB.DBUseServerMapPath,
                                                  LinkDB.DBConnstr, LinkDB.DBSchema, LinkDB.DBHost, LinkDB.DBPort,
                                                  LinkDB.DBUID, LinkDB.DBPwd, LinkDB.DBSID, LinkDB.DBConnectionMethod, LinkDB.DBURL, LinkDB.DBEncoding, "#", "#");
            if (err != 0)
            {
                Project.ProjErrDb = LinkDB.DBID;
                Project.ProjErr = "Load link database " + LinkDB.DBName + "(" + LinkDB.DBType + ") failed. Reason: " + Project.ProjErr;
                SetTblCustomError(LinkTables, "Database ("+ LinkDB.DBID + "): " + Project.ProjErr);
                Project.LinkDBSchema = null;
                return 0;
            }

            // Compare table.
            foreach (var pair in LinkTables)
            {
                var ProjTableName = pair.Value;
                if (!Project.DB.TableExist(ProjTableName) || !Project.LinkDBSchema.TableExist(ProjTableName))
                {
                    err += 1;
                    continue;
                }
                var Tbl = Project.DB.TableItem(ProjTableName);
                var TblSchema = Project.LinkDBSchema.TableItem(ProjTableName);
                err += ChkLinkTable(Tbl, TblSchema);
                Tbl.TblCustomError = string.Empty;
            }

            Project.LinkDBSchema = null;
            return err;
        }

        /// <summary>
        /// Counts added, changed and dropped fields of one linked table against its link schema.
        /// Drops are non-custom project fields minus matched ones.
        /// </summary>
        private int ChkLinkTable(AGPTable Tbl, AGPTable TblSchema)
        {
            var AddFldCount = 0;
            var ReComFldCount = 0;
            var DropFldCount = 0;
            var OkFldCount = 0;

            var TblFldCnt = 0;
            foreach (var FC in Tbl._Fields)
            {
                if (!FC.FldIsCustom)
                    TblFldCnt += 1;
            }

            foreach (var SFld in TblSchema._Fields)
            {
                var hasFld = Tbl.FieldExist(SFld.FldName);
                if (hasFld)
                {
                    var Fld = Tbl.FieldItem(SFld.FldName);
                    if (!ChkSchemaField(SFld, Fld))
                    {
                        ReComFldCount += 1;
                    }
                    else
                    {
                        OkFldCount += 1;
                    }
                }
                else
                {
                    AddFldCount += 1;
                }
            }
            DropFldCount = TblFldCnt - (ReComFldCount + OkFldCount);

            return AddFldCount + ReComFldCount + DropFldCount;
        }

        /// <summary>
        /// Returns the tag values of a project field, or an empty string when the table or field is
        /// not found.
        /// </summary>
        private String GetFldTagValues(String sTable, String sField)
        {
            AGPTable Tbl = Project.DB.TableItem(sTable);
            if (Tbl != null)
            {
                AGPField Fld = Tbl.FieldItem(sField);
                if (Fld != null)
                    return Fld.FldTagValues;
            }
            return string.Empty;
        }

        /// <summary>
        /// Adds up ChkReport's difference counts for every REPORT table in the project.
        /// </summary>
        private int ChkAllReports()
        {
            string Msg = "Checking Report";
            AGPVars.STATUS.ShowStatus2(lhWnd, Msg);
            AGPVars.STATUS.DispStatus("Please wait...");

            var ret = 0;
            foreach (AGPTable AGTbl in Project.DB._Tables)
            {
                if (AGTbl.TblType == "REPORT")
                    ret += ChkReport(AGTbl.TblName);
            }
            AGPVars.STATUS.CloseStatus();

            return ret;
        }

        /// <summary>
        /// Compares a report's fields with those of its source table and returns added plus changed
        /// plus dropped fields. Custom and dashboard reports are not checked and have their error
        /// cleared. A missing source table sets TblCustomError and counts as 0.
        /// </summary>
        private int ChkReport(String sTable)
        {
            int AddFldCount = 0, ReComFldCount = 0, DropFldCount = 0, OkFldCount = 0;

            AGPTable Tbl = Project.DB.TableItem(sTable);
            if (Tbl == null)
                return 0;
            String sSource = Tbl.TblRptSrc;
            if (Tbl.TblReportType == "custom")
            {
                Tbl.TblCustomError = string.Empty;
                return 0;
            }
            if (Tbl.TblReportType == "dashboard")
            {
                Tbl.TblCustomError = string.Empty;
                return 0;
            }

            var hasTable = Project.DB.TableExist(sSource);
            if (!hasTable)
            {
                Tbl.TblCustomError = AGPVars.ProductDispName + ": Source Table not found";
                return 0;
            }

            var SrcTbl = Project.DB.TableItem(sSource);
            int SrcTblFldCnt = 0;
            foreach (var FC in SrcTbl._Fields)
            {
                if (!FC.FldIsCustom)
                    SrcTblFldCnt += 1;
            }

            foreach (var SFld in SrcTbl._Fields)
            {
                if (SFld.FldIsCustom) continue;
                var hasFld = Tbl.FieldExist(SFld.FldName);
                if (hasFld)
                {
                    var Fld = Tbl.FieldItem(SFld.FldName);
                    if (!ChkField(SFld, Fld))
                    {
                        ReComFldCount += 1;
                    }
                    else
                    {
                        OkFldCount += 1;
                    }
                }
                else
                {
                    AddFldCount += 1;
                }
            }
            // Here drops are measured against the source table's non-custom field count, not the
            // report's own fields.
            DropFldCount = SrcTblFldCnt - (ReComFldCount + OkFldCount);

            return AddFldCount + ReComFldCount + DropFldCount;
        }

        /// <summary>
        /// Applies live database changes to the project. SyncType is set to "ALL" while this runs.
        /// It reuses the DBSchema left loaded by a CheckDB that found differences; otherwise it
        /// loads the full schema, and on failure it sets ProjErr and stops before any sync step.
        /// </summary>
        public void SynchronizeDB(Boolean CheckLinkDb)
        {
            AGPVars.SyncType = "ALL";

            if (Project.DBSchema == null)
            {
                Project.DBSchema = new AGPDatabase();
                Project.DBSchema.DBLoadSchema = true;
                var err = Project.DBSchema.LoadDb(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath, Project.DB.DBUseServerMapPath,
                                                  Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort,
                                                  Project.DB.DBUID, Project.DB.DBPwd, Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding);
                if (err != 0)
                {
                    Project.ProjErrDb = Project.DB.DBID;
                    Project.ProjErr = "Load database " + Project.DB.DBName + "(" + Project.DB.DBType + ") failed. Reason: " + Project.ProjErr;
                    Project.DBSchema = null;
                    AGPVars.SyncType = string.Empty;
                    return;
                }
            }

            SyncDialogue();
            // SyncSchema is the only step that uses DBSchema, which is released right after.
            // Custom views, the optional link tables and reports are then synced, followed by
            // menus, lookups, the log, table keys and data type settings.
            SyncSchema();
            Project.DBSchema = null;

            SyncAllCustoms();
            if (CheckLinkDb)
                SyncAllLinkTables();
            SyncAllReports();
            SyncMenu();
            SyncLookup();
            WriteSyncLog();
            SetTableKey();
            SetDBDataTypeCompat();

            AGPVars.SyncType = string.Empty;
        }
    }
}
