/*
 * Abstract base for filtered queries: after the base stores the site and range, the constructor
 * sets up predicates and then parses the filter only when it is non-empty.
 */
namespace ActiveDirectoryLogin.Models
{
    public abstract class BaseFilterQuery<TTable> : BaseQuery
    {
        protected BaseFilterQuery(int siteId, int start, int end, string filter = "")
            : base(siteId, start, end)
        {
            // InitPredicates runs first so that GetFilterCriteria can build on predicates already
            // in place. Both are virtual calls made before the subclass constructor body runs.
            InitPredicates();
            if (!string.IsNullOrEmpty(filter))
            {
                GetFilterCriteria(filter);
            }
        }

        protected abstract void GetFilterCriteria(string filter);
        protected abstract void InitPredicates();
    }
}
