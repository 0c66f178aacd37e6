/*
 * Loads every role of the site into memory, then sorts, filters and pages them with LINQ to
 * Objects, wrapping each row of the page together with the alarm systems array given to the
 * constructor. An End of -1 is widened to the site's role count so one page covers all roles. Num
 * ends up as the number of roles passing the filters, not the page size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Models
{
    public class RoleQueryForAlarmRecipient :RoleQuery<RoleIdPairingAlarmRecipient>
    {
        /// <summary>
        /// Passed unchanged into each RoleIdPairingAlarmRecipient that GetRoles builds.
        /// </summary>
        int[] alarmSystemsAssigned;
        public RoleQueryForAlarmRecipient(int siteId, int[] alarmSystemsAssigned, int start = 0, int end = 0, string sortCriteria = "", string filter = "")
            : base(siteId, start, end, sortCriteria, filter)
        {
            this.alarmSystemsAssigned = alarmSystemsAssigned;
        }
        public override List<RoleIdPairingAlarmRecipient> GetRoles()
        {
            List<RoleIdPairingAlarmRecipient> roleList = new List<RoleIdPairingAlarmRecipient>();
            IList<Role> allRoles = null;
            using (var databaseAccessProvider = new DatabaseAccessProvider())
            {
                using (IDatabaseAccessor databaseAccessor = databaseAccessProvider.Get())
                {
                    AdminConfigDataContext db = databaseAccessor.Database;
                    // Tracking is turned off because the roles are only read, so LINQ to SQL does
                    // not keep them for change submission.
                    db.ObjectTrackingEnabled = false;
                    allRoles = db.Roles.Where(role => role.SiteId == SiteId).ToList<Role>();
                    if(allRoles != null)
                    {
                        IQueryable<Role> query = allRoles.AsQueryable<Role>();
                        if (this.End == -1)
                        {
                            this.End = allRoles.Count;
                        }
                        if (this.UseDesc)
                            this.SortOrder.ForEach((f) => query = query.OrderByDescending(f));
                        else
                            this.SortOrder.ForEach((f) => query = query.OrderBy(f));
                        this.Predicates.ForEach((f) => query = query.Where(f));

                        // Start and End are inclusive: Start 10 and End 19 take the eleventh
                        // through twentieth filtered roles, ten in all.
                        IQueryable<Role> queryResultsAfterPredicatesAndSorting = query.Skip(this.Start).Take((this.End - this.Start) + 1);

                        roleList = queryResultsAfterPredicatesAndSorting.Select(role => new RoleIdPairingAlarmRecipient(role, alarmSystemsAssigned)).ToList();
                        
                        this.Num = query.Count();
                    }
                }
            }
            
            return roleList;
        }
    }
}
