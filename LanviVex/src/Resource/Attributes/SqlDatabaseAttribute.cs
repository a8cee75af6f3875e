/*
 * Declares, as an attribute, a named SQL database resource with a lifetime type, built from a
 * database file path and a connection string. CreateResourceCreator pairs an SqlDatabaseServer for
 * the connection string with an SqlAttachDatabaseCreator pointed at the file. The connection
 * string is either set directly or looked up once in the application configuration by name.
 */
using System;
using LanviVex.Database;
using System.IO;
using LanviVex.Database.SqlDatabase;
using LanviVex.Resource.ResourceCreators;
using System.Configuration;

namespace LanviVex.Resource.Attributes
{
    /// <summary>
    /// An attribute that can be used to simplify creation of sql database resources
    /// </summary>
    public class SqlDatabaseAttribute : ResourceAttribute
    {
        private string m_ConnectionStringName;

        private string m_ConnectionString;

        /// <summary>
        /// Creates an sql database attribute
        /// </summary>
        /// <param name="name">The name to give the resource</param>
        /// <param name="pathToMdf">The path to the sql database file</param>
        /// <param name="lifeTime">The database's lifetime</param>
        public SqlDatabaseAttribute(string name, string pathToMdf, Type lifeTime)
            : base(name, lifeTime)
        {
            this.PathToMdf = pathToMdf;
        }

        /// <summary>
        /// The path to the sql database file
        /// </summary>
        public string PathToMdf
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the connection string in the configuration file to use, defaults to LocalSqlServer
        /// </summary>
        public string ConnectionStringName
        {
            get
            {
                if (m_ConnectionStringName == null)
                {
                    // A null name, whether never set or set to null, falls back to
                    // "LocalSqlServer" and is stored.
                    m_ConnectionStringName = "LocalSqlServer";
                }

                return m_ConnectionStringName;
            }
            set
            {
                m_ConnectionStringName = value;
            }
        }

        /// <summary>
        /// The connection string to use, you can either use this or ConnectionStringName
        /// </summary>
        public string ConnectionString
        {
            get
            {
                if(m_ConnectionString == null)
                {
                    // Read on first use and cached: the named entry must exist in the
                    // configuration file, since a missing name gives a null entry and a
                    // NullReferenceException here. Changing ConnectionStringName after this has
                    // run has no effect unless ConnectionString is set back to null.
                    m_ConnectionString = ConfigurationManager.ConnectionStrings[ConnectionStringName].ConnectionString;
                }
                return m_ConnectionString;
            }
            set
            {
                m_ConnectionString = value;
            }
        }

        /// <summary>
        /// <see cref="LanviVex.Resource.IResourceCreator" />
        /// </summary>
        public override IResourceCreator CreateResourceCreator()
        {
            // FileInfo is created from PathToMdf without checking that the file exists; a null
            // path makes the FileInfo constructor throw.
            return new DatabaseResourceCreator<ISql>(new SqlDatabaseServer(ConnectionString), new SqlAttachDatabaseCreator { MdfFile = new FileInfo(PathToMdf) });
        }
    }
}
