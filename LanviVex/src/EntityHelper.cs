/*
 * Builds Entity Framework connection strings whose metadata points at model resources embedded in
 * the assembly that defines TContext. The store connection string is given directly or looked up
 * by name in the application configuration.
 */
using System;
using System.Configuration;
using System.Data.EntityClient;
using System.Reflection;

namespace LanviVex
{
    public class EntityHelper
    {
        public static string CreateEntityConnectionStringFromConfig<TContext>(string connectionStrName, string resourceName, string provider = null)
        {
            var connectionStringSettings = ConfigurationManager.ConnectionStrings[connectionStrName];
            if (connectionStringSettings == null)
            {
                throw new InvalidOperationException(
                    "Connection string " + connectionStrName + " not found in configuration file");
            }

            // Provider precedence is an explicit provider argument first, then the configuration
            // entry's ProviderName, then System.Data.SqlClient when both are empty.
            return CreateEntityConnectionString<TContext>(connectionStringSettings.ConnectionString, resourceName,
                String.IsNullOrEmpty(provider) ? connectionStringSettings.ProviderName : provider);
        }

        public static string CreateEntityConnectionString<TContext>(string connectionStr, string resourceName, string provider = null)
        {
            if (String.IsNullOrEmpty(provider))
            {
                provider = "System.Data.SqlClient";
            }

            EntityConnectionStringBuilder entityBuilder =
                new EntityConnectionStringBuilder();
            //Set the provider name.
            entityBuilder.Provider = provider;
            //Set the provider-specific connection string.
            entityBuilder.ProviderConnectionString = connectionStr;
            //Set the Metadata location.
            entityBuilder.Metadata = String.Format("{0}.csdl|{0}.ssdl|{0}.msl",
                String.Format("res://{0}/{1}", typeof(TContext).Assembly.FullName, resourceName));

            return entityBuilder.ToString();
        }
    }
}
