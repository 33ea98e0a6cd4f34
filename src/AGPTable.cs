/*
 * Holds one table's settings for a project and keeps them in step with XML and JSON project files.
 * Members tagged with both ignore attributes are runtime-only and are not saved. Setters turn null
 * into String.Empty and set AGPVars.IsDirty. Fields and charts live in ordered lists with 1-based
 * sequence numbers that the add and delete methods keep contiguous, and every lookup records the
 * found item in shared private "current" state. ParseCustomSql uses a set of quote- and
 * parenthesis-aware scanning helpers to read the custom SQL and fill in each field's source table
 * and source field. Defaults are copied from the current user's registry by reflection, once at
 * construction and again in LoadTableDefault.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace DORLERO
{
	//===================================================================
	// AGPTable
	//

	// ** [NAMING CONVENTION]
	// Public PROPERTY firstchar form = TblXxxxxx; e.g. TblCustomSQL
	// Private VARIABLE firstchar form = _TblXxxxxxx; e.g. _TblCustomSQL

	[Serializable]
	public class AGPTable
	{
		#region "Runtime state (not saved)"

		[JsonIgnore]
		[XmlIgnore]
		public int TblSeq { get; set; } // Table client seq, not saved to project file, loaded programatically

		[JsonIgnore]
		[XmlIgnore]
		public bool TblSync { get; set; } // Table need to sync? (See: Menu->Table->Synchronize)

		/// <summary>
		/// The setter stores null or empty input as String.Empty, so the getter never returns null.
		/// The same pattern is used by every string property in this file.
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		public string TblSyncMessage // Table sync message (See: Menu->Table->Synchronize)
		{
			get { return _TblSyncMessage; }
			set { _TblSyncMessage = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblSyncMessage = String.Empty;

		/// <summary>
		/// This property carries XmlIgnore but not JsonIgnore, so it is written to JSON but not to
		/// XML. The TblName setter recomputes it on every assignment.
		/// </summary>
		[XmlIgnore]
		public string TblVar { get; set; } // Variable

		[JsonIgnore]
		[XmlIgnore]
		public string TblSysGenUnits // System generation units (reset before each generation)
		{
			get { return _TblSysGenUnits; }
			set { _TblSysGenUnits = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblSysGenUnits = String.Empty;

		[JsonIgnore]
		[XmlIgnore]
		public string TblSysGenOption // System generation option (reset before each generation)
		{
			get { return _TblSysGenOption; }
			set { _TblSysGenOption = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblSysGenOption = String.Empty;

		[JsonIgnore]
		[XmlIgnore]
		public string TblUserGenOption // User generation option (reset before each generation)
		{
			get { return _TblUserGenOption; }
			set { _TblUserGenOption = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblUserGenOption = String.Empty;

		// Return true if the table is generated as a report
		[JsonIgnore]
		[XmlIgnore]
		public bool TblGenReport
		{
			// Compares TblType to "REPORT" with exact, case-sensitive equality, so "report" gives
			// false.
			get { return TblGen && TblType == "REPORT"; }
		}

		/// <summary>
		/// This is a public field, not a property, and it is left out of both serializations.
		/// </summary>
		[JsonIgnore]
		[XmlIgnore]
		public AGControlItems ControlList = new AGControlItems();

		#endregion

		#region "Table settings"

		[XmlAttribute("TblName")]
		public string TblName // Name
		{
			get { return _TblName; }
			set
			{
				// The dirty flag is set before the name is stored. TblVar is then rebuilt from the
				// normalized name, so an empty or null name passes "" to strfieldName.
				AGPVars.IsDirty = true;
				_TblName = !String.IsNullOrEmpty(value) ? value : String.Empty;
				TblVar = AGPVars.strfieldName(_TblName, "");
			}
		}
		private string _TblName = String.Empty;

		[XmlAttribute("TblType")]
		public string TblType // TABLE, VIEW, CUSTOMVIEW, LINKTABLE or REPORT (does not reset TblKey)
		{
			get { return _TblType; }
			set { AGPVars.IsDirty = true; _TblType = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblType = String.Empty;

		[XmlAttribute("TblCaption")]
		public string TblCaption // Caption
		{
			get { return _TblCaption; }
			set { AGPVars.IsDirty = true; _TblCaption = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblCaption = String.Empty;

		[XmlAttribute("TblSchema")]
		public string TblSchema // Schema
		{
			get { return _TblSchema; }
			set { AGPVars.IsDirty = true; _TblSchema = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblSchema = String.Empty;

		[XmlAttribute("TblKey")]
		public string TblKey // Key field names separated by "\r\n"
		{
			get { return _TblKey; }
			// SetTblKey also writes this value by joining the primary key field names; "id" and
			// "code" give "id\r\ncode".
			set { AGPVars.IsDirty = true; _TblKey = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblKey = String.Empty;

		[XmlAttribute("TblSQL")]
		public string TblSQL // SQL (of views)
		{
			get { return _TblSQL; }
			set { AGPVars.IsDirty = true; _TblSQL = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblSQL = String.Empty;

		[XmlAttribute("TblCustomSQL")]
		public string TblCustomSQL // Custom SQL (of custom views)
		{
			get { return _TblCustomSQL; }
			set { AGPVars.IsDirty = true; _TblCustomSQL = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblCustomSQL = String.Empty;

		[XmlAttribute("TblCustomError")]
		public string TblCustomError // Load error of custom view / link table / report
		{
			get { return _TblCustomError; }
			set { AGPVars.IsDirty = true; _TblCustomError = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblCustomError = String.Empty;

		[XmlAttribute("TblRptSrc")]
		public string TblRptSrc // Report source table
		{
			get { return _TblRptSrc; }
			set { AGPVars.IsDirty = true; _TblRptSrc = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblRptSrc = String.Empty;

		[XmlAttribute("TblReportType")]
		public string TblReportType // Report type (e.g. dashboard, custom)
		{
			get { return _TblReportType; }
			set { AGPVars.IsDirty = true; _TblReportType = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblReportType = String.Empty;

		[XmlAttribute("TblGenList")]
		public string TblGenList // Generation list (id=flags,...)
		{
			get { return _TblGenList; }
			set { AGPVars.IsDirty = true; _TblGenList = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblGenList = String.Empty;

		[XmlAttribute("TblUserIDFld")]
		public string TblUserIDFld // User ID field
		{
			get { return _TblUserIDFld; }
			set { AGPVars.IsDirty = true; _TblUserIDFld = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblUserIDFld = String.Empty;

		[XmlAttribute("TblSecurity")]
		public string TblSecurity // User level security (id,"name",permissions;...)
		{
			get { return _TblSecurity; }
			set { AGPVars.IsDirty = true; _TblSecurity = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _TblSecurity = String.Empty;

		/// <summary>
		/// Only the int form goes to JSON. XML reads and writes the string shadow below.
		/// </summary>
		[XmlIgnore]
		public int TblAnonymous // Anonymous user permissions
		{
			get { return _TblAnonymous; }
			set { AGPVars.IsDirty = true; _TblAnonymous = value; }
		}
		private int _TblAnonymous = 0;

		[JsonIgnore]
		[XmlAttribute("TblAnonymous")]
		public string TblAnonymous_Serialized
		{
			get { return TblAnonymous.ToString(); }
			// A missing or empty attribute becomes "0", so the value is 0; "15" gives 15.
			set { TblAnonymous = Convert.ToInt32(!String.IsNullOrEmpty(value) ? value : "0"); }
		}

		[XmlAttribute("LinkDBID")]
		public string LinkDBID // Link database ID (link tables)
		{
			get { return _LinkDBID; }
			set { AGPVars.IsDirty = true; _LinkDBID = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _LinkDBID = String.Empty;

		[XmlAttribute("LinkTableName")]
		public string LinkTableName // Table name in link database
		{
			get { return _LinkTableName; }
			set { AGPVars.IsDirty = true; _LinkTableName = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _LinkTableName = String.Empty;

		[XmlAttribute("LinkTableType")]
		public string LinkTableType // Table type in link database (TABLE/VIEW)
		{
			get { return _LinkTableType; }
			set { AGPVars.IsDirty = true; _LinkTableType = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _LinkTableType = String.Empty;

		/// <summary>
		/// Boolean settings come in pairs. The real property is XmlIgnore and goes to JSON as a
		/// bool. A JsonIgnore string shadow holds the XML attribute as "1" or "0".
		/// </summary>
		[XmlIgnore]
		public bool TblGen // Generate
		{
			get { return _TblGen; }
			set { AGPVars.IsDirty = true; _TblGen = value; }
		}
		/// <summary>
		/// This field is internal and defaults to true. Code that writes the field directly skips
		/// the IsDirty update done by the setter.
		/// </summary>
		internal bool _TblGen = true;

		[JsonIgnore]
		[XmlAttribute("TblGen")]
		public string TblGen_Serialized
		{
			get { return TblGen ? "1" : "0"; }
			// Only the exact text "1" gives true. Any other value, including "true" or a missing
			// attribute, gives false.
			set { TblGen = value == "1"; }
		}

		[XmlIgnore]
		public bool TblLoaded // Fields loaded
		{
			get { return _TblLoaded; }
			set { AGPVars.IsDirty = true; _TblLoaded = value; }
		}
		private bool _TblLoaded = false;

		[JsonIgnore]
		[XmlAttribute("TblLoaded")]
		public string TblLoaded_Serialized
		{
			get { return TblLoaded ? "1" : "0"; }
			set { TblLoaded = value == "1"; }
		}

		[XmlIgnore]
		public bool TblUpdatable // Updatable
		{
			get { return _TblUpdatable; }
			set { AGPVars.IsDirty = true; _TblUpdatable = value; }
		}
		private bool _TblUpdatable = true;

		[JsonIgnore]
		[XmlAttribute("TblUpdatable")]
		public string TblUpdatable_Serialized
		{
			get { return TblUpdatable ? "1" : "0"; }
			set { TblUpdatable = value == "1"; }
		}

		[XmlIgnore]
		public bool TblList // List page
		{
			get { return _TblList; }
			set { AGPVars.IsDirty = true; _TblList = value; }
		}
		private bool _TblList = true;

		[JsonIgnore]
		[XmlAttribute("TblList")]
		public string TblList_Serialized
		{
			get { return TblList ? "1" : "0"; }
			set { TblList = value == "1"; }
		}

		[XmlIgnore]
		public bool TblView // View page
		{
			get { return _TblView; }
			set { AGPVars.IsDirty = true; _TblView = value; }
		}
		private bool _TblView = true;

		[JsonIgnore]
		[XmlAttribute("TblView")]
		public string TblView_Serialized
		{
			get { return TblView ? "1" : "0"; }
			set { TblView = value == "1"; }
		}

		[XmlIgnore]
		public bool TblCopy // Copy page
		{
			get { return _TblCopy; }
			set { AGPVars.IsDirty = true; _TblCopy = value; }
		}
		private bool _TblCopy = true;

		[JsonIgnore]
		[XmlAttribute("TblCopy")]
		public string TblCopy_Serialized
		{
			get { return TblCopy ? "1" : "0"; }
			set { TblCopy = value == "1"; }
		}

		[XmlIgnore]
		public bool TblEdit // Edit page
		{
			get { return _TblEdit; }
			set { AGPVars.IsDirty = true; _TblEdit = value; }
		}
		private bool _TblEdit = true;

		[JsonIgnore]
		[XmlAttribute("TblEdit")]
		public string TblEdit_Serialized
		{
			get { return TblEdit ? "1" : "0"; }
			set { TblEdit = value == "1"; }
		}

		[XmlIgnore]
		public bool TblInlineEdit // Inline edit
		{
			get { return _TblInlineEdit; }
			set { AGPVars.IsDirty = true; _TblInlineEdit = value; }
		}
		/// <summary>
		/// Unlike most page flags here, which default to true, inline edit defaults to false, as
		/// does TblLoaded.
		/// </summary>
		private bool _TblInlineEdit = false;

		[JsonIgnore]
		[XmlAttribute("TblInlineEdit")]
		public string TblInlineEdit_Serialized
		{
			get { return TblInlineEdit ? "1" : "0"; }
			set { TblInlineEdit = value == "1"; }
		}

		[XmlIgnore]
		public bool TblDelete // Delete page
		{
			get { return _TblDelete; }
			set { AGPVars.IsDirty = true; _TblDelete = value; }
		}
		private bool _TblDelete = true;

		[JsonIgnore]
		[XmlAttribute("TblDelete")]
		public string TblDelete_Serialized
		{
			get { return TblDelete ? "1" : "0"; }
			set { TblDelete = value == "1"; }
		}

		[XmlIgnore]
		public bool TblUserLevelPriv // Table listed in user level privileges
		{
			get { return _TblUserLevelPriv; }
			set { AGPVars.IsDirty = true; _TblUserLevelPriv = value; }
		}
		private bool _TblUserLevelPriv = true;

		[JsonIgnore]
		[XmlAttribute("TblUserLevelPriv")]
		public string TblUserLevelPriv_Serialized
		{
			get { return TblUserLevelPriv ? "1" : "0"; }
			set { TblUserLevelPriv = value == "1"; }
		}

		[XmlIgnore]
		public bool IncludeFiles // Custom file includes common files (header/footer)
		{
			get { return _IncludeFiles; }
			set { AGPVars.IsDirty = true; _IncludeFiles = value; }
		}
		private bool _IncludeFiles = true;

		[JsonIgnore]
		[XmlAttribute("IncludeFiles")]
		public string IncludeFiles_Serialized
		{
			get { return IncludeFiles ? "1" : "0"; }
			set { IncludeFiles = value == "1"; }
		}

		#endregion

		#region "Fields, charts and dashboard items"

		/// <summary>
		/// A public list serialized as repeated Field elements in XML and as "Fields" in JSON. Its
		/// list order is what position lookups use. FldSeq is a separate 1-based number that the
		/// add and delete methods keep as 1..Count.
		/// </summary>
		[XmlElement("Field")]
		[JsonProperty(PropertyName = "Fields")]
		[System.Runtime.InteropServices.ComVisible(false)]
		public List<AGPField> _Fields = new List<AGPField>();

		[XmlElement("Chart")]
		[JsonProperty(PropertyName = "Charts")]
		[System.Runtime.InteropServices.ComVisible(false)]
		public List<AGPChart> _Charts = new List<AGPChart>();

		[XmlElement("DashboardItem")]
		[JsonProperty(PropertyName = "DashboardItems")]
		[System.Runtime.InteropServices.ComVisible(false)]
		public List<AGPDashboardItem> _DashboardItems = new List<AGPDashboardItem>();

		/// <summary>
		/// Count of the dashboard items list; no add or delete helpers exist here for that list.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public int DashboardCount { get { return _DashboardItems.Count; } }

		#endregion

		#region "Field Functions"

		[XmlIgnore]
		[JsonIgnore]
		public int FieldCount { get { return _Fields.Count; } }

		/// <summary>
		/// A string is matched to FldName exactly, case included. A short or int counts as a
		/// 1-based position from 1 to FieldCount. Any other type, such as long, returns false.
		/// </summary>
		public bool FieldExist(object Index)
		{
			if (Index is string)
			{
				return _Fields.Exists(Fld => Fld.FldName == (string)Index);
			}
			else if (Index is short || Index is int)
			{
				int Idx = Convert.ToInt32(Index);
				if (Idx < 1 || Idx > FieldCount) return false;
				return true;
			}
			return false;
		}

		[XmlIgnore]
		[JsonIgnore]
		public AGPField CurrentFieldItem
		{
			get
			{
				// Before the lookup, a stored sequence outside 1..FieldCount is reset to 1. The
				// getter therefore changes state, and it returns null when the list is empty or no
				// field has that FldSeq.
				if (m_CurrentFldSeq <= 0 || m_CurrentFldSeq > FieldCount) m_CurrentFldSeq = 1;
				return _Fields.Find(Fld => Fld.FldSeq == m_CurrentFldSeq);
			}
		}

		/// <summary>
		/// Dispatches on the runtime type to the private name or position overload. Those overloads
		/// also record the found field as current.
		/// </summary>
		public AGPField FieldItem(object Index)
		{
			if (Index is string) return FieldItem((string)Index);
			else if (Index is short || Index is int) return FieldItem(Convert.ToInt32(Index));
			else return null;
		}

		/// <summary>
		/// The name match is exact and case-sensitive. When nothing matches, the current field is
		/// left unchanged.
		/// </summary>
		private AGPField FieldItem(string Index) //By Name
		{
			AGPField f = _Fields.Find(Fld => Fld.FldName == Index);
			if (f != null)
			{
				m_CurrentFldName = f.FldName;
				m_CurrentFldSeq = f.FldSeq;
				return f;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Index is a 1-based position in the list, not a FldSeq value. Index 1 returns _Fields[0].
		/// </summary>
		private AGPField FieldItem(int Index) //By Position
		{
			if (Index >= 1 && Index <= _Fields.Count)
			{
				AGPField f = _Fields.ElementAt(Index - 1);
				m_CurrentFldName = f.FldName;
				m_CurrentFldSeq = f.FldSeq;
				return f;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Calls the lookup only for its side effect of setting the current field. A miss leaves
		/// the current field as it was.
		/// </summary>
		public void SetFieldItem(object Index)
		{
			FieldItem(Index);
		}

		/// <summary>
		/// Finds the field whose FldSeq equals Index, whatever its list position, and makes it
		/// current.
		/// </summary>
		public AGPField FieldSeq(int Index) //By Sequence
		{
			AGPField f = _Fields.Find(Fld => Fld.FldSeq == Index);
			if (f != null)
			{
				m_CurrentFldName = f.FldName;
				m_CurrentFldSeq = f.FldSeq;
				return f;
			}
			else
			{
				return null;
			}
		}

		public void SetFieldSeq(int Index) //By Sequence
		{
			FieldSeq(Index);
		}

		/// <summary>
		/// Returns true when the field already existed, when an existing field differing only in
		/// case was renamed to Name, or when a new field was appended. In every true case the field
		/// becomes current.
		/// </summary>
		public bool AddField(string Name) // report false if field is not added
		{
			if (String.IsNullOrEmpty(Name)) return false;
			else if (FieldExist(Name))
			{
				SetFieldItem(Name);
				return true;
			}
			else
			{
				// With "CustomerID" present, AddField("customerid") renames the existing field
				// through ChangeField instead of adding a second one. Extension renames therefore
				// apply as well.
				string NewName = FieldExistWithDifferentCase(Name);
				if (!String.IsNullOrEmpty(NewName))
				{
					if (ChangeField(NewName, Name))
					{
						SetFieldItem(Name);
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					AGPField f = new AGPField();
					f.FldName = Name;
					// The new field gets Count + 1. This keeps sequences contiguous only because
					// DeleteField renumbers the fields that remain.
					f.FldSeq = _Fields.Count + 1;
					_Fields.Add(f);
					m_CurrentFldName = f.FldName;
					m_CurrentFldSeq = f.FldSeq;
					return true;
				}
			}
		}

		/// <summary>
		/// Returns the stored name of the first field whose name matches ignoring case, or
		/// String.Empty when none does.
		/// </summary>
		private string FieldExistWithDifferentCase(string Index)
		{
			AGPField f = _Fields.Find(Fld => Fld.FldName.ToLowerInvariant() == Index.ToLowerInvariant());
			if (f != null)
				return f.FldName;
			else
				return String.Empty;
		}

		/// <summary>
		/// Identical names succeed without doing anything. A rename needs the old field to exist,
		/// and either the change is only in case or the new name is not already taken by an
		/// exact-case match.
		/// </summary>
		public bool ChangeField(string OldName, string NewName)
		{
			if (String.IsNullOrEmpty(OldName) || String.IsNullOrEmpty(NewName)) return false;
			else if (OldName == NewName) return true;
			else if (FieldExist(OldName) &&
				(OldName.ToLowerInvariant() == NewName.ToLowerInvariant() || (OldName.ToLowerInvariant() != NewName.ToLowerInvariant() && !FieldExist(NewName))))
			{
				// The lookup makes the old field current. The lines that follow then record the
				// new name under the same sequence, before extensions are told of the rename.
				AGPField f = FieldItem(OldName);
				f.FldName = NewName;
				m_CurrentFldName = NewName;
				m_CurrentFldSeq = f.FldSeq;

				// rename field in extensions
				common.RenameFieldInExtensions(TblName, OldName, NewName);

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Works by field name only, with exact case. It returns false for an empty name or an
		/// unknown field.
		/// </summary>
		public bool DeleteField(string Index) //By Field Name
		{
			if (String.IsNullOrEmpty(Index)) return false;
			else if (!FieldExist(Index)) return false;
			else
			{
				AGPField f = FieldItem(Index);
				int iSeq = f.FldSeq;
				// Every field at or after the removed sequence moves down by one, the removed
				// field included. With sequences 1,2,3,4 and field 2 deleted, the remaining fields
				// become 1,2,3.
				foreach (AGPField Fld in _Fields)
				{
					if (Fld.FldSeq >= iSeq) Fld.FldSeq--;
				}
				// remove field from extensions
				common.RemoveFieldFromExtensions(TblName, Index);
				// Extensions are updated before the list removal, and the result of List.Remove is
				// returned.
				return _Fields.Remove(f);
			}
		}

		#endregion

		#region "Chart Functions"

		/// <summary>
		/// Returns the name last recorded by a chart lookup, add or rename. Unlike
		/// CurrentFieldItem, it does no range check.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public string CurrentChartName
		{
			get { return m_CurrentChartName; }
		}

		[XmlIgnore]
		[JsonIgnore]
		public int CurrentChartSequence
		{
			get { return m_CurrentChartSeq; }
		}

		[XmlIgnore]
		[JsonIgnore]
		public int ChartCount { get { return _Charts.Count; } }

		/// <summary>
		/// The chart members follow the field members step by step, using ChartName, ChartSeq and
		/// the chart extension calls of common.
		/// </summary>
		public bool ChartExist(object Index)
		{
			if (Index is string)
			{
				return _Charts.Exists(Cht => Cht.ChartName == (string)Index);
			}
			else if (Index is short || Index is int)
			{
				int Idx = Convert.ToInt32(Index);
				if (Idx < 1 || Idx > ChartCount) return false;
				return true;
			}
			return false;
		}

		public AGPChart ChartItem(object Index)
		{
			if (Index is string) return ChartItem((string)Index);
			else if (Index is short || Index is int) return ChartItem(Convert.ToInt32(Index));
			else return null;
		}

		private AGPChart ChartItem(string Index) //By Name
		{
			AGPChart c = _Charts.Find(Cht => Cht.ChartName == Index);
			if (c != null)
			{
				m_CurrentChartName = c.ChartName;
				m_CurrentChartSeq = c.ChartSeq;
				return c;
			}
			else
			{
				return null;
			}
		}

		private AGPChart ChartItem(int Index) //By Position
		{
			if (Index >= 1 && Index <= _Charts.Count)
			{
				AGPChart c = _Charts.ElementAt(Index - 1);
				m_CurrentChartName = c.ChartName;
				m_CurrentChartSeq = c.ChartSeq;
				return c;
			}
			else
			{
				return null;
			}
		}

		public void SetChartItem(object Index)
		{
			ChartItem(Index);
		}

		public AGPChart ChartSeq(int Index) //By Sequence
		{
			AGPChart c = _Charts.Find(Cht => Cht.ChartSeq == Index);
			if (c != null)
			{
				m_CurrentChartName = c.ChartName;
				m_CurrentChartSeq = c.ChartSeq;
				return c;
			}
			else
			{
				return null;
			}
		}

		public void SetChartSeq(int Index) //By Sequence
		{
			ChartSeq(Index);
		}

		public bool AddChart(string Name) // report false if chart is not added
		{
			if (String.IsNullOrEmpty(Name)) return false;
			else if (ChartExist(Name))
			{
				SetChartItem(Name);
				return true;
			}
			else
			{
				string NewName = ChartExistWithDifferentCase(Name);
				if (!String.IsNullOrEmpty(NewName))
				{
					if (ChangeChart(NewName, Name))
					{
						SetChartItem(Name);
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					AGPChart c = new AGPChart();
					c.ChartName = Name;
					// A new chart also gets its caption from common.caption of its name; new
					// fields get no caption here.
					c.ChartCaption = common.caption(Name);
					c.ChartSeq = _Charts.Count + 1;
					_Charts.Add(c);
					m_CurrentChartName = c.ChartName;
					m_CurrentChartSeq = c.ChartSeq;
					return true;
				}
			}
		}

		private string ChartExistWithDifferentCase(string Index)
		{
			AGPChart c = _Charts.Find(Cht => Cht.ChartName.ToLowerInvariant() == Index.ToLowerInvariant());
			if (c != null)
				return c.ChartName;
			else
				return String.Empty;
		}

		public bool ChangeChart(string OldName, string NewName)
		{
			if (String.IsNullOrEmpty(OldName) || String.IsNullOrEmpty(NewName)) return false;
			else if (OldName == NewName) return true;
			else if (ChartExist(OldName) &&
				(OldName.ToLowerInvariant() == NewName.ToLowerInvariant() || (OldName.ToLowerInvariant() != NewName.ToLowerInvariant() && !ChartExist(NewName))))
			{
				AGPChart c = ChartItem(OldName);
				c.ChartName = NewName;
				m_CurrentChartName = NewName;
				m_CurrentChartSeq = c.ChartSeq;

				// rename chart in extensions
				common.RenameChartInExtensions(TblName, OldName, NewName);

				return true;
			}
			else
			{
				return false;
			}
		}

		public bool DeleteChart(string Index) //By Chart Name
		{
			if (String.IsNullOrEmpty(Index)) return false;
			else if (!ChartExist(Index)) return false;
			else
			{
				AGPChart c = ChartItem(Index);
				int iSeq = c.ChartSeq;
				foreach (AGPChart Cht in _Charts)
				{
					// Renumbers the charts the same way DeleteField renumbers fields, keeping
					// ChartSeq contiguous from 1.
					if (Cht.ChartSeq >= iSeq) Cht.ChartSeq--;
				}
				// remove chart from extensions
				common.RemoveChartFromExtensions(TblName, Index);
				return _Charts.Remove(c);
			}
		}

		#endregion

		#region "Table Methods"

		//==== Load fields from e.WDB table (ewsqlx2.ewSQLTable)
		public void Load_ewDB(object Tbl)
		{
			// The argument is typed object but must be an ewsqlx2.ewSQLTable, or the cast throws
			// before any field is cleared.
			ewsqlx2.ewSQLTable ewDBTable = (ewsqlx2.ewSQLTable)Tbl;
			ewsqlx2.ewSQLFields ewDBFields = ewDBTable.Fields;
			// Existing fields are dropped and rebuilt in source order with sequences 1..n. The key
			// is derived only after all fields are loaded.
			_Fields.Clear();
			for (int i = 0; i < ewDBFields.Count; i++)
			{
				AGPField f = new AGPField();
				f.LoadFld_ewDB(ewDBFields.Item(i));
				f.FldSeq = _Fields.Count + 1;
				_Fields.Add(f);
			}
			SetTblKey();
			TblLoaded = true;
			// Registry defaults are applied after the key and TblLoaded are set. A registry value
			// naming one of those properties therefore overrides it.
			LoadTableDefault();
		}

		//==== Load table default values
		public void LoadTableDefault()
		{
			// Registry defaults come first. An empty caption is then filled from the table name.
			// Security is taken from the project database default, passed through
			// common.ReportSecDefault when TblType is exactly "REPORT".
			LoadDefault();

			if (String.IsNullOrEmpty(TblCaption))
				TblCaption = common.caption(TblName);

			// Default user level security from database (reports only keep the list permission)
			if (TblType == "REPORT")
				TblSecurity = common.ReportSecDefault(AGPVars.PROJ.DB.SecDefault);
			else
				TblSecurity = AGPVars.PROJ.DB.SecDefault;
		}

		//==== Set table key from the primary key fields
		public void SetTblKey()
		{
			// Collects primary key names in list order. A table with no primary key fields gets an
			// empty key.
			List<string> aKey = new List<string>();
			foreach (AGPField Fld in _Fields)
			{
				if (Fld.FldIsPrimaryKey)
					aKey.Add(Fld.FldName);
			}
			string sKey = String.Join("\r\n", aKey.ToArray());
			// Assigns only on change, so an unchanged key does not set IsDirty.
			if (TblKey != sKey)
				TblKey = sKey;
		}

		//==== Parse custom SQL, set source table/field of the fields
		public void ParseCustomSql()
		{
			// Fills FldSourceTable and FldSourceField for fields named in the custom SQL. Fields
			// it cannot match keep their old values. For "SELECT o.id, c.name AS cname FROM orders
			// o JOIN customers AS c ON o.cid = c.id", the fields id and cname get the sources
			// orders.id and customers.name.
			string sSql = TblCustomSQL;
			if (String.IsNullOrEmpty(sSql)) return;

			// SELECT list and FROM clause
			int iSelect = FindKeyword(sSql, 0, new string[] { "SELECT" });
			if (iSelect < 0) return;
			// 6 is the length of "SELECT" and 4 the length of "FROM", so the searches and
			// substrings start just past each keyword.
			int iFrom = FindKeyword(sSql, iSelect + 6, new string[] { "FROM" });
			if (iFrom < 0) return;
			string sSelect = sSql.Substring(iSelect + 6, iFrom - iSelect - 6).Trim();
			// The FROM clause ends at the first top-level clause keyword, or at the end of the
			// text when there is none.
			int iEnd = FindKeyword(sSql, iFrom + 4, new string[] { "WHERE", "GROUP", "HAVING", "ORDER", "UNION", "LIMIT", "WINDOW", "FETCH", "OFFSET", "FOR" });
			string sFrom = (iEnd < 0) ? sSql.Substring(iFrom + 4) : sSql.Substring(iFrom + 4, iEnd - iFrom - 4);

			// Tables (and aliases) in FROM clause
			List<string> aTables = new List<string>();
			// Maps both table names and aliases to the bare table name, ignoring case, so a
			// qualifier such as "O" or "orders" resolves to orders.
			Dictionary<string, string> dAlias = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string sPart in SplitTopLevel(sFrom, ","))
			{
				// Each comma-separated part is split again at top-level JOIN. " orders o JOIN
				// customers c ON ..." gives " orders o " and " customers c ON ...".
				foreach (string sJoin in SplitKeyword(sPart, "JOIN"))
				{
					string sRef = sJoin;
					int iOn = FindKeyword(sRef, 0, new string[] { "ON", "USING" });
					// The join condition is dropped so that only the table reference and its alias
					// remain.
					if (iOn >= 0) sRef = sRef.Substring(0, iOn);
					List<string> aWords = SplitTopLevel(sRef, " ");
					// Removes join modifiers left at either end. "orders o LEFT OUTER" keeps only
					// "orders o".
					while (aWords.Count > 0 && IsJoinWord(aWords[aWords.Count - 1]))
						aWords.RemoveAt(aWords.Count - 1);
					while (aWords.Count > 0 && IsJoinWord(aWords[0]))
						aWords.RemoveAt(0);
					// References that start with a parenthesis, such as derived tables, are
					// skipped.
					if (aWords.Count == 0 || aWords[0].StartsWith("(")) continue;
					List<string> aName = SplitIdentifier(aWords[0]);
					if (aName == null) continue;
					// For "dbo.orders" only the last part, orders, is used as the table name.
					string sTable = aName[aName.Count - 1];
					aTables.Add(sTable);
					dAlias[sTable] = sTable;
					// With "customers AS c" the alias is the third word; with "customers c" it is
					// the second. Aliases with more than one part are ignored.
					int iAlias = (aWords.Count >= 3 && aWords[1].ToUpperInvariant() == "AS") ? 2 : 1;
					if (aWords.Count > iAlias)
					{
						List<string> aAlias = SplitIdentifier(aWords[iAlias]);
						if (aAlias != null && aAlias.Count == 1)
							dAlias[aAlias[0]] = sTable;
					}
				}
			}

			// Remove DISTINCT / ALL / TOP n
			List<string> aHead = SplitTopLevel(sSelect, " ");
			// Strips leading DISTINCT and ALL words, plus TOP with its next word and an optional
			// PERCENT. "TOP 10 PERCENT a" leaves "a".
			while (aHead.Count > 0)
			{
				string sWord = aHead[0].ToUpperInvariant();
				if (sWord == "DISTINCT" || sWord == "ALL")
				{
					aHead.RemoveAt(0);
				}
				else if (sWord == "TOP" && aHead.Count > 1)
				{
					aHead.RemoveRange(0, 2);
					if (aHead.Count > 0 && aHead[0].ToUpperInvariant() == "PERCENT") aHead.RemoveAt(0);
				}
				else
				{
					break;
				}
			}
			// The remaining words are rejoined with single spaces before the list is split at
			// top-level commas.
			sSelect = String.Join(" ", aHead.ToArray());

			// Select list items
			List<AGPField> aDone = new List<AGPField>(); // fields set by this parse
			foreach (string sItem in SplitTopLevel(sSelect, ","))
			{
				string sExpr = sItem.Trim();
				string sAlias = String.Empty;
				// The last top-level AS is used, so the AS inside "CAST(x AS int) AS y" is skipped
				// and y is the alias. A multi-part alias skips the whole item.
				int iAs = FindLastKeyword(sExpr, "AS");
				if (iAs >= 0)
				{
					List<string> aAlias = SplitIdentifier(sExpr.Substring(iAs + 2).Trim());
					if (aAlias == null || aAlias.Count != 1) continue;
					sAlias = aAlias[0];
					sExpr = sExpr.Substring(0, iAs).Trim();
				}
				else
				{
					// An implicit alias is recognized only for exactly two words where the first
					// is an identifier. "c.name cname" gives the alias cname; "COUNT(*) n" is not
					// an identifier and is skipped below.
					List<string> aWords = SplitTopLevel(sExpr, " ");
					if (aWords.Count == 2 && SplitIdentifier(aWords[0]) != null)
					{
						List<string> aAlias = SplitIdentifier(aWords[1]);
						if (aAlias != null && aAlias.Count == 1 && aAlias[0] != "*")
						{
							sAlias = aAlias[0];
							sExpr = aWords[0];
						}
					}
				}
				List<string> aCol = SplitIdentifier(sExpr);
				// Function calls, literals and arithmetic are not identifiers, so they get no
				// source.
				if (aCol == null) continue; // expression, no source field
				string sCol = aCol[aCol.Count - 1];
				string sQualifier = (aCol.Count >= 2) ? aCol[aCol.Count - 2] : String.Empty;
				List<string> aSrcTables = new List<string>();
				if (!String.IsNullOrEmpty(sQualifier))
				{
					string sTable;
					// A qualifier not found among the FROM tables or aliases is used as a table
					// name as it stands.
					aSrcTables.Add(dAlias.TryGetValue(sQualifier, out sTable) ? sTable : sQualifier);
				}
				else
				{
					// An unqualified column is searched in every FROM table.
					aSrcTables.AddRange(aTables);
				}
				// "*" or "t.*" copies sources for each field of this table whose name matches a
				// field of the source table, ignoring case after an exact-case try.
				if (sCol == "*")
				{
					// All fields of the source table(s)
					foreach (string sTable in aSrcTables)
					{
						AGPTable SrcTbl = FindProjectTable(sTable);
						if (SrcTbl == null) continue;
						foreach (AGPField SrcFld in SrcTbl._Fields)
						{
							AGPField Fld = FindField(this, SrcFld.FldName);
							if (Fld != null && !aDone.Contains(Fld)) // first table wins
							{
								Fld.FldSourceTable = SrcTbl.TblName;
								Fld.FldSourceField = SrcFld.FldName;
								aDone.Add(Fld);
							}
						}
					}
				}
				else
				{
					// The field in this table is looked up by alias when there is one, otherwise
					// by column name. The column itself is looked up in the source tables.
					AGPField Fld = FindField(this, String.IsNullOrEmpty(sAlias) ? sCol : sAlias);
					if (Fld == null) continue;
					AGPTable SrcTbl = null;
					AGPField SrcFld = null;
					foreach (string sTable in aSrcTables)
					{
						AGPTable t = FindProjectTable(sTable);
						AGPField f = (t != null) ? FindField(t, sCol) : null;
						if (f != null)
						{
							// If the column is found in two candidate tables, no source is set for
							// this item.
							if (SrcTbl != null) // ambiguous
							{
								SrcTbl = null;
								break;
							}
							SrcTbl = t;
							SrcFld = f;
						}
					}
					if (SrcTbl != null)
					{
						Fld.FldSourceTable = SrcTbl.TblName;
						Fld.FldSourceField = SrcFld.FldName;
						aDone.Add(Fld);
					}
				}
			}
		}

		// Project table by name (exact case first), without changing the current table
		private static AGPTable FindProjectTable(string sName)
		{
			// Exact-case match first, then a case-insensitive one across the project's table list.
			AGPTable t = AGPVars.PROJ.DB._Tables.Find(Tbl => Tbl.TblName == sName);
			if (t == null)
				t = AGPVars.PROJ.DB._Tables.Find(Tbl => Tbl.TblName.ToLowerInvariant() == sName.ToLowerInvariant());
			return t;
		}

		// Field by name (exact case first), without changing the current field
		private static AGPField FindField(AGPTable t, string sName)
		{
			AGPField f = t._Fields.Find(Fld => Fld.FldName == sName);
			if (f == null)
				f = t._Fields.Find(Fld => Fld.FldName.ToLowerInvariant() == sName.ToLowerInvariant());
			return f;
		}

		/// <summary>
		/// Join modifiers stripped from table references. The comparison ignores case.
		/// </summary>
		private static bool IsJoinWord(string s)
		{
			switch (s.ToUpperInvariant())
			{
				case "INNER":
				case "LEFT":
				case "RIGHT":
				case "FULL":
				case "OUTER":
				case "CROSS":
				case "NATURAL":
				case "STRAIGHT_JOIN":
					return true;
				default:
					return false;
			}
		}

		// Closing character of a quote (or 0 if c does not start a quote)
		private static char CloseQuote(char c)
		{
			// Returns the closing character for ' " ` and [, and 0 for anything else.
			switch (c)
			{
				case '\'': return '\'';
				case '"': return '"';
				case '`': return '`';
				case '[': return ']';
				default: return (char)0;
			}
		}

		private static bool IsWordChar(char c)
		{
			// Characters that may continue an identifier or keyword. They also decide word
			// boundaries in KeywordAt.
			return Char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#' || c == '@';
		}

		// Flags of characters outside quotes and parentheses
		private static bool[] TopLevel(string s)
		{
			// Marks each position that lies outside quotes and parentheses. Quote characters and
			// parentheses are themselves marked false. In "a(b)c" only a and c are true. A ')'
			// with no matching '(' is ignored.
			bool[] top = new bool[s.Length];
			int depth = 0;
			char quote = (char)0;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (quote != (char)0)
				{
					if (c == quote) quote = (char)0;
					continue;
				}
				char q = CloseQuote(c);
				if (q != (char)0)
				{
					quote = q;
					continue;
				}
				if (c == '(')
				{
					depth++;
					continue;
				}
				if (c == ')')
				{
					if (depth > 0) depth--;
					continue;
				}
				top[i] = (depth == 0);
			}
			return top;
		}

		private static bool KeywordAt(string s, bool[] top, int i, string kw)
		{
			// A match needs a top-level start, non-word characters on both sides, and a
			// case-insensitive text match. Thus "FROM" matches in "x FROM y" but not in "FROMAGE"
			// or "my_from".
			if (i + kw.Length > s.Length) return false;
			if (!top[i]) return false;
			if (i > 0 && IsWordChar(s[i - 1])) return false;
			if (i + kw.Length < s.Length && IsWordChar(s[i + kw.Length])) return false;
			return String.Compare(s, i, kw, 0, kw.Length, StringComparison.OrdinalIgnoreCase) == 0;
		}

		// Position of the first top-level keyword at or after start, -1 if not found
		private static int FindKeyword(string s, int start, string[] keywords)
		{
			// Keywords are tried at each position in turn, so the earliest occurrence of any
			// listed keyword wins. A negative start is treated as 0.
			bool[] top = TopLevel(s);
			for (int i = Math.Max(start, 0); i < s.Length; i++)
			{
				foreach (string kw in keywords)
				{
					if (KeywordAt(s, top, i, kw)) return i;
				}
			}
			return -1;
		}

		// Position of the last top-level keyword, -1 if not found
		private static int FindLastKeyword(string s, string kw)
		{
			bool[] top = TopLevel(s);
			// Scans backwards from the last place the keyword could start.
			for (int i = s.Length - kw.Length; i >= 0; i--)
			{
				if (KeywordAt(s, top, i, kw)) return i;
			}
			return -1;
		}

		// Split by top-level keyword
		private static List<string> SplitKeyword(string s, string kw)
		{
			// Always returns at least one part, which may be empty or contain spaces. "a JOIN b"
			// gives "a " and " b".
			List<string> list = new List<string>();
			bool[] top = TopLevel(s);
			int last = 0;
			for (int i = 0; i < s.Length; i++)
			{
				if (KeywordAt(s, top, i, kw))
				{
					list.Add(s.Substring(last, i - last));
					last = i + kw.Length;
					// The loop's increment resumes the scan at the first character after the
					// keyword.
					i = last - 1;
				}
			}
			list.Add(s.Substring(last));
			return list;
		}

		// Split by top-level separator ("," or " " = any white space), empty parts removed
		private static List<string> SplitTopLevel(string s, string sep)
		{
			// Only separators at top level split. "COALESCE(a, b), c" split by "," gives
			// "COALESCE(a, b)" and "c". A space separator splits on any white space.
			List<string> list = new List<string>();
			bool[] top = TopLevel(s);
			int last = 0;
			// The loop runs to s.Length inclusive so the text after the last separator is flushed
			// as a final part.
			for (int i = 0; i <= s.Length; i++)
			{
				bool split = (i == s.Length);
				if (!split && top[i])
					split = (sep == " ") ? Char.IsWhiteSpace(s[i]) : (s[i] == sep[0]);
				if (split)
				{
					string part = s.Substring(last, i - last).Trim();
					if (part != String.Empty) list.Add(part);
					last = i + 1;
				}
			}
			return list;
		}

		// Parts of a (quoted) identifier such as schema.table.field or t.*, null if not an identifier
		private static List<string> SplitIdentifier(string s)
		{
			// "[dbo].[Orders]" gives dbo and Orders, and "t.*" gives t and *. Returns null for
			// text such as "SUM(x)", "1", "a." or "*.a".
			List<string> list = new List<string>();
			int i = 0;
			s = s.Trim();
			if (s == String.Empty) return null;
			while (i < s.Length)
			{
				char c = s[i];
				char q = CloseQuote(c);
				// Single quotes delimit string literals, not identifiers, so they fall through to
				// the null branch. A quoted part ends at the first closing character.
				if (q != (char)0 && c != '\'')
				{
					int j = s.IndexOf(q, i + 1);
					if (j < 0) return null;
					list.Add(s.Substring(i + 1, j - i - 1));
					i = j + 1;
				}
				else if (c == '*')
				{
					list.Add("*");
					i++;
				}
				else if (Char.IsLetter(c) || c == '_')
				{
					int j = i;
					while (j < s.Length && IsWordChar(s[j])) j++;
					list.Add(s.Substring(i, j - i));
					i = j;
				}
				else
				{
					return null;
				}
				if (i < s.Length)
				{
					// Consecutive parts must be separated by exactly one dot, and a trailing dot
					// is rejected.
					if (s[i] != '.') return null;
					i++;
					if (i == s.Length) return null;
				}
			}
			// A star is allowed only as the last part.
			if (list.IndexOf("*") >= 0 && list.IndexOf("*") != list.Count - 1) return null;
			return list;
		}

		#endregion

		#region "AGPTable Privates"
		/// <summary>
		/// State shared by the field and chart lookups; the sequences start at 0 until a lookup
		/// succeeds.
		/// </summary>
		private string m_CurrentFldName = String.Empty;
		private int m_CurrentFldSeq = 0;
		private string m_CurrentChartName = String.Empty;
		private int m_CurrentChartSeq = 0;
		#endregion

		#region "AGPTable Constructors"
		/// <summary>
		/// Defaults are loaded from the registry at construction. Through the setters, this sets
		/// IsDirty for every value applied.
		/// </summary>
		internal AGPTable()
		{
			LoadDefault();
		}
		#endregion

		#region "AGPTable Defaults"
		/// <summary>
		/// Each value name under the table settings key of the current user is matched to a public
		/// writable property of the same name. Names with no match are ignored, and a value that
		/// fails to convert or set is skipped.
		/// </summary>
		private void LoadDefault()
		{
			// Load default values from the registry settings (Table section)
			RegistryKey rkCU_ST = Registry.CurrentUser.OpenSubKey(common.reg_Section_Settings_Table);
			if (rkCU_ST != null)
			{
				foreach (string sName in rkCU_ST.GetValueNames())
				{
					object oValue = rkCU_ST.GetValue(sName);
					PropertyInfo prop = GetType().GetProperty(sName);
					if (prop != null && prop.CanWrite)
					try
					{
						// bool, int and Int64 properties are converted, so a DWORD 1 becomes true.
						// Any other property receives the raw registry object, which must already
						// be of the property's type.
						if (prop.PropertyType == typeof(bool))
							prop.SetValue(this, Convert.ToBoolean(oValue), null);
						else if (prop.PropertyType == typeof(int))
							prop.SetValue(this, Convert.ToInt32(oValue), null);
						else if (prop.PropertyType == typeof(Int64))
							prop.SetValue(this, Convert.ToInt64(oValue), null);
						else
							prop.SetValue(this, oValue, null);
					}
					catch (Exception) { }
				}
			}
		}
		#endregion
	}

	//===================================================================
	// AGPDashboardItem (item of a dashboard report)
	//
	[Serializable]
	public class AGPDashboardItem
	{
		/// <summary>
		/// One dashboard entry, saved as Type, SourceTable and SourceChart attributes using the
		/// same null-to-empty and IsDirty setter pattern as AGPTable.
		/// </summary>
		[XmlAttribute("Type")]
		public string Type // table or chart
		{
			get { return _Type; }
			set { AGPVars.IsDirty = true; _Type = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _Type = String.Empty;

		[XmlAttribute("SourceTable")]
		public string SourceTable // Source table name
		{
			get { return _SourceTable; }
			set { AGPVars.IsDirty = true; _SourceTable = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _SourceTable = String.Empty;

		[XmlAttribute("SourceChart")]
		public string SourceChart // Source chart name (chart items)
		{
			get { return _SourceChart; }
			set { AGPVars.IsDirty = true; _SourceChart = !String.IsNullOrEmpty(value) ? value : String.Empty; }
		}
		private string _SourceChart = String.Empty;
	}
}
