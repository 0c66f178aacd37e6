// Stand-in for Microsoft ADO's COM class Connection (ADODB, msado15.dll, CLSID
// 00000514-0000-0010-8000-00AA006D2EA4), through which Models/RCArchive reaches a system's archive
// database on the archive SQL Server. Mono has no COM and SQL Server is not available here, so this
// plain class implements the embedded ADO interface (_Connection of src/ADODB/ADODB.cs) over the
// project's SQL Server stand-in (Stubs.SqlServer.SqlServerStandInConnection, SQLite underneath,
// which rewrites the T-SQL it is given). Its members are those that the code calls.
//
// How an ADO connection string maps to a database: the code builds
// "Provider=MSOLEDBSQL;Database=<ArchiveName>;Server=<ArchiveServerName>;UID=<user>;PWD=<password>"
// from the system's row. Every archive server is this machine's stand-in, and each archive database
// is one SQLite file named after the database, |DataDirectory|Archives/<Database>.db (App_Data of the
// application). Provider, Server, UID and PWD are taken as given: SQLite has no servers or logins.
// As SQL Server refuses a database that does not exist, Open fails when the file is missing; the
// file, with the archive tables (App_Data/ArchiveSchema.sql) and one data table per job, is made by
// whoever sets up the system's archive.

using System;
using System.Data.Common;
using Stubs.SqlServer;

namespace ADODB
{
    /// <summary>
    /// An ADO connection to an archive database.
    /// </summary>
    public class Connection : _Connection
    {
        /// <summary>
        /// The folder under |DataDirectory| that holds the archive databases.
        /// </summary>
        private const string ArchiveFolder = "Archives";

        private string connectionString = string.Empty;

        private SqlServerStandInConnection database;

        /// <summary>
        /// The ADO connection string, used by <see cref="Open"/>.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return this.connectionString;
            }

            set
            {
                this.connectionString = value ?? string.Empty;
            }
        }

        /// <summary>
        /// <see cref="ObjectStateEnum.adStateOpen"/> while the connection is open, otherwise
        /// <see cref="ObjectStateEnum.adStateClosed"/>.
        /// </summary>
        public int State
        {
            get
            {
                return this.database == null ? (int)ObjectStateEnum.adStateClosed : (int)ObjectStateEnum.adStateOpen;
            }
        }

        /// <summary>
        /// The open connection to the archive database, for the recordsets run on it.
        /// </summary>
        internal DbConnection Database
        {
            get
            {
                if (this.database == null)
                {
                    throw new InvalidOperationException("Operation is not allowed when the object is closed.");
                }

                return this.database;
            }
        }

        /// <summary>
        /// Opens the archive database that the connection string names (the one given here, else
        /// <see cref="ConnectionString"/>). Throws when the connection is open already, when the
        /// connection string names no database, or when the database does not exist.
        /// </summary>
        public void Open(string ConnectionString = "", string UserID = "", string Password = "", int Options = -1)
        {
            if (this.database != null)
            {
                throw new InvalidOperationException("Operation is not allowed when the object is open.");
            }

            if (!string.IsNullOrEmpty(ConnectionString))
            {
                this.ConnectionString = ConnectionString;
            }

            var builder = new DbConnectionStringBuilder { ConnectionString = this.ConnectionString };
            string name = null;
            foreach (string key in new[] { "Database", "Initial Catalog" })
            {
                if (builder.TryGetValue(key, out object value) && !string.IsNullOrEmpty(value as string))
                {
                    name = (string)value;
                }
            }

            if (name == null)
            {
                throw new ArgumentException("The connection string names no database.");
            }

            var sqlite = new DbConnectionStringBuilder();
            sqlite["Data Source"] = "|DataDirectory|" + ArchiveFolder + "/" + name + ".db";
            sqlite["FailIfMissing"] = "True";

            var connection = new SqlServerStandInConnection(sqlite.ConnectionString);
            try
            {
                connection.Open();
            }
            catch
            {
                connection.Dispose();
                throw;
            }

            this.database = connection;
        }

        /// <summary>
        /// Closes the connection; throws when it is closed already.
        /// </summary>
        public void Close()
        {
            DbConnection connection = this.Database;
            this.database = null;
            connection.Dispose();
        }
    }
}
