/*
 * Holds a project's database connection settings, security field names and ordered table list, and
 * fills that list by reading schema through the shared AGPVars.EWSQL engine. LoadDb and
 * LoadCustomView adjust connection arguments for each database type and pass them to LoadewDB or
 * LoadewCustomView. Those two connect, copy connection details into the DB* properties, and create
 * or update AGPTable entries through AddTable, TableItem and ChangeTable. The lookup methods share
 * m_CurrentTblName and m_CurrentTblSeq as a current-table cursor, which each successful lookup,
 * add or rename moves. Failures are reported through AGPVars.PROJ.ProjErr plus an
 * AGPVars.NewProjErr code rather than by throwing.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace DORLERO
{
    /// <summary>
    /// Every settings setter below sets AGPVars.IsDirty on any assignment, including XML
    /// deserialization and the registry load in the constructor, so loading values also marks the
    /// project as changed.
    /// </summary>
    [Serializable]
    public class AGPDatabase : AGPDatabase_base
    {
        #region "Attributes"
        private int _MaxUploadSize;
        private string _SecUserLevelFld;
        private string _SecDefault;
        private string _SecuUserIDFld;
        private string _DBDotNetConnectionString;
        private bool _UseDynamicUserLevel;
        private string _UserLevelTbl;
        private string _UserLevelIdFld;
        private string _UserLevelNameFld;
        private string _UserLevelPrivTbl;
        private string _UserLevelPrivTblNameFld;
        private string _UserLevelPrivUserLevelFld;
        private string _UserLevelPrivPrivFld;
        private string _SecuParentUserIDFld;
        #endregion
        #region "AGPDatabase Properties"
        //ew190902 XML change of int to string
        [XmlIgnore()]
        public int MaxUploadSize { get { return _MaxUploadSize; } set { AGPVars.IsDirty = true; _MaxUploadSize = value; } }
        /// <summary>
        /// XML form of MaxUploadSize. An empty attribute reads as 0, and so does a null one, since
        /// Convert.ToInt32 of a null string gives 0. Non-numeric text makes the setter throw a
        /// FormatException.
        /// </summary>
        [JsonIgnore()]
        [XmlAttribute("MaxUploadSize")]
        public string MaxUploadSize_Serialized
        {
            get { return MaxUploadSize.ToString(); }
            set { MaxUploadSize = Convert.ToInt32(value != string.Empty ? value : "0"); } //Empty value will set to <Zero>
        }
        /// <summary>
        /// The string settings below all turn null into an empty string, so after any assignment
        /// their getters never return null; before the first assignment the field keeps its
        /// default.
        /// </summary>
        [XmlAttribute("SecUserLevelFld")]
        public string SecUserLevelFld { get { return _SecUserLevelFld; } set { AGPVars.IsDirty = true; _SecUserLevelFld = string.IsNullOrEmpty(value) ? string.Empty : value; } }
        [XmlAttribute("SecDefault")]
        public string SecDefault { get { return _SecDefault; } set { AGPVars.IsDirty = true; _SecDefault = string.IsNullOrEmpty(value) ? string.Empty : value; } }
        [XmlAttribute("SecuUserIDFld")]
        public string SecuUserIDFld { get { return _SecuUserIDFld; } set { AGPVars.IsDirty = true; _SecuUserIDFld = string.IsNullOrEmpty(value) ? string.Empty : value; } }
        [XmlAttribute("DBDotNetConnectionString")]
        public string DBDotNetConnectionString { get { return _DBDotNetConnectionString; } set { AGPVars.IsDirty = true; _DBDotNetConnectionString = string.IsNullOrEmpty(value) ? string.Empty : value; } }
        //ew190902 XML change of bool to string
        [XmlIgnore()]
        public bool UseDynamicUserLevel { get { return _UseDynamicUserLevel; } set { AGPVars.IsDirty = true; _UseDynamicUserLevel = value; } }
        /// <summary>
        /// Written as "1" or "0". On read, only exactly "1" turns the flag on, so "true", "True" or
        /// an empty attribute all give false.
        /// </summary>
        [JsonIgnore()]
        [XmlAttribute("UseDynamicUserLevel")]
        public string UseDynamicUserLevel_Serialized
        {
            get { return UseDynamicUserLevel ? "1" : "0"; }
            set { UseDynamicUserLevel = (value == "1"); }
        }
        [XmlAttribute("UserLevelTbl")]
        public string UserLevelTbl { get { return _UserLevelTbl; } set { AGPVars.IsDirty = true; _UserLevelTbl = string.IsNullOrEmpty(value) ? string.Empty : value; } }
        [XmlAttribute("UserLevelIdFld")]
        public string UserLevelIdFld { get { return _UserLevelIdFld; } set { AGPVars.IsDirty = true; _UserLevelIdFld = string.IsNullOrEmpty(value) ? string.Empty : value; } }
        [XmlAttribute("UserLevelNameFld")]
        public string UserLevelNameFld { get { return _UserLevelNameFld; } set { AGPVars.IsDirty = true; _UserLevelNameFld = string.IsNullOrEmpty(value) ? string.Empty : value; } }
        [XmlAttribute("UserLevelPrivTbl")]
        public string UserLevelPrivTbl { get { return _UserLevelPrivTbl; } set { AGPVars.IsDirty = true; _UserLevelPrivTbl = string.IsNullOrEmpty(value) ? string.Empty : value; } }
        [XmlAttribute("UserLevelPrivTblNameFld")]
        public string UserLevelPrivTblNameFld { get { return _UserLevelPrivTblNameFld; } set { AGPVars.IsDirty = true; _UserLevelPrivTblNameFld = string.IsNullOrEmpty(value) ? string.Empty : value; } }
        [XmlAttribute("UserLevelPrivUserLevelFld")]
        public string UserLevelPrivUserLevelFld { get { return _UserLevelPrivUserLevelFld; } set { AGPVars.IsDirty = true; _UserLevelPrivUserLevelFld = string.IsNullOrEmpty(value) ? string.Empty : value; } }
        [XmlAttribute("UserLevelPrivPrivFld")]
        public string UserLevelPrivPrivFld { get { return _UserLevelPrivPrivFld; } set { AGPVars.IsDirty = true; _UserLevelPrivPrivFld = string.IsNullOrEmpty(value) ? string.Empty : value; } }
        [XmlAttribute("SecuParentUserIDFld")]
        public string SecuParentUserIDFld { get { return _SecuParentUserIDFld; } set { AGPVars.IsDirty = true; _SecuParentUserIDFld = string.IsNullOrEmpty(value) ? string.Empty : value; } }
        #endregion
        #region "AGPDatabase Parameters"
        /// <summary>
        /// The list that every lookup in this class reads; XML writes it as repeated Table elements
        /// and JSON as "Tables". Order matters: TableItem(int) and TableLoaded(int) index it by
        /// position, while TableSeq matches the TblSeq field.
        /// </summary>
        [XmlElement("Table")]
        [JsonProperty(PropertyName = "Tables")]
        [System.Runtime.InteropServices.ComVisible(false)]
        public List<AGPTable> _Tables = new List<AGPTable>();
        /// <summary>
        /// Left out of both XML and JSON output.
        /// </summary>
        [XmlIgnore()]
        [JsonIgnore()]
        public AGPTables Tables = new AGPTables();
        /// <summary>
        /// Name and sequence of the table most recently found by a lookup, add or rename; read-only
        /// views of the cursor fields.
        /// </summary>
        [XmlIgnore()]
        public string CurrentTableName
        {
            get { return m_CurrentTblName; }
        }
        [XmlIgnore()]
        public int CurrentTableSequence
        {
            get { return m_CurrentTblSeq; }
        }
        #endregion
        #region "AGPDatabase Functions"
        [XmlIgnore()]
        [JsonIgnore()]
        public int TableCount { get { return _Tables.Count; } }
        /// <summary>
        /// By name the match is exact and case-sensitive, so "Orders" does not find "orders"
        /// (AddTable handles that case separately). By number it only checks that the value lies in
        /// 1..TableCount, without looking at any table. Other index types, such as long, give
        /// false.
        /// </summary>
        public bool TableExist(object Index) //ew210115
        {
            if (Index is string)
            {
                return _Tables.Exists(Tbl => Tbl.TblName == (string)Index);
            }
            else if (Index is short || Index is int)
            {
                int Idx = Convert.ToInt32(Index);
                if (Idx < 1 || Idx > TableCount) return false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same lookups as TableExist, but it returns the found table's TblLoaded flag and leaves
        /// the cursor alone. The numeric form indexes _Tables by position, so 1 is the first
        /// element whatever its TblSeq. A missing table or an unsupported index type gives false.
        /// </summary>
        public bool TableLoaded(object Index) //ew210115
        {
            if (Index is string)
            {
                AGPTable t = _Tables.Find(Tbl => Tbl.TblName == (string)Index);
                if (t != null) return t.TblLoaded;
            }
            else if (Index is short || Index is int)
            {
                int Idx = Convert.ToInt32(Index);
                if (Idx >= 1 && Idx <= TableCount)
                {
                    AGPTable t = _Tables.ElementAt(Idx - 1);
                    if (t != null) return t.TblLoaded;
                }
            }
            return false;
        }
        [XmlIgnore()]
        [JsonIgnore()]
        public AGPTable CurrentTableItem
        {
            get
            {
                // A cursor of 0, the initial value, or one beyond the list is reset to 1 before
                // the search, so this getter can change m_CurrentTblSeq while leaving
                // m_CurrentTblName as it was. With an empty list it still returns null.
                if (m_CurrentTblSeq <= 0 || m_CurrentTblSeq > TableCount) m_CurrentTblSeq = 1;
                return _Tables.Find(Tbl => Tbl.TblSeq == m_CurrentTblSeq);
            }
        }
        /// <summary>
        /// Sends strings to the name overload and short or int to the position overload. Both move
        /// the cursor when they find a table and return null without touching it otherwise.
        /// </summary>
        public AGPTable TableItem(object Index)
        {
            if (Index is string) return TableItem((string)Index);
            else if (Index is short || Index is int) return TableItem(Convert.ToInt32(Index));
            else return null;
        }
        private AGPTable TableItem(string Index) //By Name
        {
            AGPTable t = _Tables.Find(Tbl => Tbl.TblName == Index);
            if (t != null)
            {
                m_CurrentTblName = t.TblName;
                m_CurrentTblSeq = t.TblSeq;
                return t;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Position-based: Index 2 returns _Tables[1], whatever its TblSeq. This agrees with
        /// TableSeq(2) only while each sequence equals position plus one, which AddTable and
        /// DeleteTable preserve when numbering starts contiguous.
        /// </summary>
        private AGPTable TableItem(int Index)  //By Sequence
        {
            if (Index >= 1 && Index <= _Tables.Count)
            {
                AGPTable t = _Tables.ElementAt(Index - 1);
                m_CurrentTblName = t.TblName;
                m_CurrentTblSeq = t.TblSeq;
                return t;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Used only for its effect on the cursor. An unknown name or an out-of-range position
        /// leaves the cursor unchanged.
        /// </summary>
        public void SetTableItem(object Index)
        {
            if (Index is string) SetTableItem((string)Index);
            else if (Index is short || Index is int) SetTableItem(Convert.ToInt32(Index));
        }
        private void SetTableItem(string Index) //By Name
        {
            TableItem(Index);
        }
        private void SetTableItem(int Index) //By Sequence
        {
            TableItem(Index);
        }
        /// <summary>
        /// Searches by the TblSeq field rather than by list position, and moves the cursor on a
        /// match.
        /// </summary>
        public AGPTable TableSeq(int Index) //By Sequence
        {
            AGPTable t = _Tables.Find(Tbl => Tbl.TblSeq == Index);

            if (t != null)
            {
                m_CurrentTblName = t.TblName;
                m_CurrentTblSeq = t.TblSeq;
                return t;
            }
            else
            {
                return null;
            }
        }
        public void SetTableSeq(int Index) //By Sequence
        {
            TableSeq(Index);
        }
        /// <summary>
        /// Returns true when the table exists afterwards, not only when it is new. An exact name
        /// already present is just selected. A name differing only in case, e.g. "orders" when
        /// "Orders" exists, renames the existing entry to the requested spelling through
        /// ChangeTable, keeping its sequence. Otherwise a new AGPTable is appended with TblSeq =
        /// Count + 1, so with 3 tables the new one gets 4. Null or empty names give false.
        /// </summary>
        public bool AddTable(string Name) //ew130417 to avoid adding duplicate table name of different case & report false if table is not added
        {
            if (string.IsNullOrEmpty(Name)) return false;
            else if (TableExist(Name))
            {
                SetTableItem(Name);
                return true;
            }
            else
            {
                string NewName = TableExistWithDifferentCase(Name);
                if (!string.IsNullOrEmpty(NewName))
                {
                    if (ChangeTable(NewName, Name))
                    {
                        SetTableItem(Name);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    AGPTable t = new AGPTable();
                    t.TblName = Name;
                    t.TblSeq = _Tables.Count + 1;
                    _Tables.Add(t);
                    m_CurrentTblName = t.TblName;
                    m_CurrentTblSeq = t.TblSeq;
                    return true;
                }
            }
        }
        private string TableExistWithDifferentCase(string Index) //ew130416
        {
            // Compares both sides with ToLowerInvariant, and the first match in list order wins.
            // Returns the stored spelling, or an empty string when no table matches.
            AGPTable t = _Tables.Find(Tbl => Tbl.TblName.ToLowerInvariant() == Index.ToLowerInvariant());
            if (t != null)
                return t.TblName;
            else
                return string.Empty;
        }

        /// <summary>
        /// Renames a table in place, then carries the new name into extensions, language phrases, a
        /// menu item and custom scripts, in that order. The rename is allowed when OldName exists
        /// exactly and either only the letter case changes or NewName is not already a table;
        /// identical names succeed with no changes. E.g. "Orders" to "ORDERS" passes, while
        /// "Orders" to "Customers" fails if "Customers" exists. The renamed table becomes current
        /// and keeps its sequence.
        /// </summary>
        public bool ChangeTable(string OldName, string NewName)
        {
            if (string.IsNullOrEmpty(OldName) || string.IsNullOrEmpty(NewName)) return false;
            else if (OldName == NewName) return true;
            else if (TableExist(OldName) &&
                (OldName.ToLowerInvariant() == NewName.ToLowerInvariant() || (OldName.ToLowerInvariant() != NewName.ToLowerInvariant() && !TableExist(NewName))))
            {
                // TableItem sets the cursor to the old name. The lines after it set the cursor
                // again, because that name is stale once TblName changes.
                AGPTable t = TableItem(OldName);
                t.TblName = NewName;
                m_CurrentTblName = NewName;
                m_CurrentTblSeq = t.TblSeq;

                //ew11.4 rename table in custom script & language
                common.RenameTableInExtensions(OldName, NewName);
                AGPVars.PROJ.Language.RenameTable(OldName, NewName);
                // Only a menu item whose table reference is exactly OldName is updated, and its
                // MenuUrl receives the bare new name.
                if (AGPVars.PROJ.MenuHasTable("Table", OldName))
                {
                    AGPVars.PROJ.GetMenuItemByTableName("Table", OldName).MenuUrl = NewName;
                }
                //ew11.5 rename in custom script
                AGPVars.PROJ.ChangeScript(OldName, NewName);

                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Removes one table by exact name, after clearing its language phrases and charts, and
        /// then removes its references from extensions, custom scripts and menus. Every table with
        /// TblSeq &gt;= the deleted one's is decremented, including the deleted table itself. With
        /// sequences 1,2,3,4 and table 2 deleted, the others become 1,2,3, matching their list
        /// positions after Remove. Returns List.Remove's result.
        /// </summary>
        public bool DeleteTable(string Index) //By Table Name
        {
            if (string.IsNullOrEmpty(Index)) return false;
            else if (!TableExist(Index)) return false;
            else
            {
                // After deletion the cursor still holds the removed table's name and sequence set
                // here.
                AGPTable t = TableItem(Index);
                //ew11.4 delete table phrases from language
                AGPVars.PROJ.Language.DeleteTablePhrase(t.TblName);
                t._Charts.Clear();
                int iSeq = t.TblSeq;
                foreach (AGPTable Tbl in _Tables)
                {
                    if (Tbl.TblSeq >= iSeq) Tbl.TblSeq--;
                }
                //ew11.4 remove table from scripts
                common.RemoveTableFromExtensions(Index);
                common.RemoveTableFromCustomScripts(Index);
                AGPVars.PROJ.DeleteMenuByTableName(Index);
                return _Tables.Remove(t);
            }
        }
        /// <summary>
        /// Adjusts connection arguments per database type, case-insensitively, and forwards them to
        /// LoadewDB, returning its NewProjErr code. An empty sTableName loads the whole database,
        /// "@" in both table arguments links the project, and other values load one table. A null
        /// sDbType throws here, outside any try block.
        /// </summary>
        public int LoadDb(string sDbName, string sDbType, string sPath, string sPhyPath, bool bUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding, string sTableName = "", string sProjTableName = "")
        {
            switch (sDbType.ToUpperInvariant())
            {
                case "MYSQL":
                case "ORACLE":
                case "POSTGRESQL":
                    // DBConnstr is replaced only when loading the whole database or linking the
                    // project, not when loading a single table.
                    if (string.IsNullOrEmpty(sTableName) || (sTableName == "@" && sProjTableName == "@")) DBConnstr = sConnStr;
                    // An empty SID takes the schema value, because LoadewDB uses sSID as the
                    // schema for PostgreSQL and MySQL.
                    if (string.IsNullOrEmpty(sSID) && !string.IsNullOrEmpty(sSchema)) sSID = sSchema; //sSchema2sSID
                    return LoadewDB(sHost, sDbName, sDbType, sUID, sPwd, sPort, sSID, sMethod, sUrl, sEncoding, sTableName, sProjTableName);
                // Access stores sPath in DBPath but passes sPhyPath to LoadewDB as the host.
                case "ACCESS":
                    DBPath = sPath;
                    return LoadewDB(sPhyPath, sDbName, sDbType, sUID, sPwd, sPort, sSID, sMethod, sUrl, sEncoding, sTableName, sProjTableName);
                case "SQLITE":
                    return LoadewDB(sPhyPath, sDbName, sDbType, sUID, sPwd, sPort, sSID, sMethod, sUrl, sEncoding, sTableName, sProjTableName);
                // For ODBC the connection string itself becomes the host when loading the whole
                // database or linking the project, or whenever sHost is empty.
                case "ODBC":
                    if (string.IsNullOrEmpty(sTableName) || (sTableName == "@" && sProjTableName == "@"))
                    {
                        DBConnstr = sConnStr;
                        sHost = sConnStr;
                    }
                    if (string.IsNullOrEmpty(sHost))
                    {
                        sDbType = "ODBC";
                        sHost = sConnStr;
                    }
                    return LoadewDB(sHost, sDbName, sDbType, sUID, sPwd, sPort, sSID, sMethod, sUrl, sEncoding, sTableName, sProjTableName);
                // Every other type arrives here, including names containing "MICROSOFT SQL SERVER"
                // and "CONNECTIONSTRING".
                default:
                    if (string.IsNullOrEmpty(sTableName) || (sTableName == "@" && sProjTableName == "@")) DBConnstr = sConnStr;
                    if (sDbType.ToUpperInvariant().Contains("MICROSOFT SQL SERVER"))
                    {
                        // When a non-empty host can be parsed from the connection string, that
                        // host and port replace the arguments, so they stay in step with
                        // DBConnstr.
                        string[] sHostPort = AGPVars.GetHostPortFromConnstr(sConnStr);
                        if (sHostPort.Length >= 2 && ! string.IsNullOrEmpty(sHostPort[0]))
                        {
                            if (sHostPort[0] != sHost) sHost = sHostPort[0];
                            if (sHostPort[1] != sPort) sPort = sHostPort[1];
                        } //sHostPort.Length
                    }
                    // With still no host, the load falls back to ODBC with the connection string
                    // as host.
                    if (string.IsNullOrEmpty(sHost))
                    {
                        sDbType = "ODBC";
                        sHost = sConnStr;
                    }
                    if (string.IsNullOrEmpty(sSID) && !string.IsNullOrEmpty(sSchema)) sSID = sSchema; //sSchema2sSID
                    return LoadewDB(sHost, sDbName, sDbType, sUID, sPwd, sPort, sSID, sMethod, sUrl, sEncoding, sTableName, sProjTableName);
            }

        }
        /// <summary>
        /// Same dispatch as LoadDb, but for defining a view from sCustomSQL, and it never sets
        /// DBConnstr or DBPath. ODBC always passes the connection string as host. For other types
        /// the SQL Server host and port come from the connection string only when sHost is empty,
        /// so explicit arguments are kept.
        /// </summary>
        public int LoadCustomView(string sDbName, string sDbType, string sPath, string sPhyPath, bool bDBUseServerMapPath, string sConnStr, string sSchema, string sHost, string sPort, string sUID, string sPwd, string sSID, string sMethod, string sUrl, string sEncoding, string sTableName, string sCustomSQL)
        {
            switch (sDbType.ToUpperInvariant())
            {
                case "MYSQL":
                case "ORACLE":
                case "POSTGRESQL":
                    return LoadewCustomView(sHost, sDbName, sDbType, sUID, sPwd, sPort, sSID, sMethod, sUrl, sEncoding, sTableName, sCustomSQL);
                case "ACCESS":
                    return LoadewCustomView(sPhyPath, sDbName, sDbType, sUID, sPwd, sPort, sSID, sMethod, sUrl, sEncoding, sTableName, sCustomSQL);
                case "SQLITE":
                    return LoadewCustomView(sPhyPath, sDbName, sDbType, sUID, sPwd, sPort, sSID, sMethod, sUrl, sEncoding, sTableName, sCustomSQL);
                case "ODBC":
                    return LoadewCustomView(sConnStr, sDbName, sDbType, sUID, sPwd, sPort, sSID, sMethod, sUrl, sEncoding, sTableName, sCustomSQL);
                default:
                    if (string.IsNullOrEmpty(sHost))
                    {
                        if (sDbType.ToUpperInvariant().Contains("MICROSOFT SQL SERVER"))
                        {
                            string[] sHostPort = AGPVars.GetHostPortFromConnstr(sConnStr);
                            if (sHostPort.Length >= 1) sHost = sHostPort[0];
                            if (sHostPort.Length >= 2) sPort = sHostPort[1];
                        }
                        if (string.IsNullOrEmpty(sHost))
                        {
                            sDbType = "ODBC";
                            sHost = sConnStr;
                        }
                    }
                    if (string.IsNullOrEmpty(sSID) && !string.IsNullOrEmpty(sSchema)) sSID = sSchema; //sSchema2sSID
                    return LoadewCustomView(sHost, sDbName, sDbType, sUID, sPwd, sPort, sSID, sMethod, sUrl, sEncoding, sTableName, sCustomSQL);
            }

        }
        /// <summary>
        /// Connects through AGPVars.EWSQL and reads table metadata into _Tables. The last two
        /// arguments pick the mode: whole database (sTableName empty), project link ("@","@":
        /// connect and store settings only), table link ("#","#" or a database-name/project-name
        /// pair), or, for a name without a partner, that single table. The engine is unloaded on
        /// every exit, and any exception is turned into ProjErr plus GetDB.
        /// </summary>
        public int LoadewDB(string sHost, string sDbName, string sDbType, string sUID, string sPwd, string sPort, string sSID, 
            string sMethod, string sUrl, string sEncoding, string sTableName, string sProjTableName)
        {
            bool bLoadDB = string.IsNullOrEmpty(sTableName);
            bool bProjLinked = (sTableName == "@" && sProjTableName == "@");
            bool bTableLinked = false;
            if (!bProjLinked)
            {
                if (sTableName == "#" && sProjTableName == "#") //Load Access internal Tables
                {
                    bTableLinked = true;
                }
                else if (!string.IsNullOrEmpty(sTableName) && !string.IsNullOrEmpty(sProjTableName))
                {
                    bTableLinked = true;
                    // The link list is rebuilt to hold exactly one pair, mapping the database name
                    // to the project name; the "#" case leaves existing entries in place.
                    DBLinkTableList.Clear();
                    DBLinkTableList.Add(sTableName, sProjTableName);
                }
            }

            // Dynamic mode only lists names and types, leaving tables unloaded for later. It shows
            // a status box that is closed on both the normal and the exception path.
            bool bDynamic = AGPVars.PROJ.DynamicLoadDB && bLoadDB && !bTableLinked;
            if (bDynamic)
            {
                AGPVars.STATUS.ShowStatus2(0, "Loading database schema");
                AGPVars.STATUS.DispStatus("Please wait...");
            }

            try
            {
                AGPVars.EWSQL.License = "YOUR_EWSQL_LICENSE";
                // A "CONNECTIONSTRING" type is sent to the engine as ODBC; other type names pass
                // through unchanged.
                AGPVars.EWSQL.ServerType = (sDbType.ToUpperInvariant() == "CONNECTIONSTRING" ? "ODBC" : sDbType); //ew110411
                AGPVars.EWSQL.RegPath = "Software\\" + common.ProperPathName(AGPVars.ProductName) + "\\" + AGPVars.ProductVersion + "\\Settings";
                string sSchema = string.Empty;
                // Oracle uses the database name as the schema and every other type uses the SID.
                // An empty result leaves the engine's schema untouched.
                if (sDbType.ToLowerInvariant() == "oracle")
                    sSchema = sDbName; //ew151111 database = owner at ewbizw43.dll
                else if (sDbType.ToLowerInvariant() == "postgresql")
                    sSchema = sSID;
                else //ew191015 MySQL
                    sSchema = sSID;
                if (!string.IsNullOrEmpty(sSchema)) AGPVars.EWSQL.Schema = sSchema;
                // When QuoteChr returns "NA", no quote character is passed to the engine, and the
                // stored DBQuoteS and DBQuoteE later come from the engine's DbQuote instead.
                string sSymbol = AGPVars.QuoteChr(sDbType, sMethod); //ew160816
                string sQuote = sSymbol == "NA" ? string.Empty : sSymbol;
                // An empty port becomes 0; non-numeric text throws, and the catch turns it into
                // GetDB.
                int iPort = string.IsNullOrEmpty(sPort) ? 0 : Convert.ToInt32(sPort);
                AGPVars.EWSQL.LoadDb(sHost, sDbName, sUID, sPwd, iPort, sMethod, sUrl, sEncoding, sQuote); //ew130611 new QuoteChr

                // ProjErr is overwritten with the engine's error on every call, so an earlier
                // message is cleared when the engine reports none.
                AGPVars.PROJ.ProjErr = AGPVars.EWSQL.Error;
                if (string.IsNullOrEmpty(AGPVars.PROJ.ProjErr))
                {
                    AGPVars.CurrentDBMSType = AGPVars.DBMSType(sDbType); //ew210115
                    // Connection details are stored only when loading the whole database, linking
                    // the project, or when no type is recorded yet, so loading one more table does
                    // not replace the project's connection.
                    if (bLoadDB || bProjLinked || string.IsNullOrEmpty(DBType))
                    {
                        DBName = sDbName;
                        DBType = sDbType;
                        // File-based types store the host argument as DBPhyPath and clear DBHost;
                        // server types do the opposite.
                        if (sDbType.ToLowerInvariant() == "access" || sDbType.ToLowerInvariant() == "sqlite")
                        {
                            DBHost = string.Empty;
                            DBPhyPath = sHost;
                        }
                        else
                        {
                            DBHost = sHost;
                            DBPhyPath = string.Empty;
                        }
                        DBPort = sPort;
                        DBUID = sUID;
                        DBPwd = sPwd;
                        DBSID = sSID;
                        DBConnectionMethod = sMethod;
                        DBURL = sUrl;
                        DBEncoding = sEncoding;
                        // For ODBC the DBMS name is the installed driver name found in the
                        // registry for the DSN, or empty when none matches.
                        if (sDbType.ToLowerInvariant() == "odbc")
                            DBDBMSName = GetODBCDriver(DBName);
                        else
                            DBDBMSName = sDbType;
                        DBDBMSVer = AGPVars.EWSQL.ServerVersion;
                        DBProviderName = "Example Software Co.";
                        DBProviderVer = AGPVars.ProductVersion;
                        DBSchema = sSchema;
                        if (!(sSymbol == "NA" || sSymbol == string.Empty))
                        {
                            // .NET methods
                            DBQuoteS = sSymbol;
                            // "[" pairs with "]"; any other symbol, such as a backtick or a double
                            // quote, is used at both ends.
                            DBQuoteE = sSymbol == "[" ? "]" : sSymbol;
                        }
                        else
                        {
                            // VBoy methods
                            sSymbol = AGPVars.EWSQL.DbQuote;
                            DBQuoteS = sSymbol;
                            DBQuoteE = sSymbol == "[" ? "]" : sSymbol;
                        }
                    }
                    // In project-link mode no tables are read.
                    if (!bProjLinked)
                    {
                        int iDBCount = 0;
                        int iLenCounter = 0;
                        object ewDBTable = null;
                        ewsqlx2.ewSQLTables ewDBTables = null;
                        if (bTableLinked) //only works at Access
                        {
                            // With exactly one link pair its database name is fetched; otherwise
                            // GetTable receives an empty name.
                            if (DBLinkTableList.Count == 1)
                                ewDBTable = AGPVars.EWSQL.GetTable(DBLinkTableList.ElementAt(0).Key);
                            else
                                ewDBTable = AGPVars.EWSQL.GetTable(string.Empty);
                            ewDBTables = (ewsqlx2.ewSQLTables)ewDBTable;
                            iDBCount = ewDBTables.Count;
                        }
                        else if (!string.IsNullOrEmpty(sTableName))
                        {
                            if (TableExist(sTableName))
                            {
                                // For a table already in the project with a stored schema, the
                                // engine looks it up in that schema.
                                if (!string.IsNullOrEmpty(this.TableItem(sTableName).TblSchema))
                                    AGPVars.EWSQL.Schema = this.TableItem(sTableName).TblSchema;
                            }
                            ewDBTable = AGPVars.EWSQL.GetTable(sTableName);
                            // When nothing is found, the lower-case name is tried. On success the
                            // project table is renamed to lower case and sTableName follows, so
                            // the name filter in the loop below matches the returned table.
                            if (((ewsqlx2.ewSQLTables)ewDBTable).Count == 0) //Try to Force Lower-Case Table Name
                            {
                                ewDBTable = AGPVars.EWSQL.GetTable(sTableName.ToLowerInvariant());
                                if (((ewsqlx2.ewSQLTables)ewDBTable).Count > 0)
                                {
                                    this.ChangeTable(sTableName, sTableName.ToLowerInvariant());
                                    sTableName = sTableName.ToLowerInvariant();
                                }
                            }
                            ewDBTables = (ewsqlx2.ewSQLTables)ewDBTable;
                            iDBCount = ewDBTables.Count;
                        }
                        else if (bDynamic)
                        {
                            // Dynamic mode only counts tables. ewDBTables stays null, so the loop
                            // reads names and types by index straight from the engine.
                            iDBCount = AGPVars.EWSQL.TableCount;
                        }
                        else
                        {
                            // Whole-database load without dynamic mode: every table GetTable
                            // returns is iterated with full metadata.
                            ewDBTable = AGPVars.EWSQL.GetTable(sTableName);
                            ewDBTables = (ewsqlx2.ewSQLTables)ewDBTable;
                            iDBCount = ewDBTables.Count;
                        }
                        ewsqlx2.ewSQLTable t = null;
                        for (int i = 0; i < iDBCount; i++)
                        {
                            string sTblName = string.Empty;
                            string sTblType = string.Empty;
                            if (ewDBTables == null)
                            {
                                sTblName = AGPVars.EWSQL.TableName(i);
                                sTblType = AGPVars.EWSQL.TableType(i);
                            }
                            else
                            {
                                t = (ewsqlx2.ewSQLTable)ewDBTables.Item(i);
                                sTblName = t.Name;
                                sTblType = t.TableType;
                            }
                            // In single-table mode only the entry whose name equals sTableName is
                            // processed. Entries whose type is neither TABLE nor VIEW are skipped
                            // in every mode.
                            if (bLoadDB || bTableLinked || (sTableName == sTblName))
                            {
                                if (sTblType == "TABLE" || sTblType == "VIEW")
                                {
                                    if (bTableLinked)
                                    {
                                        // TryGetValue replaces sTblName with the mapped project
                                        // name, so the table is added under that name. Database
                                        // tables missing from the link list are skipped.
                                        if (DBLinkTableList.TryGetValue(sTblName, out sTblName))
                                        {
                                            if (AddTable(sTblName))
                                            {
                                                AGPTable Tbl = TableItem(sTblName);
                                                // Linked tables are typed LINKTABLE, keep the
                                                // database's TABLE or VIEW type in LinkTableType,
                                                // and are marked not loaded before Load_ewDB reads
                                                // their metadata.
                                                Tbl.TblType = "LINKTABLE";
                                                Tbl.LinkTableType = sTblType;
                                                Tbl.TblSchema = t.Schema;
                                                Tbl.TblLoaded = false;
                                                //Load Linked Table from e.WDB
                                                Tbl.Load_ewDB(t);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (AddTable(sTblName))
                                        {
                                            // AddTable here also renames a project table whose
                                            // name differs only in case to the database's
                                            // spelling.
                                            AGPTable Tbl = TableItem(sTblName);
                                            Tbl.TblType = sTblType;
                                            if (bDynamic)
                                            {
                                                Tbl._TblGen = false;
                                                Tbl.TblLoaded = false;
                                                // With DBLoadSchema set, a separate GetTable call
                                                // for this table can still load its full metadata;
                                                // whether it runs depends on the AGPVars.PROJ.DB
                                                // lookup below.
                                                if (DBLoadSchema)
                                                {
                                                    // get current tables from cached database
                                                    bool bCachedDBExist = ! AGPVars.PROJ.DB.TableExist(sTblName);
                                                    if (! bCachedDBExist)
                                                    {
                                                        bCachedDBExist = AGPVars.PROJ.DB.TableItem(sTblName).TblLoaded;
                                                    }
                                                    if (bCachedDBExist)
                                                    {
                                                        ewsqlx2.ewSQLTables ewSchemaTables = (ewsqlx2.ewSQLTables)AGPVars.EWSQL.GetTable(sTblName);
                                                        if (ewSchemaTables.Count >= 1)
                                                        {
                                                            ewsqlx2.ewSQLTable ewSchemaTable = (ewsqlx2.ewSQLTable)ewSchemaTables.Item(0);

                                                            Tbl.TblSchema = ewSchemaTable.Schema;
                                                            //ew110412 bug Error: table name with min 10 chars, some tables are loaded and some are not loaded.
                                                            Tbl.Load_ewDB(ewSchemaTable); //ew210115 the table does not exist or ProjErr.MsgError = "This object is READ ONLY!
                                                        }

                                                    } //bCachedDBExist
                                                } //DBLoadSchema

                                            }
                                            else
                                            {
                                                // Non-dynamic loads copy the schema and full
                                                // metadata straight from the enumerated table
                                                // object.
                                                Tbl.TblSchema = t.Schema;
                                                //ew110412 bug Error: table name with min 10 chars, some tables are loaded and some are not loaded.
                                                Tbl.Load_ewDB(t); //ew210115 the table does not exist or ProjErr.MsgError = "This object is READ ONLY!

                                            } //bDynamic
                                        } //AddTable
                                    } //bTableLinked

                                    //ew211124 reset default schema for old PostgreSQL servers
                                    if (TableExist(sTblName) && TableItem(sTblName).TblLoaded)
                                    {
                                        AGPTable tbl = TableItem(sTblName);
                                        if (sDbType.ToLowerInvariant() == "postgresql")
                                        {
                                            int major = 0;
                                            string version = AGPVars.EWSQL.ServerVersion;
                                            // The version is cut to its first three characters and
                                            // parsed as an integer. A version beginning "702"
                                            // gives 702, which is below 703, so a "public" schema
                                            // is cleared. A string that does not parse leaves the
                                            // schema unchanged.
                                            if (version.Length > 3) version = version.Substring(0, 3);
                                            if (int.TryParse(version, out major)) if (major < 703)
                                            {
                                                if (tbl.TblSchema == "public") tbl.TblSchema = string.Empty; //reset default schema
                                            }
                                        }
                                    }

                                } //sTblType
                            } //bLoadDB || ...
                            iLenCounter++;
                        } //for

                    } //sProjTableName
                } //ProjErr
                AGPVars.EWSQL.UnLoadDb();
                if (bDynamic) AGPVars.STATUS.CloseStatus();
                // A non-empty ProjErr at this point gives GetDB; otherwise the result is None.
                if (!string.IsNullOrEmpty(AGPVars.PROJ.ProjErr)) return (int)AGPVars.NewProjErr.GetDB;
                return (int)AGPVars.NewProjErr.None;
            }
            catch (Exception ex)
            {
                AGPVars.EWSQL.UnLoadDb();
                if (bDynamic) AGPVars.STATUS.CloseStatus();
                AGPVars.PROJ.ProjErr = ex.Message;
                return (int)AGPVars.NewProjErr.GetDB;
            }

        }


        /// <summary>
        /// Looks up the DSN named sDbName under HKLM ODBC.INI and reads its Driver value. It then
        /// scans the ODBCINST.INI driver keys for one whose Driver value points to the same file,
        /// and returns that driver key's name, or an empty string.
        /// </summary>
        private string GetODBCDriver(string sDbName)
        {
            string sROOT_ODBC_INI = "Software\\ODBC\\ODBC.INI"; // Registry.LocalMachine (HKLM) -> ODBC Data Sources
            string sROOT_ODBCINST_INI = "Software\\ODBC\\ODBCINST.INI"; // Registry.LocalMachine (HKLM) -> ODBCINST Data Sources
            string sDbDBMSName = string.Empty;
            try
            {
                string sROOT_ODBC = sROOT_ODBC_INI;
                string sROOT_ODBCINST = sROOT_ODBCINST_INI;
                RegistryKey rkHKLM = Registry.LocalMachine;
                // Two passes: first the native keys, then the WOW6432Node copies, where 32-bit
                // drivers and DSNs are registered on 64-bit Windows. A pass whose keys are missing
                // is skipped, and a match in the second pass overwrites one from the first.
                for (int i=0; i<= 1; i++)
                {
                    if (i>0)
                    {
                        sROOT_ODBC = sROOT_ODBC.Replace("Software\\", "Software\\WOW6432Node\\");
                        sROOT_ODBCINST = sROOT_ODBCINST.Replace("Software\\", "Software\\WOW6432Node\\");
                    }
                    RegistryKey rkHKLM_ODBC = rkHKLM.OpenSubKey(sROOT_ODBC);
                    RegistryKey rkHKLM_ODBCINST = rkHKLM.OpenSubKey(sROOT_ODBCINST);
                    if (rkHKLM_ODBC == null || rkHKLM_ODBCINST == null) continue;
                    foreach (string subKeyName in rkHKLM_ODBC.GetSubKeyNames())
                    {
                        // DSN names are compared ignoring case.
                        if (sDbName.ToLowerInvariant() == subKeyName.ToLowerInvariant())
                        {
                            RegistryKey rkDsn = rkHKLM.OpenSubKey(sROOT_ODBC + "\\" + subKeyName);
                            if (rkDsn != null)
                            {
                                string sRealDriver = Convert.ToString(rkDsn.GetValue("Driver"));
                                rkDsn.Close();
                                string sRealFile = common.GetFileName(sRealDriver);
                                if (! string.IsNullOrEmpty(sRealFile))
                                {
                                    foreach (string sDriverName in rkHKLM_ODBCINST.GetSubKeyNames())
                                    {
                                        RegistryKey rkDriver = rkHKLM.OpenSubKey(sROOT_ODBCINST + "\\" + sDriverName);
                                        if (rkDriver != null)
                                        {
                                            string sDriver = Convert.ToString(rkDriver.GetValue("Driver"));
                                            rkDriver.Close();
                                            string sFile = common.GetFileName(sDriver);
                                            // Drivers are matched by comparing what
                                            // common.GetFileName returns for the two Driver
                                            // values, ignoring case. The break stops at the first
                                            // matching driver key.
                                            if (sFile.ToLowerInvariant() == sRealFile.ToLowerInvariant())
                                            {
                                                sDbDBMSName = sDriverName; // Result: MS Access Database
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    rkHKLM_ODBC.Close();
                    rkHKLM_ODBCINST.Close();

                }
                return sDbDBMSName;
            }
            catch (Exception)
            {
                return sDbDBMSName;
            }
        }
        /// <summary>
        /// Connects like LoadewDB, with the same schema and quote setup but without storing
        /// connection settings. It then creates or reuses the project table sTableName and fills it
        /// from the engine's view for sSQL. An engine error or duplicate column names delete the
        /// table entry and return GetViw or GetViwDup; an empty table name also gives GetViw. On
        /// success the table is typed CUSTOMVIEW and keeps its SQL.
        /// </summary>
        public int LoadewCustomView(string sHost, string sDbName, string sDbType, string sUID, string sPwd, string sPort, string sSID, 
            string sMethod, string sUrl, string sEncoding, string sTableName, string sSQL)
        {
            try
            {
                AGPVars.EWSQL.License = "YOUR_EWSQL_LICENSE";
                AGPVars.EWSQL.ServerType = (sDbType.ToUpperInvariant() == "CONNECTIONSTRING" ? "ODBC" : sDbType); //ew110411
                AGPVars.EWSQL.RegPath = "Software\\" + common.ProperPathName(AGPVars.ProductName) + "\\" + AGPVars.ProductVersion + "\\Settings";
                string sSchema = string.Empty;
                if (sDbType.ToLowerInvariant() == "oracle")
                    sSchema = sDbName; //ew151111 database = owner at ewbizw43.dll
                else if (sDbType.ToLowerInvariant() == "postgresql")
                    sSchema = sSID;
                else //ew191015 MySQL
                    sSchema = sSID;
                if (!string.IsNullOrEmpty(sSchema)) AGPVars.EWSQL.Schema = sSchema;
                string sSymbol = AGPVars.QuoteChr(sDbType, sMethod); //ew160816
                string sQuote = sSymbol == "NA" ? string.Empty : sSymbol;
                int iPort = string.IsNullOrEmpty(sPort) ? 0 : Convert.ToInt32(sPort);
                AGPVars.EWSQL.LoadDb(sHost, sDbName, sUID, sPwd, iPort, sMethod, sUrl, sEncoding, sQuote); //ew130611 new QuoteChr
                AGPVars.PROJ.ProjErr = AGPVars.EWSQL.Error;
                if (string.IsNullOrEmpty(AGPVars.PROJ.ProjErr))
                {
                    // AddTable also accepts an existing name, or one differing only in case, so a
                    // view can be built over an existing entry; the DeleteTable calls below then
                    // remove that entry.
                    if (AddTable(sTableName))
                    {
                        AGPTable Tbl = TableItem(sTableName);
                        Tbl.TblLoaded = true; //ew110519
                        object ewDBTable = AGPVars.EWSQL.GetView(sTableName, sSQL);
                        AGPVars.PROJ.ProjErr = AGPVars.EWSQL.Error;
                        if (!string.IsNullOrEmpty(AGPVars.PROJ.ProjErr))
                        {
                            DeleteTable(sTableName);
                            AGPVars.EWSQL.UnLoadDb(); //ew130506
                            return (int)AGPVars.NewProjErr.GetViw;
                        }
                        // Any positive return from ewCheckDuplicate counts as a duplicate, and by
                        // then its ProjErr message is already set.
                        if (ewCheckDuplicate(ewDBTable) > 0)
                        {
                            DeleteTable(sTableName);
                            AGPVars.EWSQL.UnLoadDb(); //ew130506
                            return (int)AGPVars.NewProjErr.GetViwDup;
                        }
                        Tbl.TblCustomSQL = sSQL;
                        Tbl.Load_ewDB(ewDBTable);
                        Tbl.TblType = "CUSTOMVIEW";

                        AGPVars.EWSQL.UnLoadDb();
                        return (int)AGPVars.NewProjErr.None; //ew130123
                    }
                    else
                    {
                        AGPVars.EWSQL.UnLoadDb();
                        return (int)AGPVars.NewProjErr.GetViw;

                    }
                } //ProjErr
                AGPVars.EWSQL.UnLoadDb();
                return (int)AGPVars.NewProjErr.GetViw;
            }
            catch (Exception ex)
            {
                AGPVars.EWSQL.UnLoadDb();
                AGPVars.PROJ.ProjErr = ex.Message;
                return (int)AGPVars.NewProjErr.GetDB;
            }

        }

        /// <summary>
        /// Compares each pair of column names once (j &gt; i), exactly and case-sensitively, and
        /// stops at the first repeat. With columns id, name, id the pair (0,2) matches, ProjErr
        /// names "id" and GetViw is returned; "ID" and "id" would not match. The casts throw if Tbl
        /// is not an ewSQLTable, and the caller's catch turns that into GetDB.
        /// </summary>
        private int ewCheckDuplicate(object Tbl)
        {
            ewsqlx2.ewSQLTable ewDBTable = (ewsqlx2.ewSQLTable)Tbl;
            ewsqlx2.ewSQLFields ewDBFields = (ewsqlx2.ewSQLFields)ewDBTable.Fields;
            for (int i = 0; i < ewDBFields.Count; i++)
            {
                string sFldName = ((ewsqlx2.ewSQLField)ewDBFields.Item(i)).Name;
                for (int j = i + 1; j < ewDBFields.Count; j++)
                {
                    string sOtherFldName = ((ewsqlx2.ewSQLField)ewDBFields.Item(j)).Name;
                    if (sFldName == sOtherFldName)
                    {
                        AGPVars.PROJ.ProjErr = "Columns with same field name: " + sFldName + ". " + "Please create Alias for the fields.";
                        return (int)AGPVars.NewProjErr.GetViw;
                    }
                }
            }
            return (int)AGPVars.NewProjErr.None;
        }

        #endregion
       #region "AGPDatabase Privates"
        /// <summary>
        /// Current-table cursor shared by the lookup, add and rename methods. Sequence 0 means
        /// nothing has been selected yet, which CurrentTableItem treats as 1.
        /// </summary>
        private string m_CurrentTblName = string.Empty;
        private int m_CurrentTblSeq = 0;
        private object sSQLDB = null;
        private string sSQLServer = string.Empty;
        private bool bTrustedConnection = false;
        private string sOracleSchema = string.Empty;
        private string[] arrOracleSchemaList = null;
        private string sOraServer = string.Empty;
        #endregion
        #region "AGPDatabase Constructors"
        /// <summary>
        /// Fills the settings from the registry as soon as an instance is created.
        /// </summary>
        internal AGPDatabase()
        {
            LoadDefault();
            sOracleSchema = ""; //ew121226
        }
        #endregion
        #region "AGPDatabase Destructors"
        ~AGPDatabase() { }
        #endregion
        #region "AGPDatabase Methods"
        /// <summary>
        /// Copies each value under the current user's key common.reg_Section_Settings\Database into
        /// the public property with the same name, found by reflection with the default
        /// case-sensitive match. bool, int and Int64 properties are converted, so a DWORD 0 gives
        /// false and any other number true; other properties get the raw value. Names without a
        /// property are skipped, and a failed conversion is swallowed so the remaining values still
        /// load.
        /// </summary>
        private void LoadDefault()
        {
            //Reload Default Values is neccessary 
            RegistryKey rkCU = Registry.CurrentUser; //HKEY_CURRENT_USER
            string sRegPath = common.reg_Section_Settings + "\\" + "Database";
            RegistryKey rkCU_SD = rkCU.OpenSubKey(sRegPath);
            if (rkCU_SD != null)
            {
                foreach (string sName in rkCU_SD.GetValueNames())
                {
                    object oValue = rkCU_SD.GetValue(sName);
                    RegistryValueKind tValueKind = rkCU_SD.GetValueKind(sName);
                    PropertyInfo prop = GetType().GetProperty(sName);
                    if(prop != null) //ew200429
                    try
                    {
                        if (prop.PropertyType == typeof(bool))
                            prop.SetValue(this, Convert.ToBoolean(oValue), null);
                        else if (prop.PropertyType == typeof(int))
                            prop.SetValue(this, Convert.ToInt32(oValue), null);
                        else if (prop.PropertyType == typeof(Int64))
                            prop.SetValue(this, Convert.ToInt64(oValue), null);
                        else
                            prop.SetValue(this, oValue, null); //ew220326
                    }
                    catch (Exception) { }
                }
                rkCU_SD.Close();
            }
        }
        #endregion
    }
}
