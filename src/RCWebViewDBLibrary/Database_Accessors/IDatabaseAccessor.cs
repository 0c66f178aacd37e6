namespace RCWebViewDBLibrary.Database_Accessors
{
    using System;
    using System.Data.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Access to the main database: its data context, its tables and the saving of changes.
    /// </summary>
    public interface IDatabaseAccessor : IDisposable
    {
        /// <summary>
        /// The data context all tables of this accessor come from.
        /// </summary>
        AdminConfigDataContext Database { get; }

        /// <summary>
        /// The table of the entity type.
        /// </summary>
        Table<T> GetTable<T>() where T : class;

        /// <summary>
        /// Writes the pending inserts, updates and deletes of the data context.
        /// </summary>
        void SubmitChanges();
    }
}
