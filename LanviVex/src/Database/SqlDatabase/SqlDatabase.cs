/*
 * Wraps a SQL Server connection string as a database whose name is the string's initial catalog.
 * The owning server is either passed in or derived from the same string pointed at master.
 * Equality compares server and name, and the hash uses the same two values, so it stays consistent
 * with Equals. Tables opens a new connection on every call and reads the names from
 * INFORMATION_SCHEMA.Tables.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace LanviVex.Database.SqlDatabase
{
	/// <summary>
	/// Represents the <see cref="ISql"/> implementation of <see cref="IDatabase"/> interface.
	/// </summary>
	public class SqlDatabase : IDatabase<ISql>
	{

		#region Private members	
		private IDatabaseServer<ISql> server;
		#endregion

		#region Operators
		public override bool Equals(object obj)
		{
			SqlDatabase other = obj as SqlDatabase;
			if (other == null) return false;
			return this.Server.Equals(other.Server) && this.Name == other.Name;
		}
		public override int GetHashCode()
		{
			// Hashes the server's hash text joined with the name. For example, server hash 42 and
			// name Sales hash the string "42Sales".
			return (this.Server.GetHashCode().ToString() + this.Name.ToString()).GetHashCode();
		}
		#endregion

		private SqlConnectionStringBuilder Builder
		{
			get;
			set;
		}
		public SqlDatabase(string connectionString)
			: this(null,connectionString)
		{
		}
		public SqlDatabase(IDatabaseServer<ISql> server, string connectionString)
		{
			this.Builder = new SqlConnectionStringBuilder(connectionString);
			if (server == null)
			{
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
				// Only the catalog changes, so the derived server keeps the data source and
				// credentials of the database string.
				builder.InitialCatalog = "master";
				this.server = new SqlDatabaseServer(builder.ToString());
			}
			else
			{
				this.server = server;
			}
		}

		public IDatabaseServer<ISql> Server
		{
			get { return server; }
		}

		public string Name
		{
			get { return Builder.InitialCatalog; }
		}

		public SqlConnectionStringBuilder GetBuilder()
		{
			// Returns a copy rebuilt from the string, so callers can edit it without changing this
			// database.
			return new SqlConnectionStringBuilder(Builder.ToString());
		}

		public string ConnectionString
		{
			get { return Builder.ToString(); }
		}

		public string[] Tables
		{
			get 
			{
				List<string> tables = new List<string>();
				string query = 
					"SELECT T.TABLE_NAME AS [Table] FROM INFORMATION_SCHEMA.Tables T";
				using (SqlConnection connection = new SqlConnection(Builder.ToString()))
				{
					connection.Open();
					SqlCommand cmd = connection.CreateCommand();
					cmd.CommandText = query;

					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							tables.Add((string)reader["Table"]);
						}
					}
				}
				return tables.ToArray();
			}
		}
	}
}
