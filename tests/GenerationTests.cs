/*
 * Runs project generation end to end and checks the files it writes. Most tests build a project
 * from a two-table SQLite schema, point it at the plain template zip or a changed copy of it, and
 * give it a fresh destination folder. They then call GenCheck, GenScript and RunCacheScript in
 * that order and read the pages back. Template variants are made by copying the zip and rewriting
 * or adding entries in place. Tests that change registry values or console input put them back in
 * finally blocks, because later tests read the same places.
 */
using System;
using System.IO;
using System.IO.Compression;
using Microsoft.Win32;
using Xunit;

namespace DORLERO.Tests
{
	public class GenerationTests
	{
		/// <summary>
		/// The two tables have different columns, so a page test can check that the orders-only
		/// customer field never shows up on the products page.
		/// </summary>
		private const string Shop = "CREATE TABLE orders (id INTEGER PRIMARY KEY, customer VARCHAR(40) NOT NULL, total DECIMAL(10,2));" +
			"CREATE TABLE products (code VARCHAR(10) PRIMARY KEY, label VARCHAR(80));";

		// The plain template zip the build makes from stubs/install/templates/plain
		private static string PlainTemplate
		{
			get { return Path.Combine(Install.Repo, "stubs", "install", "templates", "plain.zip"); }
		}

		// A copy of the plain template under a name of its own (so a cache of its own), with one file's text changed
		private static string TemplateCopy(string entry = null, string from = null, string to = null)
		{
			// The "N" format of a Guid has no dashes, and its first eight characters give a name
			// of the form plainXXXXXXXX.zip inside a new temp folder.
			string zip = Path.Combine(Install.TempFolder(), "plain" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".zip");
			File.Copy(PlainTemplate, zip);
			// With no entry named, the copy matches the plain template byte for byte, which gives
			// a test a private baseline it can change later.
			if (entry != null)
				ChangeEntry(zip, entry, from, to);
			return zip;
		}

		/// <summary>
		/// Edits the zip in place: it reads the entry's text, replaces from with to, and stores the
		/// result under the same entry name.
		/// </summary>
		private static void ChangeEntry(string zip, string entry, string from, string to)
		{
			using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Update))
			{
				ZipArchiveEntry e = archive.GetEntry(entry);
				string text;
				// The using closes the read stream before Delete, because ZipArchiveEntry refuses
				// to delete an entry that is still open.
				using (var reader = new StreamReader(e.Open()))
					text = reader.ReadToEnd();
				// Failing here when from is missing stops a template edit that no longer matches
				// from quietly changing nothing.
				Assert.Contains(from, text);
				// Deleting first keeps the archive from holding two entries with the same name
				// once CreateEntry adds the new one.
				e.Delete();
				using (var writer = new StreamWriter(archive.CreateEntry(entry).Open()))
					writer.Write(text.Replace(from, to));
			}
		}

		/// <summary>
		/// Adds a new text entry; disposing the archive writes the change back to the zip file.
		/// </summary>
		private static void AddEntry(string zip, string entry, string text)
		{
			using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Update))
			using (var writer = new StreamWriter(archive.CreateEntry(entry).Open()))
				writer.Write(text);
		}

		// A project on the shop database, set to generate into a new folder with the template given
		private static AGP ShopProject(string template = null)
		{
			AGP agp = Install.NewAGP("shop");
			Databases.LoadSqlite(agp, Databases.Sqlite(Shop));
			// An empty ProjErr here shows the schema loaded before any project settings are
			// changed.
			Assert.Equal("", agp.ProjErr);
			// A null template falls back to the shared plain zip; tests that edit the template
			// pass their own copy.
			agp.Project.Template = template ?? PlainTemplate;
			agp.Project.DefaultLanguageFile = "english.xml";
			// A new destination for each project keeps pages from earlier tests, or from an
			// earlier project in the same test, out of Page's reads.
			agp.Project.Destination = Install.TempFolder();
			return agp;
		}

		private static void Check(AGP agp)
		{
			// IsNullOrEmpty accepts a ProjErr that was never set, and the message becomes the
			// failure text.
			Assert.True(string.IsNullOrEmpty(agp.ProjErr), agp.ProjErr);
		}

		// GenScript then RunCacheScript, as the caller does after GenCheck; returns the driver script
		private static string Generate(AGP agp)
		{
			string script = agp.GenScript();
			// Checking between the two calls stops a failed GenScript before its script is run;
			// the pages are read only after RunCacheScript.
			Check(agp);
			agp.RunCacheScript();
			return script;
		}

		private static string Page(AGP agp, string name)
		{
			string file = Path.Combine(agp.Project.Destination, name);
			// Returns null instead of throwing when the page was not written, so tests can assert
			// that a page is absent.
			return File.Exists(file) ? File.ReadAllText(file) : null;
		}

		[Fact]
		public void GenCheckCountsTheFilesAndFillsTheGenerationList()
		{
			AGP agp = ShopProject();
			int count = agp.GenCheck();
			Check(agp);
			// GenCheck returns the number of files to make, puts the project-level index item in
			// the project's list and gives each table a table item named after it with .html.
			Assert.True(count > 0);
			Assert.True(agp.Project.ControlList.ItemExist("index"));
			Assert.Equal("orders.html", agp.Project.DB.TableItem("orders").ControlList.Item("table").ItemName);
			Assert.Equal("products.html", agp.Project.DB.TableItem("products").ControlList.Item("table").ItemName);
		}

		[Fact]
		public void GenCheckWithoutDestinationStops()
		{
			AGP agp = ShopProject();
			// An empty destination makes GenCheck return 0 and report the problem in ProjErr.
			agp.Project.Destination = "";
			Assert.Equal(0, agp.GenCheck());
			Assert.StartsWith("Destination folder is empty", agp.ProjErr);
		}

		[Fact]
		public void GeneratesAPagePerTableListingItsFieldsAndAnIndex()
		{
			AGP agp = ShopProject();
			// The caption is set before GenCheck; a field with no caption is listed as its name
			// twice, as in total: total.
			agp.Project.DB.TableItem("orders").FieldItem("customer").FldCaption = "Customer name";
			agp.GenCheck();
			Check(agp);
			string script = Generate(agp);
			Assert.True(File.Exists(script), script);
			Assert.Contains("<li>customer: Customer name</li>", Page(agp, "orders.html"));
			Assert.Contains("<li>total: total</li>", Page(agp, "orders.html"));
			Assert.Contains("<li>label: label</li>", Page(agp, "products.html"));
			// products has no customer column, so the word must not appear anywhere on its page.
			Assert.DoesNotContain("customer", Page(agp, "products.html"));
			Assert.Contains("<a href=\"orders.html\">orders</a>", Page(agp, "index.html"));
			Assert.Contains("<a href=\"products.html\">products</a>", Page(agp, "index.html"));
		}

		[Fact]
		public void ATableWithGenerationOffMakesNoPage()
		{
			AGP agp = ShopProject();
			// With TblGen off before GenCheck, the table gets no table item, no page and no link
			// on the index page.
			agp.Project.DB.TableItem("products").TblGen = false;
			agp.GenCheck();
			Check(agp);
			Assert.False(agp.Project.DB.TableItem("products").ControlList.ItemExist("table"));
			Generate(agp);
			Assert.NotNull(Page(agp, "orders.html"));
			Assert.Null(Page(agp, "products.html"));
			Assert.DoesNotContain("products", Page(agp, "index.html"));
		}

		[Fact]
		public void ItemsTurnedOffInTheGenerationListAreNotMade()
		{
			AGP agp = ShopProject();
			agp.GenCheck();
			Check(agp);
			// ItemGen is switched off after GenCheck, once the items exist in the lists, and
			// Generate then skips exactly those pages.
			agp.Project.DB.TableItem("orders").ControlList.Item("table").ItemGen = false;
			agp.Project.ControlList.Item("index").ItemGen = false;
			Generate(agp);
			Assert.Null(Page(agp, "orders.html"));
			Assert.Null(Page(agp, "index.html"));
			Assert.NotNull(Page(agp, "products.html"));
		}

		[Fact]
		public void AControlsConditionDecidesWhetherItIsGenerated()
		{
			// The added cond attribute is tested for each table during GenCheck; orders does not
			// pass it, so only products gets a table item and a page.
			string template = TemplateCopy("control.xml", "<control id=\"table\" type=\"table\"",
				"<control id=\"table\" type=\"table\" cond=\"table/TblName/ne/orders\"");
			AGP agp = ShopProject(template);
			agp.GenCheck();
			Check(agp);
			Assert.False(agp.Project.DB.TableItem("orders").ControlList.ItemExist("table"));
			Generate(agp);
			Assert.Null(Page(agp, "orders.html"));
			Assert.NotNull(Page(agp, "products.html"));
		}

		[Fact]
		public void HeaderAndFooterStayTheUnlicensedOnes()
		{
			AGP agp = ShopProject();
			// These values are replaced during generation: afterwards FooterText differs from the
			// value set, and the pages carry the project's current logo and footer instead.
			agp.Project.HeaderLogo = "My logo";
			agp.Project.FooterText = "My footer";
			agp.GenCheck();
			Check(agp);
			Generate(agp);
			Assert.NotEqual("My footer", agp.Project.FooterText);
			Assert.Contains(agp.Project.FooterText, Page(agp, "index.html"));
			Assert.Contains(agp.Project.HeaderLogo, Page(agp, "orders.html"));
			Assert.DoesNotContain("My logo", Page(agp, "orders.html"));
		}

		[Fact]
		public void CachedModulesAreReusedUntilTheTemplateChanges()
		{
			// A private template copy, so other tests cannot build or change the cache this test
			// measures.
			string template = TemplateCopy();
			AGP agp = ShopProject(template);
			agp.GenCheck();
			// The module file sits beside the driver script, and its last write time marks when
			// the cached module was built.
			string module = Path.Combine(Path.GetDirectoryName(Generate(agp)), "cs_table_table.js");
			DateTime made = File.GetLastWriteTimeUtc(module);

			AGP again = ShopProject(template);
			again.GenCheck();
			Generate(again);
			// An unchanged write time shows the second project reused the module without writing
			// it again.
			Assert.Equal(made, File.GetLastWriteTimeUtc(module));
			Assert.Contains("<li>customer: customer</li>", Page(again, "orders.html"));

			ChangeEntry(template, "table.html", "<h2>", "<h2>Table ");
			// Moving the write time a minute ahead makes sure it differs from the earlier one,
			// even if the rewrite fell within the same timestamp.
			File.SetLastWriteTimeUtc(template, DateTime.UtcNow.AddMinutes(1));
			AGP changed = ShopProject(template);
			// GenCheck reads its answer from the console when the template has changed, so stdin
			// is swapped for a canned reply and restored in finally for the tests that follow.
			TextReader stdin = Console.In;
			Console.SetIn(new StringReader("Overwrite\n")); // answer to "Template changed"
			try
			{
				changed.GenCheck();
			}
			finally
			{
				Console.SetIn(stdin);
			}
			Generate(changed);
			// The heading text from the edited entry shows the page was built from the changed
			// template and not from the old cached module.
			Assert.Contains("<h2>Table orders</h2>", Page(changed, "orders.html"));
		}

		[Fact]
		public void ACopyControlWhoseInputFolderIsMissingCopiesNothing()
		{
			// The copy control is placed before the index control and names an input folder the
			// template lacks; generation must still finish and write the index page.
			string template = TemplateCopy("control.xml", "<control id=\"index\"",
				"<control id=\"assets\" type=\"copy\" ifolder=\"assets\" ifiles=\"*.*\" ofolder=\"assets\" />\n\t<control id=\"index\"");
			AGP agp = ShopProject(template);
			agp.GenCheck();
			Check(agp);
			Generate(agp);
			Assert.NotNull(Page(agp, "index.html"));
		}

		// Template files checked again against the cache when a second project generates with the same template
		[Theory]
		[InlineData("ifiles=\"index.html\"", "ifiles=\"index.html, links.html\"", "")] // a space after the comma
		[InlineData("<ul>", "<!--##include links.html/links##--><ul>", "<!--##include index.html/page##-->")] // files that include each other
		public void TheInputFilesOfACachedTemplateAreCheckedAgain(string from, string to, string linksBack)
		{
			// A from that starts with < is page markup, so index.html is edited; otherwise the
			// ifiles list in control.xml is edited.
			string template = TemplateCopy(from.StartsWith("<") ? "index.html" : "control.xml", from, to);
			// In the second case the back session includes index.html's page session, while
			// index.html includes links.html, so the two files include each other.
			AddEntry(template, "links.html", "<!--##session links##--><p>Links</p><!--##/session##--><!--##session back##-->" + linksBack + "<!--##/session##-->");
			AGP agp = ShopProject(template);
			agp.GenCheck();
			Generate(agp);

			// The second project finds the template already cached, which is when its input files
			// are checked against the cache.
			AGP again = ShopProject(template);
			again.GenCheck();
			Generate(again); // stopped before with "Missing \" links.html\"", or by a stack overflow
			Assert.NotNull(Page(again, "index.html"));
		}

		[Fact]
		public void ALanguageFileTakesTheProjectAttributesListedInTheSettings()
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Install.General))
				key.SetValue("LanguageProjectAttributes", "SyncLog,ProjName"); // SyncLog is null until a sync
			try
			{
				AGP agp = ShopProject();
				agp.GenCheck();
				Generate(agp);
				// The attribute appears in lowercase as the phrase id, so ProjName becomes
				// projname with the value shop.
				Assert.Contains("<phrase id=\"projname\" value=\"shop\"", File.ReadAllText(Path.Combine(agp.Project.Destination, "lang", "english.xml")));
			}
			finally
			{
				// Passing false to DeleteValue makes the cleanup not throw when the value is
				// already gone.
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Install.General))
					key.DeleteValue("LanguageProjectAttributes", false);
			}
		}

		[Fact]
		public void RunScriptFunctionReturnsWhatTheSyscodeFunctionReturns()
		{
			AGP agp = ShopProject(TemplateCopy());
			// Before GenCheck the call returns an empty string and records the reason in ProjErr.
			Assert.Equal("", agp.RunScriptFunction("TableNames"));
			Assert.Contains("not prepared for generation", agp.ProjErr);
			// The earlier message is cleared so that the Check after the real call does not fail
			// on it.
			agp.Project.ProjErr = "";
			agp.GenCheck();
			Generate(agp);
			// The result joins the table names with commas, in the order the tables were loaded.
			Assert.Equal("orders,products", agp.RunScriptFunction("TableNames"));
			Check(agp);
		}

		[Fact]
		public void ALanguageFileOfAnotherVersionStopsGenCheck()
		{
			string folder = Install.TempFolder();
			// A language file whose version attribute does not match makes GenCheck return 0 and
			// name that version in ProjErr.
			File.WriteAllText(Path.Combine(folder, "english.xml"), "<ew-language id=\"en\" version=\"1.9.0\"><global/></ew-language>");
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Install.General))
				key.SetValue("LanguageFolder", folder);
			try
			{
				AGP agp = ShopProject();
				Assert.Equal(0, agp.GenCheck());
				Assert.Contains("version (1.9.0) not matched", agp.ProjErr);
			}
			finally
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Install.General))
					key.DeleteValue("LanguageFolder", false);
			}
		}

		[Fact]
		public void CreateSyscodeFileJoinsTheInstalledSyscodeFiles()
		{
			// No project database is needed; CreateSyscodeFile only needs the install path that
			// NewAGP wrote, and it reports failure in ProjErr.
			AGP agp = Install.NewAGP();
			string file = Path.Combine(Install.TempFolder(), "syscode.js");
			Assert.True(agp.CreateSyscodeFile(file), agp.ProjErr);
			string js = File.ReadAllText(file);
			Assert.Contains("global.generateFile = function", js); // runtime.js, a plain script
			Assert.Contains("FieldList: function(tbl) {", js); // fieldlist.js, a function between the prefix and suffix
			Assert.Contains("return ewOut;", js);
			Assert.Contains("global.SYS = global.SYSTEMFUNCTIONS", js);
		}
	}
}
