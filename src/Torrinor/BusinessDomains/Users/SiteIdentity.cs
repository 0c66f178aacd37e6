namespace Torrinor.BusinessDomains.Users
{
    using System;

    /// <summary>
    /// The site a user belongs to. Serializable, because it is kept in the ASP.NET session with
    /// the user's identity.
    /// </summary>
    [Serializable]
    public class SiteIdentity : ISiteIdentity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SiteIdentity"/> class.
        /// </summary>
        /// <param name="id">
        /// The id of the site; 0 for the Admin site.
        /// </param>
        public SiteIdentity(int id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Gets the id of the site; 0 for the Admin site, which has no row in the Site table.
        /// </summary>
        public int Id { get; }
    }
}
