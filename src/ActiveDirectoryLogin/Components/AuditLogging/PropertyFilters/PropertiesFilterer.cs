/*
 * Builds one filter per supplied search property and applies them in sequence, each one narrowing
 * the query left by the one before. The constructor decides the list from which
 * IPropertyParameters values are non-null. ApplyFilter just threads the query through that list in
 * order.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFilters
{
    using System.Collections.Generic;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using System.Linq;

    public class PropertiesFilterer : IAuditFilterProvider
    {
        private readonly List<IAuditFilterProvider> propertyFilters;

        internal PropertiesFilterer(IDatabaseAccessor databaseAccessor, IPropertyParameters filterParameters, int websiteId)
        {
            propertyFilters = new List<IAuditFilterProvider>();

            // Exactly one of PointNameFilter or SiteFilter is always added first, and both
            // restrict to websiteId, so every result stays within that site.
            if(filterParameters.PointName != null)
            {
                propertyFilters.Add(new PointNameFilter(filterParameters.PointName, websiteId));
            }
            else
            {
                propertyFilters.Add(new SiteFilter(websiteId));
            }

            // A null property adds no filter, but an empty string does: for example Action = ""
            // creates an ActionFilter in exact mode with no search list, which then matches
            // nothing.
            if(filterParameters.Action != null)
            {
                propertyFilters.Add(new ActionFilter(filterParameters.Action));
            }

            if(filterParameters.IPAddress != null)
            {
                propertyFilters.Add(new IPAddressFilter(filterParameters.IPAddress));
            }
            
            if(filterParameters.UserName != null)
            {
                propertyFilters.Add(new UserNameFilter(filterParameters.UserName));
            }

            if(filterParameters.Details != null)
            {
                propertyFilters.Add(new DetailsFilter(databaseAccessor, filterParameters.Details));
            }

            if(filterParameters.SystemName != null)
            {
                propertyFilters.Add(new SystemFilter(filterParameters.SystemName));
            }

            if(filterParameters.ApprovalUser != null)
            {
                propertyFilters.Add(new ApprovalUserFilter(filterParameters.ApprovalUser));
            }

            if(filterParameters.Reason != null)
            {
                propertyFilters.Add(new ReasonFilter(filterParameters.Reason));
            }
        }

        public IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries)
        {
            // Reassigning logEntries chains the filters, so the list order is the order in which
            // their Where and Join calls are stacked.
            foreach(IAuditFilterProvider filter in propertyFilters)
            {
                logEntries = filter.ApplyFilter(logEntries);
            }

            return logEntries;
        }
    }
}
