/*
 * Turns navigation-tree filter requests into LINQ predicates over Descriptor rows and runs them as
 * a sorted, paged database query. A caller constructs the object with a paging window and site,
 * calls BuildPredicates with JSON strings of systems and object type names plus optional search
 * text, then calls GetFilteredObjects. BuildPredicates fills the shared Predicates list from
 * SystemsJSON and ObjectTypesJSON. QueryTreeObjects applies that list and records the total match
 * count in Num. GetFilteredObjects then drops some rows in memory and wraps the rest as
 * ObjectSelectionResult, logging failures through the database accessors rather than throwing
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;
using ActiveDirectoryLogin.Models.QueryClasses;
using Newtonsoft.Json.Linq;
using Torrinor.CrossCuttingUtilities.Extensions;
using Torrinor.WebView.Core.Legacy;
using RCWebViewDBLibrary.Components.Object_Selection.Views;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace ActiveDirectoryLogin.Models
{
    public class NavTreeObjects : BaseQuery
    {
        
        #region Variables

        /// <summary>
        /// Object type codes whose rows GetFilteredObjects keeps only when IsDescriptorThirdParty
        /// returns false; this list never removes rows of any other type.
        /// </summary>
        private readonly List<int> torrinorOnlyObjects = new List<int> {29, 40, 15};

        #endregion
        #region Methods

        public NavTreeObjects(int start, int end, int siteId) : base(siteId, start, end)
        {
            try
            {
                // Predicates must exist before BuildPredicates runs, because that method only
                // appends; a second BuildPredicates call adds to the existing filters instead of
                // replacing them.
                Predicates = new List<Expression<Func<Descriptor, bool>>>();

                SystemsJSON = null;
                ObjectTypesJSON = null;
            }
            catch (Exception ex)
            {
                LegacyDataAccessor.InsertException(ex);
            }
        }

        public JArray ObjectTypesJSON { get; set; }

        public List<Expression<Func<Descriptor, bool>>> Predicates { get; set; }

        public JArray SystemsJSON { get; set; }

        public virtual void BuildPredicates(string searchParam, 
                                            string systems, 
                                            string objectTypes, 
                                            bool bacnetOnly)
        {
            // When the site lookup finds a record, its Id replaces SiteId; otherwise the
            // constructor's value is kept and used for the default system list below.
            var site = LegacyDataAccessor.GetSite(SiteId);
            if(site != null)
            {
                SiteId = site.Id;
            }
            if(string.IsNullOrEmpty(systems))
            {
                // A null or empty systems string becomes an empty array, so the
                // default-to-all-systems branch handles it instead of JArray.Parse failing on
                // empty input.
                systems = "[]";
            }
            SystemsJSON = JArray.Parse(systems);
            // If no systems were passed in default to all systems in the site
            if(SystemsJSON.Count == 0)
            {
                var possibleSystems = LegacyDataAccessor.GetSystemList(SiteId);
                foreach (var system in possibleSystems)
                {
                    var systemJSON = new JObject
                    {
                        ["sysId"] = system.Id
                    };
                    SystemsJSON.Add(systemJSON);
                }
            }
            // The system filter and the object type filter become two separate lambdas; every
            // lambda in Predicates is later applied with its own Where, so they combine as AND.
            var p = Expression.Parameter(typeof(Descriptor), "p");
            Expression systemBody = null;
            BuildSystemPredicate(p, ref systemBody);

            // If no listed system resolves through GetSystem, the body stays null and no system
            // filter is added, so rows from any system can match.
            if (systemBody != null)
            {
                Predicates.Add(Expression.Lambda<Func<Descriptor, bool>>(systemBody, p));
            }
            if(!string.IsNullOrEmpty(objectTypes))
            {
                ObjectTypesJSON = JArray.Parse(objectTypes);
            }
            else
            {
                ObjectTypesJSON = new JArray();
            }
            // With no requested types the default category list is used; an unrecognised name maps
            // to no codes, so if every name is unrecognised no type filter is added at all.
            if(ObjectTypesJSON.Count == 0)
            {
                SetDefaultObjectSearch();
            }
            p = Expression.Parameter(typeof(Descriptor), "p");
            Expression objectBody = null;
            BuildObjectPredicate(p, bacnetOnly, ref objectBody);
            if (objectBody != null)
            {
                Predicates.Add(Expression.Lambda<Func<Descriptor, bool>>(objectBody, p));
            }
            if (!string.IsNullOrEmpty(searchParam))
            {
                // This is a case-insensitive substring match: search text "ahu" matches a
                // CombinedName of "Bldg AHU-1" because both sides are upper-cased.
                Predicates.Add((descriptor) => descriptor.CombinedName.ToUpper().Contains(searchParam.ToUpper()));
            }
        }
        
        public virtual List<ObjectSelectionResult> GetFilteredObjects()
        {
            var objects = new List<ObjectSelectionResult>();
            try
            {
                 // The query runs first, then PLINQ filters in memory. Rows with ObjectType 37
                 // (the code for "Equipment Views") are kept only when IsEquipmentView confirms
                 // the mnemonic for their system. Rows whose type is in torrinorOnlyObjects are
                 // kept only when they are not third-party. Without AsOrdered, PLINQ does not
                 // guarantee the query's sort order survives, and IsEquipmentView runs once per
                 // type 37 row across parallel threads.
                 objects = QueryTreeObjects()
                            .AsParallel()
                            .Where(descriptor =>
                                (descriptor.ObjectType != 37 ||
                                 IsEquipmentView((int)descriptor.SystemId, descriptor.Mne)) &&
                                (!torrinorOnlyObjects.Contains((int)descriptor.ObjectType) ||
                                 !descriptor.IsDescriptorThirdParty()))
                            .Select(obj => new ObjectSelectionResult(obj))
                            .ToList();
            }
            catch (Exception ex)
            {             
                // On any failure the error is logged, not rethrown, and the empty list created
                // above is returned.
                GeneralDBAccessor.InsertException(ex);
            }
            return objects;
        }

        /// <summary>
        /// ORs one ObjectType equality per code across all requested categories. For ["Schedules",
        /// "Calendars"] with bacnetOnly false, the body is ObjectType == 16 || ObjectType == 22 ||
        /// ObjectType == 7 || ObjectType == 23.
        /// </summary>
        protected virtual void BuildObjectPredicate(ParameterExpression param, bool bacnetOnly, ref Expression body)
        {
            MemberExpression left = Expression.Property(param, "ObjectType");

            foreach (var token in ObjectTypesJSON)
            {
                var objSpecifier = (string) token;

                foreach (var objCode in GetObjectTypes(objSpecifier, bacnetOnly))
                {
                    // The constant is typed int? to match the nullable ObjectType property;
                    // Expression.Equal throws when operand types differ.
                    Expression right = Expression.Constant(objCode, typeof(int?));
                    BinaryExpression objPredicate = Expression.Equal(left, right);
                    if (body == null)
                    {
                        body = objPredicate;
                    }
                    else
                    {
                        body = Expression.OrElse(body, objPredicate);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an OR across systems, each clause being a SystemId equality, optionally ANDed
        /// with an OR of that system's device numbers and RCP panel mnemonics. For
        /// [{"sysId":5,"deviceNumbers":[100,101]},{"sysId":7}] the body is (SystemId == 5
        /// &amp;&amp; (BACnetDeviceNumber == 100 || BACnetDeviceNumber == 101)) || SystemId == 7.
        /// Entries that GetSystem cannot find are skipped.
        /// </summary>
        protected virtual void BuildSystemPredicate(ParameterExpression param, ref Expression body)
        {

            MemberExpression leftSysId = Expression.Property(param, "SystemId");
            MemberExpression leftBACnetId = Expression.Property(param, "BACnetDeviceNumber");

            MemberExpression leftRPCId = Expression.Property(param, "RCPPanelMne");

            foreach (JObject jsonSystem in SystemsJSON)
            {
                // Every element must be a JSON object with an integer sysId; otherwise the cast
                // throws, and BuildPredicates does not catch it.
                var sysId = (int) jsonSystem["sysId"];
                var system = LegacyDataAccessor.GetSystem(sysId);
                if (system != null)
                {
                    Expression systemIdsAreEqual = Expression.Constant(system.Id, typeof(int?));
                    Expression systemPredicate = Expression.Equal(leftSysId, systemIdsAreEqual);

                    Expression devicePredicate = null;
                    // Device numbers and RCP panels share one OR group, so a row matches its
                    // system when it has any listed device number or any listed panel.
                    if (!jsonSystem["deviceNumbers"].IsNullOrEmpty() && jsonSystem["deviceNumbers"].Type == JTokenType.Array)
                    {
                        foreach (int bacId in (JArray)jsonSystem["deviceNumbers"])
                        {
                            Expression right = Expression.Constant(bacId, typeof(int?));
                            Expression bacnetPredicate = Expression.Equal(leftBACnetId, right);
                            if (devicePredicate == null)
                            {
                                devicePredicate = bacnetPredicate;
                            }
                            else
                            {
                                devicePredicate = Expression.OrElse(devicePredicate, bacnetPredicate);
                            }
                        }
                    }

                    if (!jsonSystem["rcpPanels"].IsNullOrEmpty() && jsonSystem["rcpPanels"].Type == JTokenType.Array)
                    {
                        foreach (string rpcId in (JArray)jsonSystem["rcpPanels"])
                        {
                            Expression right = Expression.Constant(rpcId, typeof(string));
                            Expression rcpPredicate = Expression.Equal(leftRPCId, right);
                            if (devicePredicate == null)
                            {
                                devicePredicate = rcpPredicate;
                            }
                            else
                            {
                                devicePredicate = Expression.OrElse(devicePredicate, rcpPredicate);
                            }
                        }
                    }

                    // With neither list present, the system clause matches every row of that
                    // system.
                    if(devicePredicate != null)
                    {
                        systemPredicate = Expression.AndAlso(systemPredicate, devicePredicate);
                    }

                    if (body == null)
                    {
                        body = systemPredicate;
                    }
                    else
                    {
                        body = Expression.OrElse(body, systemPredicate);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a category name, compared case-insensitively, to the ObjectType codes it covers.
        /// bacnetOnly drops the extra code that some categories add, so "Trend Logs" gives 17, 18,
        /// 19 normally and only 17, 18 when bacnetOnly is true. Unknown names return an empty
        /// array.
        /// </summary>
        protected virtual int[] GetObjectTypes(string objSecifier, bool bacnetOnly)
        {
            var objectId = new List<int>();
            switch (objSecifier.ToUpper())
            {
                case "WORKSTATION GROUPS":
                    objectId.Add(31);
                    break;
                case "SYSTEM GROUPS":
                    objectId.Add(30);
                    break;
                case "EQUIPMENT VIEWS":
                    objectId.Add(37);
                    break;
                case "SCHEDULES":
                    objectId.Add(16);
                    if(!bacnetOnly)
                        objectId.Add(22);
                    break;
                case "BACNET SCHEDULES":
                    objectId.Add(16);
                    break;
                case "CALENDARS":
                    objectId.Add(7);
                    if (!bacnetOnly)
                        objectId.Add(23);
                    break;
                case "TREND LOGS":
                    objectId.AddRange(new[] {17, 18});
                    if (!bacnetOnly)
                        objectId.Add(19);
                    break;
                case "RUNTIME LOGS":
                    objectId.AddRange(new[] {20, 21});
                    break;
                case "VARIABLES":
                    objectId.AddRange(new[] {3, 6, 13});
                    if (!bacnetOnly)
                        objectId.Add(25);
                    break;
                case "OUTPUTS":
                    objectId.AddRange(new[] {2, 5, 12, 39});
                    if (!bacnetOnly)
                        objectId.Add(24);
                    break;
                case "INPUTS":
                    objectId.AddRange(new[] {1, 4, 11});
                    if (!bacnetOnly)
                        objectId.Add(26);
                    break;
                case "LOOPS":
                    objectId.Add(10);
                    if (!bacnetOnly)
                        objectId.Add(27);
                    break;
                case "ARRAYS":
                    objectId.Add(28);
                    if(!bacnetOnly)
                        objectId.Add(36);
                    break;
                case "TREND LOG WORKSHEETS":
                    objectId.AddRange(new[] {35, 34});
                    break;
                case "PROGRAMS":
                    objectId.Add(29);
                    break;
                case "PROGRAMS WORKSHEETS":
                    objectId.Add(40);
                    break;
                case "POINT REPORTS":
                    objectId.Add(38);
                    break;
                case "POINT REPORT WORKSHEET":
                    objectId.Add(41);
                    break;
            }

            return objectId.ToArray();
        }

        /// <summary>
        /// Applies the non-null predicates to the Descriptor table, stores the filtered row count
        /// in Num, and returns rows ordered by SystemName, then ControllerName, then the
        /// ExpandDigits value of Name. End == -1 means no paging; otherwise Start and End are
        /// inclusive zero-based positions, so Start 0 and End 49 take 50 rows. Rows are
        /// materialised with ToList inside the using block, because the data context is disposed
        /// afterwards. Returns null if anything throws.
        /// </summary>
        protected List<Descriptor> QueryTreeObjects()
        {
            List<Descriptor> results = null;
            try
            {
                IQueryable<Descriptor> query = null;
                using (var db = new DatabaseAccessProvider().Get().Database)
                {
                    query = db.GetTable<Descriptor>().Select(desc => desc).AsQueryable<Descriptor>();
                    if(query != null)
                    {
                        List<Expression<Func<Descriptor, bool>>> predicatesForCount =
                            this.Predicates.Where(p => p != null).ToList();
                        this.Predicates = this.Predicates.Where(p => p != null).ToList();
                        bool getAllObjects = false;
                        if (this.End == -1)
                        {
                            getAllObjects = true;
                            this.End = this.Num;
                        }
                        predicatesForCount.ForEach((f) => query = query.Where(f));
                        // Num counts the whole filtered set before Skip and Take, so callers can
                        // page through all matches.
                        this.Num = query.Count();
                        if (!getAllObjects)
                        {
                            query = query.OrderBy(x => x.SystemName).ThenBy(x => x.ControllerName);
                            results = ((IOrderedQueryable<Descriptor>)query)
                                    .ThenBy(x => db.ExpandDigits(x.Name, 7, '0'))
                                    .Skip(Start)
                                    .Take((this.End - this.Start) + 1)
                                    .ToList();
                        }
                        else
                        {
                            query = query.OrderBy(x => x.SystemName).ThenBy(x => x.ControllerName);
                            results = ((IOrderedQueryable<Descriptor>)query)
                                    .ThenBy(x => db.ExpandDigits(x.Name, 7, '0'))
                                    .ToList();
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
            }

            return results;
        }

        /// <summary>
        /// Fills the default categories used when none are requested. Variables, Outputs, Inputs,
        /// Loops, Arrays, Programs Worksheets, Point Reports and Point Report Worksheet are
        /// returned only when named explicitly.
        /// </summary>
        protected virtual void SetDefaultObjectSearch()
        {
            ObjectTypesJSON.Add("Workstation Groups");
            ObjectTypesJSON.Add("System Groups");
            ObjectTypesJSON.Add("Equipment Views");
            ObjectTypesJSON.Add("Schedules");
            ObjectTypesJSON.Add("Calendars");
            ObjectTypesJSON.Add("Trend Logs");
            ObjectTypesJSON.Add("Runtime Logs");
            ObjectTypesJSON.Add("Trend Log Worksheets");
            ObjectTypesJSON.Add("Programs");
        }

        /// <summary>
        /// Checks the mnemonic against the equipment view location derived from the system's group
        /// JSON root, using a fresh accessor per call that is disposed on return.
        /// </summary>
        private bool IsEquipmentView(int systemId, string viewMnemonic)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                GroupJsonPathBuilder jsonPathBuilder =
                    new GroupJsonPathBuilder(databaseAccessor, systemId);
                EquipmentViewVerifier equipmentViewVerifier =
                    new EquipmentViewVerifier(jsonPathBuilder.GroupJsonDirectoryRoot);
                return equipmentViewVerifier.Verify(viewMnemonic);
            }
        }

        #endregion
    }
}
