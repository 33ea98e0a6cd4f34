// Link database and schema sync jobs through AGP: link databases and their tables, and bringing the project
// in line after the database changed (tables, custom views, reports, the whole database), with the rename
// mapping dialog and the status questions answered on standard input, and the sync log.
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DORLERO.Tests
{
	/// <summary>
	/// Most tests here build a new project and database through the helpers below, change that
	/// database behind the project's back, then run a sync with scripted standard input. They then
	/// check the fields, the settings kept and the sync log.
	/// </summary>
	public class SyncTests
	{
		/// <summary>
		/// Schema of the main project database. Tests drop, rename or add to its columns id,
		/// customer and total, and expect the result in the database's column order.
		/// </summary>
		private const string Shop = "CREATE TABLE orders (id INTEGER PRIMARY KEY, customer VARCHAR(40) NOT NULL, total DECIMAL(10,2));";
		/// <summary>
		/// Schema of the linked database. The tests expect its columns id, name and price in this
		/// order when a link table is read.
		/// </summary>
		private const string Sales = "CREATE TABLE items (id INTEGER PRIMARY KEY, name VARCHAR(40), price DECIMAL(10,2));";

		// Runs the action with the lines given on standard input (none: end of input), then restores it
		private static void WithInput(string lines, Action action)
		{
			// Standard input is shared by the whole process, so the old reader is kept and put
			// back in finally even when the action throws. Without this, later tests would read
			// leftover lines.
			TextReader saved = Console.In;
			// An empty string gives a reader already at end of input, so any question asked during
			// the action reads no line. The tests expect that to take the default answer, such as
			// keeping the old key.
			Console.SetIn(new StringReader(lines));
			try { action(); }
			finally { Console.SetIn(saved); }
		}

		// A project with a name of its own, so that sync logs written in the same second do not clash
		private static AGP NewAGP()
		{
			// The first eight hex digits of a new Guid give a name unlikely to repeat. The sync
			// log path starts with the report folder, the project variable and an underscore, so
			// this keeps each test's log apart.
			return Install.NewAGP("shop" + Guid.NewGuid().ToString("N").Substring(0, 8));
		}

		/// <summary>
		/// Hands back the SQLite file path so the test can alter the database later. It fails at
		/// once if loading left anything in ProjErr.
		/// </summary>
		private static AGP Sqlite(out string file, string sql = Shop)
		{
			AGP agp = NewAGP();
			file = Databases.Sqlite(sql);
			Databases.LoadSqlite(agp, file);
			Assert.Equal("", agp.ProjErr);
			return agp;
		}

		private static string[] Fields(AGPTable t)
		{
			// Field names in the table's stored order, so assertions check both which fields exist
			// and their order.
			return t._Fields.Select(f => f.FldName).ToArray();
		}

		private static string Log(AGP agp)
		{
			// Asserting that a name exists first gives a clear failure instead of a file exception
			// when no sync wrote a log.
			Assert.False(string.IsNullOrEmpty(agp.Project.SyncLog), "no sync log named");
			return File.ReadAllText(agp.Project.SyncLog);
		}

		private static string Save(AGP agp)
		{
			// Saves to shop.nrp in the temp folder and checks that ProjErr stayed empty.
			string saved = Path.Combine(Install.TempFolder(), "shop.nrp");
			agp.Save(saved);
			Assert.Equal("", agp.ProjErr);
			return saved;
		}

		/// <summary>
		/// Round-trips the project through a file into a new AGP, so a test proves its changes were
		/// written and not only held in memory.
		/// </summary>
		private static AGP SaveAndLoad(AGP agp)
		{
			string saved = Save(agp);
			AGP fresh = Install.NewAGP();
			// The false argument is the sync flag of Load, so the file is read as saved without
			// asking about database changes.
			fresh.Load(saved, false);
			// Accepts a null as well as an empty ProjErr after loading.
			Assert.True(string.IsNullOrEmpty(fresh.ProjErr), fresh.ProjErr);
			return fresh;
		}

		// A project on one SQLite file with a link to a second SQLite file (id returned)
		private static string LinkSqlite(AGP agp, string file)
		{
			// Only the display name, type and file path are set, because a SQLite link needs no
			// host or login. The id is derived from the name: "sales.db" gives "sales".
			return agp.LoadLinkDB("sales.db", "SQLITE", "", file, false, "", "", "", "", "", "", "", "", "", "");
		}

		private static bool SyncLinkSqlite(AGP agp, string id, string file)
		{
			// Points link id at file with the same settings and returns whether rereading its
			// tables succeeded.
			return agp.SyncLinkDB(id, "sales.db", "SQLITE", "", file, false, "", "", "", "", "", "", "", "", "", "");
		}

		// ---------------- Link databases ----------------

		[Fact]
		public void LoadLinkDBReturnsUniqueIdAndKeepsSettings()
		{
			string file;
			AGP agp = Sqlite(out file);
			string sales = Databases.MySql(Sales);
			string id1 = agp.LoadLinkDB(sales, "MYSQL", "", "", false, "", "", "127.0.0.1", "3306", Databases.User, Databases.Password, "", "", "", "");
			Assert.Equal("", agp.ProjErr);
			// Linking the same database again does not replace the first link: the name gets "1"
			// appended, so id1 is the database name and id2 is that name plus "1".
			string id2 = agp.LoadLinkDB(sales, "MYSQL", "", "", false, "", "", "127.0.0.1", "3306", Databases.User, Databases.Password, "", "", "", "");
			Assert.Equal(sales, id1);
			Assert.Equal(sales + "1", id2);
			AGPLinkDatabase link = agp.Project.LinkDBItem(id1);
			Assert.Equal("MYSQL", link.DBType);
			Assert.Equal("127.0.0.1", link.DBHost);
			Assert.Equal("3306", link.DBPort);
			Assert.Equal(sales, link.DBName);
			// LinkDBItem and LINKDBS.Item must return the very same instance.
			Assert.Same(link, agp.Project.LINKDBS.Item(id1));
		}

		[Fact]
		public void LoadLinkDBThatFailsLeavesNoLink()
		{
			string file;
			AGP agp = Sqlite(out file);
			// A wrong password makes the connection fail. The expected result is an empty id, an
			// error in ProjErr and no link left behind.
			string id = agp.LoadLinkDB("nothere", "MYSQL", "", "", false, "", "", "127.0.0.1", "3306", Databases.User, "wrong", "", "", "", "");
			Assert.Equal("", id);
			Assert.NotEqual("", agp.ProjErr);
			Assert.Equal(0, agp.Project.LinkDBCount);
		}

		[Fact]
		public void LoadLinkTablePullsTableUnderProjectName()
		{
			string file;
			AGP agp = Sqlite(out file);
			string id = LinkSqlite(agp, Databases.Sqlite(Sales));
			Assert.Equal("sales", id);
			// The third argument is the table's name in the project. The table keeps LinkDBID and
			// LinkTableName to find its source, and the main database's table stays.
			agp.LoadLinkTable(id, "items", "sales_items");
			Assert.Equal("", agp.ProjErr);
			AGPTable t = agp.Project.DB.TableItem("sales_items");
			Assert.Equal("LINKTABLE", t.TblType);
			Assert.Equal("sales", t.LinkDBID);
			Assert.Equal("items", t.LinkTableName);
			Assert.Equal(new[] { "id", "name", "price" }, Fields(t));
			Assert.NotNull(agp.Project.DB.TableItem("orders"));
		}

		[Fact]
		public void LoadLinkTableRejectsUnknownLinkAndTakenName()
		{
			string file;
			AGP agp = Sqlite(out file);
			// The unknown link is tried before any link exists. Then a real link with a name
			// already taken by a project table must fail and leave that table a plain TABLE.
			agp.LoadLinkTable("nolink", "items", "sales_items");
			Assert.Contains("not found", agp.ProjErr);
			string id = LinkSqlite(agp, Databases.Sqlite(Sales));
			agp.LoadLinkTable(id, "items", "orders");
			Assert.Contains("already exists", agp.ProjErr);
			Assert.Equal("TABLE", agp.Project.DB.TableItem("orders").TblType);
		}

		[Fact]
		public void SyncLinkDBRereadsLinkTablesAndKeepsTheLinkId()
		{
			string file;
			AGP agp = Sqlite(out file);
			string sales = Databases.Sqlite(Sales);
			string id = LinkSqlite(agp, sales);
			LinkSqlite(agp, Databases.Sqlite(Sales)); // a second link, so the first keeps sequence 1
			agp.LoadLinkTable(id, "items", "sales_items");
			agp.LoadLinkTable(id, "items", "more_items"); // the same source table linked twice
			agp.Project.DB.TableItem("sales_items").FieldItem("name").FldCaption = "Item name";
			string moved = Path.Combine(Install.TempFolder(), "sales.db"); // the link now points at a changed copy
			File.Copy(sales, moved);
			// Adding stock and dropping price means the sync is expected to yield id, name, stock.
			Databases.Sqlite(moved, "ALTER TABLE items ADD COLUMN stock INTEGER; ALTER TABLE items DROP COLUMN price;");

			bool ok = false;
			// Empty input gives no answer to any question asked during the sync.
			WithInput("", () => ok = SyncLinkSqlite(agp, id, moved));
			Assert.True(ok, agp.ProjErr);
			AGPTable t = agp.Project.DB.TableItem("sales_items");
			Assert.Equal(new[] { "id", "name", "stock" }, Fields(t));
			// A field still present in the database keeps its project settings across the sync.
			Assert.Equal("Item name", t.FieldItem("name").FldCaption);
			AGPLinkDatabase link = agp.Project.LinkDBItem(id);
			Assert.Equal("sales", link.DBID);
			// The link keeps id "sales" and sequence 1 even though a second link was added, while
			// its path moves to the copied file.
			Assert.Equal(1, link.DBSeq);
			Assert.Equal(moved, link.DBPhyPath);

			// The reread fields and the link id must also survive a save and reload.
			AGP fresh = SaveAndLoad(agp);
			Assert.Equal("sales", fresh.Project.LinkDBItem(id).DBID);
			Assert.Equal(new[] { "id", "name", "stock" }, Fields(fresh.Project.DB.TableItem("sales_items")));
		}

		[Fact]
		public void SyncLinkDBOfUnknownIdFails()
		{
			string file;
			AGP agp = Sqlite(out file);
			// A real file is passed, so only the unknown id can cause the failure.
			Assert.False(SyncLinkSqlite(agp, "nolink", file));
			Assert.Contains("not found", agp.ProjErr);
		}

		[Fact]
		public void SyncLinkTableRereadsOneLinkTable()
		{
			string file;
			AGP agp = Sqlite(out file);
			string pg = Databases.Postgres("CREATE TABLE items (id SERIAL PRIMARY KEY, name VARCHAR(40), price NUMERIC(10,2));");
			string id = agp.LoadLinkDB(pg, "POSTGRESQL", "", "", false, "", "", "127.0.0.1", "5432", Databases.User, Databases.Password, "", "", "", "");
			agp.LoadLinkTable(id, "items", "items");
			Assert.Equal("", agp.ProjErr);
			// The same add and drop as the SQLite case, here on PostgreSQL.
			Databases.Postgres(pg, "ALTER TABLE items ADD COLUMN stock INTEGER; ALTER TABLE items DROP COLUMN price;");

			// SyncLinkTable takes the project table name and reaches the source through the
			// table's link.
			WithInput("", () => agp.SyncLinkTable("items"));
			Assert.Equal(new[] { "id", "name", "stock" }, Fields(agp.Project.DB.TableItem("items")));
		}

		[Fact]
		public void UnloadLinkDBRemovesLinkAndItsTables()
		{
			string file;
			AGP agp = Sqlite(out file);
			string id = LinkSqlite(agp, Databases.Sqlite(Sales));
			agp.LoadLinkTable(id, "items", "sales_items");
			// Unloading removes the link's tables but not the main database's, and a second unload
			// of the same id returns false.
			Assert.True(agp.UnloadLinkDB(id));
			Assert.False(agp.Project.LinkDBExist(id));
			Assert.Null(agp.Project.DB.TableItem("sales_items"));
			Assert.NotNull(agp.Project.DB.TableItem("orders"));
			Assert.False(agp.UnloadLinkDB(id));
		}

		// ---------------- Sync ----------------

		[Fact]
		public void SyncTableDeletesDroppedAddsNewAndKeepsSettingsAndLogsEach()
		{
			string file;
			AGP agp = Sqlite(out file);
			agp.Project.DB.TableItem("orders").FieldItem("customer").FldCaption = "Customer name";
			// The new column shipped is expected after the kept fields, giving id, customer,
			// shipped.
			Databases.Sqlite(file, "ALTER TABLE orders DROP COLUMN total; ALTER TABLE orders ADD COLUMN shipped DATE;");

			WithInput("", () => agp.SyncTable("orders"));
			AGPTable orders = agp.Project.DB.TableItem("orders");
			Assert.Equal(new[] { "id", "customer", "shipped" }, Fields(orders));
			Assert.Equal("Customer name", orders.FieldItem("customer").FldCaption);
			string log = Log(agp);
			// Backslashes become slashes on both sides, so the prefix check holds for either path
			// style.
			Assert.StartsWith(Path.Combine(AGPVars.ReportFolder, agp.Project.ProjVar + "_").Replace('\\', '/'), agp.Project.SyncLog.Replace('\\', '/'));
			// ADDED is padded with spaces to line up with DELETED and CHANGED, so the text must
			// match exactly.
			Assert.Contains("ADDED   : (Field) orders->shipped", log);
			Assert.Contains("DELETED : (Field) orders->total", log);
		}

		[Fact]
		public void SyncTableMappedRenameKeepsTheOldFieldsSettings()
		{
			// MySQL is used here because its CHANGE clause renames the column in one statement.
			string name = Databases.MySql("CREATE TABLE orders (id INT AUTO_INCREMENT PRIMARY KEY, customer VARCHAR(40) NOT NULL);");
			AGP agp = NewAGP();
			Databases.LoadMySql(agp, name);
			agp.Project.DB.TableItem("orders").FieldItem("customer").FldCaption = "Customer name";
			Databases.MySql(name, "ALTER TABLE orders CHANGE customer client VARCHAR(40) NOT NULL;");

			// After the rename, client appears with no match. The mapping dialog reads "customer"
			// from input and maps it to the old field, which carries the caption across.
			WithInput("customer\n", () => agp.SyncTable("orders"));
			AGPTable orders = agp.Project.DB.TableItem("orders");
			Assert.Equal(new[] { "id", "client" }, Fields(orders));
			Assert.Equal("Customer name", orders.FieldItem("client").FldCaption);
			Assert.Contains("CHANGED : (Field) orders->customer - Rename customer to client", Log(agp));
		}

		[Fact]
		public void SyncTableRenameLeftUnmappedDropsTheOldField()
		{
			string file;
			AGP agp = Sqlite(out file);
			agp.Project.DB.TableItem("orders").FieldItem("customer").FldCaption = "Customer name";
			// No mapping answer follows. The expected result is that customer is deleted and
			// client is added at the end: id, total, client.
			Databases.Sqlite(file, "ALTER TABLE orders RENAME COLUMN customer TO client;");

			WithInput("", () => agp.SyncTable("orders"));
			AGPTable orders = agp.Project.DB.TableItem("orders");
			Assert.Equal(new[] { "id", "total", "client" }, Fields(orders));
			Assert.NotEqual("Customer name", orders.FieldItem("client").FldCaption);
		}

		[Fact]
		public void SyncTableChangedKeyIsKeptOrUpdatedAsAnswered()
		{
			// The same change is run twice: with no answer the old key stays, and with "Update"
			// the new one is taken.
			foreach (string answer in new[] { "", "Update\n" })
			{
				string file;
				AGP agp = Sqlite(out file, "CREATE TABLE a (id INTEGER PRIMARY KEY, code VARCHAR(5));");
				// SQLite cannot change a primary key in place, so the table is dropped and
				// recreated with code as its key.
				Databases.Sqlite(file, "DROP TABLE a; CREATE TABLE a (id INTEGER, code VARCHAR(5) PRIMARY KEY);");

				WithInput(answer, () => agp.SyncTable("a"));
				if (answer == "")
					Assert.Equal("id", agp.Project.DB.TableItem("a").TblKey);
				else
				{
					Assert.Equal("code", agp.Project.DB.TableItem("a").TblKey);
					Assert.Contains("CHANGED : (TABLE) a - Changed key from id to code", Log(agp));
				}
			}
		}

		[Fact]
		public void SyncCustomRereadsTheCustomViewsColumns()
		{
			string file;
			AGP agp = Sqlite(out file);
			agp.LoadCustomView("order_list", "SELECT * FROM orders", false);
			Assert.Equal("", agp.ProjErr);
			Databases.Sqlite(file, "ALTER TABLE orders DROP COLUMN total; ALTER TABLE orders ADD COLUMN shipped DATE;");

			// The view's query is rerun, so SELECT * now yields the changed columns.
			WithInput("", () => agp.SyncCustom("order_list"));
			Assert.Equal(new[] { "id", "customer", "shipped" }, Fields(agp.Project.DB.TableItem("order_list")));
		}

		[Fact]
		public void SyncCustomWhoseQueryFailsKeepsTheFields()
		{
			string file;
			AGP agp = Sqlite(out file);
			agp.LoadCustomView("order_list", "SELECT * FROM orders", false);
			agp = SaveAndLoad(agp); // the fields' sync flags are false after a load
			// Dropping the source table makes the view's query fail. The test expects an error in
			// TblCustomError with the old fields left as they were.
			Databases.Sqlite(file, "DROP TABLE orders;");

			WithInput("", () => agp.SyncCustom("order_list"));
			AGPTable t = agp.Project.DB.TableItem("order_list");
			Assert.NotEqual("", t.TblCustomError);
			Assert.Equal(new[] { "id", "customer", "total" }, Fields(t));
		}

		[Fact]
		public void ASyncsLogHoldsOnlyItsOwnChanges()
		{
			string file;
			AGP agp = Sqlite(out file);
			agp.LoadCustomView("order_list", "SELECT * FROM orders", false);
			Databases.Sqlite(file, "ALTER TABLE orders DROP COLUMN total;");
			WithInput("", () => agp.SyncTable("orders"));
			Assert.Contains("DELETED : (Field) orders->total", Log(agp));
			System.Threading.Thread.Sleep(1000); // the log is named by the second
			// SyncTable is called here on the custom view. Its log must hold only its own
			// deletion, not the earlier orders change.
			WithInput("", () => agp.SyncTable("order_list"));
			Assert.Contains("DELETED : (Field) order_list->total", Log(agp));
			Assert.DoesNotContain("orders->total", Log(agp));
		}

		[Fact]
		public void SyncReportFollowsItsSource()
		{
			string file;
			AGP agp = Sqlite(out file);
			// LoadReport returns whether the report could be built on its source table.
			Assert.True(agp.LoadReport("order_report", "orders"), agp.ProjErr);
			agp.Project.DB.TableItem("order_report").FieldItem("customer").FldCaption = "Customer name";
			Databases.Sqlite(file, "ALTER TABLE orders DROP COLUMN total; ALTER TABLE orders ADD COLUMN shipped DATE;");

			WithInput("", () => agp.SyncTable("orders")); // syncs the reports on it too
			AGPTable report = agp.Project.DB.TableItem("order_report");
			Assert.Equal(new[] { "id", "customer", "shipped" }, Fields(report));
			Assert.Equal("Customer name", report.FieldItem("customer").FldCaption);
			// The report's own change is logged under the report's name.
			Assert.Contains("DELETED : (Field) order_report->total", Log(agp));
		}

		[Fact]
		public void SyncReportOfMissingSourceMarksTheReport()
		{
			string file;
			AGP agp = Sqlite(out file);
			agp.LoadReport("order_report", "orders");
			// The source is removed from the project only. SyncReport must then mark the report
			// with this exact text.
			agp.Project.DB.DeleteTable("orders");
			agp.SyncReport("order_report");
			Assert.Equal("Source Table not found", agp.Project.DB.TableItem("order_report").TblCustomError);
		}

		[Fact]
		public void SynchronizeDBBringsTheProjectInLineAndIsReadBack()
		{
			string name = Databases.Postgres("CREATE TABLE orders (id SERIAL PRIMARY KEY, customer VARCHAR(40) NOT NULL, total NUMERIC(10,2));"
				+ "CREATE TABLE notes (id SERIAL PRIMARY KEY, body TEXT);");
			AGP agp = NewAGP();
			Databases.LoadPostgres(agp, name);
			Assert.Equal("", agp.ProjErr);
			agp.Project.DB.TableItem("orders").TblCaption = "All orders";
			agp.Project.DB.TableItem("orders").FieldItem("total").FldCaption = "Total";
			// Four changes at once: notes is dropped, customers is added, orders is renamed to
			// sales, and customer is renamed to client inside it.
			Databases.Postgres(name, "DROP TABLE notes; CREATE TABLE customers (id SERIAL PRIMARY KEY, name TEXT);"
				+ "ALTER TABLE orders RENAME TO sales; ALTER TABLE sales RENAME COLUMN customer TO client;");

			// first the table mapping (new "customers", "sales"), then the field mapping of "sales"
			WithInput("\norders\ncustomer\n", () => agp.SynchronizeDB(true));
			// The empty first line leaves the new table customers unmapped, "orders" maps sales to
			// the old table, and "customer" maps client to the old field.
			Assert.Equal("", agp.ProjErr);
			string log = Log(agp);
			Assert.Contains("ADDED   : (TABLE) customers", log);
			Assert.Contains("DELETED : (TABLE) notes", log);
			Assert.Contains("CHANGED : (TABLE) orders - Rename orders to sales", log);
			AGP fresh = SaveAndLoad(agp);
			// Only customers and sales remain after reload. They are sorted so the check ignores
			// table order.
			Assert.Equal(new[] { "customers", "sales" }, fresh.Project.DB._Tables.Select(t => t.TblName).OrderBy(n => n).ToArray());
			AGPTable sales = fresh.Project.DB.TableItem("sales");
			// The mapped table keeps its caption, and the unchanged field total keeps its own.
			Assert.Equal("All orders", sales.TblCaption);
			Assert.Equal(new[] { "id", "client", "total" }, Fields(sales));
			Assert.Equal("Total", sales.FieldItem("total").FldCaption);
		}
	
		[Fact]
		public void SynchronizeDBLoadsAnAddedTable()
		{
			string file;
			AGP agp = Sqlite(out file);
			Databases.Sqlite(file, "CREATE TABLE authors (id INTEGER PRIMARY KEY, name TEXT);");
			// The added table must come back fully loaded, and CheckDB must report no problems by
			// returning 0.
			WithInput("", () => agp.SynchronizeDB(false));
			Assert.Equal(new[] { "id", "name" }, Fields(agp.Project.DB.TableItem("authors")));
			Assert.True(agp.Project.DB.TableItem("authors").TblLoaded);
			Assert.Equal(0, agp.CheckDB());
		}

		[Fact]
		public void SynchronizeDBAlsoRereadsLinkTables()
		{
			string file;
			AGP agp = Sqlite(out file);
			string sales = Databases.Sqlite(Sales);
			string id = LinkSqlite(agp, sales);
			agp.LoadLinkTable(id, "items", "sales_items");
			agp.LoadLinkTable(id, "items", "more_items"); // the same source table linked twice
			Databases.Sqlite(sales, "ALTER TABLE items ADD COLUMN stock INTEGER;");

			// Syncing the whole database also rereads link tables, and stock is appended after the
			// existing fields.
			WithInput("", () => agp.SynchronizeDB(true));
			Assert.Equal(new[] { "id", "name", "price", "stock" }, Fields(agp.Project.DB.TableItem("sales_items")));
			Assert.Contains("ADDED   : (Field) sales_items->stock", Log(agp));
		}

		// The desktop caller loads with sync: a changed database asks to keep the old definition or update
		[Fact]
		public void LoadWithSyncUpdatesAChangedDatabaseOnlyWhenAnswered()
		{
			foreach (string answer in new[] { "", "Update\n" })
			{
				string file;
				AGP agp = Sqlite(out file);
				agp.Project.DB.TableItem("orders").FieldItem("customer").FldCaption = "Customer name";
				string saved = Save(agp);
				// The database is changed only after saving, so loading the saved file meets a
				// changed database.
				Databases.Sqlite(file, "ALTER TABLE orders DROP COLUMN total; ALTER TABLE orders ADD COLUMN shipped DATE;");

				AGP fresh = Install.NewAGP();
				// With no answer the saved fields stay, and with "Update" the new ones are taken.
				// The caption survives in both passes.
				WithInput(answer, () => fresh.Load(saved, true));
				Assert.True(string.IsNullOrEmpty(fresh.ProjErr), fresh.ProjErr);
				AGPTable orders = fresh.Project.DB.TableItem("orders");
				Assert.Equal(answer == "" ? new[] { "id", "customer", "total" } : new[] { "id", "customer", "shipped" }, Fields(orders));
				Assert.Equal("Customer name", orders.FieldItem("customer").FldCaption);
			}
		}

		// A database that no longer loads asks whether to go on loading the project (Yes) or drop it (No)
		[Fact]
		public void LoadWithSyncOfAMissingDatabaseAsksToContinue()
		{
			foreach (string answer in new[] { "", "No\n" })
			{
				string file;
				AGP agp = Sqlite(out file);
				string saved = Save(agp);
				// Deleting the file makes the database fail to load when the project is opened.
				File.Delete(file);

				AGP fresh = Install.NewAGP();
				WithInput(answer, () => fresh.Load(saved, true));
				// With no answer loading goes on and orders stays in the project, while "No" drops
				// it.
				Assert.Equal(answer == "" ? 1 : 0, fresh.Project.DB._Tables.Count(t => t.TblName == "orders"));
			}
		}
	}
}
