// Stand-in for SQL Server (the System.Data.SqlClient provider), used because SQL Server is not
// available here: a connection over SQLite (Mono.Data.Sqlite) that reports a SQL Server 2008
// version, so LINQ to SQL emits SQL Server 2008 T-SQL (which the commands rewrite for SQLite).

using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace Stubs.SqlServer
{
    /// <summary>
    /// A connection of the SQL Server stand-in. The connection string is a SQLite one
    /// (<c>Data Source=path</c>, where the path may start with <c>|DataDirectory|</c>).
    /// </summary>
    public sealed class SqlServerStandInConnection : DbConnection
    {
        private const string DataDirectoryMacro = "|DataDirectory|";

        private string connectionString = string.Empty;

        /// <summary>
        /// The functions of the main database that the program's queries call (dbo.ExpandDigits),
        /// given to SQLite for every connection.
        /// </summary>
        static SqlServerStandInConnection()
        {
            SqliteFunction.RegisterFunction(typeof(ExpandDigitsFunction));
        }

        /// <summary>
        /// Creates a connection without a connection string.
        /// </summary>
        public SqlServerStandInConnection()
        {
            this.Inner = new SqliteConnection();
        }

        /// <summary>
        /// Creates a connection with the given SQLite connection string.
        /// </summary>
        public SqlServerStandInConnection(string connectionString)
            : this()
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// The wrapped SQLite connection.
        /// </summary>
        public SqliteConnection Inner { get; }

        /// <summary>
        /// The connection string as given; <c>|DataDirectory|</c> is expanded only in the one the
        /// SQLite connection receives.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                return this.connectionString;
            }

            set
            {
                this.connectionString = value ?? string.Empty;
                this.Inner.ConnectionString = ExpandDataDirectory(this.connectionString);
            }
        }

        /// <summary>
        /// The database name; SQLite's main database is always "main".
        /// </summary>
        public override string Database
        {
            get
            {
                return "main";
            }
        }

        /// <summary>
        /// The database file (the expanded Data Source).
        /// </summary>
        public override string DataSource
        {
            get
            {
                return GetDataSource(this.Inner.ConnectionString) ?? string.Empty;
            }
        }

        /// <summary>
        /// A SQL Server 2008 R2 version, so LINQ to SQL runs in its SQL Server 2008 mode.
        /// </summary>
        public override string ServerVersion
        {
            get
            {
                return "10.50.1600.1";
            }
        }

        /// <summary>
        /// The state of the SQLite connection.
        /// </summary>
        public override ConnectionState State
        {
            get
            {
                return this.Inner.State;
            }
        }

        /// <summary>
        /// Opens the SQLite connection and turns foreign key enforcement on, as SQL Server
        /// enforces foreign keys.
        /// </summary>
        public override void Open()
        {
            if (this.Inner.State == ConnectionState.Open)
            {
                return;
            }

            this.Inner.Open();
            using (SqliteCommand pragma = this.Inner.CreateCommand())
            {
                pragma.CommandText = "PRAGMA foreign_keys = ON";
                pragma.ExecuteNonQuery();
            }

            this.OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        /// <summary>
        /// Closes the SQLite connection.
        /// </summary>
        public override void Close()
        {
            if (this.Inner.State == ConnectionState.Closed)
            {
                return;
            }

            this.Inner.Close();
            this.OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        /// <summary>
        /// Does nothing: a SQLite file holds one database.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
        }

        /// <summary>
        /// Starts a transaction on the SQLite connection.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // SQLite knows only serializable and read-committed (deferred) transactions.
            IsolationLevel level = isolationLevel == IsolationLevel.Serializable
                ? IsolationLevel.Serializable
                : IsolationLevel.ReadCommitted;
            return new SqlServerStandInTransaction(this, this.Inner.BeginTransaction(level));
        }

        /// <summary>
        /// Creates a command on this connection.
        /// </summary>
        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerStandInCommand { Connection = this };
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Close();
                this.Inner.Dispose();
            }

            base.Dispose(disposing);
        }

        private static string GetDataSource(string sqliteConnectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = sqliteConnectionString };
            foreach (string key in new[] { "Data Source", "DataSource" })
            {
                if (builder.TryGetValue(key, out object value))
                {
                    return value as string;
                }
            }

            return null;
        }

        private static string ExpandDataDirectory(string connectionString)
        {
            if (connectionString.IndexOf(DataDirectoryMacro, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return connectionString;
            }

            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            foreach (string key in new[] { "Data Source", "DataSource" })
            {
                if (builder.TryGetValue(key, out object value)
                    && value is string path
                    && path.StartsWith(DataDirectoryMacro, StringComparison.OrdinalIgnoreCase))
                {
                    string directory = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                    if (string.IsNullOrEmpty(directory))
                    {
                        directory = AppDomain.CurrentDomain.BaseDirectory;
                    }

                    // Web.config files written for Windows use "|DataDirectory|\name.db".
                    string rest = path.Substring(DataDirectoryMacro.Length)
                        .Replace('\\', Path.DirectorySeparatorChar)
                        .TrimStart(Path.DirectorySeparatorChar, '/');
                    builder[key] = Path.Combine(directory, rest);
                }
            }

            return builder.ConnectionString;
        }
    }
}
