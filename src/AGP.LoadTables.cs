/*
 * Loads and reshapes the database side of the report project held in Project. It loads the main
 * database, lists database names on a server, registers link databases under unique IDs and pulls
 * single tables from them into the main database. It adds, changes and removes SQL-expression
 * fields, probing each field's type with a zero-row query. It also loads and unloads table
 * details, loads custom SQL or backend views as tables, and turns a custom view into a real view.
 * Failures are reported through Project.ProjErr rather than exceptions: most methods clear it on
 * success and write a generic message only when a lower call left it empty, so callers read
 * ProjErr after each call. After a table is loaded, the extension projects registered in the
 * registry get the new table by reading each extension's XML file, and SyncMenu refreshes the
 * menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Data.Odbc;
using System.Xml;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Reflection;
using System.Net.Mail;
using System.Security.AccessControl;
using System.Runtime.InteropServices;

namespace DORLERO
{
	public partial class AGP
	{
		#region generate app

		///<summary>
		///Load link database into t
		///Returns database id of the link database.
		///</summary>
		public string LoadLinkDB(string sDbName, string sDbType, string sPath, string sPhyPath,
			bool bDBUseServerMapPath, string sConnStr, string sSchema,
			string sHost, string sPort, string sUID, string sPwd,
			string sSID, string sMethod, string sUrl, string sEncoding)
		{
			// Cleared first so the check after AddLinkDb reacts only to an error raised by that
			// call.
			Project.ProjErr = string.Empty;
			string sDBID = sDbName;
			// The ID is the name cut at its first dot, passed through AGPVars.strfieldName, then
			// made unique by GetDBID; for example "sales.mdb" becomes "sales", or "sales1" if
			// "sales" is already taken.
			if (sDBID.IndexOf(".") >= 0) sDBID = sDBID.Substring(0, sDBID.IndexOf("."));
			sDBID = AGPVars.strfieldName(sDBID, string.Empty);
			sDBID = GetDBID(sDBID);
			// The link entry is registered before the load so LinkDBItem can return it below; if
			// the load fails it is deleted again, leaving no half-made entry.
			Project.AddLinkDb(sDBID);
			if (!string.IsNullOrEmpty(Project.ProjErr))
			{
				Project.ProjErr = "Add link database " + sDBID + " failed";
				return string.Empty;
			}

			AGPLinkDatabase linkdb = Project.LinkDBItem(sDBID);
			// DBName keeps the full name as passed, dot part included, because LoadLinkTable hands
			// it back to LoadDb when it pulls a table from this link.
			linkdb.DBName = sDbName;		//save, to be used when load a link table
			linkdb.DBVar = sDBID;
			// For ODBC the caller's connection string is replaced by one built from the DSN and
			// credentials; an empty name falls back to the DSN "ODBC", so name "Sales" with uid
			// "u" gives "dsn=Sales;uid=u;pwd=" plus the password.
			if (sDbType == "ODBC")
			{
				if (string.IsNullOrEmpty(sDbName))
					sDbName = "ODBC";
				sConnStr = "dsn=" + sDbName + ";uid=" + sUID + ";pwd=" + sPwd;
			}

			AGPDatabase linked_db = new AGPDatabase();
			// The link is loaded into a separate AGPDatabase so the main Project.DB tables are not
			// touched; a return of 0 means success, as with every LoadDb call in this file.
			int nLoadDB = linked_db.LoadDb(sDbName, sDbType, sPath, sPhyPath, bDBUseServerMapPath, sConnStr, sSchema, sHost, sPort, sUID, sPwd, sSID, sMethod, sUrl, sEncoding, "@", "@");
			if (nLoadDB == 0)
			{
				// Copies the connection details that the load resolved onto the registered link
				// entry.
				CopyLinkDBPrps(linked_db, ref linkdb);
			}
			else
			{
				// A more specific message already set by LoadDb is kept; the entry added at the
				// start is then removed.
				if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load link database " + sDBID + " failed";
				Project.DeleteLinkDb(sDBID);
			}

			linked_db = null;

			// Callers tell success from failure by an empty return value.
			return nLoadDB == 0 ? sDBID : string.Empty;
		}


		/// <summary>
		/// Copies every public property of db onto the property of the same name on linkdb using
		/// reflection. It skips names in AGPVars.LinkDbCopyExceptionList, names ending in
		/// "_Serialized", and properties that linkdb lacks or cannot write.
		/// </summary>
		private void CopyLinkDBPrps(AGPDatabase db, ref AGPLinkDatabase linkdb)
		{
			PropertyInfo[] props = db.GetType().GetProperties();
			foreach (PropertyInfo p in props)
			{
				if (AGPVars.LinkDbCopyExceptionList.Contains(p.Name)) continue;
				if (p.Name.EndsWith("_Serialized")) continue;
				PropertyInfo pt = linkdb.GetType().GetProperty(p.Name);
				if (pt != null && pt.CanWrite)	//must be linkdb property and not readonly
				{
					var val = p.GetValue(db, null);
					// Null values are not copied, so linkdb keeps whatever it already held for
					// that property.
					if (val != null) pt.SetValue(linkdb, val, null);
				}
			}

		}
		///<summary>
		///Load/reload link database
		///Returns true if load is successful, else false.
		///</summary>
		public bool SyncLinkDB(string sDbID, string sDbName, string sDbType, string sPath, string sPhyPath,
			bool bDBUseServerMapPath, string sConnStr, string sSchema, 
			string sHost, string sPort, string sUID, string sPwd,
			string sSID, string sMethod, string sUrl, string sEncoding)
		{
			// Existence is checked here through Project.LINKDBS.DBExist, while UnloadLinkDB and
			// LoadLinkTable use Project.LinkDBExist.
			if (!Project.LINKDBS.DBExist(sDbID))
			{
				Project.ProjErr = "Link Database (" + sDbID + ") not found";
				return false;
			}

			// Maps each source table name in the link database to the project table name it was
			// loaded as, so the sync can reload each one under the name the project already uses.
			// Where two project tables link the same source table, the first one is kept.
			Dictionary<string, string> LinkedTables = new Dictionary<string, string>();

			//save linked tables
			foreach (AGPTable t in Project.DB._Tables)
			{
				if (t.TblType == "LINKTABLE" && t.LinkDBID == sDbID && !LinkedTables.ContainsKey(t.LinkTableName))
				{
					LinkedTables.Add(t.LinkTableName, t.TblName);
				}
			}

			// ProjErrDb is cleared first because its emptiness after SyncLinkTables is the only
			// test of success.
			Project.ProjErrDb = string.Empty;
			// A fresh link description is built from the arguments rather than the stored entry,
			// so the sync uses the new connection settings.
			AGPLinkDatabase linkdb = new AGPLinkDatabase();
			linkdb.DBName = sDbName;
			linkdb.DBType = sDbType;
			linkdb.DBPath = sPath;
			linkdb.DBPhyPath = sPhyPath;
			linkdb.DBUseServerMapPath = bDBUseServerMapPath;
			linkdb.DBConnstr = sConnStr;
			linkdb.DBSchema = sSchema;
			linkdb.DBHost = sHost;
			linkdb.DBPort = sPort;
			linkdb.DBUID = sUID;
			linkdb.DBPwd = sPwd;
			linkdb.DBSID = sSID;
			linkdb.DBConnectionMethod = sMethod;
			linkdb.DBURL = sUrl;
			linkdb.DBEncoding = sEncoding;

			// Passes the saved name map and the new settings to SyncLinkTables; nothing it returns
			// is read, only Project.ProjErrDb afterward.
			SyncLinkTables(sDbID, LinkedTables, true, linkdb);
			linkdb = null;

			if (string.IsNullOrEmpty(Project.ProjErrDb))
			{
				// SetTableSeq(1) runs only when the sync reported no error.
				Project.DB.SetTableSeq(1);
				Project.ProjErr = string.Empty;
				return true;
			}
			else
			{
				Project.ProjErr = "Load link database (" + sDbID + ") failed.";
				return false;
			}
		}

		///<summary>
		///Unload link database
		///Returns true if unload is successful, else false.
		///</summary>
		public bool UnloadLinkDB(string sDbID)
		{
			// Unknown IDs fail with a message and change nothing.
			if (!Project.LinkDBExist(sDbID))
			{
				Project.ProjErr = "Link Database with id '" + sDbID + "' not found";
				return false;
			}

			// The link entry is removed before its tables; tables are matched by LinkDBID alone,
			// whatever their TblType.
			Project.DeleteLinkDb(sDbID);

			//remove linked table
			List<string> tables = new List<string>();
			foreach (AGPTable t in Project.DB._Tables)
			{
				if (t.LinkDBID == sDbID)
					tables.Add(t.TblName);
			}
			foreach (string t in tables)
				Project.DB.DeleteTable(t);

			return true;
		}
		/// <summary>
		/// Returns sDBID unchanged if it matches neither the main database's DBVar nor any link
		/// DBID. Otherwise it returns sDBID plus the smallest number from 1 upward that is free;
		/// for example, with "sales" and "sales1" taken it returns "sales2". The comparison is
		/// exact and case-sensitive.
		/// </summary>
		private string GetDBID(string sDBID)
		{
			string wrkstr = sDBID;
			List<string> list = new List<string>();
			list.Add(Project.DB.DBVar);
            foreach (AGPLinkDatabase db in Project.LinkDBs)
            {
                list.Add(db.DBID);
            }

            int n = 1;
			while (list.Find(s => (s == wrkstr)) != null)
			{
				// The number is always appended to the original base, never to the previous try,
				// so names grow "sales1", "sales2", not "sales12".
				wrkstr = sDBID + n.ToString();
				n++;
			};
			return wrkstr;
		}

		///<summary>
		///Adds tables in link databases
		///In the event of primary key naming conflicts, prefixes primary key with link database prefix instead.
		///Also perform primary key name substitution if sTableName is not empty.
		///</summary>
		public void LoadLinkTable(string sLinkDBID, string sTableName, string sProjTableName)
		{
			// Exactly one main database must be loaded, since the linked table is added into
			// Project.DB.
			if (DBCnt != 1)
			{
				Project.ProjErr = "Database not loaded.";
				return;
			}

			if (string.IsNullOrEmpty(sTableName))
			{
				Project.ProjErr = "Table name is empty.";
				return;
			}

			if (string.IsNullOrEmpty(sProjTableName))
			{
				Project.ProjErr = "Project table name is empty.";
				return;
			}

			// The project name must be free; the source table name may differ from it, so one link
			// table can be renamed on load.
			if (Project.DB.TableExist(sProjTableName))
			{
				Project.ProjErr = "Table '" + sProjTableName + "' already exists.";
				return;
			}
			
			if (Project.LinkDBExist(sLinkDBID))
			{
				AGPLinkDatabase linkdb = Project.LinkDBItem(sLinkDBID);
				// The main database's LoadDb is called with the link's connection settings plus
				// the source and project table names, which adds the source table into Project.DB
				// under sProjTableName.
				int nReturn = Project.DB.LoadDb(linkdb.DBName, linkdb.DBType, linkdb.DBPath, linkdb.DBPhyPath,
					linkdb.DBUseServerMapPath, linkdb.DBConnstr, linkdb.DBSchema,
					linkdb.DBHost, linkdb.DBPort, linkdb.DBUID, linkdb.DBPwd,
					linkdb.DBSID, linkdb.DBConnectionMethod, linkdb.DBURL, linkdb.DBEncoding,
					sTableName, sProjTableName);

                // Success needs both a zero return and the table actually present under the
                // project name.
                if (nReturn == 0 && Project.DB.TableExist(sProjTableName))
                {
                    AGPTable tbl = Project.DB.TableItem(sProjTableName);
                    // These two fields mark the table as linked; SyncLinkDB collects tables by
                    // them and UnloadLinkDB deletes by LinkDBID.
                    tbl.LinkDBID = sLinkDBID;
                    tbl.LinkTableName = sTableName;

                    SyncMenu();
                    Project.ProjErr = string.Empty;
                }
                else
                {
                    // A message set by LoadDb is kept in preference to this generic one.
                    if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load link table '" + sTableName + "' (dbid: '" + sLinkDBID + "') failed.";
                }
            }
            else
			{
				Project.ProjErr = "Link database '" + sLinkDBID + "' not found.";
				return;
			}
		}
        #endregion generate app

        #region custom fields

        ///<summary>
        ///Creates a custom field.
        ///</summary>
        public bool LoadCustomField(string sTableName, string sFieldName, string sSQL)
        {
            // Same guards as the other custom-field methods: one loaded database, non-empty names,
            // an existing table, and here a field name not yet in use.
            if (DBCnt != 1)
            {
                Project.ProjErr = "Database not loaded.";
                return false;
            }
            if (string.IsNullOrEmpty(sTableName) || string.IsNullOrEmpty(sFieldName))
            {
                Project.ProjErr = "Table/field name is empty.";
                return false;
            }

            if (!Project.DB.TableExist(sTableName))
            {
                Project.ProjErr = "Table '" + sTableName + "' not exists.";
                return false;
            }
            AGPTable tbl = Project.DB.TableItem(sTableName);

            if (tbl.FieldExist(sFieldName))
            {
                Project.ProjErr = "Field '" + sFieldName + "' already exists.";
                return false;
            }
            // Cleared so that, if AddField fails, the check below can tell whether AddField left
            // its own message.
            Project.ProjErr = string.Empty;

            // The field is added empty, given its SQL, then typed by a probe query; if the probe
            // fails the field is deleted again, so the table ends as it started.
            if (tbl.AddField(sFieldName))
            {
                AGPField Fld = tbl.FieldItem(sFieldName);
                Fld.FldSQL = sSQL;
                Fld.FldIsCustom = true; //must set this after FldSQL
                if (LoadCustomFieldAttr(Fld, sTableName, sFieldName, sSQL))
                {
                    // FldSupport and the defaults are set only after the probe has filled in type
                    // and size, since LoadFldDefault runs on the probed field.
                    Fld.FldSupport = true;
                    Fld.LoadFldDefault();
                    Project.DB.SetTableItem(tbl.TblName);
                    Project.ProjErr = string.Empty;
                    return true;
                }
                else
                {
                    tbl.DeleteField(sFieldName);
                    if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Invalid custom field SQL: '" + sSQL + "'.";
                    return false;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Add custom field '" + sFieldName + "' failed.";
                return false;
            }
        }
        ///<summary>
        ///Get field properties of a custom field.
        ///</summary>
        private bool LoadCustomFieldAttr(AGPField Fld, string sTableName, string sFieldName, string sSQL)
        {
            // Re-checks the table and field itself because ChangeCustomField calls it too; any
            // failed guard returns false without setting ProjErr.
            if (DBCnt != 1) return false;
            if (!Project.DB.TableExist(sTableName)) return false;

            AGPTable tbl = Project.DB.TableItem(sTableName);
            if (!tbl.FieldExist(sFieldName)) return false;

            if (Fld == null) return false;

            // Identifier quotes come from the main database, or from the link database for a link
            // table, because the probe query runs against whichever database holds the table.
            string sQStart = Project.DB.DBQuoteS; //quote start
            string sQEnd = Project.DB.DBQuoteE; //quote end
            AGPLinkDatabase ldb = null;
            if (tbl.TblType == "LINKTABLE")
            {
                ldb = Project.LinkDBItem(tbl.LinkDBID);
                sQStart = ldb.DBQuoteS;
                sQEnd = ldb.DBQuoteE;
            }

            //create in-mem view that only contains the custom field
            string TEMP_TABLE = "TEMP";

            string sMemSQL = string.Empty;
            if (tbl.TblType == "CUSTOMVIEW")
            {
                // A custom view has no backend table, so its own SQL is wrapped as a derived table
                // aliased EW_TMP_TABLE.
                sMemSQL = "(" + tbl.TblCustomSQL + ") EW_TMP_TABLE";
            }
            else
            {
                // Otherwise the quoted table name is used, prefixed by the quoted schema and a dot
                // when the table has a schema.
                sMemSQL = AGPVars.QuotedName(tbl.TblName, sQStart, sQEnd);
                if (!string.IsNullOrEmpty(tbl.TblSchema))
                    sMemSQL = AGPVars.QuotedName(tbl.TblSchema, sQStart, sQEnd) + "." + sMemSQL;
            }
            // An empty expression becomes an empty string literal so the SELECT below still
            // parses.
            if (string.IsNullOrEmpty(sSQL)) sSQL = "''";
            // For SQL "Price*Qty" and field "Total" this builds SELECT Price*Qty AS, the quoted
            // Total, FROM and the table source.
            sMemSQL = "SELECT " + sSQL + " AS " + AGPVars.QuotedName(sFieldName, sQStart, sQEnd) + " FROM " + sMemSQL;
            // WHERE 0=1 returns no rows, so only the column's metadata is read, whatever the
            // table's size.
            sMemSQL += " WHERE 0=1";

            // A separate AGPDatabase holds the probe result, so the TEMP table never enters the
            // project.
            AGPDatabase mem_db = new AGPDatabase();
            int nLoadDB = 0;
            // The probe runs over the link database's connection for a link table and over the
            // main database's otherwise.
            if (tbl.TblType == "LINKTABLE")
                nLoadDB = mem_db.LoadCustomView(ldb.DBName, ldb.DBType, ldb.DBPath, ldb.DBPhyPath,
                    ldb.DBUseServerMapPath, ldb.DBConnstr, ldb.DBSchema,
                    ldb.DBHost, ldb.DBPort, ldb.DBUID, ldb.DBPwd,
                    ldb.DBSID, ldb.DBConnectionMethod, ldb.DBURL, ldb.DBEncoding,
                    TEMP_TABLE, sMemSQL);
            else
                nLoadDB = mem_db.LoadCustomView(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath,
                    Project.DB.DBUseServerMapPath, Project.DB.DBConnstr, Project.DB.DBSchema,
                    Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd,
                    Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding,
                    TEMP_TABLE, sMemSQL);

            if (nLoadDB == 0)
            {
                // A zero return alone is not enough: the TEMP table and the field must also be
                // present, else nLoadDB is forced to 1 so false is returned.
                if (mem_db.TableExist(TEMP_TABLE))
                {
                    AGPTable memtbl = mem_db.TableItem(TEMP_TABLE);
                    if (memtbl.FieldExist(sFieldName))
                    {
                        AGPField memfld = memtbl.FieldItem(sFieldName);
                        // Type, size, quote and zero-length settings are copied only in this
                        // success branch, so a failed probe leaves Fld unchanged.
                        Fld.FldType = memfld.FldType;
                        Fld.FldTypeName = memfld.FldTypeName;
                        Fld.NativeDataType = memfld.NativeDataType;

                        Fld.FldAttribute = memfld.FldAttribute;
                        // Bits 4 and 8 are ORed onto whatever the probe reported; for example a
                        // probed attribute of 1 becomes 13.
                        Fld.FldAttribute = Fld.FldAttribute | 4L | 8L;
                        Fld.FldSize = memfld.FldSize;

                        Fld.FldZeroLen = memfld.FldZeroLen;
                        Fld.FldQuoteS = memfld.FldQuoteS;
                        Fld.FldQuoteE = memfld.FldQuoteE;

                        Project.ProjErr = string.Empty;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load custom field failed. Table " + TEMP_TABLE + " field " + sFieldName + " not found.";
                        nLoadDB = 1;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load custom field failed. Table " + TEMP_TABLE + " not found.";
                    nLoadDB = 1;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load custom field failed.";
            }
            mem_db = null;
            return nLoadDB == 0;

        }

        ///<summary>
        ///Changes the SQL of a field. Used to change the contents of a custom field or to store alias coming from a data extraction wizard.
        ///</summary>
        public bool ChangeCustomField(string sTableName, string sFieldName, string sSQL)
        {
            // Guards match LoadCustomField, except the field must already exist and be a custom
            // field.
            if (DBCnt != 1)
            {
                Project.ProjErr = "Database not loaded.";
                return false;
            }

            if (string.IsNullOrEmpty(sTableName) || string.IsNullOrEmpty(sFieldName))
            {
                Project.ProjErr = "Table/field name is empty.";
                return false;
            }

            if (!Project.DB.TableExist(sTableName))
            {
                Project.ProjErr = "Fable '" + sTableName + "' not exists.";
                return false;
            }
            AGPTable tbl = Project.DB.TableItem(sTableName);

            if (!tbl.FieldExist(sFieldName))
            {
                Project.ProjErr = "Field '" + sFieldName + "' not exists.";
                return false;
            }

            AGPField Fld = tbl.FieldItem(sFieldName);
            if (!Fld.FldIsCustom)
            {
                Project.ProjErr = "Field '" + sFieldName + "' is not a custom field.";
                return false;
            }

            // The new SQL is probed before being stored, so invalid SQL leaves the old FldSQL and
            // its probed type in place.
            if (LoadCustomFieldAttr(Fld, sTableName, sFieldName, sSQL))
            {
                Fld.FldSQL = sSQL;
                Fld.LoadFldDefault();
                Project.ProjErr = string.Empty;
                Project.DB.SetTableItem(tbl.TblName);

                return true;
            }
            else
            {
                if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Invalid custom field SQL: '" + sSQL + "'.";
                return false;
            }

        }
        ///<summary>
        ///Removes a custom field.
        ///</summary>
        public bool UnloadCustomField(string sTableName, string sFieldName)
        {
            // Only fields flagged FldIsCustom may be removed here; ordinary backend fields are
            // refused with a message.
            if (DBCnt != 1)
            {
                Project.ProjErr = "Database not loaded.";
                return false;
            }

            if (string.IsNullOrEmpty(sTableName) || string.IsNullOrEmpty(sFieldName))
            {
                Project.ProjErr = "Table/field name is empty.";
                return false;
            }

            if (!Project.DB.TableExist(sTableName))
            {
                Project.ProjErr = "Table '" + sTableName + "' not exists.";
                return false;
            }
            AGPTable tbl = Project.DB.TableItem(sTableName);

            if (!tbl.FieldExist(sFieldName))
            {
                Project.ProjErr = "Field '" + sFieldName + "' not exists.";
                return false;
            }

            AGPField Fld = tbl.FieldItem(sFieldName);
            if (!Fld.FldIsCustom)
            {
                Project.ProjErr = "Field '" + sFieldName + "' is not a custom field.";
                return false;
            }

            // A failed delete keeps any message DeleteField set and adds a generic one only if
            // none was set.
            if (tbl.DeleteField(sFieldName))
            {
                Project.ProjErr = string.Empty;
                return true;
            }
            else
            {
                if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "remove custom field '" + sFieldName + "' failed.";
                return false;
            }
        }
        #endregion custom fields

		#region load tables

		///<summary>
		///Add table to database, if not found, and load its details
		///</summary>
		public void LoadTable(string sTableName)
		{
			// Works on the single loaded main database.
			if (DBCnt != 1)
			{
				Project.ProjErr = "Database not loaded.";
				return;
			}

			// A table entry may already exist unloaded, for example after UnLoadTable, which keeps
			// the entry; that entry is reused rather than added again.
			AGPTable t = Project.DB.TableItem(sTableName);
            if (t == null)
            {
                if (Project.DB.AddTable(sTableName)) //new table?
                {
                    t = Project.DB.TableItem(sTableName);
                    // A new entry starts not generated and not loaded until LoadDb fills it in.
                    t.TblGen = false;
                    t.TblLoaded = false;
                }
                else
                {
                    Project.ProjErr = "Table '" + sTableName + "' cannot be added.";
                    return;
                }
            }
			// A table that is already loaded is refused rather than reloaded.
			if (t.TblLoaded)
			{
				Project.ProjErr = "Table '" + sTableName + "' already loaded.";
				return;
			}

            // DoEvents lets the window repaint before the status box appears and the load blocks
            // the UI.
            Application.DoEvents();
            AGPVars.STATUS.ShowStatus2(lhWnd, "Loading " + sTableName);
            AGPVars.STATUS.DispStatus("Please wait...");
			//read table details
			int nRetLoadDb = Project.DB.LoadDb(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath, Project.DB.DBUseServerMapPath,
					Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd,
					Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding,
					sTableName, string.Empty);
			// The status box is closed before the result is checked, so it closes on both success
			// and failure.
			AGPVars.STATUS.CloseStatus();

			if (nRetLoadDb != 0)
			{
				if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load Database failed.";
			}
			else
			{
                // Extensions and the menu are updated only after a successful load.
                AddTableToExtensions(sTableName);
                SyncMenu();

				Project.ProjErr = string.Empty;
			}
		}

		///<summary>
		///Unload table
		///</summary>
		public void UnLoadTable(string sTableName)
		{
			if (DBCnt != 1)
			{
				Project.ProjErr = "database not loaded.";
				return;
			}

			AGPTable t = Project.DB.TableItem(sTableName);
			if (t == null)
			{
				Project.ProjErr = "Table " + sTableName + " not found.";
				return;
			}

			if (!t.TblLoaded)
			{
				Project.ProjErr = "Table '" + sTableName + "' not loaded.";
				return;
			}

			// Charts and fields are cleared but the table entry stays, so it is still listed and
			// LoadTable can load it again.
			t._Charts.Clear();
			t._Fields.Clear();

			t.TblLoaded = false;
			t.TblGen = false;
			
			SyncMenu();
			Project.ProjErr = string.Empty;
		}

        #endregion load tables

        #region databases

        ///<summary>
        ///Returns database names.
        ///</summary>
        public string LoadDatabaseNames(string sDbType,
			string sHost, string sPort, string sUID, string sPwd,
			string sSID, string sMethod, string sUrl, string sEncoding)
        {

            
            Project.ProjErr = string.Empty;
            try
            {
                // Uses the shared AGPVars.EWSQL instance, which is connected only for the length
                // of this call.
                ewsqlx2.ewSQL objSQLX = AGPVars.EWSQL;
                objSQLX.License = "YOUR_LICENSE_KEY";

                // "CONNECTIONSTRING", in any case, is sent to the server object as ODBC; other
                // types pass through unchanged.
                string sActualDbtype = sDbType.ToUpperInvariant() == "CONNECTIONSTRING" ? "ODBC" : sDbType;
                objSQLX.ServerType = sActualDbtype;

                // The registry path is built from the product name and version.
                objSQLX.RegPath = @"Software\" + common.ProperPathName(AGPVars.ProductName) + @"\" + AGPVars.ProductVersion + @"\Settings";

                string sQChr = AGPVars.QuoteChr(sDbType, sMethod);
                // A "NA" result from QuoteChr is passed on as an empty quote string.
                string sQuoteChr = sQChr == "NA" ? string.Empty : sQChr;

                int nPort = 0;
                // An empty or non-numeric port leaves nPort at 0, since TryParse sets its out
                // value to 0 on failure.
                int.TryParse(sPort, out nPort);
                // An empty database name is passed because only the list of names on the server is
                // wanted.
                objSQLX.LoadDb(sHost, "", sUID, sPwd, nPort, sMethod, sUrl, sEncoding, sQuoteChr);

                // The names string is returned exactly as the server object gives it, after the
                // connection is closed.
                string sDbNames = objSQLX.DatabaseNames;
				objSQLX.UnLoadDb();
                return sDbNames;
            }
            catch (Exception e)
            {
                // Any exception is turned into ProjErr plus an empty return, so an empty result
                // with a non-empty ProjErr means failure.
                Project.ProjErr = e.Message;
                return string.Empty;
            }
        }
		///<summary>
		///Loads database.
		///</summary>
		public void LoadDBMySQL(string sDbName, string sDbType, string sHost, string sPort, string sUID, string sPwd,
			string sSID, string sMethod, string sUrl, string sEncoding)
		{
			// The main database can be loaded only while none is loaded.
			if (DBCnt != 0)
			{
				Project.ProjErr = "Database already loaded.";
				return;
			}

			// Only the two server types in the case labels are accepted, and both need a database
			// name; any other type returns silently without setting ProjErr.
			switch (sDbType.ToLowerInvariant())
			{
                case "mysql":
                case "postgresql":
                    if (string.IsNullOrEmpty(sDbName))
                    {
                        Project.ProjErr = "Invalid DBName specified.";
                        return;
                    }
                    break;
                default:
					return;
			}

            Application.DoEvents();
            LoadBootstrapSettings();

            // The main database always gets the ID "DB"; its name and type are set before LoadewDB
            // runs.
            string sDBID = "DB";
			Project.DB.DBID = sDBID;
			Project.DB.DBName = sDbName;
			Project.DB.DBType = sDbType;
			Project.XMLEncoding = sEncoding;

			int nLoadDB = Project.DB.LoadewDB(sHost, sDbName, sDbType, sUID, sPwd,
				sPort, sSID, sMethod, sUrl, sEncoding, "", "");

			if (nLoadDB != 0)
			{
				// On failure the ID and name are blanked again so nothing looks loaded.
				Project.DB.DBID = "";
				Project.DB.DBName = "";
				if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load Database failed.";
			}
			else
			{
                // Registered extensions are loaded only after the database loads.
                LoadDefaultExtensions();
                SyncMenu();

				Project.ProjErr = string.Empty;
			}
		}
        #endregion databases


        #region extensions

        /// <summary>
        /// Reads each subkey under the extensions section of the current user's registry and passes
        /// its Name, Template and XmlFile values to AddExtension, with empty strings for missing
        /// values. A missing section means no extensions; any exception ends the loop silently, so
        /// the remaining subkeys are skipped.
        /// </summary>
        private void LoadDefaultExtensions()
        {
            //load extensions

            try
            {
                string extkey = common.reg_Section_Extensions;	//section
                Microsoft.Win32.RegistryKey app = Microsoft.Win32.Registry.CurrentUser;
                Microsoft.Win32.RegistryKey RegExtKey = app.OpenSubKey(extkey);
                if (RegExtKey == null) return;
                string[] items = RegExtKey.GetSubKeyNames();
                foreach (string item in items)
                {
                    Microsoft.Win32.RegistryKey RegExtItem = app.OpenSubKey(extkey + @"\" + item);
                    string sName=RegExtItem.GetValue("Name", string.Empty).ToString();
                    string sTemplate = RegExtItem.GetValue("Template", string.Empty).ToString();
                    string sXmlFile = RegExtItem.GetValue("XmlFile", string.Empty).ToString();
                    AddExtension(sName, sTemplate, sXmlFile);
                    RegExtItem.Close();
                }
                RegExtKey.Close();
            }
            catch (Exception)
            { //ignore error 
            }

        }

        ///<summary>
        ///If the project loads extensions, add the specified and loaded table into the extension project, using an XmlFile assigned to the extension.
        ///</summary>
        private void AddTableToExtensions(string sTableName)
		{
			// Only a loaded table in the main database is offered to extensions.
			if (DBCnt == 0) return;
			AGPTable tbl = Project.DB.TableItem(sTableName);

			if (tbl == null)
				return;
			if (!tbl.TblLoaded)
				return;

			//add to any loaded extensions file
			foreach (AGPExtension ext in Project._Extensions)
			{
				// Extensions with no XmlFile are skipped; the file path is the extension's folder
				// followed by the file name.
				if (string.IsNullOrEmpty(ext.XmlFile)) continue;

				string fname = common.ProperFolderName(ext.Folder) + ext.XmlFile;
				//open project
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(fname);
					XmlNode nodeprj = doc.DocumentElement;
					// Only extensions whose XML describes at least one Project/Database/Table node
					// receive the table; the loaded document element is handed to
					// AddExtendedTable.
					XmlNode nodetbl = nodeprj.SelectSingleNode("//Project/Database/Table");
					if (nodetbl != null)
						AddExtendedTable(ext.Name, tbl.TblName, nodeprj);
				}
				catch
				{
				}
			}
		}

        ///<summary>
        ///If the project loads extensions, add the specified and loaded chart into the extension project, using an XmlFile assigned to the extension.
        ///</summary>
        private void AddChartToExtensions(string sTableName, string sChartName)
        {
            // Mirrors AddTableToExtensions, but the chart must exist on the loaded table and the
            // extension XML must describe Chart nodes under Table.
            if (DBCnt == 0) return;
            AGPTable tbl = Project.DB.TableItem(sTableName);

            if (tbl == null)
                return;
            if (!tbl.TblLoaded)
                return;

            AGPChart chart = tbl.ChartItem(sChartName);
            if (chart == null)
                return;

            //add to any loaded extensions file
            foreach (AGPExtension ext in Project._Extensions)
            {
                if (string.IsNullOrEmpty(ext.XmlFile)) continue;

                string fname = common.ProperFolderName(ext.Folder) + ext.XmlFile;
                //open project
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(fname);
                    XmlNode nodeprj = doc.DocumentElement;
                    XmlNode nodeChart = nodeprj.SelectSingleNode("//Project/Database/Table/Chart");
                    if (nodeChart != null)
                        AddExtendedChart(ext.Name, sTableName, sChartName, nodeprj);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Adds sNewChartName to each extension project and copies the extension settings of
        /// sOldChartName onto it. Both charts must already exist on the loaded main table;
        /// otherwise it returns without doing anything.
        /// </summary>
        public void CopyChartToExtensions(string sTableName, string sOldChartName, string sNewChartName)
        {
            if (DBCnt == 0) return;

            AGPTable tbl = Project.DB.TableItem(sTableName);
            if (tbl == null) return;
            if (!tbl.TblLoaded) return;
            AGPChart oldChart = tbl.ChartItem(sOldChartName);
            if (oldChart == null) return;
            AGPChart newChart = tbl.ChartItem(sNewChartName);
            if (newChart == null) return;

            //add to any loaded extensions file
            foreach (AGPExtension ext in Project._Extensions)
            {
                if (string.IsNullOrEmpty(ext.XmlFile)) continue;

                string fname = common.ProperFolderName(ext.Folder) + ext.XmlFile;
                //open project
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(fname);
                    XmlNode nodeprj = doc.DocumentElement;
                    XmlNode nodeChart = nodeprj.SelectSingleNode("//Project/Database/Table/Chart");
                    // The extension's own project must already hold the table and the old chart;
                    // otherwise this extension is skipped.
                    if (nodeChart != null && ext.PROJ.DB.TableExist(sTableName))
                    {
                        AGPExtTable exttbl = ext.PROJ.DB.TableItem(sTableName);
                        if (exttbl.ChartExist(sOldChartName))
                        {
                            if (AddExtendedChart(ext.Name, sTableName, sNewChartName, nodeprj))
                            {
                                //copy properties from src chart to target chart
                                AGPExtChart oldExtChart = exttbl.ChartItem(sOldChartName);
                                AGPExtChart newExtChart = exttbl.ChartItem(sNewChartName);
                                // Each Chart Attribute node in the XML names one property; its
                                // value is read from the old extension chart and written to the
                                // new one, so for attributes "color" and "size" both values are
                                // carried over.
                                XmlNodeList NODES = nodeprj.SelectNodes("//Project/Database/Table/Chart/Attribute");
                                foreach (XmlNode ND in NODES)
                                {
                                    string sAtt = common.GetNodeAtt(ND, "name");
                                    object o = oldExtChart.ExtProperties.GetProperty(oldExtChart.Properties, sAtt);
                                    newExtChart.ExtProperties.SetProperty(ref newExtChart.Properties, sAtt, o);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }
        ///<summary>
        ///If the project loads extensions, add the specified and loaded field into the extension project, using an XmlFile assigned to the extension.
        ///</summary>
        private void AddFieldToExtensions(string sTableName, string sFieldName)
        {
            // Mirrors AddTableToExtensions for a field, requiring the field on the loaded table
            // and Field nodes under Table in the extension XML.
            if (DBCnt == 0) return;
            AGPTable tbl = Project.DB.TableItem(sTableName);

            if (tbl == null)
                return;
            if (!tbl.TblLoaded)
                return;

            AGPField field = tbl.FieldItem(sFieldName);
            if (field == null)
                return;

            //add to any loaded extensions file
            foreach (AGPExtension ext in Project._Extensions)
            {
                if (string.IsNullOrEmpty(ext.XmlFile)) continue;

                string fname = common.ProperFolderName(ext.Folder) + ext.XmlFile;
                //open project
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(fname);
                    XmlNode nodeprj = doc.DocumentElement;
                    XmlNode nodeField = nodeprj.SelectSingleNode("//Project/Database/Table/Field");
                    if (nodeField != null)
                        AddExtendedField(ext.Name, sTableName, sFieldName, nodeprj);
                }
                catch
                {
                }
            }
        }

        #endregion extensions

        #region sql views

        ///<summary>
        ///Loads custom SQL as a table (screen-only).
        ///</summary>
        public void LoadCustomView(string sTableName, string sSQL, bool bCopyFields)
        {
            // Unlike the other table loaders, this checks only that some database is loaded (DBCnt
            // not 0).
            if (DBCnt == 0)
            {
                Project.ProjErr = "Database not loaded.";
                return;
            }

            // The view name must not clash with an existing table or view.
            if (Project.DB.TableExist(sTableName))
            {
                Project.ProjErr = "Table/View " + sTableName + " already exists.";
                return;
            }

            AGPVars.STATUS.ShowStatus2(lhWnd, "Loading " + sTableName);
            AGPVars.STATUS.DispStatus("Please wait...");
            Application.DoEvents();

            // The main database's LoadCustomView adds a table built from sSQL's result columns
            // under sTableName.
            int nLoadDB = Project.DB.LoadCustomView(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath, Project.DB.DBUseServerMapPath,
                    Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd,
                    Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding,
                    sTableName, sSQL);

            AGPVars.STATUS.CloseStatus();
            if (nLoadDB == 0)
            {
                AGPTable tbl = Project.DB.TableItem(sTableName);
                tbl.ParseCustomSql(); // source table and field of each field, from the SELECT
                // First pass: fields that have a source name but lack a source table or field get
                // them resolved by LoadSourceNames.
                foreach (AGPField fld in tbl._Fields)
                {
                    if (!string.IsNullOrEmpty(fld.FldSourceName)
                        && (string.IsNullOrEmpty(fld.FldSourceTable)
                        || string.IsNullOrEmpty(fld.FldSourceField)))
                        LoadSourceNames(tbl.TblName, fld.FldName);
                }
                // Second pass, after every source is resolved: each field with a known source
                // table and field copies that field's settings.
                if (bCopyFields)
                {
                    foreach (AGPField fld in tbl._Fields)
                    {
                        if (!string.IsNullOrEmpty(fld.FldSourceTable)
                            && !string.IsNullOrEmpty(fld.FldSourceField))
                        {
                            _CopyFieldSettings(fld.FldSourceTable, fld.FldSourceField, tbl.TblName, fld.FldName, true, false);
                        }
                    }
                }
                AddTableToExtensions(sTableName);
                SyncMenu();
                Project.ProjErr = string.Empty;
            }
            else
            {
                // A message already set by LoadCustomView is kept.
                if (string.IsNullOrEmpty(Project.ProjErr)) Project.ProjErr = "Load custom view failed.";
            }
        }

        ///<summary>
        ///Load mysql view (screen-only).Not recommended! Backend schemas are safer than screen schemas.
        ///</summary>
        public void LoadView(string sViewName, string sSQL, bool bCopyFields)
        {
            if (DBCnt == 0)
            {
                Project.ProjErr = "Database not loaded.";
                return;
            }

            // The view is loaded like a table; LoadTable returns nothing, so an empty ProjErr
            // afterward is the success signal.
            LoadTable(sViewName);

            if (string.IsNullOrEmpty(Project.ProjErr))
            {
                    if (Project.DB.TableExist(sViewName))
                    {
                        AGPTable tbl = Project.DB.TableItem(sViewName);
                        // A table type already reported by the load is kept; only an empty one
                        // becomes "VIEW".
                        if (string.IsNullOrEmpty(tbl.TblType)) tbl.TblType = "VIEW";
                        if (bCopyFields)
                        {
                            // The SQL is stored as custom SQL just long enough for ParseCustomSql
                            // to find each field's source table and field, so settings can be
                            // copied from them.
                            tbl.TblSQL = sSQL;
                            tbl.TblCustomSQL = sSQL;
                            tbl.ParseCustomSql();
                            foreach (AGPField fld in tbl._Fields)
                            {
                                if (!string.IsNullOrEmpty(fld.FldSourceTable) && !string.IsNullOrEmpty(fld.FldSourceField))
                                {
                                    _CopyFieldSettings(fld.FldSourceTable, fld.FldSourceField, tbl.TblName, fld.FldName, true, false); //ignore error
                                }
                                // Alias and source details are cleared on every field, copied or
                                // not, so the table no longer looks derived from a custom query.
                                fld.FldAlias = false;
                                fld.FldSourceName = string.Empty;
                                fld.FldSourceTable = string.Empty;
                                fld.FldSourceField = string.Empty;
                            }
                            tbl.TblCustomSQL = string.Empty; //important to clear this for views
                        }
                    }
            }
        }

        ///<summary>
        ///Change a custom view to a view by changing the data type and custom sql of each field created from parsing the sql.
        ///</summary>
        public bool ChangeCustomViewToView(string SourceName, string TargetName)
        {
            // Empty names or a missing source return false without setting ProjErr; the cases
            // after this do set it.
            if (string.IsNullOrEmpty(SourceName) || string.IsNullOrEmpty(TargetName))
                return false;
            if (!Project.DB.TableExist(SourceName))
                return false;

            AGPTable tbl = Project.DB.TableItem(SourceName);
            if (tbl.TblType != "CUSTOMVIEW")
            {
                Project.ProjErr = "Source table is not a custom view.";
                return false;
            }
            // A custom view that recorded a parse or load error is not converted.
            if (!string.IsNullOrEmpty(tbl.TblCustomError))
            {
                Project.ProjErr = "Custom view has error.";
                return false;
            }

            //load both
            Project.CustomViewSchema = new AGPDatabase();
            Project.CustomViewSchema.DBLoadSchema = true; //load schema only
            int nLoadDB = Project.CustomViewSchema.LoadDb(Project.DB.DBName, Project.DB.DBType, Project.DB.DBPath, Project.DB.DBPhyPath, Project.DB.DBUseServerMapPath,
                            Project.DB.DBConnstr, Project.DB.DBSchema, Project.DB.DBHost, Project.DB.DBPort, Project.DB.DBUID, Project.DB.DBPwd,
                            Project.DB.DBSID, Project.DB.DBConnectionMethod, Project.DB.DBURL, Project.DB.DBEncoding,
                            TargetName, string.Empty);

            if (nLoadDB != 0 || Project.CustomViewSchema.TableCount != 1)
            {
                Project.CustomViewSchema = null;
                Project.ProjErr = "Load view failed.";
                return false;
            }

            AGPTable memtbl = Project.CustomViewSchema.TableItem(1);

            //match fields
            if (memtbl.FieldCount != tbl.FieldCount)
            {
                Project.CustomViewSchema = null;
                Project.ProjErr = "Fields mismatched.";
                return false;
            }
            foreach (AGPField memfld in memtbl._Fields)
            {
                if (!tbl.FieldExist(memfld.FldName))
                {
                    Project.CustomViewSchema = null;
                    Project.ProjErr = "Fields mismatched.";
                    return false;
                }
            }

            //change fields
            foreach (AGPField memfld in memtbl._Fields)
            {
                if (tbl.FieldExist(memfld.FldName))
                {
                    AGPField fld = tbl.FieldItem(memfld.FldName);
                    // Each matching field takes its schema from the backend field, and its alias
                    // and source details are cleared as in LoadView.
                    CopyFieldSchema(memfld, ref fld, false);
                    fld.FldAlias = false;
                    fld.FldSourceName = string.Empty;
                    fld.FldSourceTable = string.Empty;
                    fld.FldSourceField = string.Empty;
                }
            }

            // The table takes the backend's table type, and its custom SQL is cleared, so it no
            // longer counts as a custom view.
            tbl.TblType = memtbl.TblType;
            tbl.TblCustomSQL = string.Empty;
            Project.CustomViewSchema = null;
            // When the names differ, the report source is pointed at TargetName and the table is
            // renamed to it in Project.DB.
            if (TargetName != SourceName)
            {
                tbl.TblRptSrc = TargetName;
                Project.DB.ChangeTable(SourceName, TargetName);
            }

            return true;
        }
        #endregion sql views


        #region aspx

        ///<summary>
        ///Copy table-level and all field-level settings from src to target.
        ///The tables have the same structure.
        ///</summary>
        public bool CopyTableSettings(string SourceTable, string TargetTable)
		{
			// Passes true as the third argument; all copying is done by _CopyTableSettings.
			return _CopyTableSettings(SourceTable, TargetTable, true);
		}

		#endregion aspx
	}
}
