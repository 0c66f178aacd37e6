namespace Torrinor.BusinessDomains.EnterpriseSites
{
    /// <summary>
    /// Reads how the sites are configured, such as the systems that belong to a site.
    /// </summary>
    public interface ISiteConfigurationAccessor
    {
    }
}
