using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;

namespace DORLERO
{
	// One <control> node of a template's (or an extension's) control.xml.
	// Members are properties since CheckCond reads them by reflection ("ctrl/CtrlXxx/...")
	// and the project JSON (global CONTROLS) exports them.
	public class AGPControl
	{
		public string CtrlID { get; set; } = string.Empty; // id
		public string CtrlType { get; set; } = string.Empty; // type (table, report, chart, field, other, simple, system, copy, folder, function, ...)
		public string CtrlIFiles { get; set; } = string.Empty; // ifiles (input files, comma separated)
		public string CtrlIFolder { get; set; } = string.Empty; // ifolder (input folder)
		public string CtrlOFile { get; set; } = string.Empty; // ofile (output file name)
		public string CtrlOFileCompat { get; set; } = string.Empty; // ofilecompat (output file name, compatibility mode)
		public string CtrlOExt { get; set; } = string.Empty; // oext (output file extension)
		public string CtrlOFolder { get; set; } = string.Empty; // ofolder (output folder)
		public string CtrlOFolderCompat { get; set; } = string.Empty; // ofoldercompat (output folder, compatibility mode)
		public string CtrlOFolderID { get; set; } = string.Empty; // ofolderid (ID of a folder control)
		public string CtrlOFolderJson { get; set; } = string.Empty; // ofolderjson (output folder resolved by the script, e.g. containing "{...}")
		public string CtrlCond { get; set; } = string.Empty; // cond
		public string CtrlTagExt { get; set; } = string.Empty; // tagext
		public string CtrlParm { get; set; } = string.Empty; // parm
		public string CtrlSpace { get; set; } = string.Empty; // space
		public string CtrlExt { get; set; } = string.Empty; // extension (name of the extension the control comes from)
		public string CtrlAction { get; set; } = string.Empty; // action (extensions: add, change, delete)
		public string CtrlRemark { get; set; } = string.Empty; // remark
		public bool CtrlOverwrite { get; set; } = true; // overwrite ("0"/"false" = keep existing output files)

		// File has a header/footer (shown in the generation list)
		public bool CtrlHasHeaderFooter
		{
			get { return CtrlOExt.ToLowerInvariant() == "cshtml"; }
		}

		public bool CtrlGen { get; set; } = false; // Script must be regenerated (set during generation)
		public bool CtrlSkipHeaderFooter { get; set; } = false; // Skip header/footer (set during generation)

		public List<AGPSession> SessionList { get; set; } = new List<AGPSession>(); // <session> nodes

		[JsonIgnore]
		public int SessionCount
		{
			get { return SessionList.Count; }
		}

		public AGPSession SessionItem(int Index) // Get session by position (1-based)
		{
			if (Index >= 1 && Index <= SessionCount)
				return SessionList.ElementAt(Index - 1);
			else
				return null;
		}

		// Add session, before or after (LocType) the session whose value is Location, or at the end
		public void AddSession(AGPSession Session, string Location, string LocType)
		{
			int i = -1;
			if (!string.IsNullOrEmpty(Location))
				i = SessionList.FindIndex(s => s.SessValue == Location);
			if (i < 0)
				SessionList.Add(Session);
			else if ((LocType ?? string.Empty).ToLowerInvariant() == "before")
				SessionList.Insert(i, Session);
			else
				SessionList.Insert(i + 1, Session);
		}

		// Replace the session whose value is Value
		public bool ChangeSession(string Value, AGPSession Session)
		{
			int i = SessionList.FindIndex(s => s.SessValue == Value);
			if (i < 0)
				return false;
			SessionList[i] = Session;
			return true;
		}

		// Delete the session whose value is Value
		public bool DeleteSession(string Value)
		{
			int i = SessionList.FindIndex(s => s.SessValue == Value);
			if (i < 0)
				return false;
			SessionList.RemoveAt(i);
			return true;
		}

		// Load from a <control> node
		public void Load(XmlNode node)
		{
			CtrlID = common.GetNodeAtt(node, "id");
			CtrlType = common.GetNodeAtt(node, "type");
			CtrlIFiles = common.GetNodeAtt(node, "ifiles");
			CtrlIFolder = common.GetNodeAtt(node, "ifolder");
			CtrlOFile = common.GetNodeAtt(node, "ofile");
			CtrlOFileCompat = common.GetNodeAtt(node, "ofilecompat");
			CtrlOExt = common.GetNodeAtt(node, "oext");
			CtrlOFolder = common.GetNodeAtt(node, "ofolder");
			CtrlOFolderCompat = common.GetNodeAtt(node, "ofoldercompat");
			CtrlOFolderID = common.GetNodeAtt(node, "ofolderid");
			CtrlOFolderJson = common.GetNodeAtt(node, "ofolderjson");
			CtrlCond = common.LoadNodeCondition(node);
			CtrlTagExt = common.GetNodeAtt(node, "tagext");
			CtrlParm = common.GetNodeAtt(node, "parm");
			CtrlSpace = common.GetNodeAtt(node, "space");
			CtrlExt = common.GetNodeAtt(node, "extension");
			CtrlAction = common.GetNodeAtt(node, "action");
			CtrlRemark = common.GetNodeAtt(node, "remark");
			string s = common.GetNodeAtt(node, "overwrite");
			CtrlOverwrite = string.IsNullOrEmpty(s) || (bool)common.cData(s, "Boolean");
			SessionList.Clear();
			foreach (XmlNode n in node.SelectNodes("session"))
			{
				AGPSession sess = new AGPSession();
				sess.Load(n);
				SessionList.Add(sess);
			}
		}
	}
}
