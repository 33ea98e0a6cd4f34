// Database jobs through AGP: loading SQLite, MariaDB and PostgreSQL schemas, tables, views, custom views,
// custom fields, reports, charts, checks against the live database and failing loads.
using System;
using System.Linq;
using Xunit;

namespace DORLERO.Tests
{
	public class DatabaseTests
	{
		/// <summary>
		/// The three shop schemas hold the same two tables and one view in each dialect, so the
		/// tests can expect the same sorted names big_orders, customers and orders whatever the
		/// engine. name is VARCHAR(40) so its size can be checked as 40, and the MariaDB schema
		/// carries ENUM and SET columns in place of email.
		/// </summary>
		private const string ShopSqlite = "CREATE TABLE customers (id INTEGER PRIMARY KEY, name VARCHAR(40) NOT NULL, email TEXT);"
			+ "CREATE TABLE orders (id INTEGER PRIMARY KEY, customer_id INTEGER NOT NULL, price DECIMAL(10,2), qty INT);"
			+ "CREATE VIEW big_orders AS SELECT id, price FROM orders WHERE price > 100;";

		private const string ShopMySql = "CREATE TABLE customers (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(40) NOT NULL, size ENUM('S','M','L'), tags SET('new','vip'));"
			+ "CREATE TABLE orders (id INT AUTO_INCREMENT PRIMARY KEY, customer_id INT NOT NULL, price DECIMAL(10,2), qty INT);"
			+ "CREATE VIEW big_orders AS SELECT id, price FROM orders WHERE price > 100;";

		private const string ShopPostgres = "CREATE TABLE customers (id SERIAL PRIMARY KEY, name VARCHAR(40) NOT NULL, email TEXT);"
			+ "CREATE TABLE orders (id SERIAL PRIMARY KEY, customer_id INTEGER NOT NULL, price NUMERIC(10,2), qty INTEGER);"
			+ "CREATE VIEW big_orders AS SELECT id, price FROM orders WHERE price > 100;";

		/// <summary>
		/// Makes a SQLite file from sql and loads it into a new project. The empty ProjErr is
		/// asserted here so a failed load stops the test at once instead of at a later lookup. A
		/// test can pass the shop schema with INSERTs appended to get rows.
		/// </summary>
		private static AGP Sqlite(string sql = ShopSqlite)
		{
			AGP agp = Install.NewAGP();
			Databases.LoadSqlite(agp, Databases.Sqlite(sql));
			Assert.Equal("", agp.ProjErr);
			return agp;
		}

		/// <summary>
		/// The names are sorted so the comparison does not depend on the order in which the load
		/// listed the tables; views are listed with the tables.
		/// </summary>
		private static string[] TableNames(AGP agp)
		{
			return agp.Project.DB._Tables.Select(t => t.TblName).OrderBy(n => n).ToArray();
		}

		[Fact]
		public void LoadDBReadsSqliteFile()
		{
			AGP agp = Sqlite();
			Assert.Equal(1, agp.DBCnt);
			Assert.Equal(new[] { "big_orders", "customers", "orders" }, TableNames(agp));
			AGPTable customers = agp.Project.DB.TableItem("customers");
			Assert.Equal("TABLE", customers.TblType);
			Assert.Equal("VIEW", agp.Project.DB.TableItem("big_orders").TblType);
			// Fields come in the table's column order, and a single-column primary key leaves
			// TblKey as the bare column name.
			Assert.Equal(new[] { "id", "name", "email" }, customers._Fields.Select(f => f.FldName).ToArray());
			Assert.Equal(40, customers.FieldItem("name").FldSize);
			Assert.Equal("id", customers.TblKey);
		}

		[Fact]
		public void LoadDBReadsMariaDB()
		{
			AGP agp = Install.NewAGP();
			Databases.LoadMySql(agp, Databases.MySql(ShopMySql));
			Assert.Equal("", agp.ProjErr);
			Assert.Equal(1, agp.DBCnt);
			Assert.Equal(new[] { "big_orders", "customers", "orders" }, TableNames(agp));
			AGPField price = agp.Project.DB.TableItem("orders").FieldItem("price");
			// DECIMAL(10,2) is read as adNumeric, and AUTO_INCREMENT marks the id field.
			Assert.Equal((int)AGPVars.DataTypeEnum.adNumeric, price.FldType);
			Assert.True(agp.Project.DB.TableItem("orders").FieldItem("id").FldAutoIncrement);
		}

		[Fact]
		public void LoadDBReadsPostgreSQL()
		{
			AGP agp = Install.NewAGP();
			// The database gets a table named other outside the shop schema, and search_path makes
			// the unqualified shop statements land in shop. Passing shop as the schema argument
			// then loads only the three shop objects: other is absent from the names, TblSchema is
			// shop, and a check right after the load finds nothing changed.
			string name = Databases.Postgres("CREATE TABLE other (id INTEGER); CREATE SCHEMA shop; SET search_path TO shop; " + ShopPostgres);
			agp.LoadDB(name, "POSTGRESQL", "", "", false, "", "shop", "127.0.0.1", "5432", Databases.User, Databases.Password, "", "", "", "");
			Assert.Equal("", agp.ProjErr);
			Assert.Equal(1, agp.DBCnt);
			Assert.Equal(new[] { "big_orders", "customers", "orders" }, TableNames(agp));
			Assert.Equal("VIEW", agp.Project.DB.TableItem("big_orders").TblType);
			Assert.Equal("shop", agp.Project.DB.TableItem("orders").TblSchema);
			Assert.Equal(0, agp.CheckDB());
		}

		[Theory]
		[InlineData("mysql")]
		[InlineData("postgresql")]
		public void LoadDBMySQLLoadsServerDatabase(string type)
		{
			AGP agp = Install.NewAGP();
			string name = type == "mysql" ? Databases.MySql(ShopMySql) : Databases.Postgres(ShopPostgres);
			// LoadDBMySQL is called with a lower-case type for both engines, each with its own
			// default port, 3306 or 5432.
			agp.LoadDBMySQL(name, type, "127.0.0.1", type == "mysql" ? "3306" : "5432", Databases.User, Databases.Password, "", "", "", "");
			Assert.Equal("", agp.ProjErr);
			Assert.Equal(1, agp.DBCnt);
			Assert.Equal(new[] { "big_orders", "customers", "orders" }, TableNames(agp));
		}

		[Theory]
		[InlineData("MYSQL", "Access denied")]
		[InlineData("POSTGRESQL", "password authentication failed")]
		public void LoadDatabaseNamesListsServerDatabases(string type, string refused)
		{
			string name = type == "MYSQL" ? Databases.MySql(ShopMySql) : Databases.Postgres(ShopPostgres);
			AGP agp = Install.NewAGP();
			string port = type == "MYSQL" ? "3306" : "5432";
			// The names come back as one string that is split at CRLF. A wrong password returns an
			// empty string and leaves the engine's own refusal text in ProjErr, which differs per
			// engine as the inline data shows.
			string names = agp.LoadDatabaseNames(type, "127.0.0.1", port, Databases.User, Databases.Password, "", "", "", "");
			Assert.Equal("", agp.ProjErr);
			Assert.Contains(name, names.Split(new[] { "\r\n" }, StringSplitOptions.None));
			Assert.Equal("", agp.LoadDatabaseNames(type, "127.0.0.1", port, Databases.User, "wrong", "", "", "", ""));
			Assert.Contains(refused, agp.ProjErr);
		}

		[Fact]
		public void UnLoadTableAndLoadTableAgain()
		{
			AGP agp = Sqlite();
			// UnLoadTable keeps the table entry but empties it. LoadTable refills the same object:
			// the reference taken before the reload sees the four orders columns again.
			agp.UnLoadTable("orders");
			Assert.Equal("", agp.ProjErr);
			AGPTable orders = agp.Project.DB.TableItem("orders");
			Assert.False(orders.TblLoaded);
			Assert.Equal(0, orders.FieldCount);
			agp.LoadTable("orders");
			Assert.Equal("", agp.ProjErr);
			Assert.True(orders.TblLoaded);
			Assert.Equal(4, orders.FieldCount);
		}

		[Fact]
		public void LoadTableAddsTableCreatedAfterLoad()
		{
			// The file path is kept so the database can be changed after the load. LoadTable then
			// finds notes, though it was not there when the database loaded, and reads its two
			// columns.
			string file = Databases.Sqlite(ShopSqlite);
			AGP agp = Install.NewAGP();
			Databases.LoadSqlite(agp, file);
			Databases.Sqlite(file, "CREATE TABLE notes (id INTEGER PRIMARY KEY, body TEXT)");
			agp.LoadTable("notes");
			Assert.Equal("", agp.ProjErr);
			Assert.Equal(2, agp.Project.DB.TableItem("notes").FieldCount);
		}

		[Fact]
		public void LoadViewLoadsViewAndCopiesFieldSettings()
		{
			string file = Databases.Sqlite(ShopSqlite);
			AGP agp = Install.NewAGP();
			Databases.LoadSqlite(agp, file);
			// The caption is set on the source field before the view exists. LoadView with true
			// copies the source field's settings into the view, and the view must already exist in
			// the file, so it is created there first.
			agp.Project.DB.TableItem("orders").FieldItem("price").FldCaption = "Unit price";
			string sql = "SELECT id, price FROM orders WHERE qty > 1";
			Databases.Sqlite(file, "CREATE VIEW multi AS " + sql);
			agp.LoadView("multi", sql, true);
			Assert.Equal("", agp.ProjErr);
			AGPTable multi = agp.Project.DB.TableItem("multi");
			Assert.Equal("VIEW", multi.TblType);
			Assert.Equal("Unit price", multi.FieldItem("price").FldCaption);
			// A view keeps no custom SQL even though its SELECT was passed to LoadView.
			Assert.Equal("", multi.TblCustomSQL);
		}

		[Fact]
		public void LoadCustomViewTakesFieldsFromSelect()
		{
			AGP agp = Sqlite();
			// With false no settings are copied. Field names come from the select list with the
			// table aliases dropped, so o.id becomes id, and they keep the select order.
			agp.LoadCustomView("cv", "SELECT o.id, o.price, c.name FROM orders o JOIN customers c ON c.id = o.customer_id", false);
			Assert.Equal("", agp.ProjErr);
			AGPTable cv = agp.Project.DB.TableItem("cv");
			Assert.Equal("CUSTOMVIEW", cv.TblType);
			Assert.Equal(new[] { "id", "price", "name" }, cv._Fields.Select(f => f.FldName).ToArray());
		}

		[Fact]
		public void LoadCustomViewCopiesTheSourceFieldsSettings()
		{
			AGP agp = Sqlite();
			agp.Project.DB.TableItem("orders").FieldItem("price").FldCaption = "Unit price";
			agp.Project.DB.TableItem("customers").FieldItem("name").FldCaption = "Customer name";
			// The copy follows a column through its alias: customer takes the caption set on
			// customers.name.
			agp.LoadCustomView("cv", "SELECT o.id, o.price, c.name AS customer FROM orders o JOIN customers c ON c.id = o.customer_id", true);
			Assert.Equal("", agp.ProjErr);
			AGPTable cv = agp.Project.DB.TableItem("cv");
			Assert.Equal("Unit price", cv.FieldItem("price").FldCaption);
			Assert.Equal("Customer name", cv.FieldItem("customer").FldCaption);
		}

		[Fact]
		public void ChangeCustomViewToViewTakesViewSchema()
		{
			string file = Databases.Sqlite(ShopSqlite);
			AGP agp = Install.NewAGP();
			Databases.LoadSqlite(agp, file);
			string sql = "SELECT id, price FROM orders";
			// The custom view is made first, and only then is a real view with the same SELECT
			// created in the file. ChangeCustomViewToView turns cv into that view, after which the
			// table is found under the view's name, with the view's type and no custom SQL.
			// ProjErr is passed as the assert message so a failure shows it.
			agp.LoadCustomView("cv", sql, false);
			Databases.Sqlite(file, "CREATE VIEW order_prices AS " + sql);
			Assert.True(agp.ChangeCustomViewToView("cv", "order_prices"), agp.ProjErr);
			AGPTable view = agp.Project.DB.TableItem("order_prices");
			Assert.NotNull(view);
			Assert.Equal("VIEW", view.TblType);
			Assert.Equal("", view.TblCustomSQL);
		}

		[Fact]
		public void CopyTableAndFieldSettings()
		{
			AGP agp = Sqlite();
			agp.LoadCustomView("cv", "SELECT id, price FROM orders", false);
			agp.Project.DB.TableItem("orders").FieldItem("price").FldCaption = "Unit price";
			// CopyFieldSettings copies one field's settings. The id caption, set only afterwards,
			// still reaches cv through CopyTableSettings, which carries field settings across too.
			Assert.True(agp.CopyFieldSettings("orders", "price", "cv", "price"));
			Assert.Equal("Unit price", agp.Project.DB.TableItem("cv").FieldItem("price").FldCaption);
			agp.Project.DB.TableItem("orders").FieldItem("id").FldCaption = "Order no";
			Assert.True(agp.CopyTableSettings("orders", "cv"));
			Assert.Equal("Order no", agp.Project.DB.TableItem("cv").FieldItem("id").FldCaption);
		}

		[Theory]
		[InlineData("MYSQL")]
		[InlineData("POSTGRESQL")]
		public void CustomFieldIsTypedByItsProbe(string type)
		{
			AGP agp = Install.NewAGP();
			if (type == "MYSQL")
				Databases.LoadMySql(agp, Databases.MySql(ShopMySql));
			else
				Databases.LoadPostgres(agp, Databases.Postgres(ShopPostgres));
			// The custom field's type is read from the database: price * qty gives a numeric type
			// on both engines. Changing the expression to CONCAT re-types the same field object as
			// a string and stores the new expression in FldSQL.
			Assert.True(agp.LoadCustomField("orders", "total", "price * qty"), agp.ProjErr);
			AGPField total = agp.Project.DB.TableItem("orders").FieldItem("total");
			Assert.True(total.FldIsCustom);
			Assert.Equal((int)AGPVars.DataTypeEnum.adNumeric, total.FldType);
			Assert.True(agp.ChangeCustomField("orders", "total", "CONCAT('n', qty)"), agp.ProjErr);
			Assert.Equal(ControlType.Str, AGPVars.GetFieldType(total.FldType));
			Assert.Equal("CONCAT('n', qty)", total.FldSQL);
			// Unloading removes the field from the table, so FieldExist is false afterwards.
			Assert.True(agp.UnloadCustomField("orders", "total"), agp.ProjErr);
			Assert.False(agp.Project.DB.TableItem("orders").FieldExist("total"));
		}

		[Fact]
		public void SqliteExpressionsAreTypedByTheValueInTheFirstRow()
		{
			// SQLite's declared types do not type an expression, so the single inserted row
			// decides. 2.5 * 3 = 7.5 gives adDouble, length('Ann') = 3 gives adInteger, and 'Ann'
			// || '!' gives a string type.
			AGP agp = Sqlite(ShopSqlite + "INSERT INTO customers VALUES (1, 'Ann', NULL); INSERT INTO orders VALUES (1, 1, 2.5, 3);");
			agp.LoadCustomView("cv", "SELECT c.id, price * qty AS total, length(name) AS len, name || '!' AS shout FROM orders o JOIN customers c ON c.id = o.customer_id", false);
			Assert.Equal("", agp.ProjErr);
			AGPTable cv = agp.Project.DB.TableItem("cv");
			Assert.Equal((int)AGPVars.DataTypeEnum.adDouble, cv.FieldItem("total").FldType);
			Assert.Equal((int)AGPVars.DataTypeEnum.adInteger, cv.FieldItem("len").FldType);
			Assert.Equal(ControlType.Str, AGPVars.GetFieldType(cv.FieldItem("shout").FldType));
			// Because len is an integer, LIKE is not offered for it.
			Assert.DoesNotContain("LIKE", agp.FldSrchOprs(cv.FieldItem("len").FldType));
			// WHERE id = 0 matches no row, so there is no value to look at and len falls back to a
			// string type.
			agp.LoadCustomView("none", "SELECT length(name) AS len FROM customers WHERE id = 0", false);
			Assert.Equal(ControlType.Str, AGPVars.GetFieldType(agp.Project.DB.TableItem("none").FieldItem("len").FldType));
		}

		[Fact]
		public void CustomFieldWithBadSqlIsNotAdded()
		{
			AGP agp = Sqlite();
			// A bad expression returns false, leaves the database's message naming the unknown
			// column in ProjErr, and adds no field.
			Assert.False(agp.LoadCustomField("orders", "total", "no_such_column * 2"));
			Assert.Contains("no_such_column", agp.ProjErr);
			Assert.False(agp.Project.DB.TableItem("orders").FieldExist("total"));
		}

		[Fact]
		public void LoadReportLoadChartCopyChart()
		{
			AGP agp = Sqlite();
			// The report on orders takes the table's four columns. The chart's X field is set
			// after LoadChart, and CopyChart carries it to sales2 in the same report, giving two
			// charts.
			Assert.True(agp.LoadReport("order_report", "orders"), agp.ProjErr);
			AGPTable report = agp.Project.DB.TableItem("order_report");
			Assert.Equal("REPORT", report.TblType);
			Assert.Equal(4, report.FieldCount);
			Assert.True(agp.LoadChart("sales", "order_report"), agp.ProjErr);
			report.ChartItem("sales").ChartXFldName = "customer_id";
			Assert.True(agp.CopyChart("sales", "sales2", "order_report"), agp.ProjErr);
			Assert.Equal(2, report.ChartCount);
			Assert.Equal("customer_id", report.ChartItem("sales2").ChartXFldName);
		}

		[Fact]
		public void FldSrchOprsForLoadedFields()
		{
			AGP agp = Sqlite();
			AGPTable customers = agp.Project.DB.TableItem("customers");
			// The operators offered depend on the field type: the VARCHAR name offers LIKE, while
			// the INTEGER id does not but offers BETWEEN.
			Assert.Contains("LIKE", agp.FldSrchOprs(customers.FieldItem("name").FldType));
			Assert.DoesNotContain("LIKE", agp.FldSrchOprs(customers.FieldItem("id").FldType));
			Assert.Contains("BETWEEN", agp.FldSrchOprs(customers.FieldItem("id").FldType));
		}

		[Fact]
		public void CheckDBAndCheckTableCountChanges()
		{
			string file = Databases.Sqlite(ShopSqlite);
			AGP agp = Install.NewAGP();
			Databases.LoadSqlite(agp, file);
			Assert.Equal(0, agp.CheckDB());
			Assert.Equal(0, agp.CheckTable("orders"));
			// an added column counts as a changed table and an added field; a dropped one as a changed table and a dropped field
			Databases.Sqlite(file, "ALTER TABLE orders ADD COLUMN note TEXT; ALTER TABLE customers DROP COLUMN email");
			// CheckTable only counts. CheckDB afterwards still finds all four changes, 2 for
			// orders plus 2 for customers, so checking does not bring the project's schema up to
			// date.
			Assert.Equal(2, agp.CheckTable("orders"));
			Assert.Equal(2, agp.CheckTable("customers"));
			Assert.Equal(4, agp.CheckDB());
			Assert.Equal("", agp.ProjErr);
		}

		[Fact]
		public void CheckDBCountsEachTablesChangesOnce()
		{
			string file = Databases.Sqlite(ShopSqlite);
			AGP agp = Install.NewAGP();
			Databases.LoadSqlite(agp, file);
			// orders: a changed table, an added and a dropped field (3); zones, sorted after it: a new table and its 4 fields (5)
			Databases.Sqlite(file, "ALTER TABLE orders ADD COLUMN note TEXT; ALTER TABLE orders DROP COLUMN qty; CREATE TABLE zones (a INT, b INT, c INT, d INT)");
			Assert.Equal(8, agp.CheckDB());
		}

		[Fact]
		public void CheckDBFindsNoChangeInAReportOfATableWithACustomField()
		{
			// The custom field has no column in the database, and the report is made from orders
			// after that field was added. The check still returns 0, so neither the field nor the
			// report counts as a change.
			AGP agp = Sqlite();
			Assert.True(agp.LoadCustomField("orders", "total", "price * qty"), agp.ProjErr);
			Assert.True(agp.LoadReport("order_report", "orders"), agp.ProjErr);
			Assert.Equal(0, agp.CheckDB());
		}

		[Fact]
		public void UnLoadDBClearsProject()
		{
			AGP agp = Sqlite();
			// UnLoadDB leaves the project with no database and no tables.
			agp.UnLoadDB();
			Assert.Equal(0, agp.DBCnt);
			Assert.Equal(0, agp.Project.DB.TableCount);
		}

		[Theory]
		[InlineData("SQLITE")]
		[InlineData("MYSQL")]
		[InlineData("POSTGRESQL")]
		public void FailingLoadEndsInEngineMessage(string type)
		{
			AGP agp = Install.NewAGP();
			if (type == "SQLITE")
				Databases.LoadSqlite(agp, "/nonexistent/missing.db");
			else if (type == "MYSQL")
				Databases.LoadMySql(agp, Databases.MySql(ShopMySql), "wrong");
			else
				Databases.LoadPostgres(agp, "agp_no_such_db");
			string expected = type == "SQLITE" ? "missing.db" : type == "MYSQL" ? "Access denied" : "\"agp_no_such_db\" does not exist";
			Assert.Contains(expected, agp.ProjErr);
			Assert.Equal(0, agp.DBCnt);
			Assert.Equal(0, agp.Project.DB.TableCount);
		}
	}

	// The project's rules that the loads rest on: what the schema's keys, auto-increment columns and value lists become
	public class DatabaseRuleTests
	{
		[Fact]
		public void KeysAndAutoIncrementBecomeFieldSettings()
		{
			AGP agp = Install.NewAGP();
			// order_id and line form a composite key and are joined in TblKey with CRLF. The
			// SERIAL seq is auto-increment with FldAdd and FldReq both false, while the NOT NULL
			// note has both true.
			Databases.LoadPostgres(agp, Databases.Postgres("CREATE TABLE lines (order_id INTEGER, line INTEGER, seq SERIAL, note TEXT NOT NULL, PRIMARY KEY (order_id, line))"));
			Assert.Equal("", agp.ProjErr);
			AGPTable lines = agp.Project.DB.TableItem("lines");
			Assert.Equal("order_id\r\nline", lines.TblKey);
			Assert.True(lines.FieldItem("line").FldIsPrimaryKey);
			AGPField seq = lines.FieldItem("seq");
			Assert.True(seq.FldAutoIncrement);
			Assert.False(seq.FldAdd);
			Assert.False(seq.FldReq);
			Assert.True(lines.FieldItem("note").FldReq);
			Assert.True(lines.FieldItem("note").FldAdd);
		}

		[Theory]
		[InlineData("MYSQL")]
		[InlineData("POSTGRESQL")]
		public void OnlyAKeyOrUniqueConstraintOfOneColumnMakesItUnique(string type)
		{
			// The composite primary key makes neither order_id nor line unique on its own, while
			// the single-column UNIQUE on code does, on both engines.
			string sql = "CREATE TABLE order_lines (order_id INTEGER, line INTEGER, code VARCHAR(5) UNIQUE, PRIMARY KEY (order_id, line))";
			AGP agp = Install.NewAGP();
			if (type == "MYSQL")
				Databases.LoadMySql(agp, Databases.MySql(sql));
			else
				Databases.LoadPostgres(agp, Databases.Postgres(sql));
			Assert.Equal("", agp.ProjErr);
			AGPTable lines = agp.Project.DB.TableItem("order_lines");
			Assert.True(lines.FieldItem("line").FldIsPrimaryKey);
			Assert.False(lines.FieldItem("order_id").FldUniqueIdx);
			Assert.False(lines.FieldItem("line").FldUniqueIdx);
			Assert.True(lines.FieldItem("code").FldUniqueIdx);
		}

		[Fact]
		public void EnumAndSetValuesBecomeTagValues()
		{
			AGP agp = Install.NewAGP();
			Databases.LoadMySql(agp, Databases.MySql("CREATE TABLE shirts (id INT AUTO_INCREMENT PRIMARY KEY, size ENUM('S','M','L'), extras SET('pocket','collar'))"));
			Assert.Equal("", agp.ProjErr);
			AGPField size = agp.Project.DB.TableItem("shirts").FieldItem("size");
			// Each listed value becomes a quoted value,label pair with the value as its own label,
			// and the pairs are joined by |, so 'S' gives "S","S". The ENUM field is typed
			// adVarWChar and gets RADIO, while the SET field gets CHECKBOX.
			Assert.Equal("\"S\",\"S\"|\"M\",\"M\"|\"L\",\"L\"", size.FldTagValues);
			Assert.Equal((int)AGPVars.DataTypeEnum.adVarWChar, size.FldType);
			Assert.Equal("RADIO", size.FldHtmlTag);
			AGPField extras = agp.Project.DB.TableItem("shirts").FieldItem("extras");
			Assert.Equal("\"pocket\",\"pocket\"|\"collar\",\"collar\"", extras.FldTagValues);
			Assert.Equal("CHECKBOX", extras.FldHtmlTag);
		}

		[Fact]
		public void CustomViewWithDuplicateColumnsIsRefused()
		{
			AGP agp = Install.NewAGP();
			Databases.LoadSqlite(agp, Databases.Sqlite("CREATE TABLE a (id INTEGER PRIMARY KEY); CREATE TABLE b (id INTEGER PRIMARY KEY);"));
			// a.id and b.id both become id once the aliases are dropped, so the view is refused
			// with a message naming the column and no table is added.
			agp.LoadCustomView("ab", "SELECT a.id, b.id FROM a JOIN b ON a.id = b.id", false);
			Assert.StartsWith("Columns with same field name: id", agp.ProjErr);
			Assert.False(agp.Project.DB.TableExist("ab"));
		}
	}
}
