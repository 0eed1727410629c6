/*
 * Presents one column of a time-indexed table as a bindable object whose rows are a
 * TimeIndexedRowList. Construction subscribes to change events from the column and the table when
 * they raise them, and Dispose removes those subscriptions and disposes the row list. A change to
 * the column's name or display name is reported as a "Name" change. A change to the table's
 * time-interval settings resets the row bindings.
 */
namespace App.Interop;

#nullable enable

using global::Resources;

using System.ComponentModel;

using GalteZa;

using global::Csv;

internal class TimeIndexedColumnBinding : System.ComponentModel.INotifyPropertyChanged, System.IDisposable
{
    internal TimeIndexedColumnBinding(GalteZa.ITable table,
                  GalteZa.ITableColumn column,
                  string name,
                  IModelResults modelResults)
    {
        this.table = table;
        this.column = column;
        this.name = name;
        // The row list is built before any subscription, so the handlers always have rows to
        // reset.
        rows = new(this.table, this.column, modelResults);
        // A column or table that does not implement INotifyPropertyChanged is simply not tracked.
        if (this.column is System.ComponentModel.INotifyPropertyChanged columnNotifier)
            columnNotifier.PropertyChanged += OnColumnPropertyChanged;
        if (this.table is System.ComponentModel.INotifyPropertyChanged tableNotifier)
            tableNotifier.PropertyChanged += OnTablePropertyChanged;
    }
    internal readonly TimeIndexedRowList rows;
    internal object? cellValue;
    internal string name;
    internal ScheduleGridBase.GridRowNode? displayStyle;
    [System.Runtime.CompilerServices.SpecialName]
    internal string GetDisplayName() => column.DisplayName;
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// The finalizer passes false, which skips unsubscribing and disposing rows, because those
    /// objects may already be finalized.
    /// </summary>
    ~TimeIndexedColumnBinding() => Dispose(false);
    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    private void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    private void Dispose(bool disposing)
    {
        // The disposed flag makes a second Dispose call do nothing.
        if (disposed) return;
        if (disposing)
        {
            if (table is System.ComponentModel.INotifyPropertyChanged tableNotifier)
                tableNotifier.PropertyChanged -= OnTablePropertyChanged;
            if (column is System.ComponentModel.INotifyPropertyChanged columnNotifier)
                columnNotifier.PropertyChanged -= OnColumnPropertyChanged;
            // Disposing rows detaches its handler from the table's row list.
            rows.Dispose();
        }
        disposed = true;
    }

    private void OnTablePropertyChanged(object? sender,
                   System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Row start and end times are read from the table, so the interval settings named here
        // lead to ResetBindings, which tells bound views to re-read every row.
        if (NameComparer.a(e.PropertyName, PropertyNameResolver<GalteZa.ITable>.A(p => p.TimeIndexedIntervalSize)) ||
            NameComparer.a(e.PropertyName, PropertyNameResolver<GalteZa.ITable>.A(p => p.TimeIndexedIntervalUnits)) ||
            NameComparer.a(e.PropertyName, PropertyNameResolver<GalteZa.ITable>.A(p => p.TimeIndexedStartTime)) ||
            NameComparer.a(e.PropertyName, "TimeIndexedIntervalUnitSubType")) rows.ResetBindings();
    }

    private void OnColumnPropertyChanged(object? sender,
                   System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Both column names map to "Name" because GetDisplayName reads column.DisplayName.
        if (NameComparer.a(e.PropertyName, "Name") ||
            NameComparer.a(e.PropertyName, "DisplayName")) RaisePropertyChanged("Name");
    }
    private readonly GalteZa.ITable table;
    private readonly GalteZa.ITableColumn column;
    private bool disposed;
}
