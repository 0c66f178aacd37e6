namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Data.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Accessor of the main database over one data context.
    /// </summary>
    public class DatabaseAccessor : IDatabaseAccessor
    {
        /// <summary>
        /// Opens a data context on the configured main database.
        /// </summary>
        public DatabaseAccessor()
        {
            this.Database = new AdminConfigDataContext(DatabaseConnection.CreateAdminDBConnection());
        }

        /// <summary>
        /// The data context all tables of this accessor come from.
        /// </summary>
        public AdminConfigDataContext Database { get; }

        /// <summary>
        /// The table of the entity type.
        /// </summary>
        public Table<T> GetTable<T>() where T : class
        {
            return this.Database.GetTable<T>();
        }

        /// <summary>
        /// Writes the pending inserts, updates and deletes of the data context.
        /// </summary>
        public void SubmitChanges()
        {
            this.Database.SubmitChanges();
        }

        /// <summary>
        /// Closes the data context and its connection.
        /// </summary>
        public void Dispose()
        {
            this.Database.Dispose();
        }
    }
}
