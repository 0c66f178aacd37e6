using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace ActiveDirectoryLogin.Models
{
    /// <summary>
    /// This class overrides the default method for querying for users and replaces it for one that meets the criteria of the alarms.
    /// For alarm recipients, we want to demand that the user has access to all the systems that the alarm operates on.  
    /// </summary>
    public class UserQueryForAlarmRecipient : UserQuery<UserItemAlarmRecipient>
    {
        /// <summary>
        /// Systems the alarm acts on; passed to each returned item.
        /// </summary>
        private int[] alarmSystemsAssigned;

        public UserQueryForAlarmRecipient(int siteId, int[] alarmSystemsAssigned, int start = 0, int end = 0, string sortCriteria = "", string filter = "")
            : base(siteId, start, end, sortCriteria, filter)
        {
            this.alarmSystemsAssigned = alarmSystemsAssigned;
        }

        /// <summary>
        /// This method is used to retrieve the list of users associated with the incidying siteId.
        /// </summary>
        /// <param name="noPublic">If true, the user name "public" will not be included in the lists.</param>
        /// <returns>The matching list of users.</returns>
        public override List<UserItemAlarmRecipient> GetUsers(bool noPublic)
        {
            var users = new List<UserItemAlarmRecipient>();

            IList<Users> userDbEntries = null;

            using (var db = new DatabaseAccessProvider().Get().Database)
            {
                if (noPublic)
                {
                    // Users with no SiteId belong to every site and are included with the site's
                    // own users.
                    userDbEntries = db.GetTable<Users>().Where(user => user.SiteId == this.SiteId || user.SiteId == null).ToList();

                    // Excluded after loading, ignoring case, so "PUBLIC" is also removed.
                    userDbEntries = userDbEntries.Where(user => !user.UserID.Equals("public", 
                                                                                    StringComparison.InvariantCultureIgnoreCase)).ToList();
                }
                else
                {
                    userDbEntries = db.GetTable<Users>().Where(user => user.SiteId == this.SiteId || user.SiteId == null).ToList();
                }


                IList<UserListItem> userItems = new List<UserListItem>();

                // Items are built concurrently, so the lock keeps Add on the shared list from
                // corrupting it; the list order is then arbitrary until sorted below.
                Parallel.ForEach(userDbEntries, userEntry =>
                {
                    // Stamps site-wide users with this site before building their item.
                    userEntry.SiteId = this.SiteId;

                    var userItem = new UserListItem(userEntry, this.SiteId);
                    lock (userItems)
                    {
                        userItems.Add(userItem);
                    }
                });

                if (userDbEntries != null)
                {
                    var query = userItems.OrderBy(item => item.Id).AsQueryable();

                    if (End == -1)
                    {
                        // End is set from the count before filtering, so with -1 the page takes
                        // everything left after Start.
                        End = userDbEntries.Count;
                    }

                    if (UseDesc)
                    {
                        SortOrder.ForEach(f => query = query.OrderByDescending(f));
                        if (OrderByDate)
                        {
                            // Applied after the other keys, so last login time becomes the primary
                            // order.
                            query = query.OrderByDescending(num => num, new LastLoginTimeComparer());
                        }
                    }
                    else
                    {
                        SortOrder.ForEach(f => query = query.OrderBy(f));
                        if (OrderByDate)
                        {
                            query = query.OrderBy(num => num, new LastLoginTimeComparer());
                        }
                    }

                    // Predicates run after sorting; Where keeps the order already set.
                    Predicates.ForEach(f => query = query.Where(f));

                    List<Users> manitousers = new List<Users>();
                    foreach (var userItem in query)
                    {
                        // Maps each sorted, filtered item back to its Users row by Id, keeping the
                        // sorted order.
                        manitousers.Add(userDbEntries.FirstOrDefault(user => user.Id == userItem.Id));
                    }

                    users = manitousers.Skip(Start).Take(End - Start + 1).ToList()
                                        .Select(user => new UserItemAlarmRecipient(user, alarmSystemsAssigned)).ToList(); 

                    // Counts all matches before paging, so Num is the total for the pager, not the
                    // page size.
                    Num = query.Count();
                }
            }

            return users;
        }
    }
}
