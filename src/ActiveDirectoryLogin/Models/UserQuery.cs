/*
 * Builds a filtered, sorted and paged list of a site's users. The criteria overrides turn regex
 * matches into predicates in Predicates and key selectors in SortOrder, or set OrderByDate.
 * GetUsers then loads the site's user list from the database, applies every predicate, orders the
 * result, pages it between Start and End, and wraps each UserListItem in a new T. InitPredicates
 * and InitSortOrder must create both lists before criteria are added or GetUsers runs, otherwise
 * the Add and ForEach calls throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Torrinor.CrossCuttingUtilities.AlphanumComparator;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Database_Accessors.Site_Users;
using RCWebViewDBLibrary.Models;
using UserListItem = RCWebViewDBLibrary.Models.UserListItem;

namespace ActiveDirectoryLogin.Models
{
    public class UserQuery<T> : BaseUserQuery<Users>
    {
        public UserQuery(int siteId, int start = 0, int end = 0, string sortCriteria = "", string filter = "")
            : base(siteId, start, end, sortCriteria, filter)
        {
        }
        /// <summary>
        /// Each entry becomes its own Where call in GetUsers, so an item must pass all of them.
        /// </summary>
        public List<Expression<Func<UserListItem, bool>>> Predicates { get; set; }
        public List<Expression<Func<UserListItem, string>>> SortOrder { get; set; }

        /// <summary>
        /// The query runs in ToList inside the using block, so the accessor is disposed only after
        /// the rows are read. As side effects, Num is set and End may be rewritten.
        /// </summary>
        public virtual List<T> GetUsers(bool noPublic)
        {
            List<T> users = new List<T>();

            using (IDatabaseAccessor dBase = new DatabaseAccessProvider().Get())
            {
                ISiteUsers siteUsers = new SiteUsers(dBase, SiteId);
                IQueryable<UserListItem> userItems = siteUsers.GetUserList().AsQueryable();

                if (userItems != null)
                {
                    if (noPublic)
                    {
                        userItems = userItems.Where(user => !user.UserId.Equals("public", StringComparison.InvariantCultureIgnoreCase));
                    }

                    // Chaining Where once per predicate ANDs them; an empty list leaves every user
                    // in.
                    Predicates.ForEach(f => userItems = userItems.Where(f));

                    if (UseDesc)
                    {
                        // Each OrderBy call starts a fresh ordering instead of using ThenBy. The
                        // key added last decides the primary order, and when OrderByDate is set
                        // the last-login ordering applied after it decides instead.
                        SortOrder.ForEach(f => userItems = userItems.OrderByDescending(f, new AlphanumComparator()));

                        if (OrderByDate)
                        {
                            userItems = userItems.OrderByDescending(num => num, new LastLoginTimeComparer());
                        }
                    }
                    else
                    {
                        SortOrder.ForEach(f => userItems = userItems.OrderBy(f, new AlphanumComparator()));

                        if (OrderByDate)
                        {
                            userItems = userItems.OrderBy(num => num, new LastLoginTimeComparer());
                        }
                    }

                    // Num holds the count after filtering but before paging.
                    Num = userItems.Count();
                    End = End == -1 ? Num : End;
                    // End is an inclusive index: Start 0 and End 9 take 10 users. End -1 has
                    // become Num, which takes everything from Start on.
                    userItems = userItems.Skip(Start).Take(End - Start + 1);

                    // T needs a public constructor taking a single UserListItem, or
                    // Activator.CreateInstance throws.
                    users = userItems.Select(item => (T)Activator.CreateInstance(typeof(T), new object[] { item })).ToList();
                }
            }

            return users;
        }
        #region Protected method
        /// <summary>
        /// When the caller supplies a filter body over assigned systems, UserId Admin is ORed in so
        /// that user passes it too; a null body adds nothing.
        /// </summary>
        protected override void AddSystemsAssignedPredicate(Expression body, ParameterExpression param)
        {
            if (body != null)
            {
                // Create the expression for assigned systems if body exist
                var left = Expression.Property(param, "UserId");
                // Expression.Equal on strings uses string equality, so only the exact,
                // case-sensitive id Admin matches.
                var right = Expression.Constant("Admin", typeof(string));
                var expr1 = Expression.Equal(left, right);
                body = Expression.OrElse(body, expr1);
                // Create the right predicate(add to list)
                Predicates.Add(Expression.Lambda<Func<UserListItem, bool>>(body, param));

                // Just grab all users with assigned systems, no need to filter by all systems.
                if(FilterSystemsAssigned && !FilterByAllSystems)
                {
                    // This is a separate entry, so it is ANDed with the predicate above: users
                    // must also have at least one assigned system.
                    Predicates.Add(p => p.SystemsAssigned.Count() > 0);
                }
            }
        }
        /// <summary>
        /// Group 1 names the field, compared case-insensitively, and group 2 is the text to find. A
        /// field name not listed adds no filter.
        /// </summary>
        protected override void GetSearchCriteria(Match searchMatch)
        {
            string valueToFind = searchMatch.Groups[2].Value;

            switch (searchMatch.Groups[1].Value.ToLower())
            {
                case "*":
                    UseWildCardSearch(valueToFind);
                    break;
                case "name":
                    // A null field fails the match; otherwise both sides are upper-cased so the
                    // substring test ignores case. The other text fields follow the same pattern.
                    Predicates.Add(p => p.Name != null ? p.Name.ToUpper().Contains(valueToFind.ToUpper()) == true : false);
                    break;
                case "treename":
                    Predicates.Add(p => p.TreeName != null ? p.TreeName.ToUpper().Contains(valueToFind.ToUpper()) == true : false);
                    break;
                case "reporttemplatename":
                    Predicates.Add(p => p.ReportTemplateName != null ? p.ReportTemplateName.ToUpper().Contains(valueToFind.ToUpper()) == true : false);
                    break;
                case "homegroup":
                    Predicates.Add(p => p.HomeGroup != null ? p.HomeGroup.ToUpper().Contains(valueToFind.ToUpper()) == true : false);
                    break;
                case "mycontrolgroup":
                    Predicates.Add(p => p.MyControlGroup != null ? p.MyControlGroup.ToUpper().Contains(valueToFind.ToUpper()) == true : false);
                    break;
                case "userid":
                    Predicates.Add(p => p.UserId != null ? p.UserId.ToUpper().Contains(valueToFind.ToUpper()) == true : false);
                    break;
                case "lastlogin":
                    UseLastLoginSearch(valueToFind);
                    break;
            }
        }
        /// <summary>
        /// Only group 2 is read here, lower-cased; names not listed add no key.
        /// </summary>
        protected override void GetSortCriteria(Match sortMatch)
        {
            string sortCriteria = sortMatch.Groups[2].Value.ToLower();

            switch (sortCriteria)
            {
                case "name":
                    SortOrder.Add(p => p.Name);
                    break;
                case "treename":
                    SortOrder.Add(p => p.TreeName);
                    break;
                case "reporttemplatename":
                    SortOrder.Add(p => p.ReportTemplateName);
                    break;
                case "homegroup":
                    SortOrder.Add(p => p.HomeGroup);
                    break;
                case "mycontrolgroup":
                    SortOrder.Add(p => p.MyControlGroup);
                    break;
                case "userid":
                    SortOrder.Add(p => p.UserId);
                    break;
                case "lastlogin":
                    // Last login is not a string key, so it sets OrderByDate and GetUsers sorts
                    // with LastLoginTimeComparer instead.
                    OrderByDate = true;
                    break;
            }

        }

        protected override void InitPredicates()
        {
            Predicates = new List<Expression<Func<UserListItem, bool>>>();
        }

        protected override void InitSortOrder()
        {
            SortOrder = new List<Expression<Func<UserListItem, string>>>();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The value must match the current culture's short date pattern, then space-dash-space,
        /// then its long time pattern, read with InvariantCulture; other text adds no filter.
        /// </summary>
        private void UseLastLoginSearch(string valueToFind)
        {
            DateTime dt;

            if (DateTime.TryParseExact(valueToFind, DateTimeFormatInfo.CurrentInfo.ShortDatePattern + " - " + DateTimeFormatInfo.CurrentInfo.LongTimePattern,
                CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt))
            {
                // Only the calendar day is compared, so the time part of the search value is
                // ignored.
                Predicates.Add(p => p.LastLogin != null ? p.LastLogin.Date.Equals(dt.Date) : false);
            }
        }

        private void UseWildCardSearch(string valueToFind)
        {
            bool isDate = true;
            string dateString = string.Empty;

            try
            {
                // DateTime.Parse uses the current culture; any failure lands in the catch and
                // leaves only the text fields searched.
                DateTime dateTime = DateTime.Parse(valueToFind);
                dateString = dateTime.ToShortDateString() + " - " + dateTime.ToLongTimeString();
            }
            catch (Exception)
            {
                isDate = false;
            }

            if (isDate)
            {
                // LastLogin is formatted the same way as dateString and compared exactly, so a
                // date match holds to the second. The raw text is still searched in the text
                // fields.
                Predicates.Add(p => (p.Name != null ? p.Name.ToUpper().Contains(valueToFind.ToUpper()) == true : false)
                    || (p.TreeName != null ? p.TreeName.ToUpper().Contains(valueToFind.ToUpper()) == true : false)
                    || (p.HomeGroup != null ? p.HomeGroup.ToUpper().Contains(valueToFind.ToUpper()) == true : false)
                    || (p.UserId != null ? p.UserId.ToUpper().Contains(valueToFind.ToUpper()) == true : false)
                    || (p.LastLogin != null ? (p.LastLogin.ToShortDateString() + " - " + p.LastLogin.ToLongTimeString()).Equals(dateString) : false));
            }
            else
            {
                // ReportTemplateName and MyControlGroup are not part of the wildcard search.
                Predicates.Add(p => (p.Name != null ? p.Name.ToUpper().Contains(valueToFind.ToUpper()) == true : false)
                    || (p.TreeName != null ? p.TreeName.ToUpper().Contains(valueToFind.ToUpper()) == true : false)
                    || (p.HomeGroup != null ? p.HomeGroup.ToUpper().Contains(valueToFind.ToUpper()) == true : false)
                    || (p.UserId != null ? p.UserId.ToUpper().Contains(valueToFind.ToUpper()) == true : false));
            }
        }
        #endregion
    }
}
