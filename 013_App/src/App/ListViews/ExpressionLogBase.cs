/*
 * Provides an inventory review log view that adds one expression-based review filter on top of the
 * filtering done by LogViewBase. The constructor passes OnObjectSelected to GetAppUI().A, and
 * ReleaseResources passes the same handler to GetAppUI().a, so Dispose needs to be called when the
 * view is dropped. ApplyFilter and ClearFilter set or reset filterString, reviewExpression and
 * reviewFilterValue together, copy the filter text to the grid view and call FilterChanged.
 * OnNeedFilteredList uses these fields through reviewLogFilter, and ExportCsv writes its result to
 * a CSV file. ColumnSelected, SelectObject and RemoveActiveExpression keep activeExpression in
 * step with the grid column and the selection.
 */
using Logs;
using App.Commands;
using App.Experimentation;
using App.Elements;
using App.Expressions2;
using App.Drawing;
using Commands;
using Editing;
using Csv;
using App;
using PropertyGrid;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Support2;

namespace App.ListViews
{
    /// <summary>
    /// Provides the base for entity specific inventory reviews.
    /// </summary>
    [Serializable]
    internal abstract class ExpressionLogBase : LogViewBase<InventoryRecord, InventoryReviewLog, InventoryReviewExpression>, IDisposable
    {
        public ExpressionLogBase(ProjectController aa, ExperimentRunner ab) : base(aa, ab) 
        {
            GetAppUI().A(new Action<IGridObject>(OnObjectSelected));
        }

        #region IDisposable Members
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
        protected virtual void ReleaseResources(bool disposing)
        {
            // Handler work happens only for explicit disposal; a call with false does nothing.
            if (disposing == true)
            {
                GetAppUI().a(new Action<IGridObject>(OnObjectSelected));
            }
        }

        #endregion

        #region overrides
        public override IBindingList Log
        {
            get
            {
                return GetLogsFrom(GetProject()).G();
            }
        }

        public override ExportableLogBase ExportableLog
        {
            get { return GetProject().GetFacilityModel().GetInventoryReviewLog(); }
        }

        public override LogExpressionCollection<InventoryReviewExpression> LogExpressions
        {
            get { return GetProject().GetFacilityModel().GetInventoryReviewExpressions(); }
        }

        public override void AddExpression()
        {
            GetAppUI().GetProjectContext().HUX.Execute(new AddItemCommand<InventoryReviewExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetInventoryReviewExpressions(), LocalizedStrings.AddInventoryReviewLogExpression()));
        }

        public override bool CanRemoveActiveExpression
        {
            // Removal needs both a chosen expression and IsOwnedBy(SelectionContext) returning
            // true for this view's context.
            get { return activeExpression != null && activeExpression.IsOwnedBy(SelectionContext); }
        }

        public override void RemoveActiveExpression()
        {
            if (CanRemoveActiveExpression == true)
            {
                GetAppUI().GetProjectContext().HUX.Execute(new RemoveItemCommand<InventoryReviewExpression>(GetAppUI(), GetProject().GetFacilityModel(), GetProject().GetFacilityModel().GetInventoryReviewExpressions(), activeExpression as InventoryReviewExpression, LocalizedStrings.RemoveInventoryReviewLogExpression()));
                // Cleared after the command runs so the view no longer refers to the removed
                // expression.
                activeExpression = null;
            }
        }

        public override void ColumnSelected(string column)
        {
            // Reset first, so a null column, a false P() result or a name with no match all leave
            // activeExpression null.
            activeExpression = null;
            if (column != null && GetEnvironment().P())
            {
                foreach (InventoryReviewExpression tagStatistic in GetProject().GetFacilityModel().GetInventoryReviewExpressions())
                {
                    // Exact name match, and the first match wins. For example, column "Count"
                    // selects the first expression named "Count" and stops the loop.
                    if (tagStatistic.GetName() == column)
                    {
                        activeExpression = tagStatistic;
                        break;
                    }
                }
            }

            // Called even when nothing matched, passing null along with SelectionContext.
            GetAppUI().A(activeExpression, SelectionContext);

            if (activeExpression != null)
            {
                // Raised only on a match, so unmatched columns raise nothing.
                RaiseColumnNeedsSelected(activeExpression.GetName());
            }
        }

        private void OnObjectSelected(IGridObject selectedObject)
        {
            // Objects that are not InventoryReviewExpression are ignored.
            InventoryReviewExpression selectedTagStatistic = selectedObject as InventoryReviewExpression;
            if (selectedTagStatistic != null)
                RaiseColumnNeedsSelected(selectedTagStatistic.GetName());
        }

        /// <summary>
        /// Reviews applies a filter expression to the log, that means we need to filter
        /// the filtered log by the review filter.
        /// </summary>
        /// <remarks>
        /// To accomplish this we first check the base class for a queried list, it will
        /// provide any queried results given the base class FilterString.  
        /// 
        /// Next we apply our search filter.  This will get any user provided search
        /// filters for the log table.
        /// 
        /// After all these conditions we will return a new Enumerable whose contents
        /// relate to any and all filtering that has occurred.
        /// </remarks>
        /// <returns>The FilterString bound log list</returns>
        protected override IEnumerable<InventoryRecord> OnNeedFilteredList()
        {
            IEnumerable<InventoryRecord>? filteredLogItemList = base.OnNeedFilteredList();
            // A non-null base result is returned as is, and the review filter is not applied to it
            // here.
            if (filteredLogItemList != null) return filteredLogItemList;
            filteredLogItemList = CurrentLog().AsEnumerable<InventoryRecord>();
            if (reviewExpression != null)
            {
                // Where is lazy, so reviewLogFilter reads reviewExpression and reviewFilterValue
                // when the sequence is enumerated, not when this method returns.
                filteredLogItemList = filteredLogItemList.Where(reviewLogFilter);
            }
            return filteredLogItemList;
        }

        internal void ExportCsv()
        {
            if (GetAppUI().GetHostWindow() != null)
            {
                // The suggested name joins the project name and LogNamePrefix. For example,
                // project "Plant" and prefix "Tank" give "Plant Tank Inventory Review Log.csv". A
                // null result skips writing and opening.
                string? saveFileLocation = GetAppUI().GetHostWindow().GetSaveFileName(
                    FileDialogMode.Option5,
                    GetProject().Name + " "
                    + string.Format("{0} Inventory Review Log.csv", LogNamePrefix),
                    FileFilterKind.Option0);

                if (saveFileLocation != null)
                {
                    using (Stream csvFileStream = GetAppUI().GetHostWindow().CreateWriteStream(saveFileLocation))
                    {
                        if (csvFileStream != null)
                        {
                            char delimiter = GetAppUI().GetProjectContext().A().bB();
                            // Writes the current log restricted to the rows from
                            // OnNeedFilteredList, using the delimiter read from the project
                            // context.
                            CsvExporter.A(CurrentLog(), OnNeedFilteredList(), csvFileStream, delimiter, CsvExporter.CsvOptions.etL, null);
                        }
                    }
                    // Runs after the using block has disposed the stream, so the file is closed
                    // before it is opened.
                    GetAppUI().GetHostWindow().OpenLink(saveFileLocation);
                }
            }
        }

        internal void ApplyFilter(InventoryReviewExpression filterExpression, string filterValue)
        {
            // Clears the old state first so no value from a previous filter remains.
            ClearReviewExpression();
            reviewExpression = filterExpression;
            reviewFilterValue = filterValue;
            // Single quotes in the value are doubled to keep the quoted literal intact. For
            // example, expression "Site" with value "Tank 'A'" gives [Site] = 'Tank ''A'''. A null
            // value yields [Site] = ''.
            filterString = string.Format("[{0}] = '{1}'", filterExpression.GetName(), filterValue?.Replace("'", "''"));

            // Without a grid view, the text is still kept and returned by GetFilterString.
            if (GetLogView() != null)
            {
                GetLogView().FilterString = this.filterString;
            }

            FilterChanged();
        }

        internal void ClearFilter()
        {
            ClearReviewExpression();
            if (GetLogView() != null)
            {
                // Clears the grid filter as well, so HasActiveFilter reports false once the view's
                // text is null.
                GetLogView().FilterString = null;
            }
            FilterChanged();
        }

        private void ClearReviewExpression()
        {
            filterString = null;
            reviewExpression = null;
            reviewFilterValue = null;
        }

        public override string? GetFilterString()
        {
            return filterString;
        }

        internal bool HasActiveFilter()
        {
            // The view's FilterString takes precedence when a view exists, so a filter set
            // directly on the grid also counts. The stored filterString is used only when there is
            // no view.
            return !string.IsNullOrWhiteSpace( GetLogView() != null ? GetLogView().FilterString : filterString);
        }

        public override string Description
        {
            get { return LocalizedStrings.InventoryReviewLogViewDescription(); }
        }

        public override IEnumerable<object?> SelectedObjects
        {
            // Always one element, which is null when no expression is active.
            get { return new object?[] { activeExpression }; }
        }

        public override bool OwnsObject(object? o)
        {
            // Ownership is decided by type alone, not by which log the expression belongs to.
            return o is InventoryReviewExpression;
        }

        public override bool SelectObject(object? o, string ab)
        {
            if (o is InventoryReviewExpression)
            {
                activeExpression = (InventoryReviewExpression)o;
                RaiseColumnNeedsSelected(activeExpression.GetName());
                return true;
            }

            // Other objects leave activeExpression unchanged.
            return false;
        }

        #endregion overrides
        #region Fields and Methods
        /// <summary>
        /// Grid filter text built by ApplyFilter. All three fields are set together there and reset
        /// together by ClearReviewExpression.
        /// </summary>
        private string? filterString;
        /// <summary>
        /// Read by OnNeedFilteredList, which applies the review filter only when this is non-null.
        /// </summary>
        private InventoryReviewExpression? reviewExpression;
        private string? reviewFilterValue;
        #endregion Fields and Methods
        #region Private Methods

        private bool reviewLogFilter(InventoryRecord logItem)
        {
            object? expValue = logItem.GetExpressionValue(reviewExpression, GetProject());
            // Records with no value for the review expression are excluded.
            if (expValue == null) return false;
            // The value's string form and reviewFilterValue are passed to NameComparer.a, and its
            // result decides whether the record stays.
            return NameComparer.a( expValue.ToString()! , reviewFilterValue);
        }


        #endregion Private Methods
    }
}
