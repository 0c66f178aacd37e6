/*
 * Turns a sort expression such as "-time" into a sort step for the alarm-history query. The
 * constructor parses the expression once and picks an ISortProvider for the named column. It picks
 * none when the expression or column is not recognized, and then ApplyQuery returns the entries
 * unchanged. SortProvider orders the query with a descending AlarmTime tie-breaker. Message text
 * and source use SortProviderInMemory, and priority uses PrioritySorter.
 */
namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
	using RCWebViewDBLibrary.Models;
	using System;
	using System.Linq;
	using System.Text.RegularExpressions;
	internal class SortOrder : IQueryProvider
	{
		private const string ExpressionPattern = @"[_+-](.+)";

		private ISortProvider sorter;

		internal SortOrder(int siteId, string expression = "")
		{
			// Example: "-time" matches, its first character '-' makes the order descending, and
			// the rest, "time", selects AlarmTime; "+time" or "_time" sort ascending.
			if (Regex.Match(expression, SortOrder.ExpressionPattern).Success)
			{
				bool descendingOrder = this.IsDescendingOrder(expression);
				string sortProperty = this.ParseSortProptery(expression);
				if (!string.IsNullOrEmpty(sortProperty))
				{
					this.BuildSortPredicates(sortProperty, descendingOrder, siteId);
				}
			}
		}

		public IQueryable<AlarmHistory> ApplyQuery(IQueryable<AlarmHistory> historyEntries, AdminConfigDataContext db)
		{
			if (this.sorter == null)
			{
				return historyEntries;
			}
			return this.sorter.ApplySort(historyEntries);
		}

		private void BuildSortPredicates(string sortProperty, bool descending, int siteId)
		{
			// Column names are matched case-insensitively; an unknown name leaves sorter null.
			switch (sortProperty.ToLower())
			{
				case "type":
					{
						this.sorter = new SortProvider<int?>(descending, p => p.Category);
					}
					break;

				case "time":
					{
						this.sorter = new SortProvider<DateTime?>(descending, p => p.AlarmTime);
					}
					break;

				case "timeack":
					{
						this.sorter = new SortProvider<DateTime?>(descending, p => p.AcknowledgedTime);
					}
					break;

				case "timereset":
					{
						this.sorter = new SortProvider<DateTime?>(descending, p => p.ResetTime);
					}
					break;

				case "system":
					{
						this.sorter = new SortProvider<string>(descending, p => p.SystemName);
					}
					break;

				case "messagetext":
					{
						this.sorter = new SortProviderInMemory(descending, p => p.FullMessageText);
					}
					break;

				case "state":
					{
						this.sorter = new SortProvider<int?>(descending, p => p.State);
					}
					break;

				case "priority":
					{
						this.sorter = new PrioritySorter(siteId, descending);
					}
					break;

				case "source":
					{
						// Sorts on the label text, e.g. "Pump (4)", or just "4" when the source
						// name is empty.
						this.sorter = new SortProviderInMemory(descending, p => string.IsNullOrEmpty(p.SourceName) ? $"{p.MainController}" : $"{p.SourceName} ({p.MainController})");
					}
					break;

				case "ackeduser":
					{
						this.sorter = new SortProvider<string>(descending, p => p.AcknowledgingUser);
					}
					break;

				default:
					{ }
					break;
			}
		}

		private bool IsDescendingOrder(string expression)
		{
			// Only a leading '-' means descending; any other first character sorts ascending.
			return expression.Remove(1) == "-";
		}

		private string ParseSortProptery(string expression)
		{
			return expression.Substring(1);
		}
	}

	// ISortProvider implementation for all models with property of type T
	// Need a separate implementation for models in memory only since OrderBy ... ThenBy for IQueryable 
	// build in memory sorting statements that cannot sort the models in memory (exception expected)
	internal class SortProvider<T> : ISortProvider
	{
		private readonly SortDelegate sorterFunction;

		internal SortProvider(bool descendingOrder, System.Linq.Expressions.Expression<Func<AlarmHistory, T>> sortProperty)
		{
			this.sorterFunction = this.BuildSortDelegate(descendingOrder, sortProperty);
		}

		public virtual IQueryable<AlarmHistory> ApplySort(IQueryable<AlarmHistory> historyEntries)
		{
			return this.sorterFunction.Invoke(historyEntries);
		}

		protected virtual SortDelegate BuildSortDelegate(bool descendingOrder, System.Linq.Expressions.Expression<Func<AlarmHistory, T>> sortProperty)
		{
			if (descendingOrder)
			{
				// The AlarmTime tie-breaker is descending whatever the main direction.
				return (IQueryable<AlarmHistory> entries) => entries.OrderByDescending(sortProperty).ThenByDescending(ah => ah.AlarmTime);
			}
			return (IQueryable<AlarmHistory> entries) => entries.OrderBy(sortProperty).ThenByDescending(ah => ah.AlarmTime);
		}

		internal delegate IQueryable<AlarmHistory> SortDelegate(IQueryable<AlarmHistory> historyEntries);
	}
}
