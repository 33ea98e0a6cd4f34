/*
 * Keeps extension settings for the project, database, tables, fields and charts, and provides
 * template helpers for the report generator. AGPExtProj owns one AGPExtDb, which owns AGPExtTable
 * items that each own chart and field items. Every level keeps a Properties list that
 * XmlSerializer writes as JSON inside a CDATA element, and renaming any item sets AGPVars.IsDirty.
 * AGPFileCache cuts template files into named sessions, which AGPParser.GetSession fetches and
 * expands. Parse splits template text into blocks that callers walk by a 1-based BlockID, and
 * AGPFilter loads AGPVars.PROJ.Filters from the registry.
 */
using System;
using System.IO;
using LibGit2Sharp;
using AGPExtension;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.Win32;

namespace DORLERO
{
	/// <summary>
	/// Extension object for Chart
	/// </summary>
	[Serializable]
	public class AGPExtChart
	{
		/// <summary>
		/// Backing store for the chart name, which AGPExtTable's chart lookups use as the key.
		/// </summary>
		private string _ChartName;
		[System.Xml.Serialization.XmlAttribute("ChartName")]
		public string ChartName
		{
			get { return _ChartName; }
			// Every assignment marks the project as changed, including the one XmlSerializer makes
			// while loading the attribute and those made by AddChart and ChangeChart.
			set
			{
				AGPVars.IsDirty = true;
				_ChartName = value;
			}
		}

		/// <summary>
		/// XML-only bridge for Properties: the getter turns the list into JSON and wraps it in a
		/// CDATA node, using a throwaway XmlDocument because a CDATA node needs an owner document.
		/// The setter parses that JSON and replaces the whole list. JsonIgnore keeps this out of
		/// JSON output, where Properties itself appears.
		/// </summary>
		[JsonIgnore]
		[XmlElement("Properties")]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public System.Xml.XmlCDataSection Properties_Serialized
		{
			get
			{
				System.Xml.XmlDocument root = new System.Xml.XmlDocument();
				return root.CreateCDataSection(Newtonsoft.Json.JsonConvert.SerializeObject(this.Properties));
			}
			set
			{
				this.Properties = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AGExtProperty>>(value.Value);
			}
		}

		/// <summary>
		/// The live property list; XmlIgnore keeps it out of the XML, so it reaches XML only as
		/// JSON through Properties_Serialized.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public List<AGExtProperty> Properties = new List<AGExtProperty>();

		//ExtProperties instance
		internal AGExtProperties ExtProperties = new AGExtProperties();
	}

	/// <summary>
	/// Extension object for Database
	/// </summary>
	[Serializable]
	public class AGPExtDb
	{
		/// <summary>
		/// Same JSON-in-CDATA bridge as on AGPExtChart, here for database-level properties.
		/// </summary>
		[JsonIgnore]
		[XmlElement("Properties")]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public System.Xml.XmlCDataSection Properties_Serialized
		{
			get
			{
				System.Xml.XmlDocument root = new System.Xml.XmlDocument();
				return root.CreateCDataSection(Newtonsoft.Json.JsonConvert.SerializeObject(this.Properties));
			}
			set
			{
				this.Properties = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AGExtProperty>>(value.Value);
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public List<AGExtProperty> Properties = new List<AGExtProperty>();

		/// <summary>
		/// Written as repeated ExtTable elements in XML and as Tables in JSON; names are kept
		/// unique only by the check in AddTable.
		/// </summary>
		[JsonProperty(PropertyName = "Tables")]
		[XmlElement("ExtTable")]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public List<AGPExtTable> _Tables = new List<AGPExtTable>();

		//ExtProperties instance
		internal AGExtProperties ExtProperties = new AGExtProperties();

		#region "Methods"
		/// <summary>
		/// Derived from _Tables, so it is excluded from both XML and JSON.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		[JsonIgnore]
		/// <summary>
		/// Returns how many table extensions this project has
		/// </summary>
		/// <value></value>
		/// <returns>Returns how many table extensions this project has</returns>
		public int TableCount
		{
			get { return _Tables.Count; }
		}
		/// <summary>
		/// Returns true/false if table extension already exists
		/// </summary>
		/// <param name="Index">table name</param>
		/// <returns>Returns true/false if table extension already exists</returns>
		public bool TableExist(string Index)
		{
			// Exact, case-sensitive match on TblName; a null Index matches only entries whose
			// TblName is null.
			return _Tables.Exists(t => t.TblName == Index);
		}
		/// <summary>
		/// Returns table extension item given name
		/// </summary>
		/// <param name="Index">table name</param>
		/// <returns>Returns table extension item given name</returns>
		public AGPExtTable TableItem(string Index)
		{
			// Returns the first table whose name matches, or null when none does.
			return _Tables.Find(t => t.TblName == Index);
		}
		/// <summary>
		/// Add table extension
		/// </summary>
		/// <param name="Index">table name</param>
		/// <returns>Returns true/false if successfully added</returns>
		public bool AddTable(string Index)
		{
			//Add table extension if it does not exist
			if (!this.TableExist(Index))
			{
				// The name setter raises IsDirty, so adding a table marks the project as changed.
				AGPExtTable NewTable = new AGPExtTable();
				NewTable.TblName = Index;
				this._Tables.Add(NewTable);
			}
			// True is returned whether or not a new entry was made, so callers cannot tell the two
			// cases apart.
			return true;
		}
		/// <summary>
		/// Change table extension name
		/// </summary>
		/// <param name="OldName">old table name</param>
		/// <param name="NewName">new table name</param>
		/// <returns>Returns true/false if successfully changed</returns>
		public bool ChangeTable(string OldName, string NewName)
		{
			// Null or empty names are refused before any lookup.
			if (string.IsNullOrEmpty(OldName) || string.IsNullOrEmpty(NewName)) { return false; }

			// Renaming to the same name counts as success without touching the item, so IsDirty is
			// not set.
			if (OldName == NewName) { return true; }

			//Change table extension if it exists
			if (this.TableExist(OldName))
			{
				// Renames the first match in place, so its properties, fields and charts stay
				// attached under the new name.
				this.TableItem(OldName).TblName = NewName;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Delete table extension
		/// </summary>
		/// <param name="Index">table name</param>
		/// <returns>Returns true/false if successfully deleted</returns>
		public bool DeleteTable(string Index)
		{
			// Deletion needs a non-empty name that exists; Remove then drops the first matching
			// entry and its result is returned.
			if (string.IsNullOrEmpty(Index)) { return false; }
			// Check for existence
			if (!this.TableExist(Index)) { return false; }
			// Return if successfully deleted
			return this._Tables.Remove(this.TableItem(Index));
		}
		#endregion
	}

	/// <summary>
	/// Extension object for Field
	/// </summary>
	[Serializable]
	public class AGPExtField
	{
		private string _FldName;
		[System.Xml.Serialization.XmlAttribute("FldName")]
		public string FldName
		{
			get { return _FldName; }
			set
			{
				// Same dirty-marking setter as on AGPExtChart; the field name is the key for
				// AGPExtTable's field lookups.
				AGPVars.IsDirty = true;
				_FldName = value;
			}
		}

		/// <summary>
		/// JSON-in-CDATA bridge for the field's properties, working as on AGPExtChart.
		/// </summary>
		[JsonIgnore]
		[XmlElement("Properties")]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public System.Xml.XmlCDataSection Properties_Serialized
		{
			get
			{
				System.Xml.XmlDocument root = new System.Xml.XmlDocument();
				return root.CreateCDataSection(Newtonsoft.Json.JsonConvert.SerializeObject(this.Properties));
			}
			set
			{
				this.Properties = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AGExtProperty>>(value.Value);
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public List<AGExtProperty> Properties = new List<AGExtProperty>();

		//ExtProperties instance
		internal AGExtProperties ExtProperties = new AGExtProperties();
	}

	/// <summary>
	/// Extension object for Project
	/// </summary>
	[Serializable]
	public class AGPExtProj
	{
		/// <summary>
		/// Project-level properties, written to XML as JSON inside CDATA like the other extension
		/// levels.
		/// </summary>
		[JsonIgnore]
		[XmlElement("Properties")]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public System.Xml.XmlCDataSection Properties_Serialized
		{
			get
			{
				System.Xml.XmlDocument root = new System.Xml.XmlDocument();
				return root.CreateCDataSection(Newtonsoft.Json.JsonConvert.SerializeObject(this.Properties));
			}
			set
			{
				this.Properties = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AGExtProperty>>(value.Value);
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public List<AGExtProperty> Properties = new List<AGExtProperty>();

		//database Extensions
		[System.Xml.Serialization.XmlElement("ExtDatabase")]
		public AGPExtDb DB = new AGPExtDb();

		//ExtProperties instance
		internal AGExtProperties ExtProperties = new AGExtProperties();
	}

	/// <summary>
	/// Extension object for Table
	/// </summary>
	[Serializable]
	public class AGPExtTable
	{
		private string _TblName;
		[System.Xml.Serialization.XmlAttribute("TblName")]
		public string TblName
		{
			get { return _TblName; }
			set
			{
				// The table name is the key used by AGPExtDb; setting it through ChangeTable,
				// AddTable or deserialization marks the project as changed.
				AGPVars.IsDirty = true;
				_TblName = value;
			}
		}

		/// <summary>
		/// JSON-in-CDATA bridge for the table's own properties.
		/// </summary>
		[JsonIgnore]
		[XmlElement("Properties")]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public System.Xml.XmlCDataSection Properties_Serialized
		{
			get
			{
				System.Xml.XmlDocument root = new System.Xml.XmlDocument();
				return root.CreateCDataSection(Newtonsoft.Json.JsonConvert.SerializeObject(this.Properties));
			}
			set
			{
				this.Properties = Newtonsoft.Json.JsonConvert.DeserializeObject<List<AGExtProperty>>(value.Value);
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public List<AGExtProperty> Properties = new List<AGExtProperty>();

		/// <summary>
		/// Charts and fields nest inside the table element as ExtChart and ExtField items, and
		/// appear as Charts and Fields in JSON.
		/// </summary>
		[JsonProperty(PropertyName = "Charts")]
		[XmlElement("ExtChart")]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public List<AGPExtChart> _Charts = new List<AGPExtChart>();

		[JsonProperty(PropertyName = "Fields")]
		[XmlElement("ExtField")]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public List<AGPExtField> _Fields = new List<AGPExtField>();

		//ExtProperties instance
		internal AGExtProperties ExtProperties = new AGExtProperties();

		#region Chart Methods
		[System.Xml.Serialization.XmlIgnore]
		[JsonIgnore]
		/// <summary>
		/// Returns how many chart extensions this table has
		/// </summary>
		/// <value></value>
		/// <returns>Returns how many chart extensions this table has</returns>
		public int ChartCount
		{
			get { return _Charts.Count; }
		}
		/// <summary>
		/// Returns true/false if chart extension already exists
		/// </summary>
		/// <param name="Index">chart name</param>
		/// <returns>Returns true/false if chart extension already exists</returns>
		public bool ChartExist(string Index)
		{
			// Case-sensitive exact match on ChartName.
			return _Charts.Exists(cht => cht.ChartName == Index);
		}
		/// <summary>
		/// Returns chart extension item given name
		/// </summary>
		/// <param name="Index">chart name</param>
		/// <returns>Returns chart extension item given name</returns>
		public AGPExtChart ChartItem(string Index)
		{
			return _Charts.Find(cht => cht.ChartName == Index);
		}
		/// <summary>
		/// Add chart extension
		/// </summary>
		/// <param name="Index">chart name</param>
		/// <returns>Returns true/false if successfully added</returns>
		public bool AddChart(string Index)
		{
			//Add chart extension if it does not exist
			if (!this.ChartExist(Index))
			{
				AGPExtChart NewChart = new AGPExtChart();
				NewChart.ChartName = Index;
				this._Charts.Add(NewChart);
			}
			// As with AddTable, true is returned whether or not a chart was added.
			return true;
		}
		/// <summary>
		/// Change chart extension name
		/// </summary>
		/// <param name="OldName">old chart name</param>
		/// <param name="NewName">new chart name</param>
		/// <returns>Returns true/false if successfully changed</returns>
		public bool ChangeChart(string OldName, string NewName)
		{
			// Same rename rules as ChangeTable: null or empty names fail, identical names succeed
			// without change, and a missing old name returns false.
			if (string.IsNullOrEmpty(OldName) || string.IsNullOrEmpty(NewName)) { return false; }

			if (OldName == NewName) { return true; }

			//Change chart extension if it exists
			if (this.ChartExist(OldName))
			{
				this.ChartItem(OldName).ChartName = NewName;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Delete chart extension
		/// </summary>
		/// <param name="Index">chart name</param>
		/// <returns>Returns true/false if successfully deleted</returns>
		public bool DeleteChart(string Index)
		{
			// Returns false for an empty or unknown name; otherwise it removes the first chart
			// with this name.
			if (string.IsNullOrEmpty(Index)) { return false; }
			// Check for existence
			if (!this.ChartExist(Index)) { return false; }
			// Return if successfully deleted
			return this._Charts.Remove(this.ChartItem(Index));
		}
		#endregion

		#region Field Methods
		[System.Xml.Serialization.XmlIgnore]
		[JsonIgnore]
		/// <summary>
		/// Returns how many field extensions this table has
		/// </summary>
		/// <value></value>
		/// <returns>Returns how many field extensions this table has</returns>
		public int FieldCount
		{
			get { return _Fields.Count; }
		}
		/// <summary>
		/// Returns true/false if field extension already exists
		/// </summary>
		/// <param name="Index">field name</param>
		/// <returns>Returns true/false if field extension already exists</returns>
		public bool FieldExist(string Index)
		{
			// Field lookups match FldName exactly and case-sensitively, like the table and chart
			// lookups.
			return _Fields.Exists(f => f.FldName == Index);
		}
		/// <summary>
		/// Returns field extension item given name
		/// </summary>
		/// <param name="Index">field name</param>
		/// <returns>Returns field extension item given name</returns>
		public AGPExtField FieldItem(string Index)
		{
			return _Fields.Find(f => f.FldName == Index);
		}
		/// <summary>
		/// Add field extension
		/// </summary>
		/// <param name="Index">field name</param>
		/// <returns>Returns true/false if successfully added</returns>
		public bool AddField(string Index)
		{
			//Add field extension if it does not exist
			if (FieldExist(Index) == false)
			{
				AGPExtField NewField = new AGPExtField();
				NewField.FldName = Index;
				this._Fields.Add(NewField);
			}
			// The result is always true, even when the field already existed and nothing was
			// added.
			return true;
		}
		/// <summary>
		/// Change field extension name
		/// </summary>
		/// <param name="OldName">old field name</param>
		/// <param name="NewName">new field name</param>
		/// <returns>Returns true/false if successfully changed</returns>
		public bool ChangeField(string OldName, string NewName)
		{
			// Same rename rules as ChangeTable and ChangeChart.
			if (string.IsNullOrEmpty(OldName) || string.IsNullOrEmpty(NewName)) { return false; }

			if (OldName == NewName) { return true; }

			//Change field extension if it exists
			if (this.FieldExist(OldName))
			{
				this.FieldItem(OldName).FldName = NewName;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Delete field extension
		/// </summary>
		/// <param name="Index">field name</param>
		/// <returns>Returns true/false if successfully deleted</returns>
		public bool DeleteField(string Index)
		{
			// Returns false for an empty or unknown name; otherwise it returns the result of
			// removing the first match.
			if (string.IsNullOrEmpty(Index)) { return false; }
			// Check for existence
			if (!this.FieldExist(Index)) { return false; }
			// Return if successfully deleted
			return this._Fields.Remove(this.FieldItem(Index));
		}
		#endregion
	}
	#region AGPFileCache
	/// <summary>
	/// Holds the text of named session sections from template files, keyed by a caller-chosen file
	/// name and the session name; AGPParser.GetSession reads from it.
	/// </summary>
	class AGPFileCache
	{
		/// <summary>
		/// One cached section; FileName is the key given to AddFileCache, not the path on disk.
		/// </summary>
		internal class AGFileCache
		{
			internal string FileName = string.Empty;
			internal string SessionName = string.Empty;
			internal string Content = string.Empty;
		}
		/// <summary>
		/// Searched linearly; each FileName and SessionName pair appears at most once, because
		/// BuildSession updates an existing entry instead of adding a second one.
		/// </summary>
		List<AGFileCache> FileCacheList = new List<AGFileCache>();
		internal void Clear()
		{
			this.FileCacheList.Clear();
		}
		/// <summary>
		/// Loads the file at FilePath and caches its sessions under FileName; returns false without
		/// changing the cache when the file does not exist.
		/// </summary>
		internal bool AddFileCache(string FilePath, string FileName)
		{
			if (File.Exists(FilePath))
			{
				BuildSession(FileName, common.LoadFile(FilePath));
				return true;
			}
			return false;
		}
		AGFileCache GetFileCache(string FileName, string SessionName)
		{
			// Both keys are compared case-sensitively, although the session markers themselves are
			// found case-insensitively.
			return this.FileCacheList.Find(fc => fc.FileName == FileName && fc.SessionName == SessionName);
		}
		/// <summary>
		/// Returns an empty string for an unknown file or session, so a missing session reads the
		/// same as an empty one.
		/// </summary>
		internal string GetSession(string FileName, string SessName)
		{
			AGFileCache FileCache = this.GetFileCache(FileName, SessName);
			if (FileCache != null) return FileCache.Content;
			else return string.Empty;
		}
		/// <summary>
		/// Finds each opening session marker with a name, followed by content and a closing
		/// /session marker. For example, with Source "&lt;!--##session
		/// head##--&gt;X&lt;!--##/session##--&gt;", the opening marker ends at 13 and the next
		/// ##--&gt; is at 18, so the name " head" trims to head. The closing marker is at 24, so
		/// the content is Substring(23, 1), which is X.
		/// </summary>
		void BuildSession(string FileName, string Source)
		{
			string startStr = "<!--##";
			string endStr = "##-->";
			string sessStartStr = startStr + "session";
			string sessEndStr = startStr + "/session" + endStr;
			int sessStartPos = 0, startpos = 0, endpos = 0, sessStartLen = 0, sessEndPos = 0;

			sessStartPos = Source.IndexOf(sessStartStr, sessStartPos, System.StringComparison.InvariantCultureIgnoreCase);
			while (sessStartPos >= 0)
			{
				// Calls AGPVars.STATUS.Refresh once for each opening marker found.
				AGPVars.STATUS.Refresh();
				startpos = sessStartPos + sessStartStr.Length;
				endpos = Source.IndexOf(endStr, startpos + sessStartLen, System.StringComparison.InvariantCultureIgnoreCase);
				if (endpos >= 0)
				{
					string sSessionName = Source.Substring(startpos + sessStartLen, endpos - (startpos + sessStartLen));
					sSessionName = sSessionName.Trim();
					// sessEndPos holds the position of the closing marker, searched for after the
					// name's ##-->. When the closing marker is missing, that session is skipped
					// but scanning goes on.
					sessEndPos = Source.IndexOf(sessEndStr, endpos + endStr.Length, System.StringComparison.InvariantCultureIgnoreCase);
					if (sessEndPos >= 0)
					{
						string sSessionContent = Source.Substring(endpos + endStr.Length, sessEndPos - (endpos + endStr.Length));

						// A session name seen again for the same file replaces the earlier content
						// instead of adding a duplicate.
						AGFileCache SessionCache = this.GetFileCache(FileName, sSessionName);
						if (SessionCache != null)
						{
							SessionCache.Content = sSessionContent;
						}
						else
						{
							AGFileCache NewSessionCache = new AGFileCache();
							NewSessionCache.FileName = FileName;
							NewSessionCache.SessionName = sSessionName;
							NewSessionCache.Content = sSessionContent;
							this.FileCacheList.Add(NewSessionCache);
						}
					}
					// The next search starts right after the opening marker's ##-->, so opening
					// markers inside the content are also seen.
					sessStartPos = Source.IndexOf(sessStartStr, endpos + endStr.Length, System.StringComparison.InvariantCultureIgnoreCase);
				}
				else //no ending found
				{
					// An opening marker with no ##--> ends the scan; sessions found before it stay
					// cached.
					break;
				}
			}
		}
	}

	#endregion AGPFileCache

	/// <summary>
	/// Read-only view over AGPVars.PROJ.Filters, plus Load, which rebuilds that list from the
	/// registry; every member dereferences AGPVars.PROJ.
	/// </summary>
	public class AGPFilter
	{
		/// <summary>
		/// A named group of filter options, held sorted by Order after Load.
		/// </summary>
		public class AGFilterGroup
		{
			public string GroupName;
			public List<AGFilter> Options;
		}
		/// <summary>
		/// One option: its name, the EvalString expression text and its numeric Order, all read
		/// from the registry.
		/// </summary>
		public class AGFilter
		{
			public string OptionName;
			public string Expression;
			public long Order;
		}
		public long GroupCount
		{
			get
			{
				return AGPVars.PROJ.Filters.Count;
			}
		}
		/// <summary>
		/// Order is a 1-based position in the group list; values outside 1..GroupCount give an
		/// empty string.
		/// </summary>
		public string GroupName(int Order)
		{
			if (Order > 0 && Order <= GroupCount)
			{
				return AGPVars.PROJ.Filters.ElementAt(Order - 1).GroupName;
			}

			return string.Empty;
		}
		public int OptionCount(string GroupName)
		{
			// Group names match case-insensitively; an unknown group gives 0.
			AGFilterGroup FG = AGPVars.PROJ.Filters.Find(f => f.GroupName.ToLowerInvariant() == GroupName.ToLowerInvariant());
			if (FG != null) return FG.Options.Count;
			else return 0;
		}
		public string OptionName(string GroupName, int Order)
		{
			AGFilterGroup FG = AGPVars.PROJ.Filters.Find(f => f.GroupName.ToLowerInvariant() == GroupName.ToLowerInvariant());
			if (FG != null)
			{
				// Order is matched against each option's stored Order value, not its position, so
				// gaps in the stored numbers leave some arguments without a match.
				AGFilter F = FG.Options.Find(o => o.Order == Order);
				if (F != null) return F.OptionName;
			}
			return string.Empty;
		}
		public string Expression(string GroupName, int Order)
		{
			// Same lookup as OptionName, but it returns the expression text, or an empty string
			// when the group or order is not found.
			AGFilterGroup FG = AGPVars.PROJ.Filters.Find(f => f.GroupName.ToLowerInvariant() == GroupName.ToLowerInvariant());
			if (FG != null)
			{
				AGFilter F = FG.Options.Find(o => o.Order == Order);
				if (F != null) return F.Expression;
			}
			return string.Empty;
		}
		/// <summary>
		/// Registry layout read here: under HKCU, the reg_Section_AdvancedFilters key has one
		/// subkey per group, and each group has one subkey per option holding EvalString and Order
		/// values.
		/// </summary>
		public void Load()
		{
			try
			{
				string KeyStr = common.reg_Section_AdvancedFilters;
				Microsoft.Win32.RegistryKey RegKey = Microsoft.Win32.Registry.CurrentUser;
				RegistryKey Key = RegKey.OpenSubKey(KeyStr);
				// When the root key is missing, the method returns before Clear, so filters
				// already in AGPVars.PROJ.Filters are kept.
				if (Key == null) return;
				AGPVars.PROJ.Filters.Clear();
				foreach (string sGroup in Key.GetSubKeyNames())
				{
					AGFilterGroup FilterGroup = new AGFilterGroup();
					FilterGroup.GroupName = sGroup;
					List<AGFilter> li = new List<AGFilter>();
					// Group and option keys are reopened by their full path from HKCU rather than
					// through Key.
					string FilterGroupKeyStr = KeyStr + "\\" + sGroup;
					RegistryKey FilterGroupKey = RegKey.OpenSubKey(FilterGroupKeyStr);
					// A group key that cannot be opened is skipped entirely, so it does not appear
					// even as an empty group.
					if (FilterGroupKey == null)
					{
						continue;
					}
					foreach (string sOption in FilterGroupKey.GetSubKeyNames())
					{
						string sFilterValueKeyStr = FilterGroupKeyStr + "\\" + sOption;
						AGFilter Filter = new AGFilter();
						Filter.OptionName = sOption;
						Filter.Expression = common.LoadRegValue("HKCU", sFilterValueKeyStr, "EvalString");
						Filter.Order = Convert.ToInt64(common.LoadRegValue("HKCU", sFilterValueKeyStr, "Order"));
						li.Add(Filter);
					}
					// Sorts options by their numeric Order, so stored orders 3, 1, 2 become 1, 2,
					// 3 and the Options list reads in that order.
					li.Sort((x, y) => x.Order.CompareTo(y.Order));
					FilterGroupKey.Close();
					FilterGroup.Options = li;
					AGPVars.PROJ.Filters.Add(FilterGroup);
				}
				Key.Close();
			}
			catch (Exception)
			{

			}
		}
	}
	/// <summary>
	/// Used for loading and saving ASP.NET Maker language phrases
	/// </summary>
	[Serializable]
	[XmlRoot("LanguagePhrases")]
	public class AGPLanguagePhrases
	{
		/// <summary>
		/// Each list is written as repeated elements under the LanguagePhrases root; JsonIgnore
		/// keeps all four lists out of JSON.
		/// </summary>
		[JsonIgnore]
		[XmlElement("ProjectPhrase")]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public System.Collections.Generic.List<AGPLanguage.AGProjectPhrase> ProjectPhrases = new System.Collections.Generic.List<AGPLanguage.AGProjectPhrase>();

		[JsonIgnore]
		[XmlElement("MenuPhrase")]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public System.Collections.Generic.List<AGPLanguage.AGMenuPhrase> MenuPhrases = new System.Collections.Generic.List<AGPLanguage.AGMenuPhrase>();

		[JsonIgnore]
		[XmlElement("TablePhrase")]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public System.Collections.Generic.List<AGPLanguage.AGTablePhrase> TablePhrases = new System.Collections.Generic.List<AGPLanguage.AGTablePhrase>();

		[JsonIgnore]
		[XmlElement("FieldPhrase")]
		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public System.Collections.Generic.List<AGPLanguage.AGFieldPhrase> FieldPhrases = new System.Collections.Generic.List<AGPLanguage.AGFieldPhrase>();
	}
	/// <summary>
	/// For parsing/splitting ASP.NET codes and HTML contents
	/// </summary>
	public class AGPParser
	{
		/// <summary>
		/// Script is a marker whose first character is not one of =~@. Function is =,
		/// FunctionIndent is ~ and carries the indent of the text before it, and Language is @.
		/// Content is plain text between markers, and Unknown is reported when no block is current.
		/// </summary>
		public enum AGBlockType
		{
			Script,
			Function,
			FunctionIndent,
			Language,
			Content,
			Unknown,
		}
		/// <summary>
		/// One block as a span of the parser's Text; BlockStartPos and BlockLen exclude the markers
		/// and, for special blocks, the type character.
		/// </summary>
		public class AGBlock
		{
			public AGBlockType BlockType;
			public string BlockName = string.Empty;
			public string BlockIndent = string.Empty;
			public int BlockStartPos, BlockLen;
		}
		public AGBlockType BlockType
		{
			get
			{
				// BlockIdx is 1-based; outside 1..Count this property reports Unknown, while
				// BlockName and BlockIndent report null.
				if (this.BlockIdx > 0 && this.BlockIdx <= this.Blocks.Count)
				{
					return this.Blocks.ElementAt(this.BlockIdx - 1).BlockType;
				}
				return AGBlockType.Unknown;
			}
		}
		public string BlockName
		{
			get
			{
				if (this.BlockIdx > 0 && this.BlockIdx <= this.Blocks.Count)
				{
					return this.Blocks.ElementAt(this.BlockIdx - 1).BlockName;
				}
				return null;
			}
		}
		public string BlockValue
		{
			get
			{
				// Cuts the current block's text out of the last parsed source, so the positions
				// hold only until the next Parse.
				if (this.BlockIdx > 0 && this.BlockIdx <= this.Blocks.Count)
				{
					AGBlock b = Blocks.ElementAt(this.BlockIdx - 1);
					return this.Text.Substring(b.BlockStartPos, b.BlockLen);
				}
				return string.Empty;
			}
		}
		public string BlockIndent
		{
			get
			{
				if (this.BlockIdx > 0 && this.BlockIdx <= this.Blocks.Count)
				{
					return this.Blocks.ElementAt(this.BlockIdx - 1).BlockIndent;
				}
				return null;
			}
		}
		public int BlockID
		{
			get
			{
				return this.BlockIdx;
			}
			set
			{
				// An index outside 1..Count is ignored, and the previous block stays current.
				if (value > 0 && value <= this.Blocks.Count)
				{
					this.BlockIdx = value;
				}
			}
		}
		public int Count
		{
			get
			{
				return this.Blocks.Count;
			}
		}
		/// <summary>
		/// State of the last Parse: the source text, the current 1-based block index and the block
		/// list.
		/// </summary>
		string Text = string.Empty;
		int BlockIdx = 0;
		List<AGBlock> Blocks = new List<AGBlock>();
		private const string cStartStr = "<!--##";
		private const string cEndStr = "##-->";
		/// <summary>
		/// Characters that, right after &lt;!--##, make a block a function, indented function or
		/// language block instead of a script block.
		/// </summary>
		private const string cSpecialBlocks = "=~@";
		/// <summary>
		/// Scans sSrc from left to right. Text before each &lt;!--## becomes a Content block, the
		/// marker up to its ##--&gt; becomes a script or special block, and text after the last
		/// marker becomes a final Content block. After a full parse, BlockIdx equals Count, so the
		/// last block is current and callers set BlockID to walk from 1.
		/// </summary>
		public void Parse(string sSrc)
		{
			this.Text = sSrc;
			this.BlockIdx = 0;
			this.Blocks.Clear();
			int startpos = 0, pos = 0, endpos = 0;
			string BlockTypeStr;
			bool IsScriptBlock = false;
			startpos = sSrc.IndexOf(cStartStr, startpos, System.StringComparison.InvariantCultureIgnoreCase);
			while (startpos >= 0)
			{
				// pos is the end of the previous marker, so startpos > pos means there is text
				// between the two markers; startpos == 0 means the source opens with a marker.
				if ((startpos > 0) && (startpos > pos))
				{
					this.BlockIdx++;
					AGBlock NewBlock = new AGBlock();
					NewBlock.BlockType = AGBlockType.Content;
					NewBlock.BlockName = string.Empty;
					NewBlock.BlockStartPos = pos;
					NewBlock.BlockLen = startpos - pos;
					this.Blocks.Add(NewBlock);
				}
				BlockTypeStr = sSrc.Substring(startpos + cStartStr.Length, Math.Min(1, sSrc.Length - startpos - cStartStr.Length));
				// True for plain script markers, false when the first character is one of
				// cSpecialBlocks.
				IsScriptBlock = (cSpecialBlocks.IndexOf(BlockTypeStr) < 0);
				endpos = sSrc.IndexOf(cEndStr, startpos, System.StringComparison.InvariantCultureIgnoreCase);
				if (endpos >= 0)
				{
					// A second opening marker before this block's ##--> means blocks are nested,
					// which the parser rejects.
					int nextstartpos = sSrc.IndexOf(cStartStr, startpos + cStartStr.Length, System.StringComparison.InvariantCultureIgnoreCase);
					if ((nextstartpos > endpos) || (nextstartpos < 0))
					{
						if (IsScriptBlock)
						{
							this.BlockIdx++;
							// The script body runs from just after <!--## to the ##-->. For
							// example, "<!--## x ##-->" at 0 gives start 6 and length 3.
							int blockStart = startpos + cStartStr.Length;
							int blockLen = endpos - blockStart;
							AGBlock NewBlock = new AGBlock();
							NewBlock.BlockType = AGBlockType.Script;
							NewBlock.BlockName = string.Empty;
							NewBlock.BlockStartPos = blockStart;
							NewBlock.BlockLen = blockLen;
							this.Blocks.Add(NewBlock);
						}
						else
						{
							this.BlockIdx++;
							// Worked example: in "ab<!--##=Foo##-->cd", startpos is 2 and endpos
							// is 12, so vBlockStart is 9, vBlockLen is 3 and the name is Foo. pos then
							// becomes 17, leaving cd for the final Content block.
							int vBlockStart = startpos + cStartStr.Length + 1;
							int vBlockLen = endpos - vBlockStart;
							string vBlockTypeStr = sSrc.Substring(vBlockStart - 1, 1);
							string vBlockName = sSrc.Substring(vBlockStart, vBlockLen);
							AGBlock NewBlock = new AGBlock();
							switch (vBlockTypeStr)
							{
								case "=":
									NewBlock.BlockType = AGBlockType.Function;
									break;
								case "~":
									NewBlock.BlockType = AGBlockType.FunctionIndent;
									// The indent comes from the directly preceding block only when
									// that block is content; for example, text ending in a newline
									// and two tabs gives an indent of two tabs.
									if (this.BlockIdx > 1)
									{
										AGBlock PreBlock = Blocks.ElementAt(this.BlockIdx - 2);
										if (PreBlock.BlockType == AGBlockType.Content)
										{
											string sBuf = Text.Substring(PreBlock.BlockStartPos, PreBlock.BlockLen);
											NewBlock.BlockIndent = GetIndent(sBuf);
										}
									}
									break;
								case "@":
									NewBlock.BlockType = AGBlockType.Language;
									break;
							}
							NewBlock.BlockName = vBlockName.Trim();
							NewBlock.BlockStartPos = vBlockStart;
							NewBlock.BlockLen = vBlockLen;
							this.Blocks.Add(NewBlock);
						}
						// Moves past this block's ##--> and jumps to the next marker already
						// found, or to -1, which ends the loop.
						pos = endpos + cEndStr.Length;
						startpos = nextstartpos;
						continue;
					}
					else if (nextstartpos < endpos) // nested blocks
					{
						string[] arrLines = sSrc.Substring(0, nextstartpos).Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
						int lineNo = arrLines.Length;
						int colNo = arrLines[lineNo - 1].Length;
						if (AGPVars.PROJ != null) AGPVars.PROJ.ProjErr = "***Nested blocks found at line " + lineNo + " column " + colNo + ". Generation failed.";
						// Appends up to eleven source lines ending at the offending line; Parse
						// then returns with only the blocks found so far.
						int lastLine = arrLines.Length - 1;
						int firstLine = lastLine - 10;
						if (firstLine < 0) firstLine = 0;
						if (AGPVars.PROJ != null)
						{
							AGPVars.PROJ.ProjErr += "\r\nError lines:";
							for (int i = firstLine; i <= lastLine; i++)
								AGPVars.PROJ.ProjErr += "\r\n" + arrLines[i];
						}
						return;
					}
				}
				else
				{    // no ending found
					// Same report for an opening marker with no ##--> after it, measured at that
					// marker.
					string[] arrLines = sSrc.Substring(0, startpos).Split(new string[] { "\r\n" }, System.StringSplitOptions.None);
					int lineNo = arrLines.Length;
					int colNo = arrLines[lineNo - 1].Length;
					if (AGPVars.PROJ != null) AGPVars.PROJ.ProjErr = "***Incomplete block found at line " + lineNo + " column " + colNo + ". Generation failed.";
					int lastLine = arrLines.Length - 1;
					int firstLine = lastLine - 10;
					if (firstLine < 0) firstLine = 0;
					if (AGPVars.PROJ != null)
					{
						AGPVars.PROJ.ProjErr += "\r\nError lines:";
						for (int i = firstLine; i <= lastLine; i++)
							AGPVars.PROJ.ProjErr += "\r\n" + arrLines[i];
					}
					return;
				}
			}
			// Text after the last ##--> becomes a trailing Content block; a non-empty source
			// without markers gives one block over all of it, and an empty source gives none.
			startpos = sSrc.Length;
			if (pos < startpos)
			{
				this.BlockIdx++;
				int blockStart = pos;
				int blockLen = startpos - blockStart;
				AGBlock NewBlock = new AGBlock();
				NewBlock.BlockType = AGBlockType.Content;
				NewBlock.BlockName = string.Empty;
				NewBlock.BlockStartPos = blockStart;
				NewBlock.BlockLen = blockLen;
				this.Blocks.Add(NewBlock);
			}
		}
		/// <summary>
		/// Returns the run of spaces and tabs at the end of str; text ending in a newline, a tab
		/// and a space gives the tab and the space. A string made only of spaces and tabs is
		/// returned whole.
		/// </summary>
		private string GetIndent(string str)
		{
			int i;
			for (i = str.Length - 1; i >= 0; i--)
			{
				string s = str.Substring(i, 1);
				if ((s != " ") && (s != "\t")) return str.Substring(i + 1);
			}
			return str;
		}
		/// <summary>
		/// Fetches a cached session by file key and session name and expands its include
		/// directives; it returns an empty string when the project has no file cache or the session
		/// is unknown.
		/// </summary>
		public static string GetSession(string sFileID, string sSessID)
		{
			string sBuf = string.Empty;
			if (AGPVars.PROJ.FileCache != null) sBuf = AGPVars.PROJ.FileCache.GetSession(sFileID, sSessID);
			return GetInclude(sBuf);
		}
		/// <summary>
		/// Replaces each &lt;!--##include file/session##--&gt; with that session's expanded text
		/// and keeps all other text as is. The spec must split on / into exactly two parts, or the
		/// directive is dropped from the output. An include without ##--&gt; is kept verbatim,
		/// along with everything after it.
		/// </summary>
		private static string GetInclude(string sSrc)
		{
			string startStr = "<!--##include";
			string endStr = cEndStr;
			List<string> arrBuf = new List<string>();
			int startpos = 0, pos = 0, endpos = 0;

			startpos = sSrc.IndexOf(startStr, pos, System.StringComparison.InvariantCultureIgnoreCase);
			while (startpos >= 0)
			{
				AGPVars.STATUS.Refresh();
				arrBuf.Add(sSrc.Substring(pos, startpos - pos));
				endpos = sSrc.IndexOf(endStr, startpos + startStr.Length, System.StringComparison.InvariantCultureIgnoreCase);
				if (endpos >= 0)
				{
					string sBuf = sSrc.Substring(startpos + startStr.Length, endpos - (startpos + startStr.Length)).Trim();
					string[] arr = sBuf.Split('/');
					if (arr.Length == 2)
					{
						// Nested includes are expanded through GetSession, which calls back into
						// GetInclude.
						arrBuf.Add(GetInclude(GetSession(arr[0].Trim(), arr[1].Trim())));
					}
					pos = endpos + endStr.Length;
					startpos = sSrc.IndexOf(startStr, pos, System.StringComparison.InvariantCultureIgnoreCase);
				}
				else //no ending found
				{
					pos = startpos;
					break;
				}
			}
			arrBuf.Add(sSrc.Substring(pos));
			return string.Join("", arrBuf.ToArray());
		}
	}
	/// <summary>
	/// Holds the attributes of one session XML node as strings.
	/// </summary>
	public class AGPSession
	{
		public string SessType = string.Empty;
		public string SessValue = string.Empty;
		public string SessParm = string.Empty;
		public string SessIFile = string.Empty;
		public string SessCond = string.Empty;
		public string SessExt = string.Empty;
		public string SessAction = string.Empty;
		public string SessLocation = string.Empty;
		public string SessLocType = string.Empty;
		/// <summary>
		/// Copies each attribute by name through common.GetNodeAtt; some XML names differ from the
		/// field names, such as parm, ifile, extension and loctype.
		/// </summary>
		public void Load(XmlNode node)
		{
			this.SessType = common.GetNodeAtt(node, "type");
			this.SessValue = common.GetNodeAtt(node, "value");
			this.SessParm = common.GetNodeAtt(node, "parm");
			this.SessIFile = common.GetNodeAtt(node, "ifile");
			this.SessCond = common.GetNodeAtt(node, "cond");
			this.SessExt = common.GetNodeAtt(node, "extension");
			this.SessAction = common.GetNodeAtt(node, "action");
			this.SessLocation = common.GetNodeAtt(node, "location");
			this.SessLocType = common.GetNodeAtt(node, "loctype");
		}
	}
}
