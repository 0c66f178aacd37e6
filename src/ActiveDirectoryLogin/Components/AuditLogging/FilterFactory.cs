/*
 * Assembles the ordered list of query filters for an audit log request.
 */
using ActiveDirectoryLogin.Components.AuditLogging.ContextFiltering;
using ActiveDirectoryLogin.Components.AuditLogging.PropertyFilters;
using ActiveDirectoryLogin.Components.AuditLogging.Sorting;

using RCWebViewDBLibrary.Database_Accessors;

using System;
using System.Collections.Generic;


namespace ActiveDirectoryLogin.Components.AuditLogging
{
    internal class FilterFactory
    {
        /// <summary>
        /// A site id of zero is treated as invalid and stops the whole build with
        /// InvalidFilterException.
        /// </summary>
        private const int InvalidSiteId = 0;

        internal static List<IAuditFilterProvider> BuildFilters(IDatabaseAccessor databaseAccessor,
            FilterParameters filterParamaters, int siteId, int userId)
        {
            if (siteId == InvalidSiteId)
            {
                throw new InvalidFilterException();
            }

            var filters = new List<IAuditFilterProvider>();

            // Date, context and sort filters are added only when their parameters are present.
            if (filterParamaters.HasDateTimeParameters)
            {
                filters.Add(new DateTimeFilter(filterParamaters));
            }

            if (filterParamaters.HasContextFilter)
            {
                filters.Add(new ContextFilter(databaseAccessor, siteId, userId, filterParamaters.ContextFilter));
            }

            // The property filter is added for every request, even when no other filter applies.
            filters.Add(new PropertiesFilterer(databaseAccessor, filterParamaters, siteId));

            if (filterParamaters.HasSortExpression)
            {
                // Sorting is added last, after every filtering step.
                filters.Add(new SortOrder(filterParamaters.SortExpression));
            }

            return filters;
        }

        internal class InvalidFilterException : Exception
        {

        }
    }
}
