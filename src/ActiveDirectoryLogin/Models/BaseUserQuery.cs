/*
 * Turns sort and filter strings into criteria for user-list queries, with derived classes
 * supplying the search, sort and predicate details. The constructor parses a sort(...) expression
 * and hands the match to the subclass, while GetFilterCriteria reads a JSON filter whose "search"
 * and "systemsAssigned" entries lead to the search overloads and to a systems-assigned expression
 * tree. That tree tests a UserListItem parameter named p and is handed to
 * AddSystemsAssignedPredicate. The flags set along the way record which kind of systems filter was
 * built.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using RCWebViewDBLibrary.Models;
using Torrinor.WebView.Core.Legacy;
using Torrinor.CrossCuttingUtilities.Extensions;

namespace ActiveDirectoryLogin.Models
{
    public abstract class BaseUserQuery<TTable> : BaseFilterQuery<TTable>
    {
        public BaseUserQuery(int siteId, int start, int end, string sortCriteria = "", string filter = "")
            : base(siteId, start, end, filter)
        {
            // InitSortOrder runs first, so a sort string that does not match still leaves the
            // subclass default order in place.
            InitSortOrder();
            OrderByDate = false;

            // Group 1 is a single whitespace, plus or minus sign and group 2 is the rest, so
            // "sort(-name)" gives "-" and "name". A successful match always has three groups.
            string sortPattern = @"sort\(([\s\+\-])(.+)\)";
            Match sortMatch = Regex.Match(sortCriteria, sortPattern);

            if (sortMatch.Success && sortMatch.Groups.Count == 3)
            {
                UseDesc = sortMatch.Groups[1].Value == "-";
                GetSortCriteria(sortMatch);
            }
        }

        protected bool FilterByAllSystems { get; set; }
        protected bool FilterSystemsAssigned { get; set; }
        protected bool OrderByDate { get; set; }
        protected bool UseDesc { get; set; }

        /// <summary>
        /// An empty array selects users assigned to none of the site's systems. Otherwise [3, 7]
        /// becomes list.Contains(3) || list.Contains(7).
        /// </summary>
        protected void BuildSystemAssignedPredicate(int[] systems, Expression assignedSystemdList, ParameterExpression param)
        {
            MethodInfo contains = typeof(List<int>).GetMethod("Contains", new[] { typeof(int) });
            Expression body = null;

            if (systems.Length == 0)
            {
                FilterByAllSystems = true;
                // The body is still null here, so GetAllSystemsSearch assigns its negated test to
                // it directly.
                GetAllSystemsSearch(assignedSystemdList, contains, ref body);
            }
            else
            {
                FilterSystemsAssigned = true;
                foreach (int systemId in systems)
                {
                    var id = Expression.Constant(systemId, typeof(int));
                    Expression call = Expression.Call(assignedSystemdList, contains, id);

                    if(body == null)
                    {
                        body = call;
                    }
                    else
                    {
                        body = Expression.OrElse(body, call);
                    }
                }
            }

            AddSystemsAssignedPredicate(body, param);
        }

        protected abstract void AddSystemsAssignedPredicate(Expression body, ParameterExpression param);

        protected override void GetFilterCriteria(string filter)
        {
            // JObject.Parse throws if the filter is not valid JSON. Missing or empty keys are
            // skipped.
            JObject userFilter = JObject.Parse(filter);

            if (!JsonExtensions.IsNullOrEmpty(userFilter["search"]))
            {
                GetSearchCriteria((userFilter["search"]).ToString());
            }

            if (!JsonExtensions.IsNullOrEmpty(userFilter["systemsAssigned"]))
            {
                GetSystemAssignedCriteria(userFilter["systemsAssigned"].ToObject<int[]>());
            }
        }

        protected abstract void GetSearchCriteria(Match searchMatch);
        protected abstract void GetSortCriteria(Match sortMatch);
        protected abstract void InitSortOrder();

        /// <summary>
        /// The parameter is typed as UserListItem whatever TTable is. SystemsAssigned is wrapped in
        /// a new List&lt;int&gt; so that List&lt;int&gt;.Contains can be called on it.
        /// </summary>
        protected virtual void GetSystemAssignedCriteria(int[] systems)
        {
            ParameterExpression param = Expression.Parameter(typeof(UserListItem), "p");
            MemberExpression systemsAssigned = Expression.Property(param, "SystemsAssigned");
            ConstructorInfo cons = typeof(List<int>).GetConstructor(new[] { typeof(int[]) });
            NewExpression assignedSystemdList = Expression.New(cons, new[] { systemsAssigned });

            BuildSystemAssignedPredicate(systems, assignedSystemdList, param);
        }

        /// <summary>
        /// The method is dynamic, so Expression.Call is bound at runtime. The result is true when
        /// the user's list contains none of the site's system ids.
        /// </summary>
        private void GetAllSystemsSearch(Expression systemsAssignedList, dynamic method, ref Expression body)
        {
            FilterByAllSystems = true;
            List<Systems> systems = LegacyDataAccessor.GetSystemList(LegacyDataAccessor.GetSitePath(SiteId));
            Expression allSystems = null;

            foreach (Systems sys in systems)
            {
                Expression id = Expression.Constant(sys.Id, typeof(int));
                dynamic call = Expression.Call(systemsAssignedList, method, id);

                if (allSystems == null)
                {
                    allSystems = call;
                }
                else
                {
                    allSystems = Expression.OrElse(allSystems, call);
                }
            }

            Expression notAssigned = Expression.Not(allSystems);
            if (body == null)
            {
                body = notAssigned;
                return;
            }
            body = Expression.OrElse(body, notAssigned);
        }

        private void GetSearchCriteria(string filter)
        {
            // "name=~smith~" yields group 1 "name" and group 2 "smith". A string that does not
            // match adds no search criteria.
            string searchPattern = @"(.+)\=\~+(.+)\~+";
            Match searchMatch = Regex.Match(filter, searchPattern);

            if (searchMatch.Success)
            {
                GetSearchCriteria(searchMatch);
            }
        }
    }
}
