using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using AddInContexts;
using AddInLoader;
using AgentStatistics;
using App.Definitions;
using App.Experimentation;
using App.Facility;
using App.FunctionBases;
using App.Expressions3;
using App.Model;
using App.ResourceLocations;
using App.Tables;
using Csv;
using PropertyGrid;
using GalteZa;
using Targets;
using PeriodicTallyRecordSink = LogSinks.PeriodicTallyRecordSink;

namespace AddInRegistry;

/// <summary>
/// Defines a single model.
/// </summary>
internal sealed partial class ExperimentRunner : IGridObject, IReselectNotifier, Dorvetec.IItemDescriptor, IUnitContext, INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Informs the associated Dorvetec application that a model is about to run in interactive mode.
    /// </summary>
    public void NotifyRunModeChanged(RunMode runMode)
    {
        // The handler receives an integer value read from the application; it fires only in
        // interactive mode and when the first check holds.
        if (GetFacilityModel().IsDebuggingEnabled() && runMode == RunMode.InteractiveMode && changedHandlers != null)
        {
            if (changedHandlers != null)
                changedHandlers(this, new IntValueEventArgs(GetFacilityModel().GetScriptEnvironment().GetOptions().GetPort()));
        }
    }

    /// <summary>
    /// Determines if any import script item or scripted step of the running model matches.
    /// </summary>
    bool HasPendingItems()
    {
        // A run counts as having pending items if any script item has no run frequency or any
        // scripted step has items.
        if (ActiveModel.GetModelObject().GetFacilityModel().GetImportScripts().Any<global::App.Experimentation.ImportScriptItem>(DelegateCache.Instance.HasNoRunFrequency))
        {
            return true;
        }

        return ActiveModel.GetModelObject().GetFacilityModel().Eu().Any(DelegateCache.Instance.HasItems);
    }

    /// <summary>
    /// Runs this model once for the specified replication number.
    /// </summary>
    /// <param name="afterInitializationAction">Specifies an action to perform after the previous run is released and before the new run is built.</param>
    public bool ExecuteRun(int replicationNumber = 1, int runsRequested = 1, RunMode runMode = ExperimentRunner.RunMode.InteractiveMode, bool interactiveDisableFiltering = false, Action afterInitializationAction = null, bool pauseAfterModelInitialized = false, ModelingMode interactiveExecutionMode = ModelingMode.Standard, bool testRunConditions = true)
    {
        runAborted = false;
        // The write lock spans the whole release, build and reset sequence, so a close or cancel
        // cannot act on a run that is only half built.
        using (var uWriteLock = closeGate.b())
        {
            // The previous run is always released first, so at most one run is active; the
            // after-initialization action then runs while no run exists.
            if (ActiveModel != null)
                DisposeRun();

            if (afterInitializationAction != null)
                afterInitializationAction();

            // When the run is not confirmed, the method returns false with the previous run
            // already released and no new run created.
            if (!ConfirmRun(runMode))
                return false;

            var buildRunStarted = DateTime.Now;
            // Tables are imported here only for a single-run request; for several runs this step
            // is skipped. A Failed import ends the call with false before any run object is built.
            if (runsRequested == 1 && ImportTables(Table2.ColumnRole.Key, runsRequested, runMode, testRunConditions, null, null) == LoadState.Failed)
                return false;

            Trace.WriteLine("Initialization table import run time: " + (DateTime.Now - buildRunStarted));

            if (pauseAfterModelInitialized)
                ValidateRun();

            // The run must be assigned to ActiveModel before the planning or interactive setup
            // below, because those steps and HasPendingItems read ActiveModel.
            var run = new SimulationRun(this, GetSettings(), replicationNumber, null, null, runsRequested, runMode, IsLocked(), testRunConditions);
            run.SetStopped(interactiveDisableFiltering);
            ActiveModel = run;

            // A planning run gets a new run id and start time and stops any replications; an
            // interactive run stops animation instead. Other modes get neither.
            if (runMode == RunMode.OperationalPlanningMode)
            {
                StopReplications();
                InitializePlanningRun();
            }

            if (runMode == RunMode.InteractiveMode)
            {
                StopAnimation();
                InitializeInteractiveRun();
            }

            this.A(ActiveModel);

            if (HasPendingItems())
                NotifyRunModeChanged(runMode);

            var logicInitializedStarted = DateTime.Now;
            // The reset uses the execution mode passed in, so Advanced mode skips the
            // ending-condition attach below; that attach happens only for Standard mode with
            // animation on.
            ActiveModel.ResetRun(interactiveExecutionMode);
            Trace.WriteLine("Initialization process logic run time: " + (DateTime.Now - logicInitializedStarted));

            if (AnimationEnabled && interactiveExecutionMode == ModelingMode.Standard)
                AttachEndingCondition();
            ActiveModel.FinishProfiling();
            GetPrimaryDispatcher().ClearAll();
            // Planning runs clear the resource and statistics lists here, so the results of an
            // earlier planning run never mix with this one.
            if (runMode == RunMode.OperationalPlanningMode)
            {
                ResetPlanningViews();
                GetResourceStatistics().Clear();
                GetStatisticsCollector().Clear();
                GetSecondaryDispatcher().ClearAll();
            }
            RaiseRunCompleted();
            RaiseRefreshed2();
            return true;
        }
    }

    internal SimulationRun CreateRunInstance(int replicationNumber, AttachedObjectType experiment, IReplicationInfo runner, RunOptions server, int runsRequested, RunMode runImplementationMode, ResourceUsageTracker planGraph, ResourceStateLogger scheduleGraph, ResourceCapacityTracker executionOrder, ConstraintRecorder effectStepper, TransporterUsageRecorder types, StateRecorder effectProgram, TallyRecordSink effectBranch, MaterialUsageHandler descriptor, InventoryRecordAdder stepper, TaskRecordManager branch, TaskStateLogTracker effect, ResourceInfoLogger instruction, PeriodicStatisticLoader register, StatisticRecordSink group, PeriodicTallyRecordSink procedure, bool stopOperationalPlanningModeRunWhenErrorEncountered)
    {
        var result = new SimulationRun(this, GetSettings(), replicationNumber, experiment, runner, runsRequested, runImplementationMode, planGraph, scheduleGraph, executionOrder, effectStepper, types, effectProgram, effectBranch, descriptor, stepper, branch, effect, instruction, register, group, procedure, stopOperationalPlanningModeRunWhenErrorEncountered, false, true);
        result.SetExperimentContext(server);
        return result;
    }

    void OnStopping()
    {
        if (stopping != null)
            stopping(this, EventArgs.Empty);
    }

    void OnStopped()
    {
        if (stopped != null)
            stopped(this, EventArgs.Empty);
    }

    /// <summary>
    /// Terminates the active run and releases it.
    /// </summary>
    public void DisposeRun()
    {
        OnStopping();

        // Planning runs, with or without animation, pass the model to a separate step before the
        // run is finished and released.
        if (ActiveModel?.GetRunMode() == RunMode.OperationalPlanningMode || ActiveModel?.GetRunMode() == RunMode.OperationalPlanningModeWithAnimation)
            GetFacilityModel().GetProjectSaver().B(Model, GetFacilityModel());

        DetachEndingCondition();

        try
        {
            // Dispose and the stopped notice are in finally, so ActiveModel is always cleared even
            // when finishing the run throws.
            ActiveModel?.FinishRun(ResetView, default);

            var run = ActiveModel;
            if (run is null)
                return;

            run.GetRunClock().EndRun();
        }
        finally
        {
            ActiveModel?.Dispose();
            ActiveModel = null;
            OnStopped();
        }
    }

    /// <summary>
    /// Determines if the run currently in progress can be paused.
    /// </summary>
    public bool IsReadyToRun()
    {
        return IsEnabled() && IsRunning2() == false;
    }

    /// <summary>
    /// Starts or restarts the simulation run.
    /// </summary>
    public void RestartRun(RunMode runMode = ExperimentRunner.RunMode.InteractiveMode, bool? cloneHookItems = default)
    {
        if (ActiveModel != null)
        {
            // run the ending processes of the current run
            ActiveModel.GetRootRunSpace().InitiateAllOnRunEndingProcesses();
            if (CanContinue())
                NotifyStateChanged();
        }

        if (IsRunEnding())
            CancelRun();

        replicationIndex = 1;
        // replicationIndex is set to 1 first, so the restart asks for exactly one run. FlushFrames
        // runs after the old run is released and before the new one is built.
        ExecuteRun(GetSettings().SpecificReplicationNumber, replicationIndex, runMode, false, FlushFrames, false, GetExecutionMode(runMode, true), cloneHookItems.GetValueOrDefault());
        NotifyStateChanged();
    }

    /// <summary>
    /// Determines if the run currently in progress can be stepped.
    /// </summary>
    public bool CanResumeRun()
    {
        if (!IsEnabled()) return false;
        if (IsRunning2()) return false;
        if (GetValidationErrors().Count > 0) return false;
        if (!Ba().BR()) return false;

        if (Be())
        {
            // if paused, we cant do steps while event monitoring
            if (IsRunEnding() && AnimationEnabled || ActiveModel?.GetRunClock().r() == true) return false;
        }

        return true;
    }

    /// <summary>
    /// Determines if the run currently in progress can be stepped.
    /// Unlike the CanStep, this method considers event monitoring running OK (CanStep does not)
    /// </summary>
    public bool CanRunNonInteractive()
    {
        if (!IsEnabled()) return false;

        if (IsRunning2()) return false;
        if (GetValidationErrors().Count > 0) return false;
        if (!Ba().BR()) return false;

        if (Be())
        {
            // if paused, we can only do steps while event monitoring
            if (IsRunEnding() && !AnimationEnabled || ActiveModel?.GetRunClock().r() == true) return false;
        }

        return true;
    }

    /// <summary>
    /// Starts or restarts the replication run in interactive mode.
    /// </summary>
    public void RunInteractive(CalendarCore.Callback callback, RunMode runMode = RunMode.InteractiveMode, int calendarEventsBetweenCallbacks = int.MaxValue)
    {
        Run(ModelItem.Interactive, callback, runMode, calendarEventsBetweenCallbacks, false, false, true);
    }
    
    /// <summary>
    /// Starts or restarts the replication run with the intent to pause.
    /// </summary>
    /// <param name="callback">Event to invoke after the requested number of events have been processed (returning to Addin).</param>
    public void RunUntilPaused(CalendarCore.Callback callback, RunMode runMode = RunMode.InteractiveMode)
    {
        try
        {
            callbackMode = CallbackMode.PauseRequested;
            Run(ModelItem.Interactive, callback, runMode, int.MaxValue, true, false, true);
        }
        finally
        {
            // The pause request is cleared even when Run throws.
            callbackMode = CallbackMode.None;
        }
    }

    /// <summary>
    /// Determines if the intent is to pause, which is prior to actually paused state
    /// </summary>
    public bool IsCallbackPending()
    {
        return callbackMode == CallbackMode.PauseRequested;
    }

    /// <summary>
    /// Sets and intent-to-pause state
    /// </summary>
    public void SetHaltReason(string stepsRemainingInCurrentCallback)
    {
        // The halt reason is stored only while a pause is requested; the state then moves to
        // Paused.
        if (callbackMode == CallbackMode.PauseRequested)
        {
            callbackMode = CallbackMode.Paused;
            HaltReason = stepsRemainingInCurrentCallback;
        }
    }

    /// <summary>
    /// Determines if the user has paused due to a event monitoring
    /// </summary>
    public bool IsHalting()
    {
        return callbackMode == CallbackMode.Paused;
    }

    /// <summary>
    /// If not nothing, this specifies the steps remaining in the current interactive callback invocation
    /// </summary>
    public string HaltReason
    {
        get => haltReason;
        private set => haltReason = value;
    }

    public void ClearHaltReason()
    {
        HaltReason = null;
    }

    /// <summary>
    /// Determines the execution mode for a run.
    /// </summary>
    ModelingMode GetExecutionMode(RunMode runMode, bool interactiveExecution)
    {
        if (GetSettings().RealTimeClock && runMode == RunMode.InteractiveMode && interactiveExecution && Ba().Bq())
            return ModelingMode.Advanced;

        return ModelingMode.Standard;
    }

    /// <summary>
    /// Starts or restarts the simulation run.
    /// </summary>
    public void RunFast(CalendarCore.Callback callback, RunMode runMode = RunMode.InteractiveMode, int calendarEventsBetweenCallbacks = int.MaxValue, bool moveBeforeEndingRun = false, bool skipInteractiveInitializationOfClonedItems = true)
    {
        Run(ModelItem.Fast, callback, runMode, calendarEventsBetweenCallbacks, false, moveBeforeEndingRun, skipInteractiveInitializationOfClonedItems);
    }

    /// <summary>
    /// Starts or restarts the simulation run.
    /// </summary>
    public void RunSilent(CalendarCore.Callback callback, RunMode runMode = RunMode.InteractiveMode, bool skipInteractiveInitializationOfClonedItems = false)
    {
        Run(ModelItem.Silent, callback, runMode, int.MaxValue, false, false, skipInteractiveInitializationOfClonedItems);
    }

    /// <summary>
    /// Shared body of the interactive, fast and silent entry points. If a run is already ending, it
    /// only updates the clock settings and resumes; otherwise it builds a new run first.
    /// </summary>
    void Run(ModelItem runningMode, CalendarCore.Callback callback, RunMode runMode = RunMode.InteractiveMode, int calendarEventsBetweenCallbacks = int.MaxValue, bool isIntentionToPause = false, bool moveBeforeEndingRun = false, bool skipInteractiveInitializationOfClonedItems = false)
    {
        var R = new ActionRunner();
        R.callback = callback;
        R.owner = this;

        // Animation is on only for interactive runs; the ending condition is attached or detached
        // below to match that and the execution mode.
        AnimationEnabled = (runningMode == ModelItem.Interactive);
        ModelingMode interactiveExecutionMode = GetExecutionMode(runMode, runningMode == ModelItem.Interactive);

        if (Be())
        {
            if (AnimationEnabled && !HasEndingCondition() && interactiveExecutionMode != ModelingMode.Advanced)
            {
                AttachEndingCondition(); 
            }
            else if (!AnimationEnabled || interactiveExecutionMode == ModelingMode.Advanced)
            {
                if (HasEndingCondition())
                    DetachEndingCondition();
            }
        }
        // int.MaxValue means "use the default". Interactive runs take the value from settings,
        // while fast and silent runs use 10000 events between callbacks.
        if (calendarEventsBetweenCallbacks == int.MaxValue)
        {
            switch (runningMode)
            {
                case ModelItem.Interactive:
                    calendarEventsBetweenCallbacks = GetSettings().CalendarEventsBetweenCallbacksForInteractiveRun;
                    break;
                case ModelItem.Fast:
                    calendarEventsBetweenCallbacks = 10000;
                    break;
                case ModelItem.Silent:
                {
                    calendarEventsBetweenCallbacks = 10000;
                    break;
                }
                default:
                    break;
            }
        }

        // When a run is already in progress, no new run is built: only the callback interval and
        // execution mode of the existing clock are updated.
        if (IsRunEnding())
        {
            if (ActiveModel?.GetRunClock() != null)
            {
                ActiveModel.GetRunClock().SetEventsBetweenCallbacks(calendarEventsBetweenCallbacks);
                ActiveModel.GetRunClock().SetModelingMode(interactiveExecutionMode);
                ActiveModel.ReportInfo(runningMode);
            }

            this.A(runningMode);
            return;
        }

        bool testRunConditions = false;

        runAborted = false;
        if (Be() == false)
        {
            GetSettings().Flush();

            // Each new run asks for one more run than the previous count, for example from 1 to 2.
            // The counter advances only when ExecuteRun succeeds.
            int nextRunsRequested = replicationIndex + 1;
            // Runs that generate neural network training data take their replication number from a
            // separate setting; all other modes use the specific replication number.
            int replicationNumberForRun = runMode == RunMode.GenerateNeuralNetworkTrainingData ? GetSettings().SpecificReplicationNumber : GetSettings().SpecificReplicationNumber;
            testRunConditions = ExecuteRun(replicationNumberForRun, nextRunsRequested,
                runMode, moveBeforeEndingRun, R.InvokeCallback, skipInteractiveInitializationOfClonedItems, interactiveExecutionMode);
            if (testRunConditions == false)
                return;
            replicationIndex = nextRunsRequested;
        }

        ActiveModel.SetStopped(moveBeforeEndingRun);

        // skip execution if the run was cancelled in the meantime
        if (!runAborted)
        {
            this.A(runningMode);
            try
            {
                if (ActiveModel != null)
                {
                    ActiveModel.SetCurrentPhase(SimulationRun.RunPhase.Running);
                    // A run meant to pause is marked Completed during execution. The finally block
                    // always returns the phase to Setup, even when execution throws.
                    if (isIntentionToPause)
                        ActiveModel.SetCurrentPhase(SimulationRun.RunPhase.Completed);
                }

                if (ActiveModel != null && (!testRunConditions || !ActiveModel.GetRunClock().IsStopRequested()))
                {
                    ActiveModel.ReportInfo(runningMode);
                    // A MinCallbacksPerSecond of zero or less passes no interval. For example, a
                    // value of 4 gives a callback at least every 0.25 seconds.
                    ActiveModel.GetRunClock().RunWithCallbacks(R.InvokeAndRefresh, calendarEventsBetweenCallbacks, default(CancellationToken), GetSettings().MinCallbacksPerSecond <= 0 ? (TimeSpan?)null : TimeSpan.FromSeconds(1d / GetSettings().MinCallbacksPerSecond), interactiveExecutionMode);
                }
            }
            finally
            {
                if (ActiveModel != null)
                    ActiveModel.SetCurrentPhase(SimulationRun.RunPhase.Setup);
            }

            RaiseRefreshed();
        }

        if (Be() && runningMode != ModelItem.Silent)
            NotifyUpdated();

        NotifyStateChanged();

        // The run is ended automatically only when the clock reports its end, one more condition
        // holds, and StopAtEndOfRun is set.
        if (ActiveModel != null && ActiveModel.GetRunClock().r() && Ba().BF() && GetSettings().StopAtEndOfRun)
            EndRunSafely(false);
    }

    /// <summary>
    /// Continues the replication from where it was last paused.
    /// </summary>
    public void RunToCompletion()
    {
        RunInteractive(null, RunMode.InteractiveMode, int.MaxValue);
    }

    /// <summary>
    /// Run the model until the specified time elapses
    /// </summary>
    public void AdvanceTime(double simulationTime)
    {
        // When no run is active, one run is built first; if that build fails, time is not
        // advanced.
        var validRun = Be() || ExecuteRun(GetSettings().SpecificReplicationNumber, 1);

        if (!validRun) return;

        ActiveModel?.GetRunClock().RunUntil(simulationTime);
        NotifyStateChanged();
    }

    /// <summary>
    /// Determines if the run currently in progress can be run.
    /// </summary>
    public bool CanStartPlanningRun()
    {
        if (!IsEnabled()) return false;
        if (IsRunning2()) return false;
        if (GetValidationErrors().Count > 0) return false;
        if (!Ba().BR()) return false;
        if (Be())
        {
            // if paused, we cant run while event monitoring
            if (ActiveModel?.GetRunClock().r() == true) return false;
        }

        // A planning run cannot start while a pause is requested or in place.
        if (callbackMode != CallbackMode.None)
            return false;

        return true;
    }

    /// <summary>
    /// Ends the replication at the current simulation time and evaluates the ending process logic.
    /// </summary>
    public void StepRun(RunMode runMode = ExperimentRunner.RunMode.InteractiveMode)
    {
        if (!Be())
        {
            GetSettings().Flush();
            if (!ExecuteRun(GetSettings().SpecificReplicationNumber, 1, RunMode.InteractiveMode, false, null, false,
                GetExecutionMode(RunMode.InteractiveMode, true), true)) return;
        }

        // An ending run is cancelled before stepping, so only a single step runs and not the rest
        // of the run.
        if (IsRunEnding())
            CancelRun();

        try
        {
            if (ActiveModel != null)
            {
                ActiveModel.SetCurrentPhase(SimulationRun.RunPhase.Running);
                ActiveModel.GetRunClock().StepOnce();
            }
        }
        finally
        {
            if (ActiveModel != null)
                ActiveModel.SetCurrentPhase(SimulationRun.RunPhase.Setup);
        }
        NotifyUpdated();
        NotifyStateChanged();
    }

    /// <summary>
    /// Determines if the run currently in progress can be ended.
    /// </summary>
    public bool IsRunActive()
    {
        if (!IsRunEnding())
            return false;

        if (IsRunning2())
            return false;

        return true;
    }

    /// <summary>
    /// Pauses the simulation run at the current simulation time.
    /// </summary>
    public void CancelRun()
    {
        // runAborted is set even when no run is active yet, so a Run call that is still building
        // its run will skip execution.
        if (closeGate.A())
            runAborted = true;

        if (!IsRunActive())
            return;

        ActiveModel?.GetRunClock().PostOrPause(null);
        NotifyStateChanged();
    }

    public bool IsRunning() => Be();

    /// <summary>
    /// Ends the simulation run.
    /// </summary>
    public void EndRunSafely(bool neverThrowException = false)
    {
        // While a run is executing, only a cancel is requested; the run is neither ended nor
        // disposed on this call.
        if (IsRunning2())
        {
            CancelRun2();
            return;
        }

        try
        {
            if (ActiveModel != null)
            {
                // fire ending event
                try
                {
                    if (ActiveModel.GetRootRunSpace() != null)
                        ActiveModel.GetRootRunSpace().InitiateAllOnRunEndingProcesses();
                }
                catch
                {
                    if (neverThrowException == false)
                        throw;
                }
                if (CanContinue())
                    NotifyStateChanged();
            }
        }
        finally
        {
            if (IsRunEnding())
                CancelRun();

            try
            {
                // The replication counter resets unless the run is suspended, so a suspended run
                // keeps its count for the next run.
                if (ActiveModel == null || !ActiveModel.GetIsSuspended())
                    replicationIndex = 0;
                DisposeRun();
            }
            catch
            {
                if (neverThrowException == false)
                    throw;
            }
        }
    }

    public bool IsRunEnding() => IsRunning2() || (ActiveModel != null && ActiveModel.GetRunClock().IsRunning());

    /// <summary>
    /// Determines if the model can be changed.
    /// </summary>
    public bool CanContinue() => !IsRunEnding();

    /// <summary>
    /// Adds a handler that is invoked when the state of the run changes.
    /// </summary>
    public void AddStateChanged2(EventHandler value)
    {
        // Lock-free add: the combined delegate is stored only if the field still holds the value
        // read. Otherwise the loop retries with the newer value, so concurrent adds are not lost.
        EventHandler current = stateChanged3;
        EventHandler pluggedDelegate;
        do
        {
            pluggedDelegate = current;
            EventHandler replacement = (EventHandler)Delegate.Combine(pluggedDelegate, value);
            current = Interlocked.CompareExchange(ref stateChanged3, replacement, pluggedDelegate);
        }
        while (current != pluggedDelegate);
    }

    /// <summary>
    /// Removes a handler that is invoked when the state of the run changes.
    /// </summary>
    public void RemoveStateChanged2(EventHandler value)
    {
        EventHandler current = stateChanged3;
        EventHandler pluggedDelegate;
        do
        {
            pluggedDelegate = current;
            EventHandler removal = (EventHandler)Delegate.Remove(pluggedDelegate, value);
            current = Interlocked.CompareExchange(ref stateChanged3, removal, pluggedDelegate);
        }
        while (current != pluggedDelegate);
    }

    /// <summary>
    /// Updates all of the subscribers of the state change
    /// </summary>
    void NotifyStateChanged()
    {
        // Table states are not harvested for planning runs with animation. The planning and
        // interactive lists each refresh only in their own mode.
        if (GetRunMode() != ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation)
        {
            HarvestTableStates();
            HarvestTableTargets();
        }
        if (GetRunMode() == ExperimentRunner.RunMode.OperationalPlanningMode)
            PlanResultsWriter().A();
        else if (GetRunMode() == ExperimentRunner.RunMode.InteractiveMode)
            ResultsWriter().A();
        if (stateChanged3 != null)
            stateChanged3(this, EventArgs.Empty);
    }

    /// <summary>
    /// Collects information from all states and stores it in the appropriate state information records.
    /// </summary>
    public void HarvestTableStates()
    {
        if (ActiveModel != null && ActiveModel.GetRootRunSpace() != null)
        {
            using (GetFacilityModel().BeginUpdateScope())
            {
                {
                    var start = DateTime.Now;
                    if (ActiveModel.GetRootRunSpace().ObjectProcesses != null)
                        foreach (global::App.Expressions3.RunSpaceManager s in ActiveModel.GetRootRunSpace().ObjectProcesses)
                            if (s is not null)
                            {
                                s.GetModel().A(s, GetRunMode());
                            }

                    Trace.WriteLine(string.Format("Harvested all table states for {0} in {1}", Name, DateTime.Now - start));
                }

                {
                    var start = DateTime.Now;
                    foreach (Table2 row in GetFacilityModel().GetTables())
                    {
                        // The result bound and revision depend on the run mode, so planning and
                        // interactive results are tracked apart; bindings reset only when a column
                        // changed.
                        var changeDay = GetRunMode() == ExperimentRunner.RunMode.OperationalPlanningMode ? TargetResultCache.ResultBound.Range : TargetResultCache.ResultBound.Upper;
                        int effectiveRevision = GetRunMode() == RunMode.OperationalPlanningMode ? GetFacilityModel().GetPendingCountC() : GetFacilityModel().GetPendingCountA();
                        if (row.GetExportTracker().UpdateColumn(ActiveModel.GetRootRunSpace(), changeDay, effectiveRevision))
                            row.NotifyBindingsReset();
                    }
                    Trace.WriteLine(string.Format("Harvested all table targets for {0} in {1}", Name, DateTime.Now - start));
                }
            }
        }
    }

    /// <summary>
    /// Updates all of the statistical information for this model.
    /// </summary>
    void HarvestTableTargets()
    {
        if (ActiveModel != null && ActiveModel.GetRootRunSpace() != null)
        {
            if (GetRunMode() == ExperimentRunner.RunMode.OperationalPlanningMode)
            {
                RefreshStatistics(GetSecondaryDispatcher().GetReturnValues());
                GetResourceStatistics().a();
                GetStatisticsCollector().B();
                previousIndex = GetFacilityModel().GetPendingCountC();
            }
            else
            {
                RefreshStatistics(GetPrimaryDispatcher().GetReturnValues());
                selectedIndex = GetFacilityModel().GetPendingCountA();
            }
        }

        // The data revision is recorded only while cancelSource is set; otherwise it stays at its
        // old value, such as -1.
        if (cancelSource != null)
        {
            currentIndex = GetFacilityModel().GetPendingCountD();
        }
    }

    /// <summary>
    /// Updates the specified binding list with up to date information about the current model.
    /// </summary>
    void RefreshStatistics(BindingList<Dorvetec.Containers.StatisticsReturnValue> models)
    {
        var annotations = new ArchiveBase(reportFilter, 0);
        ActiveModel?.GetRootRunSpace().GetReportedStatistics(annotations);

        // List change events are suspended during the rebuild and then restored, followed by a
        // single reset, so bound grids refresh once instead of once per row.
        var lastRaiseListChangedEvents = models.RaiseListChangedEvents;
        models.RaiseListChangedEvents = false;
        try
        {
            models.Clear();
            foreach (Dorvetec.Containers.StatisticsReturnValue annotation in annotations.A())
            {
                // Statistics that are not marked interesting, or whose value is NaN, are left out
                // of the list.
                if (annotation.IsInteresting && !double.IsNaN(annotation.Value))
                {
                    models.Add(new Dorvetec.Containers.StatisticsReturnValue(annotation.Identifier, 0, annotation.Value, annotation.UnitType, this));
                }
            }
        }
        finally
        {
            models.RaiseListChangedEvents = lastRaiseListChangedEvents;
        }

        models.ResetBindings();
    }

    /// <summary>
    /// Gets the list of experiments that reference this model.
    /// </summary>
    public BindingList<Experiment2> GetExperiments()
    {
        return elementList;
    }

    /// <summary>
    /// Adds a handler that is invoked when an experiment is added.
    /// </summary>
    public void AddReplacementRequested(EventHandler<App.Diagnostics.ElementChildEventArgs> value)
    {
        EventHandler<App.Diagnostics.ElementChildEventArgs> current = tableAdded;
        EventHandler<App.Diagnostics.ElementChildEventArgs> pluggedDelegate;
        do
        {
            pluggedDelegate = current;
            EventHandler<App.Diagnostics.ElementChildEventArgs> replacement = (EventHandler<App.Diagnostics.ElementChildEventArgs>)Delegate.Combine(pluggedDelegate, value);
            current = Interlocked.CompareExchange(ref tableAdded, replacement, pluggedDelegate);
        }
        while (current != pluggedDelegate);
    }

    /// <summary>
    /// Removes a handler that is invoked when an experiment is added.
    /// </summary>
    public void RemoveReplacementRequested(EventHandler<App.Diagnostics.ElementChildEventArgs> value)
    {
        EventHandler<App.Diagnostics.ElementChildEventArgs> current = tableAdded;
        EventHandler<App.Diagnostics.ElementChildEventArgs> pluggedDelegate;
        do
        {
            pluggedDelegate = current;
            EventHandler<App.Diagnostics.ElementChildEventArgs> replacement = (EventHandler<App.Diagnostics.ElementChildEventArgs>)Delegate.Remove(pluggedDelegate, value);
            current = Interlocked.CompareExchange(ref tableAdded, replacement, pluggedDelegate);
        }
        while (current != pluggedDelegate);
    }

    /// <summary>
    /// Adds a handler that is invoked when an experiment is moved.
    /// </summary>
    public void AddCompleted(Action<Experiment2, int> value)
    {
        Action<Experiment2, int> current = tableChanged;
        Action<Experiment2, int> pluggedDelegate;
        do
        {
            pluggedDelegate = current;
            Action<Experiment2, int> replacement = (Action<Experiment2, int>)Delegate.Combine(pluggedDelegate, value);
            current = Interlocked.CompareExchange(ref tableChanged, replacement, pluggedDelegate);
        }
        while (current != pluggedDelegate);
    }

    /// <summary>
    /// Removes a handler that is invoked when an experiment is moved.
    /// </summary>
    public void RemoveCompleted(Action<Experiment2, int> value)
    {
        Action<Experiment2, int> current = tableChanged;
        Action<Experiment2, int> pluggedDelegate;
        do
        {
            pluggedDelegate = current;
            Action<Experiment2, int> replacement = (Action<Experiment2, int>)Delegate.Remove(pluggedDelegate, value);
            current = Interlocked.CompareExchange(ref tableChanged, replacement, pluggedDelegate);
        }
        while (current != pluggedDelegate);
    }

    /// <summary>
    /// Adds a handler that is invoked when an experiment is removed.
    /// </summary>
    public void AddCompleted(Action<Experiment2> value)
    {
        Action<Experiment2> current = tableRemoved;
        Action<Experiment2> pluggedDelegate;
        do
        {
            pluggedDelegate = current;
            Action<Experiment2> replacement = (Action<Experiment2>)Delegate.Combine(pluggedDelegate, value);
            current = Interlocked.CompareExchange(ref tableRemoved, replacement, pluggedDelegate);
        }
        while (current != pluggedDelegate);
    }

    /// <summary>
    /// Removes a handler that is invoked when an experiment is removed.
    /// </summary>
    public void RemoveCompleted(Action<Experiment2> value)
    {
        Action<Experiment2> current = tableRemoved;
        Action<Experiment2> pluggedDelegate;
        do
        {
            pluggedDelegate = current;
            Action<Experiment2> replacement = (Action<Experiment2>)Delegate.Remove(pluggedDelegate, value);
            current = Interlocked.CompareExchange(ref tableRemoved, replacement, pluggedDelegate);
        }
        while (current != pluggedDelegate);
    }

    /// <summary>
    /// Passes an experiment's run progress on to the runner's run messages.
    /// </summary>
    void A(object sender, global::AddInContexts.StatusMessageEventArgs e)
    {
        DebugModelOutputEvent?.Invoke(this, e);
    }

    /// <summary>
    /// Passes an experiment's messages on to the runner's results messages.
    /// </summary>
    void a(object sender, global::AddInContexts.StatusMessageEventArgs e)
    {
        ResultsModelOutputEvent?.Invoke(this, e);
    }

    void SubscribeTable(Experiment2 experiment, int index)
    {
        experiment.ProgressRaised += A;
        experiment.MessagePosted += a;
        if (tableAdded != null)
            tableAdded(this, new App.Diagnostics.ElementChildEventArgs(experiment, index));
    }

    void OnTableChanged(Experiment2 experiment, int index)
    {
        if (tableChanged != null)
            tableChanged(experiment, index);
    }

    void UnsubscribeTable(Experiment2 experiment)
    {
        if (experiment != null)
            experiment.ProgressRaised -= A;

        if (experiment != null)
            experiment.MessagePosted -= a;

        if (tableRemoved != null)
            tableRemoved(experiment);
    }

    /// <summary>
    /// Adds a new experiment to this simulation model.  Note this will also invoke ExperimentAdded.
    /// </summary>
    public Experiment2 AddExperiment()
    {
        // we need to create the new experiment AND add it to the model!
        Experiment2 result = new Experiment2(NextExperimentName(), this);
        // The experiment is added to the list before the two AddNew calls and the CancelNew below,
        // so it already belongs to the model when they run.
        GetExperiments().Add(result);
        int index = GetExperiments().IndexOf(result);

        ((IBindingList)result).AddNew();
        ((IBindingList)result).AddNew();
        ((ICancelAddNew)result).CancelNew(1);

        if (Model != null)
            Model.Bi();

        result.Bw().b();
        SubscribeTable(result, index);
        return result;
    }

    /// <summary>
    /// Retrieves a new name for an experiment that references this simulation model.
    /// </summary>
    string NextExperimentName()
    {
        int count = 1;
        string name;
        string failureReason = null;
        do
        {
            // Candidate names are Experiment1, Experiment2 and so on; the first one not already
            // taken is returned.
            name = string.Format("Experiment{0}", count++);
        }
        while (IsNameAvailable(name, ref failureReason) == false);
        return name;
    }

    /// <summary>
    /// Retrieves a new name for an experiment based on baseName that references this simulation model.
    /// </summary>
    public string GenerateUniqueName(string baseName)
    {
        int count = 1;
        string name;
        string failureReason = null;
        do
        {
            // The first candidate uses one format and later candidates another; the count is
            // passed into the format.
            name = string.Format(count == 1 ? ResourceStrings.ih() : ResourceStrings.iI(), baseName, count++);
        }
        while (IsNameAvailable(name, ref failureReason) == false);
        return name;
    }

    /// <summary>
    /// Determines if the specified name is unique relative to the experiments that reference this simulation model.
    /// </summary>
    internal bool IsNameAvailable(string name, ref string failureReason)
    {
        foreach (Experiment2 exp in GetExperiments())
            if (NameComparer.a(exp.Name, name))
            {
                failureReason = string.Format(ResourceStrings.ns(), name);
                return false;
            }

        return true;
    }

    /// <summary>
    /// Removes an experiment from the list of experiments that reference this simulation model.
    /// </summary>
    public ExperimentRemoval RemoveExperiment(Experiment2 experiment)
    {
        int index = GetExperiments().IndexOf(experiment);
        // Removing an experiment that is not in the list throws. The returned descriptor keeps the
        // old index so the removal can be undone.
        if (!GetExperiments().Remove(experiment))
            throw new ArgumentException();

        if (Model != null)
            Model.Bi();

        UnsubscribeTable(experiment);
        foreach (ObjectInstance wrapper in experiment.BX())
            GetValidationErrors().RemoveEntries((IGridObject)wrapper);

        foreach (ExperimentResponse wrapper in experiment.Responses())
            GetValidationErrors().RemoveEntries((IGridObject)wrapper);

        foreach (ExperimentConstraint wrapper in experiment.Parameters())
            GetValidationErrors().RemoveEntries((IGridObject)wrapper);

        experiment.Bw().b();
        return new ExperimentRemoval(this, experiment, index);
    }

    /// <summary>
    /// Adds the specified experiment to the list of experiments that reference this simulation model.
    /// </summary>
    public Experiment2 RestoreExperiment(ExperimentRemoval experimentDescriptor)
    {
        // A restore is rejected when the descriptor belongs to another runner or the experiment is
        // already present.
        if (experimentDescriptor.Owner != this)
            throw new ArgumentException();

        if (GetExperiments().Contains(experimentDescriptor.Target))
            throw new ArgumentException();

        // The stored index is capped at the current count, so restoring into a shorter list
        // appends instead of throwing.
        GetExperiments().Insert(Math.Min(GetExperiments().Count, experimentDescriptor.Index), experimentDescriptor.Target);

        if (Model != null)
            Model.Bi();

        Experiment2 result = experimentDescriptor.Target;
        SubscribeTable(result, experimentDescriptor.Index);

        foreach (ObjectInstance wrapper in result.BX())
            GetValidationErrors().A((IGridObject)wrapper, true, true);

        foreach (ExperimentResponse wrapper in result.Responses())
            GetValidationErrors().A((IGridObject)wrapper, true, true);

        foreach (ExperimentConstraint wrapper in result.Parameters())
            GetValidationErrors().A((IGridObject)wrapper, true, true);

        return result;
    }

    /// <summary>
    /// Moves the specified experiment so it is at the specified index.
    /// </summary>
    public void MoveExperiment(Experiment2 experiment, int index)
    {
        // An experiment not in the list is not inserted, but the moved notice is still raised.
        if (GetExperiments().Remove(experiment))
            GetExperiments().Insert(index, experiment);

        OnTableChanged(experiment, index);
    }

    /// <summary>
    /// Revision number harvested by the last interactive run
    /// </summary>
    public int GetInteractiveVersion() => selectedIndex;

    /// <summary>
    /// A non-null value from GOG's check takes priority. Otherwise the interactive results are
    /// stale only when a revision has been recorded (not -1) and it differs from the current one.
    /// </summary>
    public string InteractiveStaleReason => GetFacilityModel().ParentElement != null && GetFacilityModel().ParentElement.HasDefinitionChanges() ? ResourceStrings.rV() : selectedIndex != -1 && selectedIndex != GetFacilityModel().GetPendingCountA() ? ResourceStrings.rv() : null;

    /// <summary>
    /// Unique ID of the last interactive run.
    /// </summary>
    public Guid GetInteractiveRunId() => interactiveRunId;

    void SetInteractiveRunId(Guid value) => interactiveRunId = value;

    /// <summary>
    /// The time the last interactive run was started.
    /// </summary>
    public DateTime GetInteractiveStart() => interactiveStartTime;

    void SetInteractiveStart(DateTime value) => interactiveStartTime = value;

    /// <summary>
    /// Unique ID of the last planning run.
    /// </summary>
    public Guid GetPlanningRunId() => planningRunId;

    void SetPlanningRunId(Guid value) => planningRunId = value;

    /// <summary>
    /// The time the last planning run was started.
    /// </summary>
    public DateTime GetPlanningStart() => planningStartTime;

    void SetPlanningStart(DateTime value) => planningStartTime = value;

    /// <summary>
    /// Call when starting an interactive run: a new result set, its logs emptied.
    /// </summary>
    void InitializeInteractiveRun()
    {
        SetInteractiveRunId(Guid.NewGuid());
        SetInteractiveStart(DateTime.UtcNow);
        ResultsWriter().Clear();
    }

    /// <summary>
    /// Call when starting a planning run: a new result set, its logs emptied.
    /// </summary>
    void InitializePlanningRun()
    {
        SetPlanningRunId(Guid.NewGuid());
        SetPlanningStart(DateTime.UtcNow);
        PlanResultsWriter().Clear();
    }

    /// <summary>
    /// The revision number harvested by the last planning run.
    /// </summary>
    public int GetPlanningVersion() => previousIndex;

    public string PlanningStaleReason => previousIndex != -1 && previousIndex != GetFacilityModel().GetPendingCountC() ? ResourceStrings.aBj() : null;

    /// <summary>
    /// The revision number recorded for the data
    /// </summary>
    public int GetDataVersion() => currentIndex;

    public string DataStaleReason => currentIndex != -1 && currentIndex != GetFacilityModel().GetPendingCountD() ? ResourceStrings.aGi() : null;

    public string StaleReason
    {
        get
        {
            string localError = PlanningStaleReason;
            string experimentError = DataStaleReason;

            // When exactly one reason is set, that reason is returned; when both are set, a
            // combined message is returned instead.
            if (!ReferenceEquals(experimentError, null) && ReferenceEquals(localError, null))
                return experimentError;

            if (!ReferenceEquals(localError, null) && ReferenceEquals(experimentError, null))
                return localError;

            if (!ReferenceEquals(localError, null) && !ReferenceEquals(experimentError, null))
                return ResourceStrings.aBJ();

            return null;
        }
    }

    /// <summary>
    /// Indicates if the planning revision has changed since the last planning run.
    /// </summary>
    public bool HasPlanningChanged() => previousIndex != GetFacilityModel().GetPendingCountC();

    /// <summary>
    /// Indicates if the data revision has changed since it was last recorded.
    /// </summary>
    public bool HasDataChanged() => currentIndex != -1 && currentIndex != GetFacilityModel().GetPendingCountD();

    /// <summary>
    /// Indicates if the recorded data revision is current.
    /// </summary>
    public bool IsDataCurrent() => currentIndex != -1 && !HasDataChanged();

    public ExperimentRunner ParentRun
    {
        get => parentRun;
        internal set => parentRun = value;
    }

    /// <summary>
    /// Indicates if this runner has a parent.
    /// </summary>
    public bool HasParentRun() => parentRun != null;

    /// <summary>
    /// Determines if the parent of this runner is the specified one
    /// </summary>
    public bool IsChildOf(ExperimentRunner aa) => parentRun == aa;

    public bool IsNested() => isNested;

    public void SetNested(bool value)
    {
        isNested = value;
        // Statistics bindings are reset so views bound to the collector reflect the new nesting.
        GetStatisticsCollector().ResetBindings();
    }

    public ExperimentRunner NextRun
    {
        get => nextRun;
        set
        {
            nextRun = value;
            GetStatisticsCollector().ResetBindings();
        }
    }

    public bool IsFinishing() => endRequested;

    void ResetPlanningViews()
    {
        foreach (Table2 row in GetFacilityModel().GetTables())
        {
            row.GetExportTracker().ResetRange();
            row.GetNameStore().d().ResetBindings();
        }
    }

    void ResetViews()
    {
        foreach (Table2 row in GetFacilityModel().GetTables())
        {
            row.GetExportTracker().ResetLower();
            row.GetNameStore().d().ResetBindings();
        }
    }

    void ClearViews()
    {
        foreach (Table2 row in GetFacilityModel().GetTables())
        {
            row.GetExportTracker().ResetUpper();
            row.GetNameStore().d().ResetBindings();
        }
    }

    /// <summary>
    /// Runs this model in operational planning mode and reports the outcome.
    /// Returns True if running completes without any errors, or False otherwise.
    /// </summary>
    public bool RunPlanning(CalendarCore.Callback callback, GalteZa.RunPlanOptions options = null)
    {
        bool operationalPlanSucceded = false;

        if (Model?.BU() != true)
            return operationalPlanSucceded;

        if (Be())
        {
            EndRunSafely();
        }

        // Runs repeat while replicationIndex stays above zero. A run that finishes sets it to 0
        // and counts as success; a run still active is ended, and ending it resets the counter
        // unless the run is suspended.
        var startTime = DateTime.UtcNow;
        do
        {
            bool testRunConditions = true;
            // AllowDesignErrors is passed on as the third RunSilent argument, which fills its
            // skipInteractiveInitializationOfClonedItems parameter.
            if (options?.AllowDesignErrors == true)
                testRunConditions = false;
            RunSilent(callback, RunMode.OperationalPlanningMode, testRunConditions);
            if (Be())
            {
                EndRunSafely(false);
            }
            else
            {
                // we really succeeded as well, so need to set this flag
                operationalPlanSucceded = true;
                replicationIndex = 0;
            }
        }
        while (replicationIndex > 0);

        if (operationalPlanSucceded)
            RaiseStatus(ResourceStrings.afM());
        else
            RaiseStatus(ResourceStrings.afl());
        RaiseStatus(string.Format(ResourceStrings.aQV(), DateTime.UtcNow - startTime));

        // Export runs only when planning did not succeed.
        if(!operationalPlanSucceded)
            ExportBeforeRun();

        return operationalPlanSucceded;
    }

    /// <summary>
    /// Passes a run's callback on to the run clock, refreshing the runner's views after each call.
    /// </summary>
    private sealed class ActionRunner
    {
        public CalendarCore.Callback callback;

        public ExperimentRunner owner;

        public void InvokeCallback()
        {
            callback?.Invoke();
        }

        public void InvokeAndRefresh()
        {
            callback?.Invoke();
            owner.RaiseRefreshed();
        }
    }
}
