/*
 * Restores a SQL Server backup file into a database with the requested name on the given server.
 * It then returns a database object whose connection string is the server's, with the initial
 * catalog switched to the restored database. The restore runs over a connection that is closed
 * before that object is built.
 */
using System.IO;
using System.Data.SqlClient;

namespace LanviVex.Database.SqlDatabase
{
    public class SqlRestoreDatabaseCreator: IDatabaseCreator<ISql>
    {
        public FileInfo Backup
        {
            get;
            set;
        }

        public int BackupNumber
        {
            get;
            set;
        }
        
        public SqlRestoreDatabaseCreator(FileInfo backup, int backupNumber)
        {
            Backup = backup;
            BackupNumber = backupNumber;
        }

        public SqlRestoreDatabaseCreator(FileInfo backup)
            :this(backup, 1)
        {}

        #region IDatabaseCreator<ISql> Membres

        public IDatabase<ISql> Create(string name, IDatabaseServer<ISql> server)
        {
            using (SqlConnection cnn = new SqlConnection(server.ConnectionString))
            {
                cnn.Open();
                // FILE picks which backup set inside the file is restored, taken from BackupNumber
                // (1 with the one-argument constructor). STATS = 10 asks the server for a progress
                // message at every 10 percent.
                var sqlCmd = "RESTORE DATABASE @name FROM  DISK = @backupFile WITH  FILE = @backupNumber,  NOUNLOAD,  STATS = 10";
                var cmd = cnn.CreateCommand();
                cmd.CommandText = sqlCmd;
                cmd.Parameters.AddWithValue("@name", name);
                cmd.Parameters.AddWithValue("@backupFile", Backup.FullName);
                cmd.Parameters.AddWithValue("@backupNumber", BackupNumber);
                cmd.ExecuteNonQuery();
            }
            var cnnStrBuilder = new SqlConnectionStringBuilder(server.ConnectionString);
            cnnStrBuilder.InitialCatalog = name;
            return new SqlDatabase(cnnStrBuilder.ToString());
        }

        #endregion
    }
}
