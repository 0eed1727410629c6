/*
 * Declares a table source that keeps import and export data bindings keyed by BindingKey. Columns
 * are opaque objects that are resolved by name. Export runs for a given reason against an add-in
 * data cache, and its replication, logging, completion and script-folder arguments are optional.
 * Bindings can be saved as an opaque object for a key and restored separately for import and for
 * export.
 */
namespace Outflow {
    internal interface ITableExportSource : Notifications.IExportable {
        Statistics.TableBinding AddBinding(App.Providers.BindingKey key);
        Statistics.TableBinding GetBindingInfoFor(App.Providers.BindingKey key);
        Statistics.TableBinding GetBindingByName(string name);
        System.Collections.Generic.IEnumerable<Statistics.TableBinding> ExportBindings { get; }
        /// <summary>
        /// Only the active export binding can be changed here, through SetActiveExportBinding; the
        /// active import binding is read-only.
        /// </summary>
        Statistics.TableBinding ActiveExportBinding { get; }
        void SetActiveExportBinding(Statistics.TableBinding binding);
        Statistics.TableBinding ActiveImportBinding { get; }
        void NotifyAddInTablePropertyChanged(App.Providers.BindingKey key, string propertyName);
        void NotifyAddInTableColumnPropertyChanged(App.Providers.BindingKey key, object column, string propertyName);
        object[] GetColumns();
        string GetColumnName(object column);
        object GetColumnByName(string name);
        App.Processing.FacilityModel Parent { get; }
        string Name { get; }
        bool IsExportCandidate(GalteZa.Extensions.TableExportReason reason);
        /// <summary>
        /// Every argument after element defaults to null, so callers pass only the callbacks and
        /// replication context they need.
        /// </summary>
        Notifications.ExportResult Export(GalteZa.Extensions.TableExportReason reason, GalteZa.Extensions.IAddInDataCache dataCache, App.Processing.FacilityElement element, GalteZa.Extensions.IGridDataOpenExportReplicationContext replicationContext = null, Dorvetec.Replication.IReplicationProjectInfo projectInfo = null, System.Action<string> logMessage = null, System.Action<string, Notifications.ExportResult> exportCompleted = null, string exportScriptDataFolder = null, System.Action<string> logError = null);
        /// <summary>
        /// The returned object is opaque and is meant to be passed back to
        /// RestoreImportDataBindings or RestoreExportDataBindings.
        /// </summary>
        object SaveDataBindingsFor(App.Providers.BindingKey key);
        void RestoreImportDataBindings(object bindings);
        void RestoreExportDataBindings(object bindings);
        void NotifyGridDataExporterRemoved(global::App.Properties.GridDataExporter exporter);
    }
}
