using System;

namespace LanviVex.Database
{
    /// <summary>
    /// Marks the SQL Server kind of database
    /// </summary>
    public interface ISql
    {
    }

    /// <summary>
    /// A database of the kind T on a server
    /// </summary>
    public interface IDatabase<T>
    {
        IDatabaseServer<T> Server { get; }

        string Name { get; }

        string ConnectionString { get; }
    }

    /// <summary>
    /// A server holding databases of the kind T
    /// </summary>
    public interface IDatabaseServer<T>
    {
        IDatabase<T>[] Databases { get; }

        string Name { get; }

        string ConnectionString { get; }

        IDatabase<T> CreateDatabase(String name, IDatabaseCreator<T> creator);

        void DeleteDatabases(Func<IDatabase<T>, bool> predicate);
    }

    /// <summary>
    /// Creates a named database on a server
    /// </summary>
    public interface IDatabaseCreator<T>
    {
        IDatabase<T> Create(string name, IDatabaseServer<T> server);
    }
}
