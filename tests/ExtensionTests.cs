/*
 * Adds the notes extension from its XML to a project loaded with a SQLite shop, then checks its
 * attributes at project, database, table, field and chart level. The tests cover the defaults
 * given on adding, the cond that keeps table attributes off views, defaults for tables, fields and
 * charts that come later, values kept through save and load, deletion, and generation that merges
 * the extension only while it is enabled. Extensions picked up from registry entries and tag
 * folders are tested by writing those registry values for the test and removing them in finally
 * blocks.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace DORLERO.Tests
{
	// The extension "notes" shipped in stubs/install/extensions/notes: an attribute at each level,
	// table attributes only for tables (cond), not views.
	public class ExtensionTests
	{
		private const string Ext = "notes", XmlFile = "notes\\notes.xml";
		private const string Shop = "CREATE TABLE orders (id INTEGER PRIMARY KEY, customer VARCHAR(40), total DECIMAL(10,2));"
			+ "CREATE TABLE items (id INTEGER PRIMARY KEY, name VARCHAR(40));"
			+ "CREATE VIEW big_orders AS SELECT id, total FROM orders WHERE total > 100;";

		/// <summary>
		/// The database is loaded before the extension is added, so the defaults land on tables
		/// already in the project. Both steps are asserted, so a failure points at its step.
		/// </summary>
		private static AGP ShopWithNotes()
		{
			AGP agp = Install.NewAGP("shop");
			Databases.LoadSqlite(agp, Databases.Sqlite(Shop));
			Assert.Equal("", agp.ProjErr);
			Assert.True(agp.AddExtension(Ext, "", XmlFile));
			return agp;
		}

		[Fact]
		public void AddExtensionSetsDefaultsAtEachLevel()
		{
			AGP agp = ShopWithNotes();
			Assert.True(agp.Extensions.ExtensionExist(Ext));
			Assert.Equal("notes\\notes.zip", agp.Extensions.Item(Ext).Template);
			Assert.Equal("Project notes", agp.GetExtProjAtt(Ext, "NotesTitle"));
			// Defaults keep their types: ShowDbName reads as the bool true, NotesPerPage as the
			// integer 10, and Note as an empty string.
			Assert.Equal(true, agp.GetExtDbAtt(Ext, "ShowDbName"));
			Assert.Equal(10, agp.GetExtTblAtt(Ext, "orders", "NotesPerPage"));
			Assert.Equal("", agp.GetExtFldAtt(Ext, "items", "name", "Note"));
		}

		[Fact]
		public void TableCondThatDoesNotHoldKeepsTableAttributesAway()
		{
			AGP agp = ShopWithNotes();
			Assert.Equal("VIEW", agp.Project.DB.TableItem("big_orders").TblType);
			// The view fails the table cond: reading gives null and setting is refused, while the
			// table items keeps its default.
			Assert.Null(agp.GetExtTblAtt(Ext, "big_orders", "NotesPerPage"));
			Assert.False(agp.SetExtTblAtt(Ext, "big_orders", "NotesPerPage", 5));
			Assert.Equal(10, agp.GetExtTblAtt(Ext, "items", "NotesPerPage"));
		}

		[Fact]
		public void ChartAddedLaterGetsDefaultsAndCopyCarriesValues()
		{
			AGP agp = ShopWithNotes();
			Assert.True(agp.LoadChart("sales", "orders"));
			// A chart made after the extension still gets the default blue, and a value changed to
			// red is carried over by CopyChart.
			Assert.Equal("blue", agp.GetExtChartAtt(Ext, "orders", "sales", "NoteColor"));
			Assert.True(agp.SetExtChartAtt(Ext, "orders", "sales", "NoteColor", "red"));
			Assert.True(agp.CopyChart("sales", "sales2", "orders"));
			Assert.Equal("red", agp.GetExtChartAtt(Ext, "orders", "sales2", "NoteColor"));
		}

		[Fact]
		public void TableAndFieldLoadedLaterGetDefaults()
		{
			string db = Databases.Sqlite(Shop);
			AGP agp = Install.NewAGP("shop");
			Databases.LoadSqlite(agp, db);
			Assert.True(agp.AddExtension(Ext, "", XmlFile));
			// A new table, and a new column in items, appear after the extension was added.
			// LoadTable and SyncTable bring them in and give them the extension's defaults.
			Databases.Sqlite(db, "CREATE TABLE customers (id INTEGER PRIMARY KEY, name VARCHAR(40)); ALTER TABLE items ADD COLUMN price DECIMAL(10,2);");
			agp.LoadTable("customers");
			Assert.Equal("", agp.ProjErr);
			Assert.Equal(10, agp.GetExtTblAtt(Ext, "customers", "NotesPerPage"));
			agp.SyncTable("items");
			Assert.NotNull(agp.Project.DB.TableItem("items").FieldItem("price"));
			Assert.Equal("", agp.GetExtFldAtt(Ext, "items", "price", "Note"));
		}

		[Fact]
		public void RegisteredExtensionsAreAddedWhenTheDatabaseLoads()
		{
			AGP agp = Install.NewAGP("shop");
			// Each registered extension is a subkey under the product's Extensions key holding
			// Name, Template and XmlFile. The load adds it, and the finally removes the subkey
			// even if the load throws.
			string key = "Software\\" + AGPVars.ProductName + "\\" + AGPVars.ProductVersion + "\\Extensions";
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key + "\\notes"))
			{
				k.SetValue("Name", Ext);
				k.SetValue("Template", "");
				k.SetValue("XmlFile", XmlFile);
			}
			try
			{
				Databases.LoadSqlite(agp, Databases.Sqlite(Shop));
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(key + "\\notes");
			}
			Assert.Equal("", agp.ProjErr);
			Assert.True(agp.Extensions.ExtensionExist(Ext));
			Assert.Equal(10, agp.GetExtTblAtt(Ext, "orders", "NotesPerPage"));
		}

		[Fact]
		public void ViewAndEditTagExtensionsComeFromTheirFoldersAndAreNotSaved()
		{
			string tags = Install.TempFolder();
			// A minimal extension XML holding only its file, which becomes the Template. Both
			// folder settings point at this folder through the General registry key and are
			// removed again in finally.
			File.WriteAllText(Path.Combine(tags, "stars.xml"), "<extension><file>stars.zip</file></extension>");
			AGP agp = Install.NewAGP("shop");
			Databases.LoadSqlite(agp, Databases.Sqlite(Shop));
			string file = Path.Combine(Install.TempFolder(), "shop.nrp");
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Install.General))
			{
				k.SetValue("CustomViewTagsFolder", tags);
				k.SetValue("CustomEditTagsFolder", tags);
			}
			try
			{
				// An XML not found in the folder is refused.
				Assert.False(agp.AddViewTemplateExtension("Missing", "missing.xml"));
				Assert.True(agp.AddViewTemplateExtension("StarsView", "stars.xml"));
				Assert.True(agp.AddEditTemplateExtension("StarsEdit", "stars.xml"));
			}
			finally
			{
				using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Install.General))
				{
					k.DeleteValue("CustomViewTagsFolder");
					k.DeleteValue("CustomEditTagsFolder");
				}
			}
			Assert.True(agp.Extensions.Item("StarsView").IsViewTemplate);
			Assert.Equal("stars.zip", agp.Extensions.Item("StarsView").Template);
			Assert.True(agp.Extensions.Item("StarsEdit").IsEditTemplate);
			// Saving drops the view and edit tag extensions: StarsView is gone from the project
			// itself, and StarsEdit's name is absent from the file.
			agp.Save(file);
			Assert.False(agp.Extensions.ExtensionExist("StarsView"));
			Assert.DoesNotContain("StarsEdit", File.ReadAllText(file));
		}

		[Fact]
		public void ValuesSetSurviveSaveAndLoad()
		{
			AGP agp = ShopWithNotes();
			Assert.True(agp.SetExtProjAtt(Ext, "NotesTitle", "Shop notes"));
			Assert.True(agp.SetExtDbAtt(Ext, "ShowDbName", "False"));
			Assert.True(agp.SetExtTblAtt(Ext, "orders", "NotesPerPage", 25));
			Assert.True(agp.SetExtFldAtt(Ext, "orders", "customer", "Note", "who ordered"));
			Assert.True(agp.LoadChart("sales", "orders"));
			Assert.True(agp.SetExtChartAtt(Ext, "orders", "sales", "NoteColor", "green"));
			Assert.Null(agp.GetExtProjAtt(Ext, "NoSuchAttribute"));
			string file = Path.Combine(Install.TempFolder(), "shop.nrp");
			agp.Save(file);
			Assert.Equal("", agp.ProjErr);
			// an attribute the file does not hold (the extension got it later) reads as its default
			string xml = File.ReadAllText(file);
			// Replace removes every copy of this entry. orders holds 25, so its entry stays, but
			// the entry for items goes, and after the reload items still reads the default 10.
			Assert.Contains("{\"Name\":\"NotesPerPage\",\"Type\":\"Integer\",\"Value\":10}", xml);
			File.WriteAllText(file, xml.Replace("{\"Name\":\"NotesPerPage\",\"Type\":\"Integer\",\"Value\":10}", ""));

			AGP fresh = Install.NewAGP();
			// A new project reads the file, and every value set before saving comes back with its
			// type. ShowDbName, set as the string False, reads as the bool false, and an unknown
			// attribute reads null.
			fresh.Load(file, false);
			Assert.True(string.IsNullOrEmpty(fresh.ProjErr), fresh.ProjErr);
			Assert.Equal("Shop notes", fresh.GetExtProjAtt(Ext, "NotesTitle"));
			Assert.Equal(false, fresh.GetExtDbAtt(Ext, "ShowDbName"));
			Assert.Equal(25, fresh.GetExtTblAtt(Ext, "orders", "NotesPerPage"));
			Assert.Equal("who ordered", fresh.GetExtFldAtt(Ext, "orders", "customer", "Note"));
			Assert.Equal("green", fresh.GetExtChartAtt(Ext, "orders", "sales", "NoteColor"));
			Assert.Equal(10, fresh.GetExtTblAtt(Ext, "items", "NotesPerPage"));
			Assert.Null(fresh.GetExtFldAtt(Ext, "orders", "customer", "NoSuchAttribute"));
		}

		[Fact]
		public void DeleteExtensionRemovesItAndItsValues()
		{
			AGP agp = ShopWithNotes();
			// After deletion the extension and its values read as gone, at project and table level
			// alike.
			Assert.True(agp.DeleteExtension(Ext));
			Assert.False(agp.Extensions.ExtensionExist(Ext));
			Assert.Null(agp.GetExtProjAtt(Ext, "NotesTitle"));
			Assert.Null(agp.GetExtTblAtt(Ext, "orders", "NotesPerPage"));
		}

		// Generates the project with the plain template; returns the destination folder
		private static string Generate(AGP agp)
		{
			// Generates with the plain template and the English language file into a fresh folder.
			// GenCheck, GenScript and RunCacheScript run in that order, each followed by a ProjErr
			// check, so a failure reports that step's message.
			agp.Project.Template = Path.Combine(Install.Repo, "stubs", "install", "templates", "plain.zip");
			agp.Project.DefaultLanguageFile = "english.xml";
			agp.Project.Destination = Install.TempFolder();
			agp.GenCheck();
			Assert.True(string.IsNullOrEmpty(agp.ProjErr), agp.ProjErr);
			agp.GenScript();
			Assert.True(string.IsNullOrEmpty(agp.ProjErr), agp.ProjErr);
			agp.RunCacheScript();
			Assert.True(string.IsNullOrEmpty(agp.ProjErr), agp.ProjErr);
			return agp.Project.Destination;
		}

		private static string Files(string dest)
		{
			// Lists every file and folder under dest, one per line, with the dest prefix cut off,
			// for use as the failure message of the file asserts.
			return string.Join("\n", Directory.GetFileSystemEntries(dest, "*", SearchOption.AllDirectories).Select(f => f.Substring(dest.Length)));
		}

		[Fact]
		public void GenerationMergesTheEnabledExtensionsControls()
		{
			AGP agp = ShopWithNotes();
			Assert.True(agp.SetExtProjAtt(Ext, "NotesTitle", "Shop notes"));
			string dest = Generate(agp);
			string notes = Path.Combine(dest, "notes.html");
			Assert.True(File.Exists(notes), Files(dest));
			Assert.Contains("<h1>Shop notes</h1>", File.ReadAllText(notes));
			Assert.Contains("<li>orders: 10 notes a page</li>", File.ReadAllText(notes));
			// The enabled extension adds notes.html, filled with the project and table values, and
			// a link to it in index.html. The generated site then has no wwwroot/images folder,
			// which the disabled case does have.
			Assert.Contains("<a href=\"notes.html\">Notes</a>", File.ReadAllText(Path.Combine(dest, "index.html")));
			Assert.False(Directory.Exists(Path.Combine(dest, "wwwroot", "images")), Files(dest));
		}

		[Fact]
		public void DisabledExtensionIsNotMerged()
		{
			AGP agp = ShopWithNotes();
			// Disabled, the extension is not merged: there is no notes.html, no link in
			// index.html, and the wwwroot/images folder is present.
			agp.Extensions.Item(Ext).Enabled = false;
			string dest = Generate(agp);
			Assert.True(File.Exists(Path.Combine(dest, "index.html")), Files(dest));
			Assert.False(File.Exists(Path.Combine(dest, "notes.html")), Files(dest));
			Assert.DoesNotContain("notes.html", File.ReadAllText(Path.Combine(dest, "index.html")));
			Assert.True(Directory.Exists(Path.Combine(dest, "wwwroot", "images")), Files(dest));
		}
	}
}
