using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace DORLERO
{
	// Defaults of settings, from the settings file common.LoadRegDefault("ConfigFile") finds:
	// one element per section (e.g. <Project>) under the root, holding
	// <Attribute name="" type="Boolean|Integer|Long|Single|Double|String" default=""/> nodes.
	public class AGPSettings
	{
		private class AGSetting
		{
			internal string Section = string.Empty;
			internal string Name = string.Empty;
			internal string Type = "String";
			internal string Default = string.Empty;
		}

		private List<AGSetting> _Settings = new List<AGSetting>();

		// Read the settings file and add the project settings missing from Properties, with their default values
		public void Load(ref List<AGPProject.AGProperty> Properties)
		{
			LoadFile();
			if (Properties == null)
				Properties = new List<AGPProject.AGProperty>();
			foreach (AGSetting s in _Settings)
			{
				if (s.Section != "Project")
					continue;
				if (Properties.Exists(p => p.Id == s.Name))
					continue;
				AGPProject.AGProperty prop = new AGPProject.AGProperty();
				prop.Id = s.Name;
				prop.Type = s.Type;
				prop.Value = common.cData2(s.Default, s.Type);
				Properties.Add(prop);
			}
		}

		private void LoadFile()
		{
			_Settings.Clear();
			string sFile = common.LoadRegDefault("ConfigFile");
			if (string.IsNullOrEmpty(sFile) || !File.Exists(sFile))
				return;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(sFile);
				foreach (XmlNode sec in doc.DocumentElement.ChildNodes)
				{
					if (sec.NodeType != XmlNodeType.Element)
						continue;
					foreach (XmlNode n in sec.SelectNodes("Attribute"))
					{
						AGSetting s = new AGSetting();
						s.Section = sec.Name;
						s.Name = common.GetNodeAtt(n, "name");
						s.Type = common.cType(common.GetNodeAtt(n, "type"));
						s.Default = common.GetNodeAtt(n, "default");
						if (!string.IsNullOrEmpty(s.Name))
							_Settings.Add(s);
					}
				}
			}
			catch (Exception)
			{
				_Settings.Clear();
			}
		}

		private AGSetting SettingItem(string Section, string Name)
		{
			return _Settings.Find(s => string.Equals(s.Section, Section, StringComparison.OrdinalIgnoreCase) && s.Name == Name);
		}

		// Type of a setting ("Boolean", "Integer", "Long", "Single", "Double" or "String"), or "" if not found
		public string LoadSettingType(string Section, string Name)
		{
			AGSetting s = SettingItem(Section, Name);
			return s != null ? s.Type : string.Empty;
		}

		// Default value of a setting, or "" if not found
		public string LoadSettingValue(string Section, string Name)
		{
			AGSetting s = SettingItem(Section, Name);
			return s != null ? s.Default : string.Empty;
		}
	}
}
