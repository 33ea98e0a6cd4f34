using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DORLERO
{
	/// <summary>
	/// A master/detail relationship between two tables, saved as a MasterDetail element of the
	/// project file with one Relation element per linked field pair
	/// </summary>
	[Serializable]
	public class AGPMasterDetail
	{
		// Master/detail client seq, not saved to project file, set programatically
		[XmlIgnore]
		[JsonIgnore]
		public int Seq { get; set; }

		[XmlAttribute("MasterTable")]
		public string MasterTable
		{
			get { return _MasterTable; }
			set { AGPVars.IsDirty = true; _MasterTable = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _MasterTable = string.Empty;

		[XmlAttribute("DetailTable")]
		public string DetailTable
		{
			get { return _DetailTable; }
			set { AGPVars.IsDirty = true; _DetailTable = string.IsNullOrEmpty(value) ? string.Empty : value; }
		}
		private string _DetailTable = string.Empty;

		// Linked fields
		[XmlElement("Relation")]
		public List<AGRelation> Relations = new List<AGRelation>();

		/// <summary>
		/// A master field linked to a detail field
		/// </summary>
		[Serializable]
		public class AGRelation
		{
			[XmlAttribute("MasterField")]
			public string MasterField
			{
				get { return _MasterField; }
				set { AGPVars.IsDirty = true; _MasterField = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _MasterField = string.Empty;

			[XmlAttribute("DetailField")]
			public string DetailField
			{
				get { return _DetailField; }
				set { AGPVars.IsDirty = true; _DetailField = string.IsNullOrEmpty(value) ? string.Empty : value; }
			}
			private string _DetailField = string.Empty;
		}
	}
}
