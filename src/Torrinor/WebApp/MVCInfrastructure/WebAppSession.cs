/*
 * Serializable per-user session record, stored under SessionKey. It holds the user's identity,
 * whether they signed in through Active Directory, and an inactivity timeout checked against
 * LastKnownActivity.
 */
using Torrinor.BusinessDomains.Users;
using System;

namespace Torrinor.WebApp.MVCInfrastructure
{
    [Serializable]
    public class WebAppSession
    {
        public const string SessionKey = "ActiveSession";
        private readonly int logOffTimeInMinutes;

        public WebAppSession(IUserIdentity userIdentity, bool isActiveDirectoryUser, int? logOffTimeInMinutes = null)
        {
            // A missing, zero or negative timeout becomes 15 minutes.
            if (!logOffTimeInMinutes.HasValue || logOffTimeInMinutes.Value < 1)
            {
                logOffTimeInMinutes = 15;
            }
            
            UserIdentity = userIdentity;
            IsActiveDirectoryUser = isActiveDirectoryUser;
            this.logOffTimeInMinutes = logOffTimeInMinutes.Value;
            LastKnownActivity = DateTime.Now;
        }

        public IUserIdentity UserIdentity { get; private set; }

        public bool IsActiveDirectoryUser { get; private set; }

        public DateTime LastKnownActivity { get; set; }

        public bool IsSessionExpired()
        {
            // The limit is inclusive and uses local time: with a 15-minute timeout, activity
            // exactly 15 minutes ago already counts as expired. Callers must refresh
            // LastKnownActivity to keep the session alive.
            return (DateTime.Now - LastKnownActivity).TotalMinutes >= logOffTimeInMinutes;
        }
    }
}
