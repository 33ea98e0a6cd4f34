// The start: does the desktop caller's part. Usage: Example.exe <project file>
// A new project is saved to the file; when the file exists it is loaded and saved again.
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
			Console.Error.WriteLine("usage: Example.exe <project file>");
			return 2;
		}
		string projectFile = Path.GetFullPath(args[0]);
		AGP agp = new AGP();
		// As an installer would: point the install location at the stand-in install folder
		string general = "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\Settings\\General";
		if (string.IsNullOrEmpty(agp.ReadRegValue("HKCU", general, "InstallPath")))
		{
			string install = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "install"));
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
		if (string.IsNullOrEmpty(agp.ProjErr))
		{
			agp.Save(projectFile);
			Console.WriteLine("saved " + projectFile);
		}
		if (!string.IsNullOrEmpty(agp.ProjErr))
		{
			Console.WriteLine("ProjErr: " + agp.ProjErr);
			return 1;
		}
		return 0;
	}
}
