using System;
using System.Xml.Serialization;

namespace DORLERO
{
	// A link database of the project (AGPProject.LinkDBs), saved as <LinkDatabase>
	[Serializable]
	public class AGPLinkDatabase : AGPDatabase_base
	{
		// Position in AGPProject.LinkDBs (1-based), set when the project loads
		[XmlIgnore()]
		public int DBSeq { get; set; } = 0;
	}
}
