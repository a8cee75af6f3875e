/*
 * Represents one SQL Server instance from a connection string whose catalog is cleared. It lists
 * the instance's databases as SqlDatabase objects, each given this server and a copy of that
 * connection string pointed at one catalog. It creates databases by handing itself to an
 * IDatabaseCreator, and drops the databases matching a predicate in one batch. Two servers compare
 * equal when their data sources match, whatever their other connection settings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace LanviVex.Database.SqlDatabase
{
    public class SqlDatabaseServer : IDatabaseServer<ISql>
    {
        private SqlConnectionStringBuilder Builder { get; set; }

        public SqlDatabaseServer(string connectionString)
        {
            if (connectionString == null) { throw new ArgumentNullException("connectionString"); }
            this.Builder = new SqlConnectionStringBuilder(connectionString);
            this.Builder.InitialCatalog = ""; // Default to all databases the user has a access to
        }


        public IDatabase<ISql>[] Databases
        {
            get
            {
                List<IDatabase<ISql>> databases = new List<IDatabase<ISql>>();

                // Opens a new connection on every read of this property, so each access queries
                // the server again and returns new SqlDatabase instances.
                using(var conn = new SqlConnection(this.ConnectionString))
                {
                    conn.Open();
                    var cmd = conn.CreateCommand();
                    
                    cmd.CommandText = "select name from master.sys.databases sd";
                    List<string> names = new List<string>();
                    using (var reader = cmd.ExecuteReader()) 
                    {

                        while (reader.Read()) 
                        {
                            var name = reader["name"] as string;
                            names.Add(name);
                        }
                    }

                    // All names are read before any SqlDatabase is built. Each database gets its
                    // own builder copied from Builder, so setting InitialCatalog never changes the
                    // server's own connection string.
                    foreach (var name in names) 
                    {
                        var subBuilder = new SqlConnectionStringBuilder(Builder.ToString());
                        subBuilder.InitialCatalog = name;
                        databases.Add(new SqlDatabase(this, subBuilder.ToString()));
                    }


                }
                return databases.ToArray();
            }
        }

        public string Name
        {
            get { return this.Builder.DataSource; }
        }

        public string ConnectionString
        {
            get { return this.Builder.ToString(); }
        }

        public IDatabase<ISql> CreateDatabase(String name, IDatabaseCreator<ISql> creator)
        {
            return creator.Create(name, this);
        }

        public void DeleteDatabases(Func<IDatabase<ISql>, bool> predicate)
        {
            // retrieve all the database
            var dbs = this.Databases.Where(b => predicate(b));

            // Clears the pooled connections in this process, which could otherwise keep a target
            // database in use and make drop database fail. Databases has already queried the
            // server above, but the predicate only runs as the loop below enumerates dbs.
            SqlConnection.ClearAllPools();
         
            using (var conn = new SqlConnection(this.ConnectionString))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                // CommandText starts empty and each match appends one statement: databases a and
                // b]x give "drop database [a]\r\ndrop database [b]]x]\r\n". With no match it stays
                // empty and nothing is executed.
                foreach (var db in dbs)
                {
                    cmd.CommandText += "drop database " + QuoteName(db.Name) + "\r\n";
                }
                if (!String.IsNullOrEmpty(cmd.CommandText))
                {
                    cmd.ExecuteNonQuery();
                }
                
            }    

        }

        /// <summary>
        /// Wraps the name in brackets and doubles every closing bracket, so x]y becomes [x]]y]; a
        /// null name yields [].
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }



        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var cast = obj as SqlDatabaseServer;
            if (cast == null) { return false; }            
             return (this.Name == cast.Name);
        }
    }

    
}
