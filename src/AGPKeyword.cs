using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace DORLERO
{
	// Reserved words (loaded from the file common.LoadRegDefault("Keyword") finds)
	public class AGPKeyword
	{
		internal List<string> Keywords = new List<string>();

		// Load <keyword>word</keyword> nodes; an empty path or a missing file leaves the list empty
		public bool Load(string FileName)
		{
			Keywords.Clear();
			if (string.IsNullOrEmpty(FileName) || !File.Exists(FileName))
				return false;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(FileName);
				foreach (XmlNode n in doc.DocumentElement.SelectNodes("keyword"))
				{
					string s = n.InnerText.Trim();
					if (!string.IsNullOrEmpty(s) && !Keywords.Contains(s))
						Keywords.Add(s);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
