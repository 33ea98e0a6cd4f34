/*
 * Represents one menu entry, with each typed property backed by a private field; every setter
 * marks the project dirty through AGPVars.IsDirty, and the string setters store null as an empty
 * string. The int and bool properties are hidden from XML and reach the file through *_Serialized
 * string twins, while JSON sees the typed properties and skips the twins. Items point to their
 * parent through MenuParentId, where -1 means top level, and AGPProject.SortMenu builds the
 * display order from this.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DORLERO
{
	/// <summary>
	/// A menu item, saved as a Menu element of the project file
	/// </summary>
	[Serializable]
	public class AGPMenu
	{
		[XmlIgnore]
		public int MenuId // Menu id
		{
			get { return _MenuId; }
			set { AGPVars.IsDirty = true; _MenuId = value; }
		}
		/// <summary>
		/// Defaults to 0. AGPProject.AddMenu replaces a requested id of -1 or below, or one already
		/// in use, with the current maximum id plus one.
		/// </summary>
		private int _MenuId = 0;

		[JsonIgnore]
		[XmlAttribute("MenuId")]
		public string MenuId_Serialized
		{
			get { return MenuId.ToString(); }
			// An empty attribute loads as 0, while non-numeric text makes Convert.ToInt32 throw a
			// FormatException.
			set { MenuId = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("MenuText")]
		public string MenuText // Menu text
		{
			get { return _MenuText; }
			set { AGPVars.IsDirty = true; _MenuText = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _MenuText = string.Empty;

		[XmlIgnore]
		public int MenuParentId // Parent menu id, -1 for root
		{
			get { return _MenuParentId; }
			set { AGPVars.IsDirty = true; _MenuParentId = value; }
		}
		/// <summary>
		/// -1 marks a top-level item. When an item is deleted, AGPProject.DeleteMenu sets its
		/// direct children back to -1.
		/// </summary>
		private int _MenuParentId = -1;

		[JsonIgnore]
		[XmlAttribute("MenuParentId")]
		public string MenuParentId_Serialized
		{
			get { return MenuParentId.ToString(); }
			// An empty attribute loads as -1 (top level), not 0, to match the field default.
			set { MenuParentId = Convert.ToInt32(string.IsNullOrEmpty(value) ? "-1" : value); }
		}

		[XmlIgnore]
		public bool MenuGroup // Menu group
		{
			get { return _MenuGroup; }
			set { AGPVars.IsDirty = true; _MenuGroup = value; }
		}
		private bool _MenuGroup = false;

		[JsonIgnore]
		[XmlAttribute("MenuGroup")]
		public string MenuGroup_Serialized
		{
			get { return MenuGroup ? "1" : "0"; }
			// Only the exact text "1" reads as true.
			set { MenuGroup = value == "1"; }
		}

		[XmlAttribute("MenuSource")]
		public string MenuSource // Menu source
		{
			get { return _MenuSource; }
			set { AGPVars.IsDirty = true; _MenuSource = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _MenuSource = string.Empty;

		[XmlAttribute("MenuExtUrl")]
		public string MenuExtUrl // External URL
		{
			get { return _MenuExtUrl; }
			set { AGPVars.IsDirty = true; _MenuExtUrl = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _MenuExtUrl = string.Empty;

		[XmlIgnore]
		public int MenuAnonymous // Anonymous access
		{
			get { return _MenuAnonymous; }
			set { AGPVars.IsDirty = true; _MenuAnonymous = value; }
		}
		private int _MenuAnonymous = 0;

		[JsonIgnore]
		[XmlAttribute("MenuAnonymous")]
		public string MenuAnonymous_Serialized
		{
			get { return MenuAnonymous.ToString(); }
			set { MenuAnonymous = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlAttribute("MenuSecurity")]
		public string MenuSecurity // Security
		{
			get { return _MenuSecurity; }
			set { AGPVars.IsDirty = true; _MenuSecurity = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _MenuSecurity = string.Empty;

		[XmlAttribute("MenuUrl")]
		public string MenuUrl // Table name (Table), table|chart (Chart) or custom URL
		{
			get { return _MenuUrl; }
			set { AGPVars.IsDirty = true; _MenuUrl = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _MenuUrl = string.Empty;

		[XmlAttribute("MenuType")]
		public string MenuType // Table, Chart, ...
		{
			get { return _MenuType; }
			set { AGPVars.IsDirty = true; _MenuType = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _MenuType = string.Empty;

		[XmlIgnore]
		public bool MenuCustomUrl // True if custom URL (not a table/chart menu)
		{
			get { return _MenuCustomUrl; }
			set { AGPVars.IsDirty = true; _MenuCustomUrl = value; }
		}
		/// <summary>
		/// When this is false, MenuUrl must name a table (or table|chart), and AddMenu and
		/// ChangeMenu reject an empty URL or a type/url pair that another item already uses.
		/// ChangeMenu refuses to flip this flag.
		/// </summary>
		private bool _MenuCustomUrl = false;

		[JsonIgnore]
		[XmlAttribute("MenuCustomUrl")]
		public string MenuCustomUrl_Serialized
		{
			get { return MenuCustomUrl ? "1" : "0"; }
			set { MenuCustomUrl = value == "1"; }
		}

		[XmlIgnore]
		public int MenuLevel // Menu level
		{
			get { return _MenuLevel; }
			set { AGPVars.IsDirty = true; _MenuLevel = value; }
		}
		private int _MenuLevel = 0;

		[JsonIgnore]
		[XmlAttribute("MenuLevel")]
		public string MenuLevel_Serialized
		{
			get { return MenuLevel.ToString(); }
			set { MenuLevel = Convert.ToInt32(string.IsNullOrEmpty(value) ? "0" : value); }
		}

		[XmlIgnore]
		public bool MenuShow // Show menu item
		{
			get { return _MenuShow; }
			set { AGPVars.IsDirty = true; _MenuShow = value; }
		}
		/// <summary>
		/// Items show by default. A file without a MenuShow attribute never calls the serialized
		/// setter, so the item stays visible.
		/// </summary>
		private bool _MenuShow = true;

		[JsonIgnore]
		[XmlAttribute("MenuShow")]
		public string MenuShow_Serialized
		{
			get { return MenuShow ? "1" : "0"; }
			set { MenuShow = value == "1"; }
		}

		[XmlIgnore]
		public int MenuDisplayOrder // Display order
		{
			get { return _MenuDisplayOrder; }
			set { AGPVars.IsDirty = true; _MenuDisplayOrder = value; }
		}
		/// <summary>
		/// SortMenu orders siblings ascending by this value, so an item left at -1 comes before
		/// siblings with order 0 or above.
		/// </summary>
		private int _MenuDisplayOrder = -1;

		[JsonIgnore]
		[XmlAttribute("MenuDisplayOrder")]
		public string MenuDisplayOrder_Serialized
		{
			get { return MenuDisplayOrder.ToString(); }
			// An empty attribute loads as -1, to match the field default.
			set { MenuDisplayOrder = Convert.ToInt32(string.IsNullOrEmpty(value) ? "-1" : value); }
		}

		[XmlAttribute("MenuIconClass")]
		public string MenuIconClass // Icon CSS class
		{
			get { return _MenuIconClass; }
			set { AGPVars.IsDirty = true; _MenuIconClass = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _MenuIconClass = string.Empty;
	}
}
