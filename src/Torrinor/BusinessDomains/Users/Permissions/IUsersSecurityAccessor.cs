namespace Torrinor.BusinessDomains.Users.Permissions
{
    /// <summary>
    /// Reads the effective security permissions of users.
    /// </summary>
    public interface IUsersSecurityAccessor
    {
    }
}
