namespace Torrinor.DataPersistence.Sites.Systems
{
    using RCWebViewDBLibrary.Database_Accessors;

    /// <summary>
    /// Reads the systems of the sites from the main database.
    /// </summary>
    public class SitesSystemContext
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="SitesSystemContext"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public SitesSystemContext(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }
    }
}
