using System;
using System.Collections.Generic;
using System.Xml;

namespace AGPExtension
{
	/// <summary>
	/// One extension property; the lists of these are written to the project as JSON (see the
	/// Properties_Serialized bridges of the AGPExt* classes).
	/// </summary>
	[Serializable]
	public class AGExtProperty
	{
		public string Name { get; set; } = string.Empty;

		// Type name as in the extension XML: Boolean, Integer, Long, Single, Double or String
		public string Type { get; set; } = "String";

		public object Value { get; set; } = null;
	}

	/// <summary>
	/// Helpers working on an extension level's property list (project, database, table, chart, field).
	/// </summary>
	public class AGExtProperties
	{
		/// <summary>
		/// Loads the properties described by the Attribute nodes (name, type, default) selected by xpath.
		/// A property missing from the list is added with its default value. With init, every property
		/// is (re)set to its default; without it, existing values are kept and converted to the type.
		/// </summary>
		public void Load(XmlNode root, string xpath, ref List<AGExtProperty> list, bool init)
		{
			if (list == null)
				list = new List<AGExtProperty>();
			XmlNodeList nodes = root.SelectNodes(xpath);
			foreach (XmlNode node in nodes)
			{
				string name = DORLERO.common.GetNodeAtt(node, "name");
				if (string.IsNullOrEmpty(name))
					continue;
				string type = DORLERO.common.GetNodeAtt(node, "type");
				if (string.IsNullOrEmpty(type))
					type = "String";
				string def = DORLERO.common.GetNodeAtt(node, "default");
				AGExtProperty p = list.Find(x => x.Name == name);
				if (p == null)
				{
					p = new AGExtProperty();
					p.Name = name;
					p.Type = type;
					p.Value = DORLERO.common.cData(def, type);
					list.Add(p);
				}
				else
				{
					p.Type = type;
					p.Value = init ? DORLERO.common.cData(def, type) : ConvertValue(p.Value, type);
				}
			}
		}

		/// <summary>
		/// Sets a property value (converted to the property's type), adding the property if needed.
		/// </summary>
		public void SetProperty(ref List<AGExtProperty> list, string name, object val)
		{
			if (list == null)
				list = new List<AGExtProperty>();
			AGExtProperty p = list.Find(x => x.Name == name);
			if (p == null)
			{
				p = new AGExtProperty();
				p.Name = name;
				p.Type = GetValueType(val);
				list.Add(p);
			}
			p.Value = ConvertValue(val, p.Type);
			DORLERO.AGPVars.IsDirty = true;
		}

		/// <summary>
		/// Returns the property value, or null if the property does not exist.
		/// </summary>
		public object GetProperty(List<AGExtProperty> list, string name)
		{
			AGExtProperty p = (list == null) ? null : list.Find(x => x.Name == name);
			if (p == null)
				return null;
			return ConvertValue(p.Value, p.Type);
		}

		public bool PropertyExists(List<AGExtProperty> list, string name)
		{
			return list != null && list.Exists(x => x.Name == name);
		}

		// Values read back from JSON come as long/double/string; convert to the declared type.
		// String values are kept as they are (no quote removal, unlike defaults from the XML).
		private static object ConvertValue(object v, string t)
		{
			if (v == null)
				return null;
			if (string.IsNullOrEmpty(t) || t.ToLowerInvariant() == "string")
				return Convert.ToString(v);
			return DORLERO.common.cData(v, t);
		}

		private static string GetValueType(object v)
		{
			if (v is bool)
				return "Boolean";
			if (v is int)
				return "Integer";
			if (v is long)
				return "Long";
			if (v is float)
				return "Single";
			if (v is double)
				return "Double";
			return "String";
		}
	}
}
