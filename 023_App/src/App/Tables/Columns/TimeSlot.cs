/*
 * Shows one cell of a time-indexed table column as a model item: it keeps the binding list, the
 * property that supplies its text, and a row index. StartTime and EndTime are read from the table
 * row at that index each time they are asked for. When rows shift, UpdateRowIndex stores the new
 * index and raises change notices for both times so bound views read them again.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Annotations;
using App.Services;
using GalteZa;

namespace App.Tables.Columns
{
    internal class TimeSlot : ModelItem
    {
        private readonly TableColumnBindingList columnList;
        private readonly IProperty property;
        private int rowIndex;

        [Obfuscation]
        public DateTime StartTime => ((IRow) this.columnList.table.Rows[this.rowIndex]).TimeIndexedStartTime;

        [Obfuscation]
        public DateTime EndTime => ((IRow) this.columnList.table.Rows[this.rowIndex]).TimeIndexedEndTime;

        [Obfuscation]
        public override string Text => this.property.Value;

        internal TimeSlot(TableColumnBindingList columnList, IProperty property, int rowIndex, object item)
            : base(item)
        {
            this.columnList = columnList;
            this.property = property;
            this.rowIndex = rowIndex;
        }

        internal void UpdateRowIndex(int num)
        {
            this.rowIndex = num;
            this.RaisePropertyChanged(ExpressionBuilder<TimeSlot>.NameOfProperty((Expression<Func<TimeSlot, DateTime>>) (p => p.StartTime)));
            this.RaisePropertyChanged(ExpressionBuilder<TimeSlot>.NameOfProperty((Expression<Func<TimeSlot, DateTime>>) (p => p.EndTime)));
        }

        /// <summary>
        /// The row number is one-based for display: rowIndex 0 is shown as row 1.
        /// </summary>
        internal override LogEntryBuilder GetTooltipInfo() => new LogEntryBuilder(columnList.table, columnList.column, this.rowIndex + 1, this.StartTime, this.EndTime, this.Text);
    }
}
