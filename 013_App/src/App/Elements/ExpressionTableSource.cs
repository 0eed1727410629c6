using System;
using System.ComponentModel;
using Dorvetec;
using GalteZa;
using GalteZa.Extensions;
using App.Facility;
using AddInContexts;
using AddInLoader;
using PropertyGrid;
using App.Expressions2;
using App.Diagnostics;
using App.Definitions;
using App.Diagnostics;
using ValueProviders;

namespace App.Elements
{
    /// <summary>
    /// One of a model's exportable logs: its columns are the record properties followed by the
    /// model's log expressions of type T, whose values each record gives through
    /// IExpressionEvaluator&lt;T&gt;. Adding, changing or removing a log expression drops the cached
    /// columns, so the next export reads them again.
    /// </summary>
    internal class ExpressionTableSource<T> : ExportableLogBase where T : LogExpressionBase
    {
        public ExpressionTableSource(string name, FacilityModel par, Func<IModelLogs, object> columnsfunc, LogExpressionCollection<T> logExpressions, LogExpressionContainer<T> container, Func<IRowFilter, object> rowsfunc)
            : base(name, par, columnsfunc, logExpressions, rowsfunc)
        {
            container.Inserted += this.OnLogExpressionsChanged;
            container.Removed += this.OnLogExpressionsChanged;
            container.Changed += this.OnLogExpressionsChanged;
        }

        private void OnLogExpressionsChanged(object sender, LogExpressionContainer<T>.LogExpressionEventArgs e)
        {
            this.columnCache = null;
        }

        /// <summary>
        /// The first argument is the column index and input the record, as the exporter passes
        /// them. A property column reads the record's property; a log expression column asks the
        /// record for the expression's value in the units of the parent's run. A column index past
        /// the columns, or a record that does not evaluate this expression type, gives null.
        /// </summary>
        public override object GetNativeObject(int nRecord, object input, int nColumn, TableExportReason autorun)
        {
            object[] columns = this.GetColumnsCached();
            if (nRecord < 0 || nRecord >= columns.Length || input == null)
                return null;

            if (columns[nRecord] is PropertyDescriptor propDesc)
                return propDesc.GetValue(input);

            if (columns[nRecord] is T logExpression && input is IExpressionEvaluator<T> evaluator)
                return evaluator.GetExpressionValue(logExpression, this.Parent.Runtime);

            return null;
        }
    }
}
