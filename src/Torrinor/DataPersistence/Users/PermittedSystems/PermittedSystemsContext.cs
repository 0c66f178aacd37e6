namespace Torrinor.DataPersistence.Users.PermittedSystems
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Reads the systems permitted to users from the main database.
    /// </summary>
    public class PermittedSystemsContext
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="PermittedSystemsContext"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public PermittedSystemsContext(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }
    }
}
