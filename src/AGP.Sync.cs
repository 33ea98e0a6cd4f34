/*
 * Reconciles the saved table, view, custom view and link table definitions in Project.DB with a
 * schema freshly loaded into Project.DBSchema, Project.CustomViewSchema or Project.LinkDBSchema.
 * SyncTable is the entry point for one item. For a table or view it loads the schema, lets
 * SyncDialogue ask the user to map renamed tables and fields, and then lets SyncSchema copy, add
 * and delete. Custom views and link tables take their own paths. Every pass first clears the
 * TblSync/FldSync flags, with custom fields pre-flagged so they survive, then flags whatever the
 * schema still has; anything left unflagged is deleted. Each change is appended to SyncList
 * through AddSyncItem and written out by WriteSyncLog once reports, menu and lookups have been
 * resynced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using LibGit2Sharp;

namespace DORLERO
{
	// EW AGP Class
	// AGP = Asp.net Generator Project
	public partial class AGP 
	{
		/// <summary>
		/// Synchronizes one saved item by name and then everything that depends on it. Returns
		/// silently when DBCnt is 0. Sets Project.ProjErr and stops when the name is unknown or its
		/// type is not TABLE, VIEW, CUSTOMVIEW or LINKTABLE. For tables and views, a schema load
		/// failure sets Project.ProjErrDb and returns before reports, menu, lookups, the log and
		/// the key step run.
		/// </summary>
		public void SyncTable(string TableName)
		{
			if (DBCnt == 0) return;
			if (!Project.DB.TableExist(TableName)) {
				Project.ProjErr = "Table not exist.";
				return;
			}
            // Looked up once and reused after the sync to find the reports whose TblRptSrc names
            // this item.
            AGPTable SrcTbl = Project.DB.TableItem(TableName);
            if (SrcTbl.TblType != "TABLE" && SrcTbl.TblType != "VIEW" && SrcTbl.TblType != "CUSTOMVIEW" && SrcTbl.TblType != "LINKTABLE")  {
				Project.ProjErr = "Incorrect table type.";
				return;
			}
			
			// Because SyncType is not "ALL" during this call, SyncCustom resyncs the reports of
			// the custom view itself. The loop further down then resyncs them again for the same
			// source.
			AGPVars.SyncType = "TABLE"; 
			SyncList.Clear();
            
            if (SrcTbl.TblType == "CUSTOMVIEW") // Sync Custom View
                SyncCustom(TableName);
            else if (SrcTbl.TblType == "LINKTABLE")     // Sync Link Table                
                SyncLinkTable(TableName);
            else  // not custom view and not link table
            {
                // Get schema
                Project.DBSchema = new AGPDatabase();
                Project.DBSchema.DBLoadSchema = true;
                // Loads the live schema with the project's own connection settings, passing
                // TableName and an empty string as the last two arguments. Any nonzero return is
                // treated as a failure.
                int i = Project.DBSchema.LoadDb(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath,
                    Project.DB.DBUseServerMapPath,
                    Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID,
                    Project.DB.DBPwd, Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding, TableName, string.Empty);
                if (i != 0)
                {
                    // The failing database's ID is reported in place of a message. The schema is
                    // dropped so no later call works on a partial load.
                    Project.ProjErrDb = Project.DB.DBID;
                    Project.DBSchema = null;
                    return;
                }

                // SyncDialogue may rename the saved table to the schema name the user mapped it
                // to. It returns the name under which the table now has to be synced, so
                // SyncSchema must get that value and not the original TableName.
                string MappedTableName = SyncDialogue(TableName);
                SyncSchema(MappedTableName);
                Project.DBSchema = null;
            }
            
			// Sync reports
            foreach (AGPTable Tbl in Project.DB._Tables) {
				// Only reports built on this table or view are resynced. The menu, lookups and log
				// below are always refreshed for the item.
				if (Tbl.TblType == "REPORT" && Tbl.TblRptSrc == SrcTbl.TblName) SyncReport(Tbl.TblName);
			}

            //  Sync Menu
            SyncMenu();
            //  Sync Lookup?
            SyncLookup();
            //Write the log
            WriteSyncLog();

			// Runs after the log is written, so the key changes it makes are not part of this
			// sync's SyncList.
			SetTableKey();
			AGPVars.SyncType = string.Empty;
			return;
		}
		
        /// <summary>
        /// Lets the user map renamed tables, views and fields before SyncSchema runs, so a renamed
        /// item keeps its saved settings instead of being deleted and re-added. It clears SyncList,
        /// so it has to be the first logging step of a sync. With an empty TableName every saved
        /// table and view is offered; otherwise only the saved item with that name. Returns the
        /// name to sync, which becomes the schema name when the user mapped that item.
        /// </summary>
        private string SyncDialogue(string TableName = "")
        {
            string SyncMapTblName = TableName;
            // Keys are the schema names that tables were renamed to; values are their previous
            // saved names. The field pass uses the map so field renames are logged under the table
            // name shown before the rename.
            Dictionary<string, string> NewToOld = new Dictionary<string, string>();
            SyncList.Clear();
            
            // ----------------- Synchronize tables and views -------------------
            string[] LookUpTypeArr = { "TABLE", "VIEW" };
            // Tables and views are handled in separate rounds, so a saved table can only be mapped
            // to a schema table and a view only to a schema view.
            for (int j = 0; j < LookUpTypeArr.Length; j++)
            {
                string tType = LookUpTypeArr[j];
                var tTypeWording = tType.ToLowerInvariant();
                List<string> strTblList = new List<string>();
                List<string> NewTblList = new List<string>();
            
                // Set all tables of this type.TblSync = false; and all CUSTOM fields in this table to TblSync = true
                foreach (AGPTable t in Project.DB._Tables)
                {
                    if (t.TblType == tType)
                    {
                        // Only this round's type is reset, so flags from the TABLE round are not
                        // touched by the VIEW round.
                        t.TblSync = false;
                        foreach (AGPField f in t._Fields)
                        {
                            // Pre-flagging custom fields keeps them out of the rename candidates
                            // and out of the later deletion passes.
                            if (f.FldIsCustom) // Custom fields will not be deleted.
                                f.FldSync = true;
                            else
                                f.FldSync = false;
                        }
                    }
                }

                // Go through every table of this type in the schema, set matching tables in ew.config to TblSync = true
                foreach (AGPTable SchemaTbl in Project.DBSchema._Tables)
                {
                    if (SchemaTbl.TblType == tType)
                    {
                        // The match is on exact name and type. Schema items with no saved twin
                        // become rename targets; matched saved items are flagged and drop out of
                        // the candidate list.
                        AGPTable Tbl = Project.DB._Tables.Find(t => t.TblName == SchemaTbl.TblName && t.TblType == SchemaTbl.TblType);
                        if (Tbl == null) // SchemaTbl not found in ew.config
                            NewTblList.Add(SchemaTbl.TblName);
                        else
                            Tbl.TblSync = true;
                    }
                }

                // Tables that are now TblSync = false will either be renamed or deleted by user
                foreach (AGPTable t in Project.DB._Tables)                
                {
                    // Rename candidates are the saved items of this type that the schema no longer
                    // has. When a table name was given, only that one item qualifies.
                    if ((t.TblSync == false && t.TblType == tType)
                        && (string.IsNullOrEmpty(SyncMapTblName) || SyncMapTblName == t.TblName))
                    {
                        // If TableName is specified, only sync that table
                        strTblList.Add(t.TblName);
                    }
                }

                
                // The dialog appears only when both lists are non-empty. Example: the schema has
                // ORDERS2 with no saved twin and the saved ORDERS has no schema twin, so ORDERS is
                // offered as the old name for ORDERS2.
                if (NewTblList.Count > 0 && strTblList.Count > 0)
                {
                    string strCaption = "New " + tTypeWording + " found in schema";
                    string strTitle = "To use old settings, please select the old " + tTypeWording + "(s) which you would like to map to the new " + tTypeWording + "(s)";
                    string strLeftColCaption = "New " + tTypeWording;
                    string strRightColCaption = "Old " + tTypeWording;

                    // NewMatched[i] is the saved name the user picked for NewTblList[i], or
                    // NewTblList[i] itself when nothing was picked or the dialog was cancelled.
                    // SchemaNames holds the same schema names as NewTblList, so both arrays line up
                    // by index.
                    string[] NewMatched = MatchNewNames(strCaption, strTitle, strLeftColCaption, strRightColCaption,  NewTblList, strTblList).ToArray();
                    string[] SchemaNames = NewTblList.ToArray();
                                        
                    // Change item and fields
                    for (int i = 0; i < SchemaNames.Length; i++)
                    {
                        // An equal pair means no mapping was chosen for that schema item, and it
                        // is left for SyncSchema to add.
                        if (NewMatched[i] != SchemaNames[i])
                        {
                            // The picked saved table is changed to the schema name. The rename is
                            // logged and remembered only if a table by the schema name exists
                            // afterwards.
                            Project.DB.ChangeTable(NewMatched[i], SchemaNames[i]);
                            // Follows the item being synced to its new name. Example:
                            // SyncTable("ORDERS") mapped to ORDERS2 continues as "ORDERS2", so the
                            // field pass below and SyncSchema find it.
                            if (NewMatched[i] == SyncMapTblName)
                                SyncMapTblName = SchemaNames[i];

                            if (Project.DB.TableExist(SchemaNames[i]))
                            {
                                AddSyncItem("C", Project.DB.TableItem(SchemaNames[i]).TblType, NewMatched[i], string.Empty, "Rename " + NewMatched[i] + " to " + SchemaNames[i], SchemaNames[i]);
                                NewToOld.Add(SchemaNames[i], NewMatched[i]);
                            }
                        }
                    }
                }
            } // end of tables and views sync


            // ----------------- Synchronize Fields -------------------

            // Find fields which are changed or deleted
            List<string> strFieldList = new List<string>();
            List<string> NewFieldList = new List<string>();
            // The field pass covers every schema table and view that has a saved twin by name,
            // including tables just renamed above. It is limited to the synced name when one is
            // set. Saved tables whose fields are not loaded are skipped.
            foreach (AGPTable SchemaTbl in Project.DBSchema._Tables)
            {
                AGPTable Tbl = Project.DB.TableItem(SchemaTbl.TblName);
                if (Tbl != null 
                    && (string.IsNullOrEmpty(SyncMapTblName) || SyncMapTblName == SchemaTbl.TblName) 
                    && Tbl.TblLoaded)
                {
                    // We don't want new fields in new tables
                    NewFieldList.Clear();
                    // Both lists are reused for each table and emptied here so that names from one
                    // table never show up in another table's dialog.
                    strFieldList.Clear();
                    
                    foreach (AGPField f in SchemaTbl._Fields)
                    {
                        // Saved fields still present in the schema are flagged. Schema fields with
                        // no saved twin become rename targets for the remaining unflagged saved
                        // fields.
                        if (Tbl.FieldExist(f.FldName))
                            Tbl.FieldItem(f.FldName).FldSync = true;
                        else
                            NewFieldList.Add(f.FldName);
                    }

                    // Unflagged saved fields are the old names the user can map. Custom fields
                    // were pre-flagged and so never appear here.
                    foreach (AGPField f in Tbl._Fields)
                    {
                        if (!f.FldSync)
                            strFieldList.Add(f.FldName);
                    }

                    if (NewFieldList.Count > 0 && strFieldList.Count > 0)
                    {
                        string strCaption = "Table: " + Tbl.TblName + " - New fields found in schema";
                        string strTitle = "To use old settings, please select the old fields which you would like to map to the new fields";
                        string strLeftColCaption = "New field";
                        string strRightColCaption = "Old field";

                        // The same index alignment holds as for tables: NewMatched holds the
                        // picked saved field name, or the schema name itself when nothing was
                        // picked.
                        string[] NewMatched = MatchNewNames(strCaption, strTitle, strLeftColCaption, strRightColCaption, NewFieldList, strFieldList).ToArray();//consol
                        string[] SchemaNames = NewFieldList.ToArray();//schema fldnames
                        
                        
                        // Change item and fields
                        for (int j = 0; j < SchemaNames.Length; j++)
                        {
                            if (NewMatched[j] != SchemaNames[j])
                            {
                                // The picked saved field is changed to the schema field name, so
                                // its settings carry over. SyncSchema later flags it as an exact
                                // match.
                                Tbl.ChangeField(NewMatched[j], SchemaNames[j]);//consol, schema

                                // Translate new table name back to old table name, so that Sync Log will show the old table name
                                string LogTblName = Tbl.TblName; 
                                // After a table rename Tbl.TblName is already the schema name, so
                                // the map turns it back into the former saved name for the log
                                // entry.
                                if (NewToOld.ContainsKey(LogTblName))
                                    LogTblName = NewToOld[LogTblName];

                                // Logged only if the field now exists under the schema name, with
                                // the current table and field names passed as the new names.
                                if (Tbl.FieldExist(SchemaNames[j]))
                                {
                                    AddSyncItem("C", "Field", LogTblName, NewMatched[j], "Rename " + NewMatched[j] + " to " + SchemaNames[j], Tbl.TblName, SchemaNames[j]);
                                }
                            }
                        }
                    }
                }
            }
            return SyncMapTblName;
        }

        /// <summary>
        /// Field-only counterpart of SyncDialogue for one link table against its schema table. It
        /// returns without asking when either table is null or the saved table's fields are not
        /// loaded. The FldSync flags it sets are reset by SyncLinkTable right afterwards, so only
        /// the ChangeField renames carry over. It appends to SyncList without clearing it.
        /// </summary>
        private void SyncLinkDialogue(ref AGPTable Tbl, AGPTable SchemaTbl)
        {
            List<string> strFieldList = new List<string>();
            List<string> NewFieldList = new List<string>();

            if (Tbl == null || !Tbl.TblLoaded || SchemaTbl == null) return;

            // Set all CUSTOM fields in this table to TblSync = true
            foreach (AGPField f in Tbl._Fields)
            {
                // Custom fields are pre-flagged so they are never offered as old names.
                if (f.FldIsCustom) // Custom fields will not be deleted.
                    f.FldSync = true;
                else
                    f.FldSync = false;
            }


            // Find fields which are changed or deleted

            // We don't want new fields in new tables
            NewFieldList.Clear();
            strFieldList.Clear();

            foreach (AGPField f in SchemaTbl._Fields)
            {
                // Splits the schema fields into ones already saved, which are flagged, and new
                // ones, which become rename targets.
                if (Tbl.FieldExist(f.FldName))
                    Tbl.FieldItem(f.FldName).FldSync = true;
                else
                    NewFieldList.Add(f.FldName);
            }

            foreach (AGPField f in Tbl._Fields)
            {
                if (!f.FldSync)
                    strFieldList.Add(f.FldName);
            }

            // As in SyncDialogue, the dialog only appears when there are both new schema fields
            // and unmatched saved fields.
            if (NewFieldList.Count > 0 && strFieldList.Count > 0)
            {
                string strCaption = "Link Table: " + Tbl.TblName + " - New fields found in schema";
                string strTitle = "To use old settings, please select the old fields which you would like to map to the new fields";
                string strLeftColCaption = "New field";
                string strRightColCaption = "Old field";

                string[] NewMatched = MatchNewNames(strCaption, strTitle, strLeftColCaption, strRightColCaption, NewFieldList, strFieldList).ToArray();//consol
                string[] SchemaNames = NewFieldList.ToArray();//schema fldnames


                // Change item and fields
                for (int j = 0; j < SchemaNames.Length; j++)
                {
                    if (NewMatched[j] != SchemaNames[j])
                    {
                        Tbl.ChangeField(NewMatched[j], SchemaNames[j]);//consol, schema

                        if (Tbl.FieldExist(SchemaNames[j]))
                        {
                            // Link tables are not renamed here, so the same table name is logged
                            // as both the old and the new table.
                            AddSyncItem("C", "Field", Tbl.TblName, NewMatched[j], "Rename " + NewMatched[j] + " to " + SchemaNames[j], Tbl.TblName, SchemaNames[j]);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Shows the COM mapping form, listing each new name as a row and each old name as a
        /// selectable option. Returns a list with the same length and order as newNameList. On OK
        /// each entry is the old name picked for that row, or the new name itself when the row was
        /// left empty. On cancel newNameList itself is returned, so callers see no mappings.
        /// Example: new [A2, B] and old [A], with A picked for A2, gives [A, B].
        /// </summary>
        private List<string> MatchNewNames(string caption, string title, string leftColumnCaption, string rightColumnCaption, List<string> newNameList, List<string> oldNameList)
        {
            ewUtils.MappingForm f = new ewUtils.MappingForm();
            f.Caption = caption;
            f.Title = title;
            f.LeftColumnCaption = leftColumnCaption;
            f.RightColumnCaption = rightColumnCaption;
            
            for (int i = 0; i < newNameList.Count; i++)
                f.AddItem(newNameList.ElementAt(i));
            
            for (int i = 0; i < oldNameList.Count; i++)
                f.AddOption(oldNameList.ElementAt(i)); 

            // The result list is built only when Execute returns true.
            if (f.Execute())
            {
                var newstr = new List<string>();
                for (int i = 0; i < newNameList.Count; i++)
                {
                    // The choice is read back by the row's new name, so rows are looked up by name
                    // rather than by position.
                    string item = f.GetItem(newNameList.ElementAt(i));
                    if (!String.IsNullOrEmpty(item))
                        newstr.Add(item);
                    else
                        newstr.Add(newNameList.ElementAt(i));
                }
                
                f = null;
                
                return newstr;
            }
            else
            {
                f = null;
                return newNameList;
            }

        }

        /// <summary>
        /// Applies Project.DBSchema to saved tables and views: all of them when TableName is empty,
        /// otherwise only the named one. It runs three passes: reset the flags; flag and copy
        /// matches or add new items; delete whatever is still unflagged, logging each action. It
        /// expects SyncDialogue to have applied renames already. A whole-database run also shows
        /// and closes a status window.
        /// </summary>
        private void SyncSchema(string TableName = "")
        {
            // A partial sync fills the host only when the project has none. A whole-database sync
            // below overwrites it unconditionally.
            if (string.IsNullOrEmpty(Project.DB.DBHost) && !string.IsNullOrEmpty(Project.DBSchema.DBHost))
            {
                Project.DB.DBHost = Project.DBSchema.DBHost;
            }
            if (!string.IsNullOrEmpty(Project.DBSchema.DBDBMSVer))
            {
                Project.DB.DBDBMSVer = Project.DBSchema.DBDBMSVer;
            }

            bool bWhole = string.IsNullOrEmpty(TableName);
            // Only a whole-database sync copies the provider name and shows the status window. The
            // window is closed again at the end of the method.
            if (bWhole) {
                Project.DB.DBHost = Project.DBSchema.DBHost;
                Project.DB.DBDBMSVer = Project.DBSchema.DBDBMSVer;
                Project.DB.DBProviderName = Project.DBSchema.DBProviderName;

                // Show status dialog
                string titlestr = "Synchronizing Tables and Views";
                AGPVars.STATUS.ShowStatus2(lhWnd, titlestr);
                AGPVars.STATUS.DispStatus("Please wait...");
            }

            // Set all tables and views .TblSync = false; and all CUSTOM fields in these tables to TblSync = true
            foreach (AGPTable t in Project.DB._Tables)
            {
                // Pass one: every in-scope table and view starts out unflagged, with last run's
                // messages cleared.
                if ((string.IsNullOrEmpty(TableName) || TableName == t.TblName) && (t.TblType == "TABLE" || t.TblType == "VIEW"))
                {
                    t.TblSync = false;                    
                    t.TblSyncMessage = string.Empty;
                    foreach (AGPField f in t._Fields) {
						// Custom fields count as synced here so the deletion pass keeps them even
						// though the schema does not have them.
						if (f.FldIsCustom) 
							f.FldSync = true; // Fake sync true for Custom fields
						else
							f.FldSync = false;
						f.FldSyncMessage = string.Empty;
					}
                }
            }

            // Go through every table and view in the schema, set matching tables in ew.config to TblSync = true
            foreach (AGPTable SchemaTbl in Project.DBSchema._Tables)
            {
                // Pass two walks the schema. Only TABLE and VIEW items in scope are considered;
                // other saved types are never matched or deleted here.
                if ((string.IsNullOrEmpty(TableName) || TableName == SchemaTbl.TblName) && (SchemaTbl.TblType == "TABLE" || SchemaTbl.TblType == "VIEW"))
                {
                    // An exact case-sensitive match on both name and type. A miss falls through to
                    // the case-insensitive lookup further below.
                    AGPTable Tbl = Project.DB._Tables.Find(t => t.TblName == SchemaTbl.TblName && t.TblType == SchemaTbl.TblType);
                    if (Tbl != null) // SchemaTbl found in ew.config
                    {
                        Tbl.TblSync = true;
                        if (Tbl.TblLoaded)
                        {
                            // Don't do this when the table was not loaded (to save time). 
                            // If table is loaded, probably it was an existing table and we may retain its generated LOVs.
                            CopyTableSchema(ref Tbl, SchemaTbl, false);
                            // Each schema field is tried first by exact name and type, then by
                            // name alone for a type change, and is otherwise added as new.
                            foreach (AGPField SchemaFld in SchemaTbl._Fields)
                            {
                                AGPField Fld = Tbl._Fields.Find(f => f.FldName == SchemaFld.FldName && f.FldType == SchemaFld.FldType);
                                if (Fld != null) // SchemaFld found in ew.config
                                {
                                    Fld.FldSync = true;
                                    // A field previously kept as custom is now backed by the
                                    // schema, so it stops being custom and from then on can be
                                    // deleted like any other field.
                                    if (Fld.FldIsCustom) // this field is from custom view
                                        Fld.FldIsCustom = false;
                                    // With bInit false the physical attributes are refreshed while
                                    // the caption, default and other saved settings are kept.
                                    CopyFieldSchema(SchemaFld, ref Fld, false);
                                }
                                else  // SchemaFld not found by exact name match. Try again looking for non-exact name matches.
                                {
                                    Fld = Tbl.FieldItem(SchemaFld.FldName);
                                    
                                    if (Fld != null)   // Field name matched but field type is different!
                                    {
                                        if (SchemaFld.FldType != Fld.FldType)
                                        {
                                            // The message records the old and new type before
                                            // CopyFieldSchema overwrites FldType.
                                            Fld.FldSyncMessage = "Changed type from " + Fld.FldType + " to " + SchemaFld.FldType;
                                            AddSyncItem("C", "Field", Tbl.TblName, Fld.FldName, Fld.FldSyncMessage);
                                            Fld.FldSync = true;
                                            CopyFieldSchema(SchemaFld, ref Fld, false);
                                            if (AGPVars.GetFieldType(SchemaFld.FldType) != AGPVars.GetFieldType(Fld.FldType))
                                                Fld.LoadFldDataTypeDefault();
                                        }
                                    }
                                    else
                                    {
                                        if (Tbl.AddField(SchemaFld.FldName))
                                        {
                                            Fld = Tbl.FieldItem(SchemaFld.FldName);
                                            Fld.FldSyncMessage = "Added field";
                                            AddSyncItem("A", "Field", Tbl.TblName, Fld.FldName, Fld.FldSyncMessage);
                                            Fld.FldSync = true;
                                            // With bInit true the new field gets its default, tag
                                            // values and caption from the schema and then loads
                                            // field defaults.
                                            CopyFieldSchema(SchemaFld, ref Fld, true);
                                            AddFieldToExtensions(Tbl.TblName, Fld.FldName);
                                        }
                                    }
                                }
                            }
                            Tbl.SetFieldSeq(1);
                            
                            // Sync primary key
                            if (Tbl.TblType == "TABLE")
                            {
                                // Both keys go through common.SortKey before comparison, and the
                                // user is only asked when the results differ. The question is
                                // limited to TABLE items.
                                if (common.SortKey(Tbl.TblKey) != common.SortKey(SchemaTbl.TblKey))
                                {
                                	int result = AGPVars.STATUS.ShowStatus3("Primary key for '" + Tbl.TblName + "' has been modified",
                                	                 			       "Do you want to keep or update the primary key?",
                                	                 			       "Keep,Update");
                                	// ShowStatus3 offers "Keep,Update". Only result 1 updates the
                                	// key; any other result keeps the saved key and logs nothing.
                                	if (result == 1)  // update
                                    {
                                        
                                        Tbl.TblSyncMessage = "Changed key from " + Tbl.TblKey + " to " + SchemaTbl.TblKey;
                                        AddSyncItem("C", Tbl.TblType, Tbl.TblName, string.Empty, Tbl.TblSyncMessage);
                                        Tbl.TblKey = SchemaTbl.TblKey;
                                    }
                                }
                            }                            
                            // Runs after the key decision, so field settings follow whichever key
                            // was kept.
                            SetFldFromTblKey(Tbl.TblName);
                        }
                    }
                    else  // SchemaTbl not found in ew.config by exact name match. Try again looking for non-exact name matches.
                    {
                        bool bAdd = false;
                        Tbl = Project.DB.TableItem(SchemaTbl.TblName); //TableItem is case insensitive while SchemaTbl != name does case sensitive compare.
                        if (Tbl != null)
                        {
                            // A name that matches only without case sensitivity and also has a
                            // different type is treated as a retyped table. Its fields are cleared
                            // so the schema fields are added fresh below.
                            if (Tbl.TblType != SchemaTbl.TblType)   // Just the name is similar but the type is different
                            {
                                Tbl.TblSyncMessage = "Changed type from " + Tbl.TblType + " to " + SchemaTbl.TblType;
                                AddSyncItem("C", Tbl.TblType, Tbl.TblName, string.Empty, Tbl.TblSyncMessage);
                                bAdd = true;
                                Tbl._Fields.Clear();
                            }
                        }
                        else
                        {
                            // A schema item with no saved counterpart is added and logged as "A"
                            // with its schema type.
                            if (Project.DB.AddTable(SchemaTbl.TblName))
                            {
                                Tbl = Project.DB.TableItem(SchemaTbl.TblName);
                                Tbl.TblSyncMessage = "Add " + SchemaTbl.TblType;
                                AddSyncItem("A", SchemaTbl.TblType, Tbl.TblName, string.Empty, Tbl.TblSyncMessage);
                                Tbl.TblSchema = SchemaTbl.TblSchema;
                                bAdd = true;
                            }
                        }
                        if (bAdd) {
                            Tbl.TblSync = true;
                            Tbl.TblType = SchemaTbl.TblType;   // Careful: Prop TblType does not reset TblKey
                            // With DynamicLoadDB the table is only registered: it stays unloaded
                            // and not generated, and its fields are not copied.
                            if (Project.DynamicLoadDB) // Don't copy schema to save resources. Preload fields in GetSchemaFields(DB).
                            {
                                Tbl.TblLoaded = false;
                                Tbl.TblGen = false;
                            }
                            else
                            {
                                // bInit true copies type and key from the schema and loads table
                                // defaults before the fields are added.
                                CopyTableSchema(ref Tbl, SchemaTbl, true);
                                Tbl.TblLoaded = true;
                                foreach (AGPField SchemaFld in SchemaTbl._Fields)
                                {
                                    if (Tbl.AddField(SchemaFld.FldName))
                                    {
                                        AGPField Fld = Tbl.FieldItem(SchemaFld.FldName);
                                        Fld.FldSyncMessage = "New field";
                                        AddSyncItem("A", "Field", Tbl.TblName, Fld.FldName, Fld.FldSyncMessage);
                                        CopyFieldSchema(SchemaFld, ref Fld, true);
                                        Fld.FldSync = true;
                                    }
                                }
                                // Extensions are told about the new table only when its fields
                                // were actually copied.
                                AddTableToExtensions(Tbl.TblName);
                            }
                        }
                    }
                }
            }

            // Go through all tables and views in ew.config, delete table and fields which are not synchronized
            List<string> strTableList = new List<string>();
            // Pass three: in-scope tables and views still unflagged are logged, together with each
            // of their fields, and then deleted.
            foreach (AGPTable Tbl in Project.DB._Tables)
            {
                if ((string.IsNullOrEmpty(TableName) || Tbl.TblName == TableName) && (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW"))
                {
                    if (!Tbl.TblSync)
                    {
                        AddSyncItem("D", Tbl.TblType, Tbl.TblName, string.Empty, "Delete table");//insert to synclog
                        foreach (AGPField f in Tbl._Fields) {
							AddSyncItem("D", "Field", Tbl.TblName, f.FldName, "Delete field");
						}
                        // Names are collected and deleted after the loop because the loop is
                        // enumerating Project.DB._Tables.
                        strTableList.Add(Tbl.TblName);
                    }
                }
            }
            foreach (string s in strTableList)
                Project.DB.DeleteTable(s);// remove Tables/view whose Sync = false

            foreach (AGPTable Tbl in Project.DB._Tables)
            {
                if ((string.IsNullOrEmpty(TableName) || Tbl.TblName == TableName) && (Tbl.TblType == "TABLE" || Tbl.TblType == "VIEW"))
                {
                    // The same list is reused, now for field names, and is emptied per table.
                    strTableList.Clear();
                    foreach (AGPField Fld in Tbl._Fields)
                    {
                        // Unflagged fields of surviving tables are those the schema dropped.
                        // Custom fields were pre-flagged in pass one.
                        if (!Fld.FldSync)
                        {
                            AddSyncItem("D", "Field", Tbl.TblName, Fld.FldName, "Delete field");
                            strTableList.Add(Fld.FldName);
                        }
                    }
                    foreach (string name in strTableList)
                        Tbl.DeleteField(name);
                }
            }
            Project.DB.SetTableSeq(1);// put all tables into .Tables

            if (bWhole)
            {
                AGPVars.STATUS.CloseStatus();
            }
        }

        /// <summary>
        /// Appends one entry to SyncList, which WriteSyncLog later writes out. The actions used are
        /// "A" for add, "C" for change and "D" for delete. NewTableName and NewFieldName are only
        /// given for renames and stay empty otherwise.
        /// </summary>
        private void AddSyncItem(string Action, string ItemType, string TableName, string FieldName, string ItemMessage, string NewTableName = "", string NewFieldName = "")
        {
            AGSyncItem NewItem = new AGSyncItem();
            NewItem.ItemAction = Action;
            NewItem.ItemType = ItemType;
            NewItem.ItemTableName = TableName;
            NewItem.ItemFieldName = FieldName;
            NewItem.ItemMessage = ItemMessage;
            NewItem.ItemNewTableName = NewTableName;
            NewItem.ItemNewFieldName = NewFieldName;
            SyncList.Add(NewItem);
        }

        /// <summary>
        /// With bInit true, used for new or retyped tables, it overwrites type and key and reloads
        /// table defaults. Otherwise only the updatable flag and the SQL are refreshed, and the key
        /// is taken from the schema only when none is saved, so a key chosen by the user survives.
        /// </summary>
        private void CopyTableSchema(ref AGPTable Tbl, AGPTable SchemaTbl, bool bInit)
        {
            Tbl.TblUpdatable = SchemaTbl.TblUpdatable;
            Tbl.TblSQL = SchemaTbl.TblSQL;
            if (bInit)
            {
                Tbl.TblType = SchemaTbl.TblType;
                Tbl.TblKey = SchemaTbl.TblKey;
                Tbl.LoadTableDefault();
            }
            else
            {
                if (string.IsNullOrEmpty(Tbl.TblKey))
                    Tbl.TblKey = SchemaTbl.TblKey;
            }
        }

        /// <summary>
        /// Copies the physical attributes of a schema field onto the saved field and does nothing
        /// if either one is null. bInit selects between a new field, which also takes its default,
        /// tag values and caption and reloads field defaults, and an existing field, whose user
        /// settings are kept.
        /// </summary>
        private void CopyFieldSchema(AGPField SrcFld, ref AGPField DestFld, bool bInit)//bInit e.g. for add/delele field
        {
            if (SrcFld == null) return;
            if (DestFld == null) return;

            //Sets DestFld attributes to be same as SchemaFld.
            DestFld.FldType = SrcFld.FldType;
            DestFld.FldTypeName = SrcFld.FldTypeName;
            DestFld.NativeDataType = SrcFld.NativeDataType;
            DestFld.FldSupport = SrcFld.FldSupport;
            // FldGenerate is reset to FldSupport on every sync, not only for new fields.
            DestFld.FldGenerate = DestFld.FldSupport;//will be overridden if user select perticular files.
            DestFld.FldIsPrimaryKey = SrcFld.FldIsPrimaryKey;
            DestFld.FldAutoIncrement = SrcFld.FldAutoIncrement;
            DestFld.FldAttribute = SrcFld.FldAttribute;
            DestFld.FldReq = SrcFld.FldReq;
            DestFld.FldSize = SrcFld.FldSize;
            DestFld.FldUniqueIdx = SrcFld.FldUniqueIdx;        // Stores Unique constraint
            DestFld.FldZeroLen = SrcFld.FldZeroLen;
            DestFld.FldQuoteS = SrcFld.FldQuoteS;
            DestFld.FldQuoteE = SrcFld.FldQuoteE;
            
            // If this Field is new, set default values. For existing fields, retain most values (including MsSQL extendedProperty)
            if (bInit)
            {                
                DestFld.FldDefault = SrcFld.FldDefault;
                DestFld.FldTagValues = SrcFld.FldTagValues;
                DestFld.FldCaption = SrcFld.FldCaption;
                DestFld.LoadFldDefault();
            }
            else // Not initial.
            {
                // Reset lookup for the schema field type is ENUMCO, so it will not retain the any manually edited configuration.
                if (SrcFld.NativeDataType == 247 || SrcFld.NativeDataType == 248)
                {
                    string tagvalues = string.Empty;
                    if (!string.IsNullOrEmpty(SrcFld.FldSourceTable) && !string.IsNullOrEmpty(SrcFld.FldSourceField))
                        tagvalues = GetFldTagValues(SrcFld.FldSourceTable, SrcFld.FldSourceField);
                    else
                        tagvalues = SrcFld.FldTagValues;
                    if (!string.IsNullOrEmpty(tagvalues))
                        DestFld.FldTagValues = MergeTagValues(tagvalues, DestFld.FldTagValues);
                }
            }
        } 

        /// <summary>
        /// Runs SyncCustom on every saved custom view under a status window, then calls
        /// SetTableSeq(1) once for all of them.
        /// </summary>
        private void SyncAllCustoms()
        {
            string titlestr = "Synchronizing Custom Views";
            AGPVars.STATUS.ShowStatus2(lhWnd, titlestr);
            AGPVars.STATUS.DispStatus("Please wait...");
            foreach (AGPTable Tbl in Project.DB._Tables)
            {
                if (Tbl.TblType == "CUSTOMVIEW") SyncCustom(Tbl.TblName);
            }
            Project.DB.SetTableSeq(1);
            AGPVars.STATUS.CloseStatus();
        }

        // Sync custom view table fields with schema
        public void SyncCustom(string sTable)
        {
            // Resyncs one custom view against the schema produced by its TblCustomSQL, loaded into
            // Project.CustomViewSchema. It does nothing when DBCnt is 0 or the name is unknown. On
            // success it flags, copies, adds and deletes fields the same way SyncSchema does, then
            // restores key flags and re-parses the SQL.
            if (DBCnt == 0) return;

            AGPTable Tbl = Project.DB.TableItem(sTable);
            if (Tbl == null) return;

            // Get schema
            Project.CustomViewSchema = new AGPDatabase();
            Project.CustomViewSchema.DBLoadSchema = true;
            // The view's own custom SQL is passed, so the loaded schema describes its result
            // columns.
            int i = Project.CustomViewSchema.LoadCustomView(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath, Project.DB.DBUseServerMapPath,
                Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd, Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding, sTable, Tbl.TblCustomSQL);
            // On failure the message in Project.ProjErr is stored on the table and logged. ProjErr
            // is then cleared so the caller does not stop on it.
            if (i != 0)
            {
                Tbl.TblCustomError = Project.ProjErr;
                Tbl.TblSyncMessage = Tbl.TblCustomError;
                AddSyncItem("C", Tbl.TblType, Tbl.TblName, string.Empty, Tbl.TblSyncMessage);
                // Pass the error to log & alert later
                Project.ProjErr = string.Empty;
            }
            else
            {
                // Get schema.TableSeq(1)
                Tbl.TblCustomError = string.Empty;
                // The loaded schema's table at sequence 1 is used as the view's schema table.
                AGPTable SchemaTbl = Project.CustomViewSchema.TableSeq(1);

                // Flags are reset only in the success branch; custom fields are pre-flagged so
                // they survive the deletion step.
                foreach (AGPField f in Tbl._Fields)
                {
                    if (f.FldIsCustom) 
                        f.FldSync = true;
                    else
                        f.FldSync = false;
                }

                CopyTableSchema(ref Tbl, SchemaTbl, false);
                foreach (AGPField SchemaFld in SchemaTbl._Fields)
                {
                    // An exact name and type match refreshes the field. A name-only match with a
                    // different type is logged as a type change. No match adds a new field.
                    AGPField Fld = Tbl._Fields.Find(f => f.FldName == SchemaFld.FldName && f.FldType == SchemaFld.FldType);
                    if (Fld != null)
                    {
                        Fld.FldSync = true;
                        CopyFieldSchema(SchemaFld, ref Fld, false);
                    }
                    else
                    {
                        Fld = Tbl.FieldItem(SchemaFld.FldName);

                        if (Fld != null)   // Field name matched but field type is different!
                        {
                            if (SchemaFld.FldType != Fld.FldType)
                            {
                                Fld.FldSyncMessage = "Change type from " + Fld.FldType + " to " + SchemaFld.FldType;
                                AddSyncItem("C", "Field", Tbl.TblName, Fld.FldName, Fld.FldSyncMessage);
                                Fld.FldSync = true;
                                CopyFieldSchema(SchemaFld, ref Fld, false);
                                if (AGPVars.GetFieldType(SchemaFld.FldType) != AGPVars.GetFieldType(Fld.FldType))
                                    Fld.LoadFldDataTypeDefault();
                            }
                        }
                        else
                        {
                            if (Tbl.AddField(SchemaFld.FldName))
                            {
                                Fld = Tbl.FieldItem(SchemaFld.FldName);
                                Fld.FldSyncMessage = "Add field";
                                AddSyncItem("A", "Field", Tbl.TblName, Fld.FldName, Fld.FldSyncMessage);
                                Fld.FldSync = true;
                                CopyFieldSchema(SchemaFld, ref Fld, true);
                                AddFieldToExtensions(Tbl.TblName, Fld.FldName);
                            }
                        }
                    }
                }
            }


            // Delete fields which are not synchronized
            List<string> strFieldList = new List<string>();
            // Only after a successful load, since the failure branch leaves FldSync as it was.
            foreach (AGPField Fld in Tbl._Fields)
            {
                if (!Fld.FldSync && i == 0)
                {
                    AddSyncItem("D", "Field", Tbl.TblName, Fld.FldName, "Delete field");
                    strFieldList.Add(Fld.FldName);
                }
            }
            foreach (string name in strFieldList) Tbl.DeleteField(name);

            // Keep usqlkey
            if (!string.IsNullOrEmpty(Tbl.TblKey)) SetFldFromTblKey(Tbl.TblName); //to make FldIsPK set

            // Parse custom sql to verify
            Tbl.ParseCustomSql();
            // Field sequence is reset after deletions and the SQL parse.
            Tbl.SetFieldSeq(1);
            // Sync reports
            if (AGPVars.SyncType != "ALL")
            {
                // In an "ALL" run reports are resynced elsewhere, so this step runs only for
                // single-item syncs.
                foreach (AGPTable T in Project.DB._Tables)
                {
                    if (T.TblType == "REPORT" && T.TblRptSrc == Tbl.TblName) SyncReport(T.TblName);
                }
            }
            // Released so the next custom view loads into a fresh schema object.
            Project.CustomViewSchema = null;
        }

        /// <summary>
        /// Groups the saved link tables by LinkDBID so each external database's schema is loaded
        /// only once. Each group maps a LinkTableName to the saved TblName. SetTableSeq(1) runs
        /// after all groups, and the status window closes at the end.
        /// </summary>
        private void SyncAllLinkTables()
        {
            string titlestr = "Synchronizing Link Tables";
            AGPVars.STATUS.ShowStatus2(lhWnd, titlestr);
            AGPVars.STATUS.DispStatus("Please wait...");

            Dictionary<string, Dictionary<string, string>> ExTbl = new Dictionary<string, Dictionary<string, string>>();

            foreach (AGPTable Tbl in Project.DB._Tables)
            {
                if (Tbl.TblType != "LINKTABLE") continue;

                // Group link tables by ext db. Key = LinkDBID
                if (!ExTbl.ContainsKey(Tbl.LinkDBID))
                    ExTbl.Add(Tbl.LinkDBID, new Dictionary<string, string>());
                if (!ExTbl[Tbl.LinkDBID].ContainsKey(Tbl.LinkTableName))
                    ExTbl[Tbl.LinkDBID].Add(Tbl.LinkTableName, Tbl.TblName);
            }

            // Go through each ext db
            foreach (KeyValuePair<string, Dictionary<string, string>> kvp in ExTbl)
            {
                SyncLinkTables(kvp.Key, kvp.Value);
            }
            Project.DB.SetTableSeq(1);

            AGPVars.STATUS.CloseStatus();
        }

        // Sync link tables with schema
        private void SyncLinkTables(string Dbid, Dictionary<string, string> LinkTables, bool CopySchema = false, AGPLinkDatabase SrcLinkDb = null)
        {
            // Loads the schema of one linked database and resyncs the link tables mapped to it. It
            // returns at once when no link database has that ID. SrcLinkDb, when given, supplies
            // the connection settings in place of the saved entry. With CopySchema the loaded
            // properties are written back onto the saved entry.
            if (!Project.LinkDBExist(Dbid)) return;
            AGPLinkDatabase ExDb = SrcLinkDb != null ? SrcLinkDb : Project.LinkDBItem(Dbid);

            // Get schema
            Project.LinkDBSchema = new AGPDatabase();
            Project.LinkDBSchema.DBLoadSchema = true;
            // The map is handed to the schema loader before LoadDb runs.
            Project.LinkDBSchema.DBLinkTableList = LinkTables;

            // If LinkTables.Count is zero, we want to skip procedures and views
            string tbltype = "#", viewtype = "#";
            // The last two LoadDb arguments are "#" normally and "@" for an empty map, which per
            // the comment above skips procedures and views.
            if (LinkTables.Count == 0)
            {
                tbltype = "@";
                viewtype = "@";
            }
            int i = Project.LinkDBSchema.LoadDb(ExDb.DBName, ExDb.DBType, ExDb.DBPath, ExDb.DBPhyPath, 
                ExDb.DBUseServerMapPath,
                ExDb.DBConnstr, ExDb.DBSchema, ExDb.DBHost, ExDb.DBPort, ExDb.DBUID, ExDb.DBPwd, ExDb.DBSID, ExDb.DBConnectionMethod, ExDb.DBURL, ExDb.DBEncoding, tbltype, viewtype);
            // A failed load marks every mapped link table with the same error and logs it. ProjErr
            // is then cleared, so the failure surfaces only through the tables and the log.
            if (i != 0)
            {
                // Upon failure to load schema, set error msgs for all link tables
                Project.ProjErrDb = Dbid;
                Project.ProjErr = "Load link database " + ExDb.DBName + "(" + ExDb.DBType + ") failed. Reason: " + Project.ProjErr;
                string ErrMsg = "Database (" + Dbid + "): " + Project.ProjErr;
                SetTblCustomError(LinkTables, ErrMsg);
                foreach (KeyValuePair<string, string> kvp in LinkTables)
                {
                    AddSyncItem("C", "LINKTABLE", kvp.Value, string.Empty, ErrMsg);
                }
                Project.ProjErr = string.Empty;
                return;
            }

            // Update ew.config web access database dbsid from schema load
            if (CopySchema)
            {
                // The saved entry is always the target of the copy, even when SrcLinkDb supplied
                // the connection.
                AGPLinkDatabase Ed = Project.LinkDBItem(Dbid);
                CopyLinkDBPrps(Project.LinkDBSchema, ref Ed);
            }

            // Go through each link table
            foreach (KeyValuePair<string, string> kvp in LinkTables)
            {
                // The project lookup and the schema lookup both use the saved table name from the
                // map's values.
                string tn = kvp.Value;
                // Saved tables that no longer exist are skipped without a log entry.
                if (!Project.DB.TableExist(tn)) continue; //skip missing
                AGPTable Tbl = Project.DB.TableItem(tn);
                if (!Project.LinkDBSchema.TableExist(tn))
                {
                    // A table missing from the linked schema keeps its fields. Only the error is
                    // recorded and logged.
                    Tbl.TblCustomError = "Table not found in link database (" + ExDb.DBName + ")";
                    Tbl.TblSyncMessage = Tbl.TblCustomError;
                    AddSyncItem("C", Tbl.TblType, Tbl.TblName, string.Empty, Tbl.TblSyncMessage);
                    continue;
                }

                AGPTable SchemaTbl = Project.LinkDBSchema.TableItem(tn);

                // Call generate link table here.
                SyncLinkTable(ref Tbl, SchemaTbl);
            }
            // Released so the next database loads into a fresh schema object.
            Project.LinkDBSchema = null;
        }

        /// <summary>
        /// Resyncs one saved link table against its schema table. It clears the previous error,
        /// offers field renames through SyncLinkDialogue, then flags, copies, adds and deletes
        /// fields like SyncCustom, and finally restores key flags and the field sequence.
        /// </summary>
        private void SyncLinkTable(ref AGPTable Tbl, AGPTable SchemaTbl)
        {
            Tbl.TblCustomError = string.Empty;
            SyncLinkDialogue(ref Tbl, SchemaTbl);
            // The flags are reset after the dialogue, because the dialogue's own flagging is not
            // meant to decide deletions.
            foreach (AGPField f in Tbl._Fields)
            {
                if (f.FldIsCustom) 
                    f.FldSync = true;
                else
                    f.FldSync = false;
            }
            CopyTableSchema(ref Tbl, SchemaTbl, false);
            foreach (AGPField FldSchema in SchemaTbl._Fields)
            {
                AGPField Fld = Tbl._Fields.Find(f => f.FldName == FldSchema.FldName && f.FldType == FldSchema.FldType);
                if (Fld != null)
                {
                    Fld.FldSync = true;
                    CopyFieldSchema(FldSchema, ref Fld, false);
                }
                else
                {
                    Fld = Tbl.FieldItem(FldSchema.FldName);

                    if (Fld != null)   // Field name matched but field type is different!
                    {
                        if (FldSchema.FldType != Fld.FldType)
                        {
                            Fld.FldSyncMessage = "Change type from " + Fld.FldType + " to " + FldSchema.FldType;
                            AddSyncItem("C", "Field", Tbl.TblName, Fld.FldName, Fld.FldSyncMessage);
                            Fld.FldSync = true;
                            CopyFieldSchema(FldSchema, ref Fld, false);
                            if (AGPVars.GetFieldType(FldSchema.FldType) != AGPVars.GetFieldType(Fld.FldType))
                                Fld.LoadFldDataTypeDefault();
                        }
                    }
                    else
                    {
                        if (Tbl.AddField(FldSchema.FldName))
                        {
                            Fld = Tbl.FieldItem(FldSchema.FldName);
                            Fld.FldSyncMessage = "Add field";
                            AddSyncItem("A", "Field", Tbl.TblName, Fld.FldName, Fld.FldSyncMessage);
                            Fld.FldSync = true;
                            CopyFieldSchema(FldSchema, ref Fld, true);
                            AddFieldToExtensions(Tbl.TblName, Fld.FldName);
                        }
                    }
                }
            }

            // Delete fields which are not synchronized
            List<string> strFieldList = new List<string>();
            foreach (AGPField Fld in Tbl._Fields)
            {
                if (!Fld.FldSync)
                {
                    // Deleted fields are logged first and removed after the loop, since the loop
                    // is enumerating Tbl._Fields.
                    AddSyncItem("D", "Field", Tbl.TblName, Fld.FldName, "Delete field");
                    strFieldList.Add(Fld.FldName);
                }
            }
            foreach (string name in strFieldList) Tbl.DeleteField(name);

            // Keep usqlkey
            if (!string.IsNullOrEmpty(Tbl.TblKey)) SetFldFromTblKey(Tbl.TblName); //to make FldIsPK set
            // Field sequence is reset once deletions and key flags are done.
            Tbl.SetFieldSeq(1);
        }

    }
}
