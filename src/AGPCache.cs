using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace DORLERO
{
	// Per-template cache: the folder holding the generated script modules, and an index of
	// (group, key) entries with the date and size of the file they were made from.
	// The index is kept in cache.xml in the cache folder, so it lasts across runs.
	public class AGPCache
	{
		private class AGCacheItem
		{
			internal string Group = string.Empty;
			internal string Key = string.Empty;
			internal DateTime Date = DateTime.MinValue;
			internal long Size = 0;
		}

		private List<AGCacheItem> _Items = new List<AGCacheItem>();

		private const string CacheFileName = "cache.xml";

		public string CacheFolder { get; private set; } = string.Empty;

		public AGPCache(string TemplateName)
		{
			try
			{
				CacheFolder = AGPVars.RootFolder + "\\Templates\\" + TemplateName + "\\Cache";
				common.ForceFolder(CacheFolder);
				LoadCacheFile();
			}
			catch (Exception e)
			{
				if (AGPVars.PROJ != null)
					AGPVars.PROJ.ProjErr = "Create cache folder " + CacheFolder + " failed: " + e.Message;
			}
		}

		private string CacheFile
		{
			get { return CacheFolder + "\\" + CacheFileName; }
		}

		private AGCacheItem CacheItem(string Group, string Key)
		{
			return _Items.Find(c => string.Equals(c.Group, Group, StringComparison.OrdinalIgnoreCase) &&
				string.Equals(c.Key, Key, StringComparison.OrdinalIgnoreCase));
		}

		// Check an entry: 0 = same date and size, 1 = changed, 2 = not cached
		public int CheckCache(string Group, string Key, DateTime Date, long Size)
		{
			AGCacheItem c = CacheItem(Group, Key);
			if (c == null)
				return 2;
			if (c.Date == Date && c.Size == Size)
				return 0;
			return 1;
		}

		// Add or update an entry
		public void AddCache(string Group, string Key, DateTime Date, long Size)
		{
			AGCacheItem c = CacheItem(Group, Key);
			if (c == null)
			{
				c = new AGCacheItem();
				c.Group = Group;
				c.Key = Key;
				_Items.Add(c);
			}
			c.Date = Date;
			c.Size = Size;
		}

		public void DeleteCache(string Group, string Key)
		{
			AGCacheItem c = CacheItem(Group, Key);
			if (c != null)
				_Items.Remove(c);
		}

		public void DeleteCacheGroup(string Group)
		{
			_Items.RemoveAll(c => string.Equals(c.Group, Group, StringComparison.OrdinalIgnoreCase));
		}

		// True if the keys of the group are exactly Keys (in any order)
		public bool MatchCacheGroup(string Group, List<string> Keys)
		{
			HashSet<string> cached = new HashSet<string>(_Items.Where(c => string.Equals(c.Group, Group, StringComparison.OrdinalIgnoreCase)).Select(c => c.Key), StringComparer.OrdinalIgnoreCase);
			return cached.SetEquals(Keys);
		}

		// Date of an entry, or DateTime.MinValue if not cached
		public DateTime GetCacheDate(string Group, string Key)
		{
			AGCacheItem c = CacheItem(Group, Key);
			if (c == null)
				return DateTime.MinValue;
			return c.Date;
		}

		// Save the index to the cache folder
		public bool WriteCacheFile()
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
				XmlElement root = doc.CreateElement("cache");
				doc.AppendChild(root);
				foreach (AGCacheItem c in _Items)
				{
					XmlElement el = doc.CreateElement("item");
					el.SetAttribute("group", c.Group);
					el.SetAttribute("key", c.Key);
					el.SetAttribute("date", c.Date.ToString("o", CultureInfo.InvariantCulture));
					el.SetAttribute("size", c.Size.ToString(CultureInfo.InvariantCulture));
					root.AppendChild(el);
				}
				doc.Save(CacheFile);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		// Load the index saved by WriteCacheFile (a missing or unreadable file gives an empty index)
		private void LoadCacheFile()
		{
			_Items.Clear();
			if (!System.IO.File.Exists(CacheFile))
				return;
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(CacheFile);
				foreach (XmlNode n in doc.DocumentElement.SelectNodes("item"))
				{
					AGCacheItem c = new AGCacheItem();
					c.Group = common.GetNodeAtt(n, "group");
					c.Key = common.GetNodeAtt(n, "key");
					c.Date = DateTime.Parse(common.GetNodeAtt(n, "date"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
					c.Size = Convert.ToInt64(common.GetNodeAtt(n, "size"), CultureInfo.InvariantCulture);
					_Items.Add(c);
				}
			}
			catch (Exception)
			{
				_Items.Clear();
			}
		}
	}
}
