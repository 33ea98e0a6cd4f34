// Stand-in for the project file converter ewconvert (outside code, not part of this library). Plain: it
// writes a copy of the project file beside it with the product's current extension and the Version
// attribute set to the version given, and returns that path.
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ewconvert.EWConverter
{
	public class Converter
	{
		private static readonly Dictionary<string, string> Extensions = new Dictionary<string, string> { { "ASRX", "nrp" } };

		public string ConvertProject(string file, string productCode, string version)
		{
			var doc = new XmlDocument();
			doc.Load(file);
			doc.DocumentElement.SetAttribute("Version", version);
			string target = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(file)), Path.GetFileNameWithoutExtension(file) + "-" + version + "." + Extensions[productCode]);
			doc.Save(target);
			return target;
		}
	}
}
