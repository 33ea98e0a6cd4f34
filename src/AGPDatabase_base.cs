/*
 * Holds one database's connection and schema settings as properties that XmlSerializer writes as
 * attributes named after each property. The field-backed setters other than DBVar's set the shared
 * AGPVars.IsDirty flag, so any change marks the project as modified, including values applied
 * while a file is read. The string setters store null as an empty string, so getters never return
 * null. The bool DBUseServerMapPath reaches XML only through a "1"/"0" string twin, while DBVar,
 * DBDataTypeCompat, DBLoadSchema and DBLinkTableList stay out of the XML file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DORLERO
{
	// Connection and schema properties shared by the main database (AGPDatabase) and the link databases (AGPLinkDatabase).
	// Public read/write properties: AGP.CopyLinkDBPrps and AGPDatabase.LoadDefault copy them by reflection.
	[Serializable]
	public class AGPDatabase_base
	{
		#region "Attributes"
		/// <summary>
		/// Every string field starts empty rather than null, matching what the setters store, so no
		/// getter returns null even before any setter has run.
		/// </summary>
		private string _DBID = string.Empty;
		private string _DBName = string.Empty;
		private string _DBType = string.Empty;
		private string _DBPath = string.Empty;
		private string _DBPhyPath = string.Empty;
		private string _DBConnstr = string.Empty;
		private string _DBSchema = string.Empty;
		private string _DBHost = string.Empty;
		private string _DBPort = string.Empty;
		private string _DBUID = string.Empty;
		private string _DBPwd = string.Empty;
		private string _DBSID = string.Empty;
		private string _DBConnectionMethod = string.Empty;
		private string _DBURL = string.Empty;
		private string _DBEncoding = string.Empty;
		private string _DBDBMSName = string.Empty;
		private string _DBDBMSVer = string.Empty;
		private string _DBProviderName = string.Empty;
		private string _DBProviderVer = string.Empty;
		private string _DBQuoteS = string.Empty;
		private string _DBQuoteE = string.Empty;
		/// <summary>
		/// Defaults to false, which is also what a missing attribute or any attribute text other
		/// than "1" yields.
		/// </summary>
		private bool _DBUseServerMapPath = false;
		/// <summary>
		/// Empty means DBVar falls back to DBID, and the getter resolves this on every read, so a
		/// later DBID change shows through for as long as this field stays empty.
		/// </summary>
		private string _DBVar = string.Empty;
		#endregion
		#region "AGPDatabase_base Properties"
		// Database id: "DB" for the main database, the link id for a link database
		[XmlAttribute("DBID")]
		public string DBID { get { return _DBID; } set { AGPVars.IsDirty = true; _DBID = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		/// <summary>
		/// The attribute names repeat the property names, so renaming a property alone keeps the
		/// saved file format, but changing an attribute string breaks the reading of existing
		/// project files.
		/// </summary>
		[XmlAttribute("DBName")]
		public string DBName { get { return _DBName; } set { AGPVars.IsDirty = true; _DBName = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBType")]
		public string DBType { get { return _DBType; } set { AGPVars.IsDirty = true; _DBType = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBPath")]
		public string DBPath { get { return _DBPath; } set { AGPVars.IsDirty = true; _DBPath = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBPhyPath")]
		public string DBPhyPath { get { return _DBPhyPath; } set { AGPVars.IsDirty = true; _DBPhyPath = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBConnstr")]
		public string DBConnstr { get { return _DBConnstr; } set { AGPVars.IsDirty = true; _DBConnstr = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBSchema")]
		public string DBSchema { get { return _DBSchema; } set { AGPVars.IsDirty = true; _DBSchema = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBHost")]
		public string DBHost { get { return _DBHost; } set { AGPVars.IsDirty = true; _DBHost = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBPort")]
		public string DBPort { get { return _DBPort; } set { AGPVars.IsDirty = true; _DBPort = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBUID")]
		public string DBUID { get { return _DBUID; } set { AGPVars.IsDirty = true; _DBUID = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBPwd")]
		public string DBPwd { get { return _DBPwd; } set { AGPVars.IsDirty = true; _DBPwd = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBSID")]
		public string DBSID { get { return _DBSID; } set { AGPVars.IsDirty = true; _DBSID = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBConnectionMethod")]
		public string DBConnectionMethod { get { return _DBConnectionMethod; } set { AGPVars.IsDirty = true; _DBConnectionMethod = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBURL")]
		public string DBURL { get { return _DBURL; } set { AGPVars.IsDirty = true; _DBURL = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBEncoding")]
		public string DBEncoding { get { return _DBEncoding; } set { AGPVars.IsDirty = true; _DBEncoding = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBDBMSName")]
		public string DBDBMSName { get { return _DBDBMSName; } set { AGPVars.IsDirty = true; _DBDBMSName = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBDBMSVer")]
		public string DBDBMSVer { get { return _DBDBMSVer; } set { AGPVars.IsDirty = true; _DBDBMSVer = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBProviderName")]
		public string DBProviderName { get { return _DBProviderName; } set { AGPVars.IsDirty = true; _DBProviderName = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBProviderVer")]
		public string DBProviderVer { get { return _DBProviderVer; } set { AGPVars.IsDirty = true; _DBProviderVer = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBQuoteS")]
		public string DBQuoteS { get { return _DBQuoteS; } set { AGPVars.IsDirty = true; _DBQuoteS = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		[XmlAttribute("DBQuoteE")]
		public string DBQuoteE { get { return _DBQuoteE; } set { AGPVars.IsDirty = true; _DBQuoteE = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		/// <summary>
		/// Kept out of XML so that the bool is written only through DBUseServerMapPath_Serialized;
		/// JSON still carries this bool directly, because only the string twin is marked
		/// JsonIgnore.
		/// </summary>
		[XmlIgnore()]
		public bool DBUseServerMapPath { get { return _DBUseServerMapPath; } set { AGPVars.IsDirty = true; _DBUseServerMapPath = value; } }
		[JsonIgnore()]
		[XmlAttribute("DBUseServerMapPath")]
		public string DBUseServerMapPath_Serialized
		{
			// The getter emits "1" or "0", never "true" or "false", so a file written here always
			// reads back through the setter below.
			get { return DBUseServerMapPath ? "1" : "0"; }
			// Only the exact text "1" reads as true, and values such as "true", "0" or an empty
			// attribute read as false; because the value is assigned through DBUseServerMapPath,
			// loading it also sets IsDirty.
			set { DBUseServerMapPath = (value == "1"); }
		}
		// Variable name of the database in generated code (the id unless set; set from DBID for link databases when a project loads)
		[XmlIgnore()]
		public string DBVar { get { return string.IsNullOrEmpty(_DBVar) ? DBID : _DBVar; } set { _DBVar = string.IsNullOrEmpty(value) ? string.Empty : value; } }
		// SQL Server date/time types needing the compatible data type option (set before generation)
		[XmlIgnore()]
		public bool DBDataTypeCompat { get; set; } = false;
		// Load the schema only (schema copies of the project database)
		[XmlIgnore()]
		[JsonIgnore()]
		public bool DBLoadSchema { get; set; } = false;
		// Source table name -> project table name of the link tables to load
		[XmlIgnore()]
		[JsonIgnore()]
		public Dictionary<string, string> DBLinkTableList { get; set; } = new Dictionary<string, string>();
		#endregion
	}
}
