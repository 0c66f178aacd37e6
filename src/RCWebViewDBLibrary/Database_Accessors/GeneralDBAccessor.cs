namespace RCWebViewDBLibrary.Database_Accessors
{
    using System;
    using System.Collections.Generic;
    using System.Data.Linq;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors.SiteSecurityOptions;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Users;
    using Torrinor.BusinessDomains.Users.Permissions;
    using Torrinor.WebView.Legacy.ChangeApproval.Deadlock;

    /// <summary>
    /// Reads and writes of the main database that many parts of the application share.
    /// </summary>
    public static class GeneralDBAccessor
    {
        /// <summary>
        /// Writes the exception to the exception log. Logging never throws: a failure to log is
        /// written to the trace instead.
        /// </summary>
        public static void InsertException(Exception exception)
        {
            InsertException(exception, null);
        }

        /// <summary>
        /// Writes the exception to the exception log with JSON that the caller adds.
        /// </summary>
        public static void InsertException(Exception exception, string additionalInfo)
        {
            try
            {
                using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
                {
                    InsertException(db, exception, additionalInfo);
                }
            }
            catch (Exception loggingFailure)
            {
                System.Diagnostics.Trace.TraceError("Exception not logged: {0}\n{1}", exception, loggingFailure);
            }
        }

        /// <summary>
        /// Writes the exception to the exception log through the accessor, with JSON that the
        /// caller adds. Logging never throws: a failure to log is written to the trace instead.
        /// </summary>
        public static void InsertException(IDatabaseAccessor db, Exception exception, string additionalInfo)
        {
            try
            {
                db.GetTable<ExceptionLog>().InsertOnSubmit(new ExceptionLog
                {
                    Time = DateTime.Now,
                    ExceptionType = exception?.GetType().FullName,
                    Message = exception?.Message,
                    StackTrace = exception?.ToString(),
                    AdditionalInfo = additionalInfo
                });
                db.SubmitChanges();
            }
            catch (Exception loggingFailure)
            {
                System.Diagnostics.Trace.TraceError("Exception not logged: {0}\n{1}", exception, loggingFailure);
            }
        }

        /// <summary>
        /// The site with the path (compared as the database collates), or null.
        /// </summary>
        public static Site GetSiteByPath(string sitePath)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Site>().FirstOrDefault(site => site.Path == sitePath);
            }
        }

        /// <summary>
        /// The id of the site with the path, or null.
        /// </summary>
        public static int? GetSiteIdByPath(string sitePath)
        {
            return GetSiteByPath(sitePath)?.Id;
        }

        /// <summary>
        /// The theme of the site; empty for the Admin site (id 0) and sites with none.
        /// </summary>
        public static string GetDefaultTheme(int siteId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Site>().Where(site => site.Id == siteId).Select(site => site.DefaultTheme).FirstOrDefault() ?? string.Empty;
            }
        }

        /// <summary>
        /// Whether the cross-site request forgery check is turned off.
        /// </summary>
        public static bool GetCSRFDisabled()
        {
            return GetDefaultPreference()?.CSRFDisabled ?? false;
        }

        /// <summary>
        /// Whether the application is reached through a proxy that sets the X-Forwarded headers.
        /// </summary>
        public static bool GetProxyEnabled()
        {
            return GetDefaultPreference()?.ProxyEnabled ?? false;
        }

        /// <summary>
        /// The user with the login name on the site; site id 0 is the Admin site, whose users
        /// have no site.
        /// </summary>
        public static Users GetUser(int siteId, string userName)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Users>().FirstOrDefault(user => user.UserID == userName && (user.SiteId ?? 0) == siteId);
            }
        }

        /// <summary>
        /// The roles the user holds on the site (every role it holds when no site is given).
        /// </summary>
        public static List<Role> GetAllUserRoles(int? siteId, int userId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return (from userRole in db.GetTable<UserRole>()
                        join role in db.GetTable<Role>() on userRole.RoleId equals role.Id
                        where userRole.UserId == userId && (siteId == null || role.SiteId == siteId)
                        select role).ToList();
            }
        }

        /// <summary>
        /// The ids without those of the administrators: the users flagged IsAdmin and the Admin
        /// site's "admin".
        /// </summary>
        public static int[] RemoveAdminId(int[] ids)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                var adminIds = db.GetTable<Users>()
                    .Where(user => ids.Contains(user.Id) && (user.IsAdmin || (user.SiteId == null && user.UserID == "admin")))
                    .Select(user => user.Id)
                    .ToList();

                return ids.Where(id => !adminIds.Contains(id)).ToArray();
            }
        }

        /// <summary>
        /// The users with the ids that exist.
        /// </summary>
        public static List<Users> GetUsersFromIds(int[] ids)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Users>().Where(user => ids.Contains(user.Id)).ToList();
            }
        }

        /// <summary>
        /// Singles the system out for the user, unless it is already.
        /// </summary>
        public static void AddUserSystemAccess(int siteId, int systemId, int userId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                if (!db.GetTable<UserSystemAccess>().Any(access => access.UserId == userId && access.SystemId == systemId))
                {
                    db.GetTable<UserSystemAccess>().InsertOnSubmit(new UserSystemAccess { UserId = userId, SystemId = systemId, SiteId = siteId });
                    db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Whether the site has a role with the name (compared as the database collates).
        /// </summary>
        public static bool CheckForExistingRoleName(int siteId, string roleName)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Role>().Any(role => role.SiteId == siteId && role.Name == roleName);
            }
        }

        /// <summary>
        /// Writes what the list of roles edits onto the role: its name, and its permission bits
        /// when given. 502 when there is no such role, 501 when the site has another role of the
        /// name, 518 when the site would be left without a user who administers its users (see
        /// <see cref="SiteDeadlockStatus"/>), else 200.
        /// </summary>
        public static int UpdateRole(IUserInfoFactory userInfoFactory, RoleListItem roleItem)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                Role role = db.GetTable<Role>().FirstOrDefault(row => row.Id == roleItem.Id);
                if (role == null)
                {
                    return 502;
                }

                string name = string.IsNullOrEmpty(roleItem.Name) ? role.Name : roleItem.Name;
                if (db.GetTable<Role>().Any(other => other.SiteId == role.SiteId && other.Id != role.Id && other.Name == name))
                {
                    return 501;
                }

                int roleMask = roleItem.RoleMask ?? role.RoleMask;
                int roleMask2 = roleItem.RoleMask2 ?? role.RoleMask2;
                if (GeneralDBAccessor.RoleChangeLeavesSiteInDeadlock(db, role, roleMask))
                {
                    return 518;
                }

                role.Name = name;
                role.RoleMask = roleMask;
                role.RoleMask2 = roleMask2;
                db.SubmitChanges();
            }

            JobDataAccessor.InsertSiteUserAdminTreeRecords(userInfoFactory, 0);
            return 200;
        }

        /// <summary>
        /// Whether giving the role the permission bits 0 to 31 would take
        /// <see cref="AllPermissions.AdminUsers"/> from it and leave its site without a user who
        /// administers the site's users.
        /// </summary>
        public static bool RoleChangeLeavesSiteInDeadlock(IDatabaseAccessor db, Role role, int roleMask)
        {
            int adminUsersBit = 1 << (int)AllPermissions.AdminUsers;
            if ((role.RoleMask & adminUsersBit) == 0 || (roleMask & adminUsersBit) != 0)
            {
                return false;
            }

            var pairings = new UserRolePairingsAccessor(db, role.SiteId, new HashSet<int> { role.Id }, false);
            return new SiteDeadlockStatus(pairings, new SecurityOptionsAccessor(db, role.SiteId)).SiteWillBeDeadlocked();
        }

        /// <summary>
        /// The site's uploaded file with the encoded name, or null.
        /// </summary>
        public static UploadedFile GetUploadedFileWithEncodedName(int siteId, string encodedFileName)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<UploadedFile>().FirstOrDefault(file => file.SiteId == siteId && file.EncodedFileName == encodedFileName);
            }
        }

        /// <summary>
        /// The user's settings on the site, or null.
        /// </summary>
        public static UserSettings GetUserSettingsInfo(int? siteId, int userId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<UserSettings>().FirstOrDefault(settings => settings.UserId == userId && settings.SiteId == siteId);
            }
        }

        /// <summary>
        /// The name of the system, or null.
        /// </summary>
        public static string GetSystemName(int systemId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Systems>().Where(system => system.Id == systemId).Select(system => system.SystemName).FirstOrDefault();
            }
        }

        /// <summary>
        /// The id of the first system with the name; 0 when there is none.
        /// </summary>
        public static int GetSystemIdFromName(string systemName)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Systems>().Where(system => system.SystemName == systemName).Select(system => system.Id).FirstOrDefault();
            }
        }

        /// <summary>
        /// The id of the first user with the login name; 0 when there is none.
        /// </summary>
        public static int GetUserIdFromName(string userName)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Users>().Where(user => user.UserID == userName).Select(user => user.Id).FirstOrDefault();
            }
        }

        /// <summary>
        /// The ids of the systems of the site.
        /// </summary>
        public static List<int> GetSystemIdList(int siteId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Systems>().Where(system => system.SiteId == siteId).Select(system => system.Id).ToList();
            }
        }

        /// <summary>
        /// The message of the exception <see cref="ExceptionIfAsyncStatusAborted"/> throws.
        /// </summary>
        public const string ProcessAbortedMessage = "Process aborted.";

        /// <summary>
        /// The id of the system's site; 0 when there is no such system.
        /// </summary>
        public static int GetSiteIdBySystem(int systemId)
        {
            return GeneralDBAccessor.GetSystem(systemId)?.SiteId ?? 0;
        }

        /// <summary>
        /// The id of the user's site; 0 for users of the Admin site and unknown users.
        /// </summary>
        public static int GetSiteIdByUser(int userId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Users>().Where(user => user.Id == userId).Select(user => user.SiteId).FirstOrDefault() ?? 0;
            }
        }

        /// <summary>
        /// The automatic backup preferences of the system, or null when none are saved.
        /// </summary>
        public static AutoNetworkBackupPreference GetAutoNetworkBackupPreferences(int systemId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<AutoNetworkBackupPreference>().FirstOrDefault(preference => preference.SystemId == systemId);
            }
        }

        /// <summary>
        /// Saves the automatic backup preferences of the system: 200, or 501 for an unknown system.
        /// </summary>
        public static void UpdateAutoNetworkBackupPreferences(int systemId, AutoNetworkBackupPreference preference, out int errorCode, out string errorMessage)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                if (!db.GetTable<Systems>().Any(system => system.Id == systemId))
                {
                    errorCode = 501;
                    errorMessage = "System does not exist.";
                    return;
                }

                db.GetTable<AutoNetworkBackupPreference>().DeleteAllOnSubmit(db.GetTable<AutoNetworkBackupPreference>().Where(saved => saved.SystemId == systemId));
                preference.SystemId = systemId;
                db.GetTable<AutoNetworkBackupPreference>().InsertOnSubmit(preference);
                db.SubmitChanges();
                errorCode = 200;
                errorMessage = "Success";
            }
        }

        /// <summary>
        /// The result of the system's last backup or restore of panel files (JSON), or null.
        /// </summary>
        public static string GetLastLoggedResult(int systemId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<PanelFileLoggedResult>().Where(result => result.SystemId == systemId).Select(result => result.Result).FirstOrDefault();
            }
        }

        /// <summary>
        /// The panel files the system's devices were last backed up to, by device.
        /// </summary>
        public static List<SavedPanelFile> GetSystemsLastSavedPanelFileList(int systemId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<SavedPanelFile>().Where(saved => saved.SystemId == systemId).OrderBy(saved => saved.Device).ToList();
            }
        }

        /// <summary>
        /// Every system of every site.
        /// </summary>
        public static List<Systems> GetAllSystems()
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Systems>().OrderBy(system => system.SystemName).ToList();
            }
        }

        /// <summary>
        /// The system with the id, or null.
        /// </summary>
        public static Systems GetSystem(int systemId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Systems>().FirstOrDefault(system => system.Id == systemId);
            }
        }

        /// <summary>
        /// The name of the device with the BACnet device number in the system, from the
        /// descriptors of its objects; empty when it has none.
        /// </summary>
        public static string GetDeviceName(int systemId, int deviceNumber)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Descriptor>()
                    .Where(descriptor => descriptor.SystemId == systemId && descriptor.BACnetDeviceNumber == deviceNumber && descriptor.ControllerName != null)
                    .Select(descriptor => descriptor.ControllerName)
                    .FirstOrDefault() ?? string.Empty;
            }
        }

        /// <summary>
        /// Throws when the asynchronous operation with the process id has been aborted (see
        /// <c>LegacyDataAccessor.AbortAsyncStatus</c>); the message contains
        /// <see cref="ProcessAbortedMessage"/>.
        /// </summary>
        public static void ExceptionIfAsyncStatusAborted(string processId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                if (db.GetTable<AsyncStatus>().Any(status => status.ProcessId == processId && status.Aborted))
                {
                    throw new OperationCanceledException(ProcessAbortedMessage);
                }
            }
        }

        /// <summary>
        /// The application-wide preferences, or null when the row is missing.
        /// </summary>
        internal static DefaultPreference GetDefaultPreference()
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<DefaultPreference>().FirstOrDefault();
            }
        }

        /// <summary>
        /// The name of the navigation tree, or null.
        /// </summary>
        public static string GetNavTreeName(int navTreeId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<NavigationTree>().Where(tree => tree.Id == navTreeId).Select(tree => tree.Name).FirstOrDefault();
            }
        }

        /// <summary>
        /// Whether the system exists.
        /// </summary>
        public static bool CheckForSystem(int systemId)
        {
            return GeneralDBAccessor.GetSystem(systemId) != null;
        }

        /// <summary>
        /// The descriptor of the system's object, or null.
        /// </summary>
        public static Descriptor GetDescriptor(int systemId, string mnemonic)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<Descriptor>().FirstOrDefault(descriptor => descriptor.SystemId == systemId && descriptor.Mne == mnemonic);
            }
        }

        /// <summary>
        /// The points the user watches in the program of the system, in the order they were added.
        /// </summary>
        public static List<string> GetUserCBASWatchList(int systemId, int userId, string programMnemonic)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<CBASWatchPoint>()
                    .Where(point => point.SystemId == systemId && point.UserId == userId && point.ProgramMnemonic == programMnemonic)
                    .OrderBy(point => point.Id)
                    .Select(point => point.PointMnemonic)
                    .ToList();
            }
        }

        /// <summary>
        /// Adds the point to the user's watch list of the program, unless it is on it already.
        /// </summary>
        public static void AddUserCBASWatchList(int systemId, int userId, string programMnemonic, string pointMnemonic)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                if (!db.GetTable<CBASWatchPoint>().Any(point => point.SystemId == systemId && point.UserId == userId && point.ProgramMnemonic == programMnemonic && point.PointMnemonic == pointMnemonic))
                {
                    db.GetTable<CBASWatchPoint>().InsertOnSubmit(new CBASWatchPoint { SystemId = systemId, UserId = userId, ProgramMnemonic = programMnemonic, PointMnemonic = pointMnemonic });
                    db.SubmitChanges();
                }
            }
        }

        public static void RemoveCBASWatchPoint(int systemId, int userId, string programMnemonic, string pointMnemonic)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                Table<CBASWatchPoint> points = db.GetTable<CBASWatchPoint>();
                points.DeleteAllOnSubmit(points.Where(point => point.SystemId == systemId && point.UserId == userId && point.ProgramMnemonic == programMnemonic && point.PointMnemonic == pointMnemonic));
                db.SubmitChanges();
            }
        }

        /// <summary>
        /// The user's program editor preferences, or null when the user has none.
        /// </summary>
        public static ProgramPreference GetUserProgramPreferences(int userId)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<ProgramPreference>().FirstOrDefault(preference => preference.UserId == userId);
            }
        }

        /// <summary>
        /// The program editor colours with the id, or null.
        /// </summary>
        public static ProgramColour GetProgramColours(int id)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                return db.GetTable<ProgramColour>().FirstOrDefault(colour => colour.Id == id);
            }
        }

        /// <summary>
        /// Writes the colours over the row with the id, or into a new row for the id -1; returns the
        /// row's id, 0 when it cannot be written.
        /// </summary>
        public static int UpdateProgramColours(ProgramColour colours, int id, out int errorCode, out string errorMessage)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                ProgramColour row = id == -1 ? new ProgramColour() : db.GetTable<ProgramColour>().FirstOrDefault(colour => colour.Id == id);
                if (row == null)
                {
                    errorCode = 518;
                    errorMessage = "Colour preferences " + id + " do not exist.";
                    return 0;
                }

                if (id == -1)
                {
                    db.GetTable<ProgramColour>().InsertOnSubmit(row);
                }

                row.Normal = colours.Normal;
                row.Comments = colours.Comments;
                row.Statements = colours.Statements;
                row.Functions = colours.Functions;
                row.LineNumbers = colours.LineNumbers;
                row.AlarmText = colours.AlarmText;
                row.Inputs = colours.Inputs;
                row.Outputs = colours.Outputs;
                row.ValuesAndArrays = colours.ValuesAndArrays;
                row.OtherObjects = colours.OtherObjects;
                row.Background = colours.Background;
                row.PresentValues = colours.PresentValues;
                db.SubmitChanges();
                errorCode = 200;
                errorMessage = "Success";
                return row.Id;
            }
        }

        /// <summary>
        /// Writes the user's program editor preferences, over the user's row or into a new one.
        /// </summary>
        public static void UpdateProgramPreferences(int userId, ProgramPreference preference, out int errorCode, out string errorMessage)
        {
            using (IDatabaseAccessor db = new DatabaseAccessProvider().Get())
            {
                ProgramPreference row = db.GetTable<ProgramPreference>().FirstOrDefault(existing => existing.UserId == userId);
                if (row == null)
                {
                    row = new ProgramPreference { UserId = userId };
                    db.GetTable<ProgramPreference>().InsertOnSubmit(row);
                }

                row.FontSize = preference.FontSize;
                row.FontStyleMask = preference.FontStyleMask;
                row.ColourPreferenceId = preference.ColourPreferenceId;
                row.AutoComplete = preference.AutoComplete;
                row.SyntaxHighlighting = preference.SyntaxHighlighting;
                db.SubmitChanges();
                errorCode = 200;
                errorMessage = "Success";
            }
        }
    }
}
