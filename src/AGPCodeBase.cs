/*
 * Holds ready-made code snippets read from one XML file and finds them by four text attributes.
 * Load clears the list before reading, so each call replaces the snippets rather than adding to
 * them. CodeSource and CodeExist both search through CodeItem, so they follow the same matching
 * rules.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DORLERO
{
	// Code base: ready-made code snippets, keyed by script type, code type, name and language
	// (loaded from the file common.LoadRegDefault("CodeBase") finds).
	public class AGPCodeBase
	{
		private class AGCode
		{
			internal string ScriptType = string.Empty;
			internal string CodeType = string.Empty;
			internal string Name = string.Empty;
			internal string Language = string.Empty;
			internal string Source = string.Empty;
		}

		private List<AGCode> _Codes = new List<AGCode>();

		// Load the code base file: <code type="" codetype="" name="" language="">source</code> nodes
		public bool Load(string FileName)
		{
			_Codes.Clear();
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(FileName);
				// Only the root element's direct children named code are read; any other nodes are
				// ignored.
				foreach (XmlNode n in doc.DocumentElement.SelectNodes("code"))
				{
					AGCode c = new AGCode();
					c.ScriptType = common.GetNodeAtt(n, "type");
					c.CodeType = common.GetNodeAtt(n, "codetype");
					c.Name = common.GetNodeAtt(n, "name");
					c.Language = common.GetNodeAtt(n, "language");
					// InnerText joins all text under the node, so the source may be plain text or
					// CDATA.
					c.Source = n.InnerText;
					_Codes.Add(c);
				}
				return true;
			}
			catch (Exception)
			{
				// Any exception, such as a missing file or malformed XML, makes Load return false.
				return false;
			}
		}

		private AGCode CodeItem(string ScriptType, string CodeType, string Name, string Language)
		{
			// All four fields are compared without regard to case, and a null argument is compared
			// as an empty string. When several entries match, Find returns the first one in file
			// order.
			return _Codes.Find(c => string.Equals(c.ScriptType, ScriptType ?? string.Empty, StringComparison.OrdinalIgnoreCase) &&
				string.Equals(c.CodeType, CodeType ?? string.Empty, StringComparison.OrdinalIgnoreCase) &&
				string.Equals(c.Name, Name ?? string.Empty, StringComparison.OrdinalIgnoreCase) &&
				string.Equals(c.Language, Language ?? string.Empty, StringComparison.OrdinalIgnoreCase));
		}

		public string CodeSource(string ScriptType, string CodeType, string Name, string Language)
		{
			AGCode c = CodeItem(ScriptType, CodeType, Name, Language);
			// A missing entry returns an empty string, just as an empty source does; use CodeExist
			// to tell the two apart.
			return c != null ? c.Source : string.Empty;
		}

		public bool CodeExist(string ScriptType, string CodeType, string Name, string Language)
		{
			return CodeItem(ScriptType, CodeType, Name, Language) != null;
		}
	}
}
