using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Torrinor.CrossCuttingUtilities.AlphanumComparator;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace ActiveDirectoryLogin.Models
{
    /// <summary>
    /// Query over a site's roles; the type argument is the row type built from each Role, so it
    /// needs a public constructor taking a single Role.
    /// </summary>
    public class RoleQuery<T> : BaseUserQuery<Role>
    {
        public RoleQuery(int siteId, int start = 0, int end = 0, string sortCriteria = "", string filter = "")
            : base(siteId, start, end, sortCriteria, filter)
        {
        }

        /// <summary>
        /// Each expression is applied as a separate Where, so a role must satisfy every predicate
        /// added here.
        /// </summary>
        public List<Expression<System.Func<Role, bool>>> Predicates { get; set; }

        /// <summary>
        /// Keys are applied one after another with OrderBy, so the last key added ends up as the
        /// primary sort.
        /// </summary>
        public List<Expression<System.Func<Role, string>>> SortOrder { get; set; }

        /// <summary>
        /// Used to retrieve the desired roles in the db that meet the criteria of the different predicates specified in the Predicates list.
        /// </summary>
        /// <returns>The roles.</returns>
        public virtual List<T> GetRoles()
        {
            // Returned as an empty list when nothing matches.
            var roles = new List<T>();

            // Dispose the database connection with a using clause
            using (var db = new DatabaseAccessProvider().Get().Database)
            {
                // It can help speed up query performance if you turn off the ObjectTrackingEnabled parameter during data retrieval
                db.ObjectTrackingEnabled = false;

                // Limit the Roleser query to only Roles assigned to the correct SiteId
                // This must be in it's own statement so the ToList operates only on the 
                // filtered values returned by the where
                // Convert returned values to enumerable list to aid with speeding up any further queries in the chain
                IQueryable<Role> roleQuery = (from role in db.Roles
                                              where role.SiteId == this.SiteId
                                              select role).ToList().AsQueryable(); ;


                // Apply each predicate of the Predicates list as a where clause
                if (roleQuery != null)
                {

                    // Runs in memory against the already loaded site roles, so the predicates are
                    // plain delegates here and the null checks inside them matter.
                    Predicates.ForEach(f => roleQuery = roleQuery.Where(f));

                    // Order by each value in order
                    if (UseDesc)
                    {
                        // Each call replaces the previous ordering rather than adding a ThenBy,
                        // and AlphanumComparator sorts digit runs by value, so "Role 2" comes
                        // before "Role 10".
                        SortOrder.ForEach(f => roleQuery = roleQuery.OrderByDescending(f,
                                                           new AlphanumComparator()));
                    }
                    else
                    {
                        SortOrder.ForEach(f => roleQuery = roleQuery.OrderBy(f,
                                                           new AlphanumComparator()));
                    }

                    // Update the Num property of the parent class (BaseUserQuery) to reflect the 
                    // number of records returned by the query.
                    this.Num = roleQuery.Count();

                    // Adjust the End value if end is initialized to -1, default, to be the length of 
                    // the query.
                    if (this.End == -1)
                    {
                        // With End at -1 on 5 matches, End becomes 5 and Take(5 - Start + 1) asks
                        // for one more than remain, which Take tolerates.
                        this.End = roleQuery.Count();
                    }

                    // Filter the query for the Start and End ranges passed (End is inclusive)

                    roleQuery = roleQuery.Skip(this.Start).Take((this.End - this.Start + 1));

                    // Use a lambda expression to retrieve the resulting query properties into the
                    // newly instantiated T variable in the roles list

                    roles = roleQuery.Select(role => (T)System.Activator.CreateInstance(typeof(T), role)).ToList();
                }
            }

            // The list is fully built before the context is disposed, so callers never touch the
            // closed connection.
            return roles;
        }

        /// <summary>
        /// Adds the systems filter built by the base class; a null body leaves the predicates
        /// unchanged.
        /// </summary>
        protected override void AddSystemsAssignedPredicate(Expression body, ParameterExpression param)
        {

            if (body != null)
            {
                this.Predicates.Add(Expression.Lambda<System.Func<Role, bool>>(body, param));

                // Assuming this was called, we only want the roles with the ones that deal with the alarms
                if (this.FilterSystemsAssigned && !this.FilterByAllSystems)
                {
                    // Unless all systems are being matched, roles with no systems assigned are
                    // also dropped.
                    this.Predicates.Add(p => p.SystemsAssigned.Count() > 0);
                }
            }

        }

        protected override void GetSearchCriteria(Match searchMatch)
        {
            // Group 1 is the field name and group 2 the text to find; an unknown field name adds
            // no predicate.
            string valueToFind = searchMatch.Groups[2].Value;

            switch (searchMatch.Groups[1].Value.ToLower())
            {
                case "*":
                    //Generic search term, operate search across all role attributes
                    UseWildCardSearch(valueToFind);
                    break;
                case "name":
                    // A null field never matches, and matching ignores case by comparing
                    // upper-cased text.
                    Predicates.Add(p => p.Name != null ? p.Name.ToUpper().Contains(valueToFind.ToUpper()) == true : false);
                    break;
                case "treename":
                    Predicates.Add(p => p.TreeName != null ? p.TreeName.ToUpper().Contains(valueToFind.ToUpper()) == true : false);
                    break;
                case "reporttemplatename":
                    Predicates.Add(p => p.AfterHoursReportTemplate != null ? p.AfterHoursReportTemplate.ToUpper().Contains(valueToFind.ToUpper()) == true : false);
                    break;
                case "homegroup":
                    Predicates.Add(p => p.HomeGroup != null ? p.HomeGroup.ToUpper().Contains(valueToFind.ToUpper()) == true : false);
                    break;
                case "mycontrolgroup":
                    Predicates.Add(p => p.MyControlGroup != null ? p.MyControlGroup.ToUpper().Contains(valueToFind.ToUpper()) == true : false);
                    break;
            }
        }

        protected override void GetSortCriteria(Match sortMatch)
        {
            // Here the field name is in group 2; unknown names add no sort key.
            switch (sortMatch.Groups[2].Value.ToLower())
            {
                case "name":
                    SortOrder.Add(m => m.Name);
                    break;
                case "treename":
                    SortOrder.Add(m => m.TreeName);
                    break;
                case "reporttemplatename":
                    SortOrder.Add(m => m.AfterHoursReportTemplate);
                    break;
                case "homegroup":
                    SortOrder.Add(m => m.HomeGroup);
                    break;
                case "mycontrolgroup":
                    SortOrder.Add(m => m.MyControlGroup);
                    break;
            }
        }

        protected override void GetSystemAssignedCriteria(int[] systems)
        {
            var param = Expression.Parameter(typeof(Role), "p");
            // Names the property by string, so renaming SystemsAssignedArray on Role breaks this
            // only at run time.
            var body = Expression.Property(param, "SystemsAssignedArray");
            BuildSystemAssignedPredicate(systems, body, param);

        }

        protected override void InitPredicates()
        {
            Predicates = new List<Expression<System.Func<Role, bool>>>();
        }

        protected override void InitSortOrder()
        {
            SortOrder = new List<Expression<System.Func<Role, string>>>();
        }

        private void UseWildCardSearch(string valueToFind)
        {
            // Matches when the text appears in any one of the five fields.
            Predicates.Add(p => (p.Name != null ? p.Name.ToUpper().Contains(valueToFind.ToUpper()) == true : false) ||
                                 (p.TreeName != null ? p.TreeName.ToUpper().Contains(valueToFind.ToUpper()) == true : false) ||
                                 (p.AfterHoursReportTemplate != null ? p.AfterHoursReportTemplate.ToUpper().Contains(valueToFind.ToUpper()) == true : false) ||
                                 (p.HomeGroup != null ? p.HomeGroup.ToUpper().Contains(valueToFind.ToUpper()) == true : false) ||
                                 (p.MyControlGroup != null ? p.MyControlGroup.ToUpper().Contains(valueToFind.ToUpper()) == true : false));
        }
    }
}
