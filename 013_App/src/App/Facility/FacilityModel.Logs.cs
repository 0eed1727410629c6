/*
 * Keeps the facility model's log plumbing and its model-wide state. It saves and loads active task
 * log expressions and the save history as XML. It answers a symbol-index query, gates and counts
 * model updates, links three error-tracking contexts, and defines the model object's properties,
 * states and events. Most getters return a backing field as it stands or create a collection on
 * first use with ??=, and many aliases return the same object. An update passes through
 * ApplyUpdate, which drops it while the execution guard, a suspend or the async lock holds, then
 * bumps the change counters and notifies other runs' facilities and each object. Suspends climb
 * the ParentFacility chain, so a nested model's scope also holds every ancestor.
 */
using App.ResourceLocations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Collections;
using App.Definitions;
using App.Elements;
using App.FunctionBases;
using App.Model;
using App.Properties;
using App.Storage;
using App.Support;
using App.Tables;
using Constraints;
using Csv;
using Engine;
using Logs;
using PropertyGrid;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using TransformScopes;
using ValueProviders;
using Properties;

namespace App.Facility;

internal partial class FacilityModel : ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
{
	/// <summary>
	/// Pulls every purpose key mapped to the given expression out of elementsByName and returns
	/// them as a List&lt;string&gt; typed as object, which RestoreExpressions takes back. Example:
	/// {"A"→e, "B"→f, "C"→e} taken for e returns ["A","C"] and leaves {"B"→f}. An expression with
	/// no purposes gives an empty list, not null.
	/// </summary>
	internal object TakeMatchingExpressions(TaskLogExpression expression)
	{
		List<string> purposes = new List<string>();

		// ToArray copies the matching keys before the loop, because removing entries from the
		// dictionary while a LINQ query is still enumerating it would throw
		// InvalidOperationException. Values are matched with ==, so the expression type's equality
		// operator decides what counts as the same expression.
		foreach (string purpose in elementsByName.Where(pair => pair.Value == expression).Select(pair => pair.Key).ToArray())
		{
			purposes.Add(purpose);
			elementsByName.Remove(purpose);
		}

		return purposes;
	}

	/// <summary>
	/// Puts back the purposes that TakeMatchingExpressions returned, all mapped to the given
	/// expression. A null argument does nothing. The argument must be that List&lt;string&gt;,
	/// since the `as` cast gives null for any other object.
	/// </summary>
	internal void RestoreExpressions(TaskLogExpression expression, object purposes)
	{
		if (purposes != null)
		{
			foreach (string purpose in purposes as List<string>)
			{
				// The indexer overwrites a key, so a purpose that was mapped to another expression
				// in the meantime now points at this one again.
				elementsByName[purpose] = expression;
			}
		}
	}

	/// <summary>
	/// Writes one ActiveTaskLogExpression element per purpose, each with a Purpose and a Name
	/// child. The expression itself is saved only by its name.
	/// </summary>
	internal void WriteTaskLogExpressionsElement(XmlWriter writer)
	{
		// An empty map writes no ActiveTaskLogExpressions element at all, so a reader has to take
		// a missing element to mean that there are no entries.
		if (elementsByName.Count > 0)
		{
			writer.WriteStartElement(ActiveTaskLogExpressions);
			foreach (KeyValuePair<string, TaskLogExpression> pair in elementsByName)
			{
				writer.WriteStartElement(ActiveTaskLogExpression);
				Parsing.XmlHelper.WriteElement(writer, "Purpose", pair.Key);
				Parsing.XmlHelper.WriteElement(writer, "Name", pair.Value.GetName());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Reads the ActiveTaskLogExpressions element that WriteTaskLogExpressionsElement writes. The
	/// LogExpressionReader carries the XML reader and this model, and its Load runs for each child
	/// element. No start action is passed, and the result is whatever ReadElements reports.
	/// </summary>
	private bool ReadTaskLogExpressions(XmlReader reader)
	{
		LogExpressionReader expressionReader = new LogExpressionReader();
		expressionReader.Reader = reader;
		expressionReader.Model = this;
		return Parsing.XmlHelper.ReadElements(expressionReader.Reader, ActiveTaskLogExpressions, (Parsing.XmlHelper.ElementReadAction)null, expressionReader.Load);
	}

	/// <summary>
	/// This getter and the ten after it return a helper field directly as the typed expression
	/// collection. Nothing is created on demand, so a field that was never set is returned as null.
	/// </summary>
	public global::Constraints.TaskStateLogExpressionCollection GetTaskStateLogExpressions()
	{
		return ResourceHelper;
	}

	public InfoLogExpressionCollection GetInfoLogExpressions()
	{
		return ConnectorHelper;
	}

	public ConstraintExpressionList GetConstraintExpressions()
	{
		return NodeHelper;
	}

	public TransporterUsageLogExpressionList GetTransporterUsageLogExpressions()
	{
		return ExperimentHelper;
	}

	public MaterialUsageLogExpressionCollection GetMaterialUsageLogExpressions()
	{
		return ViewHelper;
	}

	public InventoryReviewExpressions GetInventoryReviewExpressions()
	{
		return RunHelper;
	}

	public StateObservationLogExpressionList GetStateObservationLogExpressions()
	{
		return ReportHelper;
	}

	public TallyObservationLogExpressionList GetTallyObservationLogExpressions()
	{
		return ConstraintHelper;
	}

	public PeriodicOutputStatisticLogExpressionCollection GetPeriodicOutputStatisticLogExpressions()
	{
		return ProcessHelper;
	}

	public PeriodicStateLogExpressions GetPeriodicStateLogExpressions()
	{
		return DisplayHelper;
	}

	public PeriodicTallyLogExpressions GetPeriodicTallyLogExpressions()
	{
		return EventHelper;
	}

	/// <summary>
	/// Yields the fifteen exportable logs in a fixed order. The sequence is lazy, so each
	/// enumeration reads the fields again at that time, and a log set later still shows up.
	/// </summary>
	public IEnumerable<ExportableLogBase> EnumerateElements()
	{
		yield return ProcessDefinitions;
		yield return ResourceStateLog;
		yield return ResourceCapacityLog;
		yield return TaskLog;
		yield return TaskStateLog;
		yield return ResourceInfoLog;
		yield return ConstraintLog;
		yield return TransporterUsageLog;
		yield return MaterialUsageLog;
		yield return InventoryReviewLog;
		yield return StateObservationLog;
		yield return TallyObservationLog;
		yield return PeriodicOutputStatisticLog;
		yield return PeriodicStateStatisticLog;
		yield return PeriodicTallyStatisticLog;
	}

	/// <summary>
	/// The model's owners of table bindings besides its tables: the exportable logs, in
	/// EnumerateElements' order (the export after a run sends them through their log bindings).
	/// </summary>
	public IEnumerable<ITableBindings> EnumerateIntelligentObjects()
	{
		// Returns the same lazy sequence. IEnumerable<T> is covariant, so the ExportableLogBase
		// items pass as ITableBindings.
		return EnumerateElements();
	}

	/// <summary>
	/// Answers the queries the application knows, as the design context does: for
	/// "Object.Graphic.SymbolIndex" and an object of the model (or its adapter), the symbol the
	/// model's facility view shows it with; null for anything else, or when the view does not show
	/// the object.
	/// </summary>
	public object Query(object[] args)
	{
		// Matches only a two-element array whose first item is exactly
		// "Object.Graphic.SymbolIndex". string.Equals(string) is ordinal and case-sensitive, so
		// any other spelling falls through to null.
		if (args != null && args.Length == 2 && args[0] is string queryType && queryType.Equals("Object.Graphic.SymbolIndex"))
		{
			// Takes the element directly, or unwraps it from an ElementObjectAdapter. If the
			// second argument is neither, the null-conditional gives null and the query returns
			// null.
			AttachedObjectType element = args[1] as AttachedObjectType ?? (args[1] as global::App.Support.ElementObjectAdapter)?.GetElement();
			// Only an ObjectView primary context can map an element to a node. Example: for the
			// args ("Object.Graphic.SymbolIndex", adapter), the adapter is unwrapped with
			// GetElement, the view looks up the node, and that node's CurrentSymbolIndex is
			// returned boxed.
			if (element != null && GetPrimaryContext() is global::App.Tokens.ObjectView view)
			{
				var node = view.GetObjectNode(element);
				if (node != null)
				{
					return node.CurrentSymbolIndex;
				}
			}
		}
		return null;
	}

	public bool IsRunningQuery()
	{
		// Project is the same ModelContext field that Context, Library and the other context
		// aliases return.
		return ExportSettings.For(Project).IsQueryRunning();
	}

	/// <summary>
	/// The resource usage log is the ProcessDefinitions field, which is also the first item
	/// EnumerateElements yields. This getter and the ones that follow return each log field
	/// directly.
	/// </summary>
	public ExportableLogBase GetResourceUsageLog()
	{
		return ProcessDefinitions;
	}

	public ExportableLogBase GetResourceStateLog()
	{
		return ResourceStateLog;
	}

	public ExportableLogBase GetResourceCapacityLog()
	{
		return ResourceCapacityLog;
	}

	public ExportableLogBase GetTaskLog()
	{
		return TaskLog;
	}

	public ExportableLogBase GetTaskStateLog()
	{
		return TaskStateLog;
	}

	public ExportableLogBase GetResourceInfoLog()
	{
		return ResourceInfoLog;
	}

	public ExportableLogBase GetConstraintLog()
	{
		return ConstraintLog;
	}

	public ExportableLogBase GetTransporterUsageLog()
	{
		return TransporterUsageLog;
	}

	public ExportableLogBase GetMaterialUsageLog()
	{
		return MaterialUsageLog;
	}

	public ExportableLogBase GetInventoryReviewLog()
	{
		return InventoryReviewLog;
	}

	public ExportableLogBase GetStateObservationLog()
	{
		return StateObservationLog;
	}

	public ExportableLogBase GetTallyObservationLog()
	{
		return TallyObservationLog;
	}

	public ExportableLogBase GetPeriodicOutputStatisticLog()
	{
		return PeriodicOutputStatisticLog;
	}

	public ExportableLogBase GetPeriodicStateStatisticLog()
	{
		return PeriodicStateStatisticLog;
	}

	public ExportableLogBase GetPeriodicTallyStatisticLog()
	{
		return PeriodicTallyStatisticLog;
	}

	/// <summary>
	/// This getter and the ones shaped like it create their collection on the first call, with this
	/// model as owner, and return that same instance after that.
	/// </summary>
	public RateTableCollection GetRateTables()
	{
		return ElementCostCenterSet ??= new(this);
	}

	public NeuralNetworkModelList GetNeuralNetworks()
	{
		return ElementFactory ??= new(this);
	}

	public NamedListCollection GetLists()
	{
		return ConnectorSet ??= new(this);
	}

	public TableCollection GetTables()
	{
		return Tables ??= new(this);
	}

	public Parsing.TokenDefinitionCollection GetTokenDefinitions()
	{
		return ProcessCollection ??= new(this);
	}

	/// <summary>
	/// The alias getters below each return the same object as the getter they forward to, so a
	/// change made through one name shows through all of them.
	/// </summary>
	public NeuralNetworkModelList GetNeuralNetworkModels() => GetNeuralNetworks();

	/// <summary>The neural network models whose training data a run generates.</summary>
	public NeuralNetworkModelList GetTrainingData() => GetNeuralNetworks();

	public NamedListCollection GetListDefinitions() => GetLists();

	public ChildQuery GetChildQueries()
	{
		return ResourceCollection ??= new(this);
	}

	// The same collections under the names other callers use.
	public AgentStatistics.ModelContext Context => ModelContext;

	/// <summary>
	/// Project, UnitContext, DefinitionContext, Library, Host and AppContext all return the one
	/// ModelContext field.
	/// </summary>
	public AgentStatistics.ModelContext Project => ModelContext;

	public AgentStatistics.ModelContext UnitContext => ModelContext;

	public AgentStatistics.ModelContext DefinitionContext => ModelContext;

	/// <summary>The context the model's scripted steps are made in.</summary>
	public AgentStatistics.ModelContext ScriptContext => ModelContext;

	public AgentStatistics.ModelContext Library => ModelContext;

	public AgentStatistics.ModelContext GetLibrary() => ModelContext;

	public AgentStatistics.ModelContext Host => ModelContext;

	public AgentStatistics.ModelContext AppContext => ModelContext;

	/// <summary>The context whose definitions a definition made for one of the model's tables joins.</summary>
	public AgentStatistics.ModelContext Definitions => ModelContext;

	/// <summary>
	/// The expression value cache is the LinkManager field.
	/// </summary>
	public Constraints.ExpressionValueCache GetExpressionCache() => LinkManager;

	/// <summary>
	/// GoR and Runner both return the Runtime field, the run that ApplyUpdate checks before it
	/// notifies other facilities.
	/// </summary>
	public ExperimentRunner GoR => Runtime;

	/// <summary>
	/// The data export is the tally observation log, the same object GetTallyObservationLog
	/// returns.
	/// </summary>
	public ExportableLogBase GetDataExport() => GetTallyObservationLog();

	/// <summary>
	/// Both names return the ResourceUsages container.
	/// </summary>
	public App.Expressions2.LogExpressionContainer<ResourceUsageLogExpression> ResourceUsageLogExpressions => ResourceUsages;

	public App.Expressions2.LogExpressionContainer<ResourceUsageLogExpression> ResourceUsageExpressionContainer => ResourceUsages;

	/// <summary>
	/// These two return the ResourceCapacities and StateObservations containers under event-style
	/// names.
	/// </summary>
	public App.Expressions2.LogExpressionContainer<App.Properties.CapacityLogExpression> CapacityLogExpressionEvents => ResourceCapacities;

	public App.Expressions2.LogExpressionContainer<App.Experimentation.StateObservationLogExpression> StateObservationExpressionEvents => StateObservations;

	public Parsing.TokenDefinitionCollection GetTokens() => GetTokenDefinitions();

	/// <summary>
	/// Each of these export-binding getters returns the matching log itself, not a separate
	/// bindings object.
	/// </summary>
	public ExportableLogBase GetResourceUsageExportBindings() => GetResourceUsageLog();

	public ExportableLogBase GetStateObservationExportBindings() => GetStateObservationLog();

	public ExportableLogBase GetMaterialUsageExportBindings() => GetMaterialUsageLog();

	public ExportableLogBase GetInventoryReviewExportBindings() => GetInventoryReviewLog();

	/// <summary>
	/// GetTableList and the table aliases that follow all reach GetTables, so they create the table
	/// collection on first use.
	/// </summary>
	public TableCollection GetTableList() => GetTables();

	/// <summary>The model's tables, as the expression compiler looks a table up by name.</summary>
	public TableCollection GetTableCatalog() => GetTables();

	// The table list under the names the run, the commands and the tables use; its automatic
	// import setting is the one they read.
	public TableCollection GetOptions() => GetTables();

	public TableCollection GetSettings() => GetTables();

	public TableCollection GetAllDataTables() => GetTables();

	/// <summary>The tables, whose run spaces an object's run space holds one per table (ObjectProcesses).</summary>
	public TableCollection GetObjectProcesses() => GetTables();

	/// <summary>
	/// The dependency handler is the ConnectionRegistry field.
	/// </summary>
	public PackageScanner GetDependencyHandler() => ConnectionRegistry;

	/// <summary>The model's elements, the ones it offers as its element objects.</summary>
	public global::AgentStatistics.ElementList GetAllElements() => Elements3;

	/// <summary>The schedules of the model, as the schedule views take them.</summary>
	public Parsing.ModelSchedules GetSchedule() => GetEnvironment();

	/// <summary>
	/// Eu, GetScriptedSteps and GetSteps all return ShapeCache, the step list whose script files
	/// EditScriptsHash hashes first.
	/// </summary>
	public AddInContexts.ScriptedStepList Eu() => ShapeCache;

	/// <summary>
	/// Created on first use; EditScriptsHash and HasImportScripts call this, so they create an
	/// empty collection if there is none yet.
	/// </summary>
	public ImportScriptCollection GetImportScripts()
	{
		return importScripts ??= new(this);
	}

	public ExportScriptCollection GetExportScripts()
	{
		return exportScripts ??= new(this);
	}

	/// <summary>
	/// Calling this creates the import script collection if it is absent, so it never sees null and
	/// reports false for an empty model.
	/// </summary>
	public bool HasImportScripts() => GetImportScripts().Count > 0;

	/// <summary>Whether the model's scripts run with debugging on; saved with its scripted steps.</summary>
	public bool IsDebuggingEnabled() => debuggingEnabled;

	/// <summary>
	/// Stores the flag without any further action; IsDebuggingEnabled reads it back.
	/// </summary>
	public void SetDebuggingEnabled(bool value)
	{
		debuggingEnabled = value;
	}

	/// <summary>The views a protected model shows, as the layout text the views prompt edits.</summary>
	public string GetProtectedViews() => protectedViews;

	/// <summary>
	/// Stores the layout text as given; null is kept as null.
	/// </summary>
	public void SetProtectedViews(string views)
	{
		protectedViews = views;
	}

	/// <summary>Whether the model's scripts may reach the network.</summary>
	public bool IsNetworkAccessEnabled() => networkAccessEnabled;

	/// <summary>
	/// Also switches UsesScriptsHash, which reports this same flag.
	/// </summary>
	public void SetNetworkAccessEnabled(bool value)
	{
		networkAccessEnabled = value;
	}

	/// <summary>The hash of the model's script files, taken while its scripts may reach the network.</summary>
	private string scriptsHash;

	/// <summary>
	/// The scripts hash is in use exactly while network access is enabled.
	/// </summary>
	public bool UsesScriptsHash() => IsNetworkAccessEnabled();

	/// <summary>Takes the hash of the model's step, import and export script files anew.</summary>
	public void EditScriptsHash()
	{
		// Builds one text from every script in order, first the steps, then the import scripts,
		// then the export scripts. Each script adds its path, a newline, the file's text and
		// another newline. Example: a single step at "a.py" holding "x=1" gives "a.py\nx=1\n". A
		// file that does not exist adds its path and empty text. Reordering the scripts therefore
		// changes the hash.
		var content = new System.Text.StringBuilder();
		// Cast<IScriptedObject> throws InvalidCastException if a step is not an IScriptedObject.
		// The import and export collections are created empty if absent.
		foreach (IScriptedObject script in GetSteps().Cast<IScriptedObject>().Concat(GetImportScripts()).Concat(GetExportScripts()))
		{
			string path = script.BuildFilePath();
			content.Append(path).Append('\n').Append(System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : string.Empty).Append('\n');
		}
		// Hashes the UTF-8 bytes with SHA-256 and stores them as Base64. The 32-byte digest always
		// gives a 44-character string, one padding '=' included.
		using (var sha = System.Security.Cryptography.SHA256.Create())
			scriptsHash = Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(content.ToString())));
	}

	/// <summary>
	/// Null until EditScriptsHash has run once.
	/// </summary>
	public string GetScriptsHash() => scriptsHash;

	/// <summary>
	/// Whether replacing a table's rows (an import, a rebuilt link table) keeps the old rows so the
	/// change can be undone; on unless turned off for the model.
	/// </summary>
	private bool tableImportUndoEnabled = true;

	/// <summary>
	/// True unless the field was set to false somewhere.
	/// </summary>
	public bool IsTableImportUndoEnabled() => tableImportUndoEnabled;

	/// <summary>
	/// GetDataConnectors and the other importer aliases below return the ScheduleCollection field
	/// through GetImportDataConnectors; the exporter aliases return EntityCollection through
	/// GetGridExporters.
	/// </summary>
	public ImportDataConnectorCollection GetDataConnectors() => GetImportDataConnectors();

	public GridExporterCollection GetDataSources() => GetGridExporters();

	/// <summary>
	/// Returns the list from GetElements under the attached-objects name.
	/// </summary>
	public IList<AttachedObjectType> GetAttachedObjects() => GetElements();

	/// <summary>The relative tolerance of approximate floating-point comparisons.</summary>
	public double EP() => tolerance;

	/// <summary>The absolute tolerance of approximate floating-point comparisons.</summary>
	public double Ep() => epsilon;

	/// <summary>
	/// GetTolerance and GetComparisonTolerance read the same field as EP; GetEpsilon and
	/// GetComparisonLimit read the same field as Ep.
	/// </summary>
	public double GetTolerance() => tolerance;

	public double GetEpsilon() => epsilon;

	public double GetComparisonTolerance() => tolerance;

	public double GetComparisonLimit() => epsilon;

	/// <summary>
	/// These setters store the value with no range check, so a negative or zero tolerance is kept
	/// as given.
	/// </summary>
	public void SetComparisonMode(Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode mode)
	{
		floatingPointComparisonMode = mode;
	}

	public void SetComparisonTolerance(double value)
	{
		tolerance = value;
	}

	public void SetComparisonLimit(double value)
	{
		epsilon = value;
	}

	/// <summary>
	/// The function table aliases return GetUserFunctionTables; GetExpressionFunctions returns the
	/// ChildQuery collection, the same one as GetFunctions.
	/// </summary>
	public UserFunctionTableCollection GetFunctionTables() => GetUserFunctionTables();

	public ChildQuery GetExpressionFunctions() => GetChildQueries();

	public ImportDataConnectorCollection GetDataImporters() => GetImportDataConnectors();

	public ImportDataConnectorCollection GetImporters() => GetImportDataConnectors();

	public ImportDataConnectorCollection GetImportBindings() => GetImportDataConnectors();

	public GridExporterCollection GetExportBindings() => GetGridExporters();

	public GridExporterCollection GetGridDataExporters() => GetGridExporters();

	public GridExporterCollection GetExporters() => GetGridExporters();

	public GridExporterCollection GetExportDataConnectors() => GetGridExporters();

	public NamedListCollection GetNamedLists() => GetLists();

	public Parsing.TokenDefinitionCollection GetTokenClasses() => GetTokenDefinitions();

	/// <summary>
	/// The resource usage and capacity aliases forward to GetResourceLogExpressions and
	/// GetCapacityLogExpressions.
	/// </summary>
	public ResourceLogExpressionList GetResourceUsageLogs() => GetResourceLogExpressions();

	public CapacityLogExpressionCollection GetCapacityLogs() => GetCapacityLogExpressions();

	/// <summary>
	/// Under this general name, the model's transporter usage expressions are returned.
	/// </summary>
	public TransporterUsageLogExpressionList GetExpressions() => GetTransporterUsageLogExpressions();

	/// <summary>
	/// These four return the periodic state and output statistic logs and the task and task state
	/// logs under shorter names.
	/// </summary>
	public ExportableLogBase GetStateStatisticLog() => GetPeriodicStateStatisticLog();

	public ExportableLogBase GetOutputStatisticLog() => GetPeriodicOutputStatisticLog();

	public ExportableLogBase GetTaskLogTable() => GetTaskLog();

	public ExportableLogBase GetTaskStateLogTable() => GetTaskStateLog();

	/// <summary>The model's creation time (null when a loaded model gave none).</summary>
	public void SetCreationTime(DateTime? time) => SetLastModified(time);

	/// <summary>
	/// Stores the flag only; IsSavedInFutureVersion reads it back.
	/// </summary>
	public void SetSavedInFutureVersion(bool value)
	{
		savedInFutureVersion = value;
	}

	/// <summary>Whether the model was saved by a later version than this one (read from its file's header).</summary>
	public bool IsSavedInFutureVersion() => savedInFutureVersion;

	/// <summary>Whether the model's table states were read from its file's table-state store.</summary>
	private bool tableStatesLoaded;

	/// <summary>
	/// Stores the flag only; no other code here reads it.
	/// </summary>
	public void SetTableStatesLoaded(bool value)
	{
		tableStatesLoaded = value;
	}

	/// <summary>The data providers the model's table bindings use, by id.</summary>
	private readonly ProviderIdRegistry providerIds = new ProviderIdRegistry();

	/// <summary>
	/// Returns the single registry created along with the model. The field is readonly, so every
	/// caller gets the same instance.
	/// </summary>
	public ProviderIdRegistry GetElementRegistry() => providerIds;

	/// <summary>Keeps the ids of the data providers a model's table bindings use.</summary>
	public sealed class ProviderIdRegistry
	{
		/// <summary>
		/// A set of ids: an id registered twice is kept once.
		/// </summary>
		private readonly HashSet<Guid> ids = new HashSet<Guid>();

		/// <summary>
		/// HashSet.Add returns false for an id that is already present and leaves the set
		/// unchanged.
		/// </summary>
		public void RegisterProviderId(Guid id)
		{
			ids.Add(id);
		}
	}

	/// <summary>
	/// Every call raises the count by one. Nodes only compare the value, so any change tells them
	/// their cached nearest nodes are out of date.
	/// </summary>
	public void IncrementModificationCount()
	{
		modificationCount++;
	}

	/// <summary>How often the model's elements have moved; nodes compare it to know when their nearest nodes are out of date.</summary>
	public int ReadModificationCount() => modificationCount;

	/// <summary>The model's icon; setting it tells the icon's listeners.</summary>
	public System.Drawing.Image IconImage
	{
		get => image;
		set
		{
			// The image is stored before listeners are told, so a handler that reads IconImage
			// sees the new image.
			image = value;
			// Raised on every assignment, even when the same image is set again. With no handler
			// attached, the null-conditional skips the call.
			imageChangedHandler?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>The icon read with the model.</summary>
	public System.Drawing.Image LoadedIcon
	{
		// Goes through IconImage, so loading an icon also notifies the icon's listeners.
		set => IconImage = value;
	}

	/// <summary>The icon's file bytes read with it.</summary>
	public byte[] LoadedIconData
	{
		// Stores the raw bytes only; it neither changes IconImage nor raises the change event.
		set => imageData = value;
	}

	/// <summary>
	/// Both the changed and the added notifier raise RaiseListChanged; only removal has its own
	/// event.
	/// </summary>
	private void NotifyListChanged(ListDefinition list) => RaiseListChanged(list);

	private void NotifyListRemoved(ListDefinition list) => RaiseListRemoved(list);

	private void NotifyListAdded(ListDefinition list) => RaiseListChanged(list);

	/// <summary>
	/// GetFunctions returns the same ChildQuery collection as GetChildQueries, created on first
	/// use.
	/// </summary>
	public ChildQuery GetFunctions() => GetChildQueries();

	public UserFunctionTableCollection GetLookupTables() => GetUserFunctionTables();

	public UserFunctionTableCollection GetUserFunctions() => GetUserFunctionTables();

	/// <summary>
	/// Forwards to GetChangeoverMatrices.
	/// </summary>
	public ChangeoverMatrixCollection GetChangeovers() => GetChangeoverMatrices();

	public NamedListCollection GetListRegistry() => GetLists();

	public AddInContexts.ScriptedStepList GetScriptedSteps() => ShapeCache;

	public AddInContexts.ScriptedStepList GetSteps() => ShapeCache;

	/// <summary>
	/// Both resource usage aliases forward to GetResourceLogExpressions, and the capacity schema to
	/// GetCapacityLogExpressions.
	/// </summary>
	public ResourceLogExpressionList GetResourceUsageLogExpressions() => GetResourceLogExpressions();

	public ResourceLogExpressionList GetResourceUsageSchema() => GetResourceLogExpressions();

	public CapacityLogExpressionCollection GetResourceCapacitySchema() => GetCapacityLogExpressions();

	/// <summary>
	/// These forward to the state observation and the periodic state and output statistic
	/// expression getters, which return their helper fields directly.
	/// </summary>
	public StateObservationLogExpressionList GetStateObservationExpressions() => GetStateObservationLogExpressions();

	public PeriodicStateLogExpressions GetStateStatisticExpressions() => GetPeriodicStateLogExpressions();

	public PeriodicOutputStatisticLogExpressionCollection GetOutputStatisticExpressions() => GetPeriodicOutputStatisticLogExpressions();

	public ExperimentRunner Runner => Runtime;

	/// <summary>
	/// An object whose resource logic is on can be seized as a resource.
	/// </summary>
	public bool IsResource() => ResourceLogic;

	/// <summary>
	/// Returns the mode SetComparisonMode stored last.
	/// </summary>
	public Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode GetComparisonMode() => floatingPointComparisonMode;

	/// <summary>
	/// Each of these four getters creates its collection on first use and keeps it; the names of
	/// the backing fields do not match the collection types.
	/// </summary>
	public InputParameterList GetInputParameters()
	{
		return ArrivalCollection ??= new(this);
	}

	public ImportDataConnectorCollection GetImportDataConnectors()
	{
		return ScheduleCollection ??= new(this);
	}

	public GridExporterCollection GetGridExporters()
	{
		return EntityCollection ??= new(this);
	}

	public FileConnectionList GetFileConnections()
	{
		return FileConnectionCollection ??= new(this);
	}

	/// <summary>
	/// Makes a connection with the given id, owned by this model and its Project context. The
	/// connection is named before it is added, so IsNameInUse checks the name only against
	/// connections that already exist. MakeUniqueName is asked for a name based on "FileConnection"
	/// that IsNameInUse reports as free. The new connection is then appended and returned.
	/// </summary>
	public FileConnection CreateFileConnection(Guid id)
	{
		FileConnection connection = new(id, this, Project);
		connection.Name = Parsing.NameValidator.MakeUniqueName("FileConnection", IsNameInUse);
		GetFileConnections().Add(connection);
		return connection;
	}

	/// <summary>
	/// True when a file connection of this model already has the name (compared exactly).
	/// </summary>
	private bool IsNameInUse(string name)
	{
		// The NameMatcher carries the name so its Matches method can serve as the Any predicate.
		// Any stops at the first hit and gives false for an empty list.
		NameMatcher matcher = new NameMatcher();
		matcher.name = name;
		return GetFileConnections().Any(matcher.Matches);
	}

	/// <summary>Writes the attributes a kind of definition saves on its element; the base saves none of its own.</summary>
	protected virtual void WriteAttributesToXml(XmlWriter writer, Parsing.XmlWriteContext context)
	{
	}

	/// <summary>Reads the attributes a kind of definition saved on its element; the base reads none of its own.</summary>
	protected virtual void ReadAttributesFromXml(XmlReader reader, LoadContext context)
	{
	}

	/// <summary>
	/// Reads the "SaveHistories" element that WriteSaveHistories writes. HistoryReader carries the
	/// reader and this model, and reads each child element. The result is whatever ReadElements
	/// reports.
	/// </summary>
	private bool ReadSaveHistories(XmlReader reader)
	{
		HistoryReader historyReader = new HistoryReader();
		historyReader.reader = reader;
		historyReader.model = this;
		return Parsing.XmlHelper.ReadElements(historyReader.reader, "SaveHistories", (Parsing.XmlHelper.ElementReadAction)null, historyReader.ReadElement);
	}

	/// <summary>
	/// Writes the "SaveHistories" element. A normal save first brings the Modules history up to
	/// date and then writes every entry. A snapshot leaves the history as it is and writes the
	/// entries plus a current entry that is never stored.
	/// </summary>
	internal void WriteSaveHistories(XmlWriter writer, Parsing.XmlWriteContext context)
	{
		HistoryWriter historyWriter = new HistoryWriter();
		historyWriter.writer = writer;
		historyWriter.context = context;
		writer.WriteStartElement("SaveHistories");
		// The current entry holds the UTC time, the assembly version as text, the state name of
		// the default author, and whether this save is a snapshot.
		ModelSlot current = new(DateTime.UtcNow, GetType().Assembly.GetName().Version.ToString(), CreateDefaultAuthor().GetStateName(CreateDefaultAuthor().GetState()), context.IsSnapshot());

		// Only a save that is not a snapshot can add to the history or change its last entry.
		if (!context.IsSnapshot())
		{
			if (Modules.Count > 0)
			{
				ModelSlot last = Modules.Last();
				// When the default author's state is Cancelled and the save is not an auto-save,
				// the current entry takes the last entry's author. That author then matches in the
				// comparison below.
				if (CreateDefaultAuthor().GetState() == ProcessState.Cancelled && !context.IsAutoSave())
				{
					current.SetAuthor(last.Author);
				}

				// A new entry is added when the version or author changed, or when the last entry
				// was a "Copy" save. Otherwise the last entry is reused. Example: the last entry
				// is {V, A, not Copy} and the current one is {V, A}. A user save then moves the
				// last entry's time to now, and an auto-save changes nothing.
				if (last.Version != current.Version || last.Author != current.Author || last.SaveKind == @"Copy")
				{
					Modules.Add(current);
				}
				else
				{
					if (context.IsUserSave())
					{
						last.SetTimestamp(DateTime.UtcNow);
					}
				}
			}
			else
			{
				// An empty history always gets the current entry as its first one.
				Modules.Add(current);
			}
		}

		if (Modules != null)
		{
			// Writes the entries in list order through the HistoryWriter, which carries the writer
			// and the context.
			Modules.ForEach(historyWriter.Write);
		}
		if (context.IsSnapshot())
		{
			// A snapshot writes the current entry after the stored ones, and only into this
			// output.
			current.WriteXml(writer, context);
		}

		writer.WriteEndElement();
	}

	public Guid GetModelId()
	{
		return InstanceGuid;
	}

	/// <summary>
	/// Reports the isLoading flag that ApplyUpdate sets and EndUpdate clears.
	/// </summary>
	public bool IsUpdatingFlag()
	{
		return isLoading;
	}

	/// <summary>
	/// Undoes only the increment ApplyUpdate made when it first set the flag. Extra calls after the
	/// first do nothing. Example: updateCount 5, two updates raise it to 6 once, and EndUpdate
	/// brings it back to 5.
	/// </summary>
	public void EndUpdate()
	{
		if (isLoading)
		{
			isLoading = false;
			updateCount--;
		}
	}

	/// <summary>
	/// Clears the flag without lowering updateCount, so the count keeps the increment the update
	/// made.
	/// </summary>
	public void ResetUpdateFlag()
	{
		isLoading = false;
	}

	/// <summary>
	/// Each call returns a new UpdateScope bound to this model.
	/// </summary>
	internal IDisposable BeginUpdateScope()
	{
		return new UpdateScope(this);
	}

	/// <summary>
	/// True while the suspend depth is above zero; ApplyUpdate then drops every update.
	/// </summary>
	private bool HasPendingSuspend()
	{
		return suspendDepth2 > 0;
	}

	/// <summary>Whether the model's updates are held (an update scope, as a read of the model opens, is open on it or a model below it).</summary>
	public bool EQ() => HasPendingSuspend();

	/// <summary>
	/// Raises the depth here and in every ancestor up the ParentFacility chain. Example: for a
	/// child inside a parent, both go from 0 to 1, so the parent's updates are held too. Every call
	/// must be matched by DecrementSuspend, or the depth never returns to zero.
	/// </summary>
	private void IncrementSuspend()
	{
		suspendDepth2++;
		if (ParentFacility != null)
		{
			ParentFacility.IncrementSuspend();
		}
	}

	/// <summary>
	/// Lowers the depth along the same parent chain that IncrementSuspend raised.
	/// </summary>
	private void DecrementSuspend()
	{
		suspendDepth2--;
		if (ParentFacility != null)
		{
			ParentFacility.DecrementSuspend();
		}
	}

	/// <summary>
	/// Created on first use, with null passed to the lock.
	/// </summary>
	private UpdateLock GetAsyncStateManager()
	{
		return AsyncStateManager ??= new(null);
	}

	public bool HasAsyncPending()
	{
		return GetAsyncStateManager().IsLocked();
	}

	/// <summary>
	/// Always asks for notification, so each call that passes the gates notifies, even while a
	/// batch is already open.
	/// </summary>
	public void Update(ChangeKind kind = ChangeKind.None)
	{
		ApplyUpdate(kind, true);
	}

	/// <summary>
	/// The explicit cast throws InvalidCastException if the object that Enter returns is not
	/// IDisposable.
	/// </summary>
	internal IDisposable GetExecutionGuardScope()
	{
		return (IDisposable)ExecutionGuard.Enter();
	}

	/// <summary>
	/// Applies one change. It returns early, recording nothing, while the execution guard, a
	/// suspend or the async lock holds, so such changes are dropped and not queued. Tables then get
	/// the counts from before this change, the matching counters rise, the update batch opens, and
	/// listeners are told. Example: kind Definitions|Tables makes each table get HandleRowsMoved
	/// with the current counts, then count A and count D each rise by one.
	/// </summary>
	private void ApplyUpdate(ChangeKind kind, bool notify)
	{
		// Carries the kind and the notify flag to each object's Apply call at the end. It is built
		// even when one of the gates then returns early.
		HistoryLoader state = new HistoryLoader();
		state.kind = kind;
		state.flag = notify;

		if (ExecutionGuard.IsLocked())
		{
			return;
		}

		if (HasPendingSuspend())
		{
			return;
		}

		if (GetAsyncStateManager().IsLocked())
		{
			return;
		}

		// ChangeKind.None skips the table pass and all counters, but still opens the batch and
		// notifies.
		if (kind != ChangeKind.None)
		{
			// Runs before the counters are raised, so each table sees counts A, C and D as they
			// stood before this change. Count B is not passed to the tables.
			foreach (Table2 table in GetTables())
			{
				table.HandleRowsMoved(GetPendingCountA(), GetPendingCountC(), GetPendingCountD());
			}
		}

		// A counter rises only when every bit of its flag is in kind. A combined kind raises
		// several counters at once.
		if ((kind & ChangeKind.Definitions) == ChangeKind.Definitions)
		{
			pendingCountA++;
		}

		if ((kind & ChangeKind.Objects) == ChangeKind.Objects)
		{
			pendingCountB++;
		}

		if ((kind & ChangeKind.Properties) == ChangeKind.Properties)
		{
			pendingCountC++;
		}

		if ((kind & ChangeKind.Tables) == ChangeKind.Tables)
		{
			pendingCountD++;
		}

		// The flag is captured before it is set, so a later check can tell the first update of a
		// batch from the ones after it. updateCount rises once per batch, not once per update.
		bool wasUpdating = isLoading;
		if (!isLoading)
		{
			isLoading = true;
			updateCount++;
		}
		// With notify false, only the update that opens a batch notifies. Update always passes
		// true.
		if (notify || !wasUpdating)
		{
			// Nothing is notified while the async lock holds, although the counters and the flag
			// have already changed.
			if (!GetAsyncStateManager().IsLocked())
			{
				// Applies only when this model belongs to Runtime and Runtime has a Model. A run
				// is skipped only when it is Runtime itself and its facility is this model. The
				// facility of every other run gets NotifyIfConnected with this model, and a null
				// facility is passed over.
				if (Runtime != null && Runtime.Contains(this) && Runtime.Model != null)
				{
					foreach (ExperimentRunner run in Runtime.Model.Runs)
					{
						if (run != Runtime || Runtime.GetFacility() != this)
						{
							FacilityModel facility = run.GetFacility();
							facility?.NotifyIfConnected(this);
						}
					}
				}

				// Finally, each object of the model gets the captured kind and notify flag through
				// state.Apply.
				ForEachObject(state.Apply);
			}
		}
	}

	/// <summary>
	/// The four counts as the runs and experiments read them: a run's interactive results hold
	/// the first (the targets' upper bound), its planning results the third (the range), its
	/// risk-analysis results the fourth (the lower bound), and an experiment's scenario the second.
	/// </summary>
	public int GetPendingCountA()
	{
		return pendingCountA;
	}

	/// <summary>
	/// Read-only views of the counters that ApplyUpdate raises; ResetPendingCounts sets all four
	/// back to zero.
	/// </summary>
	public int GetPendingCountB()
	{
		return pendingCountB;
	}

	public int GetPendingCountC()
	{
		return pendingCountC;
	}

	public int GetPendingCountD()
	{
		return pendingCountD;
	}

	public void ResetPendingCounts()
	{
		ResetCounters();
	}

	/// <summary>
	/// Zeroes the four change counters only; updateCount and the batch flag stay as they are.
	/// </summary>
	private void ResetCounters()
	{
		pendingCountA = 0;
		pendingCountB = 0;
		pendingCountC = 0;
		pendingCountD = 0;
	}

	public int GetUpdateCount()
	{
		return updateCount;
	}

	/// <summary>
	/// Replaces the count without touching the batch flag, so a later EndUpdate decrements from
	/// this new value.
	/// </summary>
	public void SetUpdateCount(int count)
	{
		updateCount = count;
	}

	/// <summary>
	/// GetModelId reads back this same InstanceGuid.
	/// </summary>
	public void SetModelId(Guid id)
	{
		InstanceGuid = id;
	}

	public override string ToString()
	{
		// Returns Name as it stands, null included.
		return Name;
	}

	public override PropertyDefinitionSet GetPropertyGroupDefinition(PropertyGroupClass groupClass)
	{
		// The main group of the model's object is the model's own property definitions.
		if (groupClass == PropertyGroupClass.Main)
		{
			return Bw();
		}

		// Every other group class gets the base class's definition.
		return base.GetPropertyGroupDefinition(groupClass);
	}

	public IErrorTracker GetPrimaryContext()
	{
		return PrimaryContext;
	}

	/// <summary>
	/// Stores the context, then tells the secondary and tertiary contexts, if present, that it is
	/// bound. The new context itself is not told about the others. Example: setting P with S as
	/// secondary and no tertiary calls only S.NotifyOtherContextBound(P). Setting null still passes
	/// null to the others.
	/// </summary>
	public void SetPrimaryContext(IErrorTracker context)
	{
		PrimaryContext = context;
		if (SecondaryContext != null)
		{
			SecondaryContext.NotifyOtherContextBound(PrimaryContext);
		}

		if (TertiaryContext != null)
		{
			TertiaryContext.NotifyOtherContextBound(PrimaryContext);
		}
	}

	public IErrorTracker GetSecondaryContext()
	{
		return SecondaryContext;
	}

	/// <summary>
	/// Same pattern: the primary and tertiary contexts, if present, are told of the new secondary,
	/// primary first.
	/// </summary>
	public void SetSecondaryContext(IErrorTracker context)
	{
		SecondaryContext = context;
		if (PrimaryContext != null)
		{
			PrimaryContext.NotifyOtherContextBound(SecondaryContext);
		}

		if (TertiaryContext != null)
		{
			TertiaryContext.NotifyOtherContextBound(SecondaryContext);
		}
	}

	public IErrorTracker GetTertiaryContext()
	{
		return TertiaryContext;
	}

	/// <summary>
	/// Same pattern, but the secondary context is told before the primary.
	/// </summary>
	public void SetTertiaryContext(IErrorTracker context)
	{
		TertiaryContext = context;
		if (SecondaryContext != null)
		{
			SecondaryContext.NotifyOtherContextBound(TertiaryContext);
		}

		if (PrimaryContext != null)
		{
			PrimaryContext.NotifyOtherContextBound(TertiaryContext);
		}
	}

	/// <summary>
	/// Created on first use with this model as owner; TryValidateName and GetDefinitionTable both
	/// go through it.
	/// </summary>
	public ReferenceStore GetDefinitionRegistry()
	{
		return DefinitionRegistry ??= new(this);
	}

	/// <summary>
	/// Rejects a name that already belongs to a registered definition or that equals the model's
	/// own Name under NameComparer. On rejection, error gets the formatted duplicate message with
	/// "object class". On success, error keeps whatever value it had.
	/// </summary>
	public bool TryValidateName(string name, ref string error)
	{
		if (GetDefinitionRegistry().GetDefinitionByName(name) != null || NameComparer.AreEqual(name, Name))
		{
			error = string.Format(ResourceStrings.DuplicateNameFormat(), name, @"object class");
			return false;
		}

		return true;
	}

	/// <summary>
	/// Starts a change batch on the definition registry and returns the scope that batch gives.
	/// </summary>
	internal UpdateLock.UpdateScope GetDefinitionTable()
	{
		return GetDefinitionRegistry().BeginChangeBatch();
	}

	/// <summary>
	/// The base schema is defined first, then the model's own properties, states and events are
	/// appended, and properties go into the list in the order they are added.
	/// </summary>
	protected override void DefineSchema()
	{
		base.DefineSchema();
		// An optional reference to a cost center element, empty by default.
		ElementReferenceProperty parentCostCenter = new(@"ParentCostCenter", typeof(CostCenterElement));
		parentCostCenter.DisplayName = ResourceStrings.ParentCostCenterDisplayName();
		parentCostCenter.Description = ResourceStrings.ParentCostCenterDescription();
		parentCostCenter.DefaultString = string.Empty;
		parentCostCenter.CategoryName = ResourceStrings.FinancialsCategory();
		parentCostCenter.RequiredValue = false;
		GetProperties().Add(parentCostCenter);
		// The cost expressions default to "0.0", each with its currency or currency-per-time unit.
		ExpressionPropertyDefinition initialCost = new("InitialCost");
		initialCost.DisplayName = ResourceStrings.InitialCostDisplayName();
		initialCost.Description = ResourceStrings.InitialCostDescription();
		initialCost.DefaultString = "0.0";
		initialCost.CategoryName = ResourceStrings.FinancialsCategory();
		initialCost.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Currency);
		GetProperties().Add(initialCost);
		ExpressionPropertyDefinition initialCostRate = new("InitialCostRate");
		initialCostRate.DisplayName = ResourceStrings.InitialCostRateDisplayName();
		initialCostRate.Description = ResourceStrings.InitialCostRateDescription();
		initialCostRate.DefaultString = "0.0";
		initialCostRate.CategoryName = ResourceStrings.FinancialsCategory();
		initialCostRate.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.CurrencyPerTimeUnit);
		GetProperties().Add(initialCostRate);
		ExpressionPropertyDefinition idleCostRate = new("ResourceIdleCostRate");
		idleCostRate.DisplayName = ResourceStrings.IdleCostRateDisplayName();
		idleCostRate.Description = ResourceStrings.IdleCostRateDescription();
		idleCostRate.DefaultString = "0.0";
		idleCostRate.CategoryName = ResourceStrings.ResourceCostsCategory();
		idleCostRate.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.CurrencyPerTimeUnit);
		GetProperties().Add(idleCostRate);
		ExpressionPropertyDefinition costPerUse = new("ResourceCostPerUse");
		costPerUse.DisplayName = ResourceStrings.CostPerUseDisplayName();
		costPerUse.Description = ResourceStrings.CostPerUseDescription();
		costPerUse.DefaultString = "0.0";
		costPerUse.CategoryName = ResourceStrings.ResourceCostsCategory();
		costPerUse.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.Currency);
		GetProperties().Add(costPerUse);
		ExpressionPropertyDefinition usageCostRate = new("ResourceUsageCostRate");
		usageCostRate.DisplayName = ResourceStrings.UsageCostRateDisplayName();
		usageCostRate.Description = ResourceStrings.UsageCostRateDescription();
		usageCostRate.DefaultString = "0.0";
		usageCostRate.CategoryName = ResourceStrings.ResourceCostsCategory();
		usageCostRate.SetUnitType(NumericPropertyDefinition.NumericPropertyUnitType.CurrencyPerTimeUnit);
		GetProperties().Add(usageCostRate);
		// Defaults to False. The display category, display color and plan-constraint properties
		// below switch on it being equal to 1.0, its numeric value when true.
		BooleanPropertyDefinition logResourceUsage = new("LogResourceUsage");
		logResourceUsage.DisplayName = ResourceStrings.LogResourceUsageDisplayName();
		logResourceUsage.Description = ResourceStrings.LogResourceUsageDescription();
		logResourceUsage.CategoryName = ResourceStrings.LoggingCategory();
		logResourceUsage.DefaultString = "False";
		GetProperties().Add(logResourceUsage);
		ExpressionPropertyDefinition displayName = new("DisplayName");
		displayName.DisplayName = ResourceStrings.DisplayNamePropertyDisplayName();
		displayName.Description = ResourceStrings.DisplayNamePropertyDescription();
		displayName.CategoryName = ResourceStrings.LoggingCategory();
		displayName.DefaultString = string.Empty;
		displayName.RequiredValue = false;
		GetProperties().Add(displayName);
		PropertyDefinition displayCategory = new("DisplayCategory");
		displayCategory.DisplayName = ResourceStrings.DisplayCategoryDisplayName();
		displayCategory.Description = ResourceStrings.DisplayCategoryDescription();
		displayCategory.CategoryName = ResourceStrings.LoggingCategory();
		displayCategory.DefaultString = string.Empty;
		displayCategory.RequiredValue = false;
		// The cast works because the switch compares numeric values, and a
		// BooleanPropertyDefinition is used as a NumericPropertyDefinition here.
		displayCategory.SwitchProperty = (NumericPropertyDefinition)logResourceUsage;
		displayCategory.SetSwitchNumericValue(1.0);
		displayCategory.SwitchNumericCondition = SwitchNumericConditions.Equal;
		GetProperties().Add(displayCategory);
		ColorProperty displayColor = new("DisplayColor");
		displayColor.DisplayName = ResourceStrings.DisplayColorDisplayName();
		displayColor.Description = ResourceStrings.DisplayColorDescription();
		displayColor.CategoryName = ResourceStrings.LoggingCategory();
		displayColor.DefaultString = string.Empty;
		displayColor.RequiredValue = false;
		((PropertyDefinition)displayColor).SwitchProperty = (NumericPropertyDefinition)logResourceUsage;
		((PropertyDefinition)displayColor).SetSwitchNumericValue(1.0);
		displayColor.SwitchNumericCondition = SwitchNumericConditions.Equal;
		GetProperties().Add(displayColor);
		// Defaults to True and is not editable. It switches on resource-usage logging like the two
		// display properties.
		BooleanPropertyDefinition includeInPlan = new("IncludeInPlanResourceConstraints");
		includeInPlan.DisplayName = ResourceStrings.IncludeInPlanDisplayName();
		includeInPlan.Description = ResourceStrings.IncludeInPlanDescription();
		includeInPlan.CategoryName = ResourceStrings.LoggingCategory();
		includeInPlan.DefaultString = "True";
		includeInPlan.RequiredValue = false;
		((PropertyDefinition)includeInPlan).SetEditable(false);
		((PropertyDefinition)includeInPlan).SwitchProperty = (NumericPropertyDefinition)logResourceUsage;
		((PropertyDefinition)includeInPlan).SetSwitchNumericValue(1.0);
		includeInPlan.SwitchNumericCondition = SwitchNumericConditions.Equal;
		GetProperties().Add(includeInPlan);
		// Defaults to CapacityType.Fixed. The work schedule below switches on CapacityType equal
		// to 1.0 and the initial capacity on 0.0, so the two never switch on for the same value.
		EnumPropertyDefinition capacityType = new("CapacityType", typeof(CapacityType));
		capacityType.Description = ResourceStrings.CapacityTypeDescription();
		capacityType.DisplayName = ResourceStrings.CapacityTypeDisplayName();
		capacityType.CategoryName = ResourceStrings.ProcessLogicCategory();
		capacityType.DefaultString = CapacityType.Fixed.ToString();
		GetProperties().Add(capacityType);
		ScheduleProperty workSchedule = new("InitialWorkSchedule", ScheduleType.CapacitySchedule);
		workSchedule.Description = ResourceStrings.WorkScheduleDescription();
		workSchedule.DisplayName = ResourceStrings.WorkScheduleDisplayName();
		workSchedule.CategoryName = ResourceStrings.ProcessLogicCategory();
		workSchedule.DefaultString = string.Empty;
		workSchedule.RequiredValue = false;
		((PropertyDefinition)workSchedule).SwitchProperty = (NumericPropertyDefinition)capacityType;
		workSchedule.SetSwitchNumericValue(1.0);
		workSchedule.SwitchNumericCondition = SwitchNumericConditions.Equal;
		GetProperties().Add(workSchedule);
		// Each row of this repeating property holds a date without a time, an optional day pattern
		// and a description. Its parent is the work schedule.
		RepeatingPropertyDefinition workDayExceptions = new("WorkDayExceptions", this);
		workDayExceptions.DisplayName = ResourceStrings.WorkDayExceptionsDisplayName();
		workDayExceptions.Description = ResourceStrings.WorkDayExceptionsDescription();
		workDayExceptions.ParentProperty = workSchedule;
		workDayExceptions.CategoryName = ResourceStrings.ProcessLogicCategory();
		workDayExceptions.RequiredValue = false;
		DateTimePropertyDefinition exceptionDate = new("WorkDayExceptionsDate");
		exceptionDate.DisplayName = ResourceStrings.ExceptionDateDisplayName();
		exceptionDate.Description = ResourceStrings.ExceptionDateDescription();
		exceptionDate.CategoryName = ResourceStrings.ExceptionDetailsCategory();
		exceptionDate.RequiredValue = true;
		exceptionDate.SetShowTime(false);
		DayPatternPropertyDefinition dayPattern = new("WorkDayExceptionsDayPattern");
		dayPattern.DisplayName = ResourceStrings.ExceptionDayPatternDisplayName();
		dayPattern.Description = ResourceStrings.ExceptionDayPatternDescription();
		dayPattern.CategoryName = ResourceStrings.ExceptionDetailsCategory();
		dayPattern.DefaultString = string.Empty;
		dayPattern.RequiredValue = false;
		PropertyDefinition dayDescription = new("WorkDayExceptionsDescription");
		dayDescription.DisplayName = ResourceStrings.DayExceptionDescriptionDisplayName();
		dayDescription.Description = ResourceStrings.DayExceptionDescriptionDescription();
		dayDescription.CategoryName = ResourceStrings.ExceptionDetailsCategory();
		workDayExceptions.ChildDefinitions.Add(exceptionDate);
		workDayExceptions.ChildDefinitions.Add(dayPattern);
		workDayExceptions.ChildDefinitions.Add(dayDescription);
		GetProperties().Add(workDayExceptions);
		// Each row here holds a required start and end time, an exception type defaulting to
		// OffShift, a value, a cost multiplier defaulting to "1.0", and a description.
		RepeatingPropertyDefinition workPeriodExceptions = new("WorkPeriodExceptions", this);
		workPeriodExceptions.DisplayName = ResourceStrings.WorkPeriodExceptionsDisplayName();
		workPeriodExceptions.Description = ResourceStrings.WorkPeriodExceptionsDescription();
		workPeriodExceptions.ParentProperty = workSchedule;
		workPeriodExceptions.CategoryName = ResourceStrings.ProcessLogicCategory();
		workPeriodExceptions.RequiredValue = false;
		DateTimePropertyDefinition startTime = new("WorkPeriodExceptionsStartTime");
		startTime.DisplayName = ResourceStrings.ExceptionStartTimeDisplayName();
		startTime.Description = ResourceStrings.ExceptionStartTimeDescription();
		startTime.RequiredValue = true;
		startTime.CategoryName = ResourceStrings.ExceptionDetailsCategory();
		DateTimePropertyDefinition endTime = new("WorkPeriodExceptionsEndTime");
		endTime.DisplayName = ResourceStrings.ExceptionEndTimeDisplayName();
		endTime.Description = ResourceStrings.ExceptionEndTimeDescription();
		endTime.RequiredValue = true;
		endTime.CategoryName = ResourceStrings.ExceptionDetailsCategory();
		EnumPropertyDefinition exceptionType = new("WorkPeriodExceptionsExceptionType", typeof(WorkPeriodExceptionType));
		exceptionType.DisplayName = ResourceStrings.ExceptionTypeDisplayName();
		exceptionType.Description = ResourceStrings.ExceptionTypeDescription();
		exceptionType.RequiredValue = true;
		exceptionType.CategoryName = ResourceStrings.ExceptionDetailsCategory();
		exceptionType.DefaultString = WorkPeriodExceptionType.OffShift.ToString();
		NumericPropertyDefinition exceptionValue = new ExpressionPropertyDefinition("WorkPeriodExceptionsValue");
		exceptionValue.DefaultString = "0.0";
		exceptionValue.DisplayName = ResourceStrings.ExceptionValueDisplayName();
		exceptionValue.Description = ResourceStrings.ExceptionValueDescription();
		exceptionValue.RequiredValue = true;
		exceptionValue.CategoryName = ResourceStrings.ExceptionDetailsCategory();
		// Value and cost multiplier both switch on the exception type by comparing its string
		// against OnShift's name, not a number.
		exceptionValue.ParentProperty = exceptionType;
		((PropertyDefinition)exceptionValue).SwitchProperty = (NumericPropertyDefinition)exceptionType;
		exceptionValue.SwitchNumericCondition = SwitchNumericConditions.Equal;
		exceptionValue.SwitchStringValue = WorkPeriodExceptionType.OnShift.ToString();
		NumericPropertyDefinition costMultiplier = new ExpressionPropertyDefinition("WorkPeriodExceptionsCostMultiplier");
		costMultiplier.DefaultString = "1.0";
		costMultiplier.DisplayName = ResourceStrings.CostMultiplierDisplayName();
		costMultiplier.Description = ResourceStrings.CostMultiplierDescription();
		costMultiplier.RequiredValue = true;
		costMultiplier.CategoryName = ResourceStrings.ExceptionDetailsCategory();
		costMultiplier.ParentProperty = exceptionType;
		((PropertyDefinition)costMultiplier).SwitchProperty = (NumericPropertyDefinition)exceptionType;
		costMultiplier.SwitchNumericCondition = SwitchNumericConditions.Equal;
		costMultiplier.SwitchStringValue = WorkPeriodExceptionType.OnShift.ToString();
		PropertyDefinition periodDescription = new("WorkPeriodExceptionsDescription");
		periodDescription.DisplayName = ResourceStrings.PeriodExceptionDescriptionDisplayName();
		periodDescription.Description = ResourceStrings.PeriodExceptionDescriptionDescription();
		periodDescription.CategoryName = ResourceStrings.ExceptionDetailsCategory();
		workPeriodExceptions.ChildDefinitions.Add(startTime);
		workPeriodExceptions.ChildDefinitions.Add(endTime);
		workPeriodExceptions.ChildDefinitions.Add(exceptionType);
		workPeriodExceptions.ChildDefinitions.Add(exceptionValue);
		workPeriodExceptions.ChildDefinitions.Add(costMultiplier);
		workPeriodExceptions.ChildDefinitions.Add(periodDescription);
		GetProperties().Add(workPeriodExceptions);
		// Defaults to "1". It switches on CapacityType equal to 0.0, the opposite value to the
		// work schedule.
		ExpressionPropertyDefinition initialCapacity = new(InitialCapacity);
		initialCapacity.Description = ResourceStrings.InitialCapacityDescription();
		initialCapacity.DisplayName = ResourceStrings.InitialCapacityDisplayName();
		initialCapacity.CategoryName = ResourceStrings.ProcessLogicCategory();
		initialCapacity.DefaultString = "1";
		((PropertyDefinition)initialCapacity).SwitchProperty = (NumericPropertyDefinition)capacityType;
		((PropertyDefinition)initialCapacity).SetSwitchNumericValue(0.0);
		initialCapacity.SwitchNumericCondition = SwitchNumericConditions.Equal;
		GetProperties().Add(initialCapacity);
		EnumPropertyDefinition rankingRule = new("RankingRule", typeof(QueueRanking));
		rankingRule.Description = ResourceStrings.RankingRuleDescription();
		rankingRule.DisplayName = ResourceStrings.RankingRuleDisplayName();
		rankingRule.CategoryName = ResourceStrings.ProcessLogicCategory();
		// The default is given as one of the display strings, not as the enum member's name.
		rankingRule.SetDisplayValues(new string[4] { "First In First Out", "Last In First Out", "Smallest Value First", "Largest Value First" });
		rankingRule.DefaultString = "First In First Out";
		GetProperties().Add(rankingRule);
		ExpressionPropertyDefinition rankingExpression = new("RankingExpression");
		rankingExpression.Description = ResourceStrings.RankingExpressionDescription();
		rankingExpression.DisplayName = ResourceStrings.RankingExpressionDisplayName();
		rankingExpression.ParentProperty = rankingRule;
		rankingExpression.CategoryName = ResourceStrings.ProcessLogicCategory();
		((PropertyDefinition)rankingExpression).SwitchProperty = (NumericPropertyDefinition)rankingRule;
		((PropertyDefinition)rankingExpression).SetSwitchNumericValue(1.0);
		// Unlike the Equal switches above, the ranking expression switches on the rule's numeric
		// value being greater than 1.0.
		rankingExpression.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
		rankingExpression.RequiredValue = false;
		GetProperties().Add(rankingExpression);
		SelectionRulePropertyDefinition selectionRule = new("DynamicSelectionRule");
		selectionRule.Description = ResourceStrings.DynamicSelectionRuleDescription();
		selectionRule.DisplayName = ResourceStrings.DynamicSelectionRuleDisplayName();
		selectionRule.CategoryName = ResourceStrings.ProcessLogicCategory();
		GetProperties().Add(selectionRule);
		// Hidden from the grid, optional, and empty by default.
		StateReferenceProperty currentSizeIndex = new("CurrentSizeIndex");
		currentSizeIndex.Description = ResourceStrings.CurrentSizeIndexDescription();
		currentSizeIndex.DisplayName = ResourceStrings.CurrentSizeIndexDisplayName();
		currentSizeIndex.CategoryName = ResourceStrings.SizeCategory();
		currentSizeIndex.RequiredValue = false;
		currentSizeIndex.DefaultString = string.Empty;
		((PropertyDefinition)currentSizeIndex).SetHidden(true);
		GetProperties().Add(currentSizeIndex);
		// Runs after every property above has been added, so it can reach all of them.
		HideResourceProperties();
		// The states: a boolean TraceFlag set to 1.0, a Size of 1.0, a removable allocation queue,
		// an integer CurrentCapacity, and a Cost rate that resets when statistics are cleared.
		StateVariable2 traceFlag = new("TraceFlag", false, true, NumericDataType.Boolean);
		traceFlag.Description = ResourceStrings.TraceFlagDescription();
		traceFlag.NumericValue = 1.0;
		GetStates().Add(traceFlag);
		BoxDimensions size = new("Size", false, false);
		size.Description = ResourceStrings.SizeDescription();
		size.NumericValue = 1.0;
		GetStates().Add(size);
		QueueDefinition<ResourceAvailabilityChecker> allocationQueue = new(AllocationQueueName, QueueStateType.ResourceAllocationQueue);
		allocationQueue.Description = ResourceStrings.AllocationQueueDescription();
		allocationQueue.CanRemove = true;
		GetStates().Add(allocationQueue);
		StateVariable2 currentCapacity = new(@"CurrentCapacity", false, false, NumericDataType.Integer);
		currentCapacity.Description = ResourceStrings.CurrentCapacityDescription();
		GetStates().Add(currentCapacity);
		RateProperties cost = new("Cost", false, false);
		cost.Description = ResourceStrings.CostDescription();
		cost.SetUnitType(UnitType.Currency);
		cost.SetParameterName(0, ResourceStrings.CostParameterName());
		cost.AutoResetWhenStatisticsCleared = true;
		GetStates().Add(cost);
		EventDefinition capacityChanged = new("CapacityChanged", false);
		capacityChanged.Description = ResourceStrings.CapacityChangedDescription();
		GetEvents().Add(capacityChanged);
		// Adds one private process per member of the Object class's interface process enum, after
		// every property, state and event.
		DefineObjectElements(ObjectClass.Object);
	}

	/// <summary>
	/// Counts the members of the class's interface process enum and adds one private process per
	/// index. Example: an enum with three members gives AddProcess calls for indexes 0, 1 and 2.
	/// The loop index lives on the shared state object, so state.Apply reads whatever processIndex
	/// holds when it runs.
	/// </summary>
	protected void DefineObjectElements(ObjectClass objectClass)
	{
		ElementScopeState state = new ElementScopeState();
		state.objectClass = objectClass;
		int count = System.Enum.GetValues(GetInterfaceProcessType(state.objectClass)).Length;
		for (state.processIndex = 0; state.processIndex < count; state.processIndex++)
		{
			// ??= creates the Apply delegate on the first pass, and every later process gets that
			// same instance.
			AddProcess(GetInterfaceProcessName(state.objectClass, state.processIndex), ElementScope.Private, state.applyAction ??= state.Apply, false);
		}
	}

	/// <summary>
	/// Recurses through repeating definitions to any depth. Each one gets this model as its group
	/// definition, through a cast that throws if the model is not a PropertyGridContext. Other
	/// definitions are left unchanged.
	/// </summary>
	private void ApplyElementSchema(PropertyDefinition definition)
	{
		if (definition is RepeatingPropertyDefinition repeating)
		{
			repeating.SetGroupDefinition((PropertyGridContext)this);
			// The using block disposes the list enumerator once the children have been walked.
			using (List<PropertyDefinition>.Enumerator children = repeating.ChildDefinitions.GetListEnumerator())
			{
				while (children.MoveNext())
				{
					ApplyElementSchema(children.Current);
				}
			}
		}
	}
}
