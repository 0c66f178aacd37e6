namespace Torrinor.BusinessDomains.Users.PermittedSystems
{
    /// <summary>
    /// Reads the systems that the roles of users give them.
    /// </summary>
    public interface IRolesSystemsDataAccessor
    {
    }
}
