// Stand-in for SQL Server (the System.Data.SqlClient provider), used because SQL Server is not
// available here: a transaction over SQLite (Mono.Data.Sqlite) whose Connection is the stand-in
// connection, as LINQ to SQL checks.

using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Stubs.SqlServer
{
    /// <summary>
    /// A transaction of a <see cref="SqlServerStandInConnection"/>, wrapping the SQLite one.
    /// </summary>
    public sealed class SqlServerStandInTransaction : DbTransaction
    {
        private readonly SqlServerStandInConnection connection;

        internal SqlServerStandInTransaction(SqlServerStandInConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            this.Inner = inner;
        }

        /// <summary>
        /// The wrapped SQLite transaction.
        /// </summary>
        public SqliteTransaction Inner { get; }

        /// <summary>
        /// The isolation level of the transaction.
        /// </summary>
        public override IsolationLevel IsolationLevel
        {
            get
            {
                return this.Inner.IsolationLevel;
            }
        }

        /// <summary>
        /// The connection the transaction runs on (the stand-in connection).
        /// </summary>
        protected override DbConnection DbConnection
        {
            get
            {
                return this.connection;
            }
        }

        /// <summary>
        /// Commits the transaction.
        /// </summary>
        public override void Commit()
        {
            this.Inner.Commit();
        }

        /// <summary>
        /// Rolls the transaction back.
        /// </summary>
        public override void Rollback()
        {
            this.Inner.Rollback();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Inner.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
