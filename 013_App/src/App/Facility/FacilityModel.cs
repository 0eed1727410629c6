/*
 * Holds a facility model's state: its element, connector, link and child-model lists,
 * log-expression containers, helper collections and many event-handler fields. Most accessors
 * return their field directly, and GetEnvironment builds its schedules on first use. Two maps
 * keyed by purpose string, objectsByName for resource usage log expressions and elementsByName for
 * task log expressions, are changed through SetObject and SetElement, which raise ObjectAdded and
 * ElementAdded; a separate CurrentDefinition slot raises DefinitionChanged. The resource-usage map
 * is written to XML by WriteChangeDescriptions and read back by ReadChangeDescriptions.
 * TakeMatchingUsageExpressions removes every reference to one expression and returns a state
 * object, which RestoreUsageExpressions uses to put those references back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GalteZa;
using GalteZa.Extensions;

namespace App.Facility;

internal partial class FacilityModel : App.Elements.ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, System.Collections.IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
{
    public global::AgentStatistics.ElementList Elements3;
    /// <summary>
    /// GetElements returns this list object itself through IList, not a copy, so a caller that adds
    /// or removes through the result changes the model's own list.
    /// </summary>
    public List<AttachedObjectType> Elements2;
    public List<ProcessElement> Experiments2;
    public List<App.Tokens.TokenInstance> Resources;
    /// <summary>
    /// GetProcesses hands out this list of FacilityNode, not a list typed by its own name; the
    /// caller gets the live list.
    /// </summary>
    public List<App.Containers.FacilityNode> Connectors;
    public List<App.Containers.NetworkLink> Links;
    public List<FacilityModel> ChildModels;
    public FacilityModel ParentFacility;
    public AttachedObjectType ParentElement;
    public bool IsTemplate;
    public List<App.Inventory.NetworkElementInstance> Attachments;
    /// <summary>
    /// Readonly, so the reference is fixed once the constructor has run, though its contents may
    /// change; GetObjects returns this collection as IList&lt;ExternalNode&gt;.
    /// </summary>
    public readonly App.Support.ExternalNodeCollection Nodes;
    /// <summary>
    /// Read and written only through GetViewNetworksMode and SetViewNetworksMode; the setter stores
    /// any value with no check and raises no event.
    /// </summary>
    private Dorvetec.DorvetecEnums.ViewNetworksMode ViewNetworksMode;
    private double Scale;
    private bool resourceLogicEnabled;
    /// <summary>
    /// Stays null until the first GetEnvironment call, which creates it with this model as owner
    /// and keeps it for later calls.
    /// </summary>
    private global::Parsing.ModelSchedules Environment;
    /// <summary>
    /// GetChangeoverMatrices returns this field, and GetUserFunctionTables returns the next one;
    /// neither getter creates a value, so each returns whatever was assigned elsewhere.
    /// </summary>
    private global::Constraints.ChangeoverMatrixCollection ElementPropertyHelper;
    private global::Engine.UserFunctionTableCollection ObjectInstanceHelper;
    /// <summary>
    /// Readonly and reached only through the private GetEventScheduler.
    /// </summary>
    private readonly App.Expressions2.EventScheduler Scheduler;
    /// <summary>
    /// Nullable, so a model can carry no time at all; it changes only through the private
    /// SetLastModified.
    /// </summary>
    private DateTime? LastModified;
    private App.Bindings.ResourceLogExpressionList StateHelper;
    /// <summary>
    /// Raised by SetObject on every call, after the map changes. On a removal the expression
    /// argument is null, so one handler sees both additions and removals.
    /// </summary>
    public event Action<string, App.Tables.ResourceUsageLogExpression> ObjectAdded;
    /// <summary>
    /// Single slot, separate from the purpose map. SetCurrentDefinition changes it and raises
    /// DefinitionChanged, and TakeMatchingUsageExpressions clears it when it holds the expression
    /// being taken.
    /// </summary>
    private App.Tables.ResourceUsageLogExpression CurrentDefinition;
    public event Action<App.Tables.ResourceUsageLogExpression> DefinitionChanged;
    private App.Bindings.ResourceStateExpressionList ScheduleHelper;
    private App.Bindings.CapacityLogExpressionCollection TokenHelper;
    private global::Logs.TaskLogExpressionCollection LinkHelper;
    /// <summary>
    /// Raised by SetElement after each set or removal, with a null expression on removal.
    /// </summary>
    public event Action<string, App.Elements.TaskLogExpression> ElementAdded;
    private global::Constraints.TaskStateLogExpressionCollection ResourceHelper;
    private App.Bindings.InfoLogExpressionCollection ConnectorHelper;
    private global::Logs.ConstraintExpressionList NodeHelper;
    private App.Definitions.TransporterUsageLogExpressionList ExperimentHelper;
    private global::Logs.MaterialUsageLogExpressionCollection ViewHelper;
    private global::Logs.InventoryReviewExpressions RunHelper;
    private global::Logs.StateObservationLogExpressionList ReportHelper;
    private global::Logs.TallyObservationLogExpressionList ConstraintHelper;
    private global::Logs.PeriodicOutputStatisticLogExpressionCollection ProcessHelper;
    private global::Logs.PeriodicStateLogExpressions DisplayHelper;
    private global::Logs.PeriodicTallyLogExpressions EventHelper;
    private readonly App.Elements.ExportableLogBase ProcessDefinitions;
    private readonly App.Elements.ExportableLogBase ResourceStateLog;
    private readonly App.Elements.ExportableLogBase ResourceCapacityLog;
    private readonly App.Elements.ExportableLogBase TaskLog;
    private readonly App.Elements.ExportableLogBase TaskStateLog;
    private readonly App.Elements.ExportableLogBase ResourceInfoLog;
    private readonly App.Elements.ExportableLogBase ConstraintLog;
    private readonly App.Elements.ExportableLogBase TransporterUsageLog;
    private readonly App.Elements.ExportableLogBase MaterialUsageLog;
    private readonly App.Elements.ExportableLogBase InventoryReviewLog;
    private readonly App.Elements.ExportableLogBase StateObservationLog;
    private readonly App.Elements.ExportableLogBase TallyObservationLog;
    private readonly App.Elements.ExportableLogBase PeriodicOutputStatisticLog;
    private readonly App.Elements.ExportableLogBase PeriodicStateStatisticLog;
    private readonly App.Elements.ExportableLogBase PeriodicTallyStatisticLog;
    private global::Engine.RateTableCollection ElementCostCenterSet;
    private App.Collections.NeuralNetworkModelList ElementFactory;
    private global::ValueProviders.NamedListCollection ConnectorSet;
    private App.Definitions.TableCollection Tables;
    private global::Parsing.TokenDefinitionCollection ProcessCollection;
    private App.Support.ChildQuery ResourceCollection;
    private global::PropertyGrid.InputParameterList ArrivalCollection;
    private App.Support.ImportDataConnectorCollection ScheduleCollection;
    private App.Support.GridExporterCollection EntityCollection;
    private global::Constraints.FileConnectionList FileConnectionCollection;
    private bool isLoading;
    private int suspendDepth2;
    private App.ResourceLocations.UpdateLock AsyncStateManager;
    private int pendingCountA;
    private int pendingCountB;
    private int pendingCountC;
    private int pendingCountD;
    private int updateCount;
    private global::PropertyGrid.IErrorTracker PrimaryContext;
    private global::PropertyGrid.IErrorTracker SecondaryContext;
    private global::PropertyGrid.IErrorTracker TertiaryContext;
    public global::PropertyGrid.IErrorTracker ExtraContext;
    /// <summary>
    /// The Experiment property below reads this field at each call, so assigning Runtime also
    /// changes what Experiment returns.
    /// </summary>
    public global::AddInRegistry.ExperimentRunner Runtime;

    /// <summary>The run of the model, as a status chart reads its run's start time from it.</summary>
    public global::AddInRegistry.ExperimentRunner Experiment => Runtime;
    private global::ValueProviders.ReferenceStore DefinitionRegistry;
    public const string AllocationQueueName = "AllocationQueue";
    public const string InitialCapacity = "InitialCapacity";
    private static readonly Guid TypeGuid;
    private static readonly string DefinitionName;
    private static readonly Func<global::AgentStatistics.ModelContext, FacilityModel> Factory;
    private Action<App.Model.PropertyDefinition, int, Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> PropertyInsertedHandlers;
    private Action<App.Model.PropertyDefinition, int, Dictionary<App.Model.TableRow, App.Expressions2.IPropertyStringSource>> PropertyRemovedHandlers;
    private Action<App.Model.PropertyDefinitionSet, int, int> PropertyMovedHandlers;
    private Action<App.Properties.ObjectReferenceProperty> ObjectTypeChangedHandlers;
    private Action<List<IDisposable>> disposeHandlers;
    public readonly App.Expressions2.LogExpressionContainer<App.Tables.ResourceUsageLogExpression> ResourceUsages;
    public readonly App.Expressions2.LogExpressionContainer<App.Properties.ResourceStateLogExpression> ResourceStates;
    public readonly App.Expressions2.LogExpressionContainer<App.Properties.CapacityLogExpression> ResourceCapacities;
    public readonly App.Expressions2.LogExpressionContainer<App.Elements.TaskLogExpression> Tasks;
    public readonly App.Expressions2.LogExpressionContainer<App.Elements.ProcessCollection> TaskStates;
    public readonly App.Expressions2.LogExpressionContainer<App.Properties.InfoLogExpression> ResourceInfos;
    public readonly App.Expressions2.LogExpressionContainer<App.Experimentation.ConstraintLogExpression> Constraints;
    public readonly App.Expressions2.LogExpressionContainer<App.Tables.TransporterUsageLogExpression> TransporterUsages;
    public readonly App.Expressions2.LogExpressionContainer<App.Experimentation.MaterialUsageExpression> MaterialUsages;
    public readonly App.Expressions2.LogExpressionContainer<App.Experimentation.InventoryReviewExpression> InventoryReviews;
    public readonly App.Expressions2.LogExpressionContainer<App.Experimentation.StateObservationLogExpression> StateObservations;
    public readonly App.Expressions2.LogExpressionContainer<App.Experimentation.TallyObservationLogExpression> TallyObservations;
    public readonly App.Expressions2.LogExpressionContainer<App.Experimentation.PeriodicOutputStatisticLogExpression> PeriodicOutputStatistics;
    public readonly App.Expressions2.LogExpressionContainer<App.Experimentation.PeriodicStateLogExpression> PeriodicStateStatistics;
    public readonly App.Expressions2.LogExpressionContainer<App.Experimentation.PeriodicTallyLogExpression> PeriodicTallyStatistics;
    private EventHandler SelectionChanged;
    private EventHandler<NameChangedArgs> ElementRemoved;
    public const string DefaultIdentifier = "Object";
    private EventHandler<StateChangedArgs> ObjectRemoved;
    private static readonly Func<global::AgentStatistics.ModelContext, Dictionary<Type, Type>> TypeMapFactory;
    private bool suspended;
    private int nodeCounter;
    private readonly App.ResourceLocations.UpdateLock ExecutionGate;
    private bool pendingRefresh;
    private Action<Action<global::PropertyGrid.IParentObjectListener>> listenerHandlers;
    private readonly App.ResourceLocations.UpdateLock RefreshTasks;
    private bool listChangeRaised;
    private readonly App.ResourceLocations.UpdateLock RefreshStates;
    private EventHandler<CommitArgs> ElementAdded2;
    private EventHandler<CommitArgs> objectRemovedHandler;
    private EventHandler<CreateArgs> ElementSelected;
    private EventHandler<ChangeArgs> ElementActivated;
    private EventHandler<ChangeArgs> ElementDeactivated;
    private EventHandler<DataRecordEventArgs> ElementDataQuerying;
    // LinkAdded … NodeRefreshed stand with their Add/Remove pairs in FacilityModel.EventAccessors.cs.
    private EventHandler<ElementPairEventArgs> ElementReplaced;
    private EventHandler<ElementPairEventArgs> ElementSwapped;
    private EventHandler<ObjectFlagEventArgs> ElementFlagChanged;
    private EventHandler<ChangeArgs> ElementRefreshed;
    private EventHandler<ChangeArgs> ElementDetached;
    private Action<AttachedObjectType> ElementNotified;
    private EventHandler<ObjectIndexEventArgs> ElementIndexChanged;
    private EventHandler<ModelChangedArgs> modelChangedHandler;
    private EventHandler<PairChangedArgs> pairChangedHandler;
    private EventHandler<FunctionEventArgs> objectCreatedHandler;
    private EventHandler<FunctionEventArgs> objectDeletedHandler;
    private Action<App.Tables.Table2> itemAddedHandler;
    private Action<App.Tables.Table2> itemUpdatedHandler;
    private Action<App.Tables.Table2, string> itemNamedHandler;
    private Action<App.Model.PropertyDefinition, App.Tables.Table2, int> objectMovedHandler;
    private Action<App.Model.PropertyDefinition, App.Tables.Table2> objectConnectedHandler;
    private Action<App.Model.PropertyDefinition, App.Tables.Table2, string> objectRenamedHandler;
    private Action<App.Tables.Table2, string, string> propertyChangedHandler;
    private Action<App.Tables.Table2, int, int> positionChangedHandler;
    private Action<App.Definitions.NamedDataBinding, App.Tables.Table2, string> valueChangedHandler;
    private Action<App.Properties.DataImporter, int, int> nodeMovedHandler;
    private Action<App.Tables.Table2> itemDeletedHandler;
    private Action<global::Targets.TableTarget> stateChangedHandler;
    private Action<global::Targets.TableTarget> stateResetHandler;
    private Action<App.Properties.DataImporter> nodeAddedHandler;
    private Action<App.Properties.DataImporter, string> nodeNamedHandler;
    private Action<App.Properties.DataImporter> nodeRemovedHandler;
    private Action<App.Support.Configuration2, global::ValueProviders.ImporterBase, string> styleAppliedHandler;
    private EventHandler<ElementEventArgs> elementEventHandler;
    private EventHandler<ObjectResultEventArgs> objectResultHandler;
    private EventHandler notifyHandler;
    private EventHandler<PropertyEventArgs> propertyAddedHandler;
    private EventHandler<PropertyEventArgs> propertyRemovedHandler;
    private EventHandler<PropertyEventArgs> propertyMovedHandler;
    private EventHandler<PropertyEventArgs> propertyUpdatedHandler;
    private static Guid[] ImplicitRootGuids;
    private static Guid[] ExtraGuids;
    private static Guid[] AdditionalGuids;
    private static readonly int[] InterfaceProcessOffsets;
    private bool savedInFutureVersion;
    private const string ElementsName = "Elements";
    private const string Processes = "Processes";
    public const string Objects = "Objects";
    public const string External = "External";
    private const string TransferPoints = "TransferPoints";
    private const string TransferPointOverrides = "TransferPointOverrides";
    private const string TransferPointOverride = "TransferPointOverride";
    private const string TransferPointInitialValuesOverrides = "TransferPointInitialValuesOverrides";
    private const string TransferPointInitialValuesOverride = "TransferPointInitialValuesOverride";
    public const string Definition = "Definition";
    public const string UsedObjects = "UsedObjects";
    public const string UsedObject = "UsedObject";
    private const string ChangeDescriptions = "ChangeDescriptions";
    private const string ChangeStringReplacements = "ChangeStringReplacements";
    /// <summary>
    /// WriteChangeDescriptions writes these two names and ReadChangeDescriptions expects the outer
    /// one, so renaming either breaks reading saved models back.
    /// </summary>
    private const string ActiveResourceUsageLogExpressions = "ActiveResourceUsageLogExpressions";
    private const string ActiveResourceUsageLogExpression = "ActiveResourceUsageLogExpression";
    private const string ActiveTaskLogExpressions = "ActiveTaskLogExpressions";
    private const string ActiveTaskLogExpression = "ActiveTaskLogExpression";
    private const string TableStatesDbStore = "TableStatesDbStore";
    private NameRegistry UsedObjectsStore;
    private PendingChange elementListener;
    private List<App.Model.PropertyInstance> ChangeHistory;
    private int suspendDepth;
    private bool pendingUpdate;
    private bool pendingForce;
    private UpdateState updateState;
    private EventHandler<ChangeEventArgs> definitionChanged;
    private EventHandler<ChangeEventArgs> elementChanged;
    private EventHandler<ElementRenamedArgs> elementRenamed;
    private EventHandler<ElementRenamedArgs> elementRenamedNotify;
    private EventHandler<ElementAddedArgs> elementAdded;
    private EventHandler<ConnectorEventArgs> connectorAdded;
    private EventHandler<ConnectorEventArgs> connectorRemoved;
    private EventHandler<ElementRemovedArgs> elementRemoved;
    private EventHandler<ElementRemovedArgs> elementRemovedNotify;
    private Action<App.Model.StateVariable2> modelObjectAdded;
    private Action<App.Model.StateVariable2> modelObjectRemoved;
    private string importDirectory;
    private string exportDirectory;
    private readonly App.ModelHelper.ModelHelperAddInManager ModelMonitor;
    private EventHandler modifiedHandler;
    private EventHandler refreshedHandler;
    private readonly App.ResourceLocations.UpdateLock RefreshResources;
    private App.Bindings.ModelValidator bridge;
    private string pendingName;
    private string pendingPath;
    private bool IsDirty;
    private readonly global::AutoCompleteProviders.UnitFilter ChangeTracker;
    private EventHandler resetHandler;
    private bool isFrozen;
    private const int NoLayerIndex = -1;
    internal const Dorvetec.Containers.LibraryVisibility DefaultVisibility = Dorvetec.Containers.LibraryVisibility.Always;
    private Dorvetec.Containers.LibraryVisibility visibility;
    internal const bool IsLibraryVisible = true;
    public const bool ShowInPalette = true;
    public const bool ShowGrid = true;
    public const bool AllowEdit = false;
    private bool IsLocked2;
    public const bool DefaultIncluded = true;
    public const bool DefaultExcluded = false;
    private bool isSealed;
    private readonly global::Constraints.ExpressionValueCache LinkManager;
    private Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode floatingPointComparisonMode;
    private global::Constraints.ITempDbStore tableStateStore;
    private bool imageLoaded;
    private System.Drawing.Image image;
    private byte[] imageData;
    private EventHandler imageChangedHandler;
    private string imageName;
    private readonly global::AddInContexts.PathFinder PathFinder;
    private readonly global::AddInContexts.ScriptedStepList ShapeCache;
    private readonly global::AddInContexts.PackageScanner ConnectionRegistry;
    private global::AddInContexts.ReadOnlyGuard readOnlyGuard;
    private bool readOnlyFlag;
    private bool scriptsLoaded;
    private bool debuggingEnabled;
    private bool networkAccessEnabled;
    private string protectedViews;
    private global::AddInContexts.ImportScriptCollection importScripts;
    private global::AddInContexts.ExportScriptCollection exportScripts;
    internal EventHandler<global::AddInContexts.StatusMessageEventArgs> statusChanged;
    internal EventHandler<global::AddInContexts.StatusMessageEventArgs> statusReported;

    /// <summary>
    /// Returns the field itself, so the result is whatever Elements2 currently holds.
    /// </summary>
    public IList<AttachedObjectType> GetElements()
    {
        return Elements2;
    }

    /// <summary>
    /// Returns the Connectors list, not a list of process objects.
    /// </summary>
    public IList<App.Containers.FacilityNode> GetProcesses()
    {
        return Connectors;
    }

    /// <summary>
    /// Returns Nodes, which is typed as an external node collection.
    /// </summary>
    public IList<App.Elements.ExternalNode> GetObjects()
    {
        return Nodes;
    }

    public Dorvetec.DorvetecEnums.ViewNetworksMode GetViewNetworksMode()
    {
        return ViewNetworksMode;
    }

    public void SetViewNetworksMode(Dorvetec.DorvetecEnums.ViewNetworksMode mode)
    {
        ViewNetworksMode = mode;
    }

    /// <summary>
    /// Virtual so derived types can report another class; this base reports ObjectClass.Object on
    /// every read.
    /// </summary>
    public virtual Dorvetec.ObjectClass MyObjectClass
    {
        get
        {
            return Dorvetec.ObjectClass.Object;
        }
    }

    /// <summary>
    /// Lazy creation: the first call builds ModelSchedules with this model as owner, and every
    /// later call returns the same instance.
    /// </summary>
    public global::Parsing.ModelSchedules GetEnvironment()
    {
        if (Environment == null)
        {
            Environment = new global::Parsing.ModelSchedules(this);
        }
        return Environment;
    }

    public global::Constraints.ChangeoverMatrixCollection GetChangeoverMatrices()
    {
        return ElementPropertyHelper;
    }

    public global::Engine.UserFunctionTableCollection GetUserFunctionTables()
    {
        return ObjectInstanceHelper;
    }

    private App.Expressions2.EventScheduler GetEventScheduler()
    {
        return Scheduler;
    }

    public DateTime? GetLastModified()
    {
        return LastModified;
    }

    private void SetLastModified(DateTime? lastModified)
    {
        LastModified = lastModified;
    }

    public App.Bindings.ResourceLogExpressionList GetResourceLogExpressions()
    {
        return StateHelper;
    }

    /// <summary>
    /// A null expression removes the purpose's entry; any other value adds it or replaces the old
    /// one through the indexer. ObjectAdded fires in both cases. Example: SetObject("A", e) stores
    /// e under "A" and raises (A, e); a later SetObject("A", null) leaves no entry for "A" and
    /// raises (A, null).
    /// </summary>
    public void SetObject(string purpose, App.Tables.ResourceUsageLogExpression expression)
    {
        if (expression == null)
        {
            objectsByName.Remove(purpose);
        }
        else
        {
            objectsByName[purpose] = expression;
        }
        ObjectAdded?.Invoke(purpose, expression);
    }

    /// <summary>
    /// Returns null when the purpose has no entry. SetObject never stores null, so through that
    /// path a null result means the purpose is absent.
    /// </summary>
    public App.Tables.ResourceUsageLogExpression FindObject(string purpose)
    {
        App.Tables.ResourceUsageLogExpression expression;
        if (objectsByName.TryGetValue(purpose, out expression))
        {
            return expression;
        }
        return null;
    }

    /// <summary>
    /// Select is deferred, so the tuples reflect the map at the time the result is enumerated, not
    /// at the time of this call.
    /// </summary>
    public IEnumerable<Tuple<string, App.Tables.ResourceUsageLogExpression>> GetObjectEntries()
    {
        return objectsByName.Select(pair => Tuple.Create(pair.Key, pair.Value));
    }

    /// <summary>
    /// Writes nothing, not even an empty wrapper, when the map has no entries. Otherwise it writes
    /// one ActiveResourceUsageLogExpression element per entry holding the purpose and the
    /// expression's name rather than the expression, so the reader must find the expression again
    /// by name. Each stored value must be non-null because GetName is called on it.
    /// </summary>
    internal void WriteChangeDescriptions(XmlWriter writer)
    {
        if (objectsByName.Count > 0)
        {
            // Every entry element is nested inside this outer element, and the matching
            // WriteEndElement after the loop closes it.
            writer.WriteStartElement(ActiveResourceUsageLogExpressions);
            foreach (KeyValuePair<string, App.Tables.ResourceUsageLogExpression> pair in objectsByName)
            {
                writer.WriteStartElement(ActiveResourceUsageLogExpression);
                // Purpose is written before Name within each entry.
                global::Parsing.XmlHelper.B(writer, "Purpose", pair.Key);
                global::Parsing.XmlHelper.B(writer, "Name", pair.Value.GetName());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Binds a new XmlPropertyReader to this reader and this model. It then passes the outer
    /// element name, a null for the first callback and the reader's ReadLogExpression as the
    /// per-element handler to XmlHelper.A, and returns that call's result.
    /// </summary>
    private bool ReadChangeDescriptions(XmlReader reader)
    {
        XmlPropertyReader propertyReader = new XmlPropertyReader();
        propertyReader.Reader = reader;
        propertyReader.Owner = this;
        return global::Parsing.XmlHelper.A(propertyReader.Reader, ActiveResourceUsageLogExpressions, (global::Parsing.XmlHelper.ElementReadAction)null, new global::Parsing.XmlHelper.ElementHandler(propertyReader.ReadLogExpression));
    }

    public App.Tables.ResourceUsageLogExpression GetCurrentDefinition()
    {
        return CurrentDefinition;
    }

    // The three log-expression events, subscribed by handler type: the current resource usage
    // expression, a resource usage purpose and a task log purpose.
    public void Subscribe(Action<App.Tables.ResourceUsageLogExpression> handler) => DefinitionChanged += handler;

    /// <summary>
    /// The two two-argument overloads differ only in the type of the second delegate parameter, so
    /// an untyped two-parameter lambda is ambiguous and needs explicit parameter types.
    /// </summary>
    public void Subscribe(Action<string, App.Tables.ResourceUsageLogExpression> handler) => ObjectAdded += handler;

    public void Subscribe(Action<string, App.Elements.TaskLogExpression> handler) => ElementAdded += handler;

    /// <summary>
    /// Removal uses delegate equality, so the caller must pass the delegate it subscribed with; a
    /// newly written lambda with the same body is generally a different delegate and removes
    /// nothing.
    /// </summary>
    public void Unsubscribe(Action<App.Tables.ResourceUsageLogExpression> handler) => DefinitionChanged -= handler;

    public void Unsubscribe(Action<string, App.Tables.ResourceUsageLogExpression> handler) => ObjectAdded -= handler;

    public void Unsubscribe(Action<string, App.Elements.TaskLogExpression> handler) => ElementAdded -= handler;

    /// <summary>
    /// Assigns the value and raises DefinitionChanged on every call, with no check for an unchanged
    /// value; passing null clears the slot and notifies with null.
    /// </summary>
    public void SetCurrentDefinition(App.Tables.ResourceUsageLogExpression expression)
    {
        CurrentDefinition = expression;
        DefinitionChanged?.Invoke(expression);
    }

    /// <summary>
    /// Matches by reference, not by equality, and returns a Tuple&lt;bool, List&lt;string&gt;&gt;
    /// typed as object for RestoreUsageExpressions. Example: with current = e and a map of {A: e,
    /// B: f, C: e}, the result is (true, [A, C]), the map becomes {B: f} and current becomes null.
    /// </summary>
    internal object TakeMatchingUsageExpressions(App.Tables.ResourceUsageLogExpression expression)
    {
        bool wasCurrent = ReferenceEquals(GetCurrentDefinition(), expression);
        // Clearing goes through SetCurrentDefinition, so DefinitionChanged fires with null here.
        if (wasCurrent)
        {
            SetCurrentDefinition(null);
        }
        List<string> purposes = new List<string>();
        // ToArray copies the matching keys first, so the removals below do not change the
        // collection being enumerated. The removals call objectsByName directly instead of
        // SetObject, so ObjectAdded is not raised for them.
        foreach (string purpose in objectsByName.Where(pair => ReferenceEquals(pair.Value, expression)).Select(pair => pair.Key).ToArray())
        {
            purposes.Add(purpose);
            objectsByName.Remove(purpose);
        }
        return Tuple.Create(wasCurrent, purposes);
    }

    /// <summary>
    /// Undoes TakeMatchingUsageExpressions: state must be the object that method returned, and a
    /// null state does nothing. Continuing the example, restoring e with (true, [A, C]) makes e
    /// current again and stores e under A and C.
    /// </summary>
    internal void RestoreUsageExpressions(App.Tables.ResourceUsageLogExpression expression, object state)
    {
        if (state != null)
        {
            Tuple<bool, List<string>> saved = state as Tuple<bool, List<string>>;
            // Restoring the current definition goes through SetCurrentDefinition, so
            // DefinitionChanged fires here.
            if (saved.Item1)
            {
                SetCurrentDefinition(expression);
            }
            // Entries are written straight into the map without raising ObjectAdded, and they
            // overwrite anything stored under those purposes since the take.
            foreach (string purpose in saved.Item2)
            {
                objectsByName[purpose] = expression;
            }
        }
    }

    /// <summary>
    /// Plain getter; this one and the two after it return ScheduleHelper, TokenHelper and
    /// LinkHelper as assigned and never create them.
    /// </summary>
    public App.Bindings.ResourceStateExpressionList GetResourceStateExpressions()
    {
        return ScheduleHelper;
    }

    public App.Bindings.CapacityLogExpressionCollection GetCapacityLogExpressions()
    {
        return TokenHelper;
    }

    public global::Logs.TaskLogExpressionCollection GetTaskLogExpressions()
    {
        return LinkHelper;
    }

    /// <summary>
    /// Works like SetObject for the task-log map: null removes the purpose, any other value adds or
    /// replaces it, and ElementAdded fires either way with the purpose and the expression.
    /// </summary>
    public void SetElement(string purpose, App.Elements.TaskLogExpression expression)
    {
        if (expression == null)
        {
            elementsByName.Remove(purpose);
        }
        else
        {
            elementsByName[purpose] = expression;
        }
        ElementAdded?.Invoke(purpose, expression);
    }

    /// <summary>
    /// Returns null when the purpose is missing; SetElement never stores null, so through that path
    /// null means absent.
    /// </summary>
    public App.Elements.TaskLogExpression FindElement(string purpose)
    {
        App.Elements.TaskLogExpression expression;
        if (elementsByName.TryGetValue(purpose, out expression))
        {
            return expression;
        }
        return null;
    }

    /// <summary>
    /// Deferred like GetObjectEntries, so the entries are read from elementsByName when the result
    /// is enumerated.
    /// </summary>
    public IEnumerable<Tuple<string, App.Elements.TaskLogExpression>> GetElementEntries()
    {
        return elementsByName.Select(pair => Tuple.Create(pair.Key, pair.Value));
    }
}
