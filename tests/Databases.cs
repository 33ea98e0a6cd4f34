// Test helpers: scratch databases made in the test (SQLite files, MariaDB and PostgreSQL on loopback).
using System;
using System.Data.Common;
using System.IO;

namespace DORLERO.Tests
{
	internal static class Databases
	{
		/// <summary>
		/// The same user and password are used on every server. LoadMySql's optional password lets
		/// a test pass a wrong one.
		/// </summary>
		public const string User = "agp", Password = "agp";

		// A SQLite file made from the statements given
		public static string Sqlite(string sql)
		{
			// Every call writes test.db in the folder that Install.TempFolder returns. The path is
			// returned so the second Sqlite overload can change the same file later.
			string file = Path.Combine(Install.TempFolder(), "test.db");
			using (var conn = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + file + ";Version=3"))
				Run(conn, sql);
			return file;
		}

		// A new MariaDB database made from the statements given; returns its name
		public static string MySql(string sql)
		{
			// The name is unique, built from agp_ and the first 10 hex digits of a new GUID, 14
			// characters in all. One batch creates, selects and fills the database on a connection
			// opened without a database.
			string name = "agp_" + Guid.NewGuid().ToString("N").Substring(0, 10);
			using (var conn = new MySqlConnector.MySqlConnection("Server=127.0.0.1;User ID=agp;Password=agp;SslMode=None"))
				Run(conn, "CREATE DATABASE " + name + "; USE " + name + "; " + sql);
			return name;
		}

		// A new PostgreSQL database made from the statements given; returns its name
		public static string Postgres(string sql)
		{
			// PostgreSQL has no USE, so the database is created over a connection to postgres, and
			// the statements then run on a second connection opened on the new database.
			string name = "agp_" + Guid.NewGuid().ToString("N").Substring(0, 10);
			using (var conn = new Npgsql.NpgsqlConnection("Host=127.0.0.1;Username=agp;Password=agp;Database=postgres"))
				Run(conn, "CREATE DATABASE " + name);
			using (var conn = new Npgsql.NpgsqlConnection("Host=127.0.0.1;Username=agp;Password=agp;Database=" + name))
				Run(conn, sql);
			return name;
		}

		/// <summary>
		/// These overloads change an existing database after a project has loaded it.
		/// </summary>
		public static void Sqlite(string file, string sql)
		{
			using (var conn = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + file + ";Version=3"))
				Run(conn, sql);
		}

		public static void MySql(string name, string sql)
		{
			using (var conn = new MySqlConnector.MySqlConnection("Server=127.0.0.1;User ID=agp;Password=agp;SslMode=None;Database=" + name))
				Run(conn, sql);
		}

		public static void Postgres(string name, string sql)
		{
			using (var conn = new Npgsql.NpgsqlConnection("Host=127.0.0.1;Username=agp;Password=agp;Database=" + name))
				Run(conn, sql);
		}

		private static void Run(DbConnection conn, string sql)
		{
			// The whole text goes as one command, so several semicolon-separated statements run in
			// one call; the caller's using closes the connection.
			conn.Open();
			using (DbCommand cmd = conn.CreateCommand())
			{
				cmd.CommandText = sql;
				cmd.ExecuteNonQuery();
			}
		}

		public static void LoadSqlite(AGP agp, string file)
		{
			// The file path goes in the fourth argument and the name is left empty. The server
			// loaders instead pass the database name first, with the loopback host, the default
			// port and the shared user.
			agp.LoadDB("", "SQLITE", "", file, false, "", "", "", "", "", "", "", "", "", "");
		}

		public static void LoadMySql(AGP agp, string name, string password = Password)
		{
			agp.LoadDB(name, "MYSQL", "", "", false, "", "", "127.0.0.1", "3306", User, password, "", "", "", "");
		}

		public static void LoadPostgres(AGP agp, string name)
		{
			agp.LoadDB(name, "POSTGRESQL", "", "", false, "", "", "127.0.0.1", "5432", User, Password, "", "", "", "");
		}
	}
}
