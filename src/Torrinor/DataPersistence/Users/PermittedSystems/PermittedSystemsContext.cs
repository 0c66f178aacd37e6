namespace Torrinor.DataPersistence.Users.PermittedSystems
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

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

        /// <summary>
        /// The systems with the ids, by name.
        /// </summary>
        public IReadOnlyList<Systems> GetSystems(IEnumerable<int> systemIds)
        {
            List<int> ids = systemIds.ToList();
            return this.databaseAccessor.GetTable<Systems>().Where(system => ids.Contains(system.Id)).OrderBy(system => system.SystemName).ToList();
        }
    }
}
