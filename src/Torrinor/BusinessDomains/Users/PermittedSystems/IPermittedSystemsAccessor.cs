namespace Torrinor.BusinessDomains.Users.PermittedSystems
{
    /// <summary>
    /// Reads the systems that a user may reach on a site.
    /// </summary>
    public interface IPermittedSystemsAccessor
    {
    }
}
