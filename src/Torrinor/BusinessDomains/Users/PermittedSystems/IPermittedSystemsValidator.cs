namespace Torrinor.BusinessDomains.Users.PermittedSystems
{
    /// <summary>
    /// Checks systems against the systems that a user is permitted to reach.
    /// </summary>
    public interface IPermittedSystemsValidator
    {
    }
}
