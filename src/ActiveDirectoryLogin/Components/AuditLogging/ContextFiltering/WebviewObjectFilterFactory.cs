/*
 * Builds one composite filter out of webview object names written as "#" plus a type and an
 * optional instance number. The private constructor parses each name and stores a child filter in
 * a concurrent bag. Names with a number get a single-object filter, chosen by the type. Names
 * without a number get an all-instances filter. ApplyFilter runs every child in turn and joins
 * their id lists. Instances are created through CreateFilter.
 */
using RCWebViewDBLibrary.Database_Accessors;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering
{
    internal class WebviewObjectFilterFactory : IAuditMnenomicFilterProvider
    {
        /// <summary>
        /// Letters and underscores form the type, and trailing digits form the instance. For
        /// example, "#EnterpriseSchedule12" splits into type "EnterpriseSchedule" and instance
        /// "12", while "#PRP" has no instance.
        /// </summary>
        private static readonly Regex ObjectRegex = new Regex(@"^#(?<ObjectType>[a-z_]+)(?<InstanceNumber>\d+)?$", RegexOptions.IgnoreCase);
        private readonly IDatabaseAccessor databaseAccessor;
        private readonly ConcurrentBag<IAuditMnenomicFilterProvider> filterObjects = new ConcurrentBag<IAuditMnenomicFilterProvider>();
        private readonly int siteId;
        private readonly int userId;

        private WebviewObjectFilterFactory(
            IDatabaseAccessor databaseAccessor,
            int siteId,
            int userId,
            ConcurrentBag<ObjectFilterItem> filters)
        {
            this.databaseAccessor = databaseAccessor;
            this.userId = userId;
            this.siteId = siteId;

            
            foreach (var item in filters)
            {
                var webViewObjectMatches = ObjectRegex.Match(item.ObjectName);
                // A name that does not fit the pattern gives an empty type and no instance, so it
                // goes to the all-instances branch with an empty type.
                var parsedObjectType = webViewObjectMatches.Groups["ObjectType"].Value;

                if (webViewObjectMatches.Groups["InstanceNumber"].Success)
                {
                    filterObjects.Add(CreateSingleObjectFilter(webViewObjectMatches, parsedObjectType, item));
                }
                else
                {
                    filterObjects.Add(CreateAllInstanceObjectFilter(webViewObjectMatches, parsedObjectType, item));
                }
            }
        }

        /// <summary>
        /// The child results are joined without removing duplicates, and the bag gives no fixed
        /// order.
        /// </summary>
        public List<int> ApplyFilter()
        {
            var filterMatches = new List<int>();
            foreach (var item in filterObjects)
            {
                filterMatches.AddRange(item.ApplyFilter());
            }

            return filterMatches;
        }

        internal static IAuditMnenomicFilterProvider CreateFilter(
            IDatabaseAccessor databaseAccessor,
            int siteId,
            int userId,
            KeyValuePair<int, ConcurrentBag<ObjectFilterItem>> filterParameters) => new WebviewObjectFilterFactory(databaseAccessor, siteId, userId, filterParameters.Value);

        internal static bool IsWebviewObjectFilter(string mnemonic) => ObjectRegex.IsMatch(mnemonic);

        private IAuditMnenomicFilterProvider CreateAllInstanceObjectFilter(Match webViewObjectMatchResult, string parsedObjectType, ObjectFilterItem filterItem)
        {
            IAuditMnenomicFilterProvider filterObject;
            // This comparison and the one for "PRP" are case-sensitive, so "#prp" reaches the
            // generic all-instances filter.
            if (webViewObjectMatchResult.Groups["ObjectType"].Value == "EnterpriseSchedule")
            {
                filterObject = new AllEnterpriseScheduleFilterItem(databaseAccessor, siteId, userId);
            }
            else if (parsedObjectType == "PRP")
            {
                // A null system id becomes 0.
                filterObject = new AllPointReportsFilterItem(databaseAccessor, filterItem.SystemId.GetValueOrDefault());
            }
            else
            {
                filterObject = new AllInstancesWebviewObjectFilterItem(databaseAccessor, siteId, parsedObjectType);
            }

            return filterObject;
        }

        private IAuditMnenomicFilterProvider CreateSingleObjectFilter(Match webViewObjectMatchResult, string parsedObjectType, ObjectFilterItem filterItem)
        {
            IAuditMnenomicFilterProvider filterObject;

            // If the digit string is too large for an int, TryParse fails and the instance stays
            // 0.
            int.TryParse(webViewObjectMatchResult.Groups["InstanceNumber"].Value, out var selectedObjectInstance);

            // The EnterpriseSchedule and NavigationGroup comparisons are case-sensitive, while
            // PRP, SYSTEM and AHACREPORT are compared in upper case. So "#enterpriseschedule3"
            // reaches the last branch, but "#prp3" reaches the PRP branch.
            if (webViewObjectMatchResult.Groups["ObjectType"].Value == "EnterpriseSchedule")
            {
                filterObject = new EnterpriseScheduleFilterItem(databaseAccessor, selectedObjectInstance, siteId, userId);
            }
            else if (webViewObjectMatchResult.Groups["ObjectType"].Value == "NavigationGroup")
            {
                filterObject = new NavigationGroupFilterItem(databaseAccessor, selectedObjectInstance, siteId, userId);
            }
            else if (parsedObjectType.ToUpper() == "PRP")
            {
                filterObject = new PointReportFilterItem(databaseAccessor, filterItem.SystemId.GetValueOrDefault(), parsedObjectType, selectedObjectInstance.ToString());
            }
            else if (parsedObjectType.ToUpper() == "SYSTEM")
            {
                filterObject = new SystemFilterItem(databaseAccessor, siteId, parsedObjectType, selectedObjectInstance);
            }
            //AHAC Report
            else if (parsedObjectType.ToUpper() == "AHACREPORT")
            {
                // The enterprise schedule item is built without a schedule id and is passed to the
                // report filter together with the report instance.
                var enterpriseObject = new EnterpriseScheduleFilterItem(databaseAccessor, siteId, userId);
                filterObject = new AfterHoursReportFilterItem(databaseAccessor, enterpriseObject, selectedObjectInstance);
            }
            else
            {
                // Any other type becomes a generic single-object filter, with the instance passed
                // as a string.
                filterObject = new WebviewObjectFilterItem(databaseAccessor, siteId, parsedObjectType, selectedObjectInstance.ToString());
            }

            return filterObject;
        }
    }
}
