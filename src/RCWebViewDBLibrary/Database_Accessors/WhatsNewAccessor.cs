namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Reads and writes the release notes ("What's New") version each user has opted out of.
    /// </summary>
    public class WhatsNewAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="WhatsNewAccessor"/> class.
        /// </summary>
        /// <param name="databaseAccessor">
        /// The accessor of the main database; the caller owns it.
        /// </param>
        public WhatsNewAccessor(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// The latest release notes version the user has opted out of.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <returns>
        /// The version, or null when the user has not opted out of any.
        /// </returns>
        public string GetVersion(int userId)
        {
            return this.databaseAccessor.GetTable<WhatsNewOptOut>()
                .Where(optOut => optOut.UserId == userId)
                .Select(optOut => optOut.OptOutVersion)
                .FirstOrDefault();
        }

        /// <summary>
        /// Stores the latest release notes version the user has opted out of: inserts the user's
        /// row the first time, updates it afterwards.
        /// </summary>
        /// <param name="userId">
        /// The id of the user's row.
        /// </param>
        /// <param name="optOutVersion">
        /// The version.
        /// </param>
        public void SetVersion(int userId, string optOutVersion)
        {
            var optOuts = this.databaseAccessor.GetTable<WhatsNewOptOut>();
            WhatsNewOptOut optOut = optOuts.FirstOrDefault(row => row.UserId == userId);

            if (optOut == null)
            {
                optOuts.InsertOnSubmit(new WhatsNewOptOut { UserId = userId, OptOutVersion = optOutVersion });
            }
            else
            {
                optOut.OptOutVersion = optOutVersion;
            }

            this.databaseAccessor.SubmitChanges();
        }
    }
}
