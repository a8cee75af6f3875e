/*
 * Tests the SQL database layer against a separate server process run by SqlServerStandIn, which
 * xUnit shares among all tests in SqlServerTests as a class fixture. The fixture starts the
 * process under mono with the port from the LocalSqlServer connection string and a new data
 * folder. It waits for the process's first output line and kills it on Dispose. Tests create
 * databases by restore and by attach from files written by TablesFile, whose lines name the tables
 * to expect. They then check names, tables, connection strings, deletion, and cleanup through
 * lifetimes and attributes.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LanviVex.Database;
using LanviVex.Database.SqlDatabase;
using LanviVex.Resource;
using LanviVex.Resource.Attributes;
using LanviVex.Resource.LifeTime.Common;
using LanviVex.Resource.ResourceCreators;
using Xunit;

namespace LanviVex.Tests
{
    /// <summary>
    /// Runs the SQL Server stand-in on the port that the LocalSqlServer connection string names
    /// </summary>
    public class SqlServerStandIn : IDisposable
    {
        /// <summary>
        /// Owned by the fixture and killed in Dispose.
        /// </summary>
        private readonly Process _Process;

        public SqlServerStandIn()
        {
            ConnectionString = ConfigurationManager.ConnectionStrings["LocalSqlServer"].ConnectionString;
            // The Data Source must be of the form host,port; the port is the part after the comma,
            // and a value without a comma throws at index 1.
            var port = new SqlConnectionStringBuilder(ConnectionString).DataSource.Split(',')[1];
            var data = Path.Combine(Path.GetTempPath(), "sql-" + Guid.NewGuid());
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServerStandIn.exe");
            // Standard output is redirected so the next line can block until the process writes
            // its first line, which is taken as the signal that it is ready.
            _Process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + data + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            _Process.StandardOutput.ReadLine();
        }

        public string ConnectionString { get; private set; }

        /// <summary>
        /// Writes one table name per line to a new .bak file in the temp folder; tests pass it both
        /// as a backup and as an mdf.
        /// </summary>
        public string TablesFile(params string[] tables)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bak");
            File.WriteAllLines(file, tables);
            return file;
        }

        public void Dispose()
        {
            // WaitForExit after Kill ensures the process has exited before the fixture counts as
            // disposed.
            _Process.Kill();
            _Process.WaitForExit();
        }
    }

    /// <summary>
    /// xUnit creates one SqlServerStandIn for this class and passes it to each test's constructor.
    /// </summary>
    public class SqlServerTests : IClassFixture<SqlServerStandIn>
    {
        private readonly SqlServerStandIn _StandIn;
        private readonly SqlDatabaseServer _Server;

        public SqlServerTests(SqlServerStandIn standIn)
        {
            _StandIn = standIn;
            // A server object over the fixture's connection string; every test lists, creates and
            // drops databases through it.
            _Server = new SqlDatabaseServer(standIn.ConnectionString);
        }

        /// <summary>
        /// Checks a created database four ways: the server lists it, its tables match, and both its
        /// connection string and its builder name it as Initial Catalog.
        /// </summary>
        private void AssertCreated(IDatabase<ISql> database, string name, params string[] tables)
        {
            Assert.Contains(name, _Server.Databases.Select(d => d.Name));
            Assert.Equal(tables, ((SqlDatabase)database).Tables);
            Assert.Equal(name, new SqlConnectionStringBuilder(database.ConnectionString).InitialCatalog);
            Assert.Equal(name, ((SqlDatabase)database).GetBuilder().InitialCatalog);
        }

        [Fact]
        public void RestoreCreatesTheBackupsDatabase()
        {
            // GUID suffixes keep databases from different tests apart on the shared server.
            var name = "restored-" + Guid.NewGuid();
            var database = _Server.CreateDatabase(name, new SqlRestoreDatabaseCreator(new FileInfo(_StandIn.TablesFile("Customers", "Orders"))));
            AssertCreated(database, name, "Customers", "Orders");
            var second = "second-" + Guid.NewGuid();
            var backups = new FileInfo(_StandIn.TablesFile("Customers", "", "Invoices"));
            // The file holds Customers, an empty line and Invoices; choosing backup 2 is expected
            // to yield only Invoices.
            AssertCreated(_Server.CreateDatabase(second, new SqlRestoreDatabaseCreator(backups, 2)), second, "Invoices");
            // A backup file that does not exist surfaces as a SqlException from the server.
            Assert.Throws<SqlException>(() => _Server.CreateDatabase("missing", new SqlRestoreDatabaseCreator(new FileInfo("/nonexistent/backup.bak"))));
        }

        [Fact]
        public void AttachCreatesTheFilesDatabase()
        {
            var name = "attached-" + Guid.NewGuid();
            var database = _Server.CreateDatabase(name, new SqlAttachDatabaseCreator { MdfFile = new FileInfo(_StandIn.TablesFile("Products")) });
            AssertCreated(database, name, "Products");
        }

        [Fact]
        public void DeleteDatabasesDropsJustThePickedOnes()
        {
            // A single creator attaches the same file twice, under two names.
            var creator = new SqlAttachDatabaseCreator { MdfFile = new FileInfo(_StandIn.TablesFile("Products")) };
            var kept = _Server.CreateDatabase("kept-" + Guid.NewGuid(), creator).Name;
            var dropped = _Server.CreateDatabase("dropped-" + Guid.NewGuid(), creator).Name;
            // Only names matching the predicate are dropped; the kept database and master must
            // remain.
            _Server.DeleteDatabases(d => d.Name == dropped);
            var names = _Server.Databases.Select(d => d.Name).ToList();
            Assert.Contains(kept, names);
            Assert.DoesNotContain(dropped, names);
            Assert.Contains("master", names);
        }

        [Fact]
        public void DatabaseResourceCreatorHandsOutFreshDatabases()
        {
            var creator = DatabaseResourceCreator<ISql>.CreateSqlDatabaseResourceCreator(_Server, new SqlRestoreDatabaseCreator(new FileInfo(_StandIn.TablesFile("Customers"))));
            // Generated names start with this prefix, as the StartsWith checks below expect.
            creator.Prefixe = "fresh-";
            var lifeTime = new TransientLifeTime();
            lifeTime.Keep(creator);

            // Each Get from a transient lifetime creates a new database: three Gets here, as a
            // database, a builder and a string.
            var database = lifeTime.Get<IDatabase<ISql>>();
            Assert.StartsWith("fresh-", database.Name);
            Assert.Equal(new[] { "Customers" }, ((SqlDatabase)database).Tables);
            var builder = lifeTime.Get<SqlConnectionStringBuilder>();
            Assert.StartsWith("fresh-", builder.InitialCatalog);
            Assert.Equal(new[] { "Customers" }, new SqlDatabase(builder.ToString()).Tables);
            var connectionString = lifeTime.Get<string>();
            Assert.Equal(new[] { "Customers" }, new SqlDatabase(connectionString).Tables);
            var last = new SqlConnectionStringBuilder(connectionString).InitialCatalog;
            // Only the last database is still on the server; each later Get dropped the one before
            // it.
            var names = _Server.Databases.Select(d => d.Name).ToList();
            Assert.DoesNotContain(database.Name, names);
            Assert.DoesNotContain(builder.InitialCatalog, names);
            Assert.Contains(last, names);

            // Clean drops the last database as well.
            lifeTime.Clean();
            Assert.DoesNotContain(last, _Server.Databases.Select(d => d.Name));
        }

        [SqlDatabase("database", "attached.mdf", typeof(TransientLifeTime))]
        class Declared
        {
        }

        [Fact]
        public void SqlDatabaseAttributeAttachesCopiesOfItsFileAndKeepsTheFile()
        {
            // The attribute's file path is relative to the working directory; its single line
            // gives the one table, Invoices.
            File.WriteAllLines("attached.mdf", new[] { "Invoices" });
            var keeper = new Keeper();
            ResourceAttribute.AddResourceFromAttributes(keeper, typeof(Declared));
            var first = keeper.Resources["database"].Get<IDatabase<ISql>>();
            Assert.Equal(new[] { "Invoices" }, ((SqlDatabase)first).Tables);
            var second = keeper.Resources["database"].Get<IDatabase<ISql>>();
            Assert.Equal(new[] { "Invoices" }, ((SqlDatabase)second).Tables);

            // After Clean neither attached database remains and the .mdf file still exists, so
            // each attach worked from a copy.
            keeper.Resources["database"].Clean();
            Assert.True(File.Exists("attached.mdf"));
            Assert.Empty(_Server.Databases.Select(d => d.Name).Intersect(new[] { first.Name, second.Name }));
        }
    }
}
