/*
 * Counts what a facility model and every definition nested under it contain, compares each count
 * with a limit chosen from the export settings' state, and posts the result as two keyed
 * notifications on the runtime model. Each handler registered in the constructor calls Revalidate.
 * Revalidate defers while deferLock is held, replaying later through OnLockReleased, and drops
 * nested calls through reentryLock before running Validate. Validate gathers eight counts and
 * turns them into the issue, warning, note and advisory flags that the Reports methods return. It
 * then passes its ValidationContext to the runtime model, and the context's per-definition memo
 * dictionaries let repeated counts reuse earlier results.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AddInContexts;

using AddInRegistry;

using App.Containers;
using App.Facility;
using App.Model;
using App.ResourceLocations;
using App.Tables;

using Engine;

using Targets;

namespace App.Bindings
{
  /// <summary>
  /// Checks model counts against the edition limits and posts the matching notifications
  /// </summary>
  internal class ModelValidator
  {
    #region Native Edition Limits

    /// <summary>
    /// The limit methods and TryGetBlockingError below use their own literal numbers rather than
    /// these private constants, so changing a mark here alone changes no check.
    /// </summary>
    private const int EntityHighMark = 45;           // Hi mark for model entities
    private const int EntityLowMark = 45;            // Low mark for model entities
    private const int ElementHighMark = 30;          // Hi mark for element instances
    private const int ElementLowMark = 30;           // Low mark for element instances
    private const int RuleHighMark = 5;              // Hi mark for rules
    private const int RuleLowMark = 5;               // Low mark for rules
    private const int PropertyHighMark = 15;         // Hi mark for object-level properties
    private const int PropertyLowMark = 15;          // Low mark for object-level properties
    private const int StateHighMark = 2;             // Hi mark for states
    private const int ViewHighMark = 10;             // Hi mark for views
    private const int ExpressionHighMark = 10;       // Hi mark for expressions
    private const int LinkHighMark = 3;              // Hi mark for links
    private const int IntersectionHighMark = 3;      // Hi mark for intersections
    public const int DefaultCapacity = 500;          // Hi mark for estimated total number of discrete events predicted
    public const int DefaultCapacityValue = 500;     // Low mark for estimated total number of discrete events predicted
    private const int ResourceHighMark = 5;          // Hi mark for resources
    private const int ProcessHighMark = 5;           // Hi mark for processes

    #endregion

    private readonly FacilityModel facilityModel;
    private readonly ExportSettings settings;
    /// <summary>
    /// Results of the last Validate run; the Reports methods return them unchanged until the next
    /// run.
    /// </summary>
    private bool hasIssues;
    private bool hasWarnings;
    private bool hasNotes;
    private bool hasAdvisories;
    private bool hasMissingLinks;
    /// <summary>
    /// Held through BeginRevalidation; while it reports held, Revalidate only sets refreshPending,
    /// and its callback OnLockReleased replays one revalidation however many requests arrived
    /// meanwhile.
    /// </summary>
    private readonly UpdateLock deferLock;
    private bool refreshPending;
    /// <summary>
    /// A Revalidate that arrives while a validation is already running on this object returns
    /// immediately and is not queued, unlike calls deferred by deferLock.
    /// </summary>
    private readonly UpdateLock reentryLock = new(null);
    /// <summary>
    /// Identity-only keys passed to PassivelyNotify so the issues text and the edition text are
    /// posted separately; ClearNotifications reuses the same two objects.
    /// </summary>
    private readonly object issuesNotificationKey = new();
    private readonly object editionNotificationKey = new();

    /// <summary>
    /// Every event registered below is routed to Revalidate with its arguments ignored, then one
    /// validation runs so the Reports methods hold real values before any event fires.
    /// </summary>
    public ModelValidator(FacilityModel facility)
    {
      facilityModel = facility;
      settings = ExportSettings.A(facilityModel.HXo);
      deferLock = new UpdateLock(this.OnLockReleased);
      facilityModel.AddChangedHandler(new EventHandler<FacilityModel.FunctionEventArgs>(this.OnFunctionChanged));
      facilityModel.AddConnectorRemoved(new EventHandler<FacilityModel.FunctionEventArgs>(this.OnFunctionRemoved));
      facilityModel.AddChangedHandler(new EventHandler<FacilityModel.CommitArgs>(this.OnCommitChanged));
      facilityModel.AddConnectorRemoved(new EventHandler<FacilityModel.CommitArgs>(this.OnCommitRemoved));
      facilityModel.AddChangedHandler(new EventHandler<FacilityModel.ChangeArgs>(this.OnObjectChanged));
      facilityModel.AddChangedHandler(new EventHandler<FacilityModel.DataRecordEventArgs>(this.OnDataRecordChanged));
      facilityModel.AddElementNotifiedHandler(new Action<AttachedObjectType>(this.OnAttachedObjectChanged));
      facilityModel.A(new Action<Table2>(this.OnTableChanged));
      facilityModel.AddItemUpdated(new Action<Table2>(this.OnTableUpdated));
      facilityModel.A(new Action<TableTarget>(this.OnTargetChanged));
      facilityModel.AddItemUpdated(new Action<TableTarget>(this.OnTargetUpdated));
      facilityModel.A(new Action<StateVariable2>(this.OnStateChanged));
      facilityModel.AddItemUpdated(new Action<StateVariable2>(this.OnStateUpdated));
      facilityModel.AddChangedHandler(new EventHandler<FacilityModel.PairChangedArgs>(this.OnPairChanged));
      facilityModel.AddChangedHandler(new EventHandler<FacilityModel.ObjectOnlyEventArgs>(this.OnObjectOnlyChanged));

      // Initialize the data.
      this.Revalidate();
    }

    public bool ReportsIssues() => hasIssues;
    public bool ReportsWarnings() => hasWarnings;
    public bool ReportsNotes() => hasNotes;
    public bool ReportsAdvisories() => hasAdvisories;

    /// <summary>
    /// The runner argument is not read; any schedule change triggers a full revalidation.
    /// </summary>
    public void OnScheduleChanged(ExperimentRunner runner) => this.Revalidate();

    public void OnScheduleRemoved(ExperimentRunner runner) => this.Revalidate();

    /// <summary>
    /// Passing a context lets several calls share memoized per-definition counts; null makes
    /// Validate create a fresh one.
    /// </summary>
    public void RevalidateWithContext(ModelValidator.ValidationContext context = null) => this.Revalidate(context);

    #region Limit calculations

    /// <summary>
    /// The limit depends only on settings.f(): Ok and Faulted get a fixed cap, and every other
    /// state gets int.MaxValue, so the greater-than test in Validate is never true for it.
    /// </summary>
    internal static int GetNodeLimit(ExportSettings settings)
    {
      switch (settings.f())
      {
        case ProcessState.Ok:
        case ProcessState.Faulted:
          return 45;

        default:
          return int.MaxValue;
      }
    }

    internal static int GetLinkLimit(ExportSettings settings)
    {
      switch (settings.f())
      {
        case ProcessState.Ok:
        case ProcessState.Faulted:
          return 30;

        default:
          return int.MaxValue;
      }
    }

    internal static int GetGroupLimit(ExportSettings settings)
    {
      switch (settings.f())
      {
        case ProcessState.Ok:
        case ProcessState.Faulted:
          return 5;

        default:
          return int.MaxValue;
      }
    }

    /// <summary>
    /// Outside Ok and Faulted the limit is 0 when aR() is false and project is null or Bn() is
    /// true, because ?. followed by != false treats a null project like true. Example: aR false and
    /// project null give 0, so a single section exceeds it.
    /// </summary>
    internal static int GetProjectNodeLimit(ExportSettings settings, AddInDataSource project)
    {
      switch (settings.f())
      {
        case ProcessState.Ok:
        case ProcessState.Faulted:
          return 5;

        default:
          if (!settings.aR() && project?.Bn() != false)
            return 0;
          return int.MaxValue;
      }
    }

    /// <summary>
    /// Same pattern with two settings checks: the limit is 0 only when q() and as() are both false
    /// and project is null or BO() is true.
    /// </summary>
    internal static int GetRouteLimit(ExportSettings settings, AddInDataSource project)
    {
      switch (settings.f())
      {
        case ProcessState.Ok:
        case ProcessState.Faulted:
          return 15;

        default:
          if (!settings.q() && !settings.@as() && project?.BO() != false)
            return 0;
          return int.MaxValue;
      }
    }

    /// <summary>
    /// Only Ok gets the fixed limit of 2; Faulted falls through to the settings check like any
    /// other state, giving 0 or int.MaxValue.
    /// </summary>
    internal static int GetFlowLimit(ExportSettings settings, AddInDataSource project)
    {
      if (settings.f() == ProcessState.Ok)
      {
        return 2;
      }
      if (!settings.q() && project?.BO() != false)
        return 0;
      return int.MaxValue;
    }

    /// <summary>
    /// Shares its condition with GetServerLimit: 0 when n() is false and project is null or BO() is
    /// true, otherwise int.MaxValue.
    /// </summary>
    internal static int GetQueueLimit(ExportSettings settings, AddInDataSource project)
    {
      switch (settings.f())
      {
        case ProcessState.Ok:
        case ProcessState.Faulted:
          return 10;

        default:
          if (!settings.n() && project?.BO() != false)
            return 0;
          return int.MaxValue;
      }
    }

    internal static int GetServerLimit(ExportSettings settings, AddInDataSource project)
    {
      switch (settings.f())
      {
        case ProcessState.Ok:
        case ProcessState.Faulted:
          return 3;

        default:
          if (!settings.n() && project?.BO() != false)
            return 0;
          return int.MaxValue;
      }
    }

    #endregion

    public bool ReportsMissingLinks() => hasMissingLinks;

    /// <summary>
    /// Three outcomes: deferred, with the flag set for OnLockReleased; dropped, when already inside
    /// a validation; or run with reentryLock held for the whole Validate call, the using scope
    /// releasing it even if Validate throws.
    /// </summary>
    private void Revalidate(ModelValidator.ValidationContext context = null)
    {
      if (deferLock.A())
      {
        refreshPending = true;
        return;
      }

      if (reentryLock.A())
      {
        return;
      }

      using UpdateLock.UpdateScope scope = reentryLock.b();
      
      this.Validate(context);
    }

    // Semi-hack to get around reentrancy issues with the getters being polled by the framework during the longer setter call
    // Note: Use with caution with getters (code that calls the getters) that require the actual reentrant setter data
    public UpdateLock.UpdateScope BeginRevalidation() => deferLock.b();

    public UpdateLock.UpdateScope BeginUpdate() => BeginRevalidation();

    /// <summary>
    /// Replays at most one revalidation for all requests deferred while deferLock was held; the
    /// flag is cleared first so a Revalidate deferred again can set it anew.
    /// </summary>
    private void OnLockReleased()
    {
      if (refreshPending)
      {
        refreshPending = false;
        this.Revalidate();
      }
    }

    /// <summary>
    /// May be null; the limit methods treat a null project as if its capability checks returned
    /// true.
    /// </summary>
    private AddInDataSource Project => facilityModel.Runtime?.Model;

    private void Validate(ModelValidator.ValidationContext context = null)
    {
      // Without a caller-supplied context every count starts from empty memo dictionaries, so
      // nothing is cached between separate validations.
      context ??= new ModelValidator.ValidationContext();

      int stepCount = this.GetStepCount(context);
      int elementCount = this.GetElementCount(context);
      // Run and section counts are not recursive and take no memo.
      int runCount = this.GetUnrestrictedRunCount();
      int sectionCount = this.GetSectionCount();
      int resourceLogicCount = this.GetResourceLogicCount(context);
      int tableItemCount = this.GetTableItemCount(context);
      int tableValueCount = this.GetTableValueCount(context);
      int writableTableCount = this.GetWritableTableCount(context);

      // Example: in the Ok state 46 steps exceed 45 and set hasMissingLinks; in any state other
      // than Ok or Faulted the limit is int.MaxValue and it stays false.
      hasMissingLinks = stepCount > ModelValidator.GetNodeLimit(settings);
      bool elementsExceeded = elementCount > ModelValidator.GetLinkLimit(settings);
      bool runsExceeded = runCount > ModelValidator.GetGroupLimit(settings);
      bool sectionsExceeded = sectionCount > ModelValidator.GetProjectNodeLimit(settings, Project);
      bool resourceLogicExceeded = resourceLogicCount > ModelValidator.GetRouteLimit(settings, Project);
      bool tableItemsExceeded = tableItemCount > ModelValidator.GetFlowLimit(settings, Project);
      bool tableValuesExceeded = tableValueCount > ModelValidator.GetQueueLimit(settings, Project);
      bool writableTablesExceeded = writableTableCount > ModelValidator.GetServerLimit(settings, Project);
      // Unresolved bases count as an issue only when settings.Bx() is false and settings.Hsb is
      // null or empty.
      bool unresolved = !facilityModel.AllBasesResolved() && !settings.Bx() && string.IsNullOrEmpty(settings.Hsb);

      hasIssues = hasMissingLinks || elementsExceeded || runsExceeded || sectionsExceeded || resourceLogicExceeded || tableItemsExceeded || tableValuesExceeded || writableTablesExceeded || unresolved;

      // A standalone model reports an issue only for too many runs; every other exceeded limit and
      // unresolved bases are ignored, though hasMissingLinks keeps its value.
      if (facilityModel.IsStandalone())
        hasIssues = runsExceeded;

      // These three flags mark any use at all, not a breach: one section, table value, writable
      // table, resource-logic object or table item is enough.
      hasAdvisories = sectionCount > 0;
      hasNotes = tableValueCount > 0 || writableTableCount > 0 || resourceLogicCount > 0;
      hasWarnings = tableItemCount > 0;

      // Notifications and the downstream revalidation happen only with a runtime model; without
      // one the flags are still updated.
      if (facilityModel.Runtime?.Model != null)
      {
        string? issuesText = null;
        bool passive = true;
        Action<object?>? callback = null;
        
        if (hasIssues)
        {
          // One message per exceeded check, in a fixed order, each formatted with the count and
          // its limit; the unresolved message uses DescribeUnresolved instead.
          List<string> parts = new();
          if (hasMissingLinks)
            parts.Add(string.Format(ResourceStrings.aHq(), stepCount, ModelValidator.GetNodeLimit(settings)));
          if (elementsExceeded)
            parts.Add(string.Format(ResourceStrings.aHp(), elementCount, ModelValidator.GetLinkLimit(settings)));
          if (runsExceeded)
            parts.Add(string.Format(ResourceStrings.aHP(), runCount, ModelValidator.GetGroupLimit(settings)));
          if (sectionsExceeded)
            parts.Add(string.Format(ResourceStrings.aHO(), sectionCount, ModelValidator.GetProjectNodeLimit(settings, Project)));
          if (resourceLogicExceeded)
            parts.Add(string.Format(ResourceStrings.aHo(), resourceLogicCount, ModelValidator.GetRouteLimit(settings, Project)));
          if (tableItemsExceeded)
            parts.Add(string.Format(ResourceStrings.aHr(), tableItemCount, ModelValidator.GetFlowLimit(settings, Project)));
          if (tableValuesExceeded)
            parts.Add(string.Format(ResourceStrings.aHR(), tableValueCount, ModelValidator.GetQueueLimit(settings, Project)));
          if (writableTablesExceeded)
            parts.Add(string.Format(ResourceStrings.aHQ(), writableTableCount, ModelValidator.GetServerLimit(settings, Project)));
          if (unresolved)
            parts.Add(string.Format(ResourceStrings.aHN(), facilityModel.DescribeUnresolved()));

          // The outer format is chosen last-wins: aHL by default, aHm when the runtime model's
          // Br() is true, and aHM whenever the state is Faulted, overriding both.
          string format = ResourceStrings.aHL();
          if (facilityModel.Runtime.Model.Br())
            format = ResourceStrings.aHm();

          if (settings.f() == ProcessState.Faulted)
            format = ResourceStrings.aHM();

          // Example: 46 of 45 steps and 6 of 5 runs give two formatted parts joined with ", " and
          // passed as the single argument of the chosen format.
          issuesText = string.Format(format, string.Join(", ", parts.ToArray()));
        }

        // issuesText stays null when there are no issues, so the key is then posted with null
        // text, as ClearNotifications also does.
        facilityModel.Runtime?.Model?.PassivelyNotify(issuesNotificationKey, issuesText, passive, callback);

        string? editionText = null;
        // Only one edition message is posted, picked by priority: warnings, then notes, then
        // advisories, and only in the Ok state; otherwise the text is null.
        if (hasWarnings && settings.f() == ProcessState.Ok)
          editionText = ResourceStrings.aHS();
        else if (hasNotes && settings.f() == ProcessState.Ok)
          editionText = ResourceStrings.aHs();
        else if (hasAdvisories && settings.f() == ProcessState.Ok)
          editionText = ResourceStrings.aHT();

        facilityModel.Runtime?.Model?.PassivelyNotify(editionNotificationKey, editionText, passive, null);
        // Hands the same context to RevalidateModelsUsing, so counts memoized in it during this
        // run are available there.
        facilityModel.Runtime?.Model?.RevalidateModelsUsing(facilityModel, context);
      }
    }

    public void ClearNotifications()
    {
      facilityModel.Runtime?.Model?.PassivelyNotify(issuesNotificationKey, null, true, null);
      facilityModel.Runtime?.Model?.PassivelyNotify(editionNotificationKey, null, true, null);
    }

    public void Refresh() => this.Revalidate();

    /// <summary>
    /// Each count is built without a context, so every call recomputes the whole definition tree.
    /// </summary>
    public RuleStats CreateSnapshot() => new()
    {
      Cpr = this.GetStepCount(),
      CpS = this.GetElementCount(),
      Cps = this.GetResourceLogicCount(),
      CpT = this.GetTableItemCount()
    };

    #region Model hierarchy tree crawling

    private static readonly Func<FacilityModel, int> stepCounter = CountProcessSteps;
    private static readonly Func<FacilityModel, int> elementCounter = CountElements;
    private static readonly Func<FacilityModel, int> resourceLogicCounter = CountResourceLogicObjects;
    private static readonly Func<FacilityModel, int> tableItemCounter = CountTableItems;
    private static readonly Func<FacilityModel, int> tableValueCounter = CountTableValues;
    private static readonly Func<FacilityModel, int> writableTableCounter = CountWritableTables;

    /// <summary>
    /// Adds the model's own count to the full count of each element's definition, recursing through
    /// definitions and memoizing each definition's total. Every instance of a definition adds its
    /// total, but the subtree is computed once. Example: root has 2 steps and 3 elements of
    /// definition D, whose own count is 4 with no elements: result 2 + 3 * 4 = 14.
    /// </summary>
    private static int CountRecursive(FacilityModel model, Func<FacilityModel, int> counter, Dictionary<FacilityModel, int> objdefToCount)
    {
      int count = counter.Invoke(model);
      // Callers without a context pass null; a local dictionary still prevents recounting within
      // this call tree.
      objdefToCount ??= new Dictionary<FacilityModel, int>();
      foreach (AttachedObjectType element in model.Elements2)
        count = AddDefinitionCount(counter, objdefToCount, count, element);
      return count;
    }

    private static int AddDefinitionCount(Func<FacilityModel, int> counter, Dictionary<FacilityModel, int> objdefToCount, int count, AttachedObjectType element)
    {
      // element.definition must be a FacilityModel, or the cast throws InvalidCastException.
      FacilityModel definition = (FacilityModel) element.definition;
      int definitionCount;
      if (!objdefToCount.TryGetValue(definition, out definitionCount))
      {
        definitionCount = ModelValidator.CountRecursive(definition, counter, objdefToCount);
        objdefToCount[definition] = definitionCount;
      }
      count += definitionCount;
      return count;
    }

    #endregion

    #region Model-level quick counts

    /// <summary>
    /// A process counts only if its Parent is non-null and is none of root, subclass or special
    /// type; a null Parent makes each ?. test true, which excludes it. Each counted process adds
    /// Steps().Count - 2, so 5 steps add 3.
    /// </summary>
    private static int CountProcessSteps(FacilityModel model)
    {
      int count = 0;
      foreach (ProcessElement process in model.Experiments2)
      {
        if (!(process.Parent?.IsRootType() != false || process.Parent?.IsSubclassType() != false || process.Parent?.IsSpecialType() != false))
          count += process.Steps().Count - 2;
      }
      return count;
    }

    private int GetStepCount(ValidationContext context = null)
    {
      if (facilityModel == null)
        return 0;

      return CountRecursive(facilityModel, stepCounter, context?.GetObjectCounts());
    }

    /// <summary>
    /// Every element instance counts, plus each connector whose HIX is null.
    /// </summary>
    private static int CountElements(FacilityModel model)
    {
      int count = 0;
      count += model.Elements2.Count;
      foreach (FacilityNode node in model.Connectors)
      {
        if (node.HIX == null)
          ++count;
      }
      return count;
    }

    private int GetElementCount(ValidationContext context = null)
    {
      if (facilityModel == null)
        return 0;

      return CountRecursive(facilityModel, elementCounter, context?.GetQueueCounts());
    }

    /// <summary>
    /// Counts DXe entries whose facility model is not standalone; 0 without a runtime model.
    /// </summary>
    private int GetUnrestrictedRunCount()
    {
      int count = 0;
      if (facilityModel?.Runtime?.Model != null)
        count = facilityModel.Runtime.Model.DXe.Count((x) => !x.GetFacilityModel().IsStandalone());
      return count;
    }

    /// <summary>
    /// Sum of the dashboard counts of the Fnr and FnS section views; 0 without a runtime.
    /// </summary>
    private int GetSectionCount()
    {
      if (facilityModel?.Runtime != null)
        return facilityModel.Runtime.GetSectionView(ExperimentRunner.SectionKind.Fnr).GetDashboardCount() + facilityModel.Runtime.GetSectionView(ExperimentRunner.SectionKind.FnS).GetDashboardCount();
      return 0;
    }

    /// <summary>
    /// Counts elements and connectors whose LogResourceUsageProperty().bK() is true and whose definition sets
    /// ResourceLogic. Every connector is cast to AttachedObjectType.
    /// </summary>
    private static int CountResourceLogicObjects(FacilityModel model) => 
      model.Elements2.Count((x) => x.LogResourceUsageProperty().bK() && ((FacilityModel)x.definition).ResourceLogic) + model.Connectors.Count((x) => ((AttachedObjectType)x).LogResourceUsageProperty().bK() && ((FacilityModel)((AttachedObjectType)x).definition).ResourceLogic);

    /// <summary>
    /// Memoized per definition in the context dictionary returned by GetServerCounts.
    /// </summary>
    private int GetResourceLogicCount(ValidationContext context = null)
    {
      if (facilityModel == null)
        return 0;

      return CountRecursive(facilityModel, resourceLogicCounter, context?.GetServerCounts());
    }

    /// <summary>
    /// Sums bG().Count of each table's scope context in this model only; nested definitions are
    /// added by CountRecursive.
    /// </summary>
    private static int CountTableItems(FacilityModel model)
    {
      int count = 0;
      foreach (Table2 table in model.GetTables())
        count += table.GetScopeContext().bG().Count;
      return count;
    }

    private int GetTableItemCount(ValidationContext context = null)
    {
      if (facilityModel == null)
        return 0;

      return CountRecursive(facilityModel, tableItemCounter, context?.GetResourceCounts());
    }

    /// <summary>
    /// Sums the integer bF() of each table's scope context.
    /// </summary>
    private static int CountTableValues(FacilityModel model)
    {
      int count = 0;
      foreach (Table2 table in model.GetTables())
        count += table.GetScopeContext().bF();
      return count;
    }

    private int GetTableValueCount(ValidationContext context = null)
    {
      if (facilityModel == null)
        return 0;

      return CountRecursive(facilityModel, tableValueCounter, context?.GetSplitCounts());
    }

    /// <summary>
    /// Counts tables whose scope context is not an input.
    /// </summary>
    private static int CountWritableTables(FacilityModel model)
    {
      int count = 0;
      foreach (Table2 table in model.GetTables())
        count += !table.GetScopeContext().IsInput() ? 1 : 0;
      return count;
    }

    private int GetWritableTableCount(ValidationContext context = null)
    {
      if (facilityModel == null)
        return 0;

      return CountRecursive(facilityModel, writableTableCounter, context?.GetBatchCounts());
    }

    #endregion

    private void OnFunctionChanged(object sender, FacilityModel.FunctionEventArgs e) => this.Revalidate();

    private void OnFunctionRemoved(object sender, FacilityModel.FunctionEventArgs e) => this.Revalidate();

    private void OnCommitChanged(object sender, FacilityModel.CommitArgs e) => this.Revalidate();

    private void OnCommitRemoved(object sender, FacilityModel.CommitArgs e) => this.Revalidate();

    private void OnObjectChanged(object sender, FacilityModel.ChangeArgs e) => this.Revalidate();

    private void OnDataRecordChanged(object sender, FacilityModel.DataRecordEventArgs e) => this.Revalidate();

    private void OnAttachedObjectChanged(AttachedObjectType element) => this.Revalidate();

    private void OnTableChanged(Table2 table) => this.Revalidate();

    private void OnTableUpdated(Table2 table) => this.Revalidate();

    private void OnTargetChanged(TableTarget target) => this.Revalidate();

    private void OnTargetUpdated(TableTarget target) => this.Revalidate();

    private void OnStateChanged(StateVariable2 state) => this.Revalidate();

    private void OnStateUpdated(StateVariable2 state) => this.Revalidate();

    private void OnPairChanged(object sender, FacilityModel.PairChangedArgs e) => this.Revalidate();

    private void OnObjectOnlyChanged(object sender, FacilityModel.ObjectOnlyEventArgs e) => this.Revalidate();

    /// <summary>
    /// Holds one memo dictionary per recursive count, keyed by definition. The accessor names
    /// differ from the counts they return: GetQueueCounts returns the element memo and
    /// GetServerCounts the resource-logic memo.
    /// </summary>
    public class ValidationContext
    {
      private readonly Dictionary<FacilityModel, int> stepCounts = new();
      public Dictionary<FacilityModel, int> GetObjectCounts() => stepCounts;
      private readonly Dictionary<FacilityModel, int> elementCounts = new();
      public Dictionary<FacilityModel, int> GetQueueCounts() => elementCounts;
      private readonly Dictionary<FacilityModel, int> resourceLogicCounts = new();
      public Dictionary<FacilityModel, int> GetServerCounts() => resourceLogicCounts;
      private readonly Dictionary<FacilityModel, int> tableItemCounts = new();
      public Dictionary<FacilityModel, int> GetResourceCounts() => tableItemCounts;
      private readonly Dictionary<FacilityModel, int> tableValueCounts = new();
      public Dictionary<FacilityModel, int> GetSplitCounts() => tableValueCounts;
      private readonly Dictionary<FacilityModel, int> writableTableCounts = new();
      public Dictionary<FacilityModel, int> GetBatchCounts() => writableTableCounts;
    }

    /// <summary>
    /// Checks only when BK() is Faulted and BE().f() is neither Faulted nor Cancelled. It then
    /// fails on more than 5 DXe entries, or on any entry's data store exceeding 30 elements, 45
    /// steps, 5 sections, 15 resource-logic objects, 10 table values or 3 writable tables. Table
    /// items are not checked. error is null whenever false is returned.
    /// </summary>
    internal static bool TryGetBlockingError(AddInDataSource project, out string error)
    {
      if (project.BK() == ProcessState.Faulted && project.BE().f() != ProcessState.Faulted && project.BE().f() != ProcessState.Cancelled)
      {
        if (project.DXe.Count > 5 ||
            project.DXe.Exists((x) => x.GetFacilityModel().GetDataStore().GetElementCount() > 30) ||
            project.DXe.Exists((x) => x.GetFacilityModel().GetDataStore().GetStepCount() > 45) ||
            project.DXe.Exists((x) => x.GetFacilityModel().GetDataStore().GetSectionCount() > 5) ||
            project.DXe.Exists((x) => x.GetFacilityModel().GetDataStore().GetResourceLogicCount() > 15) ||
            project.DXe.Exists((x) => x.GetFacilityModel().GetDataStore().GetTableValueCount() > 10) ||
            project.DXe.Exists((x) => x.GetFacilityModel().GetDataStore().GetWritableTableCount() > 3))
        {
          error = ResourceStrings.lh();
          return true;
        }
      }
      error = null;
      return false;
    }
  }
}
