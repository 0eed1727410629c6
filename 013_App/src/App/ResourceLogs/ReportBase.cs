/*
 * Base for reports bound to a project controller. Subclasses supply the model, the stored report
 * name and how a report is shown. This class provides the metadata a report reads (title, author,
 * start and end times, length unit) and keeps the change and traits callbacks. Both SelectReport
 * and SetPresenter end in ShowReport, so a report is shown when the name changes and when a viewer
 * is attached.
 */
using DevExpress.XtraPrinting;
using Newtonsoft.Json;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using AddInRegistry;
using Commands;
using Csv;

namespace App.ResourceLogs
{
	internal abstract class ReportBase
	{
		protected ProjectController reportContext;

		private EventHandler reportChanged;

		private Func<string[]> traitsProvider;

		protected IReportViewer presenter;

		public abstract object SummaryData { get; }

		protected abstract ExperimentRunner Model { get; }

		protected abstract string SelectedReportImpl { get; set; }

		protected abstract void ShowReport(string reportName);

		public ProjectController GetContext()
		{
			return reportContext;
		}

		public ReportBase(ProjectController context)
		{
			reportContext = context;
		}

		public virtual object GetReportDataSource(string reportName)
		{
			return null;
		}

		/// <summary>
		/// Adds the handler without a lock: it combines it with the current delegate and retries
		/// the compare-exchange until no other thread changed the field in between.
		/// </summary>
		public void AddReportChanged(EventHandler handler)
		{
			EventHandler current = reportChanged;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler value = (EventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref reportChanged, value, previous);
			}
			while ((object)current != previous);
		}

		/// <summary>
		/// Removes the handler with the same retry loop, so a concurrent add or remove is not lost.
		/// </summary>
		public void RemoveReportChanged(EventHandler handler)
		{
			EventHandler current = reportChanged;
			EventHandler previous;
			do
			{
				previous = current;
				EventHandler value = (EventHandler)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref reportChanged, value, previous);
			}
			while ((object)current != previous);
		}

		protected void OnReportChanged()
		{
			reportChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Uses the same retry pattern for the traits callbacks.
		/// </summary>
		public void AddTraitsProvider(Func<string[]> provider)
		{
			Func<string[]> current = traitsProvider;
			Func<string[]> previous;
			do
			{
				previous = current;
				Func<string[]> combined = (Func<string[]>)Delegate.Combine(previous, provider);
				current = Interlocked.CompareExchange(ref traitsProvider, combined, previous);
			}
			while (current != previous);
		}

		public void RemoveTraitsProvider(Func<string[]> provider)
		{
			Func<string[]> current = traitsProvider;
			Func<string[]> previous;
			do
			{
				previous = current;
				Func<string[]> remaining = (Func<string[]>)Delegate.Remove(previous, provider);
				current = Interlocked.CompareExchange(ref traitsProvider, remaining, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Returns null when no provider is registered.
		/// </summary>
		protected string[] GetTraits()
		{
			if (traitsProvider != null)
			{
				// When several providers are combined, invoking the multicast delegate returns
				// only the last provider's array.
				return traitsProvider();
			}
			return null;
		}

		public virtual string[] GetSelectedReportTraits()
		{
			return null;
		}

		public virtual bool ApplySelectedReportTraits
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public string GetModelPath()
		{
			return reportContext.ProjectName();
		}

		public string GetReportTitle()
		{
			// Appends the project context's BQ() value in parentheses when it is present, for
			// example "Plant (Alt)".
			if (reportContext.GetProjectContext().A() != null && !string.IsNullOrEmpty(reportContext.GetProjectContext().A().BQ()))
			{
				return $"{Model.Name} ({reportContext.GetProjectContext().A().BQ()})";
			}
			return Model.Name;
		}

		public string GetAuthor()
		{
			return Model.GetFacilityModel().Author;
		}

		public DateTime GetCurrentTime()
		{
			return DateTime.Now;
		}

		public DateTime GetStartTime()
		{
			return Model.GetSettings().StartTime;
		}

		public DateTime GetEndTime()
		{
			// Only the EndingTime and RunLength end types have a fixed end time. Otherwise the end
			// is taken as seven days after the start, so a start at midnight on day 1 ends at
			// midnight on day 8.
			if (Model.GetSettings().RunEndType == RunEndType.EndingTime || Model.GetSettings().RunEndType == RunEndType.RunLength)
			{
				return Model.GetSettings().EndTime;
			}
			return Model.GetSettings().StartTime + TimeSpan.FromDays(7.0);
		}

		public double GetUnitConversionFactor()
		{
			double factor = 1.0;
			// Falls back to 1.0 when the conversion fails, so lengths pass through unchanged.
			if (UnitConverter.A(UnitType.Length, Model.GetUnitsFor(UnitType.Length), (IUnitFilterSource)Model.UnitConversions, out factor))
			{
				return factor;
			}
			return 1.0;
		}

		public string GetUnitLabel()
		{
			return UnitConverter.A(UnitType.Length, Model.GetUnitsFor(UnitType.Length));
		}

		public string GetSelectedReport()
		{
			return SelectedReportImpl;
		}

		public void SelectReport(string reportName)
		{
			// Stores the name before showing it, so GetSelectedReport already returns the new name
			// during ShowReport.
			SelectedReportImpl = reportName;
			ShowReport(reportName);
		}

		public void SetPresenter(IReportViewer viewer)
		{
			// The presenter is set before ShowReport, which subclasses implement by calling into
			// it.
			presenter = viewer;
			ShowReport(GetSelectedReport());
		}
	}
}
