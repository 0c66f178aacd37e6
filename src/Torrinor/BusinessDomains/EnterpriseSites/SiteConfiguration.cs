namespace Torrinor.BusinessDomains.EnterpriseSites
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A site of the application: its id, its path in the URL and its systems.
    /// </summary>
    public class SiteConfiguration
    {
        private readonly List<int> systemIds;

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteConfiguration"/> class.
        /// </summary>
        /// <param name="id">
        /// The site id.
        /// </param>
        /// <param name="path">
        /// The first segment of the site's URLs.
        /// </param>
        /// <param name="systemIds">
        /// The ids of the site's systems.
        /// </param>
        public SiteConfiguration(int id, string path, IEnumerable<int> systemIds)
        {
            this.Id = id;
            this.Path = path;
            this.systemIds = systemIds.ToList();
        }

        /// <summary>
        /// Gets the site id.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the first segment of the site's URLs.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// The ids of the site's systems.
        /// </summary>
        /// <returns>
        /// The system ids.
        /// </returns>
        public IEnumerable<int> GetSystemIds()
        {
            return this.systemIds.AsReadOnly();
        }

        /// <summary>
        /// Whether the system belongs to the site.
        /// </summary>
        /// <param name="systemId">
        /// The system id.
        /// </param>
        /// <returns>
        /// True when it does.
        /// </returns>
        public bool HasSystem(int systemId)
        {
            return this.systemIds.Contains(systemId);
        }
    }
}
