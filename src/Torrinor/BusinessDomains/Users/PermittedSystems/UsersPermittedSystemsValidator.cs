namespace Torrinor.BusinessDomains.Users.PermittedSystems
{
    /// <summary>
    /// Checks systems against the systems that a user is permitted to reach on a site, as the
    /// permitted systems accessor reads them.
    /// </summary>
    public class UsersPermittedSystemsValidator : IPermittedSystemsValidator
    {
        private readonly IPermittedSystemsAccessor permittedSystemsAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="UsersPermittedSystemsValidator"/> class.
        /// </summary>
        /// <param name="permittedSystemsAccessor">
        /// Reads the systems that users may reach.
        /// </param>
        public UsersPermittedSystemsValidator(IPermittedSystemsAccessor permittedSystemsAccessor)
        {
            this.permittedSystemsAccessor = permittedSystemsAccessor;
        }
    }
}
