using System;
using System.Reflection;

namespace DORLERO
{
	// View over the project's link databases (AGPVars.PROJ.LinkDBs), like AGPTables over PROJ.DB
	[DefaultMember("Item")]
	public class AGPDatabases
	{
		public bool DBExist(string Index) { return AGPVars.PROJ.LinkDBExist(Index); }
		public AGPLinkDatabase Item(string Index) { return AGPVars.PROJ.LinkDBItem(Index); }
		internal AGPDatabases() { }
	}
}
