/*
 * Sorts alarm history rows by a string property using AlphanumComparator. The rows are loaded into
 * memory first, because the comparator only works on objects in memory. Ties are broken by newest
 * AlarmTime first, whichever direction is chosen.
 */
using RCWebViewDBLibrary.Models;
using Torrinor.CrossCuttingUtilities.AlphanumComparator;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
    internal class SortProviderInMemory : SortProvider<string>
    {
        internal SortProviderInMemory(bool descendingOrder, Expression<Func<AlarmHistory, string>> sortProperty) : 
            base(descendingOrder, sortProperty)
        {}

        public override IQueryable<AlarmHistory> ApplySort(IQueryable<AlarmHistory> historyEntries)
        {
            // data must be in-memory for to use the AlphanumComparator
            historyEntries = historyEntries.ToList().AsQueryable();

            // The base sort receives a list-backed queryable, so the comparator-based OrderBy runs
            // as LINQ to Objects.
            return base.ApplySort(historyEntries);
        }

        /// <summary>
        /// The direction is fixed when the delegate is built, so one instance always sorts the same
        /// way.
        /// </summary>
        protected override SortDelegate BuildSortDelegate(bool descendingOrder, Expression<Func<AlarmHistory, string>> sortProperty)
        {
            if (descendingOrder)
            {
                // The tie-break is descending in both branches, so equal keys always list the
                // newest alarm first.
                return entries => entries.OrderByDescending(sortProperty, new AlphanumComparator()).ThenByDescending(ah=> ah.AlarmTime);
            }
            else
            {
                return entries => entries.OrderBy(sortProperty, new AlphanumComparator()).ThenByDescending(ah => ah.AlarmTime);
            }
        }
    }
}
