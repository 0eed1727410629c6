/*
 * Keeps an experiment's bindable view in step with the facility model it was built from. It copies
 * the model's property definitions at construction and then subscribes to change callbacks for
 * tables, data importers, configurations and definitions. Each callback becomes ListChanged
 * notifications, mostly PropertyDescriptorAdded or PropertyDescriptorDeleted, so bound grids gain,
 * lose or refresh columns, and existing scenario rows get default values or revalidation. It also
 * owns the response and constraint lists: entries are registered with and removed from the
 * runner's validation errors as they come and go. Statistic collectors removed with a response are
 * kept aside so that re-inserting the response restores them. Statistics objects are created
 * lazily, and the detail list is built and read under statisticsLock.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using Dorvetec.Containers;
using GalteZa;

namespace App.Experimentation
{
	internal sealed partial class Experiment2 : App.Model.PropertyGridContext, System.ComponentModel.ICancelAddNew, System.ComponentModel.ITypedList, System.ComponentModel.IBindingList, GalteZa.IExperiment, GalteZa.IRunSetup, global::App.Expressions3.IUnitContext, GalteZa.IExperimentControls, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentControl>, GalteZa.IDorvetecCollection<GalteZa.IExperimentControl>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentControl>, Dorvetec.IItemDescriptor, GalteZa.IExperimentResponses, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentResponse>, GalteZa.IDorvetecCollection<GalteZa.IExperimentResponse>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentResponse>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperimentResponse>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperimentResponse>, GalteZa.IExperimentConstraints, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentConstraint>, GalteZa.IDorvetecCollection<GalteZa.IExperimentConstraint>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentConstraint>, GalteZa.IScenarios, System.ComponentModel.INotifyPropertyChanged, GalteZa.INamedDorvetecCollection<GalteZa.IScenario>, GalteZa.IDorvetecCollection<GalteZa.IScenario>, System.Collections.Generic.IEnumerable<GalteZa.IScenario>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IScenario>, GalteZa.IMutableDorvetecCollection<GalteZa.IScenario>, GalteZa.IExperimentParameters, GalteZa.INamedDorvetecCollection<GalteZa.IExperimentParameter>, GalteZa.IDorvetecCollection<GalteZa.IExperimentParameter>, System.Collections.Generic.IEnumerable<GalteZa.IExperimentParameter>, global::App.Support2.IValueProvider2, System.IDisposable, global::Resources.ICollectionProvider, System.ComponentModel.IEditableObject, System.Collections.ICollection, System.Collections.IEnumerable, System.Collections.IList
	{
		#region FIELDS



		// Label text matching the default upperPercentile of 75; nothing in this file updates one
		// when the other changes.
		public string UpperPercentileLabel = "75%";



		// Label text matching the default lowerPercentile of 25.
		public string LowerPercentileLabel = "25%";



		// Initial value of confidenceLevelText, matching the Point95 default of
		// confidenceIntervalType.
		private const string DefaultConfidenceLabel = "95%";


		private global::App.Diagnostics.ExperimentRunContext activeRun;




		private global::App.Diagnostics.IReplicationRunner progressReporter;


		// Guards creation, rebuilding and reading of statisticsDetails. Monitor locks are
		// reentrant, so ExecuteOrDefer can hold it while StatisticsDetails and
		// RebuildStatisticsDetails take it again on the same thread.
		private readonly object statisticsLock = new object();

		// Runner passed to the constructor; every facility-model subscription and every
		// validation-error call goes through it.
		private AddInRegistry.ExperimentRunner Model2;


		// Created on first use by Statistics() and reused afterwards.
		private global::App.Diagnostics.StatisticsSummarizer resultsWriter;

		// Created on first use by SummaryBinder(); it wraps the summarizer, so creating it also
		// creates resultsWriter.
		private global::App.Diagnostics.StatisticsSummaryBinder statisticsSummaryBinder;




		// Set once in the constructor from a keyed lookup on HXo, or from the constructing
		// thread's SynchronizationContext.Current when the lookup yields null.
		private readonly System.Threading.SynchronizationContext uiContext;



		// Multicast delegate that AddContentChanged and RemoveContentChanged change without a
		// lock, and that RaiseDataChanged invokes.
		private System.EventHandler contentChanged;

		// Built in the constructor around RefreshBindings with a half-second interval.
		private readonly global::Resources.ActionThrottle refreshThrottle;


		// The constructor wires its ListChanged event to OnResponseListChanged, so adds, deletes
		// and edits here drive validation registration and descriptor notifications.
		private readonly System.ComponentModel.BindingList<AddInRegistry.ExperimentResponse> responses = new System.ComponentModel.BindingList<AddInRegistry.ExperimentResponse>();

		private System.ComponentModel.BindingList<Dorvetec.Containers.StatisticsReturnValueDetail> statisticsDetails;





		// Set to the first response when the list grows from empty to one entry, and cleared when
		// that response is removed.
		private AddInRegistry.ExperimentResponse selectedResponse;



		// Non-null only while RemoveResponse is deleting an entry. A BindingList ItemDeleted event
		// carries only the old index, and the item is already gone, so the delete handler reads
		// the departing response from here.
		private AddInRegistry.ExperimentResponse removedResponse;

		// Its ListChanged event is wired to OnParameterListChanged; Parameters() returns this same
		// list.
		private System.ComponentModel.BindingList<AddInRegistry.ExperimentConstraint> constraints = new System.ComponentModel.BindingList<AddInRegistry.ExperimentConstraint>();

		// Statistic collectors taken out of ResponseStatistics when their response was removed,
		// keyed by that response. InsertResponse puts them back and drops the entry.
		private Dictionary<AddInRegistry.ExperimentResponse, List<global::AddInLoader.StatisticCollector>> StatisticsByResponse = new Dictionary<AddInRegistry.ExperimentResponse, List<global::AddInLoader.StatisticCollector>>();

		// Read by the ItemDeleted branch of OnParameterListChanged to drop that constraint's
		// validation entries.
		private AddInRegistry.ExperimentConstraint removedConstraint;

		private readonly object lockObject = new object();

		// Built with ResetList as its action.
		private readonly App.ResourceLocations.UpdateLock deferredRefresh;

		private readonly App.ResourceLocations.UpdateLock closeGuard;

		private Guid id;


		private readonly HashSet<ExperimentScenario> activeRows = new HashSet<ExperimentScenario>();

		private DateTime createdAt;


		private int nextId = 1;


		private object ResultsLock = new object();


		private object InputParameterLock = new object();

		private object SampleLock = new object();

		// Collectors, each tied to a response through ResponseDefinition. RemoveResponse moves a
		// response's collectors out, and InsertResponse moves them back.
		private readonly BindingList<global::AddInLoader.StatisticCollector> ResponseStatistics = new BindingList<global::AddInLoader.StatisticCollector>();


		private readonly BindingList<global::App.Diagnostics.ScenarioObservations> Constraints = new BindingList<global::App.Diagnostics.ScenarioObservations>();


		private AddInRegistry.SimulationRun runConfig;

		private global::App.Diagnostics.NamedIdentifier addInReference;



		private bool addInLoaded;

		private GalteZa.Extensions.IExperimentationAddIn addIn;


		private System.EventHandler<global::App.Diagnostics.ExperimentStateChangedEventArgs> runStatusHandler;



		private bool isCancelRequested;

		private System.Threading.CancellationTokenSource cancellation;

		private const int MaxRunCount = 999999;

		private const int MinimumCount = 1;


		private ExperimentScenario rowHost;



		private bool deterministic;

		internal System.EventHandler<global::AddInContexts.StatusMessageEventArgs> ProgressRaised;

		internal System.EventHandler<global::AddInContexts.StatusMessageEventArgs> MessagePosted;









		private System.EventHandler<System.EventArgs> Finished;

		private System.ComponentModel.BindingList<Dorvetec.Experimentation.ExperimentResponseResultDetail> ResponseResultDetails;


		private readonly List<global::App.Diagnostics.InputUncertaintyAnalysis> ExperimentInputList = new List<global::App.Diagnostics.InputUncertaintyAnalysis>();

		private int CurrentScenarioIndex = -1;



		public event System.EventHandler<GalteZa.RunStartedEventArgs> RunStarted;

		private System.DateTime RunStartTime;

		public event System.EventHandler<GalteZa.RunCompletedEventArgs> RunCompleted;

		public event System.EventHandler<GalteZa.RunProgressChangedEventArgs> RunProgressChanged;

		public event System.EventHandler<GalteZa.ScenarioStartedEventArgs> ScenarioStarted;

		public event System.EventHandler<GalteZa.ReplicationStartedEventArgs> ReplicationStarted;

		public event System.EventHandler<GalteZa.ReplicationEndedEventArgs> ReplicationEnded;

		private System.EventHandler<global::App.Diagnostics.ProgressStatus> StatusChanged;

		private System.EventHandler<GalteZa.ScenarioEndedEventArgs> scenarioEnded;




		private System.EventHandler<Experiment2.ExperimentEntry> sessionEvent;



		internal Dictionary<App.Model.PropertyDefinition, AddInRegistry.ExperimentControl> rowsByControl;

		internal Dictionary<global::App.Properties.DataImporter, AddInRegistry.ExperimentControl> rowsByResponse;



		private string statusText;



		private System.Action<Experiment2> completionAction;


		private double progressValue;


		private int progressCount;


		private const int DefaultPrecision = 10;


		private int replicationCount;


		private List<GalteZa.IExperimentParameter> experimentParameters = new List<GalteZa.IExperimentParameter>();


		private Experiment2.ReplicationRunType runType;


		// Starts at the same value as DefaultPrecision.
		private int decimalPlaces = 10;


		private bool isDirty;


		private bool showStatistics = true;


		private bool isLoaded;


		private string confidenceLevelText = DefaultConfidenceLabel;


		// Point95 matches the default "95%" text in confidenceLevelText.
		private Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType confidenceIntervalType = Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point95;


		private int upperPercentile = 75;


		private int lowerPercentile = 25;


		private int lastSelectedIndex = -1;


		public event System.ComponentModel.ListChangedEventHandler ListChanged;


		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		// Every list and descriptor notification in this class ends here. With no subscribers the
		// null-conditional call does nothing.
		private void A(System.ComponentModel.ListChangedEventArgs e)
		{
			ListChanged?.Invoke(this, e);
		}

		// Forwards to A, so both names raise the same ListChanged event.
		private void RaiseListChanged(System.ComponentModel.ListChangedEventArgs e) => A(e);

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		// The experiment manager hands this flag to the scenario generator as its generateNames
		// switch: it is the "use control values when generating scenario names" setting.
		public bool IsModified() => GetShowProgress();

		public void SetModified(bool value) => SetShowProgress(value);

		// Returns the live field rather than a copy, so callers that add or remove items change
		// this experiment's own list.
		public List<GalteZa.IExperimentParameter> GetExperimentParameters() => experimentParameters;

		public bool GetShowStatistics() => showStatistics;

		public void SetShowStatistics(bool value) => showStatistics = value;


		private Dictionary<App.Model.ObjectInstance, ExperimentDataLists> SampleCache = new Dictionary<App.Model.ObjectInstance, ExperimentDataLists>();




		public const string ExperimentElement = "Experiment";


		private const string ResponseResultsElement = "ResponseResults";


		private const string InputParameterResultsElement = "InputParameterResults";


		private const string InputUncertaintyAnalysisNodeName = "InputUncertaintyAnalysisResults";


		public const string ControlSuffix = "_ExperimentControl";


		public const string ExperimentResponseKey = "_ExperimentResponse";


		public const string ConstraintSuffix = "_ExperimentConstraint";


		public const string ExperimentTableBindingKey = "_ExperimentTableBinding";


		public const string ExperimentImporterConfigurationKey = "_ExperimentImporterConfiguration";

		private System.EventHandler changedHandlers;


		private readonly List<System.Action> deferredActions = new List<System.Action>();


		// Built with no action, unlike deferredRefresh, which runs ResetList.
		private readonly App.ResourceLocations.UpdateLock deferredUpdate = new App.ResourceLocations.UpdateLock(null);

		#endregion FIELDS




		#region METHODS






		// Model2 is assigned first because the copy loop and SubscribeToModel both reach the
		// facility model through it.
		public Experiment2(string name, AddInRegistry.ExperimentRunner runner) : base(name, runner.aZ())
		{
			Model2 = runner;
			refreshThrottle = new global::Resources.ActionThrottle(new System.Action(RefreshBindings), System.TimeSpan.FromSeconds(0.5d));
			uiContext = HXo.A<System.Threading.SynchronizationContext>(global::AgentStatistics.ModelContext.ModelKeys.dQY) ?? System.Threading.SynchronizationContext.Current;
			ResetRunIdentity();
			// Copies each facility definition into this context in the same order. Definitions the
			// facility model does not own are hidden locally for this context only. Keeping the
			// order matters because later handlers use one index for both sets.
			foreach (App.Model.PropertyDefinition definition in runner.GetFacilityModel().Bw())
			{
				Bw().A(definition);
				if (!definition.IsOwnedBy(runner.GetFacilityModel()))
				{
					definition.SetLocalVisible(new bool?(false), Bw());
				}
			}
			// Subscribing after the copy means the handlers, which index this object's definitions
			// by the facility model's indices, start from lists that already line up.
			SubscribeToModel();
			deferredRefresh = new App.ResourceLocations.UpdateLock(new System.Action(ResetList));
			closeGuard = new App.ResourceLocations.UpdateLock(null);
		}



		// Registers every callback this class reacts to: the facility definition list, this
		// object's own response and constraint lists, and the facility model's table, importer,
		// configuration and definition events.
		private void SubscribeToModel()
		{
			Model2.GetFacilityModel().Bw().ListChanged += new System.ComponentModel.ListChangedEventHandler(OnControlListChanged);
			responses.ListChanged += new System.ComponentModel.ListChangedEventHandler(OnResponseListChanged);
			constraints.ListChanged += new System.ComponentModel.ListChangedEventHandler(OnParameterListChanged);
			Model2.GetFacilityModel().A(new System.Action<global::App.Tables.Table2>(OnNodeAdded));
			Model2.GetFacilityModel().B(new System.Action<global::App.Tables.Table2>(OnNodeRemoved));
			Model2.GetFacilityModel().A(new System.Action<global::App.Tables.Table2, string>(OnNodeNameChanged));
			Model2.GetFacilityModel().A(new System.Action<global::App.Tables.Table2, int, int>(OnNodeCountChanged));
			Model2.GetFacilityModel().A(new System.Action<App.Definitions.NamedDataBinding, global::App.Tables.Table2, string>(OnNodeAttributeChanged));
			Model2.GetFacilityModel().AddItemDeletedHandler(new System.Action<global::App.Tables.Table2>(OnNodeChanged));
			Model2.GetFacilityModel().AddDataImporterAddedHandler(new System.Action<global::App.Properties.DataImporter>(OnResponseAdded));
			Model2.GetFacilityModel().AddDataImporterRemovedHandler(new System.Action<global::App.Properties.DataImporter>(OnResponseRemoved));
			Model2.GetFacilityModel().AddDataImporterNamedHandler(new System.Action<global::App.Properties.DataImporter, string>(OnResponseRenamed));
			Model2.GetFacilityModel().AddDataImporterMovedHandler(new System.Action<global::App.Properties.DataImporter, int, int>(OnResponseCountChanged));
			Model2.GetFacilityModel().A(new System.Action<global::App.Support.Configuration2, ValueProviders.ImporterBase, string>(OnParameterChanged));
			Model2.GetFacilityModel().A(new System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, global::App.Expressions2.IPropertyStringSource>>(OnControlAdded));
			Model2.GetFacilityModel().B(new System.Action<App.Model.PropertyDefinition, int, System.Collections.Generic.Dictionary<App.Model.TableRow, global::App.Expressions2.IPropertyStringSource>>(OnControlReplaced));
			Model2.GetFacilityModel().A(new System.Action<App.Model.PropertyDefinitionSet, int, int>(OnControlMoved));
		}


		// After the base removal, drops the destroyed instance's entries from the runner's
		// validation errors so no stale errors remain for it.
		public override void DestroyInstance(App.Model.ObjectInstance instance)
{
	base.DestroyInstance(instance);
	Model2.GetValidationErrors().RemoveEntries((global::PropertyGrid.IGridObject)instance);
}




		// Lazily filters BX() to ExperimentScenario items; each enumeration re-reads the current
		// contents.
		public IEnumerable<ExperimentScenario> EnumerateRows()
		{
			return BX().OfType<ExperimentScenario>();
		}


		// A table gets its own column only when it has more than one import binding and auto
		// import is active. For example, two bindings with auto import off gives false.
		internal static bool HasMultipleNodes(global::App.Tables.Table2 table)
		{
			return ((IEnumerable<App.Definitions.NamedDataBinding>)table.GetImportBindings()).Count() > 1 && table.IsAutoImportActive();
		}


		// Deferred LINQ query; the DelegateCache test runs again on every enumeration, so results
		// follow the current tables.
		public IEnumerable<global::App.Tables.Table2> EnumerateNodes()
		{
			return from table in Model2.GetFacilityModel().GetTables().OfType<global::App.Tables.Table2>()
				   where DelegateCache.Instance.IsBootstrapEligible(table)
				   select table;
		}


		// True when at least one import binding has outputs and auto import is active; Any stops
		// at the first match.
		internal static bool HasNodeMatch(global::App.Tables.Table2 table)
		{
			return ((IEnumerable<App.Definitions.NamedDataBinding>)table.GetImportBindings()).Any((App.Definitions.NamedDataBinding binding) => DelegateCache.Instance.HasOutputs(binding)) && table.IsAutoImportActive();
		}


		public IEnumerable<global::App.Tables.Table2> EnumerateCollectionItems()
		{
			return from table in Model2.GetFacilityModel().GetTables().OfType<global::App.Tables.Table2>()
				   where DelegateCache.Instance.IsCalibrated(table)
				   select table;
		}


		// Tables that fail HasMultipleNodes get no column. For the rest, each scenario receives
		// the binding's name only where it has no value yet (IfMissing). This happens before the
		// column is announced, so a grid reading the new column finds values already in place.
		private void OnNodeAdded(global::App.Tables.Table2 table)
		{
			if (!HasMultipleNodes(table))
			{
				return;
			}
			foreach (ExperimentScenario item in BX())
			{
				item.SetTableBindingValue(table, table.ImportBinding.Name, ExperimentScenario.ValueSetMode.IfMissing);
			}
			A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, new global::AddInContexts.ExperimentTableBinding(table, null)));
		}


		// The table binding descriptor carries the name, so a rename is announced as deletion
		// under the old name followed by addition under the current one.
		private void OnNodeNameChanged(global::App.Tables.Table2 table, string oldName)
		{
			if (HasMultipleNodes(table))
			{
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorDeleted, new global::AddInContexts.ExperimentTableBinding(table, oldName)));
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, new global::AddInContexts.ExperimentTableBinding(table, null)));
			}
		}


		// Announces a deletion only for tables that had a column, judged by the same
		// HasMultipleNodes rule.
		private void OnNodeRemoved(global::App.Tables.Table2 table)
		{
			if (HasMultipleNodes(table))
			{
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorDeleted, new global::AddInContexts.ExperimentTableBinding(table, null)));
			}
		}


		// Only a crossing of the one-binding threshold changes columns. For example, 1 to 2 adds,
		// 2 to 1 deletes, and 2 to 3 or 0 to 1 raises neither. Every scenario is revalidated
		// whatever the counts, and the cast assumes each instance is an ExperimentScenario.
		private void OnNodeCountChanged(global::App.Tables.Table2 table, int oldCount, int newCount)
		{
			if (oldCount <= 1 && newCount > 1)
			{
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, new global::AddInContexts.ExperimentTableBinding(table, null)));
			}
			else if (oldCount > 1 && newCount <= 1)
			{
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorDeleted, new global::AddInContexts.ExperimentTableBinding(table, null)));
			}
			foreach (App.Model.ObjectInstance instance in BX())
			{
				((ExperimentScenario)instance).RevalidateTableBindings();
			}
		}


		// Hands the binding rename to every scenario so stored values follow the old name to the
		// new one.
		private void OnNodeAttributeChanged(App.Definitions.NamedDataBinding binding, global::App.Tables.Table2 table, string oldName)
		{
			foreach (App.Model.ObjectInstance instance in BX())
			{
				((ExperimentScenario)instance).RenameTableBinding(binding, table, oldName);
			}
		}


		// Re-evaluates HasMultipleNodes and announces an add or a delete to match. Listeners may
		// therefore get an add for a column they already show, or a delete for one they never had.
		private void OnNodeChanged(global::App.Tables.Table2 table)
		{
			if (HasMultipleNodes(table))
			{
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, new global::AddInContexts.ExperimentTableBinding(table, null)));
			}
			else
			{
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorDeleted, new global::AddInContexts.ExperimentTableBinding(table, null)));
			}
		}


		// An importer counts only when it has at least one configuration; zero configurations
		// means no column.
		internal static bool HasBindings(global::App.Properties.DataImporter importer)
		{
			return importer.GetConfigurations().Count > 0;
		}


		// Deferred query over the facility model's import connectors, keeping DataImporter
		// instances that DelegateCache supports.
		public IEnumerable<global::App.Properties.DataImporter> EnumerateResponses()
		{
			return from importer in Model2.GetFacilityModel().GetImportDataConnectors().OfType<global::App.Properties.DataImporter>()
				   where DelegateCache.Instance.IsSupported(importer)
				   select importer;
		}


		// Each scenario receives the active configuration's name, or "[Default]" when there is no
		// active configuration. Existing values are kept because of IfMissing.
		private void OnResponseAdded(global::App.Properties.DataImporter importer)
		{
			if (!HasBindings(importer))
			{
				return;
			}
			foreach (ExperimentScenario item in BX())
			{
				item.SetAddInConfigurationValue(importer, importer.GetActiveConfiguration()?.GetName() ?? "[Default]", ExperimentScenario.ValueSetMode.IfMissing);
			}
			A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, new global::AddInContexts.ExperimentImporterBinding(importer, null)));
		}


		// Importers without configurations never had a column, so nothing is announced for them.
		private void OnResponseRemoved(global::App.Properties.DataImporter importer)
		{
			if (HasBindings(importer))
			{
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorDeleted, new global::AddInContexts.ExperimentImporterBinding(importer, null)));
			}
		}


		// As with tables, the rename is a delete carrying oldName followed by an add for the
		// current name.
		private void OnResponseRenamed(global::App.Properties.DataImporter importer, string oldName)
		{
			if (HasBindings(importer))
			{
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorDeleted, new global::AddInContexts.ExperimentImporterBinding(importer, oldName)));
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, new global::AddInContexts.ExperimentImporterBinding(importer, null)));
			}
		}


		// Only crossing between zero and at least one changes columns. On 0 to 1, a loaded add-in
		// first defines control parameters for the wrapped importer, so they exist before the
		// column appears. Every scenario then revalidates its configurations, whatever the counts.
		private void OnResponseCountChanged(global::App.Properties.DataImporter importer, int oldCount, int newCount)
		{
			if (oldCount == 0 && newCount >= 1)
			{
				if (addIn != null)
				{
					var context = new global::App.Diagnostics.ControlParametersDefinitionContext(addIn);
					context.DefineControlParameters(WrapEntry(importer));
				}
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, new global::AddInContexts.ExperimentImporterBinding(importer, null)));
			}
			else if (oldCount >= 1 && newCount == 0)
			{
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorDeleted, new global::AddInContexts.ExperimentImporterBinding(importer, null)));
			}
			foreach (App.Model.ObjectInstance instance in BX())
			{
				((ExperimentScenario)instance).RevalidateAddInConfigurations();
			}
		}


		// Passes the configuration rename, with the old name, to every scenario row.
		private void OnParameterChanged(global::App.Support.Configuration2 configuration, ValueProviders.ImporterBase importer, string oldName)
		{
			foreach (App.Model.ObjectInstance instance in BX())
			{
				((ExperimentScenario)instance).RenameAddInConfiguration(configuration, importer, oldName);
			}
		}


		// Lock-free subscription. The loop reads the field, builds the combined delegate and swaps
		// it in only if the field still holds what was read. If another thread changed it in
		// between, CompareExchange returns that newer value and the loop retries with it.
		public void AddContentChanged(System.EventHandler handler)
		{
			System.EventHandler eventHandler = contentChanged;
			System.EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				System.EventHandler value = (System.EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = System.Threading.Interlocked.CompareExchange(ref contentChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}


		// Same compare-and-swap loop as AddContentChanged, using Delegate.Remove; removing a
		// handler that is not present leaves the delegate unchanged.
		public void RemoveContentChanged(System.EventHandler handler)
		{
			System.EventHandler eventHandler = contentChanged;
			System.EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				System.EventHandler value = (System.EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = System.Threading.Interlocked.CompareExchange(ref contentChanged, value, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}


		// Raises with EventArgs.Empty, and only when at least one handler is attached.
		private void RaiseDataChanged()
		{
			if (contentChanged != null)
			{
				contentChanged(this, System.EventArgs.Empty);
			}
		}


		// Only ItemChanged is acted on; every other change type listed below is ignored. The index
		// is first computed without a descriptor, and -1 means the definition is not visible here.
		private void OnControlListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
		{
			System.ComponentModel.ListChangedType listChangedType = e.ListChangedType;
			switch (listChangedType)
			{
				case System.ComponentModel.ListChangedType.ItemChanged:
					{
						ListChangeNotifier notifier = new ListChangeNotifier
						{
							Owner = this,
							Descriptor = Model2.GetFacilityModel().Bw()[e.NewIndex],
							Index = GetVisibleIndex(e.NewIndex, null)
						};
						bool handled = false;
						// When bC() holds but c(Bw()) does not, the change is treated as an
						// addition at a position recomputed with the descriptor. handled then
						// stops a second, descriptor-changed notification for the same item.
						if (notifier.Descriptor.bC())
						{
							if (notifier.Descriptor.c(Bw()))
							{
								ExecuteOrDefer(new System.Action(notifier.OnItemChanged));
							}
							else
							{
								notifier.Index = GetVisibleIndex(e.NewIndex, notifier.Descriptor);
								ExecuteOrDefer(new System.Action(notifier.OnItemAdded));
								handled = true;
							}
						}
						if (notifier.Index != -1 && !handled)
						{
							ExecuteOrDefer(new System.Action(notifier.OnDescriptorChanged));
						}
						break;
					}
				case System.ComponentModel.ListChangedType.Reset:
				case System.ComponentModel.ListChangedType.ItemAdded:
				case System.ComponentModel.ListChangedType.ItemDeleted:
				case System.ComponentModel.ListChangedType.ItemMoved:
				case System.ComponentModel.ListChangedType.PropertyDescriptorAdded:
				case System.ComponentModel.ListChangedType.PropertyDescriptorDeleted:
				case System.ComponentModel.ListChangedType.PropertyDescriptorChanged:
					break;
			}
		}


		// Definitions for which BT() holds are skipped. Otherwise the facility definition at the
		// same index is inserted here with its per-row values, hidden when foreign, and announced
		// at its visible position.
		private void OnControlAdded(App.Model.PropertyDefinition changed, int index, System.Collections.Generic.Dictionary<App.Model.TableRow, global::App.Expressions2.IPropertyStringSource> values)
		{
			if (changed.BT())
			{
				return;
			}
			App.Model.PropertyDefinition control = Model2.GetFacilityModel().Bw()[index];
			Bw().a(index, control, values);
			if (!control.IsOwnedBy(Model2.GetFacilityModel()))
			{
				control.SetLocalVisible(new bool?(false), Bw());
			}
			NotifyControlAdded(GetVisibleIndex(index, null), control);
		}


		// The definition and its visible index are read before the mutation, because afterwards
		// that index may no longer locate it or its visibility.
		private void OnControlReplaced(App.Model.PropertyDefinition changed, int index, System.Collections.Generic.Dictionary<App.Model.TableRow, global::App.Expressions2.IPropertyStringSource> values)
		{
			if (changed.BT())
			{
				return;
			}
			App.Model.PropertyDefinition control = Bw()[index];
			int visibleIndex = GetVisibleIndex(index, null);
			Bw().a(index, values, false);
			NotifyControlRemoved(visibleIndex, control);
		}


		// The old visible index is taken before the move and the new one after it. The move is
		// announced as a removal at the old position followed by an addition at the new one; for
		// example, moving from 2 to 0 raises delete-at-2-visible, then add-at-0-visible.
		private void OnControlMoved(App.Model.PropertyDefinitionSet definitions, int oldIndex, int newIndex)
		{
			if (definitions.dvg != null)
			{
				return;
			}
			App.Model.PropertyDefinition control = Bw()[oldIndex];
			int oldVisibleIndex = GetVisibleIndex(oldIndex, null);
			Bw().A(oldIndex, newIndex);
			oldIndex = oldVisibleIndex;
			newIndex = GetVisibleIndex(newIndex, null);
			NotifyControlRemoved(oldIndex, control);
			NotifyControlAdded(newIndex, control);
		}


		// An index of -1 marks a hidden control, so nothing is raised. Control columns follow the
		// base descriptors: with 3 base descriptors, visible index 1 is announced at position 4. A
		// loaded add-in is then asked to define parameters for the control.
		private void NotifyControlAdded(int index, App.Model.PropertyDefinition control)
		{
			if (index != -1)
			{
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, baseDescriptors.Count + index, global::App.Inventory.ExperimentControlDescriptor.CreateDescriptor(control)));
				if (addIn != null)
				{
					var context = new global::App.Diagnostics.ControlParametersDefinitionContext(addIn);
					context.DefineControlParameters(WrapResponse(control));
				}
			}
		}


		// Mirrors NotifyControlAdded: skipped for -1, offset by the base descriptor count, then
		// the add-in, if loaded, is told the control was removed.
		private void NotifyControlRemoved(int index, App.Model.PropertyDefinition control)
		{
			if (index != -1)
			{
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorDeleted, baseDescriptors.Count + index, global::App.Inventory.ExperimentControlDescriptor.CreateDescriptor(control)));
				if (addIn != null)
				{
					addIn.ControlRemoved(WrapResponse(control));
				}
			}
		}


		// ItemAdded reads the new response by index, registers it for validation and lets a loaded
		// add-in define its parameters. ItemDeleted uses removedResponse, because the list no
		// longer holds the item. ItemChanged re-announces the response's column at the position
		// CountEntries gives.
		private void OnResponseListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				case System.ComponentModel.ListChangedType.ItemAdded:
					{
						AddInRegistry.ExperimentResponse addedResponse = Responses()[e.NewIndex];
						if (addedResponse != null)
						{
							Model2.GetValidationErrors().A((global::PropertyGrid.IGridObject)addedResponse, true, true);
							if (addIn != null)
							{
								var context = new global::App.Diagnostics.ResponseParametersDefinitionContext(addIn);
								context.DefineResponseParameters(addedResponse);
							}
						}
						break;
					}
				case System.ComponentModel.ListChangedType.ItemDeleted:
					if (removedResponse != null)
					{
						Model2.GetValidationErrors().RemoveEntries((global::PropertyGrid.IGridObject)removedResponse);
						if (addIn != null)
						{
							addIn.ResponseRemoved(removedResponse);
						}
					}
					break;
				case System.ComponentModel.ListChangedType.ItemChanged:
					{
						AddInRegistry.ExperimentResponse response = Responses()[e.NewIndex];
						A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorChanged, CountEntries(e.NewIndex), new ResponseDescriptor(response)));
						break;
					}
				case System.ComponentModel.ListChangedType.Reset:
				case System.ComponentModel.ListChangedType.ItemMoved:
				case System.ComponentModel.ListChangedType.PropertyDescriptorAdded:
				case System.ComponentModel.ListChangedType.PropertyDescriptorDeleted:
				case System.ComponentModel.ListChangedType.PropertyDescriptorChanged:
					break;
			}
		}


		// Constraints follow the response pattern without add-in calls. A change is re-announced
		// at the position from GetDescriptorIndex, using a name descriptor.
		private void OnParameterListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				case System.ComponentModel.ListChangedType.ItemAdded:
					{
						AddInRegistry.ExperimentConstraint addedConstraint = Parameters()[e.NewIndex];
						if (addedConstraint != null)
						{
							Model2.GetValidationErrors().A((global::PropertyGrid.IGridObject)addedConstraint, true, true);
						}
						break;
					}
				case System.ComponentModel.ListChangedType.ItemDeleted:
					if (removedConstraint != null)
					{
						Model2.GetValidationErrors().RemoveEntries((global::PropertyGrid.IGridObject)removedConstraint);
					}
					break;
				case System.ComponentModel.ListChangedType.ItemChanged:
					{
						AddInRegistry.ExperimentConstraint constraint = Parameters()[e.NewIndex];
						A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorChanged, GetDescriptorIndex(e.NewIndex), new global::App.Diagnostics.ConstraintNameDescriptor(constraint)));
						break;
					}
				case System.ComponentModel.ListChangedType.Reset:
				case System.ComponentModel.ListChangedType.PropertyDescriptorAdded:
				case System.ComponentModel.ListChangedType.PropertyDescriptorDeleted:
				case System.ComponentModel.ListChangedType.PropertyDescriptorChanged:
					break;
			}
		}


		// Queues the archive on the summarizer, creating the summarizer first if needed.
		internal void Subscribe(global::App.Expressions3.IStatisticsArchive archive)
		{
			Statistics().EnqueueArchive(archive);
		}


		// Created on first call and cached; later calls return the same instance. There is no
		// locking, so two threads calling it for the first time at once could each build one.
		internal global::App.Diagnostics.StatisticsSummarizer Statistics()
		{
			global::App.Diagnostics.StatisticsSummarizer obj = resultsWriter;
			if (obj == null)
			{
				global::App.Diagnostics.StatisticsSummarizer obj2 = new global::App.Diagnostics.StatisticsSummarizer(this, HXo);
				obj = obj2;
				resultsWriter = obj2;
			}
			return obj;
		}


		// Cached like Statistics(), and built over it.
		internal global::App.Diagnostics.StatisticsSummaryBinder SummaryBinder()
		{
			global::App.Diagnostics.StatisticsSummaryBinder obj = statisticsSummaryBinder;
			if (obj == null)
			{
				global::App.Diagnostics.StatisticsSummaryBinder obj2 = new global::App.Diagnostics.StatisticsSummaryBinder(Statistics());
				obj = obj2;
				statisticsSummaryBinder = obj2;
			}
			return obj;
		}


		// Registers the handler with the summarizer's batch handlers instead of running it now.
		public void ExecuteOrDefer(System.Action<StatisticsReturnValue> handler)
		{
			Statistics().AddBatchHandler(handler);
		}


		public BindingList<StatisticsReturnValueSummary> StatisticsSummaries()
		{
			return SummaryBinder().a();
		}


		public void RefreshStatistics()
		{
			Statistics().LoadResults();
		}


		// On first call, under the lock, creates the list, subscribes to summary changes and fills
		// it. The null check makes both the subscription and the initial fill happen only once.
		public BindingList<StatisticsReturnValueDetail> StatisticsDetails()
		{
			lock (statisticsLock)
			{
				if (statisticsDetails == null)
				{
					statisticsDetails = new BindingList<StatisticsReturnValueDetail>();
					StatisticsSummaries().ListChanged += new ListChangedEventHandler(OnListChanged);
					RebuildStatisticsDetails();
				}
				return statisticsDetails;
			}
		}


		// When the binder exists, it is called with a ten-second span before the lock is taken.
		// The action then runs under statisticsLock, so the list cannot be rebuilt while the
		// action reads it.
		public void ExecuteOrDefer(System.Action<BindingList<StatisticsReturnValueDetail>> action)
		{
			statisticsSummaryBinder?.A(System.TimeSpan.FromSeconds(10.0));
			lock (statisticsLock)
			{
				action(StatisticsDetails());
			}
		}


		// Change events are switched off while the list is cleared and refilled from every
		// summary's observations, then a single ResetBindings lets bound views redraw once. It
		// expects statisticsDetails to be already assigned, as StatisticsDetails ensures.
		private void RebuildStatisticsDetails()
		{
			lock (statisticsLock)
			{
				statisticsDetails.RaiseListChangedEvents = false;
				statisticsDetails.Clear();
				foreach (StatisticsReturnValueSummary item in StatisticsSummaries())
				{
					StatisticsCollector2 collector = new StatisticsCollector2();
					collector.Owner = this;
					collector.Summary = item;
					collector.Summary.ForEachObservation(new System.Action<global::App.Expressions3.Observation>(collector.AddStatisticDetail));
				}
				statisticsDetails.RaiseListChangedEvents = true;
				statisticsDetails.ResetBindings();
			}
		}

		// Exposes the summarizer's archive factory, creating the summarizer when needed.
		public global::App.Expressions3.IArchiveFactory StatisticsCollector()
		{
			return Statistics().ArchiveFactory;
		}

		public BindingList<AddInRegistry.ExperimentResponse> Responses()
		{
			return responses;
		}


		// Browsable(false) hides the property from property grids. The setter picks the first
		// response whose name matches through NameComparer; a null or unmatched value clears the
		// selection.
		[System.ComponentModel.Browsable(false)]
		private string SelectedResponseName
		{
			get
			{
				if (selectedResponse == null)
				{
					return null;
				}
				return selectedResponse.Name;
			}
			set
			{
				foreach (AddInRegistry.ExperimentResponse response in responses)
				{
					if (global::Csv.NameComparer.a(value, response.Name))
					{
						selectedResponse = response;
						return;
					}
				}
				selectedResponse = null;
			}
		}

		public void SelectResponse(AddInRegistry.ExperimentResponse response)
		{
			selectedResponse = response;
		}


		internal bool IsSelectedResponse(AddInRegistry.ExperimentResponse response)
		{
			return response == selectedResponse;
		}


		internal AddInRegistry.ExperimentResponse SelectedResponse()
		{
			return selectedResponse;
		}


		public BindingList<AddInRegistry.ExperimentConstraint> Parameters()
		{
			return constraints;
		}


		// The count read before the add is the new response's index, and it is mapped through
		// CountEntries for the descriptor position. A response that is now the only one becomes
		// the selection.
		public AddInRegistry.ExperimentResponse AddResponse()
		{
			int count = responses.Count;
			AddInRegistry.ExperimentResponse response = new AddInRegistry.ExperimentResponse(CreateResponseName(), this);
			responses.Add(response);
			A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, CountEntries(count), new Experiment2.ResponseDescriptor(response)));
			if (responses.Count == 1)
			{
				selectedResponse = response;
			}
			return response;
		}


		// Collectors stashed by RemoveResponse are restored first, with events suppressed and a
		// single reset, and the stash entry is dropped. Then the response is inserted and its
		// column announced, so a remove followed by an insert brings back its statistics.
		public void InsertResponse(AddInRegistry.ExperimentResponse response, int index)
		{
			if (StatisticsByResponse.TryGetValue(response, out List<global::AddInLoader.StatisticCollector> list))
			{
				ResponseStatistics.RaiseListChangedEvents = false;
				foreach (global::AddInLoader.StatisticCollector item in list)
				{
					ResponseStatistics.Add(item);
				}
				ResponseStatistics.RaiseListChangedEvents = true;
				ResponseStatistics.ResetBindings();
				StatisticsByResponse.Remove(response);
			}
			responses.Insert(index, response);
			A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, CountEntries(index), new Experiment2.ResponseDescriptor(response)));
			if (responses.Count == 1)
			{
				selectedResponse = response;
			}
		}


		// Walks ResponseStatistics backwards so RemoveAt never shifts indices not yet visited.
		// With matches at 1 and 3, index 3 goes first and index 1 is still valid. Matches are
		// stashed only when there are any, replacing an earlier stash for the same response.
		public int RemoveResponse(AddInRegistry.ExperimentResponse response)
		{
			if (ResponseStatistics != null)
			{
				ResponseStatistics.RaiseListChangedEvents = false;
				List<global::AddInLoader.StatisticCollector> list = new List<global::AddInLoader.StatisticCollector>();
				for (int num = ResponseStatistics.Count - 1; num >= 0; num--)
				{
					global::AddInLoader.StatisticCollector collector = ResponseStatistics[num];
					if (collector.ResponseDefinition == response)
					{
						list.Add(collector);
						ResponseStatistics.RemoveAt(num);
					}
				}
				if (list.Count > 0)
				{
					StatisticsByResponse[response] = list;
				}
				ResponseStatistics.RaiseListChangedEvents = true;
				ResponseStatistics.ResetBindings();
			}

			// Returns the former index, or -1 when the response was not listed, in which case no
			// list event is raised. Any matching collectors have still been moved to the stash.
			int num2 = responses.IndexOf(response);
			if (num2 >= 0)
			{
				// removedResponse is set before RemoveAt so the ItemDeleted handler can see which
				// response left, and cleared afterwards.
				removedResponse = response;
				responses.RemoveAt(num2);
				A(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorDeleted, CountEntries(num2), new Experiment2.ResponseDescriptor(response)));
				if (removedResponse == selectedResponse)
				{
					selectedResponse = null;
				}
				removedResponse = null;
			}
			return num2;
		}


		// Tries numbers from count + 1 upward until one is free. For example, with Response1 and
		// Response3 present, count is 2: Response3 is taken, so Response4 is returned.
		private string CreateResponseName()
		{
			int count = responses.Count;
			string text;
			do
			{
				text = string.Format("Response{0}", ++count);
			}
			while (((GalteZa.INamedDorvetecCollection<GalteZa.IExperimentResponse>)((GalteZa.IExperiment)this).Responses)[text] != null);
			return text;
		}


		// The general name rules are checked first, then uniqueness among responses. On failure,
		// error holds the validator's message or the formatted duplicate message, and false is
		// returned.
		internal bool TryValidateResponseName(string name, ref string error)
		{
			if (!global::Parsing.NameValidator.TryValidateName(name, ref error))
			{
				return false;
			}
			if (((GalteZa.INamedDorvetecCollection<GalteZa.IExperimentResponse>)((GalteZa.IExperiment)this).Responses)[name] != null)
			{
				error = string.Format(global::AddInContexts.ResourceStrings.nU(), name);
				return false;
			}
			return true;
		}

		#endregion METHODS
	}
}
