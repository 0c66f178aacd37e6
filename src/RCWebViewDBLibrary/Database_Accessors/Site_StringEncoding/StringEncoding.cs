namespace RCWebViewDBLibrary.Database_Accessors.Site_StringEncoding
{
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The encoding of the texts of a system's panels, as its site sets it.
    /// </summary>
    public class StringEncoding : IStringEncoding
    {
        private readonly IDatabaseAccessor databaseAccessor;

        private readonly int systemId;

        public StringEncoding(IDatabaseAccessor databaseAccessor, int systemId)
        {
            this.databaseAccessor = databaseAccessor;
            this.systemId = systemId;
        }

        /// <summary>
        /// Whether the panels use their legacy single-byte encoding (true for an unknown system);
        /// else their texts are UTF-8.
        /// </summary>
        public bool UseLegacyEncoding()
        {
            return (from system in this.databaseAccessor.GetTable<Systems>()
                    join site in this.databaseAccessor.GetTable<Site>() on system.SiteId equals site.Id
                    where system.Id == this.systemId
                    select (bool?)site.UseLegacyEncoding).FirstOrDefault() ?? true;
        }
    }
}
