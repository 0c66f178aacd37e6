namespace Torrinor.BusinessDomains.AlarmHistory
{
    using System.Collections.Generic;
    using System.Linq;
    using Torrinor.BusinessDomains.AlarmHistory.Cleanup;
    using Torrinor.BusinessDomains.Users.PermittedSystems;

    /// <summary>
    /// Checks systems whose alarm history is asked for against the systems that the user of the
    /// current request is permitted to reach on the site of the request.
    /// </summary>
    public class CurrentUsersPermittedSystemsValidator : IAlarmHistorySystemAccessValidator
    {
        private readonly IPermittedSystemsValidator permittedSystemsValidator;

        private readonly int siteId;

        private readonly int userId;

        /// <summary>
        /// Initializes a new instance of the <see cref="CurrentUsersPermittedSystemsValidator"/> class.
        /// </summary>
        /// <param name="permittedSystemsValidator">
        /// Checks systems against the systems permitted to a user.
        /// </param>
        /// <param name="siteId">
        /// The id of the site of the current request.
        /// </param>
        /// <param name="userId">
        /// The id of the user of the current request.
        /// </param>
        public CurrentUsersPermittedSystemsValidator(IPermittedSystemsValidator permittedSystemsValidator, int siteId, int userId)
        {
            this.permittedSystemsValidator = permittedSystemsValidator;
            this.siteId = siteId;
            this.userId = userId;
        }

        public IReadOnlyList<IAlarmHistorySystemInfo> GetPermittedSystems()
        {
            return this.permittedSystemsValidator.GetPermittedSystems(this.siteId, this.userId);
        }

        public void ValidateSystemsAccess(IEnumerable<int> systemIds)
        {
            if (!this.permittedSystemsValidator.AreSystemsPermitted(this.siteId, this.userId, systemIds))
            {
                throw new SystemAccessException("The user may not access the alarm history of all of the systems.");
            }
        }
    }
}
