/*
 * A resource-usage log view with at most one active filter: by resource name, by owner name or by
 * the value of a log expression. Each filter method clears all filter fields, stores its own
 * criterion, builds a bracketed filter string for the grid and calls FilterChanged.
 * OnNeedFilteredList applies the same criteria to the records in memory, and the CSV export uses
 * that list. The class also tracks the active expression column, adds and removes expressions
 * through AddItemCommand and RemoveItemCommand, and selects the matching column when an expression
 * is picked elsewhere.
 */
using Microsoft.Data.SqlClient;
using Npgsql;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App;
using App.Bindings;
using App.Commands;
using App.Drawing;
using App.Elements;
using App.Expressions2;
using App.Model;
using App.Properties;
using App.Support2;
using App.Tables;
using AddInRegistry;
using Commands;
using Csv;
using PropertyGrid;

namespace App.ResourceLogs
{
	internal abstract class FilterableLogReport : LogViewBase<ResourceUsageRecord, ResourceUsageLog, ResourceUsageLogExpression>, IDisposable
	{
		/// <summary>
		/// The grid filter expression built by the last filter call, or null after a reset.
		/// </summary>
		private string filterString;

		private string resourceNameFilter;

		private string ownerNameFilter;

		private ResourceUsageLogExpression expressionFilter;

		private string expressionValueFilter;

		public FilterableLogReport(ProjectController controller, ExperimentRunner project)
			: base(controller, project)
		{
			GetAppUI().A(OnObjectSelected);
		}

		public void Dispose()
		{
			// Undoes the handler registration made in the constructor.
			DetachLogSelectionHandler(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void DetachLogSelectionHandler(bool disposing)
		{
			if (disposing)
			{
				GetAppUI().a(OnObjectSelected);
			}
		}

		public override IBindingList Log => GetLogsFrom(GetProject()).C();

		public override ExportableLogBase ExportableLog => GetProject().GetFacilityModel().GetResourceUsageLog();

		public override LogExpressionCollection<ResourceUsageLogExpression> LogExpressions => GetProject().GetFacilityModel().GetResourceLogExpressions();

		internal ResourceLogExpressionList GetExpressionList()
		{
			return GetProject().GetFacilityModel().GetResourceLogExpressions();
		}

		protected override IEnumerable<ResourceUsageRecord> OnNeedFilteredList()
		{
			// A non-null result from the base class wins, and the local criteria apply only when
			// it returns null.
			IEnumerable<ResourceUsageRecord> filtered = base.OnNeedFilteredList();
			if (filtered != null)
			{
				return filtered;
			}
			IEnumerable<ResourceUsageRecord> records = CurrentLog().AsEnumerable<ResourceUsageRecord>();
			// The Where clauses could stack, but each filter method calls ResetFilter first, so at
			// most one criterion is ever set.
			if (!string.IsNullOrWhiteSpace(ownerNameFilter))
			{
				records = records.Where(MatchesOwner);
			}
			if (!string.IsNullOrWhiteSpace(resourceNameFilter))
			{
				records = records.Where(MatchesResource);
			}
			if (expressionFilter != null)
			{
				records = records.Where(MatchesExpressionValue);
			}
			return records;
		}

		internal void ExportLogToCsv()
		{
			if (GetAppUI().A() != null)
			{
				// For example, project Plant with prefix Run1 gives the default name "Plant Run1
				// Resource Usage Log.csv".
				string fileName = GetAppUI().A()
					.GetSaveFileName(FileDialogMode.Option5, GetProject().Name + string.Format(" {0} Resource Usage Log.csv", LogNamePrefix), FileFilterKind.Option0);
				if (fileName != null)
				{
					using (Stream stream = GetAppUI().A().CreateWriteStream(fileName))
					{
						if (stream != null)
						{
							char separator = GetAppUI().g().A().bB();
							// Exports the same records that OnNeedFilteredList yields, using the
							// separator character read from the app UI.
							CsvExporter.A((ITypedList)CurrentLog(), OnNeedFilteredList(), stream, separator, CsvExporter.CsvOptions.etL, null);
						}
					}
					// Runs after the using block has disposed the stream, so the file is fully
					// written before it is opened.
					GetAppUI().A().OpenLink(fileName);
				}
			}
		}

		internal ResourceUsageRecord FindMatchingEntry(TableRow row)
		{
			// A linear scan that returns the first record containing the row, or null.
			foreach (ResourceUsageRecord record in CurrentLog())
			{
				if (record.ContainsRow(row))
				{
					return record;
				}
			}
			return null;
		}

		public override void AddExpression()
		{
			GetAppUI().g().HUX.Execute(new AddItemCommand<ResourceUsageLogExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetResourceLogExpressions(), LocalizedStrings.AddResourceLogExpression()));
		}

		/// <summary>
		/// Only expressions owned by the current selection context can be removed.
		/// </summary>
		public override bool CanRemoveActiveExpression => activeExpression != null && activeExpression.IsOwnedBy(SelectionContext);

		public override void RemoveActiveExpression()
		{
			if (CanRemoveActiveExpression)
			{
				GetAppUI().g().HUX.Execute(new RemoveItemCommand<ResourceUsageLogExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetResourceLogExpressions(), activeExpression as ResourceUsageLogExpression, LocalizedStrings.RemoveResourceUsageLogExpression()));
				// Cleared so the field no longer refers to the removed expression.
				activeExpression = null;
			}
		}

		public override void ColumnSelected(string columnName)
		{
			// Cleared first so that a null name, or a name with no matching expression, leaves
			// nothing active. Matching is by name, the first match wins, and it happens only when
			// GetEnvironment().P() is true.
			activeExpression = null;
			if (columnName != null && GetEnvironment().P())
			{
				foreach (ResourceUsageLogExpression expression in GetProject().GetFacilityModel().GetResourceLogExpressions())
				{
					if (expression.GetName() == columnName)
					{
						activeExpression = expression;
						break;
					}
				}
			}
			// The selection is pushed to the app UI even when it is null.
			GetAppUI().A(activeExpression, SelectionContext, null);
			if (activeExpression != null)
			{
				RaiseColumnNeedsSelected(activeExpression.GetName());
			}
		}

		private void OnObjectSelected(IGridObject item)
		{
			if (item is ResourceUsageLogExpression expression)
			{
				RaiseColumnNeedsSelected(expression.GetName());
			}
		}

		internal void FilterByResourceName(string resourceName)
		{
			ResetFilter();
			resourceNameFilter = resourceName;
			// Single quotes are doubled, so Dock's Crane becomes 'Dock''s Crane'. A null name
			// gives [ResourceName] = ''.
			filterString = $"[ResourceName] = '{resourceName?.Replace("'", "''")}'";
			// The grid may not exist yet. The stored filterString still serves GetFilterString and
			// HasFilter.
			if (GetLogView() != null)
			{
				GetLogView().FilterString = filterString;
			}
			FilterChanged();
		}

		internal void FilterByOwnerName(string ownerName)
		{
			ResetFilter();
			ownerNameFilter = ownerName;
			filterString = $"[OwnerName] = '{ownerName?.Replace("'", "''")}'";
			if (GetLogView() != null)
			{
				GetLogView().FilterString = filterString;
			}
			FilterChanged();
		}

		internal void FilterByExpressionValue(ResourceUsageLogExpression expression, string value)
		{
			ResetFilter();
			expressionFilter = expression;
			expressionValueFilter = value;
			// The bracketed column is the expression's name, so the grid filters on that
			// expression's column.
			filterString = $"[{expression.GetName()}] = '{value?.Replace("'", "''")}'";
			if (GetLogView() != null)
			{
				GetLogView().FilterString = filterString;
			}
			FilterChanged();
		}

		internal void ClearFilter()
		{
			// Sets the grid filter to null rather than to an empty string.
			ResetFilter();
			if (GetLogView() != null)
			{
				GetLogView().FilterString = null;
			}
			FilterChanged();
		}

		private void ResetFilter()
		{
			filterString = null;
			ownerNameFilter = null;
			resourceNameFilter = null;
			expressionFilter = null;
			expressionValueFilter = null;
		}

		public override string GetFilterString()
		{
			return filterString;
		}

		internal bool HasFilter()
		{
			// Reads the grid's filter string when a grid exists, otherwise the stored one.
			// Whitespace counts as no filter.
			return !string.IsNullOrWhiteSpace((GetLogView() != null) ? GetLogView().FilterString : filterString);
		}

		public override string Description => LocalizedStrings.LC();

		/// <summary>
		/// Always a one-element array, which holds null when no expression is active.
		/// </summary>
		public override IEnumerable<object> SelectedObjects => new object[1] { activeExpression };

		public override bool OwnsObject(object item)
		{
			return item is ResourceUsageLogExpression;
		}

		public override bool SelectObject(object item, string propertyName)
		{
			if (item is ResourceUsageLogExpression expression)
			{
				activeExpression = expression;
				RaiseColumnNeedsSelected(activeExpression.GetName());
				return true;
			}
			return false;
		}

		private bool MatchesOwner(ResourceUsageRecord record)
		{
			return NameComparer.a(record.OwnerName, ownerNameFilter);
		}

		private bool MatchesResource(ResourceUsageRecord record)
		{
			return NameComparer.a(record.ResourceName, resourceNameFilter);
		}

		private bool MatchesExpressionValue(ResourceUsageRecord record)
		{
			// A record whose expression value is null never matches. Other values are compared
			// through ToString.
			object value = record.GetExpressionValue(expressionFilter, GetProject());
			if (value == null)
			{
				return false;
			}
			return NameComparer.a(value.ToString(), expressionValueFilter);
		}
	}
}
