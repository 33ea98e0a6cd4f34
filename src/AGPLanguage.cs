using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace DORLERO
{
	/// <summary>
	/// Language files used for generation and the project's translated phrases
	/// (AGPVars.PROJ.ProjectPhrases, MenuPhrases, TablePhrases, ChartPhrases and FieldPhrases).
	/// A language file is an XML file whose root element is ew-language, with attributes id (the
	/// language id, e.g. "en") and version (the product version the file is for), and the global
	/// phrases as global/phrase elements with id and value attributes.
	/// </summary>
	public class AGPLanguage
	{
		// A loaded language file
		private class AGLanguageFile
		{
			internal string FileName = string.Empty;
			internal string Id = string.Empty;
			internal string Version = string.Empty;
		}

		// Language files loaded for generation
		private List<AGLanguageFile> m_Files = new List<AGLanguageFile>();

		/// <summary>
		/// Project phrase, e.g. the translated project name
		/// </summary>
		[Serializable]
		public class AGProjectPhrase
		{
			[XmlAttribute("LanguageId")]
			public string LanguageId { get; set; } = string.Empty;

			[XmlAttribute("ProjectAttribute")]
			public string ProjectAttribute { get; set; } = string.Empty;

			[XmlAttribute("Phrase")]
			public string Phrase { get; set; } = string.Empty;
		}

		/// <summary>
		/// Menu phrase, e.g. the translated MenuText of a menu item
		/// </summary>
		[Serializable]
		public class AGMenuPhrase
		{
			[XmlAttribute("LanguageId")]
			public string LanguageId { get; set; } = string.Empty;

			[XmlAttribute("MenuId")]
			public int MenuId { get; set; } = 0;

			[XmlAttribute("MenuAttribute")]
			public string MenuAttribute { get; set; } = string.Empty;

			[XmlAttribute("Phrase")]
			public string Phrase { get; set; } = string.Empty;
		}

		/// <summary>
		/// Table phrase, e.g. the translated TblCaption of a table
		/// </summary>
		[Serializable]
		public class AGTablePhrase
		{
			[XmlAttribute("LanguageId")]
			public string LanguageId { get; set; } = string.Empty;

			[XmlAttribute("TableName")]
			public string TableName { get; set; } = string.Empty;

			[XmlAttribute("TableAttribute")]
			public string TableAttribute { get; set; } = string.Empty;

			[XmlAttribute("Phrase")]
			public string Phrase { get; set; } = string.Empty;
		}

		/// <summary>
		/// Chart phrase, e.g. the translated caption of a chart
		/// </summary>
		[Serializable]
		public class AGChartPhrase
		{
			[XmlAttribute("LanguageId")]
			public string LanguageId { get; set; } = string.Empty;

			[XmlAttribute("TableName")]
			public string TableName { get; set; } = string.Empty;

			[XmlAttribute("ChartName")]
			public string ChartName { get; set; } = string.Empty;

			[XmlAttribute("ChartAttribute")]
			public string ChartAttribute { get; set; } = string.Empty;

			[XmlAttribute("Phrase")]
			public string Phrase { get; set; } = string.Empty;
		}

		/// <summary>
		/// Field phrase, e.g. the translated FldCaption of a field
		/// </summary>
		[Serializable]
		public class AGFieldPhrase
		{
			[XmlAttribute("LanguageId")]
			public string LanguageId { get; set; } = string.Empty;

			[XmlAttribute("TableName")]
			public string TableName { get; set; } = string.Empty;

			[XmlAttribute("FieldName")]
			public string FieldName { get; set; } = string.Empty;

			[XmlAttribute("FieldAttribute")]
			public string FieldAttribute { get; set; } = string.Empty;

			[XmlAttribute("Phrase")]
			public string Phrase { get; set; } = string.Empty;
		}

		#region Language files
		/// <summary>
		/// Clears the list of loaded language files
		/// </summary>
		public void ResetFiles()
		{
			m_Files.Clear();
		}

		/// <summary>
		/// Loads a language file (full path) and remembers its id and version under its file name
		/// </summary>
		/// <returns>Returns false if the file cannot be loaded or is not a language file</returns>
		public bool Load(string FileName)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(FileName);
				XmlElement el = doc.DocumentElement;
				if (el == null || el.Name.ToLowerInvariant() != "ew-language")
					return false;
				string id = common.GetNodeAtt(el, "id");
				if (string.IsNullOrEmpty(id))
					return false;
				AGLanguageFile f = new AGLanguageFile();
				f.FileName = FileNamePart(FileName);
				f.Id = id;
				f.Version = common.GetNodeAtt(el, "version");
				m_Files.RemoveAll(x => x.FileName.ToLowerInvariant() == f.FileName.ToLowerInvariant());
				m_Files.Add(f);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the language id of a loaded language file (file name, may be quoted), or empty string
		/// </summary>
		public string GetFileId(string FileName)
		{
			AGLanguageFile f = FileItem(FileName);
			return (f != null) ? f.Id : string.Empty;
		}

		/// <summary>
		/// Returns the version of a loaded language file (file name, may be quoted), or empty string
		/// </summary>
		public string GetFileVersion(string FileName)
		{
			AGLanguageFile f = FileItem(FileName);
			return (f != null) ? f.Version : string.Empty;
		}

		private AGLanguageFile FileItem(string FileName)
		{
			string name = FileNamePart(AGPVars.doublequote(FileName)).ToLowerInvariant();
			return m_Files.Find(x => x.FileName.ToLowerInvariant() == name);
		}

		// File name without folder (folders may be joined with "\" or "/")
		private static string FileNamePart(string FileName)
		{
			int i = FileName.LastIndexOfAny(new char[] { '\\', '/' });
			return (i >= 0) ? FileName.Substring(i + 1) : FileName;
		}
		#endregion

		#region Phrases
		private static bool SameId(string s1, string s2)
		{
			return string.Equals(s1 ?? string.Empty, s2 ?? string.Empty, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns the project phrase for a language and project attribute, or empty string
		/// </summary>
		public string GetProjectPhrase(string LanguageId, string Attribute)
		{
			AGProjectPhrase p = AGPVars.PROJ.ProjectPhrases.Find(x => SameId(x.LanguageId, LanguageId) && SameId(x.ProjectAttribute, Attribute));
			return (p != null && p.Phrase != null) ? p.Phrase : string.Empty;
		}

		/// <summary>
		/// Returns the menu phrase for a language, menu id and menu attribute, or empty string
		/// </summary>
		public string GetMenuPhrase(string LanguageId, string MenuId, string Attribute)
		{
			AGMenuPhrase p = AGPVars.PROJ.MenuPhrases.Find(x => SameId(x.LanguageId, LanguageId) && x.MenuId.ToString() == MenuId && SameId(x.MenuAttribute, Attribute));
			return (p != null && p.Phrase != null) ? p.Phrase : string.Empty;
		}

		/// <summary>
		/// Returns the table phrase for a language, table and table attribute, or empty string
		/// </summary>
		public string GetTablePhrase(string LanguageId, string TableName, string Attribute)
		{
			AGTablePhrase p = AGPVars.PROJ.TablePhrases.Find(x => SameId(x.LanguageId, LanguageId) && x.TableName == TableName && SameId(x.TableAttribute, Attribute));
			return (p != null && p.Phrase != null) ? p.Phrase : string.Empty;
		}

		/// <summary>
		/// Returns the chart phrase for a language, table, chart and chart attribute, or empty string
		/// </summary>
		public string GetChartPhrase(string LanguageId, string TableName, string ChartName, string Attribute)
		{
			AGChartPhrase p = AGPVars.PROJ.ChartPhrases.Find(x => SameId(x.LanguageId, LanguageId) && x.TableName == TableName && x.ChartName == ChartName && SameId(x.ChartAttribute, Attribute));
			return (p != null && p.Phrase != null) ? p.Phrase : string.Empty;
		}

		/// <summary>
		/// Returns the field phrase for a language, table, field and field attribute, or empty string
		/// </summary>
		public string GetFieldPhrase(string LanguageId, string TableName, string FieldName, string Attribute)
		{
			AGFieldPhrase p = AGPVars.PROJ.FieldPhrases.Find(x => SameId(x.LanguageId, LanguageId) && x.TableName == TableName && x.FieldName == FieldName && SameId(x.FieldAttribute, Attribute));
			return (p != null && p.Phrase != null) ? p.Phrase : string.Empty;
		}

		/// <summary>
		/// Deletes the phrases of a menu item (all languages)
		/// </summary>
		public void DeleteMenuPhrase(int MenuId)
		{
			if (AGPVars.PROJ.MenuPhrases.RemoveAll(x => x.MenuId == MenuId) > 0)
				AGPVars.IsDirty = true;
		}

		/// <summary>
		/// Deletes the phrases of a table and of its charts and fields (all languages)
		/// </summary>
		public void DeleteTablePhrase(string TableName)
		{
			int n = AGPVars.PROJ.TablePhrases.RemoveAll(x => x.TableName == TableName);
			n += AGPVars.PROJ.ChartPhrases.RemoveAll(x => x.TableName == TableName);
			n += AGPVars.PROJ.FieldPhrases.RemoveAll(x => x.TableName == TableName);
			if (n > 0)
				AGPVars.IsDirty = true;
		}

		/// <summary>
		/// Renames a table in the table, chart and field phrases
		/// </summary>
		public void RenameTable(string OldName, string NewName)
		{
			foreach (AGTablePhrase p in AGPVars.PROJ.TablePhrases)
				if (p.TableName == OldName)
					p.TableName = NewName;
			foreach (AGChartPhrase p in AGPVars.PROJ.ChartPhrases)
				if (p.TableName == OldName)
					p.TableName = NewName;
			foreach (AGFieldPhrase p in AGPVars.PROJ.FieldPhrases)
				if (p.TableName == OldName)
					p.TableName = NewName;
		}
		#endregion
	}
}
