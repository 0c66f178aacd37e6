namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads the systems from the main database.
    /// </summary>
    public class SystemsAccessor : IGetAllSystemIds
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemsAccessor"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public SystemsAccessor(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        public IReadOnlyList<int> GetAllSystemIds()
        {
            return this.databaseAccessor.GetTable<Systems>().Select(system => system.Id).ToList();
        }
    }
}
