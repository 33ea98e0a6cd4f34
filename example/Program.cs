// The start: does the desktop caller's part.
// Usage: Example.exe <project file> [<SQLite database file> [<destination folder>]]
// A new project loads the database named (all its tables) and is saved to the file; when the file exists it
// is loaded and saved again. With a destination, the project is generated there with the template in stubs/install.
using System;
using System.IO;
using DORLERO;
using Microsoft.Win32;

internal static class Program
{
	private static int Main(string[] args)
	{
		if (args.Length < 1)
		{
			Console.Error.WriteLine("usage: Example.exe <project file> [<SQLite database file> [<destination folder>]]");
			return 2;
		}
		string projectFile = Path.GetFullPath(args[0]);
		string install = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "install"));
		AGP agp = new AGP();
		// As an installer would: point the install location at the stand-in install folder
		string general = "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\Settings\\General";
		if (string.IsNullOrEmpty(agp.ReadRegValue("HKCU", general, "InstallPath")))
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(general))
				key.SetValue("InstallPath", install);
			GC.SuppressFinalize(agp);
			agp = new AGP();
		}
		agp.AddProj(Path.GetFileNameWithoutExtension(projectFile));
		if (File.Exists(projectFile))
		{
			agp.Load(projectFile, false);
			Console.WriteLine("loaded " + projectFile);
		}
		else if (args.Length > 1)
		{
			agp.LoadDB("", "SQLITE", "", Path.GetFullPath(args[1]), false, "", "", "", "", "", "", "", "", "", "");
			if (string.IsNullOrEmpty(agp.ProjErr))
				Console.WriteLine("loaded database " + args[1] + ": " + agp.Project.DB.TableCount + " tables");
		}
		if (string.IsNullOrEmpty(agp.ProjErr))
		{
			agp.Save(projectFile);
			Console.WriteLine("saved " + projectFile);
		}
		if (string.IsNullOrEmpty(agp.ProjErr) && args.Length > 2)
		{
			agp.Project.Template = Path.Combine(install, "templates", "plain.zip");
			agp.Project.DefaultLanguageFile = "english.xml";
			agp.Project.Destination = Path.GetFullPath(args[2]);
			int count = agp.GenCheck();
			string script = string.IsNullOrEmpty(agp.ProjErr) ? agp.GenScript() : "";
			if (string.IsNullOrEmpty(agp.ProjErr))
			{
				agp.RunCacheScript();
				Console.WriteLine("GenCheck: " + count + "; ran " + script + "; files are in " + agp.Project.Destination);
			}
		}
		if (!string.IsNullOrEmpty(agp.ProjErr))
		{
			Console.WriteLine("ProjErr: " + agp.ProjErr);
			return 1;
		}
		return 0;
	}
}
