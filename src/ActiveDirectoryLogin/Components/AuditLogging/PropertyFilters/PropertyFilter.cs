/*
 * Base class for the per-property audit log filters. It parses the raw query text into a match
 * mode and the remaining search text, which derived classes then read when building their queries.
 * Parsing runs inside this constructor, before any derived constructor body runs, so subclasses
 * always see the stripped QueryString and the final MatchType.
 */
namespace ActiveDirectoryLogin.Components.AuditLogging.PropertyFilters
{
    using RCWebViewDBLibrary.Models;
    using System.Linq;

    public abstract class PropertyFilter : IAuditFilterProvider
    {
        protected enum FilterType
        {
            FilterMatchExact = 0,
            FilterMatchExclude = 1,
            FilterMatchContains = 2,
            FilterMatchExactExclude = 3
        }

        /// <summary>
        /// Get-only, so it is fixed once the constructor returns; it is FilterMatchExact when no
        /// prefix was found.
        /// </summary>
        protected FilterType MatchType
        {
            get;
        }

        protected string QueryString
        {
            get;
            set;
        }

        internal PropertyFilter(string queryString)
        {
            QueryString = queryString;
            MatchType = StripFilterFlags();
        }        

        public abstract IQueryable<AuditLogEvent> ApplyFilter(IQueryable<AuditLogEvent> logEntries);

        private bool StripExcludeFlagFromQuery()
        {
            bool isExclude = false;
            if(QueryString.StartsWith("!"))
            {
                isExclude = true;
                QueryString = QueryString.Substring(1);
            }

            return isExclude;
        }

        /// <summary>
        /// Only a leading '!' followed by a leading '*' is recognised. For example, '!*abc' gives
        /// FilterMatchExclude with 'abc', '!abc' gives FilterMatchExactExclude, '*abc' gives
        /// FilterMatchContains, and '*!abc' gives FilterMatchContains with '!abc' kept literally.
        /// </summary>
        private FilterType StripFilterFlags()
        {
            var filterFlags = FilterType.FilterMatchExact;

            // A null or empty query skips prefix parsing and stays FilterMatchExact; a bare '!' or
            // '*' parses to a mode but leaves empty text.
            if (!string.IsNullOrEmpty(QueryString))
            {
                if (StripExcludeFlagFromQuery()) // If it is an exclude filter
                {
                    if (StripWildCardFlagFromQuery()) // If it is filter type of exclude-contains.
                    {
                        filterFlags = FilterType.FilterMatchExclude;
                    }
                    else // If it is filter type is exclude-exact.
                    {
                        filterFlags = FilterType.FilterMatchExactExclude;
                    }
                }
                else if (StripWildCardFlagFromQuery()) // Otherwise, if it is filter type of contains.
                {
                    filterFlags = FilterType.FilterMatchContains;
                }
            }

            // Replace empty strings with null so we can have proper search
            if(QueryString == string.Empty)
            {
                QueryString = null;
            }

            return filterFlags;
        }

        private bool StripWildCardFlagFromQuery()
        {
            bool containsWildCard = false;
            if(QueryString.StartsWith("*"))
            {
                containsWildCard = true;
                QueryString = QueryString.Substring(1);
            }

            return containsWildCard;
        }
    }
}
