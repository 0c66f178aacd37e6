/*
 * Loads the alarm notification rules of one site, filters them by destination or assigned system,
 * and returns one page of them. GetFilterCriteria turns the JSON filter into expression
 * predicates, each joined by its own Where, so a rule must pass all of them. GetAlarmRules applies
 * these in memory after loading every rule of the site. Start and End bound an inclusive index
 * range, and Num receives the filtered count before paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.AlarmNotification;
using Torrinor.WebView.Core.Legacy;
using Newtonsoft.Json.Linq;
using Torrinor.BusinessDomains.Users;
using Torrinor.CrossCuttingUtilities.Extensions;

namespace ActiveDirectoryLogin.Models.QueryClasses
{
    public class AlarmRuleQuery : BaseFilterQuery<AlarmNotificationItem>
    {
        /// <summary>
        /// Created in InitPredicates rather than in the constructor, and filled by
        /// GetFilterCriteria.
        /// </summary>
        private List<Expression<Func<AlarmNotificationItem, bool>>> predicates;
        private readonly IUserInfoFactory userInfoFactory;

        public AlarmRuleQuery(IUserInfoFactory userInfoFactory, int siteId, int start = 0, int end = -1, string filter = "") 
        : base(siteId, start, end, filter)
        {
            this.userInfoFactory = userInfoFactory;
            //Do not add anything here
        }

        /// <summary>
        /// This code personifies the C++ agent's AlarmRuleTree::GetAlarmList() function.
        /// </summary>
        public List<AlarmNotificationItem> GetAlarmRules()
        {
            var ret = new List<AlarmNotificationItem>();

            try
            {
                IList<AlarmNotificationItem> itemResults = null;

                using (var db = new DatabaseAccessProvider().Get().Database)
                {
                    db.ObjectTrackingEnabled = false;
                    // The rules are materialized with ToList first, so the predicates run against
                    // objects instead of being translated to SQL.
                    itemResults = db.AlarmNotificationRules.Where(rule => rule.SiteId == SiteId)
                        .Select(rule => new AlarmNotificationItem(userInfoFactory, rule))
                        .ToList();


                    if (itemResults != null)
                    {
                        var query = itemResults.AsQueryable();

                        // End of -1 means no upper bound; Take then asks for one more row than
                        // exists, which Take tolerates.
                        if (End == -1)
                        {
                            End = itemResults.Count;
                        }

                        predicates.ForEach(f => { query = query.Where(f); });

                        // End is inclusive: Start 10 and End 19 give Take(10), which is rows 10
                        // through 19.
                        ret = query.Skip(Start).Take(End - Start + 1).ToList();
                        // Num counts every rule that passed the filters, not just the page.
                        this.Num = query.Count();
                    }
                }
            }

            catch (Exception ex)
            {
                // On failure the empty list is returned and Num keeps its earlier value.
                LegacyDataAccessor.InsertException(ex);
            }

            return ret;
        }

        protected override void GetFilterCriteria(string filter)
        {
            var jFilter = JObject.Parse(filter);

            // Example: the filter {"destinations": {...}, "systemsAssigned": {"id": 5}} adds two
            // predicates, and a rule must satisfy both.
            if (!jFilter["destinations"].IsNullOrEmpty())
            {
                var dest = jFilter["destinations"].ToObject<JObject>();
                var p = Expression.Parameter(typeof(AlarmNotificationItem), "p");
                var prop = Expression.Property(p, "Destinations");
                var method = typeof(List<AlarmDestination>).GetMethod("Contains",
                    BindingFlags.Public | BindingFlags.Instance, null, new Type[] { typeof(AlarmDestination) }, null);

                Expression body = null;

                // Builds p => p.Destinations.Contains(dest). The match depends on how
                // AlarmDestination defines equality, since List.Contains uses the default
                // comparer.
                var constant = Expression.Constant(new AlarmDestination(dest), typeof(AlarmDestination));
                var call = Expression.Call(prop, method, constant);

                if (body == null)
                {
                    body = call;
                }

                else
                {
                    body = Expression.OrElse(body, call);
                }

                if (body != null)
                {
                    predicates.Add(Expression.Lambda<Func<AlarmNotificationItem, bool>>(body, p));
                }
            }

            if (!jFilter["systemsAssigned"].IsNullOrEmpty())
            {
                var systemgroup = jFilter["systemsAssigned"].ToObject<JObject>();
                var p = Expression.Parameter(typeof(AlarmNotificationItem), "p");
                var prop = Expression.Property(p, "SystemsAssigned");
                var method = typeof(List<int>).GetMethod("Contains", BindingFlags.Public | BindingFlags.Instance, null,
                    new Type[] { typeof(int) }, null);

                Expression body = null;

                // This cast throws if "id" is missing or not numeric; the exception is not caught
                // in this method.
                var constant = Expression.Constant((int)systemgroup["id"], typeof(int));
                var call = Expression.Call(prop, method, constant);

                if (body == null)
                {
                    body = call;
                }

                else
                {
                    body = Expression.OrElse(body, call);
                }

                if (body != null)
                {
                    predicates.Add(Expression.Lambda<Func<AlarmNotificationItem, bool>>(body, p));
                }
            }
        }

        protected override void InitPredicates()
        {
            predicates = new List<Expression<Func<AlarmNotificationItem, bool>>>();
        }
    }
}
