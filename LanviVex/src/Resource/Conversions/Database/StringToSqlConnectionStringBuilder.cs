/*
 * Two-way conversion between a connection string and a SqlConnectionStringBuilder: forward parses
 * the text, and the inverse renders the builder back to text, whose key spelling and order may
 * differ from the original.
 */
using LanviVex.Resource.Conversions;

namespace LanviVex.Resource.Conversions.Database
{
    using System.Data.SqlClient;

    
    public class StringToSqlConnectionStringBuilder: TypedTypeTransform<string, SqlConnectionStringBuilder>
    {
        protected override SqlConnectionStringBuilder DoTransform(string obj)
        {
            return new SqlConnectionStringBuilder(obj);
        }

        protected override string DoInvertTransform(SqlConnectionStringBuilder obj)
        {
            return obj.ToString();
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
