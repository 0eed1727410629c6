/*
 * Runs the active model and switches what the controller shows. RunAllRuns runs every shown runner
 * in turn and reports each result through a callback. Each run command has an Execute handler and
 * most have an Update handler that enables, checks or shows the command from the state of
 * ActiveRun. The run, fast-forward and plan handlers wrap the runner call in a HandleSet and a
 * command-dispatcher scope, and most handlers send runtime and planning exceptions to
 * HandleRuntimeError and any other exception to HandleUnrecoverableException, which also ends the
 * run. The active run, experiment and scenario are changed through setters where setting one to a
 * value clears the other two. Each of them has view containers cached in dictionaries, and
 * activeViewKey holds the view last shown.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using AgentPopulations;
using AgentStatistics;
using App.Adapters;
using App.Containers;
using App.Experimentation;
using App.Facility;
using App.ListViews;
using App.Memory;
using App.Model2;
using App.ResourceLogs;
using App.Tables;
using App.ViewStates;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using Engine;
using Dorvetec;
using GalteZa;
using App.Interop;
using App.Links;
using App.Support2;

namespace Commands
{
    /// <summary>
    /// Document
    /// </summary>
    internal sealed partial class ProjectController : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Runs models.
        /// </summary>
        /// <param name="oa">A method to call to write results.</param>
        /// <param name="ob">Whether warnings should be reduced during a run.</param>
        /// <returns>Whether everything ran.</returns>
        public bool RunAllRuns(Action<string> oa, bool ob)
        {
            // oc starts true and turns false for any runner that is skipped, stops short of its
            // end time or throws, so the result is true only if every shown runner reached its
            // end.
            bool oc = true;
            // Each runner has its own try, so a failure is reported and the loop goes on to the
            // next runner instead of stopping the batch.
            foreach (var od in GetProjectContext().Document.DXe.Where(DelegateCache.Instance.CanBeShown))
            {
                // The label joins the model and runner names, for example model "Line" and runner
                // "Base" give "Line.Base", and it is used in every message for that runner.
                var of = od.Model.Name + "." + od.Name;
                try
                {
                    // A run end type cast from 0 is reported as an infinite run length, so the
                    // runner is not started and counts as a failure.
                    if (od.GetSettings().RunEndType == (RunEndType)0)
                    {
                        oa(string.Format("Not running {0} due to infinite run length.", of));
                        oc = false;
                    }
                    else
                    {
                        oa(string.Format("Running {0}", of));
                        // The warning level is set for each runner before its run, so ob applies
                        // to all of them: level 3 when ob is true, otherwise level 1.
                        od.SetWarningLevel((WarningNotificationLevel)(ob ? 3 : 1));
                        // Wall-clock start time, used only to report the elapsed seconds on
                        // success.
                        DateTime og = DateTime.Now;
                        // No progress callback is passed and int.MaxValue is given as the limit
                        // argument, so the call returns only when the runner stops on its own.
                        od.RunFast(null, ExperimentRunner.RunMode.InteractiveMode, int.MaxValue, true, true);
                        // Success needs the run clock to equal the configured end time exactly.
                        // For example, a run set to 48 hours that stops at 40 is reported as
                        // failed at simulation time 40.
                        if (od.GetSettings().EndTimeHours == od.ActiveModel.GetRunClock().d())
                        {
                            TimeSpan oh = DateTime.Now - og;
                            // Elapsed time is rounded to one decimal, so 12.345 seconds is
                            // reported as 12.3.
                            oa(string.Format("Running {0} completed at simulation time {1}, actual run time: {2} seconds", of, od.ActiveModel.GetRunClock().d(), Math.Round(oh.TotalSeconds, 1)));
                        }
                        else
                        {
                            oa(string.Format("Running {0} failed at simulation time {1}", of, od.ActiveModel.GetRunClock().d()));
                            oc = false;
                        }
                    }
                }
                catch (Exception oi)
                {
                    // Only the message is written here, with no stack trace, and the loop
                    // continues with the next runner.
                    oa(string.Format("Running {0} failed with exception: {1}", of, oi.Message));
                    oc = false;
                }
            }

            return oc;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// An update handler that leaves its command disabled whatever the run state is.
        /// </summary>
        private void ClearCommandState(CommandItem oa)
        {
            oa.SetEnabled(false);
        }

        /// <summary>
        /// The session is created on first use and cached in commandHost, so every later call
        /// returns the same instance. When host is null, a null log is passed.
        /// </summary>
        public ModelSession GetProjectContext() => commandHost ?? (commandHost = new ModelSession(this, host?.Log));

        private AutoRecovery GetViewFactory() => viewFactory;

        /// <summary>
        /// Writes a log entry.
        /// </summary>
        /// <param name="oa">Text to write.</param>
        public void WriteLog(string oa)
        {
            // A missing host or log skips only the host log. The console line below is written in
            // every case.
            if (host != null && host.Log != null)
            {
                host.Log.LogMessage(oa);
            }

            Console.WriteLine(oa);
        }

        #region Active Program

        /// <summary>
        /// Gets the active program description.
        /// </summary>
        private string GetProjectNameOrDefault()
        {
            // A null or empty project name gives "[None]". ProjectName is called again to return
            // the value.
            if (!String.IsNullOrEmpty(ProjectName()))
            {
                return ProjectName();
            }

            return "[None]";
        }

        /// <summary>
        /// Gets the presenter for the active model.
        /// </summary>
        public AutoCompleteProvider GetRunPresenter()
        {
            // Falls back from the active run to the model document of the active experiment. With
            // neither, there is no presenter.
            ExperimentRunner oa = ActiveRun;
            if (oa == null && GetActiveExperiment() != null)
            {
                oa = GetActiveExperiment().ModelDocument();
            }

            if (oa == null)
            {
                return null;
            }

            // When the active link's facility host has exactly one selected object that is
            // attachable and attached, a new presenter is built for that object's attached
            // facility model on every call. This bypasses the cache below.
            if (GetActiveLink() != null && GetActiveLink().GetFacilityHost().GetSelection().IsSingle() && GetActiveLink().GetFacilityHost().GetSelection().GetFirst() is IAttachable && (GetActiveLink().GetFacilityHost().GetSelection().GetFirst() as IAttachable).IsAttached)
            {
                return new AutoCompleteProvider((GetActiveLink().GetFacilityHost().GetSelection().GetFirst() as IAttachable).AttachedObject.dVy as FacilityModel, this);
            }

            // Otherwise presenters are cached per runner in elementViews, so repeated calls for
            // one runner reuse the same presenter until DisposeModelView removes the entry.
            if (!elementViews.TryGetValue(oa, out AutoCompleteProvider ob))
            {
                ob = new AutoCompleteProvider(oa.GetFacilityModel(), this);
                elementViews[oa] = ob;
            }

            return ob;
        }

        /// <summary>
        /// Starts a two-minute countdown after which the run is ended.
        /// </summary>
        private void StartCountdown(ExperimentRunner oa)
        {
            // The countdown starts only when the runner, its Model, a true Model.BR() and a host
            // are all present. 2 * 60 * 1000 is 120000 milliseconds.
            if (oa != null)
            {
                if (oa.Model != null)
                {
                    if (oa.Model.BR())
                    {
                        if (host != null)
                        {
                            // The handle is kept in activeObject so that CancelCountdown can stop
                            // it. OnCountdownElapsed receives the runner as its argument.
                            activeObject = host.StartCountdown(2 * 60 * 1000, oa, OnCountdownElapsed);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the countdown.
        /// </summary>
        private void CancelCountdown()
        {
            // activeObject is cleared even when there is no host, so a later call does nothing.
            if (activeObject != null)
            {
                if (host != null)
                {
                    host.CancelCountdown(activeObject);
                }

                activeObject = null;
            }
        }

        /// <summary>
        /// Ends the run once the countdown has elapsed.
        /// </summary>
        private void OnCountdownElapsed(object oa)
        {
            // The countdown has fired, so its handle is dropped before the run ends and
            // CancelCountdown will not try to cancel it.
            activeObject = null;
            ExperimentRunner ob = oa as ExperimentRunner;
            if (ob != null)
            {
                // The argument is the runner given to StartCountdown. Anything else leaves the run
                // as it is.
                ob.EndRunSafely(false);
            }
        }

        #endregion

        #region General

        /// <summary>
        /// Raises runStateChanged with this controller as sender and empty arguments. Nothing
        /// happens when there are no subscribers.
        /// </summary>
        internal void RaiseRunStateChanged()
        {
            if (runStateChanged != null)
            {
                runStateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether the active model is running, so that it cannot be changed (CanContinue is
        /// false): the facility view hides its library of objects to place meanwhile, checking
        /// again whenever the run state changes.
        /// </summary>
        public bool IsActiveModelRunning() => ActiveRun != null && !ActiveRun.CanContinue();

        #endregion

        #region Run

        /// <summary>
        /// Run is enabled while the run can resume or is active. Its checked value follows
        /// IsRunEnding, which ExecuteRun treats as the pause case. "== true" turns a missing run
        /// into false.
        /// </summary>
        private void UpdateRunCommandState2(CommandItem oa)
        {
            oa.SetEnabled(ActiveRun != null && (ActiveRun.CanResumeRun() || ActiveRun.IsRunActive()));
            oa.SetCurrentValue(ActiveRun?.IsRunEnding() == true);
        }

        private void ExecuteRun(CommandItem oa)
        {
            // The closure carries the owner and the dispatcher scope. Its Run method is handed to
            // the runner as the progress callback.
            var ob = new RefreshOnSelectionClosure();
            ob.Owner = this;
            try
            {
                if (ActiveRun == null)
                {
                    return;
                }

                // While the run is ending, the same command pauses it through CancelRun instead of
                // starting a run.
                if (ActiveRun.IsRunEnding())
                {
                    WriteLog("Pause run");
                    ActiveRun.CancelRun();
                    return;
                }

                // The plan is animated only when GetViewForType43 returns a view. Otherwise the
                // run is interactive.
                ExperimentRunner.RunMode od = ExperimentRunner.RunMode.InteractiveMode;
                if (GetViewForType43() != null)
                {
                    od = ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation;
                }

                // While this scope is open, the host shows that user code is running. Disposing it
                // at the end of the using clears that.
                using (new HandleSet(host, GetEngine()))
                {
                    WriteLog(od == ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation ? "Run (animate Plan)" : "Run");
                    // The dispatcher scope is opened just before the run and disposed in the
                    // finally, even when the run throws. If BeginScope itself throws, Refresher
                    // stays null and the null check skips disposal.
                    ob.Refresher = GetCommandDispatcher().BeginScope();
                    try
                    {
                        // The lock state comes from IsEnabled and is set again before every run,
                        // so it always follows the current setting.
                        ActiveRun.SetLocked(IsEnabled());
                        ActiveRun.RunInteractive(new CalendarCore.Callback(ob.Run), od, int.MaxValue);
                    }
                    finally
                    {
                        if (ob.Refresher != null)
                            ((IDisposable)ob.Refresher).Dispose();
                    }
                }
            }
            catch (DorvetecRuntimeException titanic_err)
            {
                // Runtime and planning exceptions end the run through HandleRuntimeError. Their
                // catches come before the general one, which reports anything else as
                // unrecoverable.
                HandleRuntimeError(titanic_err);
            }
            catch (ExperimentRunner.PlanningException generic_err)
            {
                HandleRuntimeError(generic_err);
            }
            catch (Exception err)
            {
                HandleUnrecoverableException(err);
            }
        }

        /// <summary>
        /// Step is enabled only while the runner can run non-interactively. With no runner it is
        /// disabled.
        /// </summary>
        private void UpdateStepState(CommandItem oa)
        {
            oa.SetEnabled(ActiveRun != null ? ActiveRun.CanRunNonInteractive() : false);
        }

        /// <summary>
        /// Resets the active model: the run in progress ends and the run starts again from its
        /// beginning (the model load action's Reset, offered while the model is ready to run).
        /// </summary>
        private void ExecuteReset(CommandItem oa)
        {
            try
            {
                // The log line is written before RestartRun, so a failed reset is still logged.
                WriteLog("Reset");
                ActiveRun.RestartRun();
            }
            catch (DorvetecRuntimeException oe)
            {
                HandleRuntimeError(oe);
            }
            catch (ExperimentRunner.PlanningException of)
            {
                HandleRuntimeError(of);
            }
            catch (Exception og)
            {
                HandleUnrecoverableException(og);
            }
        }

        /// <summary>
        /// Works like ExecuteRun, except that the mode is chosen before the try, RunFast is used,
        /// and there is no pause case.
        /// </summary>
        private void ExecuteFastForward(CommandItem oa)
        {
            var ob = new RefreshOnSelectionAkaClosure();
            ob.Owner = this;
            var od = ExperimentRunner.RunMode.InteractiveMode;
            if (GetViewForType43() != null)
            {
                od = ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation;
            }

            try
            {
                using (var oe = new HandleSet(host, GetEngine()))
                {
                    WriteLog(od == ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation ? "Fast forward (animate Plan)" : "Fast forward");
                    ob.Refresher = GetCommandDispatcher().BeginScope();
                    try
                    {
                        ActiveRun.SetLocked(IsEnabled());
                        // oe.IsLogging() decides whether this run writes its run-time log. It is
                        // false when the scope has no engine.
                        ActiveRun.RunFast(new CalendarCore.Callback(ob.Run), od, int.MaxValue, oe.IsLogging(), true);
                    }
                    finally
                    {
                        if (ob.Refresher != null)
                            ((IDisposable)ob.Refresher).Dispose();
                    }
                }
            }
            catch (DorvetecRuntimeException titanic_err)
            {
                HandleRuntimeError(titanic_err);
            }
            catch (ExperimentRunner.PlanningException generic_err)
            {
                HandleRuntimeError(generic_err);
            }
            catch (Exception err)
            {
                HandleUnrecoverableException(err);
            }
        }

        /// <summary>
        /// Fast forward is enabled only when the runner reports CanStartPlanningRun. With no runner
        /// it is disabled.
        /// </summary>
        private void UpdateFastForwardState(CommandItem oa)
        {
            oa.SetEnabled(ActiveRun != null ? ActiveRun.CanStartPlanningRun() : false);
        }

        /// <summary>
        /// The clock of the active run's simulation, whose time and count of events run the
        /// stepping commands compare to step until either moves.
        /// </summary>
        private AgentStatistics.CalendarCore GetActiveRunClock() => ActiveRun.ActiveModel.GetRunClock();

        private void ExecuteFineStep(CommandItem oa)
        {
            // A suppressed fine step, while a model view of type 1, 2 or 43 is active, is run as a
            // coarse step instead.
            if (oa.IsSuppressed() && (IsModelViewActive((Dorvetec.DorvetecEnums.ModelViewType)1) || IsModelViewActive((Dorvetec.DorvetecEnums.ModelViewType)2) || IsModelViewActive((Dorvetec.DorvetecEnums.ModelViewType)43)))
            {
                ExecuteCoarseStep(oa);
                return;
            }

            try
            {
                WriteLog("Fine step");
                // As with Run, stepping while the run is ending pauses it instead of stepping.
                if (ActiveRun.IsRunEnding())
                {
                    ActiveRun.CancelRun();
                }
                else
                {
                    ActiveRun.SetLocked(IsEnabled());
                    // Modifier keys are read only when GetEngine().f() returns
                    // ProcessState.Cancelled. In every other state one event is stepped.
                    if (GetEngine().f() == ProcessState.Cancelled)
                    {
                        // "== true" makes a missing host or input helper count as no key pressed,
                        // so a plain single step follows.
                        if (host?.InputHelper?.CurrentModifierKeys.HasFlag(ColumnFlags.Shift) == true)
                        {
                            if (host?.InputHelper?.CurrentModifierKeys.HasFlag(ColumnFlags.Control) == true)
                            {
                                // With Shift and Control held, stepping repeats until the clock
                                // time moves. For example, with three events at time 5.0, all
                                // three run and the loop stops at the first step after 5.0.
                                double oc = GetActiveRunClock().CurrentTime();
                                // The loop has no step count limit. It ends only when the time
                                // differs or StepRun throws.
                                while (GetActiveRunClock().CurrentTime() == oc)
                                {
                                    ActiveRun.StepRun(ExperimentRunner.RunMode.InteractiveMode);
                                }
                            }
                            else
                            {
                                // With Shift alone, stepping repeats until the clock's generation
                                // count changes, so every step within the current generation runs.
                                int od = GetActiveRunClock().GetGeneration();
                                while (GetActiveRunClock().GetGeneration() == od)
                                {
                                    ActiveRun.StepRun(ExperimentRunner.RunMode.InteractiveMode);
                                }
                            }
                        }
                        else
                        {
                            ActiveRun.StepRun(ExperimentRunner.RunMode.InteractiveMode);
                        }
                    }
                    else
                    {
                        ActiveRun.StepRun(ExperimentRunner.RunMode.InteractiveMode);
                    }
                }
            }
            catch (DorvetecRuntimeException oe)
            {
                HandleRuntimeError(oe);
            }
            catch (ExperimentRunner.PlanningException of)
            {
                HandleRuntimeError(of);
            }
            catch (Exception og)
            {
                HandleUnrecoverableException(og);
            }
        }

        private void ExecuteCoarseStep(CommandItem oa)
        {
            // Unlike Run and Fast forward, no HandleSet is opened. Only the dispatcher scope is
            // held during the run.
            var ob = new RefreshOnSelectionAkDClosure();
            ob.Owner = this;
            // When a planning run cannot start, the command returns without logging anything.
            if (!ActiveRun.CanStartPlanningRun())
            {
                return;
            }

            ExperimentRunner.RunMode od = ExperimentRunner.RunMode.InteractiveMode;
            if (GetViewForType43() != null)
            {
                od = ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation;
            }

            WriteLog(od == ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation ? "Coarse step (animate Plan)" : "Coarse step");
            try
            {
                if (ActiveRun.IsRunEnding())
                {
                    ActiveRun.CancelRun();
                }
                else
                {
                    ob.Refresher = GetCommandDispatcher().BeginScope();
                    try
                    {
                        ActiveRun.SetLocked(IsEnabled());
                        // RunUntilPaused returns once the runner pauses. Progress reaches the
                        // closure through the callback.
                        ActiveRun.RunUntilPaused(new CalendarCore.Callback(ob.Run), od);
                    }
                    finally
                    {
                        if (ob.Refresher != null)
                            ((IDisposable)ob.Refresher).Dispose();
                    }
                }
            }
            catch (DorvetecRuntimeException oe)
            {
                HandleRuntimeError(oe);
            }
            catch (ExperimentRunner.PlanningException of)
            {
                HandleRuntimeError(of);
            }
            catch (Exception og)
            {
                HandleUnrecoverableException(og);
            }
        }

        /// <summary>
        /// Enabled and visible only in interactive mode. A missing run hides the command.
        /// </summary>
        private void UpdateInteractiveState(CommandItem oa)
        {
            var ob = ActiveRun != null && ActiveRun.GetRunMode() == ExperimentRunner.RunMode.InteractiveMode;
            oa.SetEnabled(ob);
            oa.SetVisible(ob);
        }

        /// <summary>
        /// A plan run needs an open document whose BU() is true, and a runner that can resume and
        /// is not IsRunning2.
        /// </summary>
        private bool CanRunPlan()
        {
            return GetProjectContext().Document != null && GetProjectContext().Document.BU() && ActiveRun != null && ActiveRun.CanResumeRun() && !ActiveRun.IsRunning2();
        }

        private void UpdateRunPlanState(CommandItem oa)
        {
            oa.SetEnabled(CanRunPlan());
        }

        /// <summary>
        /// Only the runtime exception is caught here, because RunPlan handles the other types
        /// itself. RunPlan's result is not used.
        /// </summary>
        private void ExecuteRunPlanCommand(CommandItem oa)
        {
            try
            {
                RunPlan(oa);
            }
            catch (DorvetecRuntimeException oc)
            {
                HandleRuntimeError(oc);
            }
        }

        /// <summary>
        /// The order is: reset and initialize with ColumnRole.Key and false, then run planning
        /// inside a HandleSet and dispatcher scope. ob stays false if the runner cannot resume or
        /// any step throws.
        /// </summary>
        private bool RunPlan(CommandItem oa)
        {
            var oc = new RefreshOnSelectionAkdClosure();
            oc.Owner = this;
            var ob = false;
            // When the run cannot resume, false is returned before anything is logged or reset.
            if (!ActiveRun.CanResumeRun()) return ob;

            try
            {
                WriteLog("Reset Plan");
                ActiveRun.ResetAndInitialize(App.Tables.Table2.ColumnRole.Key, false);
                using (new HandleSet(host, GetEngine()))
                {
                    WriteLog("Run Plan");
                    oc.Refresher = GetCommandDispatcher().BeginScope();
                    try
                    {
                        // The planning result becomes the return value. The second argument is
                        // null.
                        ob = ActiveRun.RunPlanning(new CalendarCore.Callback(oc.Run), null);
                    }
                    finally
                    {
                        if (oc.Refresher != null)
                            ((IDisposable)oc.Refresher).Dispose();
                    }
                }
            }
            catch (DorvetecGridDataExporterDataNotReadyException ojk)
            {
                HandleRuntimeError(ojk);
            }
            catch (DorvetecRuntimeException ogs)
            {
                HandleRuntimeError(ogs);
            }
            catch (ExperimentRunner.PlanningException objm)
            {
                HandleRuntimeError(objm);
            }
            catch (Exception ok)
            {
                HandleUnrecoverableException(ok);
            }

            // Garbage collection runs after success and failure alike, because every exception is
            // caught above and none is rethrown.
            ForceGarbageCollection();

            Trace.WriteLine("Finished run plan");
            return ob;
        }

        private void UpdateRunPlanEnabled(CommandItem oa)
        {
            oa.SetEnabled(CanRunPlan());
        }

        private bool IsPlanningMode()
        {
            // With no run, both comparisons are null against a mode, so the result is false.
            return ActiveRun?.GetRunMode() == ExperimentRunner.RunMode.OperationalPlanningMode || ActiveRun?.GetRunMode() == ExperimentRunner.RunMode.OperationalPlanningModeWithAnimation;
        }

        private void UpdatePlanningState(CommandItem oa)
        {
            var ob = IsPlanningMode();
            oa.SetEnabled(ob);
            oa.SetVisible(ob);
        }

        private void UpdateSimulationActive(CommandItem oa)
        {
            // Enabled when a run exists and IsRunning2 is false.
            oa.SetEnabled(ActiveRun != null && ActiveRun.IsRunning2() == false);
        }

        private void ExecuteResetPlan(CommandItem oa)
        {
            WriteLog("Reset Plan");
            // Unlike the reset inside RunPlan, this one uses ColumnRole.Value and true, and no
            // exception is caught here.
            ActiveRun.ResetAndInitialize(App.Tables.Table2.ColumnRole.Value, true);
        }

        /// <summary>
        /// Stop is offered while a run is built, paused or at its end, and while replications run.
        /// </summary>
        private void UpdateStopState(CommandItem oa)
        {
            // Enabled when the run reports either IsRunning or IsRunning2.
            oa.SetEnabled(ActiveRun != null && (ActiveRun.IsRunning() || ActiveRun.IsRunning2()));
        }

        /// <summary>
        /// Ends the run: its ending processes run and the run is released; the results harvested
        /// from it stay until they are cleared.
        /// </summary>
        private void ExecuteStop(CommandItem oa)
        {
            try
            {
                WriteLog("Stop");
                // EndRunSafely is called with no argument here. The error handlers pass true and
                // the countdown passes false.
                ActiveRun.EndRunSafely();
            }
            catch (DorvetecRuntimeException ob)
            {
                HandleRuntimeError(ob);
            }
            catch (Exception oc)
            {
                HandleUnrecoverableException(oc);
            }
        }

        private void ExecuteRunRiskAnalysis(CommandItem oa)
        {
            try
            {
                WriteLog("Run Risk Analysis");
                // Only planning exceptions thrown by this call are handled here. Any other
                // exception propagates to the caller.
                ActiveRun.RunAnalysisAsync(null);
            }
            catch (ExperimentRunner.PlanningException ob)
            {
                HandleRuntimeError(ob);
            }
        }

        private void ExecuteClearInteractiveResults(CommandItem oa)
        {
            WriteLog("Clear Interactive Results");
            // Logged before the reset. No exception is caught here.
            ActiveRun.ResetForPlanning();
        }

        #endregion

        #region Exception Handling

        /// <summary>
        /// Logs the message, shows it through the host with true as the second argument, then tries
        /// to end the run.
        /// </summary>
        private void HandleRuntimeError(Exception oa)
        {
            WriteLog(string.Format("Runtime Error: {0}", oa.Message));
            if (host != null)
            {
                host.NotifyError(oa.Message, true);
            }

            // Any exception from ending the run is swallowed, including when no run is active, so
            // this handler never throws from this step.
            try
            {
                ActiveRun.EndRunSafely(true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the exception details to the log.
        /// </summary>
        /// <param name="oa">The exception.</param>
        public void LogException(Exception oa)
        {
            WriteLog(string.Format("EXCEPTION: {0}", FormatExceptionDetails(oa)));
        }

        /// <summary>
        /// Forwards to LogException.
        /// </summary>
        public void a(Exception oa) => LogException(oa);

        /// <summary>
        /// Returns exception details.
        /// </summary>
        /// <param name="oa">The exception.</param>
        /// <returns>The formatted message, including stack trace.</returns>
        public static string FormatExceptionDetails(Exception oa)
        {
            // 1000 is only the starting capacity. The builder grows for longer traces.
            StringBuilder ob = new StringBuilder(1000);

            // The placeholder stays if reading StackTrace throws. A null stack trace is formatted
            // as an empty string.
            string oc = "[No available stack trace]";
            try
            {
                oc = oa.StackTrace;
            }
            catch
            {
            }

            // Layout is the type name, the message, a blank line, then the stack trace.
            ob.AppendFormat("{0}\n{1}\n\n{2}", oa.GetType().Name, oa.Message, oc);

            if (oa.InnerException != null)
            {
                // Inner exceptions are formatted recursively. For example, a wrapper around one
                // inner exception gives two blocks, each with its own stack trace.
                ob.AppendFormat("\nInner Exception:\n{0}", FormatExceptionDetails(oa.InnerException));
            }

            var od = oa as ReflectionTypeLoadException;
            if (od != null)
            {
                // For type load failures, the type names are joined with commas and the loader
                // messages one per line. Either part is "[None]" when its array is null.
                ob.AppendFormat("\nType Load Exception:\nTypes: {0}\nLoaderExceptions:\n{1}", od.Types != null ? string.Join(",", od.Types.Select(DelegateCache.Instance.GetTypeName)) : "[None]", od.LoaderExceptions != null ? string.Join(Environment.NewLine, od.LoaderExceptions.Select(DelegateCache.Instance.GetExceptionMessage)) : "[None]");
            }

            return ob.ToString();
        }

        /// <summary>
        /// Returns false for four stack trace patterns from the UI library's form frame painting,
        /// tooltip display (only with the window handle error message), taskbar list commit and
        /// picture painting. Any other exception, including one with an empty stack trace, is
        /// reported.
        /// </summary>
        private bool ShouldReportException(Exception oa)
        {
            string ob = oa.StackTrace;

            if (!string.IsNullOrWhiteSpace(ob) && ob.Contains("DevExpress.Skins.XtraForm.RibbonFormPainter.DrawFrameCore"))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(ob) && ob.Contains("DevExpress.Utils.ToolTipController.ShowHint") && oa.Message.Contains("Error creating window handle"))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(ob) && ob.Contains("DevExpress.Utils.Taskbar.Core.ICustomDestinationList.CommitList"))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(ob) && ob.Contains("DevExpress.XtraEditors.Drawing.PictureEditPainter.DrawImage") && ob.Contains("System.Drawing.Graphics.DrawImage"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only a 32-bit process can return true. It does so for an out-of-memory exception or a
        /// stack trace through CreateCompatibleDIB. A 64-bit process always gets false.
        /// </summary>
        private bool IsBitmapMemoryError(Exception oa)
        {
            if (Environment.Is64BitProcess)
            {
                return false;
            }

            if (oa is OutOfMemoryException)
            {
                return true;
            }

            if (oa.StackTrace.Contains("CreateCompatibleDIB"))
            {
                return true;
            }

            return false;
        }

        // The support address the other support e-mails use, and the subject of an exception
        // report (its argument is the report's timestamp).
        private const string ExceptionReportAddress = "support@vendor.example";
        private const string ExceptionReportTitleFormat = "Dorvetec Exception Report: {0}";

        /// <summary>
        /// Logs and reports an exception.
        /// </summary>
        /// <param name="oa">The exception.</param>
        /// <remarks>The report can be copied to the clipboard or sent by e-mail, optionally with a saved copy of the project.</remarks>
        public void ReportException(Exception oa)
        {
            // A null exception is ignored.
            if (oa is null)
            {
                return;
            }

            try
            {
                // Without a host, nothing is logged or reported at all.
                if (host != null)
                {
                    // Logging comes before the filters, so suppressed and memory errors still
                    // reach the log.
                    LogException(oa);

                    if (!ShouldReportException(oa))
                    {
                        return;
                    }

                    if (IsBitmapMemoryError(oa))
                    {
                        // A bitmap memory error gets only the localized notice, with no error file
                        // and no report.
                        host.NotifyError(LocalizedStrings.Jx(), false);
                        return;
                    }

                    // The error file is written before the user is asked anything, so it exists
                    // whatever they choose.
                    WriteErrorFile(oa);

                    // The host's answer decides below whether the report is copied, e-mailed or
                    // dropped.
                    var of = host.NotifyException(oa);
                    // r() returns ActiveRun, so the report names the active run, or "[None]"
                    // without one.
                    var og = r();
                    var oh = host?.OSName ?? string.Empty;
                    var oo = LocalizedStrings.BugReportEmailContent();
                    // Fourteen arguments fill indexes 0 to 13 of the localized template.
                    // Environment.Version fills both 6 and 11. The working set uses "#,#", so
                    // 123456789 bytes becomes "123,456,789" with a comma separator. The uptime is
                    // measured from the process start.
                    string oi = string.Format(
                        oo,
                        GetType().Assembly.GetName().Version.ToString(),
                        ProjectName(),
                        og == null ? "[None]" : og.Name,
                        Environment.OSVersion.ToString(),
                        oh,
                        Environment.Is64BitOperatingSystem,
                        Environment.Version,
                        Environment.Is64BitProcess,
                        CultureInfo.CurrentCulture.Name,
                        Environment.ProcessorCount,
                        Environment.WorkingSet.ToString("#,#"),
                        Environment.Version,
                        (DateTime.Now - Process.GetCurrentProcess().StartTime).ToString(),
                        FormatExceptionDetails(oa));
                    if (of == ExceptionResult.Option1)
                    {
                        // Option1 copies the report to the clipboard. The clipboard session is
                        // disposed when the using block ends.
                        using (IClipboardPayload od = CreateClipboardTarget.GetSession())
                        {
                            od.SetString(oi);
                        }
                    }
                    else if (of == ExceptionResult.Option2)
                    {
                        string oj = null;
                        // For Option2, a saved project copy is offered only when the document's
                        // Bp() is true and the user answers yes.
                        if (GetProjectContext().Document.Bp() && host.AskYesNoQuestion(LocalizedStrings.AskSaveProjectToHelpDebug()))
                        {
                            try
                            {
                                oj = host.GetTemporaryFileName(FileDialogMode.Option0);
                                // The project is saved to a temporary file. A failed save resets
                                // oj to null, so the mail is sent with a null attachment path.
                                SaveProject(oj, false, true, null, true, true, true);
                            }
                            catch
                            {
                                oj = null;
                            }
                        }

                        // The subject carries a 14-digit local timestamp running from year down to
                        // second.
                        host.SendEmailTo(ExceptionReportAddress, string.Format(ExceptionReportTitleFormat, DateTime.Now.ToString("yyyyMMddHHmmss")), oi, oj, true);
                    }
                }
            }
            catch (Exception ol)
            {
                // A failure while reporting is only traced and never rethrown to the caller.
                Trace.TraceError(
                    "Exception handling an exception. Message " +
                    ol.Message +
                    ", Stack trace: " +
                    ol.StackTrace);
            }
        }

        /// <summary>
        /// Reports a non-recoverable exception and ends the run.
        /// </summary>
        /// <param name="oa">The exception.</param>
        private void HandleUnrecoverableException(Exception oa)
        {
            // The exception is reported before the run is ended, so the report describes the state
            // as it was when the exception occurred.
            ReportException(oa);

            try
            {
                // Ending the run can fail too. That failure is traced instead of being reported
                // again.
                ActiveRun.EndRunSafely(true);
            }
            catch (Exception oc)
            {
                Trace.TraceError(
                    "Exception handling non-recoverable simulation exception. Message " +
                    oc.Message +
                    ", Stack trace: " +
                    oc.StackTrace);
            }
        }

        /// <summary>
        /// Writes the exception to a file without any user action.
        /// </summary>
        /// <param name="oa">The exception.</param>
        private void WriteErrorFile(Exception oa)
        {
            try
            {
                // The name falls back to "New Project" without a document and to "Unknown Model"
                // without a run's facility model.
                var ob = GetProjectContext()?.Document?.Name ?? "New Project";
                var oc = ActiveRun?.GetFacilityModel()?.Name ?? "Unknown Model";
                // When an experiment is active, the file is named after the facility model of the
                // experiment's model document instead.
                if (GetActiveExperiment() != null)
                {
                    oc = GetActiveExperiment().ModelDocument()?.GetFacilityModel()?.Name;
                }

                var od = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");

                // For example, project "Plant" and model "Line" give "Plant_Line_Error_" followed
                // by the timestamp with underscores between its parts, and ".txt".
                var oe = ob + "_" + oc + "_Error_" + od + ".txt";
                // The folder is WorkbenchModels\Errors under the user's Documents folder.
                var of = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "WorkbenchModels",
                    "Errors");
                if (!Directory.Exists(of))
                {
                    // CreateDirectory also creates any missing parent folders, so WorkbenchModels
                    // does not have to exist already.
                    Directory.CreateDirectory(of);
                }

                using (var og = new StreamWriter(Path.Combine(of, oe)))
                {
                    // Only the message and stack trace are written. Inner exceptions are not
                    // included.
                    og.WriteLine(oa.Message);
                    og.WriteLine(oa.StackTrace);
                }
            }
            catch (Exception oi)
            {
                // A failure to write the file is only traced, so ReportException goes on to ask
                // the user.
                Trace.TraceError("Exception writing exception to file. Message " + oi.Message + ", Stack trace: " + oi.StackTrace);
            }
        }

        #endregion

        #region Model

        /// <summary>
        /// Gets or sets the model currently in the Standard view.
        /// </summary>
        /// <value>
        /// The currently displayed model, <c>null</c> if no model is displayed.
        /// </value>
        // The active run under the names callers use.
        internal ExperimentRunner GetActiveModel() => ActiveRun;

        /// <summary>
        /// Another accessor for ActiveRun. ReportException uses it for the model name.
        /// </summary>
        internal ExperimentRunner r() => ActiveRun;

        /// <summary>
        /// The getter returns null while the controller is closing or when no document is open,
        /// even if activeElement still holds a runner.
        /// </summary>
        internal ExperimentRunner ActiveRun
        {
            get
            {
                if (isClosing)
                {
                    return null;
                }

                if (GetProjectContext().Document == null)
                {
                    return null;
                }

                return activeElement;
            }

            set
            {
                // Assigning a runner clears the experiment and the scenario first. Those setters
                // assign ActiveRun only when given a value, so they do not call back into this
                // setter.
                if (value != null)
                {
                    SetActiveExperiment(null);
                    SetActiveScenario(null);
                }

                // Assigning the current runner again does nothing, so no views change and no
                // events fire.
                if (activeElement != value)
                {
                    // A previous runner whose Be() is true has its run cancelled before it is
                    // replaced.
                    if (activeElement != null && activeElement.Be())
                    {
                        activeElement.CancelRun();
                    }

                    // The outgoing runner's controllers are refreshed before the field changes,
                    // and the incoming runner's are shown after it. Listeners are then notified
                    // with the new value, which may be null.
                    RefreshRepeatingControllers(activeElement);
                    activeElement = value;
                    ShowRepeatingControllers(activeElement);
                    NotifyRunChanged(activeElement);

                    // The host's static tool views are pointed at the new runner's container. When
                    // there is no container, for example with no runner or while isBusy stops one
                    // being created, all eight are set to null.
                    if (host != null)
                    {
                        if (host.StaticViewContainer != null)
                        {
                            App.ViewStates.TraceSource oa = null;
                            ElementListModel ob = null;
                            PropertyListPresenter oc = null;
                            NodeListBinder od = null;
                            IProfileModel oe = null;
                            OutputLogger of = null;
                            ContainerItemsSynchronizer og = null;
                            SelectionSynchronizer oh = null;
                            if (GetModelViewContainer() != null)
                            {
                                oa = GetModelViewContainer().StateMonitor;
                                ob = GetModelViewContainer().GeographicView;
                                oc = GetModelViewContainer().RuntimeTree;
                                od = GetModelViewContainer().OwnerTracker;
                                oe = GetModelViewContainer().ResourceTracker;
                                of = GetModelViewContainer().ResourceCapacityTracker;
                                og = GetModelViewContainer().ResourceGanttTracker;
                                oh = GetModelViewContainer().ResourceInfoTracker;
                            }

                            host.StaticViewContainer.SetCurrentTraceView(oa);
                            host.StaticViewContainer.SetCurrentWatchView(ob);
                            host.StaticViewContainer.SetCurrentErrorView(oc);
                            host.StaticViewContainer.SetCurrentBreakpointView(od);
                            host.StaticViewContainer.SetCurrentProfileView(oe);
                            host.StaticViewContainer.SetCurrentOutputView(of);
                            host.StaticViewContainer.SetCurrentObjectListView(og);
                            host.StaticViewContainer.SetCurrentEntityStatesView(oh);
                        }
                    }

                    // These refreshes run after the static views have been swapped, so they see
                    // the new runner's views.
                    ActivateTraceViewIfOn();
                    UpdateErrorView();
                }
            }
        }

        /// <summary>
        /// Invokes onElementSelected with the runner, which may be null. Nothing happens when no
        /// handler is attached.
        /// </summary>
        private void NotifyRunChanged(ExperimentRunner oa)
        {
            if (onElementSelected != null)
            {
                onElementSelected(oa);
            }
        }

        /// <summary>
        /// Sets the currently displayed model.
        /// </summary>
        /// <param name="oa">The model to set.</param>
        /// <exception cref="ArgumentException"><i>oa</i> is in another project.</exception>
        public void SetActiveRun(ExperimentRunner oa)
        {
            // With no document, only null passes. With a document, the runner must satisfy the
            // document's F(), so a runner from another project throws an ArgumentException with no
            // message.
            if ((GetProjectContext().Document == null && oa != null) || (GetProjectContext().Document != null && !GetProjectContext().Document.F(oa)))
            {
                throw new ArgumentException();
            }

            ActiveRun = oa;
        }

        /// <summary>
        /// Gets the experiment currently displayed.
        /// </summary>
        internal Experiment2 GetActiveExperiment()
        {
            // The same guards as the ActiveRun getter: null while closing or with no document
            // open.
            if (isClosing)
            {
                return null;
            }

            if (GetProjectContext().Document == null)
            {
                return null;
            }

            return activeExperiment;
        }

        /// <summary>
        /// Sets the experiment currently displayed.
        /// </summary>
        /// <param name="oa">The experiment or null if none.</param>
        internal void SetActiveExperiment(Experiment2 oa)
        {
            // Mirrors the ActiveRun setter: assigning an experiment clears the run and the
            // scenario.
            if (oa != null)
            {
                ActiveRun = null;
                SetActiveScenario(null);
            }

            if (activeExperiment != oa)
            {
                // The outgoing experiment's controllers are refreshed before the change, and the
                // new one's are shown after it.
                RefreshRepeatingControllers(activeExperiment);
                activeExperiment = oa;
                ShowRepeatingControllers(activeExperiment);

                if (experimentChanged != null)
                {
                    // Listeners receive the new experiment, or null when it was cleared.
                    experimentChanged(activeExperiment);
                }

                // Only the error and output views are swapped for an experiment. The other static
                // views keep what the last runner set.
                if (host != null)
                {
                    if (host.StaticViewContainer != null)
                    {
                        PropertyListPresenter ob = null;
                        OutputLogger oc = null;
                        if (GetExperimentViewContainer() != null)
                        {
                            ob = GetExperimentViewContainer().SelectorPanel;
                            oc = GetExperimentViewContainer().ViewRegistryInstance;
                        }

                        host.StaticViewContainer.SetCurrentErrorView(ob);
                        host.StaticViewContainer.SetCurrentOutputView(oc);
                    }
                }

                UpdateErrorView();
            }
        }

        /// <summary>
        /// Sets the experiment to currently display.
        /// </summary>
        /// <param name="oa">The experiment to display.</param>
        /// <exception cref="ArgumentException"><i>oa</i> is in another project.</exception>
        public void SelectExperiment(Experiment2 oa)
        {
            // The filter holds the experiment so that its IsNotExcluded can be passed to
            // TrueForAll as a method group.
            var ob = new ExclusionFilter();
            ob.Excluded = oa;
            // Throws when no runner in DXe lists the experiment. For example, if runner A holds e1
            // and runner B holds e2, then for e2 B gives false, TrueForAll is false, and e2 is
            // accepted. An empty DXe makes TrueForAll true, so every call throws.
            if (GetProjectContext().Document == null && ob.Excluded != null || (GetProjectContext().Document != null && GetProjectContext().Document.DXe.TrueForAll(ob.IsNotExcluded)))
            {
                throw new ArgumentException();
            }

            SetActiveExperiment(ob.Excluded);
        }

        /// <summary>
        /// Gets the current element.
        /// </summary>
        internal SymbolDefinition GetActiveScenario()
        {
            // The same guards as the other getters: null while closing or with no document open.
            if (isClosing)
            {
                return null;
            }

            if (GetProjectContext().Document == null)
            {
                return null;
            }

            return activeScenario;
        }

        /// <summary>
        /// Sets the selected element.
        /// </summary>
        /// <param name="oa">The element or null if there is none.</param>
        internal void SetActiveScenario(SymbolDefinition oa)
        {
            // Assigning a scenario clears the run and the experiment.
            if (oa != null)
            {
                ActiveRun = null;
                SetActiveExperiment(null);
            }

            if (activeScenario != oa)
            {
                activeScenario = oa;

                // ExperimentRemoved is raised with the new scenario, which may be null. No static
                // views are swapped for a scenario.
                if (ExperimentRemoved != null)
                {
                    ExperimentRemoved(activeScenario);
                }
            }
        }

        /// <summary>
        /// Sets the currently selected element.
        /// </summary>
        /// <param name="oa">The element to select.</param>
        /// <exception cref="ArgumentException"><i>oa</i> is in another project.</exception>
        public void SelectScenario(SymbolDefinition oa)
        {
            // With a document open, the scenario must be found through the document's
            // bz().FindByUniqueId, otherwise an ArgumentException is thrown.
            if ((GetProjectContext().Document == null && oa != null) || (GetProjectContext().Document != null && GetProjectContext().Document.bz().FindByUniqueId(oa) == null))
            {
                throw new ArgumentException();
            }

            SetActiveScenario(oa);
        }

        /// <summary>
        /// Gets the current top-level displayed object.
        /// </summary>
        public ExperimentRunner GetCurrentRun()
        {
            // A run takes precedence over an experiment, whose model document is returned. An
            // active scenario alone gives null.
            if (ActiveRun != null)
            {
                return ActiveRun;
            }

            if (GetActiveExperiment() != null)
            {
                return GetActiveExperiment().ModelDocument();
            }

            return null;
        }

        private ExperimentRunner GetCurrentRunner() => GetCurrentRun();

        /// <summary>
        /// Gets the object and view for the selected view.
        /// </summary>
        /// <param name="oa">The primary view object. Could be an experiment, a model, or a project view.</param>
        /// <param name="ob">The main management object of the view.</param>
        internal void GetCurrentView(out object oa, out object ob)
        {
            // The owner is checked in the order run, experiment, scenario, and only when that
            // owner already has a cached view set. ApplyViewType restores what this returns.
            if (ActiveRun != null)
            {
                ModelViewManager oc = null;
                if (elementStates.TryGetValue(ActiveRun, out oc))
                {
                    oa = ActiveRun;
                    ob = oc.b(activeViewKey);
                    return;
                }
            }

            if (GetActiveExperiment() != null)
            {
                ExperimentViewSet od = null;
                if (runResults.TryGetValue(GetActiveExperiment(), out od))
                {
                    oa = GetActiveExperiment();
                    ob = od.b(activeViewKey);
                    return;
                }
            }

            if (GetActiveScenario() != null)
            {
                SymbolViewTabs oe = null;
                if (selectionStates.TryGetValue(GetActiveScenario(), out oe))
                {
                    oa = GetActiveScenario();
                    ob = oe.b(activeViewKey);
                    return;
                }
            }

            // With no match, the owner is null and the project view host is asked. That host is
            // created on demand when a document is open.
            oa = null;
            ob = GetPrimaryViewHost()?.b(activeViewKey);
        }

        /// <summary>
        /// Gets the selection handler, creating it on first use.
        /// </summary>
        public ISelectionHandler GetOptionsLink()
        {
            // The listener is created on first use, and the same instance is returned afterwards.
            if (optionsLink == null)
            {
                optionsLink = new ObjectSelectionListener(this);
            }

            return optionsLink;
        }

        #endregion

        #region View

        /// <summary>
        /// Verifies whether a user interface block is allowed based on the current object and the type of block.
        /// </summary>
        /// <param name="oa">The user interface block type.</param>
        /// <param name="ob">The view type being examined, as an integer.</param>
        /// <returns>
        /// true if the user interface block is allowed; false if the user interface block should not be displayed.
        /// </returns>
        internal bool CanShowView(ViewContainerLayout oa, int ob)
        {
            // Only Option0, the model views, is restricted. Every other layout falls through to
            // true.
            switch (oa)
            {
                case ViewContainerLayout.Option0:
                    {
                        // View type 15 is allowed exactly when the engine's P() returns true,
                        // whatever the active run is.
                        if (ob == 15)
                        {
                            return GetEngine().P();
                        }

                        if (ActiveRun != null)
                        {
                            // For a run whose facility model is a LinkElement or a NodeObject,
                            // view types 0, 1 and 2 are not shown.
                            if (ActiveRun.GetFacilityModel() is LinkElement or NodeObject)
                            {
                                if (ob is 1 or 2 or 0)
                                {
                                    return false;
                                }
                            }
                        }

                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// Gets the most recently displayed view object.
        /// </summary>
        public object CurrentView()
        {
            // Returns activeViewKey, which ShowView2 sets and which CloseView2 and the dispose and
            // release methods clear.
            return activeViewKey;
        }

        /// <summary>
        /// Notifies the framework that the specified view object is now active.
        /// </summary>
        /// <param name="oa">The view object.</param>
        internal void ShowView2(object oa)
        {
            // A null view is ignored, and showing the active view again does nothing.
            if (oa == null)
            {
                return;
            }

            if (activeViewKey != oa)
            {
                // The view is routed to the first container that exists: model, experiment,
                // scenario, project, and only then the host's primary container. The earlier
                // getters may create containers.
                var ob = activeViewKey;

                if (GetModelViewContainer() != null)
                {
                    GetModelViewContainer().A(oa, host);
                }
                else if (GetExperimentViewContainer() != null)
                {
                    GetExperimentViewContainer().A(oa, host);
                }
                else if (GetSymbolViews() != null)
                {
                    GetSymbolViews().A(oa, host);
                }
                else if (GetPrimaryViewHost() != null)
                {
                    GetPrimaryViewHost().A(oa, host);
                }
                else if (host != null)
                {
                    host.PrimaryViewContainer.ShowView(oa);
                }

                // activeViewKey is set only if the container call did not change it. If the call
                // changed it, that value is kept.
                if (activeViewKey == ob)
                {
                    activeViewKey = oa;
                }
            }
        }

        /// <summary>
        /// Notifies the framework that the specified view is closed.
        /// </summary>
        /// <param name="oa">The view object.</param>
        internal void CloseView2(object oa)
        {
            // Closing the active view clears the key. The host is asked to close the view in
            // either case.
            if (oa == activeViewKey)
            {
                activeViewKey = null;
            }

            if (host != null)
            {
                host.PrimaryViewContainer.CloseView(oa);
            }
        }

        /// <summary>
        /// Gets the project view.
        /// </summary>
        private ProjectViewRegistry GetPrimaryViewHost()
        {
            // Created lazily, and only while a document is open. Otherwise null is returned.
            if (primaryViewHost == null && GetProjectContext().Document != null)
            {
                primaryViewHost = new ProjectViewRegistry(this);
            }

            return primaryViewHost;
        }

        /// <summary>
        /// Deletes the existing project view if it exists.
        /// </summary>
        private void ReleasePrimaryViewHost()
        {
            if (primaryViewHost != null)
            {
                // When the host's A(host, activeViewKey) returns true, the active key is cleared
                // before the host is disposed.
                if (primaryViewHost.A(host, activeViewKey))
                {
                    activeViewKey = null;
                }

                primaryViewHost.Dispose();
                primaryViewHost = null;
            }
        }

        /// <summary>
        /// Displays a view on the current project.
        /// </summary>
        /// <param name="oa">The view to display.</param>
        internal void ShowProjectView(Dorvetec.DorvetecEnums.ProjectViewType oa)
        {
            // All three owners are cleared first, so the project view is shown with no owner.
            SetActiveScenario(null);
            SetActiveExperiment(null);
            ActiveRun = null;
            // The view is opened under the document name and then made active through ShowView2.
            var ob = GetPrimaryViewHost().A(oa, host, GetProjectContext().Document.Name);
            ShowView2(ob);
        }

        /// <summary>
        /// Gets the view for the current model.
        /// </summary>
        internal ModelViewManager GetModelViewContainer()
        {
            return GetModelViewContainerFor(ActiveRun);
        }

        /// <summary>
        /// Gets the view for the specified model.
        /// </summary>
        /// <param name="oa">The specified model.</param>
        internal ModelViewManager GetModelViewContainerFor(ExperimentRunner oa)
        {
            // Containers are cached per runner. While isBusy is set, no new container is created
            // and null is returned, though an already cached one is still returned.
            ModelViewManager ob = null;
            if (oa != null)
            {
                if (!elementStates.TryGetValue(oa, out ob))
                {
                    if (!isBusy)
                    {
                        ob = new ModelViewManager(this, oa);
                        elementStates[oa] = ob;
                    }
                }
            }

            return ob;
        }

        /// <summary>
        /// Displays the specified view for the current model.
        /// </summary>
        /// <param name="oa">The view type to display.</param>
        internal object ShowModelView(Dorvetec.DorvetecEnums.ModelViewType oa)
        {
            // Accept is the default mode. Only Decline sets the last argument of the container's A
            // to true.
            return ShowModelViewWithMode(oa, ConfirmationResult.Accept);
        }

        /// <summary>
        /// Displays the specified view for the current model.
        /// </summary>
        /// <param name="oa">The view type to display.</param>
        /// <param name="ob">The type of command that is being fired.</param>
        internal object ShowModelViewWithMode(Dorvetec.DorvetecEnums.ModelViewType oa, ConfirmationResult ob)
        {
            if (ActiveRun == null)
            {
                return null;
            }

            // When the engine's Bo() is false or the run has no name, the user is asked for one.
            // Cancelling returns null and no view is shown.
            if (!GetEngine().Bo() || !HasNonEmptyName(ActiveRun))
            {
                if (!TryPromptForName(ActiveRun))
                {
                    return null;
                }
            }

            object oc = null;
            // A request for view type 25, while the active view belongs to this run's container by
            // its a(), returns the active view without opening another.
            if (elementStates.ContainsKey(ActiveRun) && activeViewKey != null && (GetModelViewContainer() != null) && GetModelViewContainer().a(activeViewKey) && oa == (Dorvetec.DorvetecEnums.ModelViewType)25)
            {
                return activeViewKey;
            }

            // View type 87 is never opened here, and the other types must pass CanShowView for
            // Option0.
            if (host != null && oa != (Dorvetec.DorvetecEnums.ModelViewType)87 && CanShowView(ViewContainerLayout.Option0, (int)oa))
            {
                if (GetModelViewContainer() != null)
                {
                    oc = GetModelViewContainer().A(oa, host, ActiveRun.Name, ob == ConfirmationResult.Decline);
                    // Only a view that was actually returned is made active.
                    if (oc != null)
                    {
                        ShowView2(oc);
                    }
                }
            }

            return oc;
        }

        /// <summary>
        /// Deletes the view for the specified model.
        /// </summary>
        /// <param name="oa">The model that has the view to delete.</param>
        private void DisposeModelView(ExperimentRunner oa)
        {
            // The cached presenter is removed too, so GetRunPresenter builds a new one later.
            ModelViewManager ob = null;
            if (elementStates.TryGetValue(oa, out ob))
            {
                elementViews.Remove(oa);
                // IsReady is cleared before the active view check and before disposal.
                ob.IsReady = false;
                // When A(host, activeViewKey) returns true, the active view key is cleared before
                // the container is disposed.
                if (ob.A(host, activeViewKey))
                {
                    activeViewKey = null;
                }

                ob.Dispose();
                elementStates.Remove(oa);
            }
        }

        /// <summary>
        /// Removes the views for a specified model.
        /// </summary>
        /// <param name="oa">The model to remove the views from.</param>
        internal void ReleaseRun(ExperimentRunner oa)
        {
            // The cached container is dropped first, so showing view type 25 afterwards builds a
            // fresh one. SetActiveRun throws if the runner is not in the project.
            DisposeModelView(oa);
            SetActiveRun(oa);
            ShowModelView((Dorvetec.DorvetecEnums.ModelViewType)25);
        }

        /// <summary>
        /// Gets the views for the current scenario, creating them on first use.
        /// </summary>
        private SymbolViewTabs GetSymbolViews()
        {
            // Uses the same per-owner cache as model containers, keyed by the active scenario, and
            // creates nothing while isBusy.
            SymbolViewTabs views = null;
            if (GetActiveScenario() != null)
            {
                if (!selectionStates.TryGetValue(GetActiveScenario(), out views))
                {
                    if (!isBusy)
                    {
                        views = new SymbolViewTabs(this);
                        selectionStates[GetActiveScenario()] = views;
                    }
                }
            }

            return views;
        }

        /// <summary>
        /// Displays the specified view for the current scenario.
        /// </summary>
        /// <param name="oa">The view type to display.</param>
        internal object A(Dorvetec.DorvetecEnums.SymbolViewType oa)
        {
            if (GetActiveScenario() == null || GetSymbolViews() == null)
            {
                return null;
            }

            object ob = null;
            // Scenario views are checked with Option2, which CanShowView always allows.
            if (host != null && CanShowView(ViewContainerLayout.Option2, (int)oa))
            {
                ob = GetSymbolViews().OpenView(oa, host, GetActiveScenario().Name);
                ShowView2(ob);
            }

            return ob;
        }

        /// <summary>
        /// Brings back a view that GetCurrentView described: its owner (a model, an experiment, a
        /// scenario, or none for a project view) is made active and the view of the saved type
        /// shown. Anything else is left as it is.
        /// </summary>
        internal void ApplyViewType(object owner, object viewType)
        {
            // Each branch needs the owner and view type to match. Any other pairing leaves the
            // current state as it is.
            if (owner is ExperimentRunner run && viewType is Dorvetec.DorvetecEnums.ModelViewType modelViewType)
            {
                SetActiveRun(run);
                ShowModelView(modelViewType);
            }
            else if (owner is Experiment2 experiment && viewType is Dorvetec.DorvetecEnums.ExperimentViewType experimentViewType)
            {
                SetActiveExperiment(experiment);
                ShowExperimentView(experimentViewType);
            }
            else if (owner is SymbolDefinition scenario && viewType is Dorvetec.DorvetecEnums.SymbolViewType symbolViewType)
            {
                SetActiveScenario(scenario);
                A(symbolViewType);
            }
            else if (owner == null && viewType is Dorvetec.DorvetecEnums.ProjectViewType projectViewType)
            {
                ShowProjectView(projectViewType);
            }
        }

        /// <summary>
        /// Gets the view for the current experiment.
        /// </summary>
        private ExperimentViewSet GetExperimentViewContainer()
        {
            return GetExperimentViewContainerFor(GetActiveExperiment());
        }

        /// <summary>
        /// Gets the view for the specified experiment.
        /// </summary>
        /// <param name="oa">The specified experiment.</param>
        internal ExperimentViewSet GetExperimentViewContainerFor(Experiment2 oa)
        {
            // Uses the same per-owner cache pattern, keyed by experiment in runResults.
            ExperimentViewSet ob = null;
            if (oa != null)
            {
                if (!runResults.TryGetValue(oa, out ob))
                {
                    if (!isBusy)
                    {
                        ob = new ExperimentViewSet(this, oa);
                        runResults[oa] = ob;
                    }
                }
            }

            return ob;
        }

        /// <summary>
        /// Displays the specified view for the current experiment.
        /// </summary>
        /// <param name="oa">The view type to display.</param>
        internal object ShowExperimentView(Dorvetec.DorvetecEnums.ExperimentViewType oa)
        {
            return ShowExperimentViewWithMode(oa, ConfirmationResult.Accept);
        }

        /// <summary>
        /// Displays the specified view for the current experiment.
        /// </summary>
        /// <param name="oa">The view type to display.</param>
        /// <param name="ob">The type of command that is being fired.</param>
        internal object ShowExperimentViewWithMode(Dorvetec.DorvetecEnums.ExperimentViewType oa, ConfirmationResult ob)
        {
            if (GetActiveExperiment() == null)
            {
                return null;
            }

            object oc = null;
            // A request for view type 3, while the active view belongs to this experiment's
            // container, returns the active view.
            if (runResults.ContainsKey(GetActiveExperiment()) && GetExperimentViewContainer().a(activeViewKey) && oa == (Dorvetec.DorvetecEnums.ExperimentViewType)3)
            {
                return activeViewKey;
            }

            // Type 2 is never opened here. ShowView2 ignores a null result.
            if (host != null && oa != (Dorvetec.DorvetecEnums.ExperimentViewType)2 && CanShowView(ViewContainerLayout.Option1, (int)oa))
            {
                oc = GetExperimentViewContainer().A(oa, host, GetActiveExperiment().Name, ob == ConfirmationResult.Decline);
                ShowView2(oc);
            }

            return oc;
        }

        /// <summary>
        /// Deletes the view for the specified experiment.
        /// </summary>
        /// <param name="oa">The experiment to remove the view from.</param>
        private void DisposeExperimentView(Experiment2 oa)
        {
            ExperimentViewSet ob = null;
            if (runResults.TryGetValue(oa, out ob))
            {
                // IsEnabled is cleared before the active view check and before disposal, the same
                // as IsReady for model containers.
                ob.IsEnabled = false;
                if (ob.A(host, activeViewKey))
                {
                    activeViewKey = null;
                }

                ob.Dispose();
                runResults.Remove(oa);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// The selection handler of the controller's graphics: objects selected in a drawing are
        /// shown in the property grid, with their model as the context.
        /// </summary>
        private sealed class ObjectSelectionListener : ISelectionHandler
        {
            /// <summary>
            /// The controller that receives every selection.
            /// </summary>
            private readonly ProjectController owner;

            public ObjectSelectionListener(ProjectController owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Forwards the selected objects and their model to the owner's SetCurrentObjects.
            /// </summary>
            public void SelectObjects(PropertyGrid.IGridObject[] objects, FacilityModel model)
            {
                owner.SetCurrentObjects(objects, model);
            }
        }

        /// <summary>Tells whether a model does not hold the experiment (SelectExperiment).</summary>
        private sealed class ExclusionFilter
        {
            /// <summary>
            /// Set before IsNotExcluded is used, because TrueForAll calls it for every runner.
            /// </summary>
            public Experiment2 Excluded;

            internal bool IsNotExcluded(ExperimentRunner runner)
            {
                // True when this runner's experiments do not include Excluded.
                return !runner.GetExperiments().Contains(Excluded);
            }
        }
    }

    /// <summary>
    /// Held while a run or an add-in operation executes model and add-in code: the host shows
    /// that user code is running until the scope is disposed.
    /// </summary>
    internal sealed class HandleSet : IDisposable
    {
        /// <summary>
        /// Kept only so IsLogging can ask it. A null engine makes IsLogging false.
        /// </summary>
        private readonly ExportSettings engine;
        private IDisposable userCodeRunning;

        public HandleSet(IWorkbenchServices host, ExportSettings engine)
        {
            this.engine = engine;
            // With a null host there is no token, and Dispose does nothing.
            userCodeRunning = host?.NotifyUserCodeRunning();
        }

        /// <summary>Whether the run started under this scope writes its run-time log (the engine's licensed run-time log).</summary>
        public bool IsLogging() => engine != null && engine.IsRuntimeLogEnabled();

        public void Dispose()
        {
            // The token is released once and then cleared, so a second Dispose call does nothing.
            userCodeRunning?.Dispose();
            userCodeRunning = null;
        }
    }
}
