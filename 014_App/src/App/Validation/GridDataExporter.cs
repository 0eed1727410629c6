/*
 * Wraps one export add-in definition as a grid object that a data table can bind to and run
 * exports through. Construction looks up the definition, creates its exporter and builds bindings
 * from its schema. At run time ExportTable hands ExportItem a delegate that builds an
 * OpenExportContext, whose records stream the table's rows to the exporter. ExportItem turns the
 * exporter's answer into an ExportResult and reports progress through an optional callback.
 * WriteXml and LoadFromXml persist the name, description and definition identity, so a definition
 * that is not installed keeps its GUID and name across a save.
 */
using AddInRegistry;

using App.Batching;

using Bindings2;

using CollectionWrappers;

using DataStorage;

using EntityBehaviors;

using GridDataImport;

using ModelDefinitions;

using Packaging;
using XmlHelper = Parsing.XmlHelper;

using SequenceProperties;

using GalteZa;
using GalteZa.Extensions;

using System;
using System.Collections.Generic;
using System.Xml;
using CacheStore = AgentStatistics.ModelContext;

namespace App.Validation
{
	public class GridDataExporter : ExportDataBase, IExportDataConnector
	{
		#region Fields

		/// <summary>
		/// Used both as the XML element name for this object and as the check in LoadFromXml that
		/// the reader sits on such an element.
		/// </summary>
		private const string DefinitionName = "GridDataExporter";

		private readonly ExporterDefinition m_def;
		private readonly Guid m_definitionGuid;
		/// <summary>
		/// Not readonly because Read overwrites it from XML; WriteXml falls back to it when no
		/// definition is found, so the saved name survives a round trip.
		/// </summary>
		private string m_definitionName;
		/// <summary>
		/// Null when no definition was found, in which case GetSummary and OpenExportData return
		/// null.
		/// </summary>
		private readonly IGridDataExporter m_exporter;

		#endregion Fields

		#region Properties

		public ExporterDefinition GetDefinition() => m_def;

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Resolves the definition from its GUID and the settings store, then defers to the main
		/// constructor; the GUID is kept even when the lookup returns null.
		/// </summary>
		public GridDataExporter(Guid definitionGuid, Elements.ElementContainer factory, CacheStore settings) : this(ExporterDefinition.FindExporter(definitionGuid, settings), definitionGuid, factory, settings)
		{
		}

		public GridDataExporter(ExporterDefinition def, Guid definitionGuid, Elements.ElementContainer factory, CacheStore settings) : base(factory, settings)
		{
			// Prefers the definition's own id and keeps the caller's GUID only when the definition
			// is null, so the identity written by WriteXml is not lost.
			m_definitionGuid = def?.GetExporterDefinition().UniqueID ?? definitionGuid;
			m_def = def;
			m_definitionName = GetDefinition()?.GetName();
			m_exporter = GetDefinition()?.CreateExporter(new ExporterContext());

			// Bindings come from the definition's schema; with no definition, CreateBindings
			// receives null.
			SetBindings(CreateBindings(GetDefinition()?.GetSchema()));
		}

		#endregion Constructors

		#region Overrides

		protected override void AddBindingToTable(DataTable modelEntity) => modelEntity.Add(this);

		public override GridDataSchema Schema => GetDefinition()?.GetSchema() ?? GridDataSchema.Empty;

		protected override void OnNameChanged(string value)
		{
			// The relationship handler is told of the new name before the base class applies it.
			NameChangeHandler.RelationshipChanged(this, value);
			base.OnNameChanged(value);
		}

		public override string GetSummary(string name, IGridDataOverallSettings overallSettings)
		{
			try
			{
				// Only the factory is supplied; the other file-service inputs are left null for
				// summary requests.
				var context    = new ExportFileServices(Factory, null, null, null);

				return m_exporter?.GetDataSummary(new SummaryContext(name, overallSettings, context));
			}
			catch (Exception e)
			{
				return $"Error getting summary: {e.Message}";
			}
		}

		public override string Group => ErrorMessages.ExportAddInGroup();

		#endregion Overrides

		#region Methods

		/// <summary>
		/// Six reasons are accepted: run completed, paused, resumed, reset, terminated and step
		/// completed; any other value, including ones added later, returns false.
		/// </summary>
		public static bool IsExportReasonSupported(TableExportReason reason) => reason switch
		{
			TableExportReason.RunCompleted => true,
			TableExportReason.RunPaused    => true,
			TableExportReason.RunResumed   => true,
			TableExportReason.StepCompleted => true,
			TableExportReason.RunReset      => true,
			TableExportReason.RunTerminated => true,
			_                               => false
		};

		/// <summary>
		/// The delegate, when given, replaces the table's own rows; see
		/// ExportRecords.GetEnumerator.
		/// </summary>
		internal static IGridDataExportRecords CreateRecords(DataTable model, TableExportReason reason, Func<IEnumerable<IGridDataExportColumnInfo>, IEnumerable<IGridDataExportRecord>> alternateRecords)
		{
			return new ExportRecords(model, reason, alternateRecords);
		}

		private OpenExportDataResult OpenExportData(IDataBindingTable table, IAddInDataCache cache, IAddInDataCache sessionCache, IFileServices fileServices, TableExportReason reason, GridDataExportType gridDataType, global::App.Facility.AttachedObjectType replicationInfo, IGridDataOpenExportReplicationContext replicationContext)
		{
			// An ExportCallContext stands in as the overall settings and the table itself as the
			// record source; the project file path is null when the project or its setup
			// information is missing.
			var openContext = new OpenExportContext(new ExportCallContext(table, this, null, reason, false, replicationInfo), table, table.Name, table.Parent.Project?.SetupInformation?.ProjectFilePath,
				reason, gridDataType, cache, sessionCache, fileServices, replicationContext);

			return m_exporter?.OpenData(openContext);
		}

		public ExportResult ExportTable(IDataBindingTable table, TableExportReason reason, GridDataExportType gridDataType, IAddInDataCache sessionCache,
			global::App.Facility.AttachedObjectType replicationInfo, IGridDataOpenExportReplicationContext extenderContext = null, IProjectInfo consoleCommands = null,
			string exportScriptDataFolder = null, Action<string> action = null)
			=> ExportItem(table, table.Parent, table.Name, reason, gridDataType, sessionCache, replicationInfo, OpenExportData, extenderContext, consoleCommands, exportScriptDataFolder, action);

		/// <summary>
		/// Generic over the exported item so callers other than ExportTable can pass their own open
		/// delegate; parent supplies the project cache and file services. Every ExportResult it
		/// returns has isTerminal set to false.
		/// </summary>
		public ExportResult ExportItem<T>(T type, Elements.ElementContainer parent, string dataSource, TableExportReason reason, GridDataExportType gridDataType, IAddInDataCache sessionCache,
			global::App.Facility.AttachedObjectType replicationInfo, Func<T, IAddInDataCache, IAddInDataCache, IFileServices, TableExportReason, GridDataExportType, global::App.Facility.AttachedObjectType, IGridDataOpenExportReplicationContext, OpenExportDataResult> openExportData,
			IGridDataOpenExportReplicationContext extenderContext, IProjectInfo consoleCommands = null,
			string exportScriptDataFolder = null, Action<string> action = null)
		{
			try
			{
				// A start message is reported before the exporter is opened; the same callback
				// later receives a failure or completion message.
				action?.Invoke(ExportMessages.Instance.CreateMessage(gridDataType, dataSource, Name, GetDefinitionInfo()?.GetName() ?? DefaultDefinitionName, extenderContext));

				var openResult = openExportData(type, parent.Project.SetupInformation.ProjectAssociatedCache(), sessionCache, 
					new ExportFileServices(parent, consoleCommands, null, exportScriptDataFolder), reason, gridDataType, replicationInfo, extenderContext);

				// Failure and DataNotReady are handled here; every other result value falls
				// through to the completed path.
				switch (openResult.Result)
				{
					case GridDataOperationResult.Failure:
						action?.Invoke(ExportMessages.Instance.CreateMessage(gridDataType, dataSource, Name, GetDefinitionInfo()?.GetName() ?? DefaultDefinitionName, extenderContext, openResult.Message));
						// A blank exporter message is replaced by "Export failure" so callers
						// always get some text.
						return new (openResult.Result, string.IsNullOrWhiteSpace(openResult.Message) ? "Export failure" : openResult.Message, false);
					case GridDataOperationResult.DataNotReady:
						var message = string.IsNullOrWhiteSpace(openResult.Message) ? "Data not ready" : openResult.Message;
						// This exception leaves the method on purpose: the catch filter below
						// excludes its type, so the caller sees it instead of a Failure result.
						throw new DorvetecGridDataExporterDataNotReadyException(Name, dataSource, message);
				}

				action?.Invoke(ExportMessages.Instance.CreateCompletedMessage(gridDataType, dataSource, Name, GetDefinitionInfo()?.GetName() ?? DefaultDefinitionName, extenderContext));
				return new (openResult.Result, openResult.Message, false);
			}
			catch (Exception e) when (e is not DorvetecGridDataExporterDataNotReadyException)
			{
				action?.Invoke(ExportMessages.Instance.CreateMessage(gridDataType, dataSource, Name, GetDefinitionInfo()?.GetName() ?? DefaultDefinitionName, extenderContext, e.Message));

				// With no factory or settings, the detailed-messages flag counts as off.
				bool showDetailedMessages = Factory?.Settings?.IsSet(CacheStore.ExecutionFlag.ShowDetailedMessages) ?? false;
				var traceText = $"Exception exporting from '{dataSource}'. Message: {e.Message}.\nStack trace: {e.StackTrace}";
				System.Diagnostics.Trace.WriteLine(traceText);
				// The full trace text, with the stack trace, is returned only when detailed
				// messages are on; otherwise just the exception message. The trace is written in
				// both cases.
				return new(GridDataOperationResult.Failure, showDetailedMessages ? traceText : e.Message, false);
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(DefinitionName);
			XmlHelper.WriteXmlElement(writer, "Name", Name);
			XmlHelper.WriteXmlElement(writer, "Description", Description);
			// Writes the live definition's name when it is found, else the name last read from
			// XML.
			XmlHelper.WriteXmlElement(writer, "DefinitionName", GetDefinition()?.GetName() ?? m_definitionName);
			XmlHelper.WriteAttribute(writer, "DefinitionID", GetDefinition()?.GetExporterDefinition().UniqueID ?? m_definitionGuid);
			// Base-class data and connection details follow the identity elements, inside the same
			// element.
			WriteData(writer);
			ExportConnectionManager.WriteXmlElement(writer);
			writer.WriteEndElement();
		}

		/// <summary>
		/// The first callback reads the simple named elements; the second is asked about every
		/// other child and returns true once it has consumed it.
		/// </summary>
		private bool Read(XmlReader reader)
		{
			return XmlHelper.ReadElement(reader, DefinitionName, r =>
			{
				XmlHelper.ReadXmlElement(r, "Name", n => Name = n);
				XmlHelper.ReadXmlElement(r, "Description", d => Description = d);
				XmlHelper.ReadXmlElement(r, "DefinitionName", n => m_definitionName = n);
			},
			  r =>
			  {
				  // Base-class data gets first claim on an unknown child; only when it declines is
				  // the child tried as a table association.
				  if (ReadData(reader))
					  return true;
				  // The schema id is null when no definition is found.
				  var tabAssoc = ChildElement.Read(r, GetDefinition()?.GetSchema().ID, true, Logger, Factory, Factory.Project?.SetupInformation);
				  if (tabAssoc != null)
				  {
					  AddAssociation(tabAssoc);
					  return true;
				  }

				  // Returning false leaves the child unhandled.
				  return false;
			  });
		}

		/// <summary>
		/// Returns null unless the reader is on this class's element. The DefinitionID attribute is
		/// read first because the constructor needs the GUID to look up the definition; a missing
		/// attribute leaves Guid.Empty.
		/// </summary>
		public static GridDataExporter LoadFromXml(XmlReader reader, ItemReaderBase itemReader, Elements.ElementContainer container)
		{
			if (reader.Name == DefinitionName)
			{
				Guid definitionId = Guid.Empty;
				XmlHelper.ReadAttribute(reader, "DefinitionID", id => definitionId = id);

				var exporter = new GridDataExporter(definitionId, container, container.Settings);
				exporter.Read(reader);
				return exporter;
			}

			return null;
		}

		public override string GetGridObjectClassName() => "Grid Data Exporter";

		#endregion Methods

		#region Inner Classes

		/// <summary>
		/// Carries no members; an instance is passed to CreateExporter when the exporter is built.
		/// </summary>
		class ExporterContext : IGridDataExporterContext
		{
			public ExporterContext()
			{
			}
		}

		/// <summary>
		/// Each cell read is delegated to the table exporter with this record's row, zero-based
		/// index and reason.
		/// </summary>
		class ExportRecord : IGridDataExportRecord
		{
			private readonly ITableExporter _model;
			private readonly object _row;
			private readonly int _rowIndex;
			private readonly TableExportReason _reason;

			public ExportRecord(ITableExporter model, object row, int rowIndex, TableExportReason reason)
			{
				_model    = model;
				_row      = row;
				_rowIndex = rowIndex;
				_reason   = reason;
			}

			public object GetNativeObject(int columnIndex)
				=> _model.GetNativeObject(columnIndex, _row, _rowIndex, _reason);

			public string GetString(int columnIndex)
				=> _model.GetString(columnIndex, _row, _rowIndex, _reason);
		}

		public class ExportColumnInfo : IGridDataExportColumnInfo
		{
			private readonly string                 _name;
			private readonly string                 _displayName;
			private readonly Type                   _type;
			private readonly GridDataExportColumnType _columnType;
			private readonly bool                   _isKey;
			private readonly string                 _defaultString;
			private readonly object                 _defaultValue;

			public ExportColumnInfo(string name, string displayName, Type type, GridDataExportColumnType columnType, bool isKey, object defaultValue, string defaultString)
			{
				_name = name;
				_displayName = displayName;
				_type = type;
				_columnType = columnType;
				_isKey = isKey;
				_defaultString = defaultString;
				_defaultValue = defaultValue;
			}

			public string                   Name         => _name;
			public string                   DisplayName  => _displayName;
			public Type                     Type         => _type;
			public GridDataExportColumnType ColumnType   => _columnType;
			public bool                     IsKey        => _isKey;
			public string                   DefaultString => _defaultString;
			public object                   DefaultValue  => _defaultValue;
		}

		/// <summary>
		/// Columns are fetched once, in the constructor, for the given reason; rows are read lazily
		/// each time the collection is enumerated.
		/// </summary>
		public class ExportRecords : IGridDataExportRecords
		{
			private readonly ITableExporter _model;
			private readonly IEnumerable<IGridDataExportColumnInfo> _columns;
			private readonly TableExportReason _reason;
			private readonly Func<IEnumerable<IGridDataExportColumnInfo>, IEnumerable<IGridDataExportRecord>> _alternateRecords;

			public ExportRecords(ITableExporter model, TableExportReason reason, Func<IEnumerable<IGridDataExportColumnInfo>, IEnumerable<IGridDataExportRecord>> alternateRecords = null)
			{
				_model       = model;
				_reason      = reason;
				_columns     = _model.GetExportColumns(reason);
				_alternateRecords = alternateRecords;
			}

			public IEnumerable<IGridDataExportColumnInfo> Columns => _columns;

			public IEnumerator<IGridDataExportRecord> GetEnumerator()
			{
				// When an alternate source is given it receives the already fetched columns and
				// its records pass through as they are; the table's rows are not read.
				if (_alternateRecords != null)
				{
					using var enumerator = _alternateRecords(Columns).GetEnumerator();
					while (enumerator.MoveNext())
					{
						yield return enumerator.Current;
					}
				}
				else
				{
					// Indexes count from zero in enumeration order, so three rows give records
					// with indexes 0, 1 and 2.
					var rowIndex   = 0;
					using var enumerator = _model.GetRows(_reason).GetEnumerator();
					while (enumerator.MoveNext())
					{
						var row = enumerator.Current;
						yield return new ExportRecord(_model, row, rowIndex, _reason);
						++rowIndex;
					}
				}
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();
		}

		/// <summary>
		/// Immutable bundle handed to the exporter's OpenData. Records are built here without an
		/// alternate source, so the exporter always reads the table's own rows.
		/// </summary>
		public class OpenExportContext : IGridDataOpenExportDataContext
		{
			private readonly IGridDataOverallSettings _settings;
			private readonly IGridDataExportRecords _records;
			private readonly GridDataExportType _type;
			private readonly TableExportReason _reason;
			private readonly string _gridDataName;
			private readonly string _projectFileName;
			private readonly IAddInDataCache _cache;
			private readonly IAddInDataCache _sessionCache;
			private readonly IFileServices _fileServices;
			private readonly IGridDataOpenExportReplicationContext _extenderContext;

			public OpenExportContext(IGridDataOverallSettings settings, ITableExporter model, string gridDataName, string projectFileName, TableExportReason reason,
				GridDataExportType type, IAddInDataCache cache, IAddInDataCache sessionCache, IFileServices fileServices, IGridDataOpenExportReplicationContext extenderContext)
			{
				_settings    = settings;
				_gridDataName = gridDataName;
				_reason = reason;
				_projectFileName = projectFileName;
				_type = type;
				_cache = cache;
				_sessionCache = sessionCache;
				_fileServices = fileServices;
				_records = new ExportRecords(model, reason);
				_extenderContext = extenderContext;
			}

			public IGridDataExportRecords              Records           => _records;
			public IGridDataOverallSettings            Settings          => _settings;
			public GridDataExportType                  GridDataType      => _type;
			public TableExportReason                   Reason            => _reason;
			public string                              GridDataName      => _gridDataName;
			public string                              ProjectFileName   => _projectFileName;
			public IAddInDataCache                     Cache             => _cache;
			public IAddInDataCache                     SessionCache      => _sessionCache;
			public IFileServices                       FileServices      => _fileServices;
			public IGridDataOpenExportReplicationContext ReplicationContext => _extenderContext;
		}

		/// <summary>
		/// Immutable outcome of one export: the operation result, a message and a terminal flag.
		/// </summary>
		public struct ExportResult
		{
			private readonly GridDataOperationResult _operationResult;
			private readonly string                  _message;
			private readonly bool                    _isTerminal;

			public ExportResult(GridDataOperationResult result, string message, bool isTerminal)
			{
				_operationResult    = result;
				_message            = message;
				_isTerminal         = isTerminal;
			}

			public readonly GridDataOperationResult GetResult()     => _operationResult;
			public readonly string                  GetMessage()    => _message;
			public readonly bool                    GetIsTerminal() => _isTerminal;
		}

		#endregion Inner Classes
	}
}
