/*
 * Declares a table exporter that keeps named data bindings for importer tables. It adds bindings
 * and finds them by table or by name, lists import and export bindings, and tracks an active
 * export and an active import binding. It also passes on property changes of add-in tables and
 * their columns, exposes columns as an array or by name, and exports for a given reason. Binding
 * state is saved for each table as untyped data and restored separately for import and export.
 */
using ElementContainer = App.Facility.FacilityModel;
using DataBindingInfo = App.Definitions.NamedDataBinding;
using ExportDataBase = ValueProviders.ImporterBase;
using RunCompletion = PropertyGrid.ExportResult;
using IProjectInfo = AddInLoader.IReplicationInfo;
namespace ValueProviders;
using System.Collections.Generic;
using PropertyGrid;
using Statistics;
using DataStorage;
using GalteZa.Extensions;
using App.Validation;
using System;
using LinkedElement = App.Facility.AttachedObjectType;
using GridDataExporter = App.Properties.GridDataExporter;
/// <summary>
/// Aliases above rename types; for example, DataBindingInfo is App.Definitions.NamedDataBinding and
/// ExportDataBase is ValueProviders.ImporterBase.
/// </summary>
internal interface ITableBindings : ITableExporter
{
    DataBindingInfo AddBinding(ExportDataBase table);
    DataBindingInfo GetBindingInfoFor(ExportDataBase table);
    DataBindingInfo GetBindingByName(string name);
    IEnumerable<DataBindingInfo> ExportBindings { get; }
    IEnumerable<DataBindingInfo> GetImportBindings();
    IEnumerable<DataBindingInfo> GetExportBindings();
    DataBindingInfo ActiveExportBinding { get; }
    /// <summary>
    /// Only the export side has a setter method; ActiveImportBinding is read-only through this
    /// interface.
    /// </summary>
    void SetActiveExportBinding(DataBindingInfo binding);
    DataBindingInfo ActiveImportBinding { get; }
    void NotifyAddInTablePropertyChanged(ExportDataBase table, string propertyName);
    void NotifyAddInTableColumnPropertyChanged(ExportDataBase table, object column, string propertyName);
    object[] GetColumns();
    string GetColumnName(object column);
    object GetColumnByName(string name);
    ElementContainer Parent { get; }
    string Name { get; }
    /// <summary>
    /// Takes the same reason type that Export accepts.
    /// </summary>
    bool IsExportCandidate(TableExportReason reason);
    /// <summary>
    /// Every parameter after element defaults to null, so a call may pass only the reason, the data
    /// cache and the element. The remaining callbacks are optional hooks for logging, status and
    /// completion.
    /// </summary>
    RunCompletion Export(TableExportReason reason, IAddInDataCache dataCache, LinkedElement element, IGridDataOpenExportReplicationContext replicationContext = null, IProjectInfo projectInfo = null,
		Action<string> logMessage = null, Action<string, RunCompletion> onExported = null, string exportScriptDataFolder = null, Action<string> reportStatus = null);
    /// <summary>
    /// Returns untyped data that callers later pass back to RestoreImportDataBindings or
    /// RestoreExportDataBindings.
    /// </summary>
    object SaveDataBindingsFor(ExportDataBase table);
    void RestoreImportDataBindings(object data);
    void RestoreExportDataBindings(object data);
    void NotifyGridDataExporterRemoved(GridDataExporter exporter);
}
