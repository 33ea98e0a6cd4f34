/*
 * Holds one custom script for the project file in XML and for JSON export. Each setter sets
 * AGPVars.IsDirty and stores null as an empty string. The script code is written to XML through
 * ScriptCode_Serialized as a CDATA section, so its text is kept as is rather than escaped. Seq is
 * left out of both formats.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DORLERO
{
	/// <summary>
	/// A custom script, saved as a CustomScript element of the project file; the code is written
	/// as a CDATA ScriptCode element
	/// </summary>
	[Serializable]
	public class AGPCustomScript
	{
		// Script client seq, not saved to project file, set programatically
		[XmlIgnore]
		[JsonIgnore]
		public int Seq { get; set; }

		[XmlAttribute("ScriptType")]
		public string ScriptType
		{
			get { return _ScriptType; }
			// The dirty flag is set even when the value does not change. XmlSerializer also calls
			// this setter while reading the file, so loading a project marks it dirty too.
			set { AGPVars.IsDirty = true; _ScriptType = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptType = string.Empty;

		[XmlAttribute("ScriptCodeType")]
		public string ScriptCodeType
		{
			get { return _ScriptCodeType; }
			set { AGPVars.IsDirty = true; _ScriptCodeType = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptCodeType = string.Empty;

		[XmlAttribute("ScriptName")]
		public string ScriptName
		{
			get { return _ScriptName; }
			set { AGPVars.IsDirty = true; _ScriptName = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptName = string.Empty;

		[XmlAttribute("ScriptLanguage")]
		public string ScriptLanguage
		{
			get { return _ScriptLanguage; }
			set { AGPVars.IsDirty = true; _ScriptLanguage = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptLanguage = string.Empty;

		[XmlAttribute("ScriptCtrlID")]
		public string ScriptCtrlID
		{
			get { return _ScriptCtrlID; }
			set { AGPVars.IsDirty = true; _ScriptCtrlID = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptCtrlID = string.Empty;

		// Level 1 key, e.g. the table name for table scripts
		[XmlAttribute("ScriptL1Key")]
		public string ScriptL1Key
		{
			get { return _ScriptL1Key; }
			set { AGPVars.IsDirty = true; _ScriptL1Key = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptL1Key = string.Empty;

		[XmlAttribute("ScriptL2Key")]
		public string ScriptL2Key
		{
			get { return _ScriptL2Key; }
			set { AGPVars.IsDirty = true; _ScriptL2Key = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptL2Key = string.Empty;

		/// <summary>
		/// ScriptCode is excluded from XML here and written instead by ScriptCode_Serialized under
		/// the same element name.
		/// </summary>
		[XmlIgnore]
		public string ScriptCode
		{
			get { return _ScriptCode; }
			set { AGPVars.IsDirty = true; _ScriptCode = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _ScriptCode = string.Empty;

		[JsonIgnore]
		[XmlElement("ScriptCode")]
		public XmlCDataSection ScriptCode_Serialized
		{
			get
			{
				// A throwaway XmlDocument is used only to create the CDATA node that the
				// serializer writes out.
				XmlDocument XML = new XmlDocument();
				return XML.CreateCDataSection(ScriptCode);
			}
			// On reading, the section's Value holds the raw code. It passes through the ScriptCode
			// setter, so it gets the same null handling and dirty flag.
			set { ScriptCode = (value == null) ? string.Empty : value.Value; }
		}
	}
}
