/*
 * Report base that passes the chosen report name and an optional classification to the presenter.
 * It also acts as an ISelectionProvider with no selection: it owns nothing, selects nothing and
 * returns null for its selected objects and context.
 */
using App.Caching;
using App.ListViews;
using App.Model;
using App.ResourceLogs;
using App.Support2;
using Commands;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using System.Collections.Generic;
using System.ComponentModel;

namespace App.Caching
{
	internal abstract class ClassifiedReport : ReportBase, ISelectionProvider
	{
		public ClassifiedReport(ProjectController context)
			: base(context)
		{
		}

		/// <summary>
		/// Null unless a subclass overrides it, so by default the presenter gets no classification.
		/// </summary>
		protected virtual string SelectedReportClassification => null;

		protected override void ShowReport(string reportName)
		{
			presenter.ShowReport(reportName, SelectedReportClassification);
		}

		public IEnumerable<object> SelectedObjects => null;

		public PropertyGridContext SelectionContext => null;

		public string Description => LocalizedStrings.kq();

		public bool OwnsObject(object item)
		{
			return false;
		}

		public bool SelectObject(object item, string propertyName)
		{
			return false;
		}
	}
}
