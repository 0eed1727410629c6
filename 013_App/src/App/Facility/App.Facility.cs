/*
 * Nested helpers of FacilityModel that let the model hand small pieces of work to delegates.
 * DelegateCache is one shared instance whose methods serve as delegate targets: count, item-at and
 * compare groups for ordering model collections, selectors that pick each log's expressions from a
 * model or a set of run logs, filters over nodes, run spaces and names, and a trace writer. Some
 * delegates built from it are kept in its static fields. Each of the other small classes carries,
 * in public fields, the state that one delegate needs, so those fields must be filled before the
 * method runs. ModelXmlReader keeps the reader, model and load context while XML sections are
 * read, and writes what it reads into the model. FragmentFileReader and FragmentReader decrypt an
 * archived fragment and pass its XML back to the model, and ModelHeaderReader reads the model's
 * header attributes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using GalteZa;
using GalteZa.Extensions;
using App.Elements;
using App.Tables;
using App.Tokens;
using App.Containers;
using App.Experimentation;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.Storage;
using App.Model;
using App.Diagnostics;
using App.Definitions;
using App.Expressions2;
using AgentModel;
using AgentStatistics;
using Engine;
using Containers;
using PropertyGrid;
using Parsing;
using AddInContexts;
using AddInRegistry;
using Constraints;
using ValueProviders;
using AutoCompleteProviders;
using Csv;
using XmlHelper = Parsing.XmlHelper;


namespace App.Facility
{
	internal partial class FacilityModel : ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>, System.Collections.IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>, IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>, IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, IGenericQuery
	{
		private sealed partial class DelegateCache
		{
			// The one instance whose methods the cached delegates point at, and the delegates
			// made once from it and reused.
			public static readonly DelegateCache Instance = new DelegateCache();
			public static Action<IParentObjectListener> refreshAction;
			public static Converter<ChangeDescription, string> textConverter;
			public static ConnectorHandler attachEndNodeHandler;
			public static ConnectorHandler attachBeginNodeHandler;
			public static Func<FacilityNode, bool> hasLinksFilter;
			public static Func<ExternalNode, bool> hasInputLogicFilter;
			public static Func<ExternalNode, bool> inputLogicUnsetFilter;
			public static Func<FacilityNode, ExternalNode> externalNodeSelector;
			public static Func<FacilityNode, ExternalNode> linkExternalNodeSelector;
			public static Func<AttachedObjectType, bool> notNodeFilter;
			/// <summary>
			/// Filled the first time GetSortedRouterNames runs and reused by each later call, so
			/// the router-name key selector is built once and then shared across all models.
			/// </summary>
			public static Func<RouterDefinition, string> SelectorCache;
			/// <summary>
			/// Same result as GetChangeDescription further down: the change's own description text.
			/// </summary>
			internal string DescribeChange(ChangeDescription change)
			{
				return change.GetDescription();
			}
			// The context's root definition and its element-to-definition type map, each made
			// once per model context when it is first asked for.
			internal FacilityModel CreateFacility(ModelContext context)
			{
				// The root definition is built with null as its first constructor argument and
				// only the context.
				return new FacilityModel(null, context);
			}
			internal Dictionary<Type, Type> CreateTypeMap(ModelContext context)
			{
				// The map starts empty; no entries are added here.
				return new Dictionary<Type, Type>();
			}

			// Each of the fifteen logs, by the letter the model's constructors give it: the model's
			// log expressions of that log, and the log itself in a set of run logs. A derived
			// model's constructor selects the same collections.
			internal App.Bindings.ResourceLogExpressionList SelectCollectionA(FacilityModel model) => model.GetResourceLogExpressions();
			internal object SelectCollectionA(IModelLogs logs) => logs.C();
			// A filter holds only a replication's plan-result bytes; no collection is read back from
			// a filter's plan-result bytes, so the IRowFilter selectors select nothing.
			internal object SelectCollectionA(IRowFilter filter) => null;
			internal App.Bindings.ResourceLogExpressionList SelectDerivedCollectionA(FacilityModel model) => SelectCollectionA(model);
			internal object SelectDerivedCollectionA(IModelLogs logs) => SelectCollectionA(logs);
			internal object SelectDerivedCollectionA(IRowFilter filter) => null;
			internal App.Bindings.ResourceStateExpressionList SelectCollectionB(FacilityModel model) => model.GetResourceStateExpressions();
			internal object SelectCollectionB(IModelLogs logs) => logs.c();
			internal object SelectCollectionB(IRowFilter filter) => null;
			internal App.Bindings.ResourceStateExpressionList SelectDerivedCollectionB(FacilityModel model) => SelectCollectionB(model);
			internal object SelectDerivedCollectionB(IModelLogs logs) => SelectCollectionB(logs);
			internal object SelectDerivedCollectionB(IRowFilter filter) => null;
			internal App.Bindings.CapacityLogExpressionCollection SelectCollectionC(FacilityModel model) => model.GetCapacityLogExpressions();
			internal object SelectCollectionC(IModelLogs logs) => logs.D();
			internal object SelectCollectionC(IRowFilter filter) => null;
			internal App.Bindings.CapacityLogExpressionCollection SelectDerivedCollectionC(FacilityModel model) => SelectCollectionC(model);
			internal object SelectDerivedCollectionC(IModelLogs logs) => SelectCollectionC(logs);
			internal object SelectDerivedCollectionC(IRowFilter filter) => null;
			internal global::Logs.TaskLogExpressionCollection SelectCollectionD(FacilityModel model) => model.GetTaskLogExpressions();
			internal object SelectCollectionD(IModelLogs logs) => logs.g();
			internal object SelectCollectionD(IRowFilter filter) => null;
			internal global::Logs.TaskLogExpressionCollection SelectDerivedCollectionD(FacilityModel model) => SelectCollectionD(model);
			internal object SelectDerivedCollectionD(IModelLogs logs) => SelectCollectionD(logs);
			internal object SelectDerivedCollectionD(IRowFilter filter) => null;
			internal global::Constraints.TaskStateLogExpressionCollection SelectCollectionE(FacilityModel model) => model.GetTaskStateLogExpressions();
			internal object SelectCollectionE(IModelLogs logs) => logs.H();
			internal object SelectCollectionE(IRowFilter filter) => null;
			internal global::Constraints.TaskStateLogExpressionCollection SelectDerivedCollectionE(FacilityModel model) => SelectCollectionE(model);
			internal object SelectDerivedCollectionE(IModelLogs logs) => SelectCollectionE(logs);
			internal object SelectDerivedCollectionE(IRowFilter filter) => null;
			internal App.Bindings.InfoLogExpressionCollection SelectCollectionF(FacilityModel model) => model.GetInfoLogExpressions();
			internal object SelectCollectionF(IModelLogs logs) => logs.h();
			internal object SelectCollectionF(IRowFilter filter) => null;
			internal App.Bindings.InfoLogExpressionCollection SelectDerivedCollectionF(FacilityModel model) => SelectCollectionF(model);
			internal object SelectDerivedCollectionF(IModelLogs logs) => SelectCollectionF(logs);
			internal object SelectDerivedCollectionF(IRowFilter filter) => null;
			internal global::Logs.ConstraintExpressionList SelectCollectionG(FacilityModel model) => model.GetConstraintExpressions();
			internal object SelectCollectionG(IModelLogs logs) => logs.d();
			internal object SelectCollectionG(IRowFilter filter) => null;
			internal global::Logs.ConstraintExpressionList SelectDerivedCollectionG(FacilityModel model) => SelectCollectionG(model);
			internal object SelectDerivedCollectionG(IModelLogs logs) => SelectCollectionG(logs);
			internal object SelectDerivedCollectionG(IRowFilter filter) => null;
			internal App.Definitions.TransporterUsageLogExpressionList SelectCollectionH(FacilityModel model) => model.GetTransporterUsageLogExpressions();
			internal object SelectCollectionH(IModelLogs logs) => logs.E();
			internal object SelectCollectionH(IRowFilter filter) => null;
			internal App.Definitions.TransporterUsageLogExpressionList SelectDerivedCollectionH(FacilityModel model) => SelectCollectionH(model);
			internal object SelectDerivedCollectionH(IModelLogs logs) => SelectCollectionH(logs);
			internal object SelectDerivedCollectionH(IRowFilter filter) => null;
			internal global::Logs.MaterialUsageLogExpressionCollection SelectCollectionI(FacilityModel model) => model.GetMaterialUsageLogExpressions();
			internal object SelectCollectionI(IModelLogs logs) => logs.f();
			internal object SelectCollectionI(IRowFilter filter) => null;
			internal global::Logs.MaterialUsageLogExpressionCollection SelectDerivedCollectionI(FacilityModel model) => SelectCollectionI(model);
			internal object SelectDerivedCollectionI(IModelLogs logs) => SelectCollectionI(logs);
			internal object SelectDerivedCollectionI(IRowFilter filter) => null;
			internal global::Logs.InventoryReviewExpressions SelectCollectionJ(FacilityModel model) => model.GetInventoryReviewExpressions();
			internal object SelectCollectionJ(IModelLogs logs) => logs.G();
			internal object SelectCollectionJ(IRowFilter filter) => null;
			internal global::Logs.InventoryReviewExpressions SelectDerivedCollectionJ(FacilityModel model) => SelectCollectionJ(model);
			internal object SelectDerivedCollectionJ(IModelLogs logs) => SelectCollectionJ(logs);
			internal object SelectDerivedCollectionJ(IRowFilter filter) => null;
			internal global::Logs.StateObservationLogExpressionList SelectCollectionK(FacilityModel model) => model.GetStateObservationLogExpressions();
			internal object SelectCollectionK(IModelLogs logs) => logs.e();
			internal object SelectCollectionK(IRowFilter filter) => null;
			internal global::Logs.StateObservationLogExpressionList SelectDerivedCollectionK(FacilityModel model) => SelectCollectionK(model);
			internal object SelectDerivedCollectionK(IModelLogs logs) => SelectCollectionK(logs);
			internal object SelectDerivedCollectionK(IRowFilter filter) => null;
			internal global::Logs.TallyObservationLogExpressionList SelectCollectionL(FacilityModel model) => model.GetTallyObservationLogExpressions();
			internal object SelectCollectionL(IModelLogs logs) => logs.F();
			internal object SelectCollectionL(IRowFilter filter) => null;
			internal global::Logs.TallyObservationLogExpressionList SelectDerivedCollectionL(FacilityModel model) => SelectCollectionL(model);
			internal object SelectDerivedCollectionL(IModelLogs logs) => SelectCollectionL(logs);
			internal object SelectDerivedCollectionL(IRowFilter filter) => null;
			internal global::Logs.PeriodicOutputStatisticLogExpressionCollection SelectCollectionM(FacilityModel model) => model.GetPeriodicOutputStatisticLogExpressions();
			internal object SelectCollectionM(IModelLogs logs) => logs.I();
			internal object SelectCollectionM(IRowFilter filter) => null;
			internal global::Logs.PeriodicOutputStatisticLogExpressionCollection SelectDerivedCollectionM(FacilityModel model) => SelectCollectionM(model);
			internal object SelectDerivedCollectionM(IModelLogs logs) => SelectCollectionM(logs);
			internal object SelectDerivedCollectionM(IRowFilter filter) => null;
			internal global::Logs.PeriodicStateLogExpressions SelectCollectionN(FacilityModel model) => model.GetPeriodicStateLogExpressions();
			internal object SelectCollectionN(IModelLogs logs) => logs.i();
			internal object SelectCollectionN(IRowFilter filter) => null;
			internal global::Logs.PeriodicStateLogExpressions SelectDerivedCollectionN(FacilityModel model) => SelectCollectionN(model);
			internal object SelectDerivedCollectionN(IModelLogs logs) => SelectCollectionN(logs);
			internal object SelectDerivedCollectionN(IRowFilter filter) => null;
			internal global::Logs.PeriodicTallyLogExpressions SelectCollectionO(FacilityModel model) => model.GetPeriodicTallyLogExpressions();
			internal object SelectCollectionO(IModelLogs logs) => logs.J();
			internal object SelectCollectionO(IRowFilter filter) => null;
			internal global::Logs.PeriodicTallyLogExpressions SelectDerivedCollectionO(FacilityModel model) => SelectCollectionO(model);
			internal object SelectDerivedCollectionO(IModelLogs logs) => SelectCollectionO(logs);
			internal object SelectDerivedCollectionO(IRowFilter filter) => null;
			/// <summary>
			/// Each group of count, item-at and compare methods below describes one kind of list:
			/// how many items it holds, the item at an index, and how two items order.
			/// </summary>
			internal int CountEntities(IList<ExternalNode> ec)
			{
				return ec.Count;
			}
			internal ExternalNode EntityAt(IList<ExternalNode> ec, int ed)
			{
				return ec[ed];
			}
			/// <summary>
			/// Nodes order by GetId ascending: ids 4 and 9 give a negative result, so the node with
			/// id 4 comes first.
			/// </summary>
			internal int CompareEntitiesByKey(ExternalNode ec, ExternalNode ed)
			{
				return (ec.GetId()).CompareTo(ed.GetId());
			}
			internal int CountObjects(List<ProcessElement> ec)
			{
				return ec.Count;
			}
			internal ProcessElement GetItemAt(List<ProcessElement> ec, int ed)
			{
				return ec[ed];
			}
			/// <summary>
			/// Before the names are compared, ec can change. When both elements share an interface
			/// process index other than -1 and the same object class kind but differ in
			/// InstanceName, ec takes ed's InstanceName. The result then depends only on Name, so
			/// elements named Server1 and Server2 give a negative value whatever their instance
			/// names.
			/// </summary>
			internal int CompareObjectsByName(ProcessElement ec, ProcessElement ed)
			{
				if (ec.interfaceProcessIndex != -1
					&& ec.interfaceProcessIndex == ed.interfaceProcessIndex
					&& ec.ObjectClassKind == ed.ObjectClassKind
					&& ec.InstanceName != ed.InstanceName)
				{
					ec.InstanceName = ed.InstanceName;
				}
				return ec.Name.CompareTo(ed.Name);
			}
			// The property groups and property definitions a derived model takes over from a new
			// base: groups are paired by name, definitions by type and then name, and neither list
			// needs a step after the edits.
			internal int CountObjects(List<PropertyGroup> ec)
			{
				return ec.Count;
			}
			internal PropertyGroup GetItemAt(List<PropertyGroup> ec, int ed)
			{
				return ec[ed];
			}
			internal int CompareByName(PropertyGroup ec, PropertyGroup ed)
			{
				return ec.Name.CompareTo(ed.Name);
			}
			internal void NoOpSort(List<PropertyGroup> ec)
			{
			}
			internal int CountDefinitions(PropertyDefinitionSet ec)
			{
				return ec.Count;
			}
			internal PropertyDefinition DefinitionAt(PropertyDefinitionSet ec, int ed)
			{
				return ec[ed];
			}
			/// <summary>
			/// Definitions order first by the ordinal full name of their runtime type and only then
			/// by Name. Two definitions of the same type named Rate and Capacity compare by name,
			/// and Capacity comes first. A definition whose type name sorts earlier comes first
			/// whatever its own name.
			/// </summary>
			internal int CompareByTypeName(PropertyDefinition ec, PropertyDefinition ed)
			{
				int byType = string.CompareOrdinal(ec.GetType().FullName, ed.GetType().FullName);
				return byType != 0 ? byType : ec.Name.CompareTo(ed.Name);
			}
			internal void NoOpDefinitions(PropertyDefinitionSet ec)
			{
			}
			internal int CountItems(UserFunctionTableCollection ec)
			{
				return ec.Count;
			}
			internal UserFunctionTable ItemAt(UserFunctionTableCollection ec, int ed)
			{
				return ec[ed];
			}
			internal int CompareItemNames(UserFunctionTable ec, UserFunctionTable ed)
			{
				return ec.Name.CompareTo(ed.Name);
			}
			internal void DoNothingWithItems(UserFunctionTableCollection ec)
			{
			}
			internal int CountNodes(TableCollection ec)
			{
				return ec.Count;
			}
			internal Table2 NodeAt(TableCollection ec, int ed)
			{
				return ec[ed];
			}
			internal int CompareNodeNames(Table2 ec, Table2 ed)
			{
				return ec.Name.CompareTo(ed.Name);
			}
			/// <summary>
			/// The after-step for tables. The after-steps of the other collections in this class do
			/// nothing, but tables are renumbered.
			/// </summary>
			internal void ReinitializeNodes(TableCollection ec)
			{
				ec.RenumberTables();
			}
			internal int CountLinks(ChangeoverMatrixCollection ec)
			{
				return ec.Count;
			}
			internal global::ValueProviders.ChangeoverMatrix2 LinkAt(ChangeoverMatrixCollection ec, int ed)
			{
				return ec[ed];
			}
			internal int CompareLinkNames(global::ValueProviders.ChangeoverMatrix2 ec, global::ValueProviders.ChangeoverMatrix2 ed)
			{
				return ec.Name.CompareTo(ed.Name);
			}
			internal void DoNothingWithLinks(ChangeoverMatrixCollection ec)
			{
			}
			internal int CountDayPatterns(Parsing.DayPatternCollection ec)
			{
				return ec.Count;
			}
			internal DayPattern2 DayPatternAt(Parsing.DayPatternCollection ec, int ed)
			{
				return ec[ed];
			}
			internal int CompareDayPatternNames(DayPattern2 ec, DayPattern2 ed)
			{
				return ec.Name.CompareTo(ed.Name);
			}
			internal void DoNothingWithDayPatterns(Parsing.DayPatternCollection ec)
			{
			}
			internal int CountWorkSchedules(WorkScheduleCollection ec)
			{
				return ec.Count;
			}
			internal global::App.Experimentation.WorkSchedule WorkScheduleAt(WorkScheduleCollection ec, int ed)
			{
				return ec[ed];
			}
			internal int CompareWorkScheduleNames(global::App.Experimentation.WorkSchedule ec, global::App.Experimentation.WorkSchedule ed)
			{
				return ec.Name.CompareTo(ed.Name);
			}
			internal void DoNothingWithWorkSchedules(WorkScheduleCollection ec)
			{
			}
			internal int CountTableSchedules(TableScheduleList ec)
			{
				return ec.Count;
			}
			internal TableSchedule TableScheduleAt(TableScheduleList ec, int ed)
			{
				return ec[ed];
			}
			internal int CompareTableScheduleNames(TableSchedule ec, TableSchedule ed)
			{
				return ec.Name.CompareTo(ed.Name);
			}
			internal void DoNothingWithTableSchedules(TableScheduleList ec)
			{
			}
			internal FacilityModel GetParentModel(ObjectInstance ec)
			{
				return ec.Parent;
			}
			/// <summary>
			/// A null model gives null. Otherwise the definition table must be IDisposable, or the
			/// explicit cast throws InvalidCastException.
			/// </summary>
			internal IDisposable DisposeModelScope(FacilityModel ec)
			{
				return (IDisposable)ec?.GetDefinitionTable();
			}
			// The read-only guard of each model held while definitions are synced from a new base.
			internal IDisposable GetDisposableB(FacilityModel ec)
			{
				return ec.ReadOnlyGuard.b();
			}
			internal bool HasLocation(Location2? ec)
			{
				return ec.HasValue;
			}
			internal bool HasPendingOperation(PendingOperation ec)
			{
				return ec != null;
			}
			/// <summary>
			/// The link and the node both record the connection before RefreshRunSpaces runs, so
			/// the refresh sees the new end node and the link already in the node's inbound list.
			/// AttachBeginNode does the same for the begin node and the outbound list.
			/// </summary>
			internal void AttachEndNode(NetworkLink ec, FacilityNode ed)
			{
				ec.EndNode = ed;
				ed.InboundLinkList.Add(ec);
				ec.RefreshRunSpaces();
			}
			internal void AttachBeginNode(NetworkLink ec, FacilityNode ed)
			{
				ec.BeginNode = ed;
				ed.OutboundLinkList.Add(ec);
				ec.RefreshRunSpaces();
			}
			/// <summary>
			/// A node passes only when CountLinks is above zero.
			/// </summary>
			internal bool HasLinks(FacilityNode ec)
			{
				return ec.CountLinks() > 0;
			}
			/// <summary>
			/// Any input logic value whose underlying number is not zero counts as set.
			/// IsInputLogicUnset below compares against NodeInputLogicType.None by name instead.
			/// </summary>
			internal bool HasInputLogic(ExternalNode ec)
			{
				return (uint)ec.GetInputLogicType() != 0;
			}
			internal bool IsInputLogicUnset(ExternalNode ec)
			{
				return ec.GetInputLogicType() == global::Dorvetec.DorvetecEnums.NodeInputLogicType.None;
			}
			/// <summary>
			/// Both node selectors return the node's HIw.
			/// </summary>
			internal ExternalNode SelectExternalNode(FacilityNode ec)
			{
				return ec.HIw;
			}
			internal ExternalNode SelectExternalNodeForLink(FacilityNode ec)
			{
				return ec.HIw;
			}
			/// <summary>
			/// True for every object that is not a FacilityNode, a null reference included, since
			/// null as FacilityNode is null.
			/// </summary>
			internal bool IsNotNode(AttachedObjectType ec)
			{
				return ec as FacilityNode == null;
			}
			/// <summary>
			/// A sort key that puts links first: a NetworkLink gives 0 and any other attached
			/// object gives 1. In an ascending order, links therefore come before nodes and all
			/// other objects.
			/// </summary>
			internal int LinkSortKey(AttachedObjectType ec)
			{
				return (ec as NetworkLink == null) ? 1 : 0;
			}
			/// <summary>
			/// Asks each listener to refresh with the indirect reference kind; RefreshDirect
			/// further down passes the direct kind.
			/// </summary>
			internal void RefreshIndirect(IParentObjectListener ec)
			{
				ec.Refresh(ReferenceKind.Indirect);
			}
			internal string GetChangeDescription(ChangeDescription ec)
			{
				return ec.GetDescription();
			}
			/// <summary>
			/// An agent that is its population's static parent never passes. Any other run space
			/// must be an ObjectRunSpace, or the cast throws, and passes only when it has a
			/// resource state. GetTravelRequests relies on this filter, since it reads the state
			/// without a null check.
			/// </summary>
			internal bool HasResourceState(ElementRunSpace ec)
			{
				Agent2 agent = ec as Agent2;
				if ((agent != null) && (agent.IsAgentPopulationStaticParent))
				{
					return false;
				}
				return ((ObjectRunSpace)ec).GetResourceState() != null;
			}
			internal IReadOnlyList<TravelRequest> GetTravelRequests(ElementRunSpace ec)
			{
				return ((ObjectRunSpace)ec).GetResourceState().aA();
			}
			/// <summary>
			/// The origin is cast to ElementRunSpace and then converted to an ExpressionValue.
			/// </summary>
			internal ExpressionValue GetOriginValue(TravelRequest ec)
			{
				return (ExpressionValue)(ElementRunSpace)ec.Origin;
			}
			/// <summary>
			/// The same test as HasResourceState, kept as a separate filter for the seizure list
			/// that GetResourceSeizures reads from the resource state without a null check.
			/// </summary>
			internal bool HasResourceStateForSeizures(ElementRunSpace ec)
			{
				Agent2 agent = ec as Agent2;
				if ((agent != null) && (agent.IsAgentPopulationStaticParent))
				{
					return false;
				}
				return ((ObjectRunSpace)ec).GetResourceState() != null;
			}
			internal IReadOnlyList<ResourceSeizure> GetResourceSeizures(ElementRunSpace ec)
			{
				return ((ObjectRunSpace)ec).GetResourceState().U();
			}
			internal ExpressionValue GetSeizedResourceValue(ResourceSeizure ec)
			{
				return (ExpressionValue)(ElementRunSpace)ec.SeizedResource();
			}
			/// <summary>
			/// Only the static-parent check is made here. The seize records are read from the run
			/// space itself through SeizeRecordsView, so no resource state is needed.
			/// </summary>
			internal bool IsNotStaticParent(ElementRunSpace ec)
			{
				Agent2 agent = ec as Agent2;
				if ((agent != null) && (agent.IsAgentPopulationStaticParent))
				{
					return false;
				}
				return true;
			}
			internal IReadOnlyList<ResourceSeizure> GetSeizeRecords(ElementRunSpace ec)
			{
				return ((ObjectRunSpace)ec).SeizeRecordsView;
			}
			internal ExpressionValue GetTargetResourceValue(ResourceSeizure ec)
			{
				return (ExpressionValue)(ElementRunSpace)ec.TargetResource();
			}
			/// <summary>
			/// True only when the element's steps are unchanged and the element is not bound to an
			/// interface process.
			/// </summary>
			internal bool IsUnchangedAndUnbound(ProcessElement ec)
			{
				return (!ec.StepsChanged() && !ec.IsInterfaceProcessBound());
			}
			internal string GetModelName(FacilityModel ec)
			{
				return ((IModel)ec).Name;
			}
			internal bool IsNotDeprecated(ExpressionFunctionItem ec)
			{
				return !ec.GetIsDeprecated();
			}
			internal string GetFunctionName(ExpressionFunctionItem ec)
			{
				return ec.Name;
			}
			/// <summary>
			/// Function names split into simple ones, with no dot, and qualified ones, with at
			/// least one dot.
			/// </summary>
			internal bool IsSimpleName(string ec)
			{
				return !ec.Contains(".");
			}
			internal bool IsQualifiedName(string ec)
			{
				return ec.Contains(".");
			}
			/// <summary>
			/// Returns the text before the first dot: Math.Sin gives Math, and a.b.c gives a. For a
			/// name with no dot, IndexOf returns -1 and Remove throws, so only names that pass
			/// IsQualifiedName should reach this method.
			/// </summary>
			internal string GetQualifier(string ec)
			{
				return (ec.Remove(ec.IndexOf('.')));
			}
			/// <summary>
			/// A RepeatCount of int.MaxValue is treated as no repeat count, so only elements with
			/// any other value pass.
			/// </summary>
			internal bool HasRepeatCount(ProcessElement ec)
			{
				return ec.RepeatCount() != int.MaxValue;
			}
			internal int GetRepeatCount(ProcessElement ec)
			{
				return ec.RepeatCount();
			}
			internal string GetObjectName(ProcessElement ec)
			{
				return ec.Name;
			}
			/// <summary>
			/// True only for the Color data format.
			/// </summary>
			internal bool IsExpressionDataFormatSix(ResourceUsageLogExpression ec)
			{
				return ec.DataFormat == GalteZa.ExpressionDataFormat.Color;
			}
			internal bool HasErrorTracker(IErrorTracker ec)
			{
				return ec != null;
			}
			/// <summary>
			/// The returned handle belongs to the caller, who disposes it to end the load
			/// transaction.
			/// </summary>
			internal IDisposable BeginLoadTransaction(IErrorTracker ec)
			{
				return ec.LoadTransaction();
			}
			internal void ResetModel(FacilityModel ec)
			{
				ec.RequestUpdate();
			}
			/// <summary>
			/// A derived model takes the change its parent raised for a changed facility it uses
			/// (as ResetModel passes an ended suspend's update on), and passes it on to its own.
			/// </summary>
			internal void ResetFlags(FacilityModel ec)
			{
				ec.RaiseChanged();
			}
			internal void RefreshDirect(IParentObjectListener ec)
			{
				ec.Refresh(ReferenceKind.Direct);
			}
			/// <summary>
			/// Groups two handles from the runtime's validation errors into one disposable. When
			/// there is no Runtime, or no validation errors, the corresponding entries are null.
			/// </summary>
			internal IDisposable SuspendRuntime(FacilityModel ec)
			{
				return new DisposableGroup(new IDisposable[]
				{
					ec.Runtime?.GetValidationErrors()?.c(),
					ec.Runtime?.GetValidationErrors()?.b()
				});
			}
			internal void FinishModelSetup(ObjectInstance ec)
			{
				ec.NotifyNameStateChanged();
			}
			/// <summary>
			/// Every run frequency except Never counts as scheduled.
			/// </summary>
			internal bool IsScheduledToRun(ImportScriptItem ec)
			{
				return ec.GetRunFrequency() != global::Dorvetec.DorvetecEnums.RunFrequency.Never;
			}
			internal bool HasAutomaticImport(Table2 ec)
			{
				return ec.IsAutomaticImportEnabled();
			}
			/// <summary>
			/// True for anything that is not a Table2, null included.
			/// </summary>
			internal bool IsNotTable(ITableBindings ec)
			{
				return ec as Table2 == null;
			}
			/// <summary>
			/// Only object-reference properties whose creation state is BreakpointScope.Element are
			/// passed to their duy's A. Every other definition is left alone.
			/// </summary>
			internal void ReattachElementReference(PropertyDefinition ec)
			{
				ObjectReferenceProperty property = ec as ObjectReferenceProperty;
				if (property != null && property.GetCreationState() == BreakpointScope.Element)
				{
					property.duy.A(property);
				}
			}
			internal IDisposable SuspendNameStore(Table2 ec)
			{
				return (ec.GetNameStore().c());
			}
			/// <summary>
			/// An element passes only when it is none of ProcessElement, TokenInstance and
			/// AttachedObjectType.
			/// </summary>
			internal bool IsPlainElement(Element ec)
			{
				return ec as ProcessElement == null && ec as TokenInstance == null && ec as AttachedObjectType == null;
			}
			/// <summary>
			/// When the object's definition has the Fixed object class, the object must be a
			/// BreakpointElement, and its facility object is returned in its place. Otherwise the
			/// object itself is returned. The definition must be a FacilityModel: the as-cast gives
			/// null for anything else, and reading MyObjectClass then throws.
			/// </summary>
			internal IIntelligentObject ToIntelligentObject(AttachedObjectType ec)
			{
				if ((ec.definition as FacilityModel).MyObjectClass == global::Dorvetec.ObjectClass.Fixed)
				{
					return (ec as BreakpointElement).GetFacilityObject();
				}
				return ec;
			}
			internal bool IsNodeList(ListDefinition ec)
			{
				return ec.ListType == global::Dorvetec.ListType.Node;
			}
			internal string GetListInstanceName(ListDefinition ec)
			{
				return ec.InstanceName;
			}
			internal string Identity(string ec)
			{
				return ec;
			}
			internal FacilityModel GetDefinitionModel(AttachedObjectType ec)
			{
				return ec.definition as FacilityModel;
			}
			internal bool HasRouters(FacilityModel ec)
			{
				return ec.Elements3.OfType<RouterDefinition>().Any();
			}
			internal string GetInstanceName(AttachedObjectType ec)
			{
				return ec.InstanceName;
			}
			/// <summary>
			/// The routers come from the element's own definition. They are ordered by InstanceName
			/// with the default string comparer and then passed through an InstanceNameFormatter
			/// that holds the element. The result is lazy: routers are read and sorted only when it
			/// is enumerated, so routers added to the definition before then are included.
			/// </summary>
			internal IEnumerable<string> GetSortedRouterNames(AttachedObjectType ec)
			{
				InstanceNameFormatter formatter = new InstanceNameFormatter();
				formatter.element = ec;
				return (formatter.element.definition as FacilityModel).Elements3.OfType<RouterDefinition>()
					.OrderBy(SelectorCache ?? (SelectorCache = new Func<RouterDefinition, string>(Instance.GetRouterName)))
					.Select(new Func<RouterDefinition, string>(formatter.Format));
			}
			/// <summary>
			/// GetRouterName, GetRouterKey and GetRouterLabel all return InstanceName.
			/// </summary>
			internal string GetRouterName(RouterDefinition ec)
			{
				return ec.InstanceName;
			}
			internal string GetRouterKey(RouterDefinition ec)
			{
				return ec.InstanceName;
			}
			internal string GetRouterLabel(RouterDefinition ec)
			{
				return ec.InstanceName;
			}
			/// <summary>
			/// Both methods return the statistics value itself as an IScenarioResult.
			/// </summary>
			internal IScenarioResult AsScenarioResult(global::Dorvetec.Containers.StatisticsReturnValue ec)
			{
				return ec;
			}
			internal IScenarioResult AsScenarioResultForReplication(global::Dorvetec.Containers.StatisticsReturnValue ec)
			{
				return ec;
			}
			/// <summary>
			/// Writes one line to both Trace and the console. The time is formatted with G17, which
			/// keeps every digit needed to round-trip the double, so 0.1 prints as
			/// 0.10000000000000001. With a token, the line names the entity, the object holding the
			/// running activity, the process, the token's run-space index and the step. With no
			/// token, it holds only the time and the message.
			/// </summary>
			internal void WriteTraceLine(double ec
				, TokenRunSpace tokenRunSpace
				, ExperimentPhase ed
				, string ee
			)
			{
				string text = ec.ToString("G17");
				string text2;
				if (tokenRunSpace != null)
				{
					StepBase context = tokenRunSpace.simulationHost;
					ProcessElement elementObject = tokenRunSpace.GetProcessFlow()?.Definition as ProcessElement;
					TravelingEntity traveler = tokenRunSpace.ParentLink as TravelingEntity;
					AttachedObjectType objectContainingActivity = tokenRunSpace.GetProcessFlow()?.ParentObjectRunSpace2?.Definition as AttachedObjectType;
					// The entity text comes from the traveler's IsReportable value: 3 gives Entity
					// 3. A traveler that is not an ObjectRunSpace, or a null value, gives No
					// Entity.
					int? entityPrimaryKey = (traveler as ObjectRunSpace)?.IsReportable();
					string entityPrimaryKeyString = entityPrimaryKey?.ToString();
					string str = objectContainingActivity?.InstanceName;
					string text3 = tokenRunSpace.GetRunSpaceIndex().ToString();
					string str2 = context?.InstanceName;
					string str3 = elementObject?.InstanceName;
					// A full line reads, for example, 12.5 : Entity 3 @ 'Line1' running
					// 'OnEntered' with token 7 at step 'Delay1' : text. A missing object or
					// process shows [No object] or [No process], and a missing step leaves its
					// quotes empty.
					text2 = string.Format("{0} : {1} @ '{2}' running '{3}' with token {4} at step '{5}' : {6}", new object[]
					{
						text,
						(entityPrimaryKeyString == null) ? "No Entity" : $"Entity {entityPrimaryKeyString}",
						str ?? "[No object]",
						str3 ?? "[No process]",
						text3,
						str2,
						ee
					});
				}
				else
				{
					// With no token, the line is the time, a colon and the message, followed by a
					// trailing space.
					text2 = text2 = string.Format("{0} : {1} ", text, ee);
				}
				Trace.WriteLine(text2);
				Console.WriteLine(text2);
			}
			/// <summary>
			/// Passes PythonScripts and null to TempDirectory.Create; the context is not read.
			/// </summary>
			internal global::App.EditHelpers.TempDirectory CreateScriptsDirectory(ModelContext ec)
			{
				return global::App.EditHelpers.TempDirectory.Create("PythonScripts", null);
			}
		}
		/// <summary>
		/// One shared instance per pair of type arguments, whose two methods give a list's count
		/// and its item at an index. ListCountFunc and ListIndexFunc are fields for delegates of
		/// those shapes.
		/// </summary>
		[Serializable]
		private sealed class GenericCache<T0, T1>
		{
			public static CountSelector<IList<T0>> ListCountFunc;
			public static ItemSelector<T0, IList<T0>> ListIndexFunc;
			public static readonly GenericCache<T0, T1> Instance
 = new();
			internal int CountListItems(IList<T0> list)
			{
				return list.Count;
			}
			internal T0 ListItemAt(IList<T0> list, int index)
			{
				return list[index];
			}
		}
		/// <summary>
		/// InvokeExport raises an item-deleted change for the held Target on each model it is run
		/// for. Target must therefore be set before the method is handed out as a delegate.
		/// </summary>
		private sealed class ExportActionHolder
		{
			public Table2 Target;
			internal void InvokeExport(FacilityModel obj)
			{
				obj.RaiseItemDeleted(this.Target);
			}
		}
		private sealed class ExclusionFilter
		{
			public FacilityModel Model;
			/// <summary>
			/// A model passes when its inheritance relation to Model is gMZ and it is a different
			/// object from Model. The held model itself is always left out, even if it compares as
			/// gMZ with itself.
			/// </summary>
			internal bool IsOtherModelInState(FacilityModel obj)
			{
				return obj.CompareInheritance(this.Model) == FacilityRelation.gMZ && !ReferenceEquals(obj, this.Model);
			}
		}
		private sealed class FunctionNameFilter
		{
			public string Prefix;
			/// <summary>
			/// Prefix matching ignores case under the invariant culture, so the prefix ma matches
			/// MaxValue. RemovePrefix then strips as many characters as the prefix has, leaving
			/// xValue.
			/// </summary>
			internal bool StartsWithPrefix(string item)
			{
				return item.StartsWith(this.Prefix, StringComparison.InvariantCultureIgnoreCase);
			}
			internal string RemovePrefix(string item)
			{
				return item.Remove(0, this.Prefix.Length);
			}
		}
		private sealed class NamespaceNameFilter
		{
			public string Token;
			internal bool MatchesToken(global::App.Memory.AutoCompleteChoice obj)
			{
				return NameComparer.a(obj.A(), this.Token);
			}
		}
		/// <summary>
		/// One ReferenceTracker is shared by every listener the method runs for, so the objects all
		/// of them reference gather in a single collection.
		/// </summary>
		private sealed class ReferenceCollector
		{
			public ReferenceTracker Collection;
			internal void CollectReferences(IParentObjectListener obj)
			{
				obj.CollectReferencedObjects(this.Collection);
			}
		}
		/// <summary>
		/// Each change description and string replacement is written to the same held writer, in
		/// the order the caller passes them. WriteStreamContents copies the model's table-state
		/// store into whatever stream it is handed.
		/// </summary>
		private sealed class XmlStreamWriter
		{
			public XmlWriter Writer;
			public FacilityModel Model;
			internal void WriteFirstSection(ChangeDescription stats)
			{
				stats.WriteXml(this.Writer);
			}
			internal void WriteSecondSection(StringReplacementChange stats)
			{
				stats.WriteXml(this.Writer);
			}
			internal void WriteStreamContents(Stream outputStream)
			{
				this.Model.tableStateStore.WriteTo(outputStream);
			}
		}
		private sealed class XmlElementWriter
		{
			public ProcessElement Object;
			internal void WriteObjectElement(XmlWriter writer, XmlWriteContext args)
			{
				this.Object.WriteXml3(writer, args);
			}
		}
		/// <summary>
		/// Holds the state shared by the section readers while one model's XML is read. Reader,
		/// Model and Context must be set before any method runs, and several methods read the held
		/// Reader rather than their parameter. Each handler field starts null, is filled on first
		/// need with a delegate to one of this reader's methods, and is then reused for later
		/// elements.
		/// </summary>
		private sealed class ModelXmlReader
		{
			public XmlReader Reader;
			public FacilityModel Model;
			public LoadContext Context;
			public string Text;
			public Action<Image> ImageSetter;
			public Action<bool> ElementFunctionsFlagSetter;
			public Action<bool> NonEntityFlagSetter;
			public Action<bool> NonStandardNamesFlagSetter;
			public Action<bool> PropertyFlagSetter;
			public Action<bool> ParentFlagSetter;
			public XmlHelper.ElementReadAction ParseFlagSetter;
			public Action<bool> ReorderFlagSetter;
			public Action<string> OrderSetter;
			public Func<XmlReader, LoadContext, bool> FileRefFunc;
			public LoadContext.ChildElementReader FileRefReader;
			public XmlHelper.ElementHandler ItemReader;
			public XmlHelper.ElementReadAction ExpressionFlagSetter;
			public XmlHelper.ElementHandler ItemReaderTwo;
			public XmlHelper.ElementHandler ItemReaderThree;
			public Action<string, Stream> StreamSetter;
			internal void ReadChallenge(XmlReader reader)
			{
				// The Challenge attribute is read from the held Reader. A missing or empty value
				// leaves the model's pendingName as it was.
				string challenge = this.Reader.GetAttribute("Challenge");
				if (!string.IsNullOrEmpty(challenge))
				{
					this.Model.pendingName = challenge;
				}
			}
			internal bool ReadContentText(XmlReader reader)
			{
				// The element's whole text content becomes the model's pendingPath, and the
				// element always counts as read.
				this.Model.pendingPath = reader.ReadContentAsString();
				return true;
			}
			internal bool ReadImageSection(XmlReader reader)
			{
				byte[] fileRefBytes;
				// An image that is read goes to LoadedIcon through SetImage. The raw bytes are
				// stored in LoadedIconData only when the helper hands back a non-null array, so a
				// section without them leaves any earlier bytes in place.
				bool result = XmlHelper.A(reader, this.Context, out fileRefBytes, this.ImageSetter ?? (this.ImageSetter = new Action<Image>(this.SetImage)));
				if (fileRefBytes != null)
				{
					this.Model.LoadedIconData = fileRefBytes;
				}
				return result;
			}
			internal void SetImage(Image image)
			{
				this.Model.LoadedIcon = image;
			}
			internal void ReadParseFlags(XmlReader reader)
			{
				// Each of the five flag attributes is read as a bool and sent to its own model
				// setter. ParseElementFunctionsInExpressionsLast goes to SetReadOnly,
				// ParseNonEntityAssociatedObjectForPropertyReference to SetHidden,
				// AllowInteractiveEntryOfNonStandardElementNames to SetEnabled,
				// ParsePropertiesForObjectTypeForAutoCreatedObjectsFirst to SetPinned, and
				// ParseParentObjectWithFallbackToExpressionParent to SetSealed.
				XmlHelper.A(reader, "ParseElementFunctionsInExpressionsLast", this.ElementFunctionsFlagSetter ?? (this.ElementFunctionsFlagSetter = new Action<bool>(this.SetParseElementFunctionsLast)));
				XmlHelper.A(reader, "ParseNonEntityAssociatedObjectForPropertyReference", this.NonEntityFlagSetter ?? (this.NonEntityFlagSetter = new Action<bool>(this.SetParseNonEntityAssociatedObject)));
				XmlHelper.A(reader, "AllowInteractiveEntryOfNonStandardElementNames", this.NonStandardNamesFlagSetter ?? (this.NonStandardNamesFlagSetter = new Action<bool>(this.SetAllowNonStandardElementNames)));
				XmlHelper.A(reader, "ParsePropertiesForObjectTypeForAutoCreatedObjectsFirst", this.PropertyFlagSetter ?? (this.PropertyFlagSetter = new Action<bool>(this.SetParsePropertiesForAutoCreatedFirst)));
				XmlHelper.A(reader, "ParseParentObjectWithFallbackToExpressionParent", this.ParentFlagSetter ?? (this.ParentFlagSetter = new Action<bool>(this.SetParseParentObjectWithFallback)));
			}
			internal void SetParseElementFunctionsLast(bool value)
			{
				this.Model.SetReadOnly(value);
			}
			internal void SetParseNonEntityAssociatedObject(bool value)
			{
				this.Model.SetHidden(value);
			}
			internal void SetAllowNonStandardElementNames(bool value)
			{
				this.Model.SetEnabled(value);
			}
			internal void SetParsePropertiesForAutoCreatedFirst(bool value)
			{
				this.Model.SetPinned(value);
			}
			internal void SetParseParentObjectWithFallback(bool value)
			{
				this.Model.SetSealed(value);
			}
			internal bool ReadLocationSection(XmlReader reader)
			{
				// A change description that cannot be read returns false and adds nothing. Each
				// one read is appended to changeDescriptions in file order. ReadFileSection below
				// does the same for string replacements.
				ChangeDescription stats = ChangeDescription.Read(this.Reader);
				if (stats == null)
				{
					return false;
				}
				this.Model.changeDescriptions.Add(stats);
				return true;
			}
			internal bool ReadFileSection(XmlReader reader)
			{
				StringReplacementChange stats = StringReplacementChange.Read(this.Reader);
				if (stats == null)
				{
					return false;
				}
				this.Model.changeStringReplacements.Add(stats);
				return true;
			}
			internal bool ReadFlaggedSection(XmlReader reader)
			{
				// Each UsedObject element inside the section goes to ReadExplicitSelection.
				return XmlHelper.A(reader, UsedObject, this.ParseFlagSetter ?? (this.ParseFlagSetter = new XmlHelper.ElementReadAction(this.ReadExplicitSelection)), (XmlHelper.ElementHandler)null);
			}
			internal void ReadExplicitSelection(XmlReader reader)
			{
				// The flag starts false, so a reference without an ExplicitSelection attribute is
				// not added to childModels. A name that resolves to a definition not yet found by
				// its GUID is registered with the definition registry, and only explicit ones are
				// also added to childModels. A name that does not resolve is skipped.
				ExplicitSelectionFlag flag = new ExplicitSelectionFlag();
				string attribute = reader.GetAttribute("Name");
				flag.IsExplicit = false;
				XmlHelper.A(reader, "ExplicitSelection", new Action<bool>(flag.SetExplicit));
				FacilityModel model = this.Context.ResolveDefinition(attribute, this.Context, (AddInDataSource)null, false, true);
				if (model != null && this.Model.FindByGuid(model.GetModelId()) == null)
				{
					if (flag.IsExplicit)
					{
						this.Model.childModels.Add(model);
					}
					this.Model.GetDefinitionRegistry().B(model);
				}
			}
			internal IDisposable BeginDbScope(XmlReader reader)
			{
				// The handle that suspends list changes goes back to the caller, which disposes it
				// to end the suspension.
				return this.Model.BeginSuspendListChanges();
			}
			internal bool ReadAssociatedObject(XmlReader reader)
			{
				// The section counts as read only when an element is created. The new element is
				// given the model and the model's HXo.
				return Element.CreateFromXml(this.Reader, this.Context, this.Model, this.Model.HXo) != null;
			}
			internal void ReadProcessOrder(XmlReader reader)
			{
				// EnableProcessReordering goes to SetSuspended. The Order text is only stored in
				// the Text field here and is not applied to the model.
				XmlHelper.A(reader, "EnableProcessReordering", this.ReorderFlagSetter ?? (this.ReorderFlagSetter = new Action<bool>(this.SetReorderProcesses)));
				XmlHelper.A(reader, "Order", this.OrderSetter ?? (this.OrderSetter = new Action<string>(this.SetOrderText)));
			}
			internal void SetReorderProcesses(bool enableProcessReordering)
			{
				this.Model.SetSuspended(enableProcessReordering);
			}
			internal void SetOrderText(string value)
			{
				this.Text = value;
			}
			internal bool ReadFileOrObject(XmlReader reader)
			{
				// A FileRef element is read from the referenced file through ReadObjectSection,
				// which uses the context the helper passes rather than the held one. Any other
				// element is loaded inline as a process element with PasteMode.gvF. Either way,
				// the result is true only when a process is loaded.
				if (this.Reader.Name == "FileRef")
				{
					return XmlHelper.A(this.Reader, this.Context, this.FileRefFunc ?? (this.FileRefFunc = new Func<XmlReader, LoadContext, bool>(this.ReadObjectSection)), false);
				}
				return ProcessElement.LoadProcess(this.Reader, this.Context, this.Model, ProcessElement.PasteMode.gvF) != null;
			}
			internal bool ReadObjectSection(XmlReader reader, LoadContext context)
			{
				return ProcessElement.LoadProcess(reader, context, this.Model, ProcessElement.PasteMode.gvF) != null;
			}
			internal bool ReadPropertySection(XmlReader reader)
			{
				// The element is first tried as a single attached-object instance. If that yields
				// nothing, its child elements are read one by one as instances.
				if (AttachedObjectType.ReadInstance(this.Reader, this.Context, this.Model) != null)
				{
					return true;
				}
				return this.Context.ReadChildElements(this.Reader, this.FileRefReader ?? (this.FileRefReader = new LoadContext.ChildElementReader(this.ReadObjectOnly)));
			}
			internal bool ReadObjectOnly(XmlReader reader)
			{
				return AttachedObjectType.ReadInstance(reader, this.Context, this.Model) != null;
			}
			internal void ValidateObjects(XmlReader reader)
			{
				// Every element in Elements2 resolves its definition; the reader argument is not
				// used.
				foreach (AttachedObjectType current in this.Model.Elements2)
				{
					current.ResolveDefinition();
				}
			}
			internal bool ReadItemSections(XmlReader reader)
			{
				// The four readers are tried in this order, and the first to accept the element
				// wins; false means none did. Node overrides and initial values look nodes up by
				// name in Model.Nodes, so they apply only to nodes already loaded. An entry naming
				// any other node is skipped.
				if (XmlHelper.A(reader, TransferPoints, (XmlHelper.ElementReadAction)null, this.ItemReader ?? (this.ItemReader = new XmlHelper.ElementHandler(this.ReadEntitySection))))
				{
					return true;
				}
				if (XmlHelper.A(reader, TransferPointOverrides, (XmlHelper.ElementReadAction)null, this.ItemReaderTwo ?? (this.ItemReaderTwo = new XmlHelper.ElementHandler(this.ReadExpressionSection))))
				{
					return true;
				}
				if (XmlHelper.A(reader, TransferPointInitialValuesOverrides, (XmlHelper.ElementReadAction)null, this.ItemReaderThree ?? (this.ItemReaderThree = new XmlHelper.ElementHandler(this.ReadIndexedElement))))
				{
					return true;
				}
				if (this.Context.ReadAdditionInformationForExternal(this.Reader, this.Model))
				{
					return true;
				}
				return false;
			}
			internal bool ReadEntitySection(XmlReader reader)
			{
				// Nodes are loaded with ExternalNode.LoadMode.Assign; a node that fails to load
				// gives false.
				return ExternalNode.LoadNode(reader, this.Context, this.Model, ExternalNode.LoadMode.Assign) != null;
			}
			internal bool ReadExpressionSection(XmlReader reader)
			{
				return XmlHelper.A(reader, TransferPointOverride, this.ExpressionFlagSetter ?? (this.ExpressionFlagSetter = new XmlHelper.ElementReadAction(this.ReadLocationElement)), (XmlHelper.ElementHandler)null);
			}
			internal void ReadLocationElement(XmlReader reader)
			{
				// A missing or empty Name, or a name that no node in Nodes matches, leaves the
				// element unapplied. Otherwise the Location read from it is applied to the matched
				// node through the model's SetNodeLocation.
				NamedObjectLocator locator = new NamedObjectLocator();
				locator.Reader = this;
				locator.Name9 = reader.GetAttribute("Name");
				if (!string.IsNullOrEmpty(locator.Name9))
				{
					int num = this.Model.Nodes.FindIndex(new Predicate<ExternalNode>(locator.MatchesEntityName));
					if (num != -1)
					{
						LocationSetter setter = new LocationSetter();
						setter.Locator = locator;
						setter.Entity = this.Model.Nodes[num];
						XmlHelper.A(reader, "Location", new Action<Location2>(setter.ApplyLocation));
					}
				}
			}
			internal bool ReadIndexedElement(XmlReader reader)
			{
				// EntityIndex starts at -1 and is set by FindEntityIndex from the element's
				// attributes. ReadInitialValues then refuses every child when no node matched.
				InitialValuesReader valuesReader = new InitialValuesReader();
				valuesReader.Reader = this;
				valuesReader.EntityIndex = -1;
				return XmlHelper.A(reader, TransferPointInitialValuesOverride, new XmlHelper.ElementReadAction(valuesReader.FindEntityIndex), new XmlHelper.ElementHandler(valuesReader.ReadInitialValues));
			}
			internal bool ReadDbStoreSection(XmlReader reader)
			{
				return XmlHelper.A(reader, this.Context, this.StreamSetter ?? (this.StreamSetter = new Action<string, Stream>(this.StoreDbFromStream)));
			}
			/// <summary>
			/// The previous table-state store is disposed before a new temporary store is made from
			/// the stream, so the model holds one store at a time. The table states are then marked
			/// loaded. The name argument is not used.
			/// </summary>
			internal void StoreDbFromStream(string name, Stream stream)
			{
				this.Model.tableStateStore?.Dispose();
				this.Model.tableStateStore = KhExtensions.ToItem(this.Model.HXo).CreateTempDbStoreFromStream(stream);
				this.Model.SetTableStatesLoaded(true);
			}
		}
		private sealed class ExplicitSelectionFlag
		{
			/// <summary>
			/// Starts false on each use and is set only when the ExplicitSelection attribute is
			/// read.
			/// </summary>
			public bool IsExplicit;
			internal void SetExplicit(bool value)
			{
				this.IsExplicit = value;
			}
		}
		private sealed class NameMatcher2
		{
			public string Name7;
			internal bool MatchesObjectName(ProcessElement st)
			{
				return st.Name == this.Name7;
			}
		}
		private sealed class NamedObjectLocator
		{
			public string Name9;
			public ModelXmlReader Reader;
			internal bool MatchesEntityName(ExternalNode v)
			{
				return NameComparer.a(v.InstanceName, this.Name9);
			}
		}
		private sealed class LocationSetter
		{
			public ExternalNode Entity;
			public NamedObjectLocator Locator;
			/// <summary>
			/// Reaches the model through the locator's reader, so Locator and its Reader must both
			/// be set before the location is applied.
			/// </summary>
			internal void ApplyLocation(Location2 location)
			{
				this.Locator.Reader.Model.SetNodeLocation(this.Entity, location);
			}
		}
		private sealed class InitialValuesReader
		{
			public int EntityIndex;
			public ModelXmlReader Reader;
			internal void FindEntityIndex(XmlReader r)
			{
				NameFilter filter = new NameFilter();
				filter.Name8 = r.GetAttribute("Name");
				// The index is reset to -1 before each lookup, so an element with no Name, or one
				// that no node matches, never reuses an index found for an earlier element.
				this.EntityIndex = -1;
				if (!string.IsNullOrEmpty(filter.Name8))
				{
					this.EntityIndex = this.Reader.Model.Nodes.FindIndex(new Predicate<ExternalNode>(filter.MatchesEntityNameFilter));
				}
			}
			internal bool ReadInitialValues(XmlReader r)
			{
				if (this.EntityIndex == -1)
				{
					return false;
				}
				ExternalNode v = this.Reader.Model.Nodes[this.EntityIndex];
				// The child is read only when the held reader is on an InitialValues element. The
				// values go into the node's initial values, which are fetched with true as the
				// second argument.
				return this.Reader.Reader.Name == "InitialValues" && this.Reader.Model.GetInitialValues(v, true).ReadXml(r, "InitialValues", "InitialValue");
			}
		}
		private sealed class NameFilter
		{
			public string Name8;
			internal bool MatchesEntityNameFilter(ExternalNode ent)
			{
				return NameComparer.a(ent.InstanceName, this.Name8);
			}
		}
		/// <summary>
		/// Reads FileRef sections whose named archive entry holds an encrypted fragment. Reader,
		/// Context and Model must be set first.
		/// </summary>
		private sealed class FragmentFileReader
		{
			public XmlReader Reader;

			public LoadContext Context;

			public FacilityModel Model;

			public XmlHelper.ElementReadAction FragmentMatcher;

			internal bool ReadFragmentMatch(XmlReader r)
			{
				return XmlHelper.A(this.Reader, "FileRef", this.FragmentMatcher ?? (this.FragmentMatcher = new XmlHelper.ElementReadAction(this.ReadEncryptedFragment)), (XmlHelper.ElementHandler)null);
			}

			internal void ReadEncryptedFragment(XmlReader r)
			{
				// A missing or empty Name, or an archive entry that opens as null, is skipped.
				// Otherwise the entry is decrypted with a decryptor the model makes for a new
				// Rijndael instance, read as text and parsed as XML. The Fragment element's
				// content is then handed to the model's ReadContent.
				string attribute = this.Reader.GetAttribute("Name");
				if (!string.IsNullOrEmpty(attribute))
				{
					using (Stream stream = this.Context.GetArchive().OpenReadStream(attribute))
					{
						if (stream != null)
						{
							using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
							using (ICryptoTransform cryptoTransform = this.Model.CreateDecryptorFor(rijndaelManaged))
							using (CryptoStream cryptoStream = new CryptoStream(stream, cryptoTransform, CryptoStreamMode.Read))
							using (StreamReader streamReader = new StreamReader(cryptoStream))
							{
								FragmentReader fragment = new FragmentReader();
								fragment.Owner = this;
								fragment.Reader = XmlReader.Create(streamReader, XmlSettings.ReaderSettings);
								try
								{
									fragment.Reader.MoveToContent();
									// An XmlException while reading the Fragment element is caught
									// and dropped, so content already read stays in the model and
									// loading goes on. An exception thrown by MoveToContent above
									// is not caught here.
									try
									{
										XmlHelper.A(fragment.Reader, "Fragment", (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(fragment.ReadFragmentContent));
									}
									catch (XmlException)
									{
									}
								}
								finally
								{
									// The fragment reader is disposed here, before the decrypting
									// streams close, since the using blocks end after this
									// finally.
									fragment.Reader?.Dispose();
								}
							}
						}
					}
				}
			}
		}
		private sealed class FragmentReader
		{
			public XmlReader Reader;
			public FragmentFileReader Owner;
			internal bool ReadFragmentContent(XmlReader r)
			{
				// Passes the decrypted reader along with the owner's model and context, so Owner
				// must be set before the content is read.
				return this.Owner.Model.ReadContent(this.Reader, this.Owner.Context);
			}
		}
		private sealed partial class ModelHeaderReader
		{
			public FacilityModel Model;
			public LoadContext Context;
			public ReadContext Reader;
			public Action<double> VersionSetter;
			public Action<bool> BoundTableLogSetter;
			public Action<DateTime> CreationDateSetter;
			public Action<string> FirstTextSetter;
			public XmlHelper.ElementHandler
				FirstElementHandler;
			public Action<string> SecondTextSetter;
			public XmlHelper.ElementHandler
				SecondElementHandler;
			public Func<XmlReader, LoadContext
				, bool> ContentReader;
			internal void SetResourceLogicFlag(bool value)
			{
				// The value passes straight to the model's SetSavedInFutureVersion.
				this.Model.SetSavedInFutureVersion(value);
			}
			internal void ReadHeaderAttributes(XmlReader reader)
			{
				// Author and Description replace the model's values only when present and not
				// empty.
				string attribute = reader.GetAttribute("Author");
				if (!string.IsNullOrEmpty(attribute))
				{
					this.Model.Author = attribute;
				}
				string attribute2 = reader.GetAttribute("Description");
				if (!string.IsNullOrEmpty(attribute2))
				{
					this.Model.SetDescription(attribute2);
				}
				XmlHelper.A(reader, "Version", this.VersionSetter ?? (this.VersionSetter = new Action<double>(this.SetVersion)));
				// ResourceLogic is read only for models with no parent facility or a root parent.
				// If the attribute is absent or false, the holder leaves resourceLogicSet false and
				// ResourceLogic is turned off.
				if (this.Model.ParentFacility == null || this.Model.ParentFacility.IsRootClass())
				{
					ResourceLogicHolder holder = new ResourceLogicHolder();
					holder.header = this;
					holder.resourceLogicSet = false;
					XmlHelper.A(reader, "ResourceLogic", new Action<bool>(holder.SetResourceLogic));
					if (!holder.resourceLogicSet)
					{
						this.Model.ResourceLogic = false;
					}
				}
				XmlHelper.A(reader, "AutomaticallyExportBoundTableLog", this.BoundTableLogSetter ?? (this.BoundTableLogSetter = new Action<bool>(this.SetBoundTableLogExporting)));
				// LastModified is cleared before CreationDateTime is read, so a header without
				// that attribute leaves it null rather than keeping an earlier value.
				this.Model.SetLastModified(default(DateTime?));
				XmlHelper.a(reader, "CreationDateTime", this.CreationDateSetter ?? (this.CreationDateSetter = new Action<DateTime>(this.SetCreationDateTime)));
				// Attributes the model reads itself come last, after the header's own ones.
				this.Model.ReadAttributesFromXml(reader, this.Context);
			}
			internal void SetVersion(double versionNumber)
			{
				this.Model.Version = versionNumber;
			}
			internal void SetBoundTableLogExporting(bool value)
			{
				this.Model.EnableAutomaticBoundTableLogExporting = value;
			}
			internal void SetCreationDateTime(DateTime time)
			{
				this.Model.SetLastModified(new DateTime?(time));
			}
		}
	}
}
