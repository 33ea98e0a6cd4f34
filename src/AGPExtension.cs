using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DORLERO
{
	/// <summary>
	/// An extension used by the project, saved as an Extension element of the project file.
	/// PROJ holds the extension's own project/database/table/chart/field properties.
	/// </summary>
	[Serializable]
	public class AGPExtension
	{
		[XmlAttribute("Name")]
		public string Name
		{
			get { return _Name; }
			set { AGPVars.IsDirty = true; _Name = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _Name = string.Empty;

		// Extension client seq, not saved to project file, set programatically
		[XmlIgnore]
		[JsonIgnore]
		public int Seq { get; set; }

		// Name of the extension's XML file (in Folder)
		[XmlAttribute("XmlFile")]
		public string XmlFile
		{
			get { return _XmlFile; }
			set { AGPVars.IsDirty = true; _XmlFile = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _XmlFile = string.Empty;

		// Template file of the extension (in Folder)
		[XmlAttribute("Template")]
		public string Template
		{
			get { return _Template; }
			set { AGPVars.IsDirty = true; _Template = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _Template = string.Empty;

		// Folder of the extension files, looked up from the registry on load/generation
		[XmlIgnore]
		public string Folder
		{
			get { return _Folder; }
			set { _Folder = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _Folder = string.Empty;

		[XmlIgnore]
		public bool Enabled
		{
			get { return _Enabled; }
			set { AGPVars.IsDirty = true; _Enabled = value; }
		}
		private bool _Enabled = false;

		[JsonIgnore]
		[XmlAttribute("Enabled")]
		public string Enabled_Serialized
		{
			get { return Enabled ? "1" : "0"; }
			set { Enabled = value == "1"; }
		}

		// View/edit template extensions are set up for generation and removed before saving
		[XmlIgnore]
		public bool IsViewTemplate { get; set; }

		[XmlIgnore]
		public bool IsEditTemplate { get; set; }

		// Extension properties
		[XmlElement("ExtProject")]
		public AGPExtProj PROJ = new AGPExtProj();
	}
}
