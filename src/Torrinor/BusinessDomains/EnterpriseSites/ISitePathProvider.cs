namespace Torrinor.BusinessDomains.EnterpriseSites
{
    /// <summary>
    /// Gives the paths of the enterprise sites, by which the navigation-tree services know a
    /// site.
    /// </summary>
    public interface ISitePathProvider
    {
    }
}
