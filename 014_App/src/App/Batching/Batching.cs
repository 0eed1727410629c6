/*
 * Declares contracts for a temporary table store. A factory creates stores, either empty or from a
 * stream, and each store manages named tables, columns and rows, reads and writes cells, and can
 * write itself to a stream. The file also declares a row-matching delegate for merging rows, a
 * resolver between definitions and reference names, a cache lookup with separate interactive and
 * planning sides, breakpoint save and restore, and small enums. Both the store and the factory are
 * IDisposable, so callers must dispose what they create.
 */
using App.Model;
using System;
using System.IO;
using App.Entities;
using ElementModel;
using ObjectRuntime;
using ElementContainer = App.Facility.FacilityModel;

namespace App.Batching
{
    /// <summary>
    /// AddOrUpdateRows takes this delegate; its bool result tells whether the given row index and
    /// values count as a match.
    /// </summary>
    internal delegate bool RowMatcher(int rowIndex, object[] values);

    /// <summary>
    /// Named constants for the indexes zero to five; each constant equals its own number.
    /// </summary>
    internal struct SlotIndexes
    {
        public const int SlotZero = 0;
        public const int SlotOne = 1;
        public const int SlotTwo = 2;
        public const int SlotThree = 3;
        public const int SlotFour = 4;
        public const int SlotFive = 5;
    }

    public enum SortOrder
    {
        Ascending = 0,
        Descending = 1,
    }

    internal interface IDefinitionResolver
    {
        ElementContainer GetDefinitionByName(string name);
        string GetReferenceNameForDefinition(ElementContainer definition);
    }

    internal interface ITempTableStore : IDisposable
    {
        /// <summary>
        /// Members named Try return a bool, while RemoveTableColumn, ClearTable and similar calls
        /// return void, so only the Try calls give the caller a result to check.
        /// </summary>
        bool TryCreateTable(string tableName, ColumnDefinition[] columns);
        bool TryRemoveTable(string tableName);
        bool TryRenameTable(string oldName, string newName);
        bool TryAddTableColumn(string tableName, string columnName, Type columnType);
        void RemoveTableColumn(string tableName, string columnName);
        bool TryRenameTableColumn(string tableName, string oldName, string newName);
        void NotifyTableColumnOrderChanged(string tableName, ColumnDefinition[] columns);
        void ClearTable(string tableName);
        void ClearAllColumnValues(string tableName, string columnName);
        bool TryGetValuesAt(string tableName, int rowIndex, string[] columnNames, object[] values);
        /// <summary>
        /// The column list comes as a delegate rather than an array, so an implementation can fetch
        /// the columns only when it needs them.
        /// </summary>
        object GetValueAt(string tableName, int rowIndex, int columnIndex, Func<ColumnDefinition[]> getColumns);
        void SetValueAt(string tableName, string columnName, int rowIndex, object value);
        void InsertRowAt(string tableName, int rowIndex);
        void RemoveRowAt(string tableName, int rowIndex);
        /// <summary>
        /// Unlike the other row calls, this one returns an int, and it applies the matcher to
        /// decide how each row is treated.
        /// </summary>
        int AddOrUpdateRows(string tableName, ColumnDefinition[] columns, int rowCount, RowMatcher matcher);
        void WriteTo(Stream stream);
        object ConvertValueToType(object value, Type requestedType);
        int GetTableCount(string tableName);
    }

    /// <summary>
    /// Each store returned here is itself IDisposable, so it needs its own disposal in addition to
    /// the factory's.
    /// </summary>
    internal interface ITempDbStoreFactory : IDisposable
    {
        ITempTableStore CreateTempDbStore();
        ITempTableStore CreateTempDbStoreFromStream(Stream stream);
        string PreferredFileExtension { get; }
    }

    internal interface ICacheInfoProvider
    {
        /// <summary>
        /// Interactive and planning lookups are separate methods with separate info strings, so the
        /// two sides are addressed independently by the same key.
        /// </summary>
        object GetInteractive(object key);
        object GetPlanning(object key);
        string InteractiveCacheInfo { get; set; }
        string PlanningCacheInfo { get; set; }
        Type CacheValueType { get; }
    }

    internal delegate void ChangeHandler(TableRow row);

    public enum ExportMode
    {
        Full = 0,
        Partial = 1,
        Summary = 2,
    }

    public enum LoadMode
    {
        Eager = 0,
        Lazy = 1,
    }

    public interface IBreakpointHost
    {
        void SetBreakpoint();
        /// <summary>
        /// ClearBreakpoint returns a token that RestoreBreakpoint accepts, so a caller that keeps
        /// the token can clear a breakpoint and later put the same one back.
        /// </summary>
        BreakpointToken ClearBreakpoint();
        void RestoreBreakpoint(BreakpointToken token);
        void OnBreakpointChanged();
        BreakpointData Breakpoint { get; }
        string BreakpointLabel();
        ArchiveContext BreakpointState();
    }

    internal interface IGroupHeader
    {
        string Name { get; set; }
        string Description { get; set; }
        bool InitiallyExpanded { get; set; }
    }
}
