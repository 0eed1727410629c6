/*
 * Wraps one table column as a row item that listens for change notices from both its table and its
 * column. Changes to the table's time-index settings (interval size, interval units, start time,
 * unit subtype) reset the column's binding list. A Name or DisplayName change on the column is
 * raised again as this object's own "Name" change. Handlers are attached in the constructor only
 * when the table or column implements INotifyPropertyChanged, and Dispose detaches them and
 * disposes the binding list.
 */
using App.Services;
using Helpers;
using GalteZa;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using GanttHost = App.Interop.IModelResults;

namespace Annotations
{
  internal class TableColumnRow : INotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// Built from the same table, column and host as this row, owned by it and disposed with it.
    /// </summary>
    internal readonly TableColumnBindingList binding;

    internal object tag;
    internal string label;

    internal TimelineBase.RowNode editor;
    readonly ITable table;
    readonly ITableColumn column;
    bool disposed;

    internal string GetDisplayName() => column.DisplayName;

    public event PropertyChangedEventHandler PropertyChanged;

    internal TableColumnRow(ITable table, ITableColumn column, string label, GanttHost host)
    {
      this.table = table;
      this.column = column;
      this.label = label;
      // Assigned before the handlers are attached, since OnTablePropertyChanged calls
      // ResetBindings on it.
      binding = new TableColumnBindingList(this.table, this.column, host);
      INotifyPropertyChanged columnNotifier = this.column as INotifyPropertyChanged;
      if (columnNotifier != null)
        columnNotifier.PropertyChanged += new PropertyChangedEventHandler(OnColumnPropertyChanged);
      INotifyPropertyChanged tableNotifier = this.table as INotifyPropertyChanged;
      if (tableNotifier != null)
        tableNotifier.PropertyChanged += new PropertyChangedEventHandler(OnTablePropertyChanged);
    }

    private void OnTablePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Three names come from expressions, so they track the real property names; the subtype is
      // matched by a literal string, compared ordinally ignoring case.
      if (StringExtensions.EqualsIgnoreCaseOrdinal(e.PropertyName, ExpressionBuilder<ITable>.NameOfProperty((Expression<Func<ITable, int>>) (p => p.TimeIndexedIntervalSize)))
          || StringExtensions.EqualsIgnoreCaseOrdinal(e.PropertyName, ExpressionBuilder<ITable>.NameOfProperty((Expression<Func<ITable, TimeUnit>>) (p => p.TimeIndexedIntervalUnits)))
          || StringExtensions.EqualsIgnoreCaseOrdinal(e.PropertyName, ExpressionBuilder<ITable>.NameOfProperty((Expression<Func<ITable, DateTime>>) (p => p.TimeIndexedStartTime)))
          || StringExtensions.EqualsIgnoreCaseOrdinal(e.PropertyName, "TimeIndexedIntervalUnitSubType"))
        binding.ResetBindings();
    }

    private void OnColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Both names are reported as "Name", so listeners watch a single property.
      if (StringExtensions.EqualsIgnoreCaseOrdinal(e.PropertyName, "Name") || StringExtensions.EqualsIgnoreCaseOrdinal(e.PropertyName, "DisplayName"))
        OnPropertyChanged("Name");
    }

    /// <summary>
    /// The finalizer passes false, so it only sets the flag and leaves handlers and the binding
    /// list untouched.
    /// </summary>
    ~TableColumnRow() => Dispose(false);

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    void Dispose(bool disposing)
    {
      // Repeat calls return at once.
      if (disposed)
        return;
      if (disposing)
      {
        INotifyPropertyChanged notifyPropertyChanged = table as INotifyPropertyChanged;
        if (notifyPropertyChanged != null)
          notifyPropertyChanged.PropertyChanged -= new PropertyChangedEventHandler(OnTablePropertyChanged);
        INotifyPropertyChanged columnNotifyPropertyChanged = column as INotifyPropertyChanged;
        if (columnNotifyPropertyChanged != null)
          columnNotifyPropertyChanged.PropertyChanged -= new PropertyChangedEventHandler(OnColumnPropertyChanged);
        binding.Dispose();
      }
      disposed = true;
    }

    private void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged == null)
        return;
      PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
