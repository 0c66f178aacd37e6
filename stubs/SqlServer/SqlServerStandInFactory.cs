// Stand-in for SQL Server (the System.Data.SqlClient provider), used because SQL Server is not
// available here: an ADO.NET provider over SQLite (Mono.Data.Sqlite) that LINQ to SQL can use as
// if it were SQL Server. The T-SQL that LINQ to SQL emits is rewritten by TSqlRewriter.

using System.Data.Common;

namespace Stubs.SqlServer
{
    /// <summary>
    /// The provider factory of the SQL Server stand-in, registered under the invariant name
    /// "Stubs.SqlServer" in the DbProviderFactories section of the configuration.
    /// </summary>
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        /// <summary>
        /// The single instance, as DbProviderFactories requires.
        /// </summary>
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        private SqlServerStandInFactory()
        {
        }

        /// <summary>
        /// Creates a connection (not yet opened, without a connection string).
        /// </summary>
        public override DbConnection CreateConnection()
        {
            return new SqlServerStandInConnection();
        }
    }
}
