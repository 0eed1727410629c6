using ItemReader = Displays.ModelReader;
using ItemWriter = Displays.ModelWriter;
#pragma warning disable CS1591, CS0108, CS0162, CS8073, CS1957

namespace Win32Interop
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal struct PackedInfo
    {
        internal byte MajorType;
        internal byte MinorType;
        internal ushort FirstCode;
        internal ushort SecondCode;
        internal ushort ThirdCode;
    }

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal struct HandleInfo
    {
        internal uint HandleId;
        internal unsafe void* HandlePointer;
        internal K HandleKind;
    }

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal struct RectangleRecord
    {
        internal R Bounds;
        internal uint Flags;
    }

    [System.Flags]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum WindowStyle : uint
    {
        Delete = 65536u,
        ReadControl = 131072u,
        WriteDac = 262144u,
        WriteOwner = 524288u,
        AccessSystemSecurity = 16777216u,
        AssignPrimary = 1u,
        Duplicate = 2u,
        Impersonate = 4u,
        Query = 8u,
        QuerySource = 16u,
        AdjustPrivileges = 32u,
        AdjustGroups = 64u,
        AdjustDefault = 128u,
        AdjustSessionId = 256u,
        Read = 131080u,
        Write = 131296u,
        Execute = 131072u,
        TrustConstraintMask = 131096u,
        PseudoHandleWin8 = 24u,
        PseudoHandle = 24u,
        AllAccess = 983551u,
    }

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum ResultCode : int
    {
        Success = 0,
        Failure = 1,
        Pending = 2,
        Cancelled = 3,
        TimedOut = 4,
        Invalid = 5,
        Unknown = 6,
    }

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum ToggleState : int
    {
        Off = 0,
        On = 1,
    }

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal enum SelectionMode : int
    {
        None = 0,
        Single = 1,
        Multiple = 2,
        Extended = 3,
        Range = 4,
    }

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal struct NodeRecord
    {
        internal unsafe NodeRecord* NextNode;
        internal ToggleState NodeState;
        internal SelectionMode NodeMode;
        internal X NodeKind;
        internal n NodeOwner;
    }
}

namespace ProcessSteps
{
    internal enum SeizeStatus : int
    {
        Pending = 0,
        Seized = 1,
        Released = 2,
    }

    internal struct StepBinding
    {
        public s.sr RunSpaceReference;
        public StepPair StepKind;
        public string StepName;
    }

    internal interface ISequenceBuilder
    {
        ISequenceBuilder Step<T, V>() where T : global::App.Facility.DefinitionBase<V> where V : global::App.Facility.TypedStep<V>;
        ISequenceBuilder Step<T, V>(System.Action<T> configure) where T : global::App.Facility.DefinitionBase<V> where V : global::App.Facility.TypedStep<V>;
        ISequenceBuilder BranchTo(System.Action<global::AutoCompleteProviders.SubProcessBuilder> branch);
        ISequenceBuilder Label(string label);
        W.ElementVariable End();
        ISequenceBuilder Decide(string condition);
        ISequenceBuilder Assign(string stateVariable, string newValue);
        ISequenceBuilder Assign(string stateVariable, string newValue, int index);
        ISequenceBuilder Delay(string delayTime);
        ISequenceBuilder DelayUntil(string time);
        ISequenceBuilder Create(string entityType);
        ISequenceBuilder Create(string entityType, int count);
        ISequenceBuilder Destroy();
        ISequenceBuilder Destroy(string entity);
        ISequenceBuilder DestroyParent();
        ISequenceBuilder SetNode(string nodeName);
        ISequenceBuilder SetNode(string nodeName, string entity);
        ISequenceBuilder SetNodeById(string nodeId);
        ISequenceBuilder SetNodeByCondition(string condition);
        ISequenceBuilder SetNodeBySequence();
        ISequenceBuilder AddRow(string tableName, Dorvetec.DorvetecEnums.SetTableObjectType objectType = (Dorvetec.DorvetecEnums.SetTableObjectType)1, string objectOrElementName = null, string keyColumnExpressionValue = null);
        ISequenceBuilder SetRow(string tableName, string rowNumber, Dorvetec.DorvetecEnums.SetTableObjectType objectType = (Dorvetec.DorvetecEnums.SetTableObjectType)1, string objectOrElementName = null);
        ISequenceBuilder RemoveRows(string tableName, Dorvetec.DorvetecEnums.RemoveRowsType removeType = (Dorvetec.DorvetecEnums.RemoveRowsType)0, Dorvetec.DorvetecEnums.RemoveRowsObjectType objectType = (Dorvetec.DorvetecEnums.RemoveRowsObjectType)1, string objectOrElementName = null);
        ISequenceBuilder EndTransfer();
        ISequenceBuilder Transfer(Dorvetec.DorvetecEnums.TransferFromType fromType, Dorvetec.DorvetecEnums.TransferToType toType, string toName = null);
        ISequenceBuilder Transfer(Dorvetec.DorvetecEnums.TransferFromType fromType, Dorvetec.DorvetecEnums.TransferToType toType, string toName, string toNode);
        ISequenceBuilder Execute(string processName);
        ISequenceBuilder ExecuteWithoutWait(string processName);
        ISequenceBuilder Fire(string eventName);
        ISequenceBuilder Wait(string eventName);
        ISequenceBuilder Seize(Dorvetec.DorvetecEnums.OwnerType ownerType, Dorvetec.DorvetecEnums.ObjectSeizeType seizeType, string resourceName);
        ISequenceBuilder Release(Dorvetec.DorvetecEnums.OwnerType ownerType, Dorvetec.DorvetecEnums.ObjectSeizeType seizeType, string resourceName);
        ISequenceBuilder Tally(string tallyName, string value, System.Nullable<int> index = default, string numberOfObservations = null);
        ISequenceBuilder TallyTimeBetween(string tallyName, string numberOfObservations = null);
    }

    internal interface ITimedValue
    {
        public System.DateTime Start
        {
            get;
        }

        public System.DateTime End
        {
            get;
        }

        double GetValue(global::AutoCompleteProviders.IRunSpaceContext tokenRunSpace, global::App.Facility.ObjectRunSpace associatedObject);
        double GetCostMultiplier(global::AutoCompleteProviders.IRunSpaceContext tokenRunSpace, global::App.Facility.ObjectRunSpace associatedObject);
    }

    internal interface ISearchableItem
    {
        public string ProjectItemName();
        public string ItemName();
        public string ItemTypeName();
        public string GetNameForKey(object key);
        public string GetDisplayNameForKey(object key);
        public string SearchableValueFor(object key);
        public void SubmitToSearch(ISearchSubmitter submitter, global::AddInRegistry.ExperimentRunner context);
    }

    internal interface IDisplayableItem : System.ComponentModel.INotifyPropertyChanged
    {
        [System.ComponentModel.DisplayName("Value")]
        public string Value
        {
            get;
        }

        [System.ComponentModel.DisplayName("Property")]
        public string PropertyName
        {
            get;
        }

        [System.ComponentModel.DisplayName("Item Name")]
        public string ItemName
        {
            get;
        }

        [System.ComponentModel.DisplayName("Item Type")]
        public string ItemType
        {
            get;
        }

        [System.ComponentModel.DisplayName("Project Item")]
        public string ProjectItem
        {
            get;
        }

        public ISearchableItem GetSearchableObject();
        public string GetKeyName();
    }

    internal struct StepPair
    {
        public s.st StartStep;
        public s.st EndStep;
    }

    internal interface IStepFactory
    {
        StepBinding CreateAndInitStep(W.ElementVariable process, BG stepDefinition);
    }

    internal interface IStepWriter
    {
        IStepWriter Step<T, V>() where T : global::App.Facility.DefinitionBase<V> where V : global::App.Facility.TypedStep<V>;
        IStepWriter Step<T, V>(System.Action<T> configure) where T : global::App.Facility.DefinitionBase<V> where V : global::App.Facility.TypedStep<V>;
        IStepWriter BranchTo(System.Action<global::AutoCompleteProviders.SubProcessBuilder> branch);
        IStepWriter Label(string label);
        void GoTo(string label);
        void End();
        IStepWriter Decide(string condition);
        IStepWriter Assign(string stateVariable, string newValue);
        IStepWriter Assign(string stateVariable, string newValue, int index);
        IStepWriter Delay(string delayTime);
        IStepWriter DelayUntil(string time);
        IStepWriter Create(string entityType);
        IStepWriter Destroy();
        IStepWriter Destroy(string entity);
        IStepWriter DestroyParent();
        IStepWriter SetNode(string nodeName);
        IStepWriter SetNode(string nodeName, string entity);
        IStepWriter SetNodeById(string nodeId);
        IStepWriter SetNodeByCondition(string condition);
        IStepWriter SetNodeBySequence();
        IStepWriter AddRow(string tableName, Dorvetec.DorvetecEnums.SetTableObjectType objectType = (Dorvetec.DorvetecEnums.SetTableObjectType)1, string objectOrElementName = null, string keyColumnExpressionValue = null);
        IStepWriter SetRow(string tableName, string rowNumber, Dorvetec.DorvetecEnums.SetTableObjectType objectType = (Dorvetec.DorvetecEnums.SetTableObjectType)1, string objectOrElementName = null);
        IStepWriter RemoveRows(string tableName, Dorvetec.DorvetecEnums.RemoveRowsType removeType = (Dorvetec.DorvetecEnums.RemoveRowsType)0, Dorvetec.DorvetecEnums.RemoveRowsObjectType objectType = (Dorvetec.DorvetecEnums.RemoveRowsObjectType)1, string objectOrElementName = null);
        IStepWriter EndTransfer();
        IStepWriter Transfer(Dorvetec.DorvetecEnums.TransferFromType fromType, Dorvetec.DorvetecEnums.TransferToType toType, string toName = null);
        IStepWriter Transfer(Dorvetec.DorvetecEnums.TransferFromType fromType, Dorvetec.DorvetecEnums.TransferToType toType, string toName, string toNode);
        IStepWriter Execute(string processName);
        IStepWriter ExecuteWithoutWait(string processName);
        IStepWriter Fire(string eventName);
        IStepWriter Wait(string eventName);
        IStepWriter Seize(Dorvetec.DorvetecEnums.OwnerType ownerType, Dorvetec.DorvetecEnums.ObjectSeizeType seizeType, string resourceName);
        IStepWriter Release(Dorvetec.DorvetecEnums.OwnerType ownerType, Dorvetec.DorvetecEnums.ObjectSeizeType seizeType, string resourceName);
        IStepWriter Tally(string tallyName, string value, System.Nullable<int> index = default, string numberOfObservations = null);
        IStepWriter TallyTimeBetween(string tallyName, string numberOfObservations = null);
    }

    internal interface IStepStart
    {
        public ISequenceBuilder Begin
        {
            get;
        }

    }

    internal struct TimingRecord
    {
        public double AverageValue;
        public System.TimeSpan MinimumDuration;
        public System.TimeSpan MaximumDuration;
        public int SampleCount;
    }

    internal interface ISearchSubmitter
    {
        void SetSearchItem(ISearchableItem item, object key, global::AddInRegistry.ExperimentRunner context);
    }
}

namespace ModelDefinitions
{
    public enum ConnectionKind : int
    {
        None = 0,
        Input = 1,
        Output = 2,
    }

    public enum ChangeKind : int
    {
        Added = 0,
        Modified = 1,
        Removed = 2,
    }

    internal delegate void ObjectChangedHandler(global::AddInRegistry.SimulationRun owner, ReplicationWarning warning);

    internal interface IEntityNamed
    {
        public string EntityName
        {
            get;
        }

    }

    public enum ValidationKind : int
    {
        None = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Fatal = 4,
        Internal = 5,
    }

    internal delegate void ProgressHandler(double progress, global::App.Tokens.TokenRunSpace tokenRunSpace, ChangeKind kind, string message);

    public enum LinkStatus : int
    {
        Unknown = 0,
        Linked = 1,
        Unlinked = 2,
        Broken = 3,
    }

    internal interface IResourceNamed
    {
        public string ResourceName
        {
            get;
        }

    }

    internal interface IExperimentationList
    {
        int Count
        {
            get;
        }

        GalteZa.Extensions.IExperimentationAddInDefinition this[int index]
        {
            get;
        }

        GalteZa.Extensions.IExperimentationAddInDefinition this[System.Guid id]
        {
            get;
        }
    }
}

namespace AddInDefinitions
{
    public interface ITravelSteeringList
    {
        int Count
        {
            get;
        }

        GalteZa.Extensions.ITravelSteeringBehaviorDefinition this[int index]
        {
            get;
        }

        GalteZa.Extensions.ITravelSteeringBehaviorDefinition GetDefinitionFor(System.Guid id);
    }

    public interface ISelectionRuleList
    {
        int Count
        {
            get;
        }

        GalteZa.Extensions.ISelectionRuleDefinition this[int index]
        {
            get;
        }

        GalteZa.Extensions.ISelectionRuleDefinition GetDefinitionFor(System.Guid id);
    }

    internal interface IReplenishmentPolicyList
    {
        int Count
        {
            get;
        }

        GalteZa.Extensions.IReplenishmentPolicyDefinition this[int index]
        {
            get;
        }

        GalteZa.Extensions.IReplenishmentPolicyDefinition GetDefinitionFor(System.Guid id);
    }

    internal static class ExpressionNames
    {
        public static class SeizedResourceNames
        {
            public const string SeizedResources = "SeizedResources";
        }

        public static class TokenPropertyNames
        {
            public const string PrimaryToken = "PrimaryToken";
            public const string AssociatedObject = "AssociatedObject";
            public const string SequenceNumber = "SequenceNumber";
            public const string IdNumber = "IDNumber";
            public const string Name = "Name";
            public const string ExecutionId = "ExecutionID";
            public const string TimeStarted = "TimeStarted";
            public const string TimeInProcess = "TimeInProcess";
            public const string SeizedResourcesNumberItems = "SeizedResources.NumberItems";
            public const string SeizedResourcesFirstItem = "SeizedResources.FirstItem";
            public const string SeizedResourcesLastItem = "SeizedResources.LastItem";
            public const string SeizedResourcesIndexOfItem = "SeizedResources.IndexOfItem";
            public const string SeizedResourcesItemAtIndex = "SeizedResources.ItemAtIndex";
            public const string SeizedResourcesContains = "SeizedResources.Contains";
            public const string SeizedResourcesCapacitySeizedOf = "SeizedResources.CapacitySeizedOf";
            public const string SeizedResourcesAggregateEfficiency = "SeizedResources.AggregateEfficiency";
            public const string NumberItems = "NumberItems";
            public const string FirstItem = "FirstItem";
            public const string LastItem = "LastItem";
            public const string IndexOfItem = "IndexOfItem";
            public const string ItemAtIndex = "ItemAtIndex";
            public const string Contains = "Contains";
            public const string CapacitySeizedOf = "CapacitySeizedOf";
            public const string AggregateEfficiency = "AggregateEfficiency";
        }
    }

    public enum ReportScope : int
    {
        Model = 0,
        Scenario = 1,
        Experiment = 2,
    }
}

namespace ExpressionSupport
{
    internal interface IRunSpaceHolder
    {
        public global::App.Tokens.TokenRunSpace TokenRunSpace
        {
            get;
        }

        public global::App.Facility.ObjectRunSpace AssociatedObjectRunSpace
        {
            get;
        }

    }

    internal static class Tolerances
    {
        public const double SmallTolerance = 1E-08;
    }
}

namespace Buffering
{
    public interface IMachineIdentity
    {
        public string GetMachineData();
        public bool IsForThisMachine(string machineData);
    }

    internal interface ILibrary
    {
        public string Name
        {
            get;
        }

        public System.Drawing.Image? Icon
        {
            get;
        }

        public System.Collections.Generic.IList<Dorvetec.Engine.Libraries.IExternalObject> Objects
        {
            get;
        }

        public bool IsInternal
        {
            get;
        }

        public ILibrary OriginalLibrary
        {
            get;
        }

        public bool IsFullyLoaded
        {
            get;
        }

        public System.Threading.Tasks.Task LoadTask
        {
            get;
        }

    }

    internal interface ILibraryCollection
    {
        ILibrary this[int index]
        {
            get;
        }

        public int NumberOfLibraries
        {
            get;
        }

        public void ForEachExternalLibrary(System.Action<ILibrary> action);
        public void ForEachExternalLibraryRef(System.Action<ILibraryReference> action);
        public event System.Action<ILibrary> LibraryAdded;
        public event System.Action<ILibrary> LibraryChanged;
        public event System.Action<ILibrary> LibraryRemoved;
        public event System.Action<ILibrary> LibraryActivated;
        public event System.Action<ILibrary, string> LibraryProblem;
        global::App.Facility.FacilityModel ObjectDefinitionFor(string name);
        System.Collections.Generic.IEnumerable<T> ListOfAll<T>(bool includeInternal = false, bool includeHidden = false) where T : global::App.Facility.FacilityModel;
    }

    public interface IFileStore
    {
        void Upload(System.IO.Stream stream, string location, string path);
        System.IO.Stream OpenRead(string location, string path);
        System.Collections.Generic.IEnumerable<string> GetPathsForLocation(string location, bool recursive);
    }

    public interface IFileConnector
    {
        public string Name
        {
            get;
        }

        public string Description
        {
            get;
        }

        public System.Guid UniqueID
        {
            get;
        }

        byte[]? SchemaBytes
        {
            get;
        }

        void DefineSchema(IConnectorSchemaHolder schemaHolder);
        IFileStore CreateInstance(IConnectorSettings settings);
    }

    public interface IFileConnectorCollection
    {
        int Count
        {
            get;
        }

        IFileConnector this[int index]
        {
            get;
        }

        IFileConnector GetFileConnectorFor(System.Guid id);
    }

    public interface IStoredDated
    {
        System.DateTime? StoredDate
        {
            get;
            set;
        }

    }

    public interface ILibraryReference
    {
        public System.Guid Id
        {
            get;
        }

        public string Name
        {
            get;
        }

        public string? PathHint
        {
            get;
        }

    }

    public interface IConnectorSettings
    {
        public GalteZa.INamedDorvetecCollection<GalteZa.Extensions.IAddInPropertyValue> Properties
        {
            get;
        }

    }

    public interface IConnectorSchemaHolder
    {
        public GalteZa.Extensions.IAddInProperties Schema
        {
            get;
        }

    }

    internal static class NumericTolerances
    {
        public const Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode DefaultComparisonMode = Dorvetec.Engine.Expressions.Instructions.FloatingPointComparisonMode.Exact;
        public const double CoarseTolerance = 1E-09;
        public const double FineTolerance = 1E-12;
    }

    internal interface IExpressionSource
    {
        public string Name
        {
            get;
        }

        public Dorvetec.ExpressionResultType ExpressionResultTypeHint
        {
            get;
        }

        public Dorvetec.ElementIconIndex ElementIconIndex
        {
            get;
        }

        bool IsValid(global::App.Elements.ElementRunSpace context);
        System.Collections.Generic.IEnumerable<Licensing.ExpressionNumber> GetItems(global::App.Elements.ElementRunSpace context);
        Licensing.ExpressionNumber GetFirstItem(global::App.Elements.ElementRunSpace context);
        Licensing.ExpressionNumber GetLastItem(global::App.Elements.ElementRunSpace context);
        int GetItemCount(global::App.Elements.ElementRunSpace context);
    }
}

namespace CollectionWrappers
{
    internal delegate Licensing.ExpressionNumber ItemSelector(global::App.Elements.ElementRunSpace context, global::AutoCompleteProviders.IRunSpaceContext tokenRunspace);
    internal delegate double ValueSelector(global::App.Elements.ElementRunSpace context, global::AutoCompleteProviders.IRunSpaceContext tokenRunspace);
    internal delegate Licensing.ExpressionNumber ItemSelectorFromToken(global::App.Model.StateRunSpace value);
    internal delegate double ValueSelectorFromToken(global::App.Model.StateRunSpace value);
    internal delegate Licensing.ExpressionNumber ItemFunctionWithArgs(global::App.Elements.ElementRunSpace context, global::AutoCompleteProviders.IRunSpaceContext tokenRunspace, Licensing.ExpressionNumber[] arguments);
    internal delegate double ValueFunctionWithArgs(global::App.Elements.ElementRunSpace context, global::AutoCompleteProviders.IRunSpaceContext tokenRunspace, Licensing.ExpressionNumber[] arguments);
    internal delegate Licensing.ExpressionNumber ItemFunctionFromTokenWithArgs(global::App.Model.StateRunSpace value, Licensing.ExpressionNumber[] arguments);
    internal delegate double ValueFunctionFromTokenWithArgs(global::App.Model.StateRunSpace value, Licensing.ExpressionNumber[] arguments);
}

namespace EntityBehaviors
{
    internal interface IObjectReferenceVisitor
    {
        void ObjectReferenced(global::App.Facility.FacilityModel referencedObject);
    }

    internal interface IListRestorer
    {
        object RestoreHandleForListRemoving(global::App.Properties.ListDefinition list);
        void ListRestored(global::App.Properties.ListDefinition list, object restoreHandle);
        object RestoreHandleForListItemRemoving(global::App.Properties.ListDefinition list, global::App.Model.TableRow item);
        void ListItemRestored(global::App.Properties.ListDefinition list, int index, global::App.Model.TableRow item, object restoreHandle);
    }

    public enum ChangeLevel : int
    {
        None = 0,
        Minor = 1,
        Major = 2,
    }

    internal enum ListChangeType : int
    {
        Added = 1,
        Removed = 2,
        Replaced = 3,
    }

    public interface IContextBinder
    {
        void UpdateErrors();
        System.IDisposable LoadTransaction();
        void NotifyOtherContextBound(IContextBinder otherContext);
    }

    public interface INamedIndexed
    {
        public string Name
        {
            get;
        }

        public int Index
        {
            get;
        }

    }

    internal interface IVisitRequest
    {
        public VisitReason VisitRequestReason
        {
            get;
        }

        public double VisitRequestPriority
        {
            get;
        }

        x.xI VisitRequestSource
        {
            get;
        }

        bool IsEligibleForPlanVisitSelection(global::App.Tokens.TokenRunSpace tokenRunSpace, x.xF visitor, Io options);
        bool IsEligibleForSelectVisitSelection(global::App.Tokens.TokenRunSpace tokenRunSpace, x.xF visitor);
        void NotifyVisitRequestAccepted(global::App.Tokens.TokenRunSpace tokenRunSpace, x.xF visitor);
        void NotifyVisitRequestCompleted();
        void NotifyVisitRequestCancelled();
    }

    internal interface IExpressionValueProvider<TItem>
    {
        object? GetExpressionValue(TItem item, Statistics.IStatisticsSettings settings);
    }

    internal interface IChangeListener
    {
        void Refresh(PropertyGrid.ReferenceKind visibility);
        void UpdateForParentObjectPropertyChange(global::App.Model.PropertyDefinition property, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectStateChange(global::App.Model.StateVariable2 state, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectEventChange(global::App.FunctionBases.EventDefinition eventProperty, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectMemberElementChange(global::App.Elements.Element element, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectListChange(global::App.Properties.ListDefinition list, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectListTupleChange(global::App.Properties.ListDefinition list, global::App.Model.TableRow tuple, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectTableChange(global::App.Tables.Table2 table, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectTableColumnChange(global::App.Tables.Table2 table, global::App.Model.PropertyDefinition column, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectTableKeyChange(global::App.Tables.Table2 table, global::App.Model.TableRow key, global::App.Model.PropertyInstance keyProperty, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectWorkScheduleChange(global::App.Experimentation.WorkSchedule workSchedule, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectDayPatternChange(global::AutoCompleteProviders.DayPattern2 dayPattern, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectChangeoverMatrixChange(global::ValueProviders.ChangeoverMatrix2 changeoverMatrix, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectLookupTableChange(global::AutoCompleteProviders.UserFunctionTable lookupTable, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectRateTableChange(global::AutoCompleteProviders.RateTable rateTable, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectNeuralNetworkModelChange(global::App.FunctionBases.NeuralNetworkModel model, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectTokenDefinitionChange(global::App.Tokens.TokenDefinition tokenDefinition, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectTransferPointChange(global::App.Elements.ExternalNode transferPoint, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectExpressionFunctionChange(global::ValueProviders.ExpressionFunctionItem function, PropertyGrid.ChangeKind scope);
        void UpdateForParentObjectInputParameterChange(global::ValueProviders.InputParameter2 inputParameter, PropertyGrid.ChangeKind scope);
        void UpdateForParentElementFunctionHasDuplicateName(string name);
        void UpdateForParentObjectLibraryDefinitionChange(global::App.Facility.FacilityModel definition, PropertyGrid.ChangeKind scope);
        void CollectReferencedObjects(IObjectReferenceVisitor visitor);
    }

    internal interface IListenerHolder
    {
        public System.Collections.Generic.IEnumerable<IChangeListener> Listeners
        {
            get;
        }

    }

    public interface IStateSource
    {
        int GetPreviousStateValue();
        int GetCurrentStateValue();
        string GetPreviousStateName();
        string GetCurrentStateName();
        event System.EventHandler StateChanged;
    }

    internal interface ITableExporter
    {
        System.Collections.Generic.List<App.Properties.GridDataExporter.ColumnInfo> GetExportColumns(GalteZa.Extensions.TableExportReason reason);
        System.Collections.Generic.IEnumerable<object> GetRows(GalteZa.Extensions.TableExportReason reason);
        string GetString(int columnIndex, object row, int rowIndex, GalteZa.Extensions.TableExportReason reason);
        object GetNativeObject(int columnIndex, object row, int rowIndex, GalteZa.Extensions.TableExportReason reason);
    }

    internal interface IDefaultsHolder
    {
        void LoadDefaultsFromInstance(global::App.Facility.AttachedObjectType instance);
        object UpdateDefaultsFromInstance(global::App.Facility.AttachedObjectType instance, object state);
    }

    public enum SimulationState : int
    {
        Stopped = 0,
        Running = 1,
    }

    public interface IPropertyValueHolder
    {
        public string PropertyStringValue
        {
            get;
        }

    }

    public enum VisitReason : int
    {
        Plan = 0,
        Select = 1,
    }

    internal interface ISimulationEndListener
    {
        bool NotifySimulationEnded(System.DateTime endTime, Configuration.mj run);
    }
}

namespace Numeric
{
    internal interface IErrorReporter
    {
        void ReportError(string message, global::AutoCompleteProviders.IRunSpaceContext tokenRunSpace, global::App.Facility.ObjectRunSpace associatedObject, global::App.Elements.ElementRunSpace context);
        public Licensing.aL ExpressionEvaluator
        {
            get;
        }

    }

    internal delegate void ErrorHandler(global::App.Model.StateRunSpace value);

    internal interface IValueComparer<TValue> : System.Collections.Generic.IEqualityComparer<TValue>
    {
        TValue FromExpressionResult(TValue current, Licensing.ExpressionNumber result, int index, global::App.Model.StateRunSpace owner);
        Licensing.ExpressionNumber ToExpressionResult(TValue value, int index, global::App.Model.StateRunSpace owner);
        string FormattedValue(Statistics.IStatisticsSettings settings, TValue value, int index, global::App.Model.StateRunSpace owner);
        TValue GetInitialValue(global::App.Model.StateRunSpace owner, global::App.Facility.ObjectRunSpace associatedObject);
    }

    public enum StatisticKind : int
    {
        Observation = 0,
        TimePersistent = 1,
    }

    public struct StatisticRange
    {
        public int MinimumValue;
        public int MaximumValue;
        public int MinimumCount;
        public int MaximumCount;
    }

    internal interface IRuleOverride
    {
        public global::App.Model.ObjectInstance InnerRulePropertyBag
        {
            get;
        }

        string? GetDefaultValueOverrideForRuleProperty(global::App.Model.PropertyInstance ruleProperty);
    }

    public interface IStatisticsReporter
    {
        void ReportStatistic(string category, string dataSource, string name, Statistics.IStatisticsSourceProvider source, double value, string contextDataSource, StatisticKind kind, Dorvetec.DorvetecEnums.UnitType unitType);
        void ReportStatistic(string category, string dataSource, string dataItem, string name, Statistics.IStatisticsSourceProvider source, double value, string contextDataSource, StatisticKind kind, Dorvetec.DorvetecEnums.UnitType unitType);
        void SetScenario(GalteZa.IScenario scenario);
    }
}

namespace AddInRegistry
{
    internal interface IDefinitionList
    {
        int Count
        {
            get;
        }

        Ki this[int index]
        {
            get;
        }

        Ki GetDefinitionFor(System.Guid id);
        Ki GetDefinitionFor(string name);
    }

    public enum AddInCategory : int
    {
        Step = 0,
        Element = 1,
        Experimentation = 2,
        ModelHelper = 3,
    }

    internal interface IParameterMessage
    {
        public string TooFewParametersMessage
        {
            get;
        }

    }

    internal enum SettingKind : int
    {
        None = 0,
        Boolean = 1,
        Integer = 2,
        Real = 3,
        Text = 4,
    }

    public interface IModelHelperList
    {
        int Count
        {
            get;
        }

        GalteZa.Extensions.IModelHelperAddIn this[int index]
        {
            get;
        }

        GalteZa.Extensions.IModelHelperAddIn GetModelHelperFor(System.Guid id);
    }

    internal interface IStepDefinitionList
    {
        int Count
        {
            get;
        }

        GalteZa.Extensions.IStepDefinition this[int index]
        {
            get;
        }

        GalteZa.Extensions.IStepDefinition GetDefinitionFor(System.Guid id);
    }

    internal interface IParameterCounter
    {
        string IncrementParameterCount();
        public int ParameterCount
        {
            get;
        }

        public int NumberRequiredParameters
        {
            get;
        }

    }

    internal enum TextureFormat : uint
    {
        Unknown = 0u,
        R32G32B32A32Typeless = 1u,
        R32G32B32A32Float = 2u,
        R32G32B32A32UInt = 3u,
        R32G32B32A32SInt = 4u,
        R32G32B32Typeless = 5u,
        R32G32B32Float = 6u,
        R32G32B32UInt = 7u,
        R32G32B32SInt = 8u,
        R16G16B16A16Typeless = 9u,
        R16G16B16A16Float = 10u,
        R16G16B16A16UNorm = 11u,
        R16G16B16A16UInt = 12u,
        R16G16B16A16SNorm = 13u,
        R16G16B16A16SInt = 14u,
        R32G32Typeless = 15u,
        R32G32Float = 16u,
        R32G32UInt = 17u,
        R32G32SInt = 18u,
        R32G8X24Typeless = 19u,
        D32FloatS8X24UInt = 20u,
        R32FloatX8X24Typeless = 21u,
        X32TypelessG8X24UInt = 22u,
        R10G10B10A2Typeless = 23u,
        R10G10B10A2UNorm = 24u,
        R10G10B10A2UInt = 25u,
        R11G11B10Float = 26u,
        R8G8B8A8Typeless = 27u,
        R8G8B8A8UNorm = 28u,
        R8G8B8A8UNormSrgb = 29u,
        R8G8B8A8UInt = 30u,
        R8G8B8A8SNorm = 31u,
        R8G8B8A8SInt = 32u,
        R16G16Typeless = 33u,
        R16G16Float = 34u,
        R16G16UNorm = 35u,
        R16G16UInt = 36u,
        R16G16SNorm = 37u,
        R16G16SInt = 38u,
        R32Typeless = 39u,
        D32Float = 40u,
        R32Float = 41u,
        R32UInt = 42u,
        R32SInt = 43u,
        R24G8Typeless = 44u,
        D24UNormS8UInt = 45u,
        R24UNormX8Typeless = 46u,
        X24TypelessG8UInt = 47u,
        R8G8Typeless = 48u,
        R8G8UNorm = 49u,
        R8G8UInt = 50u,
        R8G8SNorm = 51u,
        R8G8SInt = 52u,
        R16Typeless = 53u,
        R16Float = 54u,
        D16UNorm = 55u,
        R16UNorm = 56u,
        R16UInt = 57u,
        R16SNorm = 58u,
        R16SInt = 59u,
        R8Typeless = 60u,
        R8UNorm = 61u,
        R8UInt = 62u,
        R8SNorm = 63u,
        R8SInt = 64u,
        A8UNorm = 65u,
        R1UNorm = 66u,
        R9G9B9E5SharedExp = 67u,
        R8G8B8G8UNorm = 68u,
        G8R8G8B8UNorm = 69u,
        Bc1Typeless = 70u,
        Bc1UNorm = 71u,
        Bc1UNormSrgb = 72u,
        Bc2Typeless = 73u,
        Bc2UNorm = 74u,
        Bc2UNormSrgb = 75u,
        Bc3Typeless = 76u,
        Bc3UNorm = 77u,
        Bc3UNormSrgb = 78u,
        Bc4Typeless = 79u,
        Bc4UNorm = 80u,
        Bc4SNorm = 81u,
        Bc5Typeless = 82u,
        Bc5UNorm = 83u,
        Bc5SNorm = 84u,
        B5G6R5UNorm = 85u,
        B5G5R5A1UNorm = 86u,
        B8G8R8A8UNorm = 87u,
        B8G8R8X8UNorm = 88u,
        R10G10B10XrBiasA2UNorm = 89u,
        B8G8R8A8Typeless = 90u,
        B8G8R8A8UNormSrgb = 91u,
        B8G8R8X8Typeless = 92u,
        B8G8R8X8UNormSrgb = 93u,
        Bc6HTypeless = 94u,
        Bc6HUf16 = 95u,
        Bc6HSf16 = 96u,
        Bc7Typeless = 97u,
        Bc7UNorm = 98u,
        Bc7UNormSrgb = 99u,
        Ayuv = 100u,
        Y410 = 101u,
        Y416 = 102u,
        Nv12 = 103u,
        P010 = 104u,
        P016 = 105u,
        Opaque420 = 106u,
        Yuy2 = 107u,
        Y210 = 108u,
        Y216 = 109u,
        Nv11 = 110u,
        Ai44 = 111u,
        Ia44 = 112u,
        P8 = 113u,
        A8P8 = 114u,
        B4G4R4A4UNorm = 115u,
        ForceUInt = 4294967295u,
    }

    public interface IAddInAccessor
    {
        void SetVisible(bool visible);
        void SetLocation(AldaLix.Vector3 location);
        void GetPathStyle();
        Display.IPositionable ClearChartSeries();
        void SetPositionable(Display.IPositionable positionable);
        void SetSelected(bool selected);
    }
}

namespace Layout
{
    internal interface IXmlPersistable
    {
        void WriteToXml(System.Xml.XmlWriter writer, ItemWriter itemWriter);
        void ReadFromXml(System.Xml.XmlReader reader, ItemReader itemReader);
    }

    internal interface ISelectionListener
    {
        void NotifySelectionChanged(bool selected);
    }

    internal interface IEditLock
    {
        public bool EditsLocked
        {
            get;
            set;
        }

    }

    internal interface IMaterialSetter
    {
        System.Nullable<Lc> SetMaterial(System.Collections.Generic.IList<Charts.IDisplayObject> objects, int index, Lc material);
    }

    internal interface IAssociatedObjects
    {
        public System.Collections.Generic.IEnumerable<Charts.IDisplayObject> AssociatedObjects
        {
            get;
        }

    }

    internal interface IStackingBoundsRule
    {
        public bool IncludeBoundingBoxForStacking
        {
            get;
        }

    }

    internal interface IPolyline
    {
        public System.Collections.Generic.IEnumerable<LG> Segments
        {
            get;
        }

        public bool Closed
        {
            get;
        }

        int GetRemovalIndexForHandle(Materials.IDisplayHandle handle);
        int InsertPoint(int index, AldaLix.Vector3 point);
        bool CanRemovePoint(int index);
        Lg RemovePoint(int index);
        public bool CanEdit
        {
            get;
        }

    }

    internal interface IDisplayBuilder
    {
        Display.IGraphicsNode CreateAnimatedDisplayInstance(Display.IDisplayContext context, global::AgentPopulations.ChangeKind displayObject, Display.GizmoMode mode, AldaLix.Vector3 location);
        Display.IGraphicsNode CreateStaticDisplayInstance(Display.IDisplayContext context, global::AgentPopulations.ChangeKind displayObject, Display.GizmoMode mode, AldaLix.Vector3 location);
        public bool IncludeStaticInSymbol
        {
            get;
        }

    }

    internal interface IAttachable
    {
        public bool IsAttached
        {
            get;
        }

        public global::App.Facility.AttachedObjectType AttachedObject
        {
            get;
            set;
        }

    }

    internal interface IObjectInstanceHolder
    {
        public global::App.Facility.AttachedObjectType ObjectInstance
        {
            get;
        }

    }

    internal interface IByteCounted
    {
        public int ByteCount
        {
            get;
        }

    }

    internal interface IPointCollector
    {
        CollectionResult CollectPoint(AldaLix.Vector3 point, Charts.IDisplayObject target, IConstructionContext context);
        void AdjustLastPoint(AldaLix.Vector3 point, IConstructionContext context);
        CollectionStatus FinishCollection(global::AgentPopulations.ChangeKind displayObject, AldaLix.Vector3 point);
        void CancelCollection();
    }

    internal interface IObjectValidator
    {
        public ConstructionLineMode Specialization
        {
            get;
        }

        bool IsValidObject(Charts.IDisplayObject candidate);
    }

    internal interface ISnapSettings
    {
        public bool SnapPointCollection
        {
            get;
        }

    }

    internal interface IHandleProvider
    {
        IConstructionLineProvider CreateProviderForHandles();
    }

    public interface IPointEditor
    {
        void MovePoint(AldaLix.Vector3 from, AldaLix.Vector3 to);
        void EndEdit();
    }
}
