/*
 * Base for paged queries. It keeps a site id and a start/end range, and Num starts at zero.
 */
using System;
using Torrinor.WebView.Core.Legacy;

namespace ActiveDirectoryLogin.Models
{
    public abstract class BaseQuery
    {
        public int Num { get; set; }
        protected int End { get; set; }
        protected int SiteId { get; set; }
        protected int Start { get; set; }

        protected BaseQuery(int siteId, int start, int end)
        {
            try
            {
                SiteId = siteId;
                Start = start;
                End = end;
                Num = 0;
            }
            catch (Exception ex)
            {
                // Any exception during setup is logged through LegacyDataAccessor instead of being
                // thrown, so construction still completes.
                LegacyDataAccessor.InsertException(ex);
            }
        }
    }
}
