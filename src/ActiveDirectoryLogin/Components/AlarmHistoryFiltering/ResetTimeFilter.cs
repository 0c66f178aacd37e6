namespace ActiveDirectoryLogin.Components.AlarmHistoryFiltering
{
	using RCWebViewDBLibrary.Models;
	using System;
	/// <summary>
	/// Compares the reset time against the calendar date only, so the end bound is midnight of the
	/// end day and later times that day are excluded.
	/// </summary>
	internal class ResetTimeFilter : DateTimeFilter
	{
		internal ResetTimeFilter(string startDate, string endDate) : base(startDate, endDate)
		{
		}

		protected override void AddEndDatePredicate(DateTime endDate)
		{
			base.Predicated.Add(p => p.ResetTime <= endDate.Date);
		}

		protected override void AddStartDatePredicate(DateTime startDate)
		{
			base.Predicated.Add(p => p.ResetTime >= startDate.Date);
		}
	}
}
