using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;

using AddInContexts;
using AddInLoader;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Containers;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Experimentation;
using App.Expressions3;
using App.Facility;
using App.Memory;
using App.Model;
using App.Tokens;
using AutoCompleteProviders;
using Parsing;
using PropertyGrid;
using Resources;
using ValueProviders;


namespace AddInRegistry
{
	internal sealed partial class ExperimentRunner : IGridObject, IReselectNotifier, Dorvetec.IItemDescriptor, IUnitContext, INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// The copy of the model file that the replications of a risk analysis open.
		/// </summary>
		private FileStream fileStream;

		private QueueWorker CreateReplicationBatch(Experiment2.ReplicationRunType aa, CancellationToken ab)
		{
			// The order matters here: views are reset and the model is validated before any
			// replication is submitted. ValidateRun throws PlanningException, and RunAnalysisAsync
			// relies on catching that to release the token source.
			var ac = new QueueAdder();
			RaiseRefreshed2();
			this.RaiseStatus(ResourceStrings.RiskAnalysisStarting());
			ResetViews();
			ValidateRun();
		    // These counters are reset per batch, because ProcessResults and GetProgress read
		    // completedReplications against the replication count.
		    completedReplications = 0;
		    endRequested = false;

		    // Create a copy of current model file instead of passing the model directly to worker
		    fileStream = ModelFileSnapshot.Create(this, null, true, RunMode.None);

			String projectName = ResourceStrings.DefaultProjectName();
			String projectPath = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
			// Without a model, the project defaults to the Documents folder and a default name. A
			// model with an empty FilePath keeps Documents but still supplies its own name.
			if (this.Model != null)
			{
                if (!String.IsNullOrEmpty(this.Model.FilePath))
				    projectPath = Path.GetDirectoryName(this.Model.FilePath);
			    projectName = this.Model.Name;
			}

			GetFacility().GetPendingCountD();

			// Submit the replications and return a Blocking queue for listering the replication results
			var aFork = ReplicationDispatcher.Create(GetLicense(), aa, false, new StatisticsSummarizer.ArchiveFactory2(),
                GetSettings().GetMaxConcurrentReplications(), false, null, DiscoveryState.Idle, false, Array.Empty<IReplicationDiscovererFactory>());

			String experimentName = "Risk";
			String scenarioName = "Analysis";
			Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType iCT = Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point99;
			int upper = 75;
			int lower = 25;
			var startTime = GetSettings().StartTime;
			double endTimeHours = GetSettings().EndTimeHours;
            double warmupTime = 0.0;
            double updateInterval = this.GetSettings().GetUpdateIntervalHours();
			int replications = GetSettings().GetReplicationCount();

		    // All replications share one BlockingCollection through ac.Enqueue. Results therefore
		    // arrive in completion order, not in replication order.
		    ac.queue = new System.Collections.Concurrent.BlockingCollection<RunnerEvent>(
		        new System.Collections.Concurrent.ConcurrentQueue<RunnerEvent>());

		    Action<RunnerEvent> receiveDataCallback = ac.Enqueue;

			for (int i = 0; i < replications; i++)
		    {
			    var request = new FenleVio.RunReplicationRequest()
			    {
			        ID = Guid.NewGuid().ToString(),
			        FileName = this.fileStream.Name,
			        FileNameID = Guid.NewGuid().ToString(),
			        ProjectPath = projectPath,
			        ProjectName = projectName,
			        ScenarioName = scenarioName,
			        ModelName = Name,
			        ExperimentName = experimentName,
			        ReplicationNumber = i+1,
			        ReplicationsRequired = replications,
			        ResultSetId = this.GetPlanningRunId(),
			        ResultSetTimeStampUtc = this.GetPlanningStart(),
			        GenerateTableTargetData = true,
			        ConfidenceInterval = ConfidenceIntervalConverter.ToContract(iCT),
			        UpperPercentile = upper,
			        LowerPercentile = lower,
			        StartingTime = startTime,
			        EndingTimeHours = endTimeHours,
			        WarmupTimeInHours = warmupTime,
			        UpdateIntervalInHours = updateInterval
			    };
			    aFork.SubmitReplication( request, ab, null, receiveDataCallback );
		    }

		    return new QueueWorker( ac.queue, aFork );
		}


		private void FinishRun()
		{
			NotifyStateChanged();

			foreach (var ao in GetFacility().GetTables())
			{
				ao.NotifyBindingsReset();
			}

			// Export runs only when the run was not cancelled. If there is no token source, the
			// null check counts that as not cancelled and still exports.
			if (!cancelSource?.IsCancellationRequested ?? true)
				ExportAfterRun();
		}

		private void DisposeCancellation()
		{
			cancelSource?.Dispose();
		    cancelSource = null;
		}

		/// <summary>
		/// Run experiment on current thread
		/// </summary>
		public void RunAnalysis(CalendarCore.Callback aa, Experiment2.ReplicationRunType ab = Experiment2.ReplicationRunType.InProcess)
		{
			// The null-conditional check means a missing model returns quietly, just as a model
			// that disallows running does.
			if (Model?.IsRunAllowed() != true)
				return;

			// cancelSource doubles as the running flag, since IsRunning2 tests it. It must be
			// non-null for the whole run and cleared in finally, otherwise later runs would be
			// rejected.
			if (cancelSource != null)
				throw new InvalidOperationException("Risk Analysis is already running asynchronously");

			cancelSource = new System.Threading.CancellationTokenSource();
			CancellationToken token = cancelSource.Token;

			try
			{
				using (var set = this.CreateReplicationBatch(ab, token))
				{
					// The action => action() delegate runs UI notifications inline, because this
					// overload stays on the caller's thread.
					this.ProcessResults(GetSettings().GetReplicationCount(), GetFacility().GetPendingCountD(), set.Queue, aa, action => action(), token);
					FinishRun();
				}
			}
			finally
			{
				DisposeCancellation();
			}
		}

		/// <summary>
		/// Run experiment non-locking (UI) while result collector blocks until done (or cancelled).
		/// </summary>
		public System.Threading.Tasks.Task RunAnalysisAsync(CalendarCore.Callback aa, Experiment2.ReplicationRunType ab = Experiment2.ReplicationRunType.InProcess)
		{
			// The runner object is built before the guard checks, but nothing is started until
			// cancelSource has been created.
			RiskAnalysisRunner ac = new RiskAnalysisRunner();
			ac.model = this;
			ac.callback = aa;

			if (Model?.IsRunAllowed() != true)
				return System.Threading.Tasks.Task.CompletedTask;

			if (cancelSource != null)
				return System.Threading.Tasks.Task.FromException(new InvalidOperationException("Risk analysis already running"));

			cancelSource = new System.Threading.CancellationTokenSource();
			ac.cancelToken = cancelSource.Token;
			try
			{
					ac.worker = CreateReplicationBatch(ab, ac.cancelToken);
			}
			catch (PlanningException)
			{
				DisposeCancellation();
				throw;
			}

		    // Without a synchronization context the continuation runs on the thread pool. With
		    // one, WaitAndFinish is marshalled back to that context.
		    ac.scheduler = System.Threading.Tasks.TaskScheduler.Default; // default to no synchronization context.
			// OnProgressChanged must be called on UI thread
			if (System.Threading.SynchronizationContext.Current != null)
				ac.scheduler = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();

		    var task1 = System.Threading.Tasks.Task.Factory.StartNew(ac.RunAnalysis, ac.cancelToken);

		    // CancellationToken.None is used so the finishing continuation still runs when the run
		    // is cancelled, which gives cleanup a chance to happen.
		    return System.Threading.Tasks.Task.Factory.ContinueWhenAll(new System.Threading.Tasks.Task[] { task1 }, ac.WaitAndFinish,
		        System.Threading.CancellationToken.None, System.Threading.Tasks.TaskContinuationOptions.None, ac.scheduler);
		}

		private void ProcessResults(System.Int32 aa, System.Int32 ab, BlockingCollection<RunnerEvent> ac, CalendarCore.Callback ad, System.Action<Action> ae, CancellationToken af)
		{
			var ag = new ProgressReporter();
			ag.model = this;
			ag.callback = ad;
			ag.count = 0;
			ag.extraCount = 0;
			System.DateTime lastNotified = System.DateTime.MinValue;
		    ag.message = null;

		    // The loop ends only after aa replications report Aborted, Ended or Halted. A
		    // replication that never reaches one of those statuses keeps Take blocking until the
		    // token is cancelled, and cancellation surfaces as OperationCanceledException.
		    while (completedReplications < aa)
			{
				var eventData = ac.Take(af);
				if (eventData is ReplicationResult dataMessage)
				{
					if (af.IsCancellationRequested)
						af.ThrowIfCancellationRequested();

					// Only these three statuses count toward completion. Failed is not counted
					// here, although it is still reported to the callback below.
					if (dataMessage.GetStatus() == GalteZa.ExperimentationStatus.Canceled ||
					    dataMessage.GetStatus() == GalteZa.ExperimentationStatus.Completed ||
					    dataMessage.GetStatus() == GalteZa.ExperimentationStatus.Halted)
						completedReplications++;

					switch (dataMessage.GetStatus())
					{
					    case GalteZa.ExperimentationStatus.Halted:
					        ag.count++;
					        break;
					    // A canceled replication both counts as extra and sets endRequested.
					    // CreateReplicationBatch resets that flag at the start of each run.
					    case GalteZa.ExperimentationStatus.Canceled:
					        ag.extraCount++;
					        endRequested = true;
					        break;
					}

					if (dataMessage.TableResults != null)
					{
						foreach (var ao in GetFacility().GetTables())
						{
							var lookup = new ResultLookup();
							lookup.resultsByName = dataMessage.TableResults.GetByTable(ao.Name);
							if (lookup.resultsByName != null)
							{
								// Rows are updated with ab, the pending count captured before the
								// loop started, and not with a fresh count.
								ao.GetExportTracker().UpdateRows(TargetResultCache.ResultBound.Lower, ab,
								    lookup.GetResult, lookup.GetResultCount);
							}
						}
					}

					if (ag.callback != null)
					{
						if (dataMessage.GetStatus() == GalteZa.ExperimentationStatus.Failed ||
						    dataMessage.GetStatus() == GalteZa.ExperimentationStatus.Canceled ||
						    dataMessage.GetStatus() == GalteZa.ExperimentationStatus.Halted)
						{
							var failMsg = dataMessage.GetMessage();
							if (failMsg != null)
							{
							    // Failure messages pile up between notifications and are joined
							    // with newlines, so messages arriving within the throttle window
							    // are not lost.
							    if (ag.message == null)
							    {
							        ag.message = failMsg;
							    }
							    else
							    {
							        ag.message = ag.message + Environment.NewLine + failMsg;
							    }
							}

							// Notifications are throttled to one every 500 ms. The first always
							// passes because lastNotified starts at DateTime.MinValue. Messages
							// held back at the end of the loop are not flushed by ReportProgress
							// here.
							if ((System.DateTime.Now - lastNotified).TotalMilliseconds > 500)
							{
							    var writer = new StatusMessageWriter();
							    writer.reporter = ag;
							    writer.message = writer.reporter.message;
							    ae.Invoke(writer.Execute);
								lastNotified = System.DateTime.Now;
							    // The message is cleared only after it has been copied into the
							    // writer, so the delegate passed to ae still sees the text even
							    // when it runs later.
							    writer.reporter.message = null;
							}
						}
					}
				}
			}
            // A final progress report goes through ae, so in the async path it runs on the
            // scheduler given by the caller, not on the loop thread.
            ae.Invoke(ag.ReportProgress);

            if ( af.IsCancellationRequested)
				af.ThrowIfCancellationRequested();
		}

		private void CancelRun2()
		{
			if (IsRunning2())
			    cancelSource?.Cancel();
		}

		public Boolean IsRunning2()
		    => cancelSource != null;

		/// <summary>
		/// This returns NaN when no run is active. During a run it is the completed fraction, for
		/// example 3 done out of 12 gives 0.25.
		/// </summary>
		private float GetProgress()
		    => IsRunning2() == false ? Single.NaN : ((float) completedReplications) / (float) GetSettings().GetReplicationCount();

		public void ResetAndInitialize(App.Tables.Table2.ColumnRole aa = App.Tables.Table2.ColumnRole.Value, bool ab = true)
		{
			// Stop the current run if one is in progress
			StopReplications();
			GetSecondaryDispatcher().ClearAll();
			GetResourceStatistics().Clear();
			GetStatisticsCollector().Clear();
			ResetPlanningViews();
			ResetViews();
			// -1 marks that no index is selected.
			previousIndex = -1;
			currentIndex = -1;
			InitializePlanningRun();
		    if (ab)
		    {
		        this.ImportTables(aa, 1, RunMode.OperationalPlanningMode, true, null, null);

		        foreach (var ao in GetFacility().GetTables())
		        {
		            ao.GetChildCollection().ApplyRole(aa);
		        }
		    }
		}

		public void ResetForPlanning()
		{
			StopAnimation();
			GetPrimaryDispatcher().ClearAll();
			ClearViews();
			selectedIndex = -1;
			InitializeInteractiveRun();
			this.ImportTables(App.Tables.Table2.ColumnRole.Value, 1, null, true, null, null);

			foreach (var ao in GetFacility().GetTables())
			{
				ao.GetChildCollection().ReleaseRole(App.Tables.Table2.ColumnRole.Value);
			}

			// The replication index restarts at zero after each planning reset.
			replicationIndex = 0;
		}

		public System.Int32 GetHighRiskThreshold()
		    => highRiskThreshold;

		public void SetHighRiskThreshold(System.Int32 aa)
		{
			// Each setter returns early on an equal value, so the state-changed event fires only
			// when something actually changes.
			if (highRiskThreshold == aa)
			    return;

			highRiskThreshold = aa;
			RaiseStateChanged2();
		}

		public System.Int32 GetMediumRiskThreshold()
		    => mediumRiskThreshold;

		public void SetMediumRiskThreshold(System.Int32 aa)
		{
			if (mediumRiskThreshold == aa)
			    return;

			mediumRiskThreshold = aa;
			RaiseStateChanged2();
		}

		public System.Drawing.Color GetPrimaryColor()
		    => errorColor;

		public void SetPrimaryColor(System.Drawing.Color aa)
		{
			if (errorColor == aa)
			    return;

			errorColor = aa;
			RaiseStateChanged2();
		}

		public System.Drawing.Color GetSecondaryColor()
		    => secondaryColor;

		public void SetSecondaryColor(System.Drawing.Color aa)
		{
			if (secondaryColor == aa)
			    return;

			secondaryColor = aa;
			RaiseStateChanged2();
		}

		public System.Drawing.Color GetAccentColor()
		    => accentColor;

		public void SetAccentColor(System.Drawing.Color aa)
		{
			if (accentColor == aa)
			    return;

			accentColor = aa;
			RaiseStateChanged2();
		}

		/// <summary>
		/// This is a lock-free subscribe. It retries the CompareExchange until no other thread has
		/// replaced the delegate between the read and the swap.
		/// </summary>
		public void AddStateChanged3(EventHandler value)
		{
			EventHandler num2 = this.stateChanged;
			while (true)
			{
				EventHandler comparand = num2;
				EventHandler eventHandler = (EventHandler) Delegate.Combine(comparand, value);
				num2 = Interlocked.CompareExchange<EventHandler>(ref this.stateChanged, eventHandler, comparand);
				if (((object) num2) == ((object) comparand))
					break;
			}
		}

		public void RemoveStateChanged3(EventHandler value)
		{
			EventHandler num2 = this.stateChanged;
			while (true)
			{
				EventHandler comparand = num2;
				EventHandler eventHandler = (EventHandler) Delegate.Remove(comparand, value);
				num2 = Interlocked.CompareExchange<EventHandler>(ref this.stateChanged, eventHandler, comparand);
				if (((object) num2) == ((object) comparand))
					break;
			}
		}

		public void AddStateChanged(EventHandler value) => this.AddStateChanged3(value);

		public void RemoveStateChanged(EventHandler value) => this.RemoveStateChanged3(value);

		/// <summary>
		/// The field is read twice, so a concurrent unsubscribe between the check and the invoke
		/// can leave a null to call.
		/// </summary>
		private void RaiseStateChanged2()
		{
			if ((this.stateChanged != null))
			{
				this.stateChanged(this, System.EventArgs.Empty);
			}

		}

		public void AddReplacementRequested(EventHandler<MessageEventArgs> value)
		{
			EventHandler<MessageEventArgs> num2 = this.statusChanged;
			while (true)
			{
				EventHandler<MessageEventArgs> comparand = num2;
				EventHandler<MessageEventArgs> eventHandler = (EventHandler<MessageEventArgs>) Delegate.Combine(comparand, value);
				num2 = Interlocked.CompareExchange<EventHandler<MessageEventArgs>>(ref this.statusChanged, eventHandler, comparand);
				if (((object) num2) == ((object) comparand))
					break;
			}
		}

		public void RemoveReplacementRequested(EventHandler<MessageEventArgs> value)
		{
			EventHandler<MessageEventArgs> num2 = this.statusChanged;
			while (true)
			{
				EventHandler<MessageEventArgs> comparand = num2;
				EventHandler<MessageEventArgs> eventHandler = (EventHandler<MessageEventArgs>) Delegate.Remove(comparand, value);
				num2 = Interlocked.CompareExchange<EventHandler<MessageEventArgs>>(ref this.statusChanged, eventHandler, comparand);
				if (((object) num2) == ((object) comparand))
					break;
			}
		}

		internal void RaiseStatus(System.String aa)
		{
			if ((this.statusChanged != null))
			{
				this.statusChanged(this, new MessageEventArgs(aa));
			}

		}

		public void AddRefreshed(EventHandler value)
		{
			EventHandler num2 = this.refreshed;
			while (true)
			{
				EventHandler comparand = num2;
				EventHandler eventHandler = (EventHandler) Delegate.Combine(comparand, value);
				num2 = Interlocked.CompareExchange<EventHandler>(ref this.refreshed, eventHandler, comparand);
				if (((object) num2) == ((object) comparand))
					break;
			}
		}

		public void RemoveRefreshed(EventHandler value)
		{
			EventHandler num2 = this.refreshed;
			while (true)
			{
				EventHandler comparand = num2;
				EventHandler eventHandler = (EventHandler) Delegate.Remove(comparand, value);
				num2 = Interlocked.CompareExchange<EventHandler>(ref this.refreshed, eventHandler, comparand);
				if (((object) num2) == ((object) comparand))
					break;
			}
		}

		private void RaiseRefreshed2()
		{
			if ((this.refreshed != null))
			{
				this.refreshed(this, System.EventArgs.Empty);
			}

		}


		/// <summary>
		/// A null value falls back to a fixed display name, so the getter never returns null.
		/// </summary>
		public String GetInteractiveDetail()
		    => interactiveDetail == null ? "Interactive Detail" : interactiveDetail;

		public void SetInteractiveDetail(String aa)
		{
		    interactiveDetail = aa;
		    MarkDirty();
		    Model?.NotifyModified();
		}

		public String GetResourceDispatchList()
		    => resourceDispatchList == null ? "Resource Dispatch List" : resourceDispatchList;

		public void SetResourceDispatchList(String aa)
		{
		    resourceDispatchList = aa;
		    MarkDirty();
		    Model?.NotifyModified();
		}

		public String GetResourceUsage()
		    => resourceUsage == null ? "ResourceUsage" : resourceUsage;

		/// <summary>
		/// Unlike the other two setters, this one neither marks the object dirty nor notifies the
		/// model.
		/// </summary>
		public void SetResourceUsage(String aa)
		    => resourceUsage = aa;

		public StatisticsReturnValueCollection GetPrimaryDispatcher()
			=> primaryDispatcher ?? (primaryDispatcher = new StatisticsReturnValueCollection(this));


		private bool HasPrimaryDispatcher()
		    => primaryDispatcher != null && primaryDispatcher.HasData();

		public StatisticsReturnValueCollection GetSecondaryDispatcher()
		    => secondaryDispatcher ?? (secondaryDispatcher = new StatisticsReturnValueCollection(this));


		private bool HasSecondaryDispatcher()
		    => secondaryDispatcher != null && secondaryDispatcher.HasData();


		public TargetPerformanceBindingList GetResourceStatistics() =>
            (resourceStatistics ?? (resourceStatistics = new TargetPerformanceBindingList(this)));

		public TableRowList GetStatisticsCollector() =>
            (statisticsCollector ?? (statisticsCollector = new TableRowList(GetFacility())));

		private bool NeedsRefresh()
		    => IsRunning2() || HasSecondaryDispatcher() || NextRun != null;

		private void StopReplications()
		    => CancelRun2();

		public void Stop()
		    => StopAnimation();

		private void StopAnimation()
		    => DetachEndingCondition();


		public System.Double GetFrameIntervalSeconds() =>
            GetSettings().FrameInterval * FrameIntervalScale;

		/// <summary>
		/// The value in seconds is divided by FrameIntervalScale before it is stored, which mirrors
		/// the multiplication in GetFrameIntervalSeconds, so the settings keep their own unit.
		/// </summary>
		public void SetFrameIntervalSeconds(System.Double aa)
		{
			aa /= FrameIntervalScale;
			GetSettings().FrameInterval = aa;
			cachedFrameInterval = GetSettings().FrameInterval;
			ApplyEndingCondition();
		}

		/// <summary>
		/// If the animation event is already linked to the run clock, it is moved to the next frame
		/// time so a new interval takes effect without waiting for the old due time.
		/// </summary>
		private void ApplyEndingCondition()
		{
			if (animationEvent != null && ActiveModel != null && animationEvent.IsLinked())
			{
				animationEvent.DueTime(ActiveModel.GetRunClock().NextFrameTime());
				ActiveModel.GetRunClock().Reschedule(animationEvent);
			}
		}

		/// <summary>
		/// A value of -1 means the interval has not been cached yet. SetFrameIntervalSeconds
		/// refreshes the cache, while SetFrameSliderValue leaves it alone so the slider bounds do
		/// not drift as it moves.
		/// </summary>
		public System.Double GetCachedFrameInterval()
		{
			if (cachedFrameInterval == -1)
			    cachedFrameInterval = GetSettings().FrameInterval;
			return cachedFrameInterval;
		}

		/// <summary>
		/// The lower bound is clamped at zero so the slider can never produce a negative frame
		/// interval. With the half-width rule, the lower bound only reaches zero when the cached
		/// interval is zero.
		/// </summary>
		private double GetLowerFrameBound() =>
            Math.Max(GetCachedFrameInterval() - GetHalfFrameInterval(), 0);

		private double GetHalfFrameInterval() =>
            0.5 * GetCachedFrameInterval();

		private double GetUpperFrameBound() =>
            GetCachedFrameInterval() + GetHalfFrameInterval();

		/// <summary>
		/// This maps the current FrameInterval into slider units between the lower and upper
		/// bounds. With a cached interval of 2.0, the bounds are 1.0 and 3.0, so an interval of 2.0
		/// gives half of FrameSliderMaximum. The bounds come from the cached interval, not the live
		/// one, so the scale stays fixed while the slider moves.
		/// </summary>
		public int GetFrameSliderValue() =>
            (int) ((GetSettings().FrameInterval - GetLowerFrameBound()) / (GetUpperFrameBound() - GetLowerFrameBound()) * FrameSliderMaximum);


		/// <summary>
		/// Set value from 0 to 100
		/// </summary>
		/// <param name="aa"></param>
		public void SetFrameSliderValue(System.Int32 aa)
		{
			if (aa < 0 || aa > FrameSliderMaximum)
				throw new System.ArgumentOutOfRangeException();
			// aa / FrameSliderMaximum is evaluated first, and when FrameSliderMaximum is an
			// integer type this is integer division, so every value below the maximum gives 0. In
			// that case only aa == FrameSliderMaximum moves the interval off the lower bound.
			GetSettings().FrameInterval = GetLowerFrameBound() + (GetUpperFrameBound() - GetLowerFrameBound()) * ((aa / FrameSliderMaximum));
			ApplyEndingCondition();
		}


		internal void AttachEndingCondition()
		{
			if (ActiveModel == null)
				return;

			// The animation event is created only once and reused. Every call schedules it again,
			// so repeated calls without a detach schedule it again each time.
			if (animationEvent == null)
			{
				animationEvent = ActiveModel.GetModelRecord().CreateAnimationEvent();
				animationEvent.IsActive(false);
				animationEvent.Status(BreakpointKind.Temporary);
				if (GetSettings().GetAnimationOptions().AnimationOfActiveAgentsShouldPreventRunEnding)
				{
					animationEvent.Status(BreakpointKind.Conditional);
				}

				animationEvent.Handler(new BreakpointHandler(OnAnimationTick));
			}
			ActiveModel.GetRunClock().Schedule(animationEvent);
		}


		private bool HasEndingCondition()
		    => animationEvent != null;

		/// <summary>
		/// The field is cleared even when there is no active model to cancel the event on.
		/// </summary>
		internal void DetachEndingCondition()
		{
			if (animationEvent != null)
				ActiveModel?.GetRunClock().Cancel(animationEvent);
			animationEvent = null;
		}

		internal void RegisterRun(ExperimentRunner aa)
			=> GetFacility().AddMember(aa);

		internal void UnregisterRun(ExperimentRunner aa)
			=> GetFacility().RemoveMember(aa);


		public void ValidateRun()
		{
			if (GetValidationErrors().Count > 0)
				throw new PlanningException(ResourceStrings.ValidationErrorsPresent());
		}


		private ValidationErrorList validationErrors;

		private ReportSettingsCollection reportSettings;

		public ValidationErrorList GetValidationErrors() =>
            (validationErrors ?? (validationErrors = new ValidationErrorList(this)));


		public BindingList<Breakpoint> GetBindingItems() =>
            (bindingItems ?? (bindingItems = new BreakpointList()));


		public ReportSettingsCollection GetReportSettings() =>
	        (reportSettings ?? (reportSettings = new ReportSettingsCollection()));


		public PerformanceRecorder GetOutputSettings() =>
            (outputSettings ?? (outputSettings = new PerformanceRecorder()));


		public void AddReplacementRequested(EventHandler<ElementEventArgs> value)
		{
			EventHandler<ElementEventArgs> num2 = this.replacementRequested;
			while (true)
			{
				EventHandler<ElementEventArgs> comparand = num2;
				EventHandler<ElementEventArgs> eventHandler = (EventHandler<ElementEventArgs>) Delegate.Combine(comparand, value);
				num2 = Interlocked.CompareExchange<EventHandler<ElementEventArgs>>(ref this.replacementRequested, eventHandler, comparand);
				if (((object)num2) == ((object)comparand))
				{
					break;
				}
			}
		}

		public void RemoveReplacementRequested(EventHandler<ElementEventArgs> value)
		{
			EventHandler<ElementEventArgs> num2 = this.replacementRequested;
			while (true)
			{
				EventHandler<ElementEventArgs> comparand = num2;
				EventHandler<ElementEventArgs> eventHandler = (EventHandler<ElementEventArgs>) Delegate.Remove(comparand, value);
				num2 = Interlocked.CompareExchange<EventHandler<ElementEventArgs>>(ref this.replacementRequested, eventHandler, comparand);
				if (((object)num2) == ((object)comparand))
				{
					break;
				}
			}
		}

		public IGridObject ResolveReplacement(IGridObject aa)
		{
			// The facility's parent element resolves to this runner. Otherwise the handlers may
			// give a replacement, or ask for removal by flagging, which returns null.
			if (((object) aa == (object) GetFacility().ParentElement))
			{
				return this;
			}

			if ((this.replacementRequested != null))
			{
				ElementEventArgs num = new ElementEventArgs(aa);
				this.replacementRequested(this, num);
				if ((num.Target != null))
				{
					return num.Target;
				}

				if (num.IsFlagged())
				{
					return null;
				}
			}

			return aa;
		}


		public DependencyBindingList GetEntityLayers() =>
            (entityLayers ?? (entityLayers = new DependencyBindingList(editTarget)));


		private EntityListCollection entityLists;

		private DataTableCollection dataTables;

		private ReportViewCollection reportViews;

		public EntityListCollection GetEntityLists() =>
            (entityLists ?? (entityLists = new EntityListCollection(editTarget)));

		public DataTableCollection GetDataTables() =>
            (dataTables ?? (dataTables = new DataTableCollection(editTarget)));

		public ReportViewCollection GetReportViews() =>
            (reportViews ?? (reportViews = new ReportViewCollection(editTarget)));


		private void ReportError(System.Double aa, IRunSpaceContext runSpaceContext, ObjectInstance ab, PropertyInstance ac, System.String message, ElementRunSpace ad)
		{
			System.String text;
			// When no message can be built, the error is dropped silently. Otherwise it is written
			// to stderr and thrown.
			if (!ErrorReporter.TryBuildMessage(messageSink, aa, runSpaceContext, ab, ac, message, ad, out text, false))
				return;

			Console.Error.WriteLine(text);
			throw new GalteZa.DorvetecRuntimeException(text);
		}


		/// <summary>
		///    <para>Format an entity debug message with contextual data.</para>
		/// </summary>
		public static String BuildTraceReport(double aa, TokenRunSpace tokenRunSpace)
		    => tokenRunSpace?.simulationHost != null ? BuildTraceMessage(aa, tokenRunSpace) : BuildDefaultTimeMessage(aa, tokenRunSpace);

		public static String BuildTraceMessage(Double aa, TokenRunSpace ab)
		{
			String text = String.Empty;
			if ((ab.ParentLink != null))
			{
				text += ((ab.ParentLink is TravelingEntity) ? String.Format(ResourceStrings.TraceTravelingEntityFormat(), ab.ParentLink.HierarchicalName) : String.Format(ResourceStrings.TraceObjectFormat(), ab.ParentLink.HierarchicalName)) + "\n";
			}

			text += String.Format(ResourceStrings.TraceTimeFormat(), ((ElementRunSpace) ab).GetRunSpaceContext().FormatValue(aa, Dorvetec.DorvetecEnums.UnitType.Time), ((ElementRunSpace) ab).GetRunSpaceContext().GetUnitLabel(Dorvetec.DorvetecEnums.UnitType.Time)) + "\n\n";
			text += String.Format(ResourceStrings.TraceObjectFormat(), ab.ParentObjectRunSpace2.HierarchicalName) + "\n";
			text += String.Format(ResourceStrings.TraceProcessFormat(), ab.GetProcess().Name) + "\n";
			text += String.Format(ResourceStrings.TraceTokenFormat(), ab.Name) + "\n";
			text += String.Format(ResourceStrings.TraceEntityFormat(), ab.simulationHost.TraceName) + "\n";
			return text;
		}

		/// <summary>
		///    <para>Format a debug message that carries only the time.</para>
		/// </summary>
		public static String BuildDefaultTimeMessage(Double aa, TokenRunSpace tokenRunSpace)
		    => String.Empty + String.Format(ResourceStrings.TraceTimeOnlyFormat(), aa, (Enum.GetName(typeof(GalteZa.TimeUnit), 0) ?? "Hours").ToLower()) +
		       "\n\n";

		/// <summary>
		/// The runner's trace listeners: each run passes its trace lines on to them.
		/// </summary>
		public event App.Diagnostics.ProgressCallback TraceReported;

		/// <summary>
		/// Passes a run's trace line on to the runner's trace listeners, as the run passes it to its own.
		/// </summary>
		public void ReportTrace(double time, TokenRunSpace tokenRunSpace, App.Diagnostics.ExperimentPhase phase, string message)
		{
			TraceReported?.Invoke(time, tokenRunSpace, phase, message);
		}


		internal void AddItem(RuntimeWarning aa, AttachedObjectType objectInstance)
		{
		    // Warnings without an object are cloned into a pending list, so later changes to the
		    // caller's instance do not affect the stored copy.
		    if (objectInstance != null)
		        GetFacility().ApplyChangeToItem(aa, objectInstance);
			else
			{
				if (pendingItems == null)
				    pendingItems = new List<RuntimeWarning>();

				pendingItems.Add((RuntimeWarning) aa.Clone());
			}

		    Model?.NotifyModified();
		}


		internal bool ContainsItem(RuntimeWarning aa)
		{
			if (pendingItems == null)
				return false;
			// Contains uses RuntimeWarning equality, and the stored items are clones, so this is
			// true only if that equality is not based on reference.
			return pendingItems.Contains(aa);
		}

		private void CopyItemsTo(List<RuntimeWarning> aa)
		{
			if (pendingItems == null)
				return;
			foreach (var fg1 in pendingItems)
				aa.Add((RuntimeWarning) fg1.Clone());
		}


		public void ClearItems()
		{
			pendingItems = null;
		    GetFacility().ResetChangeFlags();
		}

		public bool HasItems()
		{
		    if (pendingItems != null && pendingItems.Count > 0)
		        return true;

		    return GetFacility().HasChanges();
		}


		private void RaiseChanged()
		{
			if (this.deleted != null)
			{
				this.deleted.Invoke(this);
			}
		}

		public Boolean IsEditable()
		    => (GetFacility() != null && GetFacility().HasPendingName());

		public String SaveAndGetPath(System.String aa)
		{
			if (IsLocked2())
				return null;
			if (String.IsNullOrEmpty(aa))
				return null;

			// The saved name is the model id encrypted with aa used as the password; it is checked
			// by decrypting it with the password given.
			var lg = Encrypt(GetFacility().GetModelId().ToString(), aa);
			SaveTo(lg);
			return lg;
		}


		public bool TrySave(System.String aa)
		{
			if (IsLocked2())
				return false;
			if (String.IsNullOrEmpty(aa))
				return false;

			SaveTo(aa);
			return true;
		}

		private void SaveTo(String aa)
		{
			GetFacility().SetPendingName(aa);
			isReadOnlyCache = false;
			RaiseChanged();
		}

		public System.String GetNextFileName()
		{
			if (!IsLocked2())
			{
				String @string = GetFacility().TakePendingName();
				RaiseChanged();
				return @string;
			}

			return null;
		}

		/// <summary>
		/// The lock state is computed once from HasPendingName and cached. SaveTo and TryRename set
		/// the cache to false, which unlocks until the cache is reset.
		/// </summary>
		private System.Boolean GetCachedLock()
		    => (isReadOnlyCache ?? (isReadOnlyCache = new System.Nullable<System.Boolean>(GetFacility().HasPendingName()))).GetValueOrDefault();

		public System.Boolean IsLocked2()
		    => IsEditable() && GetCachedLock();

		public bool TryRename(System.String aa)
		{
			if (IsLocked2())
			{
				// A successful match unlocks the runner for this session. It does not clear the
				// pending name.
				if (!String.IsNullOrEmpty(aa) && GetFacility().IsPendingName(aa))
				{
					isReadOnlyCache = false;
					RaiseChanged();
					return true;
				}

				return false;
			}

			return true;
		}


		public Boolean GetInteractionEnabled()
		    => interactionEnabled;


		public void SetInteractionEnabled(bool aa)
		{
			if (!IsLocked2() && GetEdition().AllowsEditing())
			{
				interactionEnabled = aa;
			}
		}


		public void AddCompleted(Action aa)
		{
			Action r12;
			var _sAction_1 = completed;
			do
			{
				r12 = _sAction_1;
				var value = (Action) Delegate.Combine(r12, aa);
				_sAction_1 = Interlocked.CompareExchange<Action>(ref completed, value, r12);
			} while ((_sAction_1 != r12));
		}

		public void RemoveCompleted(Action aa)
		{
			Action r12;
			var _sAction_1 = completed;
			do
			{
				r12 = _sAction_1;
				var value = (Action) Delegate.Remove(r12, aa);
				_sAction_1 = Interlocked.CompareExchange<Action>(ref completed, value, r12);
			} while (_sAction_1 != r12);
		}


		public Boolean GetAutoRun()
		    => autoRun;


		public void SetAutoRun(Boolean aa)
		{
			if (!IsLocked2() && (GetEdition().AllowsEditing()))
			{
				autoRun = aa;
				// The completed handlers are invoked on every permitted set, even when the value
				// stays the same.
				completed?.Invoke();
			}
		}


		public bool GetVerboseMode()
		    => verboseMode;


		public void SetVerboseMode(bool aa)
		{
			if (!IsLocked2() && GetEdition().AllowsEditing())
			{
				verboseMode = aa;
			}
		}


		/// <summary>
		/// The key size in bytes that Encrypt and DecryptString draw from the password: 256 bits, the
		/// cipher's largest and default key.
		/// </summary>
		private const int EncryptionKeyLength = 32;

		/// <summary>
		/// Marks text that Encrypt writes as a random salt and IV followed by the ciphertext, with the
		/// key drawn from the password and that salt; DecryptString reads text without it the earlier
		/// way, salted by the password length with the IV drawn from the password.
		/// </summary>
		private const string SaltedPrefix = "2$";

		/// <summary>The rounds of the password derivation of salted text.</summary>
		private const int KeyDerivationIterations = 10000;

		/// <summary>
		///    <para>Encrypt a string using the provided password</para>
		/// </summary>
		public static String Encrypt(String aa, String Password = null)
		{
			if (Password == null)
				Password = StringHolder.ComposedValue;

			using (var rijndaelManaged = new System.Security.Cryptography.RijndaelManaged())
			{
				// Each call draws a new random salt, and the cipher's IV is random too, so equal
				// values and passwords give different text. Salt and IV are written before the
				// ciphertext for DecryptString.
				var bytes = System.Text.Encoding.Unicode.GetBytes(aa);
				var bytes2 = new byte[16];
				using (var random = System.Security.Cryptography.RandomNumberGenerator.Create())
					random.GetBytes(bytes2);
				using (var passwordDeriveBytes = new System.Security.Cryptography.Rfc2898DeriveBytes(Password, bytes2, KeyDerivationIterations))
				using (var cryptoTransform = rijndaelManaged.CreateEncryptor(passwordDeriveBytes.GetBytes(EncryptionKeyLength), rijndaelManaged.IV))
				{
					MemoryStream memoryStream;
					using (memoryStream = new MemoryStream())
					{
						memoryStream.Write(bytes2, 0, bytes2.Length);
						memoryStream.Write(rijndaelManaged.IV, 0, rijndaelManaged.IV.Length);
						System.Security.Cryptography.CryptoStream cryptoStream;
						using (cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, cryptoTransform, System.Security.Cryptography.CryptoStreamMode.Write))
						{
							cryptoStream.Write(bytes, 0, bytes.Length);
						    // FlushFinalBlock must run before ToArray, otherwise the padded last
						    // block would be missing from the result.
						    cryptoStream.FlushFinalBlock();
							var array = memoryStream.ToArray();
						    cryptoStream.Close();
						    memoryStream.Close();
							return SaltedPrefix + Convert.ToBase64String(array);
						}
					}
				}
			}
		}

		/// <summary>
		/// The confidence level of a replication request, in percent as the replication reads it
		/// back (90, 95, 98 or 99); any other interval type gives 0, which it reads as none.
		/// </summary>
		private static class ConfidenceIntervalConverter
		{
			public static double ToContract(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType type)
			{
				switch (type)
				{
					case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point90:
						return 90d;
					case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point95:
						return 95d;
					case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point98:
						return 98d;
					case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Point99:
						return 99d;
					default:
						return 0d;
				}
			}
		}

		/// <summary>
		/// Puts the events of every replication of a batch into the batch's one queue.
		/// </summary>
		private sealed class QueueAdder
		{
			public BlockingCollection<RunnerEvent> queue;

			public void Enqueue(RunnerEvent item)
			{
				queue.Add(item);
			}
		}

		/// <summary>
		/// Collects the results of an asynchronous risk analysis and finishes it on the scheduler it
		/// was started from.
		/// </summary>
		private sealed class RiskAnalysisRunner
		{
			public ExperimentRunner model;

			public CalendarCore.Callback callback;

			public CancellationToken cancelToken;

			public QueueWorker worker;

			public System.Threading.Tasks.TaskScheduler scheduler;

			public void RunAnalysis()
			{
				model.ProcessResults(model.GetSettings().GetReplicationCount(), model.GetFacility().GetPendingCountD(), worker.Queue, callback, Report, cancelToken);
			}

			/// <summary>
			/// Notifications go to the scheduler the run was started from, so they reach the UI thread
			/// when it had one.
			/// </summary>
			private void Report(Action action)
			{
				System.Threading.Tasks.Task.Factory.StartNew(action, CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.None, scheduler);
			}

			/// <summary>
			/// Finishes the run unless collecting failed, then releases the replications and the
			/// token source; a failure or cancellation of the run is passed on to the caller.
			/// </summary>
			public void WaitAndFinish(System.Threading.Tasks.Task[] tasks)
			{
				try
				{
					if (!tasks[0].IsFaulted)
						model.FinishRun();
				}
				finally
				{
					worker.Dispose();
					model.DisposeCancellation();
				}
				System.Threading.Tasks.Task.WaitAll(tasks);
			}
		}

		/// <summary>
		/// The progress of one risk analysis: the replications halted and aborted so far, and the
		/// failure messages not yet reported.
		/// </summary>
		private sealed class ProgressReporter
		{
			public ExperimentRunner model;

			public CalendarCore.Callback callback;

			public int count;

			public int extraCount;

			public string message;

			public void ReportProgress()
			{
				callback?.Invoke();
			}
		}

		/// <summary>
		/// Reports the failure messages gathered since the last notification.
		/// </summary>
		private sealed class StatusMessageWriter
		{
			public ProgressReporter reporter;

			public string message;

			public void Execute()
			{
				reporter.model.RaiseStatus(message);
				reporter.callback?.Invoke();
			}
		}
	}
}

namespace AddInRegistry
{
	/// <summary>
	/// A node list routing rule of a plan: a candidate entity takes a node of the node list only
	/// after the followed entity has been routed there PriorUsageCount times, within the routing
	/// group when one is named. It has the count and follow rules of a seize rule
	/// (ResourceAllocationDependency), with the node list for the resource or list and the routing
	/// group for the seize location.
	/// </summary>
	internal class NodeListRoutingDependency
	{
		private const string SerializationName = "NodeListRoutingDependency";
		private int priorUsageCount = 1;

		public NodeListRoutingDependency(FacilityModel context)
		{
		}

		public string NodeListName { get; set; }

		public string CandidateEntity { get; set; }

		public string FollowsEntity { get; set; }

		public string RoutingGroup { get; set; }

		/// <summary>Values below 1 are ignored, as a seize rule's count.</summary>
		public int PriorUsageCount
		{
			get { return priorUsageCount; }
			set
			{
				if (value >= 1)
				{
					priorUsageCount = value;
				}
			}
		}

		public void WriteXml(System.Xml.XmlWriter writer, XmlWriteContext ctx)
		{
			writer.WriteStartElement(SerializationName);
			XmlHelper.WriteAttribute(writer, "NodeListName", NodeListName);
			XmlHelper.WriteAttribute(writer, "CandidateEntityName", CandidateEntity);
			XmlHelper.WriteAttribute(writer, "DependentEntityName", FollowsEntity);
			XmlHelper.WriteAttribute(writer, "RoutingGroup", RoutingGroup);
			XmlHelper.WriteAttribute(writer, "DependentEntityNumberRoutes", PriorUsageCount, 1);
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// A node list requirement of a plan: a candidate entity routed by the node list takes the
	/// required node, within the routing group when one is named.
	/// </summary>
	internal class NodeListRequirement
	{
		private const string SerializationName = "NodeListRequirement";

		public NodeListRequirement(FacilityModel context)
		{
		}

		public string CandidateEntity { get; set; }

		public string NodeListName { get; set; }

		public string RequiredNode { get; set; }

		public string RoutingGroup { get; set; }

		public void WriteXml(System.Xml.XmlWriter writer, XmlWriteContext ctx)
		{
			writer.WriteStartElement(SerializationName);
			XmlHelper.WriteAttribute(writer, "NodeListName", NodeListName);
			XmlHelper.WriteAttribute(writer, "CandidateEntityName", CandidateEntity);
			XmlHelper.WriteAttribute(writer, "RequiredNodeName", RequiredNode);
			XmlHelper.WriteAttribute(writer, "RoutingGroup", RoutingGroup);
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// The node list routing rules of one model; the run builds its route rule lookup from them.
	/// The rules hold names only, so there is nothing to bind again once the model has loaded.
	/// </summary>
	internal sealed class DataTableCollection : BindingList<NodeListRoutingDependency>
	{
		private const string SerializationName = "NodeListRoutingDependencies";
		private readonly FacilityModel context;

		public DataTableCollection(FacilityModel context)
		{
			this.context = context;
		}

		/// <summary>
		/// Applies the order of a rescheduled plan item to the rules, as the seize rules' list
		/// applies it (DependencyBindingList.ApplyDependencies): explicitly, each related item that
		/// already follows the candidate has its count lowered and the others come to follow it;
		/// inherited, the same with the candidate and the related items in swapped roles.
		/// </summary>
		public void ApplyRescheduledOrder(string candidateName, IEnumerable<string> processNames, string nodeListName, string routingGroup, RuleScope scopeMode)
		{
			if (!System.Linq.Enumerable.Any(processNames))
			{
				return;
			}

			// List events are paused for the batch and one reset is sent at the end, rather than a
			// notice per row.
			bool raise = RaiseListChangedEvents;
			RaiseListChangedEvents = false;
			try
			{
				if (scopeMode == RuleScope.Explicit)
				{
					List<string> newFollowers = new List<string>(processNames);
					foreach (string processName in processNames)
					{
						if (TryDecrementPriorUsageCount(processName, candidateName, nodeListName, routingGroup))
						{
							newFollowers.Remove(processName);
						}
					}
					foreach (string processName in newFollowers)
					{
						IncrementDependencyCount(processName, candidateName, nodeListName, routingGroup);
					}
				}
				else if (scopeMode == RuleScope.Inherited)
				{
					List<string> newFollowers = new List<string>(processNames);
					foreach (string processName in processNames)
					{
						if (TryDecrementPriorUsageCount(candidateName, processName, nodeListName, routingGroup))
						{
							newFollowers.Remove(processName);
						}
					}
					foreach (string processName in newFollowers)
					{
						IncrementDependencyCount(candidateName, processName, nodeListName, routingGroup);
					}
				}
			}
			finally
			{
				RaiseListChangedEvents = raise;
				ResetBindings();
			}
		}

		/// <summary>
		/// A count above 1 is lowered; a count of 1 removes the rule.
		/// </summary>
		private bool TryDecrementPriorUsageCount(string followsEntity, string candidateName, string nodeListName, string routingGroup)
		{
			for (int i = Count - 1; i >= 0; i--)
			{
				NodeListRoutingDependency entry = this[i];
				if (entry.FollowsEntity == followsEntity && entry.CandidateEntity == candidateName && entry.NodeListName == nodeListName && entry.RoutingGroup == routingGroup)
				{
					if (entry.PriorUsageCount > 1)
					{
						entry.PriorUsageCount--;
					}
					else
					{
						RemoveAt(i);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Raises the count of a matching rule, or adds a rule with the count of 1.
		/// </summary>
		private void IncrementDependencyCount(string followsEntity, string candidateName, string nodeListName, string routingGroup)
		{
			for (int i = Count - 1; i >= 0; i--)
			{
				NodeListRoutingDependency entry = this[i];
				if (entry.FollowsEntity == followsEntity && entry.CandidateEntity == candidateName && entry.NodeListName == nodeListName && entry.RoutingGroup == routingGroup)
				{
					entry.PriorUsageCount++;
					return;
				}
			}
			NodeListRoutingDependency rule = new NodeListRoutingDependency(context);
			rule.FollowsEntity = followsEntity;
			rule.CandidateEntity = candidateName;
			rule.NodeListName = nodeListName;
			rule.RoutingGroup = routingGroup;
			Add(rule);
		}

		public void ResolveReferences()
		{
		}

		public void WriteXml(System.Xml.XmlWriter writer, XmlWriteContext ctx)
		{
			writer.WriteStartElement(SerializationName);
			foreach (NodeListRoutingDependency row in this)
			{
				row.WriteXml(writer, ctx);
			}
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// The node list requirements of one model; the run builds its node rule lookup from them.
	/// The rules hold names only, so there is nothing to bind again once the model has loaded.
	/// </summary>
	internal sealed class ReportViewCollection : BindingList<NodeListRequirement>
	{
		private const string SerializationName = "NodeListRequirements";

		private readonly FacilityModel context;

		public ReportViewCollection(FacilityModel context)
		{
			this.context = context;
		}

		/// <summary>
		/// A planned entity moved from one node of a node list to another (the resource Gantt's row
		/// move, and its undo with the nodes swapped): the requirement that held the old node takes
		/// the new one, or a requirement is added when there was none; moving to the node the plan
		/// chose on its own (plannedNode) takes the requirement away instead.
		/// </summary>
		public void MovePlannedEntity(string candidateEntity, string plannedNode, string oldNode, string newNode, string nodeListName, string routingGroup)
		{
			NodeListRequirement requirement = null;
			foreach (NodeListRequirement row in this)
			{
				if (Csv.NameComparer.a(row.CandidateEntity, candidateEntity) && Csv.NameComparer.a(row.NodeListName, nodeListName) && Csv.NameComparer.a(row.RoutingGroup, routingGroup) && Csv.NameComparer.a(row.RequiredNode, oldNode))
				{
					requirement = row;
					break;
				}
			}

			if (Csv.NameComparer.a(newNode, plannedNode))
			{
				if (requirement != null)
				{
					Remove(requirement);
				}
			}
			else if (requirement != null)
			{
				requirement.RequiredNode = newNode;
			}
			else
			{
				Add(new NodeListRequirement(context) { CandidateEntity = candidateEntity, NodeListName = nodeListName, RequiredNode = newNode, RoutingGroup = routingGroup });
			}
		}

		public void ResolveReferences()
		{
		}

		public void WriteXml(System.Xml.XmlWriter writer, XmlWriteContext ctx)
		{
			writer.WriteStartElement(SerializationName);
			foreach (NodeListRequirement row in this)
			{
				row.WriteXml(writer, ctx);
			}
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Copies the model file of an experiment runner so that the replications of a risk analysis
	/// open the copy rather than the model being edited.
	/// </summary>
	internal static class ModelFileSnapshot
	{
		/// <summary>
		/// Copies the runner's model file into the folder (the temp folder when null) and hands back
		/// the open copy; its Name is the copy's path. With deleteOnClose the copy goes when the
		/// stream is closed.
		/// </summary>
		public static FileStream Create(ExperimentRunner runner, string folder, bool deleteOnClose, ExperimentRunner.RunMode runMode)
		{
			string source = runner.Model.FilePath;
			string copy = Path.Combine(folder ?? Path.GetTempPath(), Guid.NewGuid().ToString() + Path.GetExtension(source));
			File.Copy(source, copy);
			return new FileStream(copy, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 4096, deleteOnClose ? FileOptions.DeleteOnClose : FileOptions.None);
		}
	}
}

namespace AddInRegistry
{
	/// <summary>
	/// One table's target results from a replication, by target name with one result per row, in
	/// the form the table's export tracker takes them in UpdateRows.
	/// </summary>
	internal class ResultLookup
	{
		public Dictionary<string, ResultItem[]> resultsByName;

		/// <summary>The target's result for the row; a target or row without a result gives the empty result.</summary>
		public ResultItem GetResult(Targets.TableTarget target, int row)
		{
			ResultItem[] results;
			if (resultsByName.TryGetValue(target.Name, out results) && row < results.Length)
				return results[row];
			return ResultItem.CSO;
		}

		/// <summary>The number of rows the results cover: the longest of the targets' result lists.</summary>
		public int GetResultCount(App.Tables.Table2 table)
		{
			int count = 0;
			foreach (ResultItem[] results in resultsByName.Values)
				count = Math.Max(count, results.Length);
			return count;
		}
	}
}
