/*
 * Wraps one grid data exporter definition as a named facility model object that can be bound to a
 * table, opened for export, summarised and saved to or loaded from XML. Construction resolves the
 * definition handle, caches its id and name, creates one exporter instance and seeds user property
 * values from the definition's schema. An export goes from OpenExport through OpenExportCore,
 * which calls OpenData to build an OpenExportDataContext whose records are read lazily from the
 * table, then turns the exporter's reply into an ExportResult plus log lines. Loading reads the
 * definition id first, constructs the object from it, then lets ReadDefinition fill in the rest.
 */
using System;
using System.Collections;
using System.Xml;

using GalteZa;
using GalteZa.Extensions;
using AddInContexts;
using AddInLoader;
using AgentStatistics;
using App.Definitions;
using App.Facility;
using App.Support;
using App.Tables;
using Parsing;
using PropertyGrid;
using ValueProviders;

namespace App.Properties
{
    using System.Collections.Generic;

    /// <summary>
    /// The cached definitionId and definitionName outlive a missing handle, so WriteDefinition
    /// still writes the same identity back even when no definition was found; in that case Schema
    /// falls back to GridDataSchema.Default and GetSummary returns null.
    /// </summary>
    internal class GridDataExporter : ImporterBase, GalteZa.IExportDataConnector
    {
        private readonly GridExporterHandle definition;
        private readonly Guid definitionId;

        /// <summary>
        /// Not readonly because ReadDefinition overwrites it with the saved DefinitionName.
        /// </summary>
        private string definitionName;

        /// <summary>
        /// Created once in the constructor and shared by every GetSummary and OpenData call; null
        /// when there is no handle.
        /// </summary>
        private readonly IGridDataExporter exporter;
        private const string XmlElementName = "GridDataExporter";

        public GridExporterHandle Definition()
        {
            return definition;
        }


        /// <summary>
        /// This constructor is used when we have only the definition's unique id (e.g. when loading a model).
        /// </summary>
        public GridDataExporter(Guid id, FacilityModel facility, ModelContext context) : this(GridExporterHandle.FindExporter(id, context), id, facility, context)
        {
        }


        /// <summary>
        /// This constructor is used when we have a valid GridExporterHandle (e.g. when instantiating a new object from the UI).
        /// </summary>
        public GridDataExporter(GridExporterHandle handle, Guid id, FacilityModel facility, ModelContext context) : base(facility, context)
        {
            // The handle's own unique id wins; the id argument is used only when the handle is
            // null, for example when FindExporter found nothing for a saved id.
            definitionId = handle?.Definition().UniqueID ?? id;
            definition = handle;
            definitionName = Definition()?.ExporterName();
            // EmptyExporterContext has no members, so the exporter is created without any per-call
            // information.
            exporter = Definition()?.CreateExporter(new EmptyExporterContext());

            // Gives a new object editable values straight away; when loading, ReadDefinition later
            // replaces them with the saved ones.
            SetUserPropertyValues(CreateUserPropertyValues(Definition()?.Schema()));
        }

        protected override void AddBindingToTable(Table2 table)
        {
            table.AddExportBinding(this);
        }

        /// <summary>
        /// Falls back to the default schema so callers get a schema even without a definition.
        /// </summary>
        public override GridDataSchema Schema => Definition()?.Schema() ?? GridDataSchema.Default;

        protected override void OnNameChanged(String name)
        {
            // The model context's section for this object is renamed before the base class handles
            // the change.
            modelContext.RenameSection(this, name);

            base.OnNameChanged(name);
        }

        /// <summary>
        /// Any exception from building the context or from the add-in is turned into an error
        /// string, so a summary request never throws from here.
        /// </summary>
        public override string GetSummary(string name, IGridDataOverallSettings settings)
        {
            try
            {
                EditorContext fileServices = new EditorContext(GetModelContext(), null, null, null);
                return exporter?.GetDataSummary(new GridDataSummaryContext(name, settings, fileServices));
            }
            catch (Exception ex)
            {
                return "Error getting summary: " + ex.Message;
            }
        }

        public override String Group
        {
            get { return ResourceStrings.Qj(); }
        }

        /// <summary>
        /// True for an explicit export and for the listed simulation, replication and state-reset
        /// points; any other reason returns false.
        /// </summary>
        public static bool IsExportReason(TableExportReason reason)
        {
            switch (reason)
            {
                case TableExportReason.Export:
                case TableExportReason.OnSimulationInitialized:
                case TableExportReason.OnReplicationInitialized:
                case TableExportReason.OnReplicationEnded:
                case TableExportReason.OnSimulationEnded:
                case TableExportReason.OnStateAssignmentsReset:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The table is used as the source of columns and rows; a non-null alternateRecords
        /// replaces the table's rows entirely.
        /// </summary>
        internal static IGridDataExportRecords CreateRecords(Table2 table, TableExportReason reason, Func<IEnumerable<IGridDataExportColumnInfo>, IEnumerable<IGridDataExportRecord>> alternateRecords)
        {
            return new ExportRecords(table, reason, alternateRecords);
        }

        /// <summary>
        /// Its signature matches the openData delegate of OpenExportCore; the overall settings
        /// carry this exporter, the reason and objectType, and the project file name comes through
        /// Parent.Runtime, becoming null when Runtime or the next member is null.
        /// </summary>
        private OpenExportDataResult OpenData(ITableBindings tableBindings, IAddInDataCache cache, IAddInDataCache sessionCache, IFileServices fileServices, TableExportReason reason, GridDataExportType exportType, AttachedObjectType objectType, IGridDataOpenExportReplicationContext replicationContext)
        {
            OpenExportDataContext context = new OpenExportDataContext(new OverallSettings(tableBindings, this, null, reason, false, objectType), tableBindings, tableBindings.Name, tableBindings.Parent.Runtime?.HWG?.HWl, reason, exportType, cache, sessionCache, fileServices, replicationContext);

            return exporter?.OpenData(context);
        }

        /// <summary>
        /// The table bindings serve both as the delegate's source and as the records provider; the
        /// facility is their Parent and the source name is the table's name.
        /// </summary>
        public ExportResult OpenExport(ITableBindings tableBindings, TableExportReason reason, GridDataExportType exportType, IAddInDataCache sessionCache, AttachedObjectType objectType, IGridDataOpenExportReplicationContext replicationContext = null, IReplicationInfo replicationInfo = null, string exportScriptDataFolder = null, Action<string> log = null)
        {
            return OpenExportCore(tableBindings, tableBindings.Parent, tableBindings.Name, reason, exportType, sessionCache, objectType, OpenData, replicationContext, replicationInfo, exportScriptDataFolder, log);
        }

        /// <summary>
        /// Generic over the source so a caller can pass its own openData; the exporter's result has
        /// three outcomes: Failure returns a failed ExportResult, DataNotReady throws, and any
        /// other value counts as success.
        /// </summary>
        public ExportResult OpenExportCore<T>(T source, FacilityModel facility, string sourceName, TableExportReason reason, GridDataExportType exportType, IAddInDataCache sessionCache, AttachedObjectType objectType, Func<T, IAddInDataCache, IAddInDataCache, IFileServices, TableExportReason, GridDataExportType, AttachedObjectType, IGridDataOpenExportReplicationContext, OpenExportDataResult> openData, IGridDataOpenExportReplicationContext replicationContext, IReplicationInfo replicationInfo = null, string exportScriptDataFolder = null, Action<string> log = null)
        {
            try
            {
                if (log != null)
                {
                    // The log label uses the active configuration's value, or
                    // DefaultConfigurationLabel when no configuration is active.
                    log(ExportMessages.Export.Exporting(exportType, sourceName, Name, GetActiveConfiguration()?.a() ?? DefaultConfigurationLabel, replicationContext));
                }

                // Needs facility.Runtime to be non-null; a null there throws, which the catch
                // below turns into a Failure result.
                OpenExportDataResult result = openData(source, facility.Runtime.HWG.bb(), sessionCache, new EditorContext(facility, replicationInfo, null, exportScriptDataFolder), reason, exportType, objectType, replicationContext);

                switch (result.Result)
                {
                    case GridDataOperationResult.Failure:
                        if (log != null)
                        {
                            log(ExportMessages.Export.ExportFailed(exportType, sourceName, Name, GetActiveConfiguration()?.a() ?? DefaultConfigurationLabel, replicationContext, result.Message));
                        }

                        // An empty or whitespace message from the exporter is replaced with
                        // "Export failure".
                        return new ExportResult(result.Result, String.IsNullOrWhiteSpace(result.Message) ? "Export failure" : result.Message, false);

                    case GridDataOperationResult.DataNotReady:
                        // Throws rather than returning, and the catch filter below lets this
                        // exception reach the caller; a blank message becomes "Data not ready".
                        String message = String.IsNullOrWhiteSpace(result.Message) ? "Data not ready" : result.Message;
                        throw new DorvetecGridDataExporterDataNotReadyException(Name, sourceName, message);

                    default:
                        if (log != null)
                        {
                            log(ExportMessages.Export.Exported(exportType, sourceName, Name, GetActiveConfiguration()?.a() ?? DefaultConfigurationLabel, replicationContext));
                        }

                        return new ExportResult(result.Result, result.Message, false);
                }
            }
            catch (Exception ex) when (!(ex is DorvetecGridDataExporterDataNotReadyException))
            {
                // Every other exception is logged as a failed export and returned as a Failure
                // result instead of propagating.
                if (log != null)
                {
                    log(ExportMessages.Export.ExportFailed(exportType, sourceName, Name, GetActiveConfiguration()?.a() ?? DefaultConfigurationLabel, replicationContext, ex.Message));
                }

                // Whether the returned message carries the stack trace depends on a model context
                // switch, false when the context or its member is null; the full details always go
                // to the trace output.
                bool includeDetails = GetModelContext()?.HXo?.IsOn(ModelContext.Switch.dqg) ?? false;
                String details = $"Exception exporting from '{sourceName}'. Message: {ex.Message}.\nStack trace: {ex.StackTrace}";
                System.Diagnostics.Trace.WriteLine(details);

                return new ExportResult(GridDataOperationResult.Failure, includeDetails ? details : ex.Message, false);
            }
        }

        /// <summary>
        /// Writes Name, Description, DefinitionName, DefinitionID, then configurations and user
        /// property values; name and id fall back to the cached values when there is no handle.
        /// </summary>
        public void WriteDefinition(XmlWriter writer)
        {
            writer.WriteStartElement("GridDataExporter");

            XmlHelper.B(writer, "Name", Name);
            XmlHelper.B(writer, "Description", Description);

            XmlHelper.B(writer, "DefinitionName", Definition()?.ExporterName() ?? definitionName);
            XmlHelper.A(writer, "DefinitionID", Definition()?.Definition().UniqueID ?? definitionId);

            WriteConfigurations(writer);

            GetUserPropertyValues().WriteXml(writer);

            writer.WriteEndElement();
        }


        /// <summary>
        /// DefinitionID is not read here because Load already used it to construct the object; the
        /// second callback returns true only when it handled the current element, trying
        /// configurations first and then property values.
        /// </summary>
        private bool ReadDefinition(XmlReader reader)
        {
            return XmlHelper.A(reader, "GridDataExporter",
                propertiesReader =>
                {
                    XmlHelper.A(propertiesReader, "Name", value =>
                        {
                            this.Name = value;
                        });
                    XmlHelper.A(propertiesReader, "Description", value =>
                        {
                            this.Description = value;
                        });
                    XmlHelper.A(propertiesReader, "DefinitionName", value =>
                        {
                            this.definitionName = value;
                        });
                },
                elementReader =>
                {
                    if (ReadConfigurations(reader))
                    {
                        return true;
                    }
                    // The overall properties come from the definition's schema, or null when no
                    // definition was found.
                    PropertyValueStore values = PropertyValueStore.ReadXml(elementReader, Definition()?.Schema().GetOverallProperties(), true, GetAddInDataCache(), GetModelContext(), GetModelContext().Runtime?.HWG);
                    if (values != null)
                    {
                        SetUserPropertyValues(values);
                        return true;
                    }

                    return false;
                });
        }


        /// <summary>
        /// Returns null when the reader is not on a GridDataExporter element; the id stays
        /// Guid.Empty when no DefinitionID is present.
        /// </summary>
        public static GridDataExporter Load(XmlReader reader, LoadContext context, FacilityModel facility)
        {
            if (reader.Name == "GridDataExporter")
            {
                Guid id = Guid.Empty;
                XmlHelper.A(reader, "DefinitionID", value =>
                    {
                        id = value;
                    });

                // The id-only constructor looks up the handle, so the definition and schema are in
                // place before ReadDefinition reads the property values against them.
                GridDataExporter result = new GridDataExporter(id, facility, facility.HXo);
                result.ReadDefinition(reader);
                return result;
            }

            return null;
        }

        public override string GetGridObjectClassName()
        {
            return "Grid Data Exporter";
        }

        private class EmptyExporterContext : IGridDataExporterContext
        {
        }
        /// <summary>
        /// One exported row; each column value is fetched on demand from the table exporter with
        /// the row, its index and the export reason.
        /// </summary>
        private class ExportRecord : IGridDataExportRecord
        {
            private readonly ITableExporter exporter;
            private readonly object row;
            private readonly int rowIndex;
            private readonly TableExportReason reason;
            private ITableExporter GetExporter() { return this.exporter; }
            private object GetRow() { return this.row; }
            private int GetRowIndex() { return this.rowIndex; }
            private TableExportReason GetReason() { return this.reason; }

            public ExportRecord(ITableExporter exporter, object row, int rowIndex, TableExportReason reason)
            {
                this.exporter = exporter;
                this.row = row;
                this.rowIndex = rowIndex;
                this.reason = reason;
            }

            public object GetNativeObject(int column)
            {
                return this.GetExporter().GetNativeObject(column, this.GetRow(), this.GetRowIndex(), this.GetReason());
            }

            public String GetString(int column)
            {
                return this.GetExporter().GetString(column, this.GetRow(), this.GetRowIndex(), this.GetReason());
            }
        }

        /// <summary>
        /// Immutable description of one export column; all values are fixed at construction.
        /// </summary>
        public class ColumnInfo : IGridDataExportColumnInfo
        {
            private readonly String name;
            private readonly String displayName;
            private readonly Type type;
            private readonly GridDataExportColumnType columnType;
            private readonly bool isKey;
            private readonly String defaultString;
            private readonly object defaultValue;

            public ColumnInfo(String name, String displayName, Type type, GridDataExportColumnType columnType, bool isKey, object defaultValue, String defaultString)
            {
                this.name = name;
                this.displayName = displayName;
                this.type = type;
                this.columnType = columnType;
                this.isKey = isKey;
                this.defaultValue = defaultValue;
                this.defaultString = defaultString;
            }

            public String Name => this.name;
            public String DisplayName => this.displayName;
            public Type Type => this.type;
            public GridDataExportColumnType ColumnType => this.columnType;
            public bool IsKey => this.isKey;
            public String DefaultString => this.defaultString;
            public object DefaultValue => this.defaultValue;
        }

        /// <summary>
        /// Columns are fetched once for the given reason; rows are produced lazily each time the
        /// collection is enumerated.
        /// </summary>
        public class ExportRecords : IGridDataExportRecords
        {
            private readonly ITableExporter exporter;
            private readonly IEnumerable<IGridDataExportColumnInfo> columns;
            private readonly TableExportReason reason;
            private readonly Func<IEnumerable<IGridDataExportColumnInfo>, IEnumerable<IGridDataExportRecord>> alternateRecords;
            private ITableExporter GetExporter() { return this.exporter; }
            public IEnumerable<IGridDataExportColumnInfo> Columns => this.columns;
            private TableExportReason GetReason() { return this.reason; }
            private Func<IEnumerable<IGridDataExportColumnInfo>, IEnumerable<IGridDataExportRecord>> AlternateRecords => this.alternateRecords;

            public ExportRecords(ITableExporter exporter, TableExportReason reason, Func<IEnumerable<IGridDataExportColumnInfo>, IEnumerable<IGridDataExportRecord>> alternateRecords = null)
            {
                this.exporter = exporter;
                this.reason = reason;
                // Runs in the constructor, so the exporter field must already be assigned and the
                // columns are fetched even if the records are never enumerated.
                this.columns = this.GetExporter().GetExportColumns(reason);
                this.alternateRecords = alternateRecords;
            }


            public IEnumerator<IGridDataExportRecord> GetEnumerator()
            {
                // When an alternate source is given, it receives the columns and its records are
                // returned instead of the table's rows.
                if (this.AlternateRecords != null)
                {
                    foreach (IGridDataExportRecord record in this.AlternateRecords(this.Columns))
                    {
                        yield return record;
                    }

                    yield break;
                }

                // Indexes are zero-based in GetRows order: the third row yields a record with
                // rowIndex 2.
                int rowIndex = 0;
                foreach (object row in this.GetExporter().GetRows(this.GetReason()))
                {
                    yield return new ExportRecord(this.GetExporter(), row, rowIndex, this.GetReason());
                    rowIndex++;
                }
            }

            IEnumerator IEnumerable.GetEnumerator() 
            { 
                return this.GetEnumerator(); 
            }
        }

        /// <summary>
        /// Records are always built from the exporter's own rows, since no alternate source is
        /// passed.
        /// </summary>
        public class OpenExportDataContext : IGridDataOpenExportDataContext
        {
            private readonly IGridDataExportRecords records;
            private readonly IGridDataOverallSettings settings;
            private readonly GridDataExportType gridDataType;
            private readonly TableExportReason reason;
            private readonly String gridDataName;
            private readonly String projectFileName;
            private readonly IAddInDataCache cache;
            private readonly IAddInDataCache sessionCache;
            private readonly IFileServices fileServices;
            private readonly IGridDataOpenExportReplicationContext replicationContext;

            public OpenExportDataContext(IGridDataOverallSettings settings, ITableExporter exporter, String gridDataName, String projectFileName, TableExportReason reason, GridDataExportType gridDataType, IAddInDataCache cache, IAddInDataCache sessionCache, IFileServices fileServices, IGridDataOpenExportReplicationContext replicationContext)
            {
                this.settings = settings;
                this.gridDataName = gridDataName;
                this.reason = reason;
                this.projectFileName = projectFileName;
                this.gridDataType = gridDataType;
                this.cache = cache;
                this.sessionCache = sessionCache;
                this.fileServices = fileServices;
                // Created here but enumerated only when the exporter reads Records.
                this.records = new ExportRecords(exporter, reason, null);

                this.replicationContext = replicationContext;
            }

            public IGridDataExportRecords Records => this.records;

            public IGridDataOverallSettings Settings => this.settings;

            public GridDataExportType GridDataType => this.gridDataType;

            public TableExportReason Reason => this.reason;

            public String GridDataName => this.gridDataName;
            public String ProjectFileName => this.projectFileName;

            public IAddInDataCache Cache => this.cache;

            public IAddInDataCache SessionCache => this.sessionCache;

            public IFileServices FileServices => this.fileServices;

            public IGridDataOpenExportReplicationContext ReplicationContext => this.replicationContext;
        }

        /// <summary>
        /// Immutable outcome of an export: the operation result, a message and an include-details
        /// flag.
        /// </summary>
        public struct ExportResult
        {
            private readonly GridDataOperationResult result;
            private readonly String message;
            private readonly bool includeDetails;

            public ExportResult(GridDataOperationResult result, String message, bool includeDetails)
            {
                this.result = result;
                this.message = message;
                this.includeDetails = includeDetails;
            }


            public readonly GridDataOperationResult GetResult()
            {
                return this.result;
            }

            public readonly String GetMessage()
            {
                return this.message;
            }

            public readonly bool GetIncludeDetails()
            {
                return this.includeDetails;
            }
        }
    }

}
