// Project file and settings jobs through AGP as its caller uses them: save with backups and versioning,
// load with conversion, JSON, settings and defaults, custom scripts, code base, phrases, menus, master/detail.
using System;
using System.IO;
using System.Linq;
using System.Xml;
using DORLERO;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DORLERO.Tests
{
	internal static class Proj
	{
		/// <summary>
		/// items.order_id refers to orders.id, which the master/detail tests use as their relation.
		/// </summary>
		public const string Shop = "CREATE TABLE orders (id INTEGER PRIMARY KEY, customer VARCHAR(40) NOT NULL, total DECIMAL(10,2));" +
			"CREATE TABLE items (id INTEGER PRIMARY KEY, order_id INTEGER NOT NULL, name VARCHAR(40));";

		// The registry paths need the product name that AGP() sets
		static Proj()
		{
			Install.NewAGP();
		}

		public static string Settings
		{
			// Drops the last part of the General key path, so ...\Settings\General becomes
			// ...\Settings and other sections such as Project or Database sit beside it.
			get { return Install.General.Substring(0, Install.General.LastIndexOf('\\')); }
		}

		// Sets (or with null deletes) a value under the registry settings key named, e.g. "General"
		public static void SetReg(string section, string name, object value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Settings + "\\" + section))
			{
				// A null value deletes the entry; passing false means a value that is already
				// missing is not an error.
				if (value == null)
					key.DeleteValue(name, false);
				else
					key.SetValue(name, value);
			}
		}

		public static object GetReg(string section, string name)
		{
			// OpenSubKey gives null for a missing key, and the ?. then returns null instead of
			// throwing.
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Settings + "\\" + section))
				return key?.GetValue(name);
		}

		public static void Ok(AGP agp)
		{
			Assert.True(string.IsNullOrEmpty(agp.ProjErr), agp.ProjErr);
		}

		// A project file name not used before (backups are kept by file name in one shared folder)
		public static string NewFile(string ext = "nrp")
		{
			return Path.Combine(Install.TempFolder(), "p" + Guid.NewGuid().ToString("N").Substring(0, 8) + "." + ext);
		}

		// A template file that exists, so Load keeps the project's template
		public static string Template()
		{
			string file = Path.Combine(Install.TempFolder(), "template.zip");
			File.WriteAllText(file, "");
			return file;
		}

		public static AGP Shop2()
		{
			AGP agp = Install.NewAGP("shop");
			Databases.LoadSqlite(agp, Databases.Sqlite(Shop));
			Ok(agp);
			return agp;
		}

		/// <summary>
		/// Saves to a new file and loads it into a new instance, asserting no error at either step;
		/// the new instance is returned.
		/// </summary>
		public static AGP SaveAndLoad(AGP agp)
		{
			string file = NewFile();
			agp.Save(file);
			Ok(agp);
			AGP fresh = Install.NewAGP();
			fresh.Load(file, false);
			Ok(fresh);
			return fresh;
		}
	}

	public class ProjectTests
	{
		[Fact]
		public void SaveKeepsBackupsUpToTheCountSet()
		{
			AGP agp = Install.NewAGP();
			// With the limit at 2, four saves of the same file leave only two numbered backups.
			Proj.SetReg("General", "MaxProjectBackupCount", "2");
			try
			{
				string file = Proj.NewFile();
				for (int i = 1; i <= 4; i++)
				{
					agp.SetV("BodyTitle", "v" + i);
					agp.Save(file);
					Proj.Ok(agp);
				}
				string name = Path.GetFileNameWithoutExtension(file);
				string[] backups = Directory.GetFiles(AGPVars.BackupFolder.Replace('\\', '/'), name + "(*).nrp").Select(Path.GetFileName).OrderBy(f => f).ToArray();
				// Backup (1) holds v3, the version saved just before the last; only two backups
				// remain even though three earlier versions existed.
				Assert.Equal(new[] { name + "(1).nrp", name + "(2).nrp" }, backups);
				AGP fresh = Install.NewAGP();
				fresh.Load(Path.Combine(AGPVars.BackupFolder.Replace('\\', '/'), name + "(1).nrp"), false);
				Assert.Equal("v3", fresh.GetV("BodyTitle"));
			}
			finally
			{
				Proj.SetReg("General", "MaxProjectBackupCount", null);
			}
		}

		[Fact]
		public void ProjectIsDirtyAfterAChangeAndCleanAfterSaveAndLoad()
		{
			AGP agp = Proj.Shop2();
			// An existing template file lets Load keep the project's template, so the loaded
			// project can compare as unchanged.
			agp.Project.Template = Proj.Template();
			agp.SetV("BodyTitle", "changed");
			Assert.True(agp.IsDirty());
			string file = Proj.NewFile();
			agp.Save(file);
			Assert.False(agp.IsDirty());
			AGP fresh = Install.NewAGP();
			fresh.Load(file, false);
			Proj.Ok(fresh);
			Assert.False(fresh.IsDirty());
		}

		[Fact]
		public void ChartsScriptsPhrasesMenusAndMasterDetailSurviveSaveAndLoad()
		{
			AGP agp = Proj.Shop2();
			agp.AddCustomScript("Server", "Table", "Page_Load", "C#", "", "orders", "", "// orders loaded");
			agp.Project.DB.TableItem("orders").AddChart("bytotal");
			agp.Project.DB.TableItem("orders").ChartItem("bytotal").ChartCaption = "By total";
			agp.Project.AddMasterDetail("orders", "items");
			// The relation links orders.id to items.order_id, and the test checks that it survives
			// the round trip.
			agp.Project.MasterDetailItem("orders", "items").Relations.Add(new AGPMasterDetail.AGRelation { MasterField = "id", DetailField = "order_id" });
			// The phrase is keyed by menu id, so the test also checks that the id stays the same
			// after loading.
			int menuId = agp.Project.GetMenuItemByTableName("Table", "orders").MenuId;
			agp.Project.MenuPhrases.Add(new AGPLanguage.AGMenuPhrase { LanguageId = "fr", MenuId = menuId, MenuAttribute = "MenuText", Phrase = "Commandes" });

			AGP fresh = Proj.SaveAndLoad(agp);
			Assert.Equal("By total", fresh.Project.DB.TableItem("orders").ChartItem("bytotal").ChartCaption);
			Assert.Equal("// orders loaded", fresh.GetCustomScript("Server", "Table", "Page_Load", "C#", "", "orders", ""));
			AGPMasterDetail md = fresh.Project.MasterDetailItem("orders", "items");
			Assert.Equal("order_id", md.Relations.Single().DetailField);
			Assert.Equal(menuId, fresh.Project.GetMenuItemByTableName("Table", "orders").MenuId);
			// GetMenuPhrase takes the menu id as a string.
			Assert.Equal("Commandes", fresh.Project.Language.GetMenuPhrase("fr", menuId.ToString(), "MenuText"));
		}

		[Fact]
		public void SaveToJsonFileWritesTheProject()
		{
			AGP agp = Proj.Shop2();
			string file = Proj.NewFile("json");
			agp.SaveToJsonFile(file);
			Proj.Ok(agp);
			JObject json = JObject.Parse(File.ReadAllText(file));
			// ProjName is written as a top-level JSON property.
			Assert.Equal("shop", (string)json["ProjName"]);
			Assert.Contains("orders", json.ToString());
		}

		[Fact]
		public void AddProjStartsANamedProjectAndDeleteProjDropsIt()
		{
			AGP agp = Proj.Shop2();
			// After DeleteProj the instance has no database and is not initialised, yet AddProj
			// can start a new project on it.
			agp.DeleteProj();
			Assert.Equal(0, agp.DBCnt);
			Assert.False(agp.ProjInit);
			agp.AddProj("second");
			Assert.Equal("second", agp.GetV("ProjName"));
		}

		[Fact]
		public void BringToFrontReachesTheStatusWindow()
		{
			AGP agp = Install.NewAGP();
			// BringToFront reports on standard output, so it is captured and the original writer
			// restored in finally.
			TextWriter console = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				agp.BringToFront();
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("brought to front", output.ToString());
		}
	}

	public class ProjectVersioningTests
	{
		[Fact]
		public void ResetProjectToCommitBringsBackTheSavedVersion()
		{
			AGP agp = Install.NewAGP();
			Proj.SetReg("General", "UseProjectVersioning", "true");
			try
			{
				string file = Proj.NewFile();
				agp.SetV("BodyTitle", "first");
				agp.Save(file);
				agp.SetV("BodyTitle", "second");
				agp.Save(file);
				Proj.Ok(agp);
				// Two saves with different content give two commits; GetProjectCommits also fills
				// the list that CommitItem reads, so it must run first.
				Assert.True(2 == agp.GetProjectCommits(file, 10), agp.ProjErr);
				Proj.Ok(agp);
				// Item 2 is the commit of the first save, as the reload below shows by reading
				// first.
				Assert.True(agp.ResetProjectToCommit(file, agp.Project.CommitItem(2).CommitId), agp.ProjErr);

				AGP fresh = Install.NewAGP();
				fresh.Load(file, false);
				Assert.Equal("first", fresh.GetV("BodyTitle"));
			}
			finally
			{
				Proj.SetReg("General", "UseProjectVersioning", null);
			}
		}

		[Fact]
		public void ACommitIsMadeOnlyWhenTheFileChanged()
		{
			AGP agp = Install.NewAGP();
			Proj.SetReg("General", "UseProjectVersioning", "true");
			try
			{
				string file = Proj.NewFile();
				agp.Save(file);
				// Saving unchanged content a second time adds no commit.
				agp.Save(file);
				Proj.Ok(agp);
				Assert.Equal(1, agp.GetProjectCommits(file, 10));
				agp.SetV("BodyTitle", "changed");
				agp.Save(file);
				Assert.True(2 == agp.GetProjectCommits(file, 10), agp.ProjErr);
			}
			finally
			{
				Proj.SetReg("General", "UseProjectVersioning", null);
			}
		}

		[Fact]
		public void WithoutVersioningNoCommitsAreKept()
		{
			AGP agp = Install.NewAGP();
			string file = Proj.NewFile();
			agp.Save(file);
			// With no registry value, versioning is off, so there are no commits and a reset fails
			// with a message.
			Assert.False(agp.UseProjectVersioning());
			Assert.Equal(0, agp.GetProjectCommits(file, 10));
			Assert.False(agp.ResetProjectToCommit(file, "head"));
			Assert.Equal("Project versioning is not enabled", agp.ProjErr);
		}
	}

	public class ProjectConversionTests
	{
		// Saves a project, then writes the file again under the extension given with its Version attribute set
		private static string SavedAs(string version, string ext)
		{
			AGP agp = Proj.Shop2();
			agp.Project.Template = Proj.Template();
			agp.SetV("BodyTitle", "kept");
			string file = Proj.NewFile();
			agp.Save(file);
			Proj.Ok(agp);
			var doc = new XmlDocument();
			doc.Load(file);
			// Only the root Version attribute is rewritten; the rest of the saved project is kept.
			doc.DocumentElement.SetAttribute("Version", version);
			string target = Path.ChangeExtension(file, ext);
			doc.Save(target);
			return target;
		}

		[Theory]
		[InlineData("1.0.0", "nrp")]
		[InlineData("2.0.0", "asrx")]
		public void AnOlderOrForeignFileIsConvertedAndLoaded(string version, string ext)
		{
			string file = SavedAs(version, ext);
			AGP agp = Install.NewAGP();
			agp.Load(file, false);
			Proj.Ok(agp);
			Assert.Equal("kept", agp.GetV("BodyTitle"));
			Assert.Equal(AGPVars.ProductFullVersion, agp.Project.Version);
			// A converted load makes a new project file, distinct from the one opened, and leaves
			// the project marked as changed.
			Assert.NotEqual(file, AGPVars.ProjectFileName);
			Assert.True(File.Exists(AGPVars.ProjectFileName));
			Assert.True(agp.IsDirty());
		}

		[Fact]
		public void ANewerFileIsRefused()
		{
			string file = SavedAs("9.0.0", "nrp");
			AGP agp = Install.NewAGP();
			agp.Load(file, false);
			// A version above the running software's is refused with a message, not converted.
			Assert.Contains("newer than software", agp.ProjErr);
		}
	}

	public class ProjectSettingsTests
	{
		[Fact]
		public void ExtendedSettingsAreTypedBySettingsFileAndSaved()
		{
			AGP agp = Proj.Shop2();
			// Extended settings come back as strings, so false is stored and read back as "0".
			Assert.Equal("1", agp.GetV("GenAll"));
			agp.SetV("GenAll", false);
			Assert.Equal("0", agp.GetV("GenAll"));
			agp.SetV("MaxRows", 25);
			AGP fresh = Proj.SaveAndLoad(agp);
			Assert.Equal("0", fresh.GetV("GenAll"));
			// Convert accepts whatever type the loaded value has, whether string or number.
			Assert.Equal(25, Convert.ToInt32(fresh.GetV("MaxRows")));
		}

		[Fact]
		public void ProjectPropertiesAreSetThroughTheirType()
		{
			AGP agp = Install.NewAGP();
			// SetV converts to the property's type and returns false when it cannot, as with text
			// for a port number.
			Assert.True(agp.SetV("MultiLanguage", true));
			Assert.Equal(true, agp.GetV("MultiLanguage"));
			Assert.False(agp.SetV("SmtpServerPort", "not a number"));
		}

		[Fact]
		public void DefaultsComeFromTheRegistryAndSaveDefaultWritesThemBack()
		{
			// A new project takes its defaults from the registry, and SaveDefault writes project
			// and database values back while leaving out ProjName.
			Proj.SetReg("Project", "SmtpServer", "mail.example");
			Proj.SetReg("Database", "DBConnstr", "");
			try
			{
				AGP agp = Proj.Shop2();
				Assert.Equal("mail.example", agp.GetV("SmtpServer"));
				agp.SetV("SmtpServer", "smtp.example");
				agp.Project.DB.DBConnstr = "Data Source=x";
				agp.SaveDefault();
				Assert.Equal("smtp.example", Proj.GetReg("Project", "SmtpServer"));
				Assert.Equal("Data Source=x", Proj.GetReg("Database", "DBConnstr"));
				Assert.Null(Proj.GetReg("Project", "ProjName"));
			}
			finally
			{
				Proj.SetReg("Project", "SmtpServer", null);
				Proj.SetReg("Database", "DBConnstr", null);
			}
		}

		[Fact]
		public void ReadRegValueReadsTheCallersRegistry()
		{
			AGP agp = Install.NewAGP();
			// Reads the InstallPath that NewAGP wrote; a missing value gives an empty string, not
			// null.
			Assert.Equal(Path.Combine(Install.Repo, "stubs", "install"), agp.ReadRegValue("HKCU", Install.General, "InstallPath"));
			Assert.Equal("", agp.ReadRegValue("HKCU", Install.General, "NoSuchValue"));
		}
	}

	public class ProjectScriptTests
	{
		[Fact]
		public void CustomScriptsAreAddedReadUpdatedAndDeleted()
		{
			AGP agp = Proj.Shop2();
			// A custom script is identified by all seven key parts, and the same parts must be
			// passed to read, update or delete it.
			Assert.True(agp.AddCustomScript("Server", "Global", "Page_Loading", "C#", "", "", "", "// one"));
			Assert.Equal("// one", agp.GetCustomScript("Server", "Global", "Page_Loading", "C#", "", "", ""));
			Assert.True(agp.UpdateCustomScript("Server", "Global", "Page_Loading", "C#", "", "", "", "// two"));
			Assert.Equal("// two", agp.LoadCustomScriptCode("Server", "Global", "Page_Loading", "C#", "", "", ""));
			Assert.True(agp.DeleteCustomScript("Server", "Global", "Page_Loading", "C#", "", "", ""));
			Assert.Equal("", agp.GetCustomScript("Server", "Global", "Page_Loading", "C#", "", "", ""));
			// Updating a script that was deleted fails, and adding one with an empty name is
			// refused.
			Assert.False(agp.UpdateCustomScript("Server", "Global", "Page_Loading", "C#", "", "", "", "// three"));
			Assert.False(agp.AddCustomScript("Server", "Global", "", "C#", "", "", "", "// no name"));
		}

		[Fact]
		public void ATableScriptFollowsItsTableRenameAndGoesWithItsTable()
		{
			AGP agp = Proj.Shop2();
			agp.AddCustomScript("Server", "Table", "Page_Load", "C#", "", "orders", "", "// orders");
			agp.AddCustomScript("Server", "Table", "Page_Load", "C#", "", "items", "", "// items");
			// Renaming a table moves its scripts to the new name, and deleting a table removes
			// them, which leaves one script.
			Assert.True(agp.Project.DB.ChangeTable("orders", "sales"));
			Assert.Equal("// orders", agp.GetCustomScript("Server", "Table", "Page_Load", "C#", "", "sales", ""));
			Assert.Equal("", agp.GetCustomScript("Server", "Table", "Page_Load", "C#", "", "orders", ""));
			Assert.True(agp.Project.DB.DeleteTable("items"));
			Assert.Equal("", agp.GetCustomScript("Server", "Table", "Page_Load", "C#", "", "items", ""));
			Assert.Equal(1, agp.Project.ScriptCount);
		}

		[Fact]
		public void TheCodeBaseIsReadWhenAProjectLoads()
		{
			AGP fresh = Proj.SaveAndLoad(Proj.Shop2());
			// The code base is read on load and is keyed by location, type, name and language, so
			// VB or Client lookups find nothing here.
			Assert.True(fresh.CodeBaseExist("Server", "Global", "Page_Loading", "C#"));
			Assert.Contains("Page_Loading()", fresh.LoadCodeBase("Server", "Global", "Page_Loading", "C#"));
			Assert.False(fresh.CodeBaseExist("Server", "Global", "Page_Loading", "VB"));
			Assert.Equal("", fresh.LoadCodeBase("Client", "Global", "Page_Loading", "C#"));
		}
	}

	public class ProjectPhraseTests
	{
		private static void AddPhrases(AGP agp)
		{
			// Adds one phrase of each kind, project, menu, table and field, all in French.
			int menuId = agp.Project.GetMenuItemByTableName("Table", "orders").MenuId;
			agp.Project.ProjectPhrases.Add(new AGPLanguage.AGProjectPhrase { LanguageId = "fr", ProjectAttribute = "ProjName", Phrase = "Boutique" });
			agp.Project.MenuPhrases.Add(new AGPLanguage.AGMenuPhrase { LanguageId = "fr", MenuId = menuId, MenuAttribute = "MenuText", Phrase = "Commandes" });
			agp.Project.TablePhrases.Add(new AGPLanguage.AGTablePhrase { LanguageId = "fr", TableName = "orders", TableAttribute = "TblCaption", Phrase = "Commandes" });
			agp.Project.FieldPhrases.Add(new AGPLanguage.AGFieldPhrase { LanguageId = "fr", TableName = "orders", FieldName = "customer", FieldAttribute = "FldCaption", Phrase = "Client" });
		}

		[Fact]
		public void PhrasesRoundTripThroughAPhraseFile()
		{
			AGP agp = Proj.Shop2();
			AddPhrases(agp);
			int menuId = agp.Project.GetMenuItemByTableName("Table", "orders").MenuId;
			string file = Proj.NewFile("xml");
			Assert.True(agp.SaveLanguagePhrasesToFile(file));

			AGP other = Proj.Shop2();
			Assert.True(other.LoadLanguagePhrasesFromFile(file));
			AGPLanguage lang = other.Project.Language;
			Assert.Equal("Boutique", lang.GetProjectPhrase("fr", "ProjName"));
			Assert.Equal("Commandes", lang.GetMenuPhrase("fr", menuId.ToString(), "MenuText"));
			Assert.Equal("Commandes", lang.GetTablePhrase("fr", "orders", "TblCaption"));
			Assert.Equal("Client", lang.GetFieldPhrase("fr", "orders", "customer", "FldCaption"));
		}

		[Fact]
		public void LoadingAPhraseFileThatIsNotOneFails()
		{
			AGP agp = Proj.Shop2();
			string file = Proj.NewFile("xml");
			File.WriteAllText(file, "<Other/>");
			Assert.False(agp.LoadLanguagePhrasesFromFile(file));
			Assert.False(string.IsNullOrEmpty(agp.ProjErr));
		}

		[Fact]
		public void PhrasesFollowTheirTableRenameAndGoWithItsTable()
		{
			AGP agp = Proj.Shop2();
			AddPhrases(agp);
			agp.Project.DB.ChangeTable("orders", "sales");
			AGPLanguage lang = agp.Project.Language;
			Assert.Equal("Commandes", lang.GetTablePhrase("fr", "sales", "TblCaption"));
			Assert.Equal("Client", lang.GetFieldPhrase("fr", "sales", "customer", "FldCaption"));
			Assert.Equal("", lang.GetTablePhrase("fr", "orders", "TblCaption"));
			// The menu id is read before the table is deleted, because deleting the table also
			// removes its menu item and phrases.
			int menuId = agp.Project.GetMenuItemByTableName("Table", "sales").MenuId;
			agp.Project.DB.DeleteTable("sales");
			Assert.Equal("", lang.GetTablePhrase("fr", "sales", "TblCaption"));
			Assert.Equal("", lang.GetFieldPhrase("fr", "sales", "customer", "FldCaption"));
			Assert.Equal("", lang.GetMenuPhrase("fr", menuId.ToString(), "MenuText"));
		}
	}

	public class ProjectMenuTests
	{
		[Fact]
		public void ALoadedTableGetsItsMenuItemAndADeletedTableLosesIt()
		{
			AGP agp = Proj.Shop2();
			// Loading the two tables created one menu item each.
			Assert.Equal(2, agp.Project.MenuCount);
			Assert.True(agp.Project.MenuHasTable("Table", "orders"));
			agp.Project.DB.DeleteTable("orders");
			Assert.False(agp.Project.MenuHasTable("Table", "orders"));
			Assert.Equal(1, agp.Project.MenuCount);
		}

		[Fact]
		public void SortMenuPutsChildrenAfterTheirParentInDisplayOrder()
		{
			AGP agp = Install.NewAGP();
			AGPProject p = agp.Project;
			// Each item is given a parent (-1 for top level) and a display order; A (order 1)
			// comes before B (order 2), and A's children sort by their own orders, which gives A,
			// A1, A2, B.
			p.AddMenu(1, "B", -1, false, "", "", 0, "", "b", "Table", false, 0, true, 2, "");
			p.AddMenu(2, "A", -1, false, "", "", 0, "", "a", "Table", false, 0, true, 1, "");
			p.AddMenu(3, "A2", 2, false, "", "", 0, "", "a2", "Table", false, 0, true, 2, "");
			p.AddMenu(4, "A1", 2, false, "", "", 0, "", "a1", "Table", false, 0, true, 1, "");
			p.SortMenu();
			Assert.Equal(new[] { "A", "A1", "A2", "B" }, Enumerable.Range(1, p.MenuCount).Select(i => p.MenuItem(i).MenuText));
			Assert.False(p.AddMenu(-1, "again", -1, false, "", "", 0, "", "a", "Table", false, 0, true, 3, ""));
		}

		[Fact]
		public void AMasterDetailPairIsAddedOnceAndDeleted()
		{
			AGP agp = Proj.Shop2();
			AGPProject p = agp.Project;
			// Adding the same pair again still returns true but adds nothing, while the reverse
			// pair counts as new, so there are two pairs.
			Assert.True(p.AddMasterDetail("orders", "items"));
			Assert.True(p.AddMasterDetail("orders", "items"));
			Assert.True(p.AddMasterDetail("items", "orders"));
			Assert.Equal(2, p.MasterDetailCount);
			agp.AddCustomScript("Server", "Global", "Page_Loading", "C#", "", "", "", "// one");
			// curMasterTable keeps the master of the last pair added, items, even after an
			// unrelated script call.
			Assert.Equal("items", p.curMasterTable);
			Assert.True(p.DeleteMasterDetail("orders", "items"));
			// Deleting a pair renumbers the pairs left, so the remaining one becomes Seq 1;
			// deleting the same pair again returns false.
			Assert.Equal(1, p.MasterDetailSeq(1).Seq);
			Assert.Equal("items", p.MasterDetailSeq(1).MasterTable);
			Assert.False(p.DeleteMasterDetail("orders", "items"));
		}
	}
}
