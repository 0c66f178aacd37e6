// Stand-in for SQL Server (the System.Data.SqlClient provider), used because SQL Server is not
// available here: a command over SQLite (Mono.Data.Sqlite) that rewrites the T-SQL that LINQ to
// SQL emits into SQLite SQL (see TSqlRewriter) just before it runs.

using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Stubs.SqlServer
{
    /// <summary>
    /// A command of the SQL Server stand-in, wrapping a SQLite command.
    /// </summary>
    public sealed class SqlServerStandInCommand : DbCommand
    {
        private SqlServerStandInConnection connection;

        private SqlServerStandInTransaction transaction;

        private string commandText = string.Empty;

        /// <summary>
        /// Creates a command without a connection.
        /// </summary>
        public SqlServerStandInCommand()
        {
            this.Inner = new SqliteCommand();
        }

        /// <summary>
        /// The wrapped SQLite command; its CommandText is the rewritten text of the last execution.
        /// </summary>
        public SqliteCommand Inner { get; }

        /// <summary>
        /// The T-SQL text of the command, as given.
        /// </summary>
        public override string CommandText
        {
            get
            {
                return this.commandText;
            }

            set
            {
                this.commandText = value ?? string.Empty;
            }
        }

        /// <summary>
        /// The command timeout in seconds.
        /// </summary>
        public override int CommandTimeout
        {
            get
            {
                return this.Inner.CommandTimeout;
            }

            set
            {
                this.Inner.CommandTimeout = value;
            }
        }

        /// <summary>
        /// The command type; only text commands are supported by SQLite.
        /// </summary>
        public override CommandType CommandType
        {
            get
            {
                return this.Inner.CommandType;
            }

            set
            {
                this.Inner.CommandType = value;
            }
        }

        /// <summary>
        /// Whether the command is visible in designers.
        /// </summary>
        public override bool DesignTimeVisible
        {
            get
            {
                return this.Inner.DesignTimeVisible;
            }

            set
            {
                this.Inner.DesignTimeVisible = value;
            }
        }

        /// <summary>
        /// How results are applied to a DataRow when used by a data adapter.
        /// </summary>
        public override UpdateRowSource UpdatedRowSource
        {
            get
            {
                return this.Inner.UpdatedRowSource;
            }

            set
            {
                this.Inner.UpdatedRowSource = value;
            }
        }

        /// <summary>
        /// The stand-in connection; the wrapped command gets its SQLite connection.
        /// </summary>
        protected override DbConnection DbConnection
        {
            get
            {
                return this.connection;
            }

            set
            {
                if (value != null && !(value is SqlServerStandInConnection))
                {
                    throw new ArgumentException("The connection must be a " + nameof(SqlServerStandInConnection) + ".", nameof(value));
                }

                this.connection = (SqlServerStandInConnection)value;
                this.Inner.Connection = this.connection?.Inner;
            }
        }

        /// <summary>
        /// The parameters; they are those of the wrapped SQLite command.
        /// </summary>
        protected override DbParameterCollection DbParameterCollection
        {
            get
            {
                return this.Inner.Parameters;
            }
        }

        /// <summary>
        /// The stand-in transaction; the wrapped command gets its SQLite transaction.
        /// </summary>
        protected override DbTransaction DbTransaction
        {
            get
            {
                return this.transaction;
            }

            set
            {
                if (value != null && !(value is SqlServerStandInTransaction))
                {
                    throw new ArgumentException("The transaction must be a " + nameof(SqlServerStandInTransaction) + ".", nameof(value));
                }

                this.transaction = (SqlServerStandInTransaction)value;
                this.Inner.Transaction = this.transaction?.Inner;
            }
        }

        /// <summary>
        /// Tries to cancel the running command.
        /// </summary>
        public override void Cancel()
        {
            this.Inner.Cancel();
        }

        /// <summary>
        /// Runs the rewritten command and returns the number of rows changed.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            this.PrepareText();
            return this.Inner.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the rewritten command and returns the first column of the first row.
        /// </summary>
        public override object ExecuteScalar()
        {
            this.PrepareText();
            return this.Inner.ExecuteScalar();
        }

        /// <summary>
        /// Prepares the rewritten command.
        /// </summary>
        public override void Prepare()
        {
            this.PrepareText();
            this.Inner.Prepare();
        }

        /// <summary>
        /// Creates a parameter for this command.
        /// </summary>
        protected override DbParameter CreateDbParameter()
        {
            return this.Inner.CreateParameter();
        }

        /// <summary>
        /// Runs the rewritten command and returns a reader over its results.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // IF condition BEGIN statements END: the statements run only if the condition holds,
            // else there is no result at all (a reader without fields).
            if (TSqlRewriter.TrySplitIf(this.commandText, this.Inner.Parameters, out string condition, out string statements))
            {
                this.Inner.CommandText = "SELECT CASE WHEN " + condition + " THEN 1 ELSE 0 END";
                if (Convert.ToInt32(this.Inner.ExecuteScalar()) == 0)
                {
                    return new DataTable().CreateDataReader();
                }

                this.Inner.CommandText = statements;
                return this.Inner.ExecuteReader(behavior);
            }

            this.PrepareText();
            return this.Inner.ExecuteReader(behavior);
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

        private void PrepareText()
        {
            this.Inner.CommandText = TSqlRewriter.Rewrite(this.commandText, this.Inner.Parameters);
        }
    }
}
