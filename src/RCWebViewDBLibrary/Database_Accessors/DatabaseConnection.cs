namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Configuration;
    using System.Data.Common;

    /// <summary>
    /// The main database's connection as the configuration names it: its connection string and
    /// the ADO.NET provider (providerName) that connections are created with.
    /// </summary>
    public static class DatabaseConnection
    {
        /// <summary>
        /// Name of the main database's entry under connectionStrings.
        /// </summary>
        public const string AdminDBName = "AdminDB";

        /// <summary>
        /// Provider taken when the entry names none.
        /// </summary>
        private const string DefaultProviderName = "System.Data.SqlClient";

        /// <summary>
        /// The configured connection string of the main database.
        /// </summary>
        /// <param name="required">
        /// When true a missing entry is an error; otherwise an empty string is returned.
        /// </param>
        public static string GetAdminDBConnectionString(bool required)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[AdminDBName];

            if (settings == null && required)
            {
                throw new ConfigurationErrorsException("The connection string '" + AdminDBName + "' is not configured.");
            }

            return settings?.ConnectionString ?? string.Empty;
        }

        /// <summary>
        /// A new, closed connection to the main database.
        /// </summary>
        public static DbConnection CreateAdminDBConnection()
        {
            return CreateConnection(GetAdminDBConnectionString(true));
        }

        /// <summary>
        /// A new, closed connection with the given connection string, made by the configured
        /// provider of the main database.
        /// </summary>
        public static DbConnection CreateConnection(string connectionString)
        {
            string providerName = ConfigurationManager.ConnectionStrings[AdminDBName]?.ProviderName;
            DbProviderFactory factory = DbProviderFactories.GetFactory(string.IsNullOrEmpty(providerName) ? DefaultProviderName : providerName);
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;

            return connection;
        }
    }
}
