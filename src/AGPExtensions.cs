/*
 * Forwards every call to the global AGPVars.PROJ, so it always works on whichever project is
 * loaded at call time. Add, Delete, both Item overloads and Seq also make the found extension
 * current, and curName and curSeq report that extension.
 */
using System;
using System.Reflection;

namespace DORLERO
{
	/// <summary>
	/// View over AGPVars.PROJ._Extensions
	/// </summary>
	[DefaultMember("Item")]
	public class AGPExtensions
	{
		public string curName { get { return AGPVars.PROJ.CurrentExtensionName; } }
		public int curSeq { get { return AGPVars.PROJ.CurrentExtensionSequence; } }
		public bool Add(string Name) { return AGPVars.PROJ.AddExtension(Name); }
		public int Count() { return AGPVars.PROJ.ExtensionCount; }
		public bool Delete(string Index) { return AGPVars.PROJ.DeleteExtension(Index); }
		public bool ExtensionExist(string Index) { return AGPVars.PROJ.ExtensionExist(Index); }
		public AGPExtension Item(string Index) { return AGPVars.PROJ.ExtensionItem(Index); }
		/// <summary>
		/// Index is a 1-based list position.
		/// </summary>
		public AGPExtension Item(int Index) { return AGPVars.PROJ.ExtensionItem(Index); }
		public AGPExtension Seq(int Index) { return AGPVars.PROJ.ExtensionSeq(Index); }
		internal AGPExtensions() { }
	}
}
