/*
 * Exposes the current project's table collection by forwarding every member to AGPVars.PROJ.DB. It
 * keeps no state of its own, so each call reflects whichever project is loaded at that moment.
 * AGPVars.PROJ and its DB must be set before any member is used.
 */
#pragma warning disable 1574, 1587

using System;
using System.Data.Common;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.Cryptography;
using LibGit2Sharp;

namespace DORLERO
{
    /// <summary>
    /// DefaultMember names Item as the default member, so late-bound callers can index the object
    /// directly with a table name.
    /// </summary>
    [DefaultMember("Item")]
    public class AGPTables
    {
        public string curName { get { return AGPVars.PROJ.DB.CurrentTableName; } }
        public int curSeq { get { return AGPVars.PROJ.DB.CurrentTableSequence; } }
        public bool Add(string Name) { return AGPVars.PROJ.DB.AddTable(Name); }
        public bool Change(string OldName, string NewName) { return AGPVars.PROJ.DB.ChangeTable(OldName, NewName); }
        public int Count() { return AGPVars.PROJ.DB.TableCount; }
        public bool Delete(string Index) { return AGPVars.PROJ.DB.DeleteTable(Index); }
        public bool TableExist(object Index) { return AGPVars.PROJ.DB.TableExist(Index); }
        public AGPTable Item(string Index) { return AGPVars.PROJ.DB.TableItem(Index); }
        public AGPTable Seq(int Index) { return AGPVars.PROJ.DB.TableSeq(Index); }
        public void SetItem(string Index) { AGPVars.PROJ.DB.SetTableItem(Index); }
        public void SetItem(int Index) { AGPVars.PROJ.DB.SetTableItem(Index); }
        public void SetSeq(int Index) { AGPVars.PROJ.DB.SetTableSeq(Index); }
        /// <summary>
        /// The internal constructor means only code in this assembly can create instances.
        /// </summary>
        internal AGPTables() { }
        public enum DBMSTypeEnum
        {
            dbmsOther = 0, // ODBC, connection strings and others
            dbmsAccess = 1,
            dbmsMsSql = 2,
            dbmsMySql = 3,
            dbmsPostgreSql = 4,
            dbmsOracle = 5,
            dbmsSqlite = 6
        }
    }
}
