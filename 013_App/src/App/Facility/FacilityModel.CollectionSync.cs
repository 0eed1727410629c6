/*
 * Reconciles each named list of a facility model with the matching list of a source model, relinks
 * scripted steps, and records initial property values. Each Sync method gives
 * ListSynchronizer.Synchronize the current and source lists plus delegates to count, index,
 * insert, move, compare names, remove, replace and run a final pass. The earlier methods route
 * edits through an editor object whose Owner is the target model; the later ones edit the owner's
 * lists inline. The Changed event keeps its handlers in the ObjectRemoved field, which
 * OnStateChanged invokes. CaptureInitialValues gathers values that differ from defaults into an
 * InitialValueSnapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Element = App.Elements.Element;
using ExternalNode = App.Elements.ExternalNode;
using ListDefinition = App.Properties.ListDefinition;
using RepeatingPropertyDefinition = App.Properties.RepeatingPropertyDefinition;
using StateCollection = App.Model.StateCollection;
using StateVariable2 = App.Model.StateVariable2;
using PropertyDefinition = App.Model.PropertyDefinition;
using PropertyInstance = App.Model.PropertyInstance;
using ObjectInstance = App.Model.ObjectInstance;
using PropertyDefinitionSet = App.Model.PropertyDefinitionSet;
using EventDefinition = App.FunctionBases.EventDefinition;
using NeuralNetworkModel = App.FunctionBases.NeuralNetworkModel;
using EventCollection = App.Support.EventCollection;
using ChildQuery = App.Support.ChildQuery;
using ExpressionFunctionItem = ValueProviders.ExpressionFunctionItem;
using InputParameter2 = ValueProviders.InputParameter2;
using ChangeoverMatrix2 = ValueProviders.ChangeoverMatrix2;
using PendingOperation = ValueProviders.PendingOperation;
using NameValueProperty = ValueProviders.NameValueProperty;
using InputParameterList = PropertyGrid.InputParameterList;
using IDefaultsLoader = PropertyGrid.IDefaultsLoader;
using RateTable = AutoCompleteProviders.RateTable;
using UserFunctionTable = AutoCompleteProviders.UserFunctionTable;
using DayPattern2 = AutoCompleteProviders.DayPattern2;
using WorkScheduleCollection = AutoCompleteProviders.WorkScheduleCollection;
using UserFunctionTableCollection = Engine.UserFunctionTableCollection;
using TokenDefinition = App.Tokens.TokenDefinition;
using TableScheduleList = Parsing.TableScheduleList;
using FacilityNode = App.Containers.FacilityNode;
using TableCollection = App.Definitions.TableCollection;
using Table2 = App.Tables.Table2;
using StepBase = App.Tables.StepBase;
using ChangeoverMatrixCollection = Constraints.ChangeoverMatrixCollection;
using WorkSchedule = App.Experimentation.WorkSchedule;
using TableSchedule = App.Experimentation.TableSchedule;
using ScriptedStep = App.Inventory.ScriptedStep;
using ScriptedStepBinding = AgentModel.ScriptedStepBinding;
using PlaceholderStepDefinition = App.Expressions2.PlaceholderStepDefinition;
using UpdateLock = App.ResourceLocations.UpdateLock;

namespace App.Facility;

internal partial class FacilityModel : global::App.Elements.ElementDefinitionBase, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, System.Collections.Generic.IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, System.Collections.Generic.IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, System.Collections.Generic.IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
{
    private static void SyncNodeCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        // Reconciles the current list against the source list, using the delegates for count,
        // indexer, insertion, move, pairing, removal, replacement and a final pass over the list.
        // The comparer passed in decides which items are the same in the two lists.
        ListFunctionEditor editor = new ListFunctionEditor();
        // Owner must be set before Synchronize runs, because the Insert, Move, Remove and Replace
        // method groups passed below belong to this same editor instance.
        editor.Owner = owner;
        // string.CompareTo is culture-sensitive and case-sensitive, so two list names that differ
        // only in case, such as Rates and rates, do not match each other here.
        global::Resources.ListSynchronizer.Synchronize(current.GetLists(), source.GetLists(), (global::ValueProviders.NamedListCollection list) => list.Count, (global::ValueProviders.NamedListCollection list, int index) => list[index], editor.Insert, editor.Move, (ListDefinition x, ListDefinition y) => x.Name.CompareTo(y.Name), editor.Remove, editor.Replace, delegate(global::ValueProviders.NamedListCollection list) { });
    }

    /// <summary>
    /// Synchronizes the state list inside the scope returned by CollectNamedMembers. The using
    /// block disposes that scope whether Synchronize returns normally or throws.
    /// </summary>
    private static void SyncEdgeCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        using (owner.CollectNamedMembers((FacilityModel model) => model.ReadOnlyGuard.b()))
        {
            ResourceSyncContext editor = new ResourceSyncContext();
            editor.Owner = owner;
            // States are read through GetAt instead of an indexer. They are matched by
            // case-sensitive CompareTo on Name, and the final pass does nothing.
            global::Resources.ListSynchronizer.Synchronize(current.GetStates(), source.GetStates(), (StateCollection states) => states.Count, (StateCollection states, int index) => states.GetAt(index), editor.Insert, editor.Move, (StateVariable2 x, StateVariable2 y) => x.Name.CompareTo(y.Name), editor.Remove, editor.Replace, delegate(StateCollection states) { });
        }
    }

    private static void SyncPortCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        // Same gathering scope as the state sync, for the event list.
        using (owner.CollectNamedMembers((FacilityModel model) => model.ReadOnlyGuard.b()))
        {
            ElementListEditorX editor = new ElementListEditorX();
            editor.Owner = owner;
            // Event names are compared with CurrentCultureIgnoreCase, so an event whose name
            // changed only in case, such as Arrive and ARRIVE, is treated as the same item by the
            // comparer.
            global::Resources.ListSynchronizer.Synchronize(current.GetEvents(), source.GetEvents(), (EventCollection events) => events.Count, (EventCollection events, int index) => events[index], editor.Insert, editor.Move, (EventDefinition x, EventDefinition y) => string.Compare(x.Name, y.Name, StringComparison.CurrentCultureIgnoreCase), editor.Remove, editor.Replace, delegate(EventCollection events) { });
        }
    }

    /// <summary>
    /// Synchronizes the child query list, whose items are ExpressionFunctionItem values matched by
    /// case-sensitive CompareTo on Name. There is no final pass.
    /// </summary>
    private static void SyncTokenCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        ExpressionListEditor editor = new ExpressionListEditor();
        editor.Owner = owner;
        global::Resources.ListSynchronizer.Synchronize(current.GetChildQueries(), source.GetChildQueries(), (ChildQuery functions) => functions.Count, (ChildQuery functions, int index) => functions[index], editor.Insert, editor.Move, (ExpressionFunctionItem x, ExpressionFunctionItem y) => x.Name.CompareTo(y.Name), editor.Remove, editor.Replace, delegate(ChildQuery functions) { });
    }

    /// <summary>
    /// Synchronizes the input parameter list in the same way, matching InputParameter2 items by
    /// case-sensitive CompareTo on Name.
    /// </summary>
    private static void SyncServerCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        InputParameterListEditor editor = new InputParameterListEditor();
        editor.Owner = owner;
        global::Resources.ListSynchronizer.Synchronize(current.GetInputParameters(), source.GetInputParameters(), (InputParameterList parameters) => parameters.Count, (InputParameterList parameters, int index) => parameters[index], editor.Insert, editor.Move, (InputParameter2 x, InputParameter2 y) => x.Name.CompareTo(y.Name), editor.Remove, editor.Replace, delegate(InputParameterList parameters) { });
    }

    /// <summary>
    /// Synchronizes the rate tables through a QueueSyncContext editor, matching RateTable items by
    /// case-sensitive CompareTo on Name.
    /// </summary>
    private static void SyncQueueCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        QueueSyncContext editor = new QueueSyncContext();
        editor.Owner = owner;
        global::Resources.ListSynchronizer.Synchronize(current.GetRateTables(), source.GetRateTables(), (global::Engine.RateTableCollection rates) => rates.Count, (global::Engine.RateTableCollection rates, int index) => rates[index], editor.Insert, editor.Move, (RateTable x, RateTable y) => x.Name.CompareTo(y.Name), editor.Remove, editor.Replace, delegate(global::Engine.RateTableCollection rates) { });
    }

    /// <summary>
    /// Synchronizes the neural network list, matching models by the names that GetName() returns.
    /// </summary>
    private static void SyncTransporterCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        NeuralNetworkListEditor editor = new NeuralNetworkListEditor();
        editor.Owner = owner;
        // Ordinal comparison looks only at character codes, with no culture rules, so Net and net
        // differ, and the result does not depend on the current culture.
        global::Resources.ListSynchronizer.Synchronize(current.GetNeuralNetworks(), source.GetNeuralNetworks(), (global::App.Collections.NeuralNetworkModelList networks) => networks.Count, (global::App.Collections.NeuralNetworkModelList networks, int index) => networks[index], editor.Insert, editor.Move, (NeuralNetworkModel x, NeuralNetworkModel y) => string.Compare(x.GetName(), y.GetName(), StringComparison.Ordinal), editor.Remove, editor.Replace, delegate(global::App.Collections.NeuralNetworkModelList networks) { });
    }

    /// <summary>
    /// Synchronizes the token definitions, matched by case-sensitive CompareTo on Name.
    /// </summary>
    private static void SyncVehicleCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        TokenListEditor editor = new TokenListEditor();
        editor.Owner = owner;
        global::Resources.ListSynchronizer.Synchronize(current.GetTokenDefinitions(), source.GetTokenDefinitions(), (global::Parsing.TokenDefinitionCollection tokens) => tokens.Count, (global::Parsing.TokenDefinitionCollection tokens, int index) => tokens[index], editor.Insert, editor.Move, (TokenDefinition x, TokenDefinition y) => x.Name.CompareTo(y.Name), editor.Remove, editor.Replace, delegate(global::Parsing.TokenDefinitionCollection tokens) { });
    }

    /// <summary>
    /// Begins the group of syncs whose editor also gets a ReindexTarget and whose final pass is
    /// editor.Reindex instead of an empty delegate. ReindexTarget is assigned before Synchronize,
    /// because that last step comes from this same editor.
    /// </summary>
    private static void SyncResourceCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        RateListEditor editor = new RateListEditor();
        editor.Owner = owner;
        editor.ReindexTarget = owner;
        // The type arguments Element and BindingList<Element> are written out. Elements are paired
        // by their definition's Name, ignoring case in the current culture.
        global::Resources.ListSynchronizer.Synchronize<Element, BindingList<Element>>(current.Elements3, source.Elements3, (BindingList<Element> list) => list.Count, (BindingList<Element> list, int index) => list[index], editor.Insert, editor.Move, (Element x, Element y) => string.Compare(x.definition.Name, y.definition.Name, StringComparison.CurrentCultureIgnoreCase), editor.Remove, editor.Replace, editor.Reindex);
    }

    /// <summary>
    /// Synchronizes the FacilityNode list from GetProcesses(), pairing nodes by definition name
    /// without regard to case, and ends with the editor's Reindex pass.
    /// </summary>
    private static void SyncCrewCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        CrewSyncContext editor = new CrewSyncContext();
        editor.Owner = owner;
        editor.ReindexTarget = owner;
        global::Resources.ListSynchronizer.Synchronize(current.GetProcesses(), source.GetProcesses(), (IList<FacilityNode> list) => list.Count, (IList<FacilityNode> list, int index) => list[index], editor.Insert, editor.Move, (FacilityNode x, FacilityNode y) => string.Compare(x.definition.Name, y.definition.Name, StringComparison.CurrentCultureIgnoreCase), editor.Remove, editor.Replace, editor.Reindex);
    }

    /// <summary>
    /// Synchronizes the AttachedObjectType list from GetElements() with the same case-insensitive
    /// pairing by definition name and the same Reindex pass.
    /// </summary>
    private static void SyncSchedulerCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        ModelObjectListEditor editor = new ModelObjectListEditor();
        editor.Owner = owner;
        editor.ReindexTarget = owner;
        global::Resources.ListSynchronizer.Synchronize(current.GetElements(), source.GetElements(), (IList<AttachedObjectType> list) => list.Count, (IList<AttachedObjectType> list, int index) => list[index], editor.Insert, editor.Move, (AttachedObjectType x, AttachedObjectType y) => string.Compare(x.definition.Name, y.definition.Name, StringComparison.CurrentCultureIgnoreCase), editor.Remove, editor.Replace, editor.Reindex);
    }

    /// <summary>
    /// Synchronizes the ExternalNode list from GetObjects() with the same case-insensitive pairing
    /// by definition name and the same Reindex pass.
    /// </summary>
    private static void SyncGroupCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        GroupSyncContext editor = new GroupSyncContext();
        editor.Owner = owner;
        editor.ReindexTarget = owner;
        global::Resources.ListSynchronizer.Synchronize(current.GetObjects(), source.GetObjects(), (IList<ExternalNode> list) => list.Count, (IList<ExternalNode> list, int index) => list[index], editor.Insert, editor.Move, (ExternalNode x, ExternalNode y) => string.Compare(x.definition.Name, y.definition.Name, StringComparison.CurrentCultureIgnoreCase), editor.Remove, editor.Replace, editor.Reindex);
    }

    /// <summary>
    /// Synchronizes the ProcessElement list held in Experiments2 with the same case-insensitive
    /// pairing by definition name and the same Reindex pass.
    /// </summary>
    private static void SyncSubmodelCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        ProcessObjectListEditor editor = new ProcessObjectListEditor();
        editor.Owner = owner;
        editor.ReindexTarget = owner;
        global::Resources.ListSynchronizer.Synchronize(current.Experiments2, source.Experiments2, (List<ProcessElement> list) => list.Count, (List<ProcessElement> list, int index) => list[index], editor.Insert, editor.Move, (ProcessElement x, ProcessElement y) => string.Compare(x.definition.Name, y.definition.Name, StringComparison.CurrentCultureIgnoreCase), editor.Remove, editor.Replace, editor.Reindex);
    }

    /// <summary>
    /// Here the insert, move, remove and replace steps are lambdas that write straight into
    /// owner.GetUserFunctionTables(). Counting, indexing, name comparison and the empty final pass
    /// come from DelegateCache.Instance.
    /// </summary>
    private static void SyncConnectorCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        global::Resources.ListSynchronizer.Synchronize(current.GetUserFunctionTables(), source.GetUserFunctionTables(), DelegateCache.Instance.CountItems, DelegateCache.Instance.ItemAt, delegate(int index, UserFunctionTable item)
        {
            owner.GetUserFunctionTables().Insert(index, item);
        }, delegate(int from, int to)
        {
            // A move is a removal followed by an insertion, so `to` counts positions after the
            // item has been taken out. For example, with [A,B,C] and a move from 0 to 2,
            // RemoveAt(0) leaves [B,C], and Insert(2, A) gives [B,C,A].
            UserFunctionTable item = owner.GetUserFunctionTables()[from];
            owner.GetUserFunctionTables().RemoveAt(from);
            owner.GetUserFunctionTables().Insert(to, item);
        }, DelegateCache.Instance.CompareItemNames, delegate(int index)
        {
            owner.GetUserFunctionTables().RemoveAt(index);
        }, delegate(UserFunctionTable item, int index)
        {
            // ReplaceAt puts the source item at the same position, so the list keeps its length
            // and order.
            owner.GetUserFunctionTables().ReplaceAt(index, item);
        }, DelegateCache.Instance.DoNothingWithItems);
    }

    /// <summary>
    /// Synchronizes the owner's tables with the same inline pattern. Unlike the other inline syncs,
    /// its final pass is DelegateCache.Instance.ReinitializeNodes rather than an empty delegate.
    /// </summary>
    private static void SyncFlowCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        global::Resources.ListSynchronizer.Synchronize(current.GetTables(), source.GetTables(), DelegateCache.Instance.CountNodes, DelegateCache.Instance.NodeAt, delegate(int index, Table2 item)
        {
            owner.GetTables().Insert(index, item);
        }, delegate(int from, int to)
        {
            // The same remove-then-insert move as for user function tables: `to` is an index in
            // the list after the item at `from` has been removed.
            Table2 item = owner.GetTables()[from];
            owner.GetTables().RemoveAt(from);
            owner.GetTables().Insert(to, item);
        }, DelegateCache.Instance.CompareNodeNames, delegate(int index)
        {
            owner.GetTables().RemoveAt(index);
        }, delegate(Table2 item, int index)
        {
            owner.GetTables().ReplaceAt(index, item);
        }, DelegateCache.Instance.ReinitializeNodes);
    }

    /// <summary>
    /// Synchronizes the changeover matrices with the same inline edits against
    /// owner.GetChangeoverMatrices() and an empty final pass.
    /// </summary>
    private static void SyncStationCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        global::Resources.ListSynchronizer.Synchronize(current.GetChangeoverMatrices(), source.GetChangeoverMatrices(), DelegateCache.Instance.CountLinks, DelegateCache.Instance.LinkAt, delegate(int index, ChangeoverMatrix2 item)
        {
            owner.GetChangeoverMatrices().Insert(index, item);
        }, delegate(int from, int to)
        {
            ChangeoverMatrix2 item = owner.GetChangeoverMatrices()[from];
            owner.GetChangeoverMatrices().RemoveAt(from);
            owner.GetChangeoverMatrices().Insert(to, item);
        }, DelegateCache.Instance.CompareLinkNames, delegate(int index)
        {
            owner.GetChangeoverMatrices().RemoveAt(index);
        }, delegate(ChangeoverMatrix2 item, int index)
        {
            owner.GetChangeoverMatrices().ReplaceAt(index, item);
        }, DelegateCache.Instance.DoNothingWithLinks);
    }

    /// <summary>
    /// Synchronizes the day patterns under GetEnvironment(). Each inline edit calls
    /// owner.GetEnvironment().GetDayPatterns() again instead of caching the list.
    /// </summary>
    private static void SyncProcessCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        global::Resources.ListSynchronizer.Synchronize(current.GetEnvironment().GetDayPatterns(), source.GetEnvironment().GetDayPatterns(), DelegateCache.Instance.CountDayPatterns, DelegateCache.Instance.DayPatternAt, delegate(int index, DayPattern2 item)
        {
            owner.GetEnvironment().GetDayPatterns().Insert(index, item);
        }, delegate(int from, int to)
        {
            DayPattern2 item = owner.GetEnvironment().GetDayPatterns()[from];
            owner.GetEnvironment().GetDayPatterns().RemoveAt(from);
            owner.GetEnvironment().GetDayPatterns().Insert(to, item);
        }, DelegateCache.Instance.CompareDayPatternNames, delegate(int index)
        {
            owner.GetEnvironment().GetDayPatterns().RemoveAt(index);
        }, delegate(DayPattern2 item, int index)
        {
            owner.GetEnvironment().GetDayPatterns().ReplaceAt(index, item);
        }, DelegateCache.Instance.DoNothingWithDayPatterns);
    }

    /// <summary>
    /// Synchronizes the work schedules held under the environment, using the same inline insert,
    /// move, remove and replace edits and an empty final pass.
    /// </summary>
    private static void SyncRouteCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        global::Resources.ListSynchronizer.Synchronize(current.GetEnvironment().GetWorkSchedules(), source.GetEnvironment().GetWorkSchedules(), DelegateCache.Instance.CountWorkSchedules, DelegateCache.Instance.WorkScheduleAt, delegate(int index, WorkSchedule item)
        {
            owner.GetEnvironment().GetWorkSchedules().Insert(index, item);
        }, delegate(int from, int to)
        {
            WorkSchedule item = owner.GetEnvironment().GetWorkSchedules()[from];
            owner.GetEnvironment().GetWorkSchedules().RemoveAt(from);
            owner.GetEnvironment().GetWorkSchedules().Insert(to, item);
        }, DelegateCache.Instance.CompareWorkScheduleNames, delegate(int index)
        {
            owner.GetEnvironment().GetWorkSchedules().RemoveAt(index);
        }, delegate(WorkSchedule item, int index)
        {
            owner.GetEnvironment().GetWorkSchedules().ReplaceAt(index, item);
        }, DelegateCache.Instance.DoNothingWithWorkSchedules);
    }

    /// <summary>
    /// Synchronizes the table schedules held under the environment, in the same way as the day
    /// patterns and work schedules.
    /// </summary>
    private static void SyncSensorCollection(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        global::Resources.ListSynchronizer.Synchronize(current.GetEnvironment().GetTableSchedules(), source.GetEnvironment().GetTableSchedules(), DelegateCache.Instance.CountTableSchedules, DelegateCache.Instance.TableScheduleAt, delegate(int index, TableSchedule item)
        {
            owner.GetEnvironment().GetTableSchedules().Insert(index, item);
        }, delegate(int from, int to)
        {
            TableSchedule item = owner.GetEnvironment().GetTableSchedules()[from];
            owner.GetEnvironment().GetTableSchedules().RemoveAt(from);
            owner.GetEnvironment().GetTableSchedules().Insert(to, item);
        }, DelegateCache.Instance.CompareTableScheduleNames, delegate(int index)
        {
            owner.GetEnvironment().GetTableSchedules().RemoveAt(index);
        }, delegate(TableSchedule item, int index)
        {
            owner.GetEnvironment().GetTableSchedules().ReplaceAt(index, item);
        }, DelegateCache.Instance.DoNothingWithTableSchedules);
    }

    /// <summary>
    /// Rebinds each scripted step binding in the owner's processes to a ScriptedStep of the same
    /// name from the owner or its ancestors. A binding with no match is replaced by a placeholder
    /// step in the same position.
    /// </summary>
    private static void ResolveUnboundReferences(FacilityModel owner, FacilityModel source, FacilityModel current)
    {
        HashSet<ScriptedStep> available = new HashSet<ScriptedStep>();
        // Walks from the owner up through ParentFacility and stops at a null parent or at a model
        // where IsRootClass() is true; the root's steps are not added. For example, with owner,
        // then parent, then root, only the owner's and the parent's steps are gathered.
        for (FacilityModel model = owner; model != null && !model.IsRootClass(); model = model.ParentFacility)
        {
            foreach (ScriptedStep item in model.Eu())
            {
                // The set keeps a step only once when it is gathered again from another level.
                available.Add(item);
            }
        }
        List<StepBase> unresolved = new List<StepBase>();
        foreach (ProcessElement process in owner.Experiments2)
        {
            // The list is reused for each process, so it is cleared first to hold only that
            // process's unmatched bindings.
            unresolved.Clear();
            foreach (StepBase step in process.Steps())
            {
                if (step is ScriptedStepBinding binding)
                {
                    // The cast requires a binding's definition to be a ScriptedStep; any other
                    // type throws InvalidCastException.
                    ScriptedStep definition = (ScriptedStep)step.definition;
                    // The name test is exact and case-sensitive. A HashSet has no fixed
                    // enumeration order, so when two gathered steps share a name, which one is
                    // chosen does not depend on hierarchy level.
                    ScriptedStep match = available.FirstOrDefault((ScriptedStep candidate) => candidate.Name == definition.Name);
                    if (match != null)
                    {
                        binding.SetDefinition(match);
                    }
                    else
                    {
                        unresolved.Add(step);
                    }
                }
            }
            // Replacements are made only after the scan, so the step sequence of the process is
            // not altered while Steps() is being enumerated.
            foreach (StepBase step in unresolved)
            {
                // A new placeholder definition is loaded from owner.HXo for each unmatched step,
                // so placeholders are not shared.
                PlaceholderStepDefinition placeholder = TypedStep<PlaceholderStepDefinition>.LoadSteps(owner.HXo);
                // The placeholder keeps the old step's InstanceName, is inserted before the old
                // step, and then the old step is removed. As a result it takes the old step's
                // position in the process.
                StepBase replacement = process.AddStep(placeholder, step.InstanceName);
                process.InsertStepBefore(replacement, step);
                process.RemoveStep(step, false);
            }
        }
    }

    public void SubscribeChild(FacilityModel model)
    {
        // Passes this model and the child to ReparentFacility.
        ReparentFacility(this, model);
    }

    /// <summary>
    /// Method forms of subscribing to and unsubscribing from Changed.
    /// </summary>
    public void AddChangedHandler(EventHandler<StateChangedArgs> handler) => Changed += handler;

    public void RemoveChangedHandler(EventHandler<StateChangedArgs> handler) => Changed -= handler;

    /// <summary>
    /// Stores its handlers in the ObjectRemoved field, so subscribing to Changed is what
    /// OnStateChanged later invokes.
    /// </summary>
    public event EventHandler<StateChangedArgs> Changed
    {
        add
        {
            EventHandler<StateChangedArgs> eventHandler = ObjectRemoved;
            EventHandler<StateChangedArgs> previous;
            // Lock-free add: combine with the snapshot, then publish only if the field still holds
            // that snapshot. If another thread changed the field in between, CompareExchange
            // returns that newer value, the test fails, and the loop retries with it. No handler
            // is lost.
            do
            {
                previous = eventHandler;
                EventHandler<StateChangedArgs> combined = (EventHandler<StateChangedArgs>)Delegate.Combine(previous, value);
                eventHandler = Interlocked.CompareExchange(ref ObjectRemoved, combined, previous);
            }
            while ((object)eventHandler != previous);
        }
        remove
        {
            // Lock-free remove with the same retry loop. Delegate.Remove returns the list
            // unchanged when the handler is not in it, and returns null when the last handler is
            // removed.
            EventHandler<StateChangedArgs> eventHandler = ObjectRemoved;
            EventHandler<StateChangedArgs> previous;
            do
            {
                previous = eventHandler;
                EventHandler<StateChangedArgs> remaining = (EventHandler<StateChangedArgs>)Delegate.Remove(previous, value);
                eventHandler = Interlocked.CompareExchange(ref ObjectRemoved, remaining, previous);
            }
            while ((object)eventHandler != previous);
        }
    }

    /// <summary>
    /// Raises Changed with this model as sender and the two given facilities in the arguments. It
    /// does nothing when there are no handlers.
    /// </summary>
    private void OnStateChanged(FacilityModel facility, FacilityModel other)
    {
        if (ObjectRemoved != null)
        {
            ObjectRemoved(this, new StateChangedArgs(facility, other));
        }
    }

    /// <summary>
    /// Builds an InitialValueSnapshot of the values to keep for an element. It holds property
    /// defaults, instance values that differ from defaults, and per-node value sets. It returns the
    /// snapshot typed as object.
    /// </summary>
    public object CaptureInitialValues(AttachedObjectType element)
    {
        // The whole capture runs inside the scope returned by ReadOnlyGuard.b(), which is disposed
        // on return or on an exception.
        using (UpdateLock.UpdateScope scope = ReadOnlyGuard.b())
        {
            InitialValueSnapshot snapshot = new InitialValueSnapshot();
            // Model is null when the element's definition is not a FacilityModel.
            snapshot.Model = element.definition as FacilityModel;
            PropertyDefinitionSet definitions = Bw();
            foreach (PropertyInstance item in element.propertyGroup.BY())
            {
                PendingOperation initialValues = new PendingOperation();
                // Properties that yield no initial values from the fbj source are skipped
                // entirely.
                item.LoadInitialPropertyValue(initialValues, string.Empty, PropertyInstance.InitialValueSource.fbj);
                if (initialValues.Count <= 0)
                {
                    continue;
                }
                // The PropertyDefinition is looked up in Bw()'s set by the dup key of the
                // instance's Bv().
                PropertyDefinition propertyDefinition = definitions[item.Bv().dup];
                // defaultValues is used only for comparisons. A second, separate defaults object,
                // initialDefaults, is built below and is what A receives and the snapshot stores.
                PendingOperation defaultValues = new PendingOperation();
                item.GetDefaultInitialPropertyValue(defaultValues);
                string path = item.HXJ;
                // The property is skipped when LoadDefaultValueFrom returns null. Otherwise the
                // definition and its default value are recorded.
                if (!(propertyDefinition.LoadDefaultValueFrom(item, definitions) is object value))
                {
                    continue;
                }
                snapshot.DefaultValues.Add(Tuple.Create(propertyDefinition, value));
                PendingOperation initialDefaults = new PendingOperation();
                item.GetDefaultInitialPropertyValue(initialDefaults);
                // Each ObjectInstance from BX() is checked against the defaults, and the same is
                // done for the instances of every sub-facility.
                foreach (ObjectInstance instance in BX())
                {
                    CaptureElementValue(instance, propertyDefinition, defaultValues, initialDefaults, snapshot);
                }
                foreach (FacilityModel subFacility in EnumerateSubFacilities())
                {
                    RepeatingPropertyDefinition repeating;
                    // For a repeating property, the sub-facility's rows are collected under path.
                    // Only if they differ from defaultValues is the default loaded again from item
                    // into that sub-facility's set.
                    if ((repeating = propertyDefinition as RepeatingPropertyDefinition) != null)
                    {
                        PendingOperation rows = new PendingOperation();
                        repeating.AppendRowsTo(subFacility.Bw(), rows, path);
                        if (!rows.HasSameValues(defaultValues))
                        {
                            repeating.LoadDefaultValueFrom(item, subFacility.Bw());
                        }
                    }
                    foreach (ObjectInstance instance in subFacility.BX())
                    {
                        CaptureElementValue(instance, propertyDefinition, defaultValues, initialDefaults, snapshot);
                    }
                }
            }
            // index walks element.Gqx and GetObjects() in step. GetObjects() must hold at least as
            // many entries, in matching order, or the indexer throws.
            int index = 0;
            foreach (FacilityNode node in element.Gqx)
            {
                ExternalNode externalNode = GetObjects()[index];
                PendingOperation currentValues = GetInitialValues(externalNode, true);
                // The values are copied to an array before ClearValues, because clearing empties
                // the same object that is refilled below. The array keeps the original values for
                // the merge and for the snapshot.
                NameValueProperty[] originalValues = currentValues.GetValues().ToArray();
                currentValues.ClearValues();
                PendingOperation nodeDefaults = new PendingOperation();
                foreach (PropertyInstance property in node.propertyGroup.BY())
                {
                    property.GetDefaultInitialPropertyValue(nodeDefaults, string.Empty);
                }
                // Node defaults come from every property's default initial value, overlaid with
                // the node's original values.
                nodeDefaults.MergeValues(originalValues);
                Dictionary<PropertyDefinition, PendingOperation> nodeValues = new Dictionary<PropertyDefinition, PendingOperation>();
                foreach (PropertyInstance property in node.propertyGroup.BY())
                {
                    PendingOperation values = new PendingOperation();
                    // Each property's fbK values are kept by definition for later lookup. Its fbj
                    // values are then added into currentValues, which was cleared above.
                    property.LoadInitialPropertyValue(values, string.Empty, PropertyInstance.InitialValueSource.fbK);
                    nodeValues[property.Bv()] = values;
                    property.LoadInitialPropertyValue(currentValues, string.Empty, PropertyInstance.InitialValueSource.fbj);
                }
                foreach (ObjectInstance instance in BX())
                {
                    // Instances without a Parent are skipped.
                    if (instance.Parent == null)
                    {
                        continue;
                    }
                    // The instance must be an AttachedObjectType, because its Gqx is read at the
                    // same index as the element's node.
                    FacilityNode instanceNode = (instance as AttachedObjectType).Gqx[index];
                    foreach (PropertyInstance property in instanceNode.propertyGroup.BY())
                    {
                        PendingOperation values = new PendingOperation();
                        property.LoadInitialPropertyValue(values, string.Empty, PropertyInstance.InitialValueSource.fbK);
                        bool changed = false;
                        // When currentValues has nothing belonging to this property, the branches
                        // below always end with changed equal to !matchesDefaults. The first
                        // comparison is overridden in both mixed cases.
                        if (currentValues.GetValues().FirstOrDefault((NameValueProperty o) => o.BelongsTo(property)) == null)
                        {
                            changed = property.b(instanceNode.propertyGroup.dvo) == property.HXJ;
                            bool matchesDefaults = values.HasSameValues(nodeDefaults);
                            if (matchesDefaults && changed)
                            {
                                changed = false;
                            }
                            else if (!matchesDefaults && !changed)
                            {
                                changed = true;
                            }
                        }
                        if (!changed)
                        {
                            // Otherwise a value still counts as changed when it equals the current
                            // values and differs from the node defaults.
                            bool matchesCurrent = values.HasSameValues(currentValues);
                            bool differsFromDefaults = !values.HasSameValues(nodeDefaults);
                            if (matchesCurrent && differsFromDefaults)
                            {
                                changed = true;
                            }
                        }
                        // A changed value is recorded only if the element's node had values for
                        // the same definition. A is applied to those node values to get the
                        // restored object.
                        if (changed && nodeValues.TryGetValue(property.Bv(), out var nodeValue))
                        {
                            object restored = property.A(nodeValue);
                            // The explicit type arguments make the key a Tuple<PropertyDefinition,
                            // ObjectInstance>, the same type CaptureElementValue builds, rather
                            // than one typed by FacilityNode.
                            snapshot.InstanceValues[Tuple.Create<PropertyDefinition, ObjectInstance>(property.Bv(), instanceNode)] = Tuple.Create(values, nodeValue, restored);
                        }
                    }
                }
                // For each external node, the snapshot stores the values before clearing and the
                // values as reloaded.
                snapshot.NodeValues[externalNode] = Tuple.Create(originalValues, currentValues.GetValues().ToArray());
                index++;
            }
            // When the secondary context is an IDefaultsLoader, the defaults it rebuilds from the
            // element, with null as the second argument, are added to the snapshot.
            if (GetSecondaryContext() is IDefaultsLoader loader)
            {
                snapshot.SetDefaults(loader.UpdateDefaultsFromInstance(element, null));
            }
            return snapshot;
        }
    }

    /// <summary>
    /// Records an instance's value for one property definition when its fbK values differ from
    /// defaultValues. The stored tuple is the current values, the defaults, and what A returns for
    /// the defaults.
    /// </summary>
    private void CaptureElementValue(ObjectInstance instance, PropertyDefinition propertyDefinition, PendingOperation defaultValues, PendingOperation initialDefaults, InitialValueSnapshot snapshot)
    {
        // The instance must have a property for the definition's dup key in its property group.
        PropertyInstance property = instance.propertyGroup[propertyDefinition.dup];
        PendingOperation values = new PendingOperation();
        property.LoadInitialPropertyValue(values, string.Empty, PropertyInstance.InitialValueSource.fbK);
        if (!values.HasSameValues(defaultValues))
        {
            object restored = property.A(initialDefaults);
            // The key is the definition and the instance. A later capture for the same pair
            // overwrites an earlier one, for example when the same instance is reached again
            // through a sub-facility.
            snapshot.InstanceValues[Tuple.Create(propertyDefinition, instance)] = Tuple.Create(values, initialDefaults, restored);
        }
    }
}
