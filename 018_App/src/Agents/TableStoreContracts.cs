/*
 * Declares the contracts that agent code uses to read lists, keep temporary tables, reach caches
 * and host breakpoints, along with the enums and delegates they share. No member here has a body,
 * so every rule about results belongs to the implementers. The signatures do show some of the
 * structure. Table operations are addressed by table name. Stores are disposable and come from a
 * factory that builds them either empty or from a stream. RowSelector is the callback that
 * AddOrUpdateRows takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IEventToken = AgentStatistics.ScheduledItem;

namespace Agents
{
    /// <summary>
    /// Every item read takes an ElementRunSpace argument, so the caller must supply the run space
    /// on each call rather than binding it once.
    /// </summary>
    internal interface IListSource
    {
        string Name { get; }

        Dorvetec.ExpressionResultType ExpressionResultTypeHint { get; }

        Dorvetec.ElementIconIndex ElementIconIndex { get; }

        bool IsValid(global::App.Elements.ElementRunSpace elementRunSpace);

        IEnumerable<global::Engine.ExpressionValue> GetItems(global::App.Elements.ElementRunSpace elementRunSpace);

        global::Engine.ExpressionValue GetFirstItem(global::App.Elements.ElementRunSpace elementRunSpace);

        global::Engine.ExpressionValue GetLastItem(global::App.Elements.ElementRunSpace elementRunSpace);

        int GetItemCount(global::App.Elements.ElementRunSpace elementRunSpace);
    }

    /// <summary>
    /// Disposable store of named temporary tables; columns are named by string in most members,
    /// while GetValueAt addresses a column by position.
    /// </summary>
    internal interface ITempTableStore : IDisposable
    {
        /// <summary>
        /// The Try members return a bool the caller can check, whereas the void members such as
        /// RemoveTableColumn and ClearTable give no result to test.
        /// </summary>
        bool TryCreateTable(string tableName, gd[] columns);

        bool TryRemoveTable(string tableName);

        bool TryRenameTable(string tableName, string newTableName);

        bool TryAddTableColumn(string tableName, string columnName, Type columnType);

        void RemoveTableColumn(string tableName, string columnName);

        bool TryRenameTableColumn(string tableName, string columnName, string newColumnName);

        void NotifyTableColumnOrderChanged(string tableName, gd[] columns);

        void ClearTable(string tableName);

        void ClearAllColumnValues(string tableName, string columnName);

        /// <summary>
        /// The values array is supplied by the caller for the method to fill, so reading a row
        /// needs no new array per call.
        /// </summary>
        bool TryGetValuesAt(string tableName, int rowIndex, string[] columnNames, object[] values);

        /// <summary>
        /// Columns come through a delegate, so the column list is obtained only if and when the
        /// implementation calls getColumns.
        /// </summary>
        object GetValueAt(string tableName, int rowIndex, int columnIndex, Func<gd[]> getColumns);

        void SetValueAt(string tableName, string columnName, int rowIndex, object value);

        void InsertRowAt(string tableName, int rowIndex);

        void RemoveRowAt(string tableName, int rowIndex);

        /// <summary>
        /// rowSelector is a RowSelector, which gets a row index and an object array and answers
        /// with a bool.
        /// </summary>
        int AddOrUpdateRows(string tableName, gd[] columns, int rowCount, RowSelector rowSelector);

        /// <summary>
        /// Writes the store out to a stream; CreateTempDbStoreFromStream on ITempTableStoreFactory
        /// is the member that builds a store from a stream.
        /// </summary>
        void WriteTo(Stream stream);

        object ConvertValueToType(object value, Type requestedType);

        int GetTableCount(string tableName);
    }

    /// <summary>
    /// The factory is disposable on its own, apart from each store it creates.
    /// </summary>
    internal interface ITempTableStoreFactory : IDisposable
    {
        ITempTableStore CreateTempDbStore();

        ITempTableStore CreateTempDbStoreFromStream(Stream stream);

        string PreferredFileExtension { get; }
    }

    /// <summary>
    /// Offers one getter and one settable info string for interactive use and another pair for
    /// planning, the same two cases StorageScope names.
    /// </summary>
    internal interface ICacheProvider
    {
        object GetInteractive(object key);

        object GetPlanning(object key);

        string InteractiveCacheInfo { get; set; }

        string PlanningCacheInfo { get; set; }

        Type CacheType { get; }
    }

    internal delegate void RowChangedHandler(IEventToken token);

    public enum StorageMode
    {
        InMemory,
        TempFile,
        Persistent
    }

    public enum StorageScope
    {
        Interactive,
        Planning
    }

    /// <summary>
    /// ClearBreakpoint returns a ProviderBinding of the type RestoreBreakpoint accepts, so a caller
    /// can keep that value to put a cleared breakpoint back.
    /// </summary>
    public interface IBreakpointHost
    {
        void SetBreakpoint();

        ProviderBinding ClearBreakpoint();

        void RestoreBreakpoint(ProviderBinding binding);

        void OnBreakpointChanged();

        App.Providers.nq Breakpoint { get; }

        string GetBreakpointName();

        Grids.ModelRecord GetBreakpointState();
    }

    /// <summary>
    /// The callback parameter of ITempTableStore.AddOrUpdateRows: it receives a row index and that
    /// call's values and returns a bool.
    /// </summary>
    internal delegate bool RowSelector(int rowIndex, object[] values);

    /// <summary>
    /// Holds only constants for positions 0 to 5 and no instance fields, so it serves as a named
    /// home for them.
    /// </summary>
    internal struct ColumnIndexes
    {
        public const int ColumnZero = 0;
        public const int ColumnOne = 1;
        public const int ColumnTwo = 2;
        public const int ColumnThree = 3;
        public const int ColumnFour = 4;
        public const int ColumnFive = 5;
    }

    public enum StorageCompression
    {
        None,
        Compressed
    }
}
