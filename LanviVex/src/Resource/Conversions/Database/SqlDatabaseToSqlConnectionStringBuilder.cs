/*
 * Converts a SqlDatabase to a copy of its connection string builder and back. The inverse passes
 * no server, so the database derives one from the string pointed at master.
 */
using System.Data.SqlClient;
using LanviVex.Database.SqlDatabase;

namespace LanviVex.Resource.Conversions.Database
{
	public class SqlDatabaseToSqlConnectionStringBuilder:TypedTypeTransform<SqlDatabase,SqlConnectionStringBuilder>
	{
		protected override SqlConnectionStringBuilder DoTransform(SqlDatabase obj)
		{
			return obj.GetBuilder();
		}

		protected override SqlDatabase DoInvertTransform(SqlConnectionStringBuilder obj)
		{
			return new SqlDatabase(
					obj.ToString()
				);
		}

		public override bool CanInvertTransform
		{
			get 
			{
				return true;
			}
		}
	}
}
