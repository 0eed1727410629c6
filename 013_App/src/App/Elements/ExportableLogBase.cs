/*
 * Exposes one log of a FacilityModel as an exportable table and keeps the list of export bindings
 * that connect it to GridDataExporter add-ins. Columns come from the ITypedList that columnsFunc
 * returns for the runtime's results writer, followed by the add-in expression columns, and are
 * cached. Rows come from the same function, or from rowsFunc when a row filter is given. Export
 * and TryExport check the export settings and IsExportCandidate, then pass this object, or a
 * surrogate, to the active binding's exporter. Binding add, remove, save and restore keep bindings
 * and activeExportBinding in step, and WriteXml and ReadLogs persist the trigger flags and
 * bindings under matching element names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Dorvetec;
using Dorvetec.Utils;
using GalteZa;
using GalteZa.Extensions;
using App.Properties;
using App.Facility;
using Engine;
using Parsing;
using App.Diagnostics;
using AddInContexts;
using AddInLoader;
using PropertyGrid;
using App.Expressions2;
using App.Definitions;
using App.ResourceLocations;
using ValueProviders;
using static Parsing.XmlHelper;

namespace App.Elements
{
    /// <summary>
    /// Subclasses supply only GetNativeObject; column and row lookup, binding management, export
    /// triggering and XML persistence are shared here.
    /// </summary>
    internal abstract class ExportableLogBase : ITableBindings, ITableExporter, IDataExportBindings
    {
        /// <summary>
        /// ReadLogs matches saved XML to live instances by this value, using ordinal equality.
        /// </summary>
        private readonly string name;
        private readonly FacilityModel parent;
        /// <summary>
        /// Its result is used twice: as an ITypedList for columns in CreateColumns, and as the row
        /// sequence in GetRowsFor when no row filter is given.
        /// </summary>
        private readonly Func<IModelLogs, object> columnsFunc;
        /// <summary>
        /// Used only by GetRowsFor when a row filter is passed.
        /// </summary>
        private readonly Func<IRowFilter, object> rowsFunc;
        /// <summary>
        /// Appended after the typed-list columns, so these occupy the tail of the column array.
        /// </summary>
        private readonly IEnumerable<LogExpressionBase> addInColumns;
        /// <summary>
        /// Per-trigger switches read by IsExportCandidate; each one is saved and loaded by name in
        /// WriteXml and ReadLogs.
        /// </summary>
        private bool exportOnPlanRunComplete;
        private bool exportOnRiskAnalysisRunComplete;
        private bool exportOnPublishPlan;
        private bool exportOnEndOfReplication;
        private bool exportOnProjectSave;
        private bool exportPlanOnProjectSave;
        /// <summary>
        /// Order matters here. RemoveBinding and RestoreBinding, and the save/restore pair, record
        /// and reinsert bindings by index, and RemoveBinding picks the next active binding by
        /// position.
        /// </summary>
        protected readonly List<NamedDataBinding> bindings = new List<NamedDataBinding>();
        private const string XmlElementName = "ExportableLog";
        /// <summary>
        /// Number of typed-list property columns left after filtering, so column indexes at or
        /// above it are add-in columns. It is only set when the column source is an ITypedList.
        /// </summary>
        protected int columnCount;
        /// <summary>
        /// Null means the columns are not built yet. An empty array is non-null and is kept, so
        /// columns are rebuilt only after a subclass resets this to null.
        /// </summary>
        protected object[] columnCache;
        /// <summary>
        /// The code here sets this only to null or to a binding held in bindings, except the
        /// explicit IDataExportBindings setter, which stores the value as given.
        /// </summary>
        private NamedDataBinding activeExportBinding;
        /// <summary>
        /// Checked by AddBinding and entered by ReadBindings around AddIn.AddItem.
        /// </summary>
        private readonly UpdateLock updateLock = new UpdateLock(null);

        /// <summary>
        /// Implemented by subclasses; GetString converts its result with ToString.
        /// </summary>
        public abstract object GetNativeObject(int nRecord, object input, int nColumn, TableExportReason autorun);

        public ExportableLogBase(string name, FacilityModel par, Func<IModelLogs, object> columnsfunc, IEnumerable<LogExpressionBase> addincolumns, Func<IRowFilter, object> rowsfunc)
        {
            this.name = name;
            this.parent = par;
            this.columnsFunc = columnsfunc;
            this.rowsFunc = rowsfunc;
            this.addInColumns = addincolumns;
        }

        public string Name
        {
            get { return this.name; }
        }

        public FacilityModel Parent
        {
            get { return this.parent; }
        }

        public bool GetExportOnPlanRunComplete()
        {
            return this.exportOnPlanRunComplete;
        }

        public void SetExportOnPlanRunComplete(bool val)
        {
            this.exportOnPlanRunComplete = val;
        }

        public bool GetExportOnRiskAnalysisRunComplete()
        {
            return this.exportOnRiskAnalysisRunComplete;
        }

        public void SetExportOnRiskAnalysisRunComplete(bool val)
        {
            this.exportOnRiskAnalysisRunComplete = val;
        }

        public bool GetExportOnPublishPlan()
        {
            return this.exportOnPublishPlan;
        }

        public void SetExportOnPublishPlan(bool val)
        {
            this.exportOnPublishPlan = val;
        }

        public bool GetExportOnEndOfReplication()
        {
            return this.exportOnEndOfReplication;
        }

        public void SetExportOnEndOfReplication(bool val)
        {
            this.exportOnEndOfReplication = val;
        }

        public bool GetExportOnProjectSave()
        {
            return this.exportOnProjectSave;
        }

        public void SetExportOnProjectSave(bool val)
        {
            this.exportOnProjectSave = val;
        }

        public bool GetExportPlanOnProjectSave()
        {
            return this.exportPlanOnProjectSave;
        }

        public void SetExportPlanOnProjectSave(bool val)
        {
            this.exportPlanOnProjectSave = val;
        }

        /// <summary>
        /// Builds the column array on first use and returns the same instance afterwards.
        /// </summary>
        protected object[] GetColumnsCached()
        {
            if (this.columnCache == null)
            {
                this.columnCache = this.CreateColumns();
            }

            return this.columnCache;
        }

        public NamedDataBinding GetActiveExportBinding()
        {
            return this.activeExportBinding;
        }

        private void SetActiveBinding(NamedDataBinding val)
        {
            this.activeExportBinding = val;
        }

        /// <summary>
        /// Ignores bindings not in the list, including null, so this path never makes an outside
        /// binding active.
        /// </summary>
        public void ActivateBinding(NamedDataBinding binding)
        {
            if (! this.bindings.Contains(binding))
                return;

            this.SetActiveBinding(binding);
        }

        public bool HasActiveExportBinding()
        {
            return this.GetActiveExportBinding() != null;
        }

        public IEnumerable<NamedDataBinding> ExportBindings
        {
            get { return this.bindings; }
        }

        public IEnumerable<NamedDataBinding> GetExportBindings()
        {
            return this.bindings;
        }

        /// <summary>A log is only exported, so it has no import bindings (as ActiveImportBinding is null).</summary>
        public IEnumerable<NamedDataBinding> GetImportBindings()
        {
            return Enumerable.Empty<NamedDataBinding>();
        }

        /// <summary>
        /// Adds at most one binding per table. A new binding goes to the end of the list and
        /// becomes active. If the table already has a binding, null is returned and nothing
        /// changes. While updateLock.A() is true, nothing is added and the existing binding for the
        /// table is returned instead.
        /// </summary>
        public NamedDataBinding AddBinding(ImporterBase table)
        {
            if (this.updateLock.A())
                return this.bindings.First((bind) => bind.AddIn == table);

            if (! this.bindings.Any((bind) => bind.AddIn == table))
            {
                NamedDataBinding bind = new NamedDataBinding(this, table);
                this.bindings.Add(bind);
                this.SetActiveBinding(this.bindings[this.bindings.Count - 1]);

                return bind;
            }

            return null;
        }

        /// <summary>
        /// Returns null if the binding is not held; otherwise returns a RemovedBindingState for
        /// RestoreBinding. Whenever bindings remain, the one now at the removed index becomes
        /// active, even when the removed binding was not active, and past the end the index wraps
        /// to the first. Example: in [A,B,C] with B active, removing B leaves [A,C] and makes C
        /// active; removing C from [A,B,C] gives index 2 &gt;= 2, so A becomes active.
        /// </summary>
        public object RemoveBinding(NamedDataBinding binding)
        {
            if (!this.bindings.Contains(binding))
                return null;

            int index = this.bindings.IndexOf(binding);
            RemovedBindingState unremoveParams = new RemovedBindingState() {Index = index, Binding = binding};

            this.bindings.Remove(binding);
            // WasActive is recorded before the selection below overwrites the active binding.
            if (this.GetActiveExportBinding() == binding)
            {
                unremoveParams.WasActive = true;
                this.SetActiveBinding(null);
            }

            if (this.bindings.Count > 0)
            {
                if(index >= this.bindings.Count)
                    index = 0;

                this.SetActiveBinding(this.bindings[index]);
            }

            // The add-in's link is dropped last, after the list and the active binding are
            // settled.
            binding.AddIn?.RemoveItemLink(binding);
            return unremoveParams;
        }

        /// <summary>
        /// Reverses RemoveBinding using its token; any other object is ignored. The binding goes
        /// back at its old index and becomes active only if it was active when removed. Otherwise
        /// the active binding chosen during removal stays.
        /// </summary>
        public void RestoreBinding(object unremoveParams)
        {
            if(unremoveParams is RemovedBindingState irp)
            {
                this.bindings.Insert(irp.Index, irp.Binding);
                if(irp.WasActive)
                    this.SetActiveBinding(irp.Binding);

                irp.Binding.AddIn?.AddItemLink(irp.Binding);
            }
        }

        /// <summary>
        /// Returns null when the table has no binding.
        /// </summary>
        public NamedDataBinding GetBindingInfoFor(ImporterBase table)
        {
            return this.bindings.FirstOrDefault((NamedDataBinding bind) => bind.AddIn == table);
        }

        /// <summary>
        /// Does nothing for a log, and neither does the column variant below.
        /// </summary>
        public void NotifyAddInTablePropertyChanged(ImporterBase table, string propertyName)
        {
        }

        public void NotifyAddInTableColumnPropertyChanged(ImporterBase table, object column, string propertyName)
        {
        }

        /// <summary>
        /// Null when there is no active binding.
        /// </summary>
        public string GetActiveBindingName()
        {
            return this.GetActiveExportBinding()?.GetSummary(this.Parent.HXo);
        }

        /// <summary>
        /// Builds the column list from the filtered PropertyDescriptors of the ITypedList, then
        /// adds every add-in column. Without a runtime, or when columnsFunc returns null, the
        /// result is empty. If the result is not an ITypedList, only add-in columns are returned
        /// and columnCount keeps its previous value.
        /// </summary>
        private object[] CreateColumns()
        {
            if (this.Parent.Runtime == null)
                return Array.Empty<object>();

            // Columns always come from the normal results writer, even when rows are later taken
            // from the plan results writer.
            object items = this.columnsFunc(this.Parent.Runtime.ResultsWriter());
            if (items != null)
            {
                ITypedList typeList = items as ITypedList;
                List<object> properties = new List<object>();

                if (typeList != null)
                {
                    // GetItemProperties(null) gives the top-level properties of the list items.
                    PropertyDescriptorCollection pdc = typeList.GetItemProperties(null);
                    for (int i = 0; i < pdc.Count; i++)
                    {
                        // The loop skips collection-valued properties, LogExpressionResultStore<,>
                        // properties, properties marked Browsable(false) or ColumnOptions with
                        // Visible = false, and ILogExpressionDescriptor descriptors. Example: five
                        // properties, one Browsable(false) and one ICollection, give columnCount
                        // 3, and two add-in columns then make an array of 5.
                        if (typeof(ICollection).IsAssignableFrom(pdc[i].PropertyType))
                            continue;
                        if (pdc[i].PropertyType.IsGenericType && pdc[i].PropertyType.GetGenericTypeDefinition() == typeof(LogExpressionResultStore<,>))
                            continue;
                        if (pdc[i].Attributes.Matches(new BrowsableAttribute(false)))
                            continue;
                        if (pdc[i].Attributes.Matches(new ColumnOptionsAttribute() {Visible = false}))
                            continue;
                        if (pdc[i] is ILogExpressionDescriptor)
                            continue;

                        properties.Add(pdc[i]);
                    }

                    this.columnCount = properties.Count;
                }

                foreach (LogExpressionBase column in this.addInColumns)
                    properties.Add(column);

                return properties.ToArray();
            }

            return Array.Empty<object>();
        }

        public object[] GetColumns()
        {
            return this.GetColumnsCached();
        }

        /// <summary>
        /// Handles both kinds of column that CreateColumns produces, and returns null for anything
        /// else.
        /// </summary>
        public string GetColumnName(object column)
        {
            if (column is PropertyDescriptor propDesc)
                return propDesc.Name;

            if (column is LogExpressionBase xvColumn)
                return xvColumn.GetName();

            return null;
        }

        /// <summary>
        /// Linear, case-sensitive search over the cached columns. The first match wins, so a
        /// property column shadows an add-in column with the same name.
        /// </summary>
        public object GetColumnByName(string columnName)
        {
            foreach (object column in this.GetColumnsCached())
            {
                if (column is PropertyDescriptor propDesc && propDesc.Name == columnName)
                    return column;

                if (column is LogExpressionBase xvColumn && xvColumn.GetName() == columnName)
                    return column;
            }

            return null;
        }

        /// <summary>
        /// Property columns export with Name as the key and DisplayName as the caption. Add-in
        /// columns use GetName for both and GetDataType for the type. exportReason is not used.
        /// </summary>
        public List<GridDataExporter.ColumnInfo> GetExportColumns(TableExportReason exportReason)
        {
            List<GridDataExporter.ColumnInfo> columns = new List<GridDataExporter.ColumnInfo>();
            foreach (object column in this.GetColumnsCached())
            {
                if(column is PropertyDescriptor propDesc)
                    columns.Add(new GridDataExporter.ColumnInfo(propDesc.Name, propDesc.DisplayName, propDesc.PropertyType, GridDataExportColumnType.Data, false, null, null));
                else if (column is LogExpressionBase xvColumn)
                    columns.Add(new GridDataExporter.ColumnInfo(xvColumn.GetName(), xvColumn.GetName(), xvColumn.GetDataType(), GridDataExportColumnType.Data, false, null, null));
            }

            return columns;
        }

        public IEnumerable<object> GetRows(TableExportReason exportReason)
        {
            return this.GetRowsFor(exportReason, null);
        }

        /// <summary>
        /// With a row filter, rows come from rowsFunc. Otherwise columnsFunc is applied to the plan
        /// results writer when GridDataExporter.IsExportReason(exportReason) is true, and to the
        /// normal results writer when it is false. The as cast yields null when the source is not
        /// an IEnumerable&lt;object&gt;. With no filter and no runtime, the result is empty.
        /// </summary>
        public IEnumerable<object> GetRowsFor(TableExportReason exportReason, IRowFilter table)
        {
            IEnumerable<object> items = null;
            if (table != null)
            {
                items = this.rowsFunc(table) as IEnumerable<object>;
            }
            else
            {
                if (this.Parent.Runtime == null)
                    return Array.Empty<object>();

                IModelLogs foundTableSet = GridDataExporter.IsExportReason(exportReason) ? this.Parent.Runtime.PlanResultsWriter() : this.Parent.Runtime.ResultsWriter();
                items = this.columnsFunc(foundTableSet) as IEnumerable<object>;
            }

            return items;
        }

        /// <summary>
        /// Null when the cell value is null.
        /// </summary>
        public string GetString(int nRecord, object input, int nColumn, TableExportReason autorun)
        {
            return this.GetNativeObject(nRecord, input, nColumn, autorun)?.ToString();
        }
        
        // This is NOT the export candidate! The objects under the GridDataExporter may still not be export candidates
        public bool IsExportCandidate(TableExportReason exportReason)
        {
            bool isCandidate = true;
            bool notInSession = !this.Parent.ShouldExportBoundLogs();

            switch (exportReason)
            {
                case TableExportReason.RunPlanComplete:
                    if (!(this.GetExportOnPlanRunComplete() && this.GetActiveExportBinding()?.GetExportConnector() != null &&!notInSession))
                        isCandidate = false;
                    break;
                case TableExportReason.RunRiskAnalysisComplete:
                    if (!(this.GetExportOnRiskAnalysisRunComplete() && this.GetActiveExportBinding()?.GetExportConnector() != null && !notInSession))
                        isCandidate = false;
                    break;
                case TableExportReason.ProjectSaved:
                    if (!(this.GetExportOnProjectSave() && this.GetActiveExportBinding()?.GetExportConnector() != null && !notInSession))
                        isCandidate = false;
                    break;
                case TableExportReason.PublishPlan:
                    if (!(this.GetExportOnPublishPlan() && this.GetActiveExportBinding()?.GetExportConnector() != null && !notInSession))
                        isCandidate = false;
                    break;
                case TableExportReason.EndOfReplicationToRecordLogValues:
                    if (!(this.GetExportOnEndOfReplication() && this.GetActiveExportBinding()?.GetExportConnector() != null && !notInSession))
                        isCandidate = false;
                    break;
                // RunAtPlanSave is gated by the plan-on-save flag, not by ExportOnProjectSave.
                case TableExportReason.RunAtPlanSave:
                    if (!(this.GetExportPlanOnProjectSave() && this.GetActiveExportBinding()?.GetExportConnector() != null && !notInSession))
                        isCandidate = false;
                    break;
            }

            return isCandidate;
        }

        /// <summary>
        /// Same as ExportInternal with no surrogate source.
        /// </summary>
        public ExportResult Export(TableExportReason exportReason, IAddInDataCache dataCache, AttachedObjectType privateData, IGridDataOpenExportReplicationContext openContext = null, IReplicationInfo userEvents = null, Action<string> exportingNotice = null, Action<string, ExportResult> resultsNotice = null, string exportScriptDataFolder = null, Action<string> scriptDebugErrorNotice = null)
        {
            return this.ExportInternal(exportReason, null, dataCache, privateData, openContext, userEvents, exportingNotice, resultsNotice, exportScriptDataFolder, scriptDebugErrorNotice);
        }

        /// <summary>
        /// Checks run in this order: the export settings, IsExportCandidate, then a non-null
        /// exporter on the active binding. createSurrogateParent can substitute another
        /// ITableBindings as the data source; a null result falls back to this.
        /// </summary>
        public ExportResult ExportInternal(TableExportReason exportReason, Func<ExportableLogBase, ITableBindings> createSurrogateParent, IAddInDataCache dataCache,
            AttachedObjectType privateData, IGridDataOpenExportReplicationContext openContext = null,
            IReplicationInfo userEvents = null, Action<string> exportingNotice = null, Action<string, ExportResult> resultsNotice = null,
            string exportScriptDataFolder = null, Action<string> scriptDebugErrorNotice = null)
        {
            if (!ExportSettings.A(this.Parent.HXo).Bk())
                return ExportResult.CmY;

            // This handles checking the export reason
            if(!this.IsExportCandidate(exportReason))
                return new ExportResult(true); // Operation considered canceled because we just it over because we can't export now.

            // This handles what to export.
            GridDataExporter gdExporter = this.GetActiveExportBinding()?.GetExportConnector();
            // Reached when there is no active binding or it has no connector. IsExportCandidate
            // already rejects this case for the listed reasons, so here it matters only for the
            // others.
            if (gdExporter == null)
                return ExportResult.CmY;

            try
            {
                exportingNotice?.Invoke(this.Name);

                // Unless the caller passes a handler, script errors go to the facility log as
                // Python messages.
                scriptDebugErrorNotice ??= this.ReportScriptError;

                GridDataExporter.ExportResult gdData = gdExporter.OpenExport(
                    createSurrogateParent?.Invoke(this) ?? this,
                    exportReason,
                    GridDataExportType.LogOrTable,
                    dataCache, privateData, openContext, userEvents, exportScriptDataFolder,
                    scriptDebugErrorNotice);

                // When GetIncludeDetails() is true, the exporter's own result is not inspected;
                // Cmx is reported and returned.
                if (gdData.GetIncludeDetails())
                {
                    resultsNotice?.Invoke(this.Name, ExportResult.Cmx);
                    return ExportResult.Cmx;
                }

                // Failures become exceptions so that the catch below reports them to resultsNotice
                // before rethrowing. The message is included only when the exporter supplied one.
                if(gdData.GetResult() != GridDataOperationResult.Success)
                {
                    if (!string.IsNullOrEmpty(gdData.GetMessage()))
                        throw new DorvetecRuntimeException($"Error exporting from bound data for log '{this.Name}'\nMessage: {gdData.GetMessage()}");

                    throw new DorvetecRuntimeException($"Error exporting from bound data for log '{this.Name}'");
                }

                // Only success reaches this point, so both success arguments are true and the
                // exporter's message is passed on.
                ExportResult results = new ExportResult(gdData.GetResult() == GridDataOperationResult.Success, gdData.GetMessage(),
                    null,
                    false,
                    gdData.GetResult() == GridDataOperationResult.Success);

                resultsNotice?.Invoke(this.Name, results);
                return results;
            }
            catch (Exception e)
            {
                // Every exception, including those thrown just above, is reported as a failure and
                // then rethrown unchanged.
                resultsNotice?.Invoke(this.Name, ExportResult.Failure(e.Message));
                throw;
            }
        }

        public bool HasBindings()
        {
            return this.bindings.Count > 0;
        }

        public NamedDataBinding ActiveImportBinding
        {
            get { return null; }
        }

        public NamedDataBinding ActiveExportBinding
        {
            get { return this.GetActiveExportBinding(); }
        }

        /// <summary>
        /// Element and flag names here must match the ones read in ReadLogs. ActiveBindingName is
        /// written before the Exporter elements, so ReadBindings already knows it when each binding
        /// is read. If several bindings share that name, the last one read becomes active.
        /// </summary>
        public void WriteXml(XmlWriter writer, XmlWriteContext binding)
        {
            writer.WriteStartElement(XmlElementName);
            B(writer, "Name", this.Name);

            XmlHelper.A(writer, "ExportOnPlanRunComplete", this.GetExportOnPlanRunComplete());
            XmlHelper.A(writer, "ExportOnRiskAnalysisRunComplete", this.GetExportOnRiskAnalysisRunComplete());
            XmlHelper.A(writer, "ExportOnProjectSave", this.GetExportOnProjectSave());
            XmlHelper.A(writer, "ExportOnPublishPlan", this.GetExportOnPublishPlan());
            XmlHelper.A(writer, "ExportOnEndOfReplicationToRecordLogValues", this.GetExportOnEndOfReplication());
            XmlHelper.A(writer, "ExportPlanOnProjectSave", this.GetExportPlanOnProjectSave());

            // Export bindings.
            writer.WriteStartElement("ExportBindings");
            if (this.GetActiveExportBinding() != null)
                XmlHelper.B(writer, "ActiveBindingName", this.GetActiveExportBinding().Name);

            foreach (NamedDataBinding lgb in this.bindings)
                lgb.WriteXml(writer, binding, "Exporter");

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Matches each saved element to an existing item by Name. For elements whose name has no
        /// item, the flags are not applied and the bindings callback returns false. ecf is shared
        /// by both lambdas, so the flags callback has to run before the bindings callback for the
        /// same element.
        /// </summary>
        public static bool ReadLogs(XmlReader reader, LoadContext result, IEnumerable<ExportableLogBase> items, FacilityModel parent)
        {
            ExportableLogBase ecf = null;
            return XmlHelper.A(reader, XmlElementName,
                (e) =>
                {
                    string name = null;
                    XmlHelper.A(e, "Name", (n) => name = n);
                    ecf = items.FirstOrDefault((i) => i.Name == name);

                    if (ecf != null)
                    {
                        XmlHelper.A(e, "ExportOnPlanRunComplete", ecf.SetExportOnPlanRunComplete);
                        XmlHelper.A(e, "ExportOnRiskAnalysisRunComplete", ecf.SetExportOnRiskAnalysisRunComplete);
                        XmlHelper.A(e, "ExportOnProjectSave", ecf.SetExportOnProjectSave);
                        XmlHelper.A(e, "ExportOnPublishPlan", ecf.SetExportOnPublishPlan);
                        XmlHelper.A(e, "ExportOnEndOfReplicationToRecordLogValues", ecf.SetExportOnEndOfReplication);
                        XmlHelper.A(e, "ExportPlanOnProjectSave", ecf.SetExportPlanOnProjectSave);
                    }
                },
                (r) => ecf == null ? false : ecf.ReadBindings(r, result));
        }

        /// <summary>
        /// Adds bindings straight to the list rather than through AddBinding, so there is no
        /// duplicate check and the active binding is set only by the saved name. A binding that
        /// fails to read makes the callback return false. The add-in's AddItem(this) is called
        /// inside the updateLock.b() scope.
        /// </summary>
        private bool ReadBindings(XmlReader reader, LoadContext result)
        {
            string activeBindName = null;
            return XmlHelper.A(reader, "ExportBindings",
                (bindings) =>
                {
                    XmlHelper.A(reader, "ActiveBindingName", (bindName) => activeBindName = bindName);
                },
                (bindings) =>
                {
                    NamedDataBinding lgb = NamedDataBinding.ReadBinding(bindings, result, null, this, "Exporter", this.Parent.GetGridExporters(), out var _, out var _);

                    if (lgb != null)
                    {
                        this.bindings.Add(lgb);

                        if (lgb.AddIn != null)
                        {
                            using (this.updateLock.b())
                            {
                                lgb.AddIn.AddItem(this);
                            }
                        }

                        if(lgb.Name == activeBindName)
                            this.SetActiveBinding(lgb);

                        return true;
                    }

                    return false;
                }
            );
        }

        /// <summary>
        /// Ordinal, case-sensitive match, whereas the explicit string indexer below matches
        /// case-insensitively.
        /// </summary>
        public NamedDataBinding GetBindingByName(string name)
        {
            foreach (NamedDataBinding bind in this.bindings)
            {
                if (bind.Name == name)
                    return bind;
            }

            return null;
        }

        /// <summary>
        /// Goes through ActivateBinding, unlike the explicit interface setter, and so ignores
        /// bindings not in the list.
        /// </summary>
        public void SetActiveExportBinding(NamedDataBinding value)
        {
            this.ActivateBinding(value);
        }
        #region IDataExportBindings implementation

        IDataExportBinding IDataExportBindings.ActiveExportBinding {
            get
            {
                return this.ActiveExportBinding;
            }
            set
            {
                // Sets the value directly without the membership check; anything that is not a
                // NamedDataBinding becomes null.
                this.SetActiveBinding(value as NamedDataBinding);
            }
        }

        int IDorvetecCollection<IDataExportBinding>.Count
        {
            get { return this.bindings.Count; }
        }

        IDataExportBinding IDorvetecCollection<IDataExportBinding>.this[int index]
        {
            get { return this.bindings[index]; }
        }

        /// <summary>
        /// Rejects null and empty names, then compares case-insensitively and returns null when
        /// nothing matches.
        /// </summary>
        IDataExportBinding INamedDorvetecCollection<IDataExportBinding>.this[string name]
        {
            get
            {
                if (name == null)
                    throw new ArgumentNullException("name");

                if (string.IsNullOrEmpty(name))
                    throw new ArgumentException("name");

                return this.bindings.FirstOrDefault((bind) => String.Compare(bind.Name, name, true) == 0);
            }
        }

        /// <summary>
        /// Enumerates the live list, so changing bindings during enumeration makes the List
        /// enumerator throw.
        /// </summary>
        IEnumerator<IDataExportBinding> IEnumerable<IDataExportBinding>.GetEnumerator()
        {
            foreach (NamedDataBinding bind in this.bindings)
                yield return bind;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<IDataExportBinding>)this).GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Wraps Export for callers that want a result object rather than exceptions. The manual
        /// reasons ExportAll, ExportTable, ExportLog and ExportAllLogs skip the
        /// ShouldExportBoundLogs check. Any other reason returns null when that check is false, and
        /// every reason returns null when the settings check fails.
        /// </summary>
        public IDataExportResult TryExport(TableExportReason autoExportReason, IAddInDataCache dataCache, AttachedObjectType privateData = null)
        {
            if (!ExportSettings.A(this.Parent.HXo).Bk())
                return null;

            if(autoExportReason != TableExportReason.ExportAll && autoExportReason != TableExportReason.ExportTable
               && autoExportReason != TableExportReason.ExportLog && autoExportReason != TableExportReason.ExportAllLogs
               && !this.Parent.ShouldExportBoundLogs())
            {
                return null;
            }

            try
            {
                ExportResult results = this.Export(autoExportReason, dataCache, privateData);
                // A cancelled result maps to Cmx, a non-empty message to a failure, and anything
                // else to CmY.
                if (results.Cancelled)
                    return ExportResult.Cmx;

                if (!string.IsNullOrEmpty(results.Message))
                    return ExportResult.Failure(results.Message);

                return ExportResult.CmY;
            }
            catch (DorvetecRuntimeException iare) // This may have been thrown by the export exception handler.
            {
                return ExportResult.Failure(iare.Message);
            }
            catch (DorvetecGridDataExporterDataNotReadyException iare) // This may have been thrown by the export exception handler.
            {
                return ExportResult.Failure(iare.Message);
            }
        }

        /// <summary>
        /// A, CreateExportResult, GenerateExportResult and BuildExportWithExpressions all forward
        /// unchanged to TryExport.
        /// </summary>
        public IDataExportResult A(TableExportReason autoExportReason, IAddInDataCache dataCache, AttachedObjectType privateData = null)
        {
            return this.TryExport(autoExportReason, dataCache, privateData);
        }

        public IDataExportResult CreateExportResult(TableExportReason autoExportReason, IAddInDataCache dataCache, AttachedObjectType privateData = null)
        {
            return this.TryExport(autoExportReason, dataCache, privateData);
        }

        public IDataExportResult GenerateExportResult(TableExportReason autoExportReason, IAddInDataCache dataCache, AttachedObjectType privateData = null)
        {
            return this.TryExport(autoExportReason, dataCache, privateData);
        }

        public IDataExportResult BuildExportWithExpressions(TableExportReason autoExportReason, IAddInDataCache dataCache, AttachedObjectType privateData = null)
        {
            return this.TryExport(autoExportReason, dataCache, privateData);
        }

        /// <summary>
        /// For a GridDataExporter, captures the active binding plus every binding that uses it,
        /// each with its index, as an opaque Tuple for RestoreExportDataBindings. Other tables give
        /// null. The list itself is not changed here.
        /// </summary>
        public object SaveDataBindingsFor(ImporterBase table)
        {
            if (table is GridDataExporter)
            {
                var booleans = new List<SavedBinding>();
                // The loop walks forwards and records each original index.
                // RestoreExportDataBindings inserts in that list order, so the lowest index goes
                // back first.
                for (int i = 0; i < this.bindings.Count; i++)
                {
                    NamedDataBinding item = this.bindings[i];
                    if (item.AddIn == table)
                    {
                        SavedBinding itemThings = new SavedBinding(){Binding = item, Index = i};
                        booleans.Add(itemThings);
                    }
                }

                return Tuple.Create(this.GetActiveExportBinding(), booleans);
            }

            return null;
        }

        /// <summary>
        /// Always throws NotSupportedException; a log keeps no import bindings to restore.
        /// </summary>
        public void RestoreImportDataBindings(object saveState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reinserts saved bindings at their recorded indexes in ascending order, which rebuilds
        /// the original order only if the list otherwise matches its state at save time. Example:
        /// [A,B,C] with B and C saved as 1 and 2, then reduced to [A]; inserting B at 1 gives
        /// [A,B], and C at 2 gives [A,B,C]. The saved active binding is reactivated only if it is
        /// back in the list, and a null one leaves the current active binding unchanged.
        /// </summary>
        public void RestoreExportDataBindings(object saveState)
        {
            if(saveState is Tuple<NamedDataBinding, List<SavedBinding>> restoreBindings)
            {
                NamedDataBinding activeBind = restoreBindings.Item1;
                foreach (SavedBinding item in restoreBindings.Item2)
                {
                    this.bindings.Insert(item.Index, item.Binding);
                }

                // Assure the correct binding is active
                this.ActivateBinding(activeBind);
            }
        }

        /// <summary>
        /// Drops every binding to the removed exporter and clears the active binding if it went
        /// with them. Unlike RemoveBinding, it makes no other binding active and returns no state.
        /// </summary>
        public void NotifyGridDataExporterRemoved(GridDataExporter gridDataExporter)
        {
            this.bindings.RemoveAll((NamedDataBinding oExportBinding) => oExportBinding.AddIn == gridDataExporter);

            if (this.GetActiveExportBinding() != null && ! this.bindings.Contains(this.GetActiveExportBinding()))
                this.SetActiveBinding(null);
        }

        /// <summary>
        /// Opaque token returned by RemoveBinding and consumed by RestoreBinding.
        /// </summary>
        private class RemovedBindingState
        {
            public int Index { get; set; }
            public NamedDataBinding Binding { get; set; }
            public bool WasActive { get; set; }
        }

        /// <summary>
        /// One entry per binding captured by SaveDataBindingsFor.
        /// </summary>
        private class SavedBinding
        {
            public NamedDataBinding Binding { get; set; }
            public int Index { get; set; }
        }
        
        /// <summary>
        /// Default script error handler used by ExportInternal.
        /// </summary>
        private void ReportScriptError(string message)
        {
            this.Parent.WriteLog(message, ScriptLanguage.Python);
        }
    }
}
