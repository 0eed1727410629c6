/*
 * Walks a facility model's contents to reach its searchable items, its object instances and the
 * listeners that must hear about changes to it. ProcessListeners is the main entry for listener
 * notices: it returns at once when the ExecutionGate test holds, and otherwise runs
 * CollectListeners for this model, then the runtime's experiment and breakpoint listeners, then
 * CollectListeners for each child model. A recursive call made while the gate test holds sets
 * pendingRefresh, and RefreshIfPending passes that flag to ApplyUpdate after a refresh and then
 * clears it. Listener sources can also register delegates that receive each action. The same
 * partial class keeps versioned change texts and string replacements stamped with GetUpdateCount,
 * a keyed cache and several paired event add and remove methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using AddInRegistry;
using App.Bindings;
using App.Containers;
using App.Elements;
using App.Experimentation;
using App.Expressions2;
using App.FunctionBases;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using App.ResourceLocations;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Csv;
using Parsing;
using PropertyGrid;
using ValueProviders;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace App.Facility
{
  internal partial class FacilityModel : ElementDefinitionBase, IModel, IElementObjects, INamedDorvetecCollection<IElementObject>, IDorvetecCollection<IElementObject>, IEnumerable<IElementObject>,
      IEnumerable, IMutableDorvetecCollection<IElementObject>, IFacility, IIntelligentObjects, INamedDorvetecCollection<IIntelligentObject>,
      IDorvetecCollection<IIntelligentObject>, IEnumerable<IIntelligentObject>, IExperiments, INamedDorvetecCollection<IExperiment>, IDorvetecCollection<IExperiment>,
      IEnumerable<IExperiment>, INamedMutableDorvetecCollection<IExperiment>, IMutableDorvetecCollection<IExperiment>, IRunSetup, GalteZa.Extensions.IGenericQuery
  {
    /// <summary>
    /// Object instances come first, passed through ElementVisitor because that walk hands out
    /// ObjectInstance values. The model's own property, state and event definitions follow, and
    /// then the item groups returned by the model's getters.
    /// </summary>
    internal void ForEachObject(Action<ISearchable> action)
    {
      // The visitor holds the searchable action so that its Visit method can forward each instance
      // to it.
      ElementVisitor visitor = new ElementVisitor();
      visitor.Visitor = action;
      ForEachObject(new Action<ObjectInstance>(visitor.Visit));
      foreach (PropertyDefinition definition in PropertyDefinitions)
      {
        action((ISearchable)definition);
      }
      foreach (StateVariable2 definition in StateDefinitions)
      {
        action((ISearchable)definition);
      }

      foreach (EventDefinition definition in EventDefinitions)
      {
        action((ISearchable)definition);
      }

      foreach (TokenDefinition token in GetTokenDefinitions())
      {
        action((ISearchable)token);
      }

      foreach (Table2 table in GetTables())
      {
        action((ISearchable)table);
      }

      foreach (RateTable rateTable in GetRateTables())
      {
        action((ISearchable)rateTable);
      }

      foreach (NeuralNetworkModel network in GetNeuralNetworks())
      {
        action((ISearchable)network);
      }

      // Day patterns and work schedules are read from GetEnvironment(), not from getters on the
      // model itself.
      foreach (DayPattern2 pattern in GetEnvironment().GetDayPatterns())
      {
        action((ISearchable)pattern);
      }

      foreach (WorkSchedule schedule in GetEnvironment().GetWorkSchedules())
      {
        action((ISearchable)schedule);
      }

      foreach (ChangeoverMatrix2 matrix in GetChangeoverMatrices())
      {
        action((ISearchable)matrix);
      }

      foreach (UserFunctionTable functionTable in GetUserFunctionTables())
      {
        action((ISearchable)functionTable);
      }

      foreach (ExpressionFunctionItem function in GetChildQueries())
      {
        action((ISearchable)function);
      }

      foreach (InputParameter2 parameter in GetInputParameters())
      {
        action((ISearchable)parameter);
      }
    }

    /// <summary>
    /// Reaches every definition row: instance rows through ConditionalVisitor, then the rows of
    /// each table. When repeatCondition is null, each row is passed once. For example, if the
    /// condition is true for a table of three rows, rowAction runs six times, twice per row in
    /// turn.
    /// </summary>
    private void ForEachDefinition(Action<TableRow> rowAction, Func<PropertyDefinitionSet, bool> repeatCondition = null)
    {
      // The visitor carries both the row action and the condition, so instance rows follow the
      // same repeat rule as table rows.
      ConditionalVisitor visitor = new ConditionalVisitor();
      visitor.Visitor = rowAction;
      visitor.Condition = repeatCondition;
      ForEachObject(new Action<ObjectInstance>(visitor.Visit));
      foreach (Table2 table in GetTables())
      {
        // The C() result is disposed when the row loop ends, including when rowAction throws.
        using (table.GetNameStore().C())
        {
          // The condition is tested once per table, against that table's property columns, and not
          // once per row.
          bool repeat = repeatCondition?.Invoke(table.GetScopeContext().GetPropertyColumns()) ?? false;
          foreach (TableRow row in table.GetNameStore().d())
          {
            rowAction(row);
            if (repeat)
            {
              rowAction(row);
            }
          }
        }
      }
    }

    /// <summary>
    /// Order of the walk: each process followed by its steps, attached object types, Elements3,
    /// connectors, nodes, lists, then runtime instances and the parent element last.
    /// </summary>
    private void ForEachObject(Action<ObjectInstance> action)
    {
      foreach (ProcessElement process in Experiments2)
      {
        action(process);
        foreach (StepBase step in process.Steps())
        {
          action(step);
        }
      }

      foreach (AttachedObjectType element in Elements2)
      {
        action(element);
      }

      foreach (Element element in Elements3)
      {
        action(element);
      }

      foreach (FacilityNode node in Connectors)
      {
        action(node);
      }

      foreach (ExternalNode node in Nodes)
      {
        action(node);
      }

      foreach (ListDefinition list in GetLists())
      {
        action(list);
      }

      // Runtime instances are visited only while a Runtime exists. Outside a run, only the model's
      // design objects are reached.
      if (Runtime != null)
      {
        foreach (Experiment2 experiment in Runtime.GetExperiments())
        {
          foreach (ObjectInstance instance in experiment.BX())
          {
            action(instance);
          }
        }
      }

      // The parent element is passed only when one is set, and it comes after every other object.
      if (ParentElement != null)
      {
        action(ParentElement);
      }
    }

    /// <summary>
    /// Runs RunRefresh first. The pendingRefresh flag is read for ApplyUpdate before it is reset,
    /// so swapping the last two lines would always pass false.
    /// </summary>
    private void RefreshIfPending()
    {
      RunRefresh();
      ApplyUpdate(pendingRefresh);
      pendingRefresh = false;
    }

    /// <summary>
    /// Returns true at the first property that is an ObjectReferenceProperty with initial values.
    /// An empty set returns false. RunRefresh uses it as the repeat condition.
    /// </summary>
    private static bool ContainsActiveItem(PropertyDefinitionSet definitions)
    {
      // The using block disposes the enumerator even when the method returns early from inside the
      // loop.
      using (List<PropertyDefinition>.Enumerator enumerator = definitions.a())
      {
        while (enumerator.MoveNext())
        {
          if (enumerator.Current is ObjectReferenceProperty reference && reference.HasInitialValues())
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Refreshes only this model's own listeners (OwnedOnly, no recursion). Because recurse is
    /// false, a call made while the gate test holds is dropped and does not set pendingRefresh.
    /// </summary>
    internal void RunRefresh()
    {
      // The null-conditional calls give null when there is no Runtime or no validation errors
      // object, and using on null wraps nothing, so both scopes are optional.
      using (Runtime?.GetValidationErrors()?.c())
      {
        using (Runtime?.GetValidationErrors()?.b())
        {
          // The refresh delegate is built on the first call and stored in
          // DelegateCache.refreshAction, and later calls reuse it.
          ProcessListeners(DelegateCache.refreshAction ?? (DelegateCache.refreshAction = new Action<IParentObjectListener>(DelegateCache.Instance.RefreshIndirect)), ListenerScope.OwnedOnly, false, null, ContainsActiveItem, ListenerFilter.IncludeOwn);
        }
      }
      return;
    }

    /// <summary>
    /// Gathers the ExecutionGate b() scopes of this model and of each sub-facility into one
    /// DisposableGroup, so the caller holds them all through a single IDisposable.
    /// </summary>
    public IDisposable BeginBatch()
    {
      List<IDisposable> disposables = new List<IDisposable>();
      disposables.Add(ExecutionGate.b());
      foreach (FacilityModel facility in EnumerateSubFacilities())
      {
        disposables.Add(facility.ExecutionGate.b());
      }
      return new DisposableGroup(disposables.ToArray());
    }

    /// <summary>
    /// Reports the same ExecutionGate test that ProcessListeners checks before it does any work.
    /// </summary>
    public bool IsGated()
    {
      return ExecutionGate.A();
    }

    /// <summary>
    /// With the defaults, inherited items are included, child models are visited and the own-object
    /// pass runs.
    /// </summary>
    private void ProcessListeners(Action<IParentObjectListener> action, ListenerScope scope = ListenerScope.IncludingInherited, bool recurse = true, Func<FacilityModel, IDisposable> childScope = null, Func<PropertyDefinitionSet, bool> repeatCondition = null, ListenerFilter filter = ListenerFilter.IncludeOwn)
    {
      // While the gate test holds, nothing is notified. Only a recursive call leaves a trace,
      // setting pendingRefresh so the next RefreshIfPending passes true to ApplyUpdate.
      if (ExecutionGate.A())
      {
        if (recurse)
        {
          pendingRefresh = true;
        }
        return;
      }
      // This model's own listeners are reached before any runtime or child listener.
      CollectListeners(action, scope, repeatCondition, filter);
      // Experiment and breakpoint listeners are reached only during a run, and null breakpoint
      // rows are skipped.
      if (Runtime != null)
      {
        foreach (Experiment2 experiment in Runtime.GetExperiments())
        {
          experiment.ForEachListener(action);
        }
        foreach (Breakpoint breakpoint in Runtime.GetBindingItems())
        {
          foreach (IParentObjectListener listener in breakpoint.GetPropertyRows())
          {
            if (listener != null)
            {
              action(listener);
            }
          }
        }
      }
      // Children go through CollectListeners, not ProcessListeners. Their own gate is not tested,
      // their runtime listeners are not visited, and they get a null repeatCondition, so row
      // doubling applies only to this model's tables.
      if (recurse)
      {
        foreach (FacilityModel child in EnumerateChildModels())
        {
          // When childScope is null, using on null wraps nothing. Otherwise each child's scope is
          // disposed right after that child is visited.
          using (childScope != null ? childScope(child) : null)
          {
            child.CollectListeners(action, scope, null, filter);
          }
        }
      }
    }

    /// <summary>
    /// Depth first: each listener is given the action before its own nested listeners, and nesting
    /// continues for as long as a listener is also an IListenerSource. A null source ends the walk.
    /// </summary>
    private static void NotifyNested(IListenerSource source, Action<IParentObjectListener> action)
    {
      if (source != null)
      {
        foreach (IParentObjectListener listener in source.Listeners)
        {
          action(listener);
          NotifyNested(listener as IListenerSource, action);
        }
      }
    }

    /// <summary>
    /// Tables and their scope contexts are passed without any ownership test. Most later groups are
    /// passed only when scope is IncludingInherited or the item IsOwnedBy this model.
    /// Listener-producing members that return null are skipped.
    /// </summary>
    private void CollectListeners(Action<IParentObjectListener> action, ListenerScope scope = ListenerScope.IncludingInherited, Func<PropertyDefinitionSet, bool> repeatCondition = null, ListenerFilter filter = ListenerFilter.IncludeOwn)
    {
      // The dispatcher carries the action, scope and owning model into its Dispatch overloads,
      // which receive rows, state variables, property definitions and bags.
      EventDispatcher dispatcher = new EventDispatcher();
      dispatcher.Handler = action;
      dispatcher.Mode = scope;
      dispatcher.Owner = this;
      // ExcludeOwn skips only this first pass. Every later group runs whatever the filter is.
      if (filter != ListenerFilter.ExcludeOwn)
      {
        ForEachObject(dispatcher.Handler);
      }
      foreach (Table2 table in GetTables())
      {
        action(table);
        action(table.GetScopeContext());
      }
      dispatcher.ValueHandler = new Action<PropertyInstance>(dispatcher.Dispatch);
      // repeatCondition is passed through, so rows of tables that satisfy it are dispatched twice.
      ForEachDefinition(new Action<TableRow>(dispatcher.Dispatch), repeatCondition);
      // Under OwnedOnly, the subscriptions of steps in inherited processes are left out.
      foreach (ProcessElement process in Experiments2)
      {
        if (scope == ListenerScope.IncludingInherited || process.IsOwnedBy(this))
        {
          foreach (StepBase step in process.Steps())
          {
            // Steps without an expression subscription return null here, and those are skipped.
            IParentObjectListener listener = step.CreateExpressionSubscription();
            if (listener != null)
            {
              action(listener);
            }
          }
        }
      }
      foreach (ChangeoverMatrix2 matrix in GetChangeoverMatrices())
      {
        if (scope == ListenerScope.IncludingInherited || matrix.IsOwnedBy(this))
        {
          action(matrix);
        }
      }
      foreach (StateVariable2 state in GetStates())
      {
        if (scope == ListenerScope.IncludingInherited || state.IsOwnedBy(this))
        {
          action(state);
        }
      }
      foreach (Table2 table in GetTables())
      {
        if (scope == ListenerScope.IncludingInherited || table.IsOwnedBy(this))
        {
          // The UpdateHandler delegate is created on the first owned table and reused by later
          // tables in this call.
          table.GetScopeContext().A(dispatcher.UpdateHandler ?? (dispatcher.UpdateHandler = new Action<StateVariable2>(dispatcher.Dispatch)));
        }
      }
      foreach (WorkSchedule schedule in GetEnvironment().GetWorkSchedules())
      {
        if (scope == ListenerScope.IncludingInherited || schedule.IsOwnedBy(this))
        {
          action(schedule);
          // Ownership is tested at both levels: a work period exception counts only if its
          // schedule passed too.
          foreach (WorkPeriodException exception in schedule.WorkPeriodExceptions)
          {
            if (scope == ListenerScope.IncludingInherited || exception.IsOwnedBy(this))
            {
              foreach (IParentObjectListener listener in exception.EnumerateBindings())
              {
                if (listener != null)
                {
                  action(listener);
                }
              }
            }
          }
        }
      }
      // Each table schedule is passed itself and then its nested listeners, depth first.
      foreach (TableSchedule tableSchedule in GetEnvironment().GetTableSchedules())
      {
        if (scope == ListenerScope.IncludingInherited || tableSchedule.IsOwnedBy(this))
        {
          action(tableSchedule);
          NotifyNested(tableSchedule, action);
        }
      }
      // The day pattern itself is never passed to the action, only listeners from its work
      // periods, and each period must pass the ownership test as well.
      foreach (DayPattern2 pattern in GetEnvironment().GetDayPatterns())
      {
        if (scope == ListenerScope.IncludingInherited || pattern.IsOwnedBy(this))
        {
          foreach (WorkPeriod period in pattern.WorkPeriods)
          {
            if (scope == ListenerScope.IncludingInherited || period.IsOwnedBy(this))
            {
              foreach (IParentObjectListener listener in period.GetParentObjectListeners())
              {
                if (listener != null)
                {
                  action(listener);
                }
              }
            }
          }
        }
      }
      foreach (ResourceUsageLogExpression expression in GetResourceLogExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (ResourceStateLogExpression expression in GetResourceStateExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (CapacityLogExpression expression in GetCapacityLogExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (TaskLogExpression expression in GetTaskLogExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (ProcessCollection expression in GetTaskStateLogExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (InfoLogExpression expression in GetInfoLogExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (ConstraintLogExpression expression in GetConstraintExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (TransporterUsageLogExpression expression in GetTransporterUsageLogExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (MaterialUsageExpression expression in GetMaterialUsageLogExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (InventoryReviewExpression expression in GetInventoryReviewExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (StateObservationLogExpression expression in GetStateObservationLogExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (TallyObservationLogExpression expression in GetTallyObservationLogExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (PeriodicOutputStatisticLogExpression expression in GetPeriodicOutputStatisticLogExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (PeriodicStateLogExpression expression in GetPeriodicStateLogExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (PeriodicTallyLogExpression expression in GetPeriodicTallyLogExpressions())
      {
        if (scope == ListenerScope.IncludingInherited || expression.IsOwnedBy(this))
        {
          action(expression);
        }
      }
      foreach (ExpressionFunctionItem function in GetChildQueries())
      {
        if (scope == ListenerScope.IncludingInherited || function.IsOwnedBy(this))
        {
          IParentObjectListener listener = function.CreateEditor();
          if (listener != null)
          {
            action(listener);
          }
        }
      }
      // For expression functions and input parameters, the listener is a member of the item, not
      // the item itself, and null members are skipped.
      foreach (InputParameter2 parameter in GetInputParameters())
      {
        if (scope == ListenerScope.IncludingInherited || parameter.IsOwnedBy(this))
        {
          IParentObjectListener listener = parameter.ChildObjectChangeListener;
          if (listener != null)
          {
            action(listener);
          }
        }
      }
      Bw().A(new Action<PropertyDefinition>(dispatcher.Dispatch));
      Bw().Bags.ForEach(new Action<BagNode>(dispatcher.Dispatch));
      // Each of the three contexts is passed only if it implements IParentObjectListener. A null
      // context fails the type test and is skipped.
      if (GetPrimaryContext() is IParentObjectListener primaryListener)
      {
        action(primaryListener);
      }
      if (GetSecondaryContext() is IParentObjectListener secondaryListener)
      {
        action(secondaryListener);
      }
      if (GetTertiaryContext() is IParentObjectListener tertiaryListener)
      {
        action(tertiaryListener);
      }

      // Registered listener sources get the action again here, after every built-in group, and
      // this call does not depend on filter.
      ForEachObject(action);
    }

    /// <summary>
    /// Adds the handler to the multicast listenerHandlers. Adding the same delegate twice makes it
    /// run twice for each action.
    /// </summary>
    public void ForEachObject(Action<Action<IParentObjectListener>> handler)
    {
      listenerHandlers += handler;
    }

    public void AttachListenerSource(Action<Action<IParentObjectListener>> handler) => ForEachObject(handler);

    /// <summary>
    /// Standard delegate removal: one matching registration is removed, and removing a handler that
    /// was never added changes nothing.
    /// </summary>
    public void DetachListenerSource(Action<Action<IParentObjectListener>> handler)
    {
      listenerHandlers -= handler;
    }

    /// <summary>
    /// Hands the action to each registered source. With none registered, listenerHandlers is null
    /// and nothing runs.
    /// </summary>
    private void ForEachObject(Action<IParentObjectListener> action)
    {
      listenerHandlers?.Invoke(action);
    }

    /// <summary>
    /// Runs a full recursive pass over inherited scope. If the gate test holds, the notice is not
    /// sent and pendingRefresh is set.
    /// </summary>
    public void AnnounceElement(Element element)
    {
      MemberElementNotifier notifier = new MemberElementNotifier();
      notifier.Element = element;
      ProcessListeners(new Action<IParentObjectListener>(notifier.Notify), ListenerScope.IncludingInherited, true, null, null, ListenerFilter.IncludeOwn);
    }

    public override Type ElementType => null;
    public override Type RunSpaceType => null;

    /// <summary>
    /// Source and target have the same type, so the count and item selectors are reused for both
    /// sides of SynchronizeCollection.
    /// </summary>
    public static void ApplyPipeline<T, TL>(TL source, TL target, CountSelector<TL> countSelector, ItemSelector<T, TL> itemSelector, ItemInserter<T, TL> inserter, ItemRemover<TL> remover, Comparison<T> comparison, ItemTruncator<TL> truncator, ItemMatcher<T, TL> matcher)
    {
      SynchronizeCollection<T, TL, TL>(source, target, countSelector, itemSelector, inserter, remover, comparison, truncator, matcher, countSelector, itemSelector);
    }

    public override ElementDefinitionBase DefaultDefinition => null;

    /// <summary>
    /// Resets every table's run space, then calls NotifyUnitsChanged on each log expression of each
    /// kind. Unlike CollectListeners, no ownership test is applied here.
    /// </summary>
    internal void ReleaseAll()
    {
      foreach (Table2 table in GetTables())
      {
        table.ResetRunSpace();
      }

      // The log expression kinds are the same ones that CollectListeners passes to listeners.
      foreach (ResourceUsageLogExpression expression in GetResourceLogExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (ResourceStateLogExpression expression in GetResourceStateExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (CapacityLogExpression expression in GetCapacityLogExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (TaskLogExpression expression in GetTaskLogExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (ProcessCollection expression in GetTaskStateLogExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (InfoLogExpression expression in GetInfoLogExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (ConstraintLogExpression expression in GetConstraintExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (TransporterUsageLogExpression expression in GetTransporterUsageLogExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (MaterialUsageExpression expression in GetMaterialUsageLogExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (InventoryReviewExpression expression in GetInventoryReviewExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (StateObservationLogExpression expression in GetStateObservationLogExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (TallyObservationLogExpression expression in GetTallyObservationLogExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (PeriodicOutputStatisticLogExpression expression in GetPeriodicOutputStatisticLogExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (PeriodicStateLogExpression expression in GetPeriodicStateLogExpressions())
      {
        expression.NotifyUnitsChanged();
      }

      foreach (PeriodicTallyLogExpression expression in GetPeriodicTallyLogExpressions())
      {
        expression.NotifyUnitsChanged();
      }

    }

    /// <summary>
    /// Does nothing when no bridge is set.
    /// </summary>
    internal void AddMember(ExperimentRunner runner)
    {
      bridge?.OnScheduleChanged(runner);
    }

    /// <summary>
    /// Removing a runner whose model is not a child is allowed. The ChildModels step is skipped,
    /// but the bridge notice and registry removal still run.
    /// </summary>
    internal void RemoveMember(ExperimentRunner runner)
    {
      // The Contains test keeps Remove from running for a model that is not in ChildModels.
      if (ChildModels.Contains(runner.GetFacilityModel()))
      {
        ChildModels.Remove(runner.GetFacilityModel());
      }

      bridge?.OnScheduleRemoved(runner);
      // Runs last, after the child list and bridge already reflect the removal.
      GetDefinitionRegistry().RemoveReference(runner.GetFacilityModel());

    }

    /// <summary>
    /// True as soon as any instance returned by BX() satisfies the ObjectStateMatcher built for the
    /// given model. No instances means false.
    /// </summary>
    public bool ReferencesModel(FacilityModel model)
    {
      ObjectStateMatcher matcher = new ObjectStateMatcher();
      matcher.Model = model;
      return BX().Any(new Func<ObjectInstance, bool>(matcher.Matches));
    }

    /// <summary>A definition is in use while this model holds an instance of it.</summary>
    public bool IsInUse(FacilityModel definition) => definition.ReferencesModel(this);

    /// <summary>
    /// Returns true at the first instance whose Parent relates to the given model as
    /// FacilityRelation.gMZ. A FacilityNode whose HIw is set is skipped.
    /// </summary>
    public bool CanReach(FacilityModel model)
    {
      foreach (ObjectInstance instance in BX())
      {
        // Non-node instances are always tested, and so are nodes whose HIw is null.
        if (!(instance is FacilityNode node) || node.HIw == null)
        {
          if (model.CompareInheritance(instance.Parent) == FacilityRelation.gMZ)
          {
            return true;
          }
        }
      }
      return false;
    }

    public string Name6()
    {
      return definitionPath;
    }

    /// <summary>
    /// Name and description changes both report ChangeKind.glR with false.
    /// </summary>
    public void SetName(string value)
    {
      definitionPath = value;
      ApplyUpdate(ChangeKind.glR, false);
    }

    public string Description()
    {
      return description;
    }

    public void SetDescription(string value)
    {
      description = value;
      ApplyUpdate(ChangeKind.glR, false);
    }

    public void SetDescriptionText(string value) => SetDescription(value);

    public string Localize(string text) => GetNameRegistry().GetDuplicateNameError(text);

    /// <summary>
    /// When RefreshTasks.A() is false, Elements3's current event setting is saved and turned off.
    /// When it is true, the saved value is left alone, so a second call does not overwrite it with
    /// false.
    /// </summary>
    public UpdateLock.UpdateScope BeginSuspendListChanges()
    {
      if (!RefreshTasks.A())
      {
        listChangeRaised = Elements3.RaiseListChangedEvents;
        Elements3.RaiseListChangedEvents = false;
      }
      // The scope from RefreshTasks.b() is returned whichever branch ran.
      return RefreshTasks.b();
    }

    /// <summary>
    /// Restores the event setting saved by BeginSuspendListChanges.
    /// </summary>
    private void EndSuspendListChanges()
    {
      // This is an assignment, not a comparison. The saved value is written back, and
      // ResetBindings runs only when that value is true. For example, if it was saved as true,
      // events come back on and bindings are reset once; if it was false, they stay off with no
      // reset.
      if (Elements3.RaiseListChangedEvents = listChangeRaised)
      {
        Elements3.ResetBindings();
      }
    }

    public UpdateLock.UpdateScope PropertyChangeScope()
    {
      return RefreshStates.b();
    }

    /// <summary>
    /// Returns null and caches nothing unless RefreshStates.A() is true. A null factory or a null
    /// result is not stored, so the factory runs again on the next request for that key.
    /// </summary>
    public object GetOrAddCached(string key, Func<FacilityModel, object> factory)
    {
      if (!RefreshStates.A())
      {
        return null;
      }
      // Each key is built at most once while entries remain; later calls return the stored value.
      if (!properties.TryGetValue(key, out object value))
      {
        value = factory?.Invoke(this);
        if (value != null)
        {
          properties[key] = value;
        }
      }
      return value;
    }

    /// <summary>
    /// Cached values that are IDisposable are disposed before the dictionary is emptied.
    /// </summary>
    private void ClearCache()
    {
      foreach (KeyValuePair<string, object> entry in properties)
      {
        if (entry.Value is IDisposable disposable)
        {
          disposable.Dispose();
        }
      }

      properties.Clear();
    }

    /// <summary>
    /// Null or empty patterns are ignored. Each record is stamped with the current update count so
    /// FindRecords can select it by version.
    /// </summary>
    public void AddRecord(string pattern, string replacement)
    {
      if (!string.IsNullOrEmpty(pattern))
      {
        changeStringReplacements.Add(new StringReplacementChange(GetUpdateCount(), pattern, replacement));
      }
    }

    /// <summary>
    /// ThresholdMatcher.Matches decides which records qualify against the given version.
    /// </summary>
    private List<StringReplacementChange> FindRecords(int version)
    {
      ThresholdMatcher matcher = new ThresholdMatcher();
      matcher.Threshold = version;
      return changeStringReplacements.FindAll(new Predicate<StringReplacementChange>(matcher.Matches));
    }

    /// <summary>
    /// Takes the other model's records that match this model's parent facility update count, and
    /// applies them only when there is at least one.
    /// </summary>
    public void MergeFrom(FacilityModel other)
    {
      FacilityModel parent = ParentFacility;
      List<StringReplacementChange> replacements = other.FindRecords(parent.GetUpdateCount());
      if (replacements.Count > 0)
      {
        AddFunctionChoices(replacements);
      }
    }

    /// <summary>
    /// Applies the replacements to this model first, then hands the same list to applier.Apply for
    /// each FacilityModel that ForEachObject reaches.
    /// </summary>
    private void AddFunctionChoices(List<StringReplacementChange> replacements)
    {
      EntryListApplier applier = new EntryListApplier();
      applier.Entries = replacements;
      StringReplacementChange.AddReplacementsForObject(this, applier.Entries);
      ForEachObject(new Action<FacilityModel>(applier.Apply));
    }

    /// <summary>
    /// Null or empty text is ignored.
    /// </summary>
    public void AddText(string text)
    {
      if (!string.IsNullOrEmpty(text))
      {
        // Update runs before the lookup and before the new entry's version is stamped, so both see
        // the update count it leaves behind.
        Update(ChangeKind.glt);
        // Repeated calls for the same update overwrite one entry. For example, two calls while the
        // update count is 7 leave a single version 7 entry holding the second text.
        ChangeDescription current = FindCurrentText();
        if (current != null)
        {
          current.SetDescription(text);
          return;
        }
        changeDescriptions.Add(new ChangeDescription(GetUpdateCount(), text));
      }
    }

    public string GetCurrentText()
    {
      ChangeDescription current = FindCurrentText();
      if (current != null)
      {
        return current.GetDescription();
      }
      return null;
    }

    /// <summary>
    /// Only the last entry is checked, and only while IsUpdatingFlag() is true. It counts as
    /// current when its version equals GetUpdateCount().
    /// </summary>
    private ChangeDescription FindCurrentText()
    {
      if (IsUpdatingFlag() && changeDescriptions.Count > 0)
      {
        ChangeDescription last = changeDescriptions[changeDescriptions.Count - 1];
        if (last.GetVersion() == GetUpdateCount())
        {
          return last;
        }
      }
      return null;
    }

    /// <summary>
    /// Entries are selected by SecondThresholdMatcher and turned into text by the cached
    /// DescribeChange converter.
    /// </summary>
    public IEnumerable<string> GetTexts(int version)
    {
      SecondThresholdMatcher matcher = new SecondThresholdMatcher();
      matcher.Threshold = version;
      List<string> texts = changeDescriptions.FindAll(new Predicate<ChangeDescription>(matcher.Matches)).ConvertAll(DelegateCache.textConverter ?? (DelegateCache.textConverter = new Converter<ChangeDescription, string>(DelegateCache.Instance.DescribeChange)));
      if (texts.Count > 0)
      {
        return texts;
      }
      // Callers get null, never an empty list, when no entry matches.
      return null;
    }

    /// <summary>
    /// Each overload is chosen by its argument type. CommitArgs handlers go to ElementAdded2 here
    /// and to objectRemovedHandler through AddConnectorRemoved.
    /// </summary>
    public void AddChangedHandler(EventHandler<CommitArgs> handler)
    {
      ElementAdded2 += handler;
    }

    public void RemoveChangedHandler(EventHandler<CommitArgs> handler)
    {
      ElementAdded2 -= handler;
    }

    public void AddConnectorRemoved(EventHandler<CommitArgs> handler)
    {
      objectRemovedHandler += handler;
    }

    public void RemoveConnectorRemoved(EventHandler<CommitArgs> handler)
    {
      objectRemovedHandler -= handler;
    }

    /// <summary>
    /// CreateArgs handlers subscribe to ElementSelected.
    /// </summary>
    public void AddChangedHandler(EventHandler<CreateArgs> handler)
    {
      ElementSelected += handler;
    }

    public void RemoveChangedHandler(EventHandler<CreateArgs> handler)
    {
      ElementSelected -= handler;
    }

    /// <summary>
    /// This ChangeArgs overload subscribes to ElementActivated, while the ChangeArgs overload of
    /// AddConnectorRemoved uses ElementDeactivated.
    /// </summary>
    public void AddChangedHandler(EventHandler<ChangeArgs> handler)
    {
      ElementActivated += handler;
    }

    public void RemoveChangedHandler(EventHandler<ChangeArgs> handler)
    {
      ElementActivated -= handler;
    }

    /// <summary>
    /// AddObjectDeletedHandler routes to this overload, so its handlers hear ElementDeactivated.
    /// </summary>
    public void AddConnectorRemoved(EventHandler<ChangeArgs> handler)
    {
      ElementDeactivated += handler;
    }

    public void RemoveConnectorRemoved(EventHandler<ChangeArgs> handler)
    {
      ElementDeactivated -= handler;
    }

    /// <summary>ElementDeactivated is raised when an object, link or node is removed.</summary>
    public void AddObjectDeletedHandler(EventHandler<ChangeArgs> handler) => AddConnectorRemoved(handler);

    /// <summary>
    /// DataRecordEventArgs handlers subscribe to ElementDataQuerying.
    /// </summary>
    public void AddChangedHandler(EventHandler<DataRecordEventArgs> handler)
    {
      ElementDataQuerying += handler;
    }

    public void RemoveChangedHandler(EventHandler<DataRecordEventArgs> handler)
    {
      ElementDataQuerying -= handler;
    }

    /// <summary>ElementRefreshed carries an element whose content changed in place.</summary>
    public void AddObjectUpdatedHandler(EventHandler<ChangeArgs> handler)
    {
      ElementRefreshed += handler;
    }

    public void RemoveObjectUpdatedHandler(EventHandler<ChangeArgs> handler)
    {
      ElementRefreshed -= handler;
    }

    /// <summary>
    /// An element's look changed in place (its node class's fill colour or shape, say): the
    /// ElementRefreshed listeners are told, so they redraw it.
    /// </summary>
    public void NotifyElementRefreshed(AttachedObjectType element)
    {
      ElementRefreshed?.Invoke(this, new ChangeArgs(element));
    }

    /// <summary>
    /// An element's dynamic properties were added to (a breakpoint set, say): the listeners
    /// refresh what they show of the element.
    /// </summary>
    public void NotifyDynamicPropertyInserted(AttachedObjectType element)
    {
      // Insertion and removal of dynamic properties both send the same member-element Changed
      // notice.
      NotifyMemberElementChanged(element);
    }

    public void NotifyDynamicPropertyRemoved(AttachedObjectType element)
    {
      NotifyMemberElementChanged(element);
    }

    private void NotifyMemberElementChanged(Element element)
    {
      // Sends a full recursive pass over inherited scope. If the gate test holds, the notice is
      // dropped and pendingRefresh is set.
      ProcessListeners(listener => listener.UpdateForParentObjectMemberElementChange(element, PropertyGrid.ChangeKind.Changed), ListenerScope.IncludingInherited, true, null, null, ListenerFilter.IncludeOwn);
    }

    /// <summary>
    /// A definition of this model now shares its name with another one (renamed onto it): the
    /// listeners are told it was renamed, so the ones that name it check the name again.
    /// </summary>
    public void NotifyNameConflict(FacilityModel definition)
    {
      // Goes through ProcessListeners like other notices, so while the gate test holds it only
      // sets pendingRefresh.
      ProcessListeners(listener => listener.UpdateForParentObjectLibraryDefinitionChange(definition, PropertyGrid.ChangeKind.Renamed), ListenerScope.IncludingInherited, true, null, null, ListenerFilter.IncludeOwn);
    }

    /// <summary>
    /// A link of this model is drawn anew (its link type's colour changed): raised through
    /// LinkAdded, whose subscribers rebuild the link's graphics.
    /// </summary>
    public void AddInstance(NetworkLink link)
    {
      LinkAdded?.Invoke(this, new ChangeArgs(link));
    }
  }
}
