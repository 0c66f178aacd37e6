namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
	using RCWebViewDBLibrary.Models;
	using System;
	/// <summary>
	/// Limits entries by the date on which they were reset; the end bound is midnight after the end
	/// date, so any time-of-day on that date is included.
	/// </summary>
	internal class ResetTimeFilter : DateTimeFilter
	{
		internal ResetTimeFilter(string startDate, string endDate) : base(startDate, endDate)
		{
		}

		protected override void AddEndDatePredicate(DateTime endDate)
		{
			DateTime nextDay = endDate.Date.AddDays(1);
			base.Predicated.Add(p => p.ResetTime < nextDay);
		}

		protected override void AddStartDatePredicate(DateTime startDate)
		{
			base.Predicated.Add(p => p.ResetTime >= startDate.Date);
		}
	}
}
