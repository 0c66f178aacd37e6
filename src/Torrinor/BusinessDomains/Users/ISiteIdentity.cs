namespace Torrinor.BusinessDomains.Users
{
    /// <summary>
    /// The site a user belongs to.
    /// </summary>
    public interface ISiteIdentity
    {
        /// <summary>
        /// Gets the id of the site; 0 for the Admin site, which has no row in the Site table.
        /// </summary>
        int Id { get; }
    }
}
