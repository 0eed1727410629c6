/*
 * Wraps one importer definition as a data connector that tables bind to. Construction looks up the
 * definition, creates its importer instance and seeds user property values from the definition's
 * schema. When a table asks for data, OpenData2 resolves the named configuration, builds overall
 * settings and an open context, and passes that context to the importer. The context can call back
 * into GetLocalTableRecords to export another table of the same project. WriteXml and Read save
 * and restore the name, description, definition identity, configurations and property values. Read
 * needs the definition ID before construction because the constructor uses it to find the
 * definition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using AddInContexts;
using AgentStatistics;
using App.Definitions;
using App.Diagnostics;
using App.Facility;
using App.Model;
using App.Support;
using App.Tables;
using Engine;
using Parsing;
using GalteZa;
using GalteZa.Extensions;
using StepDefinitions;
using ValueProviders;

namespace App.Properties
{
    internal class DataImporter : ImporterBase, IImportDataConnector
    {
        /// <summary>
        /// Treated as possibly null. The reads below null-check it, so a missing definition falls
        /// back to GridDataSchema.Default, a null summary or a failed open result instead of
        /// throwing.
        /// </summary>
        private readonly ImporterWrapper definition;
        /// <summary>
        /// Set from the definition's own UniqueID when one is loaded, otherwise from the ID passed
        /// in. An importer whose definition cannot be found therefore still saves the ID it was
        /// created with.
        /// </summary>
        private readonly Guid definitionId;
        /// <summary>
        /// Not readonly because ReadProperties overwrites it with the saved DefinitionName. With no
        /// definition loaded, this saved name is what WriteXml writes back and what the OpenData2
        /// failure message quotes.
        /// </summary>
        private string definitionName;
        /// <summary>
        /// Null when there is no definition. GetSummary then returns null, and OpenData2 builds a
        /// failed result instead of calling it.
        /// </summary>
        private readonly IGridDataImporter importer;
        private const string ElementName = "GridDataImporter";

        public ImporterWrapper GetDefinition()
        {
            return definition;
        }

        /// <summary>
        /// Looks up the definition by ID in the model context and delegates to the main
        /// constructor. The ID is passed along so it is kept even when the lookup finds nothing.
        /// </summary>
        public DataImporter(Guid definitionId, FacilityModel project, ModelContext modelContext)
            : this(ImporterWrapper.GetImporter(definitionId, modelContext), definitionId, project, modelContext)
        {
        }

        public DataImporter(ImporterWrapper definition, Guid definitionId, FacilityModel project, ModelContext modelContext)
            : base(project, modelContext)
        {
            this.definitionId = definition?.ImporterDefinition.UniqueID ?? definitionId;
            this.definition = definition;
            definitionName = GetDefinition()?.GetName();
            // ImporterContext declares no members, so the importer receives an empty context
            // object.
            importer = GetDefinition()?.CreateImporter(new ImporterContext());
            // Seeds property values from the definition's schema. With no definition, null is
            // passed as the schema.
            SetUserPropertyValues(CreateUserPropertyValues(GetDefinition()?.GetSchema()));
        }

        protected override void AddBindingToTable(Table2 table)
        {
            table.AddImportBinding(this);
        }

        public override GridDataSchema Schema
        {
            get
            {
                // Falls back to the shared empty schema, so this property never returns null.
                return GetDefinition()?.GetSchema() ?? GridDataSchema.Default;
            }
        }

        protected override void OnNameChanged(string name)
        {
            modelContext.RenameGroup(this, name);
            base.OnNameChanged(name);
        }

        protected override void OnConfigurationAdded(Configuration2 configuration, int oldIndex, int newIndex)
        {
            // Both adding and removing a configuration report a node move from oldIndex to
            // newIndex to the model context before the base class runs.
            modelContext.NotifyNodeMoved(this, oldIndex, newIndex);
            base.OnConfigurationAdded(configuration, oldIndex, newIndex);
        }

        protected override void OnConfigurationRemoved(Configuration2 configuration, int oldIndex, int newIndex)
        {
            modelContext.NotifyNodeMoved(this, oldIndex, newIndex);
            base.OnConfigurationRemoved(configuration, oldIndex, newIndex);
        }

        public override string GetSummary(string name, IGridDataOverallSettings settings)
        {
            // Any exception from the add-in is turned into the returned text. A failing importer
            // shows its message in the summary instead of propagating the error.
            try
            {
                // The editor context carries only the model context; its other three arguments are
                // null.
                EditorContext context = new EditorContext(GetModelContext(), null, null, null);
                return importer?.GetDataSummary(new GridDataSummaryContext(name, settings, context));
            }
            catch (Exception ex)
            {
                return "Error getting summary: " + ex.Message;
            }
        }

        public override string Group
        {
            get
            {
                return ResourceStrings.ImportersGroupName();
            }
        }

        /// <summary>
        /// Interface entry point that forwards every argument unchanged to OpenData2.
        /// </summary>
        public OpenImportDataResult OpenImportData(Table2 table, string configurationName, IAddInDataCache cache, IAddInDataCache sessionCache, IFileServices fileServices, TableImportReason reason, LogLevel2 exportMode, ObjectInstance instance, Func<string, Func<Stream>> getOpenTableInMemoryGridDataRecordsStreamByNameFunc)
            => OpenData2(table, configurationName, cache, sessionCache, fileServices, reason, exportMode, instance, getOpenTableInMemoryGridDataRecordsStreamByNameFunc);

        /// <summary>
        /// Builds everything the importer needs to open data and calls it once. If the importer is
        /// null or returns null, the result becomes Failed with a message naming the definition.
        /// </summary>
        public OpenImportDataResult OpenData2(Table2 table, string configurationName, IAddInDataCache cache, IAddInDataCache sessionCache, IFileServices fileServices, TableImportReason reason, LogLevel2 exportMode, ObjectInstance instance, Func<string, Func<Stream>> getOpenTableInMemoryGridDataRecordsStreamByNameFunc)
        {
            Configuration2 configuration = null;
            bool useConfiguration = false;
            // A non-null configurationName forces configuration mode even when no configuration
            // has that name. In that case configuration stays null while useConfiguration is true,
            // and OverallSettings receives null as the configuration. A null name lets
            // OverallSettings use the active configuration instead.
            if (configurationName != null)
            {
                configuration = GetConfigurations().FirstOrDefault(c => c.GetName() == configurationName);
                useConfiguration = true;
            }
            FacilityModel project = table.Parent;
            OverallSettings settings = new OverallSettings(table, this, configuration, null, useConfiguration, instance);
            // Clears the runtime's import state before each open. This is skipped when the table's
            // parent has no runtime.
            table.Parent.Runtime?.GetImportState().Reset();
            // The record lookup is a lambda, so GetLocalTableRecords and its license and attribute
            // checks run only if the importer asks for another table. The run setup is snapshotted
            // from the table's parent at open time.
            OpenImportContext context = new OpenImportContext(settings, table.Name, table.Parent.Runtime?.Project?.FileName, reason, cache, sessionCache, fileServices,
                tableName => GetLocalTableRecords(project, tableName, exportMode, getOpenTableInMemoryGridDataRecordsStreamByNameFunc),
                new RunSetupSnapshot((IRunSetup)table.Parent));
            OpenImportDataResult result = importer?.OpenData(context);
            if (result == null)
            {
                result = new OpenImportDataResult();
                result.Result = GridDataOperationResult.Failed;
                // string.Concat treats a null definitionName as empty. With no saved name, the
                // quotes in the message are empty.
                result.Message = string.Concat("Could not create importer for type '", definitionName, "'");
            }
            return result;
        }

        /// <summary>
        /// Exports a named table of this project as records the importer can read. It throws unless
        /// the software is RPS licensed. When an ImporterDefinition is present, it also throws
        /// unless that definition's type carries RequiresGetLocalTableRecordsAttribute; with no
        /// ImporterDefinition the attribute check is skipped. Returns null when no table has the
        /// given name.
        /// </summary>
        private LocalRecordsContext GetLocalTableRecords(FacilityModel project, string tableName, LogLevel2 exportMode, Func<string, Func<Stream>> getStreamByName)
        {
            if (!ExportSettings.Get(project.ModelContext).IsRpsLicensed())
            {
                throw new DorvetecRuntimeException("Cannot use GetLocalTableRecords() in importers in non-RPS licensed software");
            }
            if (GetDefinition()?.ImporterDefinition != null && GetDefinition().ImporterDefinition.GetType().GetCustomAttribute(typeof(RequiresGetLocalTableRecordsAttribute)) == null)
            {
                throw new DorvetecRuntimeException(string.Concat("Importer type '", GetDefinition().GetName(), "' must be marked with the [RequiresGetLocalTableRecords] attribute to use the GetLocalTableRecords() function"));
            }
            StreamRecordSource records = null;
            // If the caller supplies a stream opener for this table name, the exporter reads
            // records through a StreamRecordSource over it. Otherwise CreateRecords receives null
            // in place of a record source.
            Func<Stream> openStream = getStreamByName?.Invoke(tableName);
            if (openStream != null)
            {
                records = new StreamRecordSource(openStream);
            }
            Table2 localTable = project.GetTables().Find(tableName);
            if (localTable != null)
            {
                TableExportReason exportReason;
                // Maps the log level to an export reason: Member1 gives ModelRun, Member2 gives
                // ExperimentRun, and any other value gives Interactive.
                switch (exportMode)
                {
                    case LogLevel2.Member1:
                        exportReason = TableExportReason.ModelRun;
                        break;
                    case LogLevel2.Member2:
                        exportReason = TableExportReason.ExperimentRun;
                        break;
                    default:
                        exportReason = TableExportReason.Interactive;
                        break;
                }
                return new LocalRecordsContext(GridDataExporter.CreateRecords(localTable, exportReason, records != null ? new Func<IEnumerable<IGridDataExportColumnInfo>, IEnumerable<IGridDataExportRecord>>(records.GetRecords) : null));
            }
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(ElementName);
            XmlHelper.WriteString(writer, "Name", Name);
            XmlHelper.WriteString(writer, "Description", Description);
            // Falls back to the stored name and ID when no definition is loaded. This keeps the
            // reference to a missing importer type across a save and load.
            XmlHelper.WriteString(writer, "DefinitionName", GetDefinition()?.GetName() ?? definitionName);
            XmlHelper.WriteGuid(writer, "DefinitionID", GetDefinition()?.ImporterDefinition.UniqueID ?? definitionId);
            WriteConfigurations(writer);
            GetUserPropertyValues().WriteXml(writer);
            writer.WriteEndElement();
        }

        private bool ReadBody(XmlReader reader)
        {
            // Hands XmlHelper.ReadElement two callbacks for this element: ReadProperties for the
            // string values and ReadDefinition for child elements. Returns whatever ReadElement
            // reports.
            return XmlHelper.ReadElement(reader, ElementName, new XmlHelper.ElementReadAction(ReadProperties), new XmlHelper.ElementHandler(element => ReadDefinition(reader, element)));
        }

        private void ReadProperties(XmlReader reader)
        {
            XmlHelper.ReadString(reader, "Name", value => Name = value);
            XmlHelper.ReadString(reader, "Description", value => Description = value);
            XmlHelper.ReadString(reader, "DefinitionName", value => definitionName = value);
        }

        /// <summary>
        /// Tries configurations first. Otherwise it reads the element as property values against
        /// the definition's overall property set, replacing the values seeded by the constructor.
        /// Returns false when neither read produces anything.
        /// </summary>
        private bool ReadDefinition(XmlReader reader, XmlReader element)
        {
            if (ReadConfigurations(reader))
            {
                return true;
            }
            PropertyValueStore values = PropertyValueStore.ReadXml(element, GetDefinition()?.GetSchema().GetOverallProperties(), true, GetAddInDataCache(), GetModelContext(), GetModelContext().Runtime?.Project);
            if (values != null)
            {
                SetUserPropertyValues(values);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the reader is not positioned on a GridDataImporter element.
        /// DefinitionID is read before the importer is built because the constructor resolves the
        /// definition from it.
        /// </summary>
        public static DataImporter Read(XmlReader reader, LoadContext context, FacilityModel project)
        {
            if (reader.Name == ElementName)
            {
                Guid id = Guid.Empty;
                XmlHelper.ReadGuid(reader, "DefinitionID", value => id = value);
                DataImporter importer = new DataImporter(id, project, project.ModelContext);
                importer.ReadBody(reader);
                return importer;
            }
            return null;
        }

        public override string GetGridObjectClassName()
        {
            return "Grid Data Importer";
        }

        private class ImporterContext : IGridDataImporterContext
        {
        }

        /// <summary>
        /// Holds the exported records that are handed back to the importer for one requested table.
        /// </summary>
        private class LocalRecordsContext : IGridDataOpenImportLocalRecordsContext, IDisposable
        {
            private readonly IGridDataExportRecords records;

            public LocalRecordsContext(IGridDataExportRecords records)
            {
                this.records = records;
            }

            public IGridDataExportRecords Records
            {
                get
                {
                    return records;
                }
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Read-only bundle of everything one OpenData call exposes to the importer. Requests for
        /// local table records are deferred to the delegate supplied by OpenData2.
        /// </summary>
        private class OpenImportContext : IGridDataOpenImportDataContext
        {
            private readonly IGridDataOverallSettings settings;
            private readonly TableImportReason reason;
            private readonly string tableName;
            private readonly string projectFileName;
            private readonly IAddInDataCache cache;
            private readonly IAddInDataCache sessionCache;
            private readonly IFileServices fileServices;
            private readonly IRunSetup runSetup;
            /// <summary>
            /// Invoked only on request, so the license and attribute checks in GetLocalTableRecords
            /// run only when an importer actually asks for a table.
            /// </summary>
            private readonly Func<string, LocalRecordsContext> getLocalTableRecords;

            public OpenImportContext(IGridDataOverallSettings settings, string tableName, string projectFileName, TableImportReason reason, IAddInDataCache cache, IAddInDataCache sessionCache, IFileServices fileServices, Func<string, LocalRecordsContext> getLocalTableRecords, IRunSetup runSetup)
            {
                this.settings = settings;
                this.tableName = tableName;
                this.projectFileName = projectFileName;
                this.reason = reason;
                this.cache = cache;
                this.sessionCache = sessionCache;
                this.fileServices = fileServices;
                this.getLocalTableRecords = getLocalTableRecords;
                this.runSetup = runSetup;
            }

            public IGridDataOverallSettings Settings
            {
                get
                {
                    return settings;
                }
            }

            public TableImportReason Reason
            {
                get
                {
                    return reason;
                }
            }

            public string TableName
            {
                get
                {
                    return tableName;
                }
            }

            public string ProjectFileName
            {
                get
                {
                    return projectFileName;
                }
            }

            public IAddInDataCache Cache
            {
                get
                {
                    return cache;
                }
            }

            public IAddInDataCache SessionCache
            {
                get
                {
                    return sessionCache;
                }
            }

            public IFileServices FileServices
            {
                get
                {
                    return fileServices;
                }
            }

            public IRunSetup RunSetup
            {
                get
                {
                    return runSetup;
                }
            }

            private Func<string, LocalRecordsContext> LocalTableRecordsProvider
            {
                get
                {
                    return getLocalTableRecords;
                }
            }

            /// <summary>
            /// Returns whatever the delegate yields, including null when the table is not found.
            /// Exceptions from the delegate's checks propagate to the importer.
            /// </summary>
            public IGridDataOpenImportLocalRecordsContext GetLocalTableRecords(string tableName)
            {
                return LocalTableRecordsProvider.Invoke(tableName);
            }
        }
    }
}
