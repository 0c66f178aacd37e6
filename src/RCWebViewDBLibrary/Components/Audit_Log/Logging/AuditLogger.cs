namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    using System;
    using System.Data.Linq;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Writes audit log entries to the main database: each entry becomes one AuditLogEvent row
    /// with its own AuditLogDetail row, and refers to the AuditLogMnemonic, AuditLogSystem and
    /// AuditLogUser rows of its object, system and users, which are added when missing.
    /// </summary>
    public class AuditLogger : IAuditLogger
    {
        private readonly IDatabaseAccessor databaseAccessor;

        /// <summary>
        /// A logger that writes through the given accessor.
        /// </summary>
        public AuditLogger(IDatabaseAccessor databaseAccessor)
        {
            this.databaseAccessor = databaseAccessor;
        }

        /// <summary>
        /// Writes the entry as one audit log event and submits the changes of the accessor.
        /// </summary>
        public void Log(LogEntry entry)
        {
            this.Write(entry);
        }

        /// <summary>
        /// Writes the entry as one audit log event, submits the changes of the accessor, and
        /// gives the event written.
        /// </summary>
        internal AuditLogEvent Write(LogEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            var details = new AuditLogDetail
            {
                DefinedReference = entry.DefinedReference,
                Message = entry.Message
            };
            this.databaseAccessor.GetTable<AuditLogDetail>().InsertOnSubmit(details);

            var logEvent = new AuditLogEvent
            {
                TimeStamp = entry.TimeStamp,
                IPAddress = entry.IPAddress,
                Reason = entry.Reason,
                ActionReference = entry.ActionReference
            };
            logEvent.AuditLogUser = entry.UserId.HasValue
                ? this.GetUser(entry.UserId.Value)
                : this.GetUser(entry.UserName, entry.UserSiteId);
            logEvent.AuditLogApprovalUser = entry.ApprovalUserId.HasValue ? this.GetUser(entry.ApprovalUserId.Value) : null;
            logEvent.AuditLogMnemonic = this.GetMnemonic(entry);
            logEvent.AuditLogDetail = details;
            this.databaseAccessor.GetTable<AuditLogEvent>().InsertOnSubmit(logEvent);

            this.databaseAccessor.SubmitChanges();
            return logEvent;
        }

        /// <summary>
        /// The audit log user of the account with its current name, added when missing. For an
        /// account that no longer exists, the last audit log user it had; null if it had none.
        /// </summary>
        private AuditLogUser GetUser(int userId)
        {
            Table<AuditLogUser> auditLogUsers = this.databaseAccessor.GetTable<AuditLogUser>();
            var account = this.databaseAccessor.GetTable<Users>()
                .Where(user => user.Id == userId)
                .Select(user => new { user.UserID, user.SiteId })
                .FirstOrDefault();

            if (account == null)
            {
                return auditLogUsers
                    .Where(auditLogUser => auditLogUser.UserId == userId)
                    .OrderByDescending(auditLogUser => auditLogUser.Id)
                    .FirstOrDefault();
            }

            AuditLogUser existing = auditLogUsers
                .FirstOrDefault(auditLogUser => auditLogUser.UserId == userId && auditLogUser.UserName == account.UserID);
            if (existing != null)
            {
                return existing;
            }

            var added = new AuditLogUser
            {
                UserId = userId,
                UserName = account.UserID,
                SiteId = account.SiteId
            };
            auditLogUsers.InsertOnSubmit(added);

            return added;
        }

        /// <summary>
        /// The audit log user of a user known only by name on the site, added when missing;
        /// null without a name.
        /// </summary>
        private AuditLogUser GetUser(string userName, int? siteId)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return null;
            }

            Table<AuditLogUser> auditLogUsers = this.databaseAccessor.GetTable<AuditLogUser>();
            IQueryable<AuditLogUser> candidates = auditLogUsers
                .Where(auditLogUser => auditLogUser.UserId == null && auditLogUser.UserName == userName);
            if (siteId.HasValue)
            {
                int site = siteId.Value;
                candidates = candidates.Where(auditLogUser => auditLogUser.SiteId == site);
            }
            else
            {
                candidates = candidates.Where(auditLogUser => auditLogUser.SiteId == null);
            }

            AuditLogUser existing = candidates.FirstOrDefault();
            if (existing != null)
            {
                return existing;
            }

            var added = new AuditLogUser
            {
                UserName = userName,
                SiteId = siteId
            };
            auditLogUsers.InsertOnSubmit(added);

            return added;
        }

        /// <summary>
        /// The audit log mnemonic with exactly the object of the entry, added when missing.
        /// </summary>
        private AuditLogMnemonic GetMnemonic(LogEntry entry)
        {
            string mnemonic = entry.Mnemonic ?? string.Empty;
            string name = entry.PointName ?? string.Empty;
            string panel = entry.Panel ?? string.Empty;
            int siteId = entry.SiteId;
            byte type = entry.PointType;

            Table<AuditLogMnemonic> auditLogMnemonics = this.databaseAccessor.GetTable<AuditLogMnemonic>();
            IQueryable<AuditLogMnemonic> candidates = auditLogMnemonics.Where(logMnemonic =>
                logMnemonic.Mnemonic == mnemonic &&
                logMnemonic.Name == name &&
                logMnemonic.Panel == panel &&
                logMnemonic.SiteId == siteId &&
                logMnemonic.Type == type);
            if (entry.SystemId.HasValue)
            {
                int systemId = entry.SystemId.Value;
                candidates = candidates.Where(logMnemonic => logMnemonic.SystemId == systemId);
            }
            else
            {
                candidates = candidates.Where(logMnemonic => logMnemonic.SystemId == null);
            }

            AuditLogMnemonic existing = candidates.FirstOrDefault();
            if (existing != null)
            {
                return existing;
            }

            var added = new AuditLogMnemonic
            {
                Mnemonic = mnemonic,
                Name = name,
                Panel = panel,
                SiteId = siteId,
                Type = type
            };
            added.AuditLogSystem = entry.SystemId.HasValue ? this.GetSystem(entry.SystemId.Value, entry.SystemName) : null;
            auditLogMnemonics.InsertOnSubmit(added);

            return added;
        }

        /// <summary>
        /// The audit log system of the system, added when missing with the given name or else
        /// the system's current name.
        /// </summary>
        private AuditLogSystem GetSystem(int systemId, string systemName)
        {
            Table<AuditLogSystem> auditLogSystems = this.databaseAccessor.GetTable<AuditLogSystem>();
            AuditLogSystem existing = auditLogSystems.FirstOrDefault(logSystem => logSystem.SystemId == systemId);
            if (existing != null)
            {
                return existing;
            }

            var added = new AuditLogSystem
            {
                SystemId = systemId,
                SystemName = systemName ?? this.databaseAccessor.GetTable<Systems>()
                    .Where(system => system.Id == systemId)
                    .Select(system => system.SystemName)
                    .FirstOrDefault()
            };
            auditLogSystems.InsertOnSubmit(added);

            return added;
        }
    }
}
