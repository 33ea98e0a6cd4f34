// Stand-in for the schema engine ewsqlx2 (outside code, not part of this library).
// It reads real schemas through ADO.NET providers: SQLite (Mono.Data.Sqlite), MySQL/MariaDB (MySqlConnector)
// and PostgreSQL (Npgsql). Database types that have no server here end in Error.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ewsqlx2
{
	public class ewSQL
	{
		private DbConnection conn;
		private string kind = "";
		private string dbName = "";
		private string quote = "";
		private readonly List<string[]> tables = new List<string[]>(); // name, type

		public string License { get; set; }
		public string ServerType { get; set; }
		public string RegPath { get; set; }
		public string Schema { get; set; }
		public string Error { get; private set; }
		public string ServerVersion { get; private set; }

		public string DbQuote
		{
			get { return !string.IsNullOrEmpty(quote) ? quote : (kind == "MYSQL" ? "`" : "\""); }
		}

		public int TableCount
		{
			get { return tables.Count; }
		}

		public string TableName(int i)
		{
			return tables[i][0];
		}

		public string TableType(int i)
		{
			return tables[i][1];
		}

		// The server's database names, one a line
		public string DatabaseNames
		{
			get
			{
				if (conn == null)
					throw new InvalidOperationException(Error); // the failed load's reason
				string sql = kind == "MYSQL" ? "SHOW DATABASES" : kind == "POSTGRESQL" ? "SELECT datname FROM pg_database WHERE NOT datistemplate ORDER BY datname" : "";
				return string.Join("\r\n", sql == "" ? new List<string> { dbName } : Query(sql).Select(r => Convert.ToString(r[0])));
			}
		}

		public void LoadDb(string host, string dbName, string uid, string pwd, int port, string method, string url, string encoding, string quoteChr)
		{
			string schema = Schema; // set by the caller before LoadDb; kept through the unload of any earlier connection
			UnLoadDb();
			Schema = schema;
			Error = "";
			try
			{
				kind = (ServerType ?? "").ToUpperInvariant();
				this.dbName = dbName;
				quote = quoteChr;
				switch (kind)
				{
					case "SQLITE":
						if (!File.Exists(host))
							throw new FileNotFoundException("Database file not found: " + host);
						conn = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + host + ";Version=3;FailIfMissing=True");
						break;
					case "MYSQL":
						conn = new MySqlConnector.MySqlConnection(new MySqlConnector.MySqlConnectionStringBuilder
						{
							Server = host, Port = (uint)(port > 0 ? port : 3306), Database = dbName ?? "", UserID = uid, Password = pwd,
							SslMode = MySqlConnector.MySqlSslMode.None, AllowPublicKeyRetrieval = true
						}.ConnectionString);
						break;
					case "POSTGRESQL":
						conn = new Npgsql.NpgsqlConnection(new Npgsql.NpgsqlConnectionStringBuilder
						{
							Host = host, Port = port > 0 ? port : 5432, Database = string.IsNullOrEmpty(dbName) ? "postgres" : dbName, Username = uid, Password = pwd
						}.ConnectionString);
						break;
					default:
						throw new NotSupportedException("Database type " + ServerType + " is not supported: no server for it here.");
				}
				conn.Open();
				ServerVersion = conn.ServerVersion;
				if (!string.IsNullOrEmpty(dbName) || kind == "SQLITE")
					ReadTableList();
			}
			catch (Exception ex)
			{
				Error = ex.Message;
				UnLoadDb();
			}
		}

		public void UnLoadDb()
		{
			if (conn != null)
				conn.Dispose();
			conn = null;
			tables.Clear();
			Schema = "";
		}

		// All tables and views when name is "", else the one named
		public object GetTable(string name)
		{
			var result = new ewSQLTables();
			foreach (string[] t in tables)
				if (name == "" || t[0] == name)
					result.Items.Add(new ewSQLTable { Name = t[0], TableType = t[1], Schema = CurrentSchema(), Fields = ReadColumns(t[0]) });
			return result;
		}

		// A table whose fields are the columns of the SQL's result
		public object GetView(string name, string sql)
		{
			Error = "";
			var table = new ewSQLTable { Name = name, TableType = "VIEW", Schema = CurrentSchema(), Fields = new ewSQLFields() };
			try
			{
				using (DbCommand cmd = conn.CreateCommand())
				{
					cmd.CommandText = sql;
					using (DbDataReader reader = cmd.ExecuteReader(kind == "SQLITE" ? CommandBehavior.Default : CommandBehavior.SchemaOnly))
					{
						DataTable schema = reader.GetSchemaTable();
						bool hasRow = kind == "SQLITE" && reader.Read();
						for (int i = 0; i < reader.FieldCount; i++)
						{
							DataRow row = schema != null && i < schema.Rows.Count ? schema.Rows[i] : null;
							string typeName = reader.GetDataTypeName(i);
							if (string.IsNullOrEmpty(typeName) && hasRow) // SQLite declares no type for an expression: the value in the first row types it
								typeName = StorageClassOf(reader.GetValue(i));
							if (string.IsNullOrEmpty(typeName))
								typeName = NameOfType(reader.GetFieldType(i));
							bool nullable = row == null || !schema.Columns.Contains("AllowDBNull") || !(row["AllowDBNull"] is bool) || (bool)row["AllowDBNull"];
							int size = row != null && schema.Columns.Contains("ColumnSize") && row["ColumnSize"] != DBNull.Value ? Math.Max(Convert.ToInt32(row["ColumnSize"]), 0) : 0;
							table.Fields.Items.Add(MakeField(reader.GetName(i), typeName, typeName, size, nullable, false, false, false));
						}
					}
				}
			}
			catch (Exception ex)
			{
				Error = ex.Message;
			}
			return table;
		}

		private string CurrentSchema()
		{
			return kind == "POSTGRESQL" ? (string.IsNullOrEmpty(Schema) ? "public" : Schema) : kind == "MYSQL" ? dbName : "";
		}

		private void ReadTableList()
		{
			string sql = kind == "SQLITE" ? "SELECT name, upper(type) FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite_%' ORDER BY name"
				: kind == "MYSQL" ? "SELECT TABLE_NAME, TABLE_TYPE FROM information_schema.TABLES WHERE TABLE_SCHEMA = @schema ORDER BY TABLE_NAME"
				: "SELECT table_name, table_type FROM information_schema.tables WHERE table_schema = @schema ORDER BY table_name";
			foreach (object[] r in Query(sql, CurrentSchema()))
				tables.Add(new[] { Convert.ToString(r[0]), Convert.ToString(r[1]).ToUpperInvariant() == "VIEW" ? "VIEW" : "TABLE" });
		}

		private ewSQLFields ReadColumns(string table)
		{
			var fields = new ewSQLFields();
			if (kind == "SQLITE")
			{
				var unique = new HashSet<string>();
				foreach (object[] idx in Query("SELECT name, \"unique\" FROM pragma_index_list(@schema)", table))
				{
					List<object[]> cols = Query("SELECT name FROM pragma_index_info(@schema)", Convert.ToString(idx[0]));
					if (Convert.ToInt32(idx[1]) == 1 && cols.Count == 1)
						unique.Add(Convert.ToString(cols[0][0]));
				}
				List<object[]> rows = Query("SELECT name, type, \"notnull\", pk FROM pragma_table_info(@schema) ORDER BY cid", table);
				int keys = rows.Count(r => Convert.ToInt32(r[3]) > 0);
				foreach (object[] r in rows)
				{
					string type = Convert.ToString(r[1]);
					bool pk = Convert.ToInt32(r[3]) > 0;
					bool rowid = pk && keys == 1 && type.ToUpperInvariant() == "INTEGER";
					fields.Items.Add(MakeField(Convert.ToString(r[0]), type, type, SizeOf(type), Convert.ToInt32(r[2]) == 0 && !pk, pk, rowid, unique.Contains(Convert.ToString(r[0])) || (pk && keys == 1)));
				}
			}
			else if (kind == "MYSQL")
			{
				List<object[]> rows = Query("SELECT COLUMN_NAME, DATA_TYPE, COLUMN_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, IS_NULLABLE, COLUMN_KEY, EXTRA FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = @schema AND TABLE_NAME = @table ORDER BY ORDINAL_POSITION", dbName, table);
				int keys = rows.Count(r => Convert.ToString(r[6]) == "PRI");
				foreach (object[] r in rows)
				{
					string columnType = Convert.ToString(r[2]);
					long size = r[3] != DBNull.Value ? Convert.ToInt64(r[3]) : r[4] != DBNull.Value ? Convert.ToInt64(r[4]) : SizeOf(columnType);
					ewSQLField f = MakeField(Convert.ToString(r[0]), Convert.ToString(r[1]), columnType, (int)Math.Min(size, int.MaxValue), Convert.ToString(r[5]) == "YES",
						Convert.ToString(r[6]) == "PRI", Convert.ToString(r[7]).Contains("auto_increment"), (Convert.ToString(r[6]) == "PRI" && keys == 1) || Convert.ToString(r[6]) == "UNI");
					fields.Items.Add(f);
				}
			}
			else
			{
				// column, constraint type, constraint name; a column is unique when a constraint holds it alone
				List<object[]> keys = Query("SELECT kcu.column_name, tc.constraint_type, tc.constraint_name FROM information_schema.table_constraints tc JOIN information_schema.key_column_usage kcu ON kcu.constraint_name = tc.constraint_name AND kcu.table_schema = tc.table_schema AND kcu.table_name = tc.table_name WHERE tc.table_schema = @schema AND tc.table_name = @table AND tc.constraint_type IN ('PRIMARY KEY', 'UNIQUE')", CurrentSchema(), table);
				foreach (object[] r in Query("SELECT column_name, data_type, udt_name, character_maximum_length, numeric_precision, is_nullable, column_default, is_identity FROM information_schema.columns WHERE table_schema = @schema AND table_name = @table ORDER BY ordinal_position", CurrentSchema(), table))
				{
					string name = Convert.ToString(r[0]);
					List<object[]> own = keys.Where(k => Convert.ToString(k[0]) == name).ToList();
					bool unique = own.Any(k => keys.Count(o => Equals(o[2], k[2])) == 1);
					long size = r[3] != DBNull.Value ? Convert.ToInt64(r[3]) : r[4] != DBNull.Value ? Convert.ToInt64(r[4]) : SizeOf(Convert.ToString(r[2]));
					bool autoIncrement = Convert.ToString(r[6]).StartsWith("nextval(") || Convert.ToString(r[7]) == "YES";
					fields.Items.Add(MakeField(name, Convert.ToString(r[1]), Convert.ToString(r[2]), (int)size, Convert.ToString(r[5]) == "YES", own.Any(k => Convert.ToString(k[1]) == "PRIMARY KEY"), autoIncrement, unique));
				}
			}
			return fields;
		}

		private ewSQLField MakeField(string name, string typeName, string fullType, int size, bool nullable, bool key, bool autoIncrement, bool unique)
		{
			string t = fullType.ToLowerInvariant();
			var f = new ewSQLField
			{
				Name = name, DataTypeName = typeName, Size = size, IsPrimaryKey = key, AutoIncrement = autoIncrement, Unique = unique,
				Required = !nullable && !autoIncrement, Caption = "", FieldTagValues = "",
				IsEnum = kind == "MYSQL" && t.StartsWith("enum("), IsSet = kind == "MYSQL" && t.StartsWith("set(")
			};
			f.ADODataType = AdoType(t);
			f.AllowZeroLength = IsText(f.ADODataType);
			f.NativeDataType = kind == "MYSQL" ? NativeType(t) : 0;
			if (f.IsEnum || f.IsSet)
				f.FieldTagValues = string.Join("|", Regex.Matches(fullType.Substring(fullType.IndexOf('(')), "'((?:[^']|'')*)'").Cast<Match>()
					.Select(m => "\"" + m.Groups[1].Value.Replace("''", "'") + "\",\"" + m.Groups[1].Value.Replace("''", "'") + "\""));
			f.ADOAttributes = 4 | 8 | (nullable ? 0x20 | 0x40 : 0) | (f.ADODataType == 201 || f.ADODataType == 203 || f.ADODataType == 205 ? 0x80 : 0);
			return f;
		}

		private static bool IsText(int adoType)
		{
			return adoType == 129 || adoType == 130 || adoType == 200 || adoType == 201 || adoType == 202 || adoType == 203;
		}

		// ADO DataTypeEnum value of a column type
		private int AdoType(string t)
		{
			bool unsigned = t.Contains("unsigned");
			string b = Regex.Replace(t, @"\(.*", "").Replace("unsigned", "").Replace("zerofill", "").Trim();
			switch (b)
			{
				case "tinyint": return unsigned ? 17 : 16;
				case "smallint": case "int2": case "year": case "smallserial": return unsigned ? 18 : 2;
				case "int": case "integer": case "int4": case "mediumint": case "serial": return unsigned ? 19 : 3;
				case "bigint": case "int8": case "bigserial": return unsigned ? 21 : 20;
				case "float": case "real": case "float4": return kind == "SQLITE" ? 5 : 4; // SQLite keeps REAL in 8 bytes
				case "double": case "double precision": case "float8": return 5;
				case "decimal": case "numeric": case "dec": return 131;
				case "money": return 6;
				case "bit": case "bool": case "boolean": return 11;
				case "date": return 133;
				case "time": case "time without time zone": case "timetz": case "time with time zone": return 134;
				case "datetime": case "timestamp": case "timestamp without time zone": return 135;
				case "timestamptz": case "timestamp with time zone": return 146;
				case "char": case "character": case "bpchar": case "nchar": return 130;
				case "varchar": case "character varying": case "nvarchar": case "enum": case "set": case "string": return 202;
				case "uuid": return 72;
				case "binary": return 128;
				case "varbinary": return 204;
				case "blob": case "tinyblob": case "mediumblob": case "longblob": case "bytea": return 205;
			}
			if (kind == "SQLITE" && b.Contains("int"))
				return 3;
			if (b.Contains("char") || b.Contains("text") || b.Contains("clob") || b.Contains("json") || b.Contains("xml"))
				return 203;
			if (b.Contains("real") || b.Contains("floa") || b.Contains("doub"))
				return 5;
			if (b.Contains("blob"))
				return 205;
			return kind == "SQLITE" && b == "" ? 202 : 131;
		}

		private static int NativeType(string t)
		{
			string b = Regex.Replace(t, @"\(.*", "").Replace("unsigned", "").Trim();
			var codes = new Dictionary<string, int> { { "decimal", 246 }, { "tinyint", 1 }, { "smallint", 2 }, { "int", 3 }, { "float", 4 }, { "double", 5 },
				{ "timestamp", 7 }, { "bigint", 8 }, { "mediumint", 9 }, { "date", 10 }, { "time", 11 }, { "datetime", 12 }, { "year", 13 }, { "varchar", 253 },
				{ "bit", 16 }, { "json", 245 }, { "enum", 247 }, { "set", 248 }, { "tinyblob", 249 }, { "mediumblob", 250 }, { "longblob", 251 }, { "blob", 252 },
				{ "text", 252 }, { "tinytext", 252 }, { "mediumtext", 252 }, { "longtext", 252 }, { "varbinary", 253 }, { "char", 254 }, { "binary", 254 } };
			int code;
			return codes.TryGetValue(b, out code) ? code : 0;
		}

		private static int SizeOf(string t)
		{
			Match m = Regex.Match(t, @"\((\d+)");
			return m.Success ? int.Parse(m.Groups[1].Value) : 0;
		}

		// SQLite's storage class of a value
		private static string StorageClassOf(object value)
		{
			return value is long ? "integer" : value is double ? "real" : value is byte[] ? "blob" : value is string ? "text" : "";
		}

		private static string NameOfType(Type type)
		{
			return type == typeof(long) ? "bigint" : type == typeof(int) ? "integer" : type == typeof(short) ? "smallint" : type == typeof(double) ? "double"
				: type == typeof(float) ? "real" : type == typeof(decimal) ? "decimal" : type == typeof(bool) ? "boolean" : type == typeof(DateTime) ? "datetime"
				: type == typeof(byte[]) ? "blob" : type == typeof(Guid) ? "uuid" : "varchar";
		}

		// Runs a query whose values are parameters @schema and @table, returning its rows
		private List<object[]> Query(string sql, string schema = null, string table = null)
		{
			var rows = new List<object[]>();
			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;
				foreach (var p in new[] { new[] { "@schema", schema }, new[] { "@table", table } })
				{
					if (p[1] == null)
						continue;
					DbParameter param = cmd.CreateParameter();
					param.ParameterName = p[0];
					param.Value = p[1];
					cmd.Parameters.Add(param);
				}
				using (DbDataReader reader = cmd.ExecuteReader())
					while (reader.Read())
					{
						var values = new object[reader.FieldCount];
						reader.GetValues(values);
						rows.Add(values);
					}
			}
			return rows;
		}
	}

	public class ewSQLTables
	{
		internal readonly List<ewSQLTable> Items = new List<ewSQLTable>();

		public int Count
		{
			get { return Items.Count; }
		}

		public object Item(int i)
		{
			return Items[i];
		}
	}

	public class ewSQLTable
	{
		public string Name { get; set; }
		public string TableType { get; set; }
		public string Schema { get; set; }
		public ewSQLFields Fields { get; set; }
	}

	public class ewSQLFields
	{
		internal readonly List<ewSQLField> Items = new List<ewSQLField>();

		public int Count
		{
			get { return Items.Count; }
		}

		public object Item(int i)
		{
			return Items[i];
		}
	}

	public class ewSQLField
	{
		public string Name { get; set; }
		public string DataTypeName { get; set; }
		public int ADODataType { get; set; }
		public int NativeDataType { get; set; }
		public bool IsEnum { get; set; }
		public bool IsSet { get; set; }
		public string FieldTagValues { get; set; }
		public int Size { get; set; }
		public bool IsPrimaryKey { get; set; }
		public bool AutoIncrement { get; set; }
		public bool Required { get; set; }
		public bool AllowZeroLength { get; set; }
		public bool Unique { get; set; }
		public string Caption { get; set; }
		public int ADOAttributes { get; set; }
	}
}
