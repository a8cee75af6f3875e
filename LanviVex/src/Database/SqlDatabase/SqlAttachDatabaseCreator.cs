using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace LanviVex.Database.SqlDatabase
{
    /// <summary>
    /// Creates a database by attaching a database file to the server
    /// </summary>
    public class SqlAttachDatabaseCreator : IDatabaseCreator<ISql>
    {
        public FileInfo MdfFile
        {
            get;
            set;
        }

        /// <summary>
        /// Attaches a copy of MdfFile named after the database, beside it: the server holds the file it attaches and deletes it when the database is dropped
        /// </summary>
        public IDatabase<ISql> Create(string name, IDatabaseServer<ISql> server)
        {
            var copy = MdfFile.CopyTo(Path.Combine(MdfFile.DirectoryName, name + ".mdf"));
            using (SqlConnection cnn = new SqlConnection(server.ConnectionString))
            {
                cnn.Open();
                var cmd = cnn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "sp_attach_db";
                cmd.Parameters.AddWithValue("@dbname", name);
                cmd.Parameters.AddWithValue("@filename1", copy.FullName);
                cmd.ExecuteNonQuery();
            }
            var cnnStrBuilder = new SqlConnectionStringBuilder(server.ConnectionString);
            cnnStrBuilder.InitialCatalog = name;
            return new SqlDatabase(server, cnnStrBuilder.ToString());
        }
    }
}
