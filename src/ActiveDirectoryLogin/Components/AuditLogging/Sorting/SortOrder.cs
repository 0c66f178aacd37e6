/*
 * Turns a sort expression such as "-time" into an ordering of audit log events. The constructor
 * parses the expression once into a direction flag and a lower-cased property name. ApplyFilter
 * then switches on that name and passes the query to a matching ascending or descending helper.
 * The helpers shown, apart from the time sort, break ties on TimeStamp, oldest first, in both
 * directions. An expression that cannot be parsed, or names no known property, leaves the query
 * unchanged.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.Sorting
{
    using System.Linq;

    using RCWebViewDBLibrary.Components.Audit_Log;
    using RCWebViewDBLibrary.Models;

    using System.Text.RegularExpressions;

    public partial class SortOrder : IAuditFilterProvider
    {
        /// <summary>
        /// The match is not anchored, so any string holding _, + or - followed by at least one
        /// character passes. The constructor then looks only at the very first character: "-time"
        /// gives a descending sort on "time", while "+time" or "_time" gives an ascending one.
        /// </summary>
        private const string ExpressionPattern = @"[_+-](.+)";

        /// <summary>
        /// True only for a leading "-"; stays false for the other prefixes and when the expression
        /// does not match.
        /// </summary>
        private readonly bool descending;

        /// <summary>
        /// Lower-cased name with its one-character prefix removed; stays null when the expression
        /// does not match, so ApplyFilter falls through every case.
        /// </summary>
        private readonly string sortProperty;

        /// <summary>
        /// The default empty string fails the pattern and yields a provider that leaves the order
        /// unchanged; a null expression makes Regex.Match throw ArgumentNullException.
        /// </summary>
        internal SortOrder(string expression = "")
        {
            if (Regex.Match(expression, ExpressionPattern).Success)
            {
                descending = IsDescendingOrder(expression);

                // ToLower makes property names case-insensitive, so "-Time" and "-time" both
                // select the "time" case.
                sortProperty = ParseSortProptery(expression).ToLower();
            }

        }

        /// <summary>
        /// Returns the query reordered for the parsed property, or the same query when the property
        /// is null or not one of the listed cases.
        /// </summary>
        public IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries)
        {
            switch (sortProperty)
            {
                case "action":
                    // Loads every entry into memory so the ordering below runs through LINQ to
                    // Objects, where the key selector can call IndexOf on a local list.
                    logEntries = logEntries.ToList().AsQueryable();
                    // The order of actions comes from this list's positions, not from the numeric
                    // reference values.
                    var orderedReferences = new ActionReferenceMap().OrderedReferences();

                    logEntries = descending ? SortByActionDescending(logEntries, orderedReferences) :
                                              SortByAction(logEntries, orderedReferences);
                    break;

                case "details":
                    // Same in-memory step as for actions, before sorting with a fresh details
                    // reference map.
                    logEntries = logEntries.ToList().AsQueryable();
                    var detailsReferenceMap = new DetailsReferenceMap();

                    logEntries = descending ? SortByDetailsDescending(logEntries, detailsReferenceMap) :
                                              SortByDetails(logEntries, detailsReferenceMap);
                    break;

                case "ipaddress":
                    logEntries = descending ? SortByIPAddressDescending(logEntries) :
                                              SortByIPAddress(logEntries);
                    break;

                case "pointname":
                    logEntries = descending ? SortByPointNameDescending(logEntries) :
                                              SortByPointName(logEntries);
                    break;

                case "reason":
                    logEntries = descending ? SortByReasonDescending(logEntries) :
                                              SortByReason(logEntries);
                    break;

                case "time":
                    logEntries = descending ? SortByTimeDescending(logEntries) :
                                              SortByTime(logEntries);
                    break;

                case "userlc":
                    logEntries = descending ? SortByUserNameDescending(logEntries) :
                                              SortByUserName(logEntries);
                    break;

                case "system":
                    logEntries = descending ? SortBySystemNameDescending(logEntries) :
                                              SortBySystemName(logEntries);
                    break;

                case "approvaluser":
                    logEntries = descending ? SortByApprovalUserDescending(logEntries) :
                                              SortByApprovalUser(logEntries);
                    break;
            }

            return logEntries;
        }

        /// <summary>
        /// Remove(1) keeps only the first character; "-" means descending, while "+" or "_" means
        /// ascending.
        /// </summary>
        private bool IsDescendingOrder(string expression)
        {
            return expression.Remove(1).Equals("-");
        }

        /// <summary>
        /// Drops exactly one leading character; a successful match means the string has at least
        /// two characters, so something is always left.
        /// </summary>
        private string ParseSortProptery(string expression)
        {
            return expression.Substring(1);
        }

        /// <summary>
        /// Ranks each entry by the position of its ActionReference in orderedReferences, and a
        /// reference missing from the list gets -1 and sorts first. With list [5, 2, 9] and entries
        /// referencing 9, 5 and 7, the keys are 2, 0 and -1, so the order is 7, 5, 9.
        /// </summary>
        private IQueryable<AuditLogEvent> SortByAction(IQueryable<AuditLogEvent> logEntries, System.Collections.Generic.IList<int> orderedReferences)
        {
            return logEntries.OrderBy(logEntry => orderedReferences.IndexOf(logEntry.ActionReference)).ThenBy(logEntry => logEntry.TimeStamp);
        }

        /// <summary>
        /// Reverses only the rank, so unlisted references (-1) come last while ties still run
        /// oldest first.
        /// </summary>
        private IQueryable<AuditLogEvent> SortByActionDescending(IQueryable<AuditLogEvent> logEntries, System.Collections.Generic.IList<int> orderedReferences)
        {
            return logEntries.OrderByDescending(logEntry => orderedReferences.IndexOf(logEntry.ActionReference)).ThenBy(logEntry => logEntry.TimeStamp);
        }

        /// <summary>
        /// Entries with an ApprovalUser value lead: false sorts before true, so descending on
        /// HasValue puts them first. They are then ordered by approval user name, with an empty
        /// string when the AuditLogApprovalUser navigation is null, and finally by time.
        /// </summary>
        private IQueryable<AuditLogEvent> SortByApprovalUser(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries
                .Select(logEntry => new
                {
                    logEntry,
                    name = logEntry.AuditLogApprovalUser != null ? logEntry.AuditLogApprovalUser.UserName : string.Empty
                })
                .OrderByDescending(arg => arg.logEntry.ApprovalUser.HasValue)
                .ThenBy(arg => arg.name)
                .ThenBy(arg => arg.logEntry.TimeStamp)
                .Select(arg => arg.logEntry);
        }

        /// <summary>
        /// Mirror of SortByApprovalUser: entries without an ApprovalUser value come first and names
        /// run in reverse, while the TimeStamp tie-break stays ascending.
        /// </summary>
        private IQueryable<AuditLogEvent> SortByApprovalUserDescending(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries
                .Select(logEntry => new
                {
                    logEntry,
                    name = logEntry.AuditLogApprovalUser != null ? logEntry.AuditLogApprovalUser.UserName : string.Empty
                })
                .OrderBy(arg => arg.logEntry.ApprovalUser.HasValue)
                .ThenByDescending(arg => arg.name)
                .ThenBy(arg => arg.logEntry.TimeStamp)
                .Select(arg => arg.logEntry);
        }

        /// <summary>
        /// Equal addresses are ordered oldest first.
        /// </summary>
        private IQueryable<AuditLogEvent> SortByIPAddress(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries.OrderBy(logEntry => logEntry.IPAddress).ThenBy(logEntry => logEntry.TimeStamp);
        }

        private IQueryable<AuditLogEvent> SortByIPAddressDescending(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries.OrderByDescending(logEntry => logEntry.IPAddress).ThenBy(logEntry => logEntry.TimeStamp);
        }

        private IQueryable<AuditLogEvent> SortByPointName(IQueryable<AuditLogEvent> logEntries)
        {
            // Sorts on the Name of the entry's AuditLogMnemonic, then by time.
            return logEntries.OrderBy(logEntry => logEntry.AuditLogMnemonic.Name).ThenBy(logEntry => logEntry.TimeStamp);
        }

        private IQueryable<AuditLogEvent> SortByPointNameDescending(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries.OrderByDescending(logEntry => logEntry.AuditLogMnemonic.Name).ThenBy(logEntry => logEntry.TimeStamp);
        }

        private IQueryable<AuditLogEvent> SortByReason(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries.OrderBy(logEntry => logEntry.Reason).ThenBy(logEntry => logEntry.TimeStamp);
        }

        private IQueryable<AuditLogEvent> SortByReasonDescending(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries.OrderByDescending(logEntry => logEntry.Reason).ThenBy(logEntry => logEntry.TimeStamp);
        }

        /// <summary>
        /// Entries whose mnemonic has a SystemId come first, ordered by system name and then by
        /// time. An empty string stands in for the name when AuditLogSystem is null.
        /// </summary>
        private IQueryable<AuditLogEvent> SortBySystemName(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries
                .Select(logEntry => new
                {
                    logEntry,
                    name = logEntry.AuditLogMnemonic.AuditLogSystem != null ? logEntry.AuditLogMnemonic.AuditLogSystem.SystemName : string.Empty
                })
                .OrderByDescending(arg => arg.logEntry.AuditLogMnemonic.SystemId.HasValue)
                .ThenBy(arg => arg.name)
                .ThenBy(arg => arg.logEntry.TimeStamp)
                .Select(arg => arg.logEntry);
        }

        /// <summary>
        /// Puts entries whose mnemonic lacks a SystemId first and reverses the names; the time
        /// tie-break stays ascending.
        /// </summary>
        private IQueryable<AuditLogEvent> SortBySystemNameDescending(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries
                .Select(logEntry => new
                {
                    logEntry,
                    name = logEntry.AuditLogMnemonic.AuditLogSystem != null ? logEntry.AuditLogMnemonic.AuditLogSystem.SystemName : string.Empty
                })
                .OrderBy(arg => arg.logEntry.AuditLogMnemonic.SystemId.HasValue)
                .ThenByDescending(arg => arg.name)
                .ThenBy(arg => arg.logEntry.TimeStamp)
                .Select(arg => arg.logEntry);
        }

        /// <summary>
        /// There is no secondary key, so entries with equal TimeStamp have no defined relative
        /// order here.
        /// </summary>
        private IQueryable<AuditLogEvent> SortByTime(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries.OrderBy(logEntry => logEntry.TimeStamp);
        }

        private IQueryable<AuditLogEvent> SortByTimeDescending(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries.OrderByDescending(logEntry => logEntry.TimeStamp);
        }

        /// <summary>
        /// Entries with a UserId come first, ordered by user name and then by time. An empty name
        /// stands in when the AuditLogUser navigation is null.
        /// </summary>
        private IQueryable<AuditLogEvent> SortByUserName(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries
                .Select(logEntry => new
                {
                    logEntry,
                    name = logEntry.AuditLogUser != null ? logEntry.AuditLogUser.UserName : string.Empty
                })
                .OrderByDescending(arg => arg.logEntry.UserId.HasValue)
                .ThenBy(arg => arg.name)
                .ThenBy(arg => arg.logEntry.TimeStamp)
                .Select(arg => arg.logEntry);
        }

        /// <summary>
        /// Entries without a UserId come first, then user names in reverse, with ties still oldest
        /// first.
        /// </summary>
        private IQueryable<AuditLogEvent> SortByUserNameDescending(IQueryable<AuditLogEvent> logEntries)
        {
            return logEntries
                .Select(logEntry => new
                {
                    logEntry,
                    name = logEntry.AuditLogUser != null ? logEntry.AuditLogUser.UserName : string.Empty
                })
                .OrderBy(arg => arg.logEntry.UserId.HasValue)
                .ThenByDescending(arg => arg.name)
                .ThenBy(arg => arg.logEntry.TimeStamp)
                .Select(arg => arg.logEntry);
        }
    }
}
