/*
 * Supplies databases as disposable resources. Each creation asks the server to create a database
 * named with a prefix plus a new GUID, using the given creator. Disposal drops every server
 * database equal to the one handed back. The optional transformation list is added to a
 * TypeTransformationGraph when Populate is called.
 */
using System;
using System.Collections.Generic;
using LanviVex.Database;
using LanviVex.Resource.Conversions;
using LanviVex.Resource.Conversions.Database;
using LanviVex.Database.SqlDatabase;

namespace LanviVex.Resource.ResourceCreators
{
    public class DatabaseResourceCreator<T> : ResourceCreatorBase<IDatabase<T>>
    {                               
        private IDatabaseServer<T> server;
        private IDatabaseCreator<T> creator;
        private IEnumerable<TypeTransformation> transformations;
        private string prefixe;

        /// <summary>
        /// The SQL variant registers two conversions to SqlConnectionStringBuilder, one from a SQL
        /// database and one from a string.
        /// </summary>
        public static DatabaseResourceCreator<ISql> CreateSqlDatabaseResourceCreator(IDatabaseServer<ISql> server,IDatabaseCreator<ISql> creator) {

            var tranformations = new List<TypeTransformation>();
            tranformations.Add(new SqlDatabaseToSqlConnectionStringBuilder());
            tranformations.Add(new StringToSqlConnectionStringBuilder());
            return new DatabaseResourceCreator<ISql>(server, creator, tranformations);
        }
	
        /// <summary>
        /// Chains to the two-argument constructor first so its null checks run. transformations
        /// itself may be null, which Populate treats as nothing to add.
        /// </summary>
        public DatabaseResourceCreator(IDatabaseServer<T> server,IDatabaseCreator<T> creator, IEnumerable<TypeTransformation> transformations) : this(server,creator) {
        
        this.transformations = transformations;
        
        }
        
        public DatabaseResourceCreator(IDatabaseServer<T> server,IDatabaseCreator<T> creator) {

            if (server == null) { throw new ArgumentNullException("server"); }
            if (creator == null) { throw new ArgumentNullException("creator"); }
            this.server = server;
            this.creator = creator;
        }

        public string Prefixe
        {
            get
            {
                // The default is applied lazily on read, so assigning null restores it. Names then
                // look like unnamed- followed by a 36-character hyphenated GUID.
                if (this.prefixe == null) { this.prefixe = "unnamed-"; }
                return prefixe;
            }
            set { this.prefixe = value; }
        }


        protected override void DoDispose(IDatabase<T> type)
        {
            this.server.DeleteDatabases(b => b.Equals(type));
        }

        protected override IDatabase<T> DoCreateResource()
        {
            return server.CreateDatabase(this.Prefixe + Guid.NewGuid(), creator);
        }

        protected override void Populate(TypeTransformationGraph graph)
        {
            if (this.transformations != null) 
            {
                foreach (var tran in transformations) 
                {
                    graph.Add(tran);
                }
            }
        }
    }
}
