/*
 * Keeps only alarm history rows whose Category is one of the given numbers.
 */
using RCWebViewDBLibrary.Models;
using System.Collections.Generic;
using System.Linq;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    public class CategoryFilter : IQueryProvider
    {
        private readonly List<int> categories;

        public CategoryFilter(List<int> categories)
        {
            this.categories = categories;
        }

        public IQueryable<AlarmHistory> ApplyQuery(IQueryable<AlarmHistory> historyEntries, AdminConfigDataContext db)
        {
            // Rows with a null Category are always dropped, and an empty list drops every row.
            return historyEntries.Where(ah => ah.Category != null && categories.Contains(ah.Category.Value));
        }
    }
}
