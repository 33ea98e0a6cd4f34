/*
 * Adds lookup, add, delete and renumbering operations to AGPProject for its link databases,
 * extensions, master/detail relations, custom scripts, menu items, generator controls and commits.
 * Most lookups that find an item also record it as current in a private field, and the cur*
 * properties read that field back, so callers look up or add an item before reading the current
 * one. Link databases, extensions, master/details and scripts carry a 1-based Seq that adds set to
 * count plus one and deletes shift down, while menu items are keyed by MenuId and ordered by
 * SortMenu. Failures show as return values or as text in ProjErr.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using LibGit2Sharp;

namespace DORLERO {
	public partial class AGPProject {

		// Link database
		[JsonIgnore, XmlIgnore]
		public string curLinkDBName { // Return current Link DB id
			get {
				// Resolves the sequence stored by the last LinkDBItem, LinkDBSeq or AddLinkDb
				// call, and returns empty when no link database has that sequence.
				AGPLinkDatabase LinkDB = LinkDBs.Find(Db => Db.DBSeq == m_curDBSeq);
				return (LinkDB != null) ? LinkDB.DBID : string.Empty;
			}
		}

		[JsonIgnore, XmlIgnore]
		public string curLinkDBSeq { // Return current Link DB sequence
			// Returns the stored field as text. DeleteLinkDb does not adjust it, so after a delete
			// it can name another database or none.
			get { return m_curDBSeq.ToString(); }
		}

		[JsonIgnore]
		[XmlIgnore]
		public int LinkDBCount { // Return number of Link DB
			get { return LinkDBs.Count; }
		}

		public bool LinkDBExist(string Index) { // Check if Link DB exists
			// DBID is matched exactly and case-sensitively.
			return LinkDBs.Exists(Db => Db.DBID == Index);
		}

		public AGPLinkDatabase LinkDBItem(string Index) { // Return Link DB item
			AGPLinkDatabase LinkDB = LinkDBs.Find(Db => Db.DBID == Index);
			if (LinkDB != null) {
				// A successful lookup also makes this database current for curLinkDBName and
				// curLinkDBSeq.
				m_curDBSeq = LinkDB.DBSeq;
				return LinkDB;
			} else
				return null;
		}

		public AGPLinkDatabase LinkDBSeq(int Index) { // Return Link DB item
			foreach (AGPLinkDatabase LinkDB in LinkDBs)
				if (LinkDB.DBSeq == Index) {
					m_curDBSeq = LinkDB.DBSeq;
					return LinkDB;
				}
			return null;
		}

		public void AddLinkDb(string Name) { // Add link database
			AGPLinkDatabase LinkDB = new AGPLinkDatabase();
			// A duplicate id only sets ProjErr and leaves the list and the current sequence
			// unchanged. There is no return value, so callers must read ProjErr to see whether the
			// add worked.
			if (this.LinkDBExist(Name)) {
				this.ProjErr = "database '" + Name + "' already exists!";
				return;
			}
			// Cleared so that a caller checking ProjErr after a successful add sees no leftover
			// message.
			this.ProjErr = "";
			LinkDB.DBID = Name;
			// Count plus one keeps sequences 1-based and contiguous as long as deletes renumber;
			// with two link databases, the new one gets 3.
			LinkDB.DBSeq = this.LinkDBs.Count + 1;
			m_curDBSeq = LinkDB.DBSeq;
			LinkDBs.Add(LinkDB);
		}

		public void DeleteLinkDb(string Index) { // Delete link database
			AGPLinkDatabase LinkDB = LinkDBs.Find(Db => Db.DBID == Index);
			if (LinkDB != null) {
				int iDelSeq = LinkDB.DBSeq;
				// Each database at or after the deleted one moves down by one before the removal.
				// With sequences 1, 2 and 3, deleting 2 leaves 1 and 2.
				foreach (AGPLinkDatabase DB in LinkDBs)
					if (DB.DBSeq >= iDelSeq)
						DB.DBSeq--;
				LinkDBs.Remove(LinkDB);
			}
		}

		// Extensions

		[JsonIgnore, XmlIgnore]
		public string CurrentExtensionName { // Return current extension name
			get { return m_CurrentExtName; }
		}

		[JsonIgnore, XmlIgnore]
		public int CurrentExtensionSequence { // Return current extension sequence
			get { return m_CurrentExtSeq; }
		}

		[JsonIgnore, XmlIgnore]
		public int ExtensionCount { // Return number of extensions
			get { return _Extensions.Count; }
		}

		public bool ExtensionExist(string Index) { // Check if extension exists
			// Extension names are matched exactly and case-sensitively.
			return _Extensions.Exists(Ext => Ext.Name == Index);
		}

		public AGPExtension ExtensionItem(string Index) { // Return extension item
			AGPExtension Ext = _Extensions.Find(E => E.Name == Index);
			if (Ext != null) {
				m_CurrentExtName = Ext.Name;
				m_CurrentExtSeq = Ext.Seq;
				return Ext;
			} else {
				return null;
			}
		}

		public AGPExtension ExtensionItem(int Index) { // Return extension item
			// Index is a 1-based position in the list, not Seq. An index out of range returns null
			// and leaves the current extension unchanged.
			if (Index >= 1 && Index <= _Extensions.Count) {
				AGPExtension Ext = _Extensions.ElementAt(Index - 1);
				m_CurrentExtName = Ext.Name;
				m_CurrentExtSeq = Ext.Seq;
				return Ext;
			} else {
				return null;
			}
		}

		public AGPExtension ExtensionSeq(int Index) { // Return extension item
			// Matches on the Seq field rather than on the list position.
			AGPExtension Ext = _Extensions.Find(E => E.Seq == Index);
			if (Ext != null) {
				m_CurrentExtName = Ext.Name;
				m_CurrentExtSeq = Ext.Seq;
				return Ext;
			} else {
				return null;
			}
		}

		public bool AddExtension(string Name) { // Add Extension
			if (Name == string.Empty)
				return false;
			// An existing name is not an error: that extension becomes current and the call still
			// returns true, so adding the same name twice leaves one entry.
			if (ExtensionExist(Name)) {
				AGPExtension Ext = ExtensionItem(Name);
				m_CurrentExtName = Ext.Name;
				m_CurrentExtSeq = Ext.Seq;
				return true;
			} else {
				AGPExtension Ext = new AGPExtension();
				Ext.Name = Name;
				// New extensions go at the end with Seq equal to count plus one, so the fourth
				// extension gets 4.
				Ext.Seq = _Extensions.Count + 1;
				m_CurrentExtName = Ext.Name;
				m_CurrentExtSeq = Ext.Seq;
				this._Extensions.Add(Ext);
				return true;
			}
		}

		public bool DeleteExtension(string Index) {
			// Null, empty or unknown names return false and change nothing.
			if (string.IsNullOrEmpty(Index))
				return false;
			if (!ExtensionExist(Index))
				return false;
			// ExtensionItem also makes this extension current as a side effect of the lookup.
			AGPExtension Ext = ExtensionItem(Index);
			int iDelSeq = Ext.Seq;
			// Extensions at or after the deleted sequence move down by one, which keeps the
			// sequences contiguous from 1.
			foreach (AGPExtension E in _Extensions)
				if (E.Seq >= iDelSeq)
					E.Seq--;
			// Remove returns true here, because the item was just found in the list.
			return _Extensions.Remove(Ext);
		}

		// Master Detail

		[JsonIgnore, XmlIgnore]
		public int curMasterDetailSeq { // Return current master detail sequence
			get { return m_curMdSeq; }
		}

		[JsonIgnore, XmlIgnore]
		public int MasterDetailCount { // Return number of master detail
			get { return MasterDetails.Count; }
		}

		/// <summary>
		/// The pair is ordered and compared case-sensitively, so (A, B) and (B, A) are different
		/// relations.
		/// </summary>
		public bool MasterDetailExist(string MasterTable, string DetailTable) {
			foreach (AGPMasterDetail MasterDetail in MasterDetails)
				if (MasterDetail.MasterTable == MasterTable && MasterDetail.DetailTable == DetailTable)
					return true;
			return false;
		}

		public AGPMasterDetail MasterDetailItem(string MasterTable, string DetailTable) {
			foreach (AGPMasterDetail MasterDetail in MasterDetails) {
				if (MasterDetail.MasterTable == MasterTable && MasterDetail.DetailTable == DetailTable) {
					// A found relation becomes current for curMasterDetailSeq, curMasterTable and
					// curDetailTable.
					m_curMdSeq = MasterDetail.Seq;
					return MasterDetail;
				}
			}
			return null;
		}

		public AGPMasterDetail MasterDetailSeq(int Index) {
			// Unlike MasterDetailItem, this lookup does not change the current relation.
			foreach (AGPMasterDetail MasterDetail in MasterDetails) {
				if (MasterDetail.Seq == Index)
					return MasterDetail;
			}
			return null;
		}

		[JsonIgnore, XmlIgnore]
		public string curMasterTable { // Return current master table
			get {
				// Returns empty when no relation has the current sequence.
				foreach (AGPMasterDetail MasterDetail in MasterDetails) {
					if (MasterDetail.Seq == curMasterDetailSeq)
						return MasterDetail.MasterTable;
				}
				return string.Empty;
			}
		}

		[JsonIgnore, XmlIgnore]
		public string curDetailTable { // Return current detail table
			get {
				foreach (AGPMasterDetail MasterDetail in MasterDetails) {
					if (MasterDetail.Seq == curMasterDetailSeq)
						return MasterDetail.DetailTable;
				}
				return string.Empty;
			}
		}

		public bool AddMasterDetail(string MasterTable, string DetailTable) {
			// A null or empty table name on either side is rejected.
			if (string.IsNullOrEmpty(MasterTable) || string.IsNullOrEmpty(DetailTable))
				return false;
			if (MasterDetailExist(MasterTable, DetailTable)) {
				// An existing pair becomes current and counts as success.
				AGPMasterDetail MasterDetail = MasterDetailItem(MasterTable, DetailTable);
				m_curMdSeq = MasterDetail.Seq;
				MasterDetail = null;
				return true;
			} else {
				AGPMasterDetail MasterDetail = new AGPMasterDetail();
				MasterDetail.MasterTable = MasterTable;
				MasterDetail.DetailTable = DetailTable;
				// Starts at count plus one; CheckMasterDetailSequence then resets every Seq to its
				// list position, which gives the same value when the list was already contiguous.
				MasterDetail.Seq = MasterDetailCount + 1;
				m_curMdSeq = MasterDetail.Seq;
				this.MasterDetails.Add(MasterDetail);
				CheckMasterDetailSequence();
				return true;
			}
		}

		public bool DeleteMasterDetail(string MasterTable, string DetailTable) {
			if (string.IsNullOrEmpty(MasterTable) || string.IsNullOrEmpty(DetailTable))
				return false;
			if (MasterDetailExist(MasterTable, DetailTable)) {
				AGPMasterDetail MasterDetail = MasterDetailItem(MasterTable, DetailTable);
				int iDelSeq = MasterDetail.Seq;
				foreach (AGPMasterDetail MD in MasterDetails)
					if (MD.Seq >= iDelSeq)
						MasterDetail.Seq--;
				this.MasterDetails.Remove(MasterDetail);
				// Renumbering after the removal sets each remaining relation's Seq to its 1-based
				// list position, so the sequences run from 1 to count in list order.
				CheckMasterDetailSequence();
				// Clamps the current sequence to the new count. Deleting the last of three moves
				// it from 3 to 2; deleting the only one leaves 0; deleting the first of three
				// keeps 1, which now names the former second.
				if (m_curMdSeq > MasterDetailCount)
					m_curMdSeq = MasterDetailCount;
				return true;
			} else
				return false;
		}

		public void CheckMasterDetailSequence() {
			// Rewrites Seq to the 1-based index for every relation that is out of step, so 1, 3, 4
			// become 1, 2, 3. Seq is a plain property, so this does not mark the project dirty.
			for (int i = 0; i < MasterDetailCount; i++) {
				AGPMasterDetail MasterDetail = MasterDetails[i];
				if (MasterDetail.Seq != (i + 1))
					MasterDetail.Seq = (i + 1);
			}
		}

		// Custom Scripts

		[JsonIgnore, XmlIgnore]
		public int curScriptSeq { // Return current custom script sequence
			get { return m_curScriptSeq; }
		}

		[JsonIgnore, XmlIgnore]
		public int ScriptCount { // Return number of Custom Scripts
			get { return CustomScripts.Count; }
		}

		public bool ScriptExist(string ScriptType, string CodeType, string Name, string Language, string CtrlID, string L1Key, string L2Key) {
			// Null arguments count as empty strings.
			string stype = ScriptType ?? string.Empty;
			string ctype = CodeType ?? string.Empty;
			string sname = Name ?? string.Empty;
			string slang = Language ?? string.Empty;
			string cid = string.Empty;
			string l1key = string.Empty;
			string l2key = string.Empty;
			// For a code type equal to "global" in any case, the control id and both keys are left
			// empty on both sides, so global scripts match only by type, code type, name and
			// language.
			if (ctype.ToLowerInvariant() != "global") {
				cid = CtrlID ?? string.Empty;
				l1key = L1Key ?? string.Empty;
				l2key = L2Key ?? string.Empty;
			}
			foreach (AGPCustomScript CustomScript in CustomScripts) {
				string stype2 = CustomScript.ScriptType ?? string.Empty;
				string ctype2 = CustomScript.ScriptCodeType ?? string.Empty;
				string sname2 = CustomScript.ScriptName ?? string.Empty;
				string slang2 = CustomScript.ScriptLanguage ?? string.Empty;
				string cid2 = string.Empty;
				string l1key2 = string.Empty;
				string l2key2 = string.Empty;
				if (ctype2.ToLowerInvariant() != "global") {
					cid2 = CustomScript.ScriptCtrlID ?? string.Empty;
					l1key2 = CustomScript.ScriptL1Key ?? string.Empty;
					l2key2 = CustomScript.ScriptL2Key ?? string.Empty;
				}
				// Type, code type, name, language and control id are compared case-insensitively,
				// but the two keys must match exactly.
				if (stype2.ToLowerInvariant() == stype.ToLowerInvariant() && ctype2.ToLowerInvariant() == ctype.ToLowerInvariant() && sname2.ToLowerInvariant() == sname.ToLowerInvariant() && slang2.ToLowerInvariant() == slang.ToLowerInvariant() && cid2.ToLowerInvariant() == cid.ToLowerInvariant() && l1key2 == l1key && l2key2 == l2key)
					return true;
				else { // Skip language check
					// A template query with an empty name and control id also matches any template
					// script with the same code type and keys, whatever its name and language.
					if (stype.ToLowerInvariant() == "template" && sname == string.Empty && cid == string.Empty) {
						if (stype2.ToLowerInvariant() == stype.ToLowerInvariant() && ctype2.ToLowerInvariant() == ctype.ToLowerInvariant() && l1key2 == l1key && l2key2 == l2key)
							return true;
					}
				}
			}
			return false;
		}

		public AGPCustomScript ScriptItem(string ScriptType, string CodeType, string Name, string Language, string CtrlID, string L1Key, string L2Key) {
			// Uses the same normalization and strict match as ScriptExist but without the template
			// fallback, so for that query ScriptExist can return true while this returns null.
			string stype = ScriptType ?? string.Empty;
			string ctype = CodeType ?? string.Empty;
			string sname = Name ?? string.Empty;
			string slang = Language ?? string.Empty;
			string cid = string.Empty;
			string l1key = string.Empty;
			string l2key = string.Empty;
			if (ctype.ToLowerInvariant() != "global") {
				cid = CtrlID ?? string.Empty;
				l1key = L1Key ?? string.Empty;
				l2key = L2Key ?? string.Empty;
			}
			foreach (AGPCustomScript CustomScript in CustomScripts) {
				string stype2 = CustomScript.ScriptType ?? string.Empty;
				string ctype2 = CustomScript.ScriptCodeType ?? string.Empty;
				string sname2 = CustomScript.ScriptName ?? string.Empty;
				string slang2 = CustomScript.ScriptLanguage ?? string.Empty;
				string cid2 = string.Empty;
				string l1key2 = string.Empty;
				string l2key2 = string.Empty;
				if (ctype2.ToLowerInvariant() != "global") {
					cid2 = CustomScript.ScriptCtrlID ?? string.Empty;
					l1key2 = CustomScript.ScriptL1Key ?? string.Empty;
					l2key2 = CustomScript.ScriptL2Key ?? string.Empty;
				}
				if (stype2.ToLowerInvariant() == stype.ToLowerInvariant() && ctype2.ToLowerInvariant() == ctype.ToLowerInvariant() && sname2.ToLowerInvariant() == sname.ToLowerInvariant() && slang2.ToLowerInvariant() == slang.ToLowerInvariant() && cid2.ToLowerInvariant() == cid.ToLowerInvariant() && l1key2 == l1key && l2key2 == l2key) {
					// A found script becomes current for curScriptSeq.
					m_curScriptSeq = CustomScript.Seq;
					return CustomScript;
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike ScriptItem, this lookup does not change the current script.
		/// </summary>
		public AGPCustomScript ScriptSeq(int Index) {
			foreach (AGPCustomScript CustomScript in CustomScripts) {
				if (CustomScript.Seq == Index)
					return CustomScript;
			}
			return null;
		}

		public bool AddScript(string ScriptType, string CodeType, string Name, string Language, string CtrlID, string L1Key, string L2Key) {
			string stype = ScriptType ?? string.Empty;
			string ctype = CodeType ?? string.Empty;
			string sname = Name ?? string.Empty;
			string slang = Language ?? string.Empty;
			// The control id and keys are stored even for a global code type; the lookups ignore
			// them for global scripts, but the new script keeps them.
			string cid = CtrlID ?? string.Empty;
			string l1key = L1Key ?? string.Empty;
			string l2key = L2Key ?? string.Empty;
			// Type, code type, name and language must all be non-empty.
			if (stype == string.Empty || ctype == string.Empty || sname == string.Empty || slang == string.Empty)
				return false;
			if (ScriptExist(stype, ctype, sname, slang, cid, l1key, l2key)) {
				// The name is non-empty here, so ScriptExist's template fallback cannot apply, and
				// ScriptItem finds the same script that ScriptExist matched.
				m_curScriptSeq = ScriptItem(stype, ctype, sname, slang, cid, l1key, l2key).Seq;
				return true;
			} else {
				AGPCustomScript CustomScript = new AGPCustomScript();
				CustomScript.ScriptType = stype;
				CustomScript.ScriptCodeType = ctype;
				CustomScript.ScriptName = sname;
				CustomScript.ScriptLanguage = slang;
				CustomScript.ScriptCtrlID = cid;
				CustomScript.ScriptL1Key = l1key;
				CustomScript.ScriptL2Key = l2key;
				// New scripts go at the end with Seq equal to count plus one.
				CustomScript.Seq = ScriptCount + 1;
				this.CustomScripts.Add(CustomScript);
				return true;
			}
		}

		public bool ChangeScript(string OldName, string NewName) {
			if (string.IsNullOrEmpty(OldName) || string.IsNullOrEmpty(NewName))
				return false;
			// Renames by L1Key only: every script whose first-level key equals OldName exactly
			// gets NewName, and the result is true even when nothing matched.
			foreach (AGPCustomScript CustomScript in CustomScripts) {
				if (CustomScript.ScriptL1Key == OldName)
					CustomScript.ScriptL1Key = NewName;
			}
			return true;
		}

		public bool DeleteScript(string ScriptType, string CodeType, string Name, string Language, string CtrlID, string L1Key, string L2Key) {
			string stype = ScriptType ?? string.Empty;
			string ctype = CodeType ?? string.Empty;
			string sname = Name ?? string.Empty;
			string slang = Language ?? string.Empty;
			string cid = CtrlID ?? string.Empty;
			string l1key = L1Key ?? string.Empty;
			string l2key = L2Key ?? string.Empty;
			if (stype == string.Empty || ctype == string.Empty || sname == string.Empty || slang == string.Empty)
				return false;
			if (ScriptExist(stype, ctype, sname, slang, cid, l1key, l2key)) {
				AGPCustomScript CustomScript = ScriptItem(stype, ctype, sname, slang, cid, l1key, l2key);
				int iDelSeq = CustomScript.Seq;
				// Scripts at or after the deleted sequence move down by one, which keeps the
				// sequences contiguous.
				foreach (AGPCustomScript Script in CustomScripts)
					if (Script.Seq >= iDelSeq)
						Script.Seq--;
				this.CustomScripts.Remove(CustomScript);
				// Set explicitly, because removing an item from the list goes through no setter
				// that would set the flag.
				AGPVars.IsDirty = true;
				return true;
			} else
				return false;
		} // Menu...

		[JsonIgnore, XmlIgnore]
		public int MenuCount { // Return number of menu items
			get { return _Menus.Count; }
		}

		[XmlIgnore]
		private int MaxMenuId { // Return max id from menu items
			get {
				// Starts at 0, so an empty menu list yields 0 and the first generated id is 1; ids
				// 2, 7 and 5 yield 7.
				int Id = 0;
				foreach (AGPMenu Menu in _Menus) {
					if (Menu.MenuId > Id)
						Id = Menu.MenuId;
				}
				return Id;
			}
		}

		public AGPMenu MenuItem(int Id) { // Get menu item by Id
			// Id is a 1-based list position here, not MenuId; GetMenuItemById looks items up by
			// MenuId.
			if (Id >= 1 && Id <= _Menus.Count)
				return _Menus.ElementAt(Id - 1);
			else
				return null;
		}

		public bool MenuHasId(int Id) { // Check if Id exists
			return _Menus.Exists(Menu => Menu.MenuId == Id);
		}

		public AGPMenu GetMenuItemById(int Id) { // Get menu item by id
			return _Menus.Find(Menu => Menu.MenuId == Id);
		}

		public bool MenuHasTable(string MenuType, string Name){ // Returns if a table has been added to the list
			// Custom-URL items never count, so several of them may share a URL. Type and URL are
			// compared exactly.
			return _Menus.Exists(Menu=>Menu.MenuType==MenuType && Menu.MenuUrl == Name && !Menu.MenuCustomUrl);
		}

		public AGPMenu GetMenuItemByTableName(string MenuType, string Name){ // Get menu item by Name
			return _Menus.Find(Menu=>Menu.MenuType==MenuType && Menu.MenuUrl == Name && !Menu.MenuCustomUrl);
		}

		public bool AddMenu(int MenuId = -1,
							string MenuText="",
							int MenuParentId=-1,
							bool MenuGroup=false,
							string MenuSource = "",
							string MenuExtUrl="",
							int MenuAnonymous=0,
							string MenuSecurity="",
							string MenuUrl="",
							string MenuType="",
							bool MenuCustomUrl=false,
							int MenuLevel=0,
							bool MenuShow=true,
							int MenuDisplayOrder=-1,
							string MenuIconClass="") { // Add Menu
			// Table and chart items need a MenuUrl and must not repeat an existing type/url pair,
			// while custom-URL items skip both checks.
			if(!MenuCustomUrl){
				if(string.IsNullOrEmpty(MenuUrl)) return false;
				if(MenuHasTable(MenuType, MenuUrl)) return false;
			}
			int Id=0;
			// A requested id of -1 or below, or one already in use, is replaced by the maximum id
			// plus one. With ids 1, 2 and 5, a request for 2 or -1 yields 6, while an unused 0 is
			// kept.
			if(MenuId <= -1 || MenuHasId(MenuId)){
				Id = MaxMenuId + 1;
			}else{
				Id = MenuId;
			}
			AGPMenu Menu = new AGPMenu();
			Menu.MenuId = Id;
			Menu.MenuText = MenuText;
			Menu.MenuParentId = MenuParentId;
			Menu.MenuGroup = MenuGroup;
			Menu.MenuSource = MenuSource;
			Menu.MenuExtUrl = MenuExtUrl;
			Menu.MenuAnonymous = MenuAnonymous;
			Menu.MenuSecurity = MenuSecurity;
			Menu.MenuUrl = MenuUrl;
			Menu.MenuType = MenuType;
			Menu.MenuCustomUrl = MenuCustomUrl;
			Menu.MenuLevel = MenuLevel;
			Menu.MenuShow = MenuShow;
			Menu.MenuDisplayOrder = MenuDisplayOrder;
			Menu.MenuIconClass = MenuIconClass;
			// The item is added at the end, and the setters above have already marked the project
			// dirty; the list order changes only when SortMenu rebuilds it.
			_Menus.Add(Menu);
			return true;
		}


		public bool ChangeMenu(int MenuId,
						string MenuText,
						int MenuParentId,
						bool MenuGroup,
						string MenuSource,
						string MenuExtUrl,
						int MenuAnonymous,
						string MenuSecurity,
						string MenuUrl,
						string MenuType,
						bool MenuCustomUrl,
						int MenuLevel,
						bool MenuShow,
						int MenuDisplayOrder,
						string MenuIconClass) {
			if(!MenuCustomUrl && string.IsNullOrEmpty(MenuUrl)) return false;
			AGPMenu m = GetMenuItemById(MenuId);
			if(m == null) return false;
			// The custom-URL flag must stay as it is; a call that tries to flip it returns false
			// before any field changes.
			if(MenuCustomUrl != m.MenuCustomUrl) return false; // Not allow to change MenuCustomUrl prop
			if( !m.MenuCustomUrl ){
				// A non-custom item may keep its own type/url pair but may not take one that a
				// different item holds.
				AGPMenu mt = GetMenuItemByTableName(MenuType, MenuUrl);
				if( mt != null && mt.MenuId != MenuId ) return false;
			}
			m.MenuText=MenuText;
			m.MenuParentId=MenuParentId;
			m.MenuGroup=MenuGroup;
			m.MenuSource=MenuSource;
			m.MenuExtUrl=MenuExtUrl;
			m.MenuAnonymous=MenuAnonymous;
			m.MenuSecurity=MenuSecurity;
			m.MenuUrl=MenuUrl;
			m.MenuType=MenuType;
			m.MenuCustomUrl=MenuCustomUrl;
			m.MenuLevel=MenuLevel;
			m.MenuShow=MenuShow;
			m.MenuDisplayOrder=MenuDisplayOrder;
			m.MenuIconClass=MenuIconClass;
			return true;
		}

		public bool DeleteMenu(int Id) { // Delete Menu by id
			AGPMenu Menu = GetMenuItemById(Id);
			if (Menu == null)
				return false;
			// Removes the item and its phrases in every language, then makes its direct children
			// top level (-1); grandchildren keep their parents.
			int DelParentId = Menu.MenuId;
			if (_Menus.Remove(Menu)) {
				AGPVars.PROJ.Language.DeleteMenuPhrase(DelParentId); // Delete language phrase
				foreach (AGPMenu m in _Menus) {
					if (m.MenuParentId == DelParentId)
						m.MenuParentId = -1;
				}
				return true;
			} else {
				return false;
			}
		}

		public bool DeleteMenuByTableName(string TableName) {
			// Only non-custom items of type exactly "Table" are deleted, so chart items stay.
			// FindAll returns a separate list, so DeleteMenu can remove items from _Menus during
			// the loop.
			List<AGPMenu> Menus = _Menus.FindAll(m=>!m.MenuCustomUrl && m.MenuUrl==TableName && m.MenuType=="Table");
			if (Menus.Count == 0) return false;
			foreach(AGPMenu Menu in Menus) DeleteMenu(Menu.MenuId);
			return true;
		}

		public void SortMenu() {
		// Sort order in non-recursive algorithm as below:
		// Begin by looking at Menus with MenuParentId == -1.
		// Sort them by MenuDisplayOrder in reverse order
		// Push them to the stack
		// While stack is not empty
		//   Pop a menu
		//   For all Menus with MenuParentId == current menu, sort them by MenuDisplayOrder in reverse order
		//   Push them to the stack
		//   Add the current menu to the sorted list
		// You will get a list in ready-to-output order

			Stack<AGPMenu> stacktemp = new Stack<AGPMenu>();

			// Process Menus with MenuParentId == -1
			foreach (AGPMenu menu in _Menus.Where(x => x.MenuParentId == -1).OrderBy(y => y.MenuDisplayOrder).Reverse())
				stacktemp.Push(menu);

			List<AGPMenu> sortedMenus = new List<AGPMenu>();
			// Pushing the reversed order makes the lowest display order pop first, so this is a
			// pre-order walk. Roots A (order 1) and B (order 0), with C under B, give B, C, A.
			// Siblings with equal orders keep their list order, and only items reachable from a -1
			// root go into the new list.
			while (stacktemp.Any()) {
				AGPMenu currentMenu = stacktemp.Pop();
				foreach(AGPMenu menu in _Menus.Where(x => x.MenuParentId == currentMenu.MenuId).OrderBy(y => y.MenuDisplayOrder).Reverse())
					stacktemp.Push(menu);
				sortedMenus.Add(currentMenu);
			}
			// Swaps in the new list of the same objects. No property setter runs, so sorting does
			// not set IsDirty.
			_Menus = sortedMenus;
		}

		// Custom controls ...

		[JsonIgnore, XmlIgnore]
		internal int ControlCount { // Return number of controls
			get { return Controls.Count; }
		}

		internal bool ControlExist(AGPControl Ctrl) { // Check if control exists
			// A control is identified by CtrlID plus CtrlTagExt, both compared exactly. CtrlType
			// is not part of this check, although DeleteControl also matches on it.
			return Controls.Find(c => c.CtrlID == Ctrl.CtrlID && c.CtrlTagExt == Ctrl.CtrlTagExt) != null;
		}

		internal AGPControl CurrentControl() { // Return current control item
			// m_CurrentControlIndex is the 1-based position that ControlItem sets; a position out
			// of range yields null.
			if (m_CurrentControlIndex >= 1 && m_CurrentControlIndex <= ControlCount)
				return Controls.ElementAt(m_CurrentControlIndex - 1);
			else
				return null;
		}

		internal AGPControl ControlItem(object Index) {  // Return control item
			// A string finds the first control with that CtrlID, and a short or int is a 1-based
			// position. Any other type, such as long, returns null and leaves the current index
			// unchanged.
			if (Index is string) { // Find the first occurrence
				int i = Controls.FindIndex(c => c.CtrlID == (string)Index);
				if (i >= 0) {
					m_CurrentControlIndex = i+1;
					return Controls.ElementAt(i);
				}
			} else if (Index is short || Index is int) {
				int iIndex = Convert.ToInt32(Index);
				if (iIndex >= 1 && iIndex <= ControlCount) {
					m_CurrentControlIndex = iIndex;
					return Controls.ElementAt(iIndex - 1);
				}
			}
			return null;
		}

		internal bool LoadControls(string Filename, ref List<AGPControl> Ctrls, ref Dictionary<string, string> MetaData, bool Validate = true) {
			// Fills the caller's Ctrls and MetaData in place and returns false with ProjErr set on
			// failure. A failed root check leaves both unchanged, but an exception while the
			// controls load can leave them partly filled.
			XmlDocument XML = new XmlDocument();
			// With no resolver, external DTDs or entities named in the file are not fetched.
			XML.XmlResolver = null;
			try {
				XML.Load(Filename);
				XmlNode Root = XML.DocumentElement;

				// Validate file version information
				if (Validate) {
					string RootName = Root.Name;
					// Only the first ProductName.Length characters of the root name are compared,
					// case-insensitively, so a root that starts with the product name and adds a
					// suffix passes, and a shorter root fails.
					if (RootName.Length > AGPVars.ProductName.Length)
						RootName = RootName.Substring(0, AGPVars.ProductName.Length);
					if (RootName.ToLowerInvariant() != AGPVars.ProductName.ToLowerInvariant()) {
						ProjErr = "Incorrect control file (root name = " + RootName + ") found. Please check if you are using the correct template file.";
						return false;
					}
				}

				// The four fixed keys are added right after Clear, so Add cannot hit a duplicate
				// key.
				MetaData.Clear();
				MetaData.Add("date", common.GetNodeAtt(Root, "date"));
				MetaData.Add("version", common.GetNodeAtt(Root, "version"));
				MetaData.Add("desc", common.GetNodeAtt(Root, "desc"));
				MetaData.Add("author", common.GetNodeAtt(Root, "author"));

				// Get controls
				XmlNodeList xnl = XML.DocumentElement.SelectNodes("control");
				// Ctrls is cleared only after the file has loaded and passed validation.
				Ctrls.Clear();
				foreach (XmlNode n in xnl) {
					AGPControl c = new AGPControl();
					c.Load(n);
					Ctrls.Add(c);
				}
			} catch (Exception ex) {
				ProjErr = "Load control file failed. Error: " + ex.Message;
				return false;
			}
			return true;
		}

		internal bool AddControl(AGPControl Ctrl) {
			if (ControlExist(Ctrl))
				return false;
			else {
				// Builds a new control from Ctrl's listed properties instead of adding Ctrl
				// itself.
				AGPControl c = new AGPControl(); // Create new control object
				c.CtrlID = Ctrl.CtrlID;
				c.CtrlType = Ctrl.CtrlType;
				c.CtrlIFiles = Ctrl.CtrlIFiles;
				c.CtrlIFolder = Ctrl.CtrlIFolder;
				c.CtrlOFile = Ctrl.CtrlOFile;
				c.CtrlOFileCompat = Ctrl.CtrlOFileCompat;
				c.CtrlOFolderCompat = Ctrl.CtrlOFolderCompat;
				c.CtrlOExt = Ctrl.CtrlOExt;
				c.CtrlOFolder = Ctrl.CtrlOFolder;
				c.CtrlOFolderID = Ctrl.CtrlOFolderID;
				c.CtrlCond = Ctrl.CtrlCond;
				c.CtrlTagExt = Ctrl.CtrlTagExt;
				c.CtrlParm = Ctrl.CtrlParm;
				c.CtrlSpace = Ctrl.CtrlSpace;
				c.CtrlExt = Ctrl.CtrlExt;
				c.CtrlAction = Ctrl.CtrlAction;
				c.CtrlOverwrite = Ctrl.CtrlOverwrite;
				for (int i=1; i <= Ctrl.SessionCount; i++) {
					// Sessions are 1-based. Each session of Ctrl gets its SessExt overwritten with
					// Ctrl.CtrlExt before it is added, so the control passed in is modified as
					// well.
					Ctrl.SessionItem(i).SessExt = Ctrl.CtrlExt; // Sync to master extension
					c.AddSession(Ctrl.SessionItem(i), "", "");
				}
				Controls.Add(c);
				return true;
			}
		}

		internal bool DeleteControl(AGPControl Ctrl) { // Delete control
			// CtrlID, CtrlType and CtrlTagExt must all be equal, and only the first match is
			// removed.
			AGPControl Match = Controls.Find(c => c.CtrlID == Ctrl.CtrlID && c.CtrlType == Ctrl.CtrlType && c.CtrlTagExt == Ctrl.CtrlTagExt);
			if (Match != null) {
				Controls.Remove(Match);
				return true;
			} else
				return false;
		}

		// Commit

		[JsonIgnore, XmlIgnore]
		public int CommitCount { // Return no. of commit items
			get { return _ProjectCommits.Count; }
		}

		public AGProjectCommit CommitItem(int Index) { // Get commit item by Id
			// Index is 1-based, and an index out of range returns null.
			if (Index >= 1 && Index <= CommitCount)
				return _ProjectCommits.ElementAt(Index - 1);
			else
				return null;
		}

	}
}
