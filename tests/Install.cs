// Test helpers: an AGP started as the desktop caller starts it, with the install location set to the
// stand-in install folder, and scratch folders.
using System;
using System.Collections.Generic;
using System.IO;
using DORLERO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DORLERO.Tests
{
	internal static class Install
	{
		// AGP's finalizer clears the shared project, so every instance made here stays alive
		private static readonly List<AGP> Made = new List<AGP>();

		public static string Repo
		{
			get
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while (!Directory.Exists(Path.Combine(dir, "stubs", "install")))
					dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
				return dir;
			}
		}

		public static string General
		{
			get { return "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\Settings\\General"; }
		}

		public static AGP NewAGP(string projectName = "demo")
		{
			if (Made.Count == 0)
				Made.Add(new AGP());
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(General))
				key.SetValue("InstallPath", Path.Combine(Repo, "stubs", "install"));
			var agp = new AGP();
			Made.Add(agp);
			agp.AddProj(projectName);
			return agp;
		}

		public static string TempFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "agp-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
