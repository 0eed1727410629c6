/*
 * Runs a timer element that fires its Activation event again and again in one of several interval
 * modes: a time offset and then a fixed interval, time spent while a watched state holds a value,
 * a count of another event's firings, a rate table sampled with a random stream, or the rows of an
 * arrival table. The Boolean host state enables the timer; OnEnabledChanged subscribes the trigger
 * and schedules, and the reset event restarts the count, clock and limits. FireTimerEvent is the
 * shared firing path: it sets rescheduleRequested, checks the limits, counts, restarts the Clock
 * segment and fires Activation, and then ScheduleNext uses up the flag to arm the next occurrence.
 * Initialize, called with starting true, picks the mode and builds the tracker, rate item or
 * nested TimerScheduler before the first ResetTimer, and Clear removes subscriptions and releases
 * scheduled items.
 */
using System;
using System.Collections.Generic;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.Facility;
using App.Model;
using App.Properties;
using StateReference = App.Expressions3.StateReference;
using App.Support;
using App.Tables;
using AutoCompleteProviders;
using Constraints;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace App.Storage {
	/// <summary>
	/// Relies on the element's run spaces in a fixed order: state 0 is the Boolean enable host,
	/// state 1 is the accumulated clock, and event 0 is the activation event.
	/// </summary>
	internal class TimerTask : ElementRunSpace {
		private readonly TimerInstance instance;

		/// <summary>
		/// Activations since the last reset. ResetTimer and Clear set it back to 0, and while it is
		/// 0 ScheduleNext uses TimeOffset rather than TimeInterval.
		/// </summary>
		private int count;

		/// <summary>
		/// Set by FireTimerEvent and ResetTimer and cleared by ScheduleNext, so ScheduleNext arms
		/// at most once per firing or reset and does nothing when called without a pending request.
		/// </summary>
		private bool rescheduleRequested;

		private readonly BreakpointHandler timerHandler;

		/// <summary>
		/// Read from MaximumEvents and clamped to the int range by ReadLimits, then compared with
		/// Count() in IsLimitReached.
		/// </summary>
		private int maximumEvents;

		private double maximumTime;

		/// <summary>
		/// Keeps the limit-reached trace message to one per reset.
		/// </summary>
		private bool limitReported;

		private ContextAction stateChangedAction;

		/// <summary>
		/// Counts triggering-event firings since ScheduleNext last set it to 0 in EventCount mode.
		/// </summary>
		private int triggerCount;

		private int requiredTriggerCount;

		private readonly EventHandler<EventFiredArgs> triggeringEventHandler;

		/// <summary>
		/// Host value seen on the previous call, so OnEnabledChanged reacts only to real
		/// transitions.
		/// </summary>
		private bool wasEnabled;

		private readonly EventHandler<EventFiredArgs> resetEventHandler;

		/// <summary>
		/// The code treats Kind equal to default as a usable numeric reference: only then does it
		/// add or remove the observer and compare NumericValue.
		/// </summary>
		private StateReference stateReference;

		private ElementEvent triggeringEvent;

		private DorvetecEnums.TimerIntervalType intervalType;

		private int randomStream;

		private TimerScheduler scheduler;

		private RateTable rateTable;

		/// <summary>
		/// Used only in RateTable mode. It is taken from the model record in Initialize, re-armed
		/// with an absolute due time each cycle, and handed back in Clear.
		/// </summary>
		private ScheduledItem scheduledItem;

		/// <summary>
		/// Built over Clock() for the Time and TimeInState modes, so its crossing target is
		/// measured on the clock value that restarts at 0 after each firing.
		/// </summary>
		private CrossTimeTracker crossTracker;

		private ElementEvent resetEvent;

		/// <summary>
		/// Delay most recently computed by ScheduleNext. A value equal to double.Epsilon takes
		/// separate paths in the tracker call and in trace messages.
		/// </summary>
		private double interval;

		public BooleanStateVariable Host()
		{
			return (BooleanStateVariable)StateRunSpaces[0];
		}

		public AccumulatedValue Clock()
		{
			return (AccumulatedValue)StateRunSpaces[1];
		}

		public ElementEvent Activation()
		{
			return EventRunSpaces[0];
		}

		public int Count()
		{
			return count;
		}

		private void SetCount(int value)
		{
			count = value;
		}

		/// <summary>
		/// Stays NaN until the first ResetTimer. Before that, now minus NaN is NaN and NaN &gt;=
		/// maximumTime is false, so only the event count can report the limit.
		/// </summary>
		private double resetTime = double.NaN;

		/// <summary>
		/// The handler delegates are created once and kept in fields, so the same instances are
		/// added and later removed.
		/// </summary>
		public TimerTask(ObjectRunSpace parent, SimulationRun run, Element element)
			: base(parent, run, element)
		{
			instance = Definition as TimerInstance;
			timerHandler = new BreakpointHandler(OnScheduledItemDue);
			resetEventHandler = OnResetEvent;
			triggeringEventHandler = OnTriggeringEvent;
			stateChangedAction = new ContextAction(OnStateValueChanged);
			Host().A(new ContextAction(OnEnabledChanged), default(StateRunSpace.ArrayIndex?));
		}

		/// <summary>
		/// While the timer is enabled and at its limit, it traces once and resets the time tracker
		/// instead of arming. Otherwise it arms the next occurrence for the current mode.
		/// ArrivalTable mode arms nothing here because TimerScheduler arms its own entries.
		/// </summary>
		private void ScheduleNext()
		{
			if (rescheduleRequested) {
				rescheduleRequested = false;
				if (Host().Value && IsLimitReached()) {
					if (!limitReported) {
						if (TraceFlag) {
							string message = string.Format(ResourceStrings.aVS(), HierarchicalName);
							traceMethod(null, ExperimentPhase.Member0, message);
						}
						limitReported = true;
					}
					if (intervalType == DorvetecEnums.TimerIntervalType.Time || intervalType == DorvetecEnums.TimerIntervalType.TimeInState) {
						crossTracker.Reset();
					}
				} else {
					switch (intervalType) {
					case DorvetecEnums.TimerIntervalType.EventCount:
						if (!(triggeringEvent == null)) {
							triggerCount = 0;
							// Clamps the count into the int range before casting, so 3e9 becomes
							// 2147483647 and -5e9 becomes -2147483648. Negative results are then
							// reported.
							double eventCount = (double)instance.TriggeringEventCount().F(this, ParentObjectRunSpace2);
							if (eventCount > 2147483647.0) {
								requiredTriggerCount = 2147483647;
							} else if (eventCount < -2147483648.0) {
								requiredTriggerCount = -2147483648;
							} else {
								requiredTriggerCount = (int)eventCount;
							}
							if (requiredTriggerCount < 0) {
								ErrorReporter.Report(this, instance.TriggeringEventCount(), string.Format(ResourceStrings.ln(), requiredTriggerCount.ToString(), string.Empty, instance.TriggeringEventCount().bD()));
							}
							// When the run context reports an adjusted timer count, a required
							// count of 0 is raised to 1.
							if (requiredTriggerCount == 0 && GetRunSpaceContext().IsTimerCountAdjusted()) {
								requiredTriggerCount = 1;
							}
						}
						break;
					case DorvetecEnums.TimerIntervalType.RateTable:
						if (!(rateTable == null)) {
							// A negative scale factor is treated as 0. The random draw is taken on
							// [0, 1] from the element's stream, unless randomness is disabled.
							double scaleFactor = Math.Max((double)instance.RateScaleFactor().F(this, ParentObjectRunSpace2), 0.0);
							double randomValue = GetRunSpaceContext().GetRandomStreams().A(randomStream).A(0.0, 1.0, GetRunSpaceContext().GetRandomnessDisabled());
							interval = rateTable.SampleTimeUntilNextEvent(randomValue, GetTimeSource().d(), scaleFactor, GetRunSpaceContext().GetRandomnessDisabled());
							// Due time is absolute: at time 40 with a sampled interval of 7.5 the
							// item is due at 47.5.
							scheduledItem.DueTime(GetTimeSource().d() + interval);
							GetTimeSource().A(scheduledItem);
						}
						break;
					case DorvetecEnums.TimerIntervalType.Time:
					case DorvetecEnums.TimerIntervalType.TimeInState:
						// The first delay after a reset is the offset because Count() is still 0.
						// With offset 5 and interval 10, firings come at clock values 5, then 10
						// after each firing, giving 5, 15 and 25 when the clock runs at rate 1.
						interval = (double)((Count() == 0) ? instance.TimeOffset().F(this, ParentObjectRunSpace2) : instance.TimeInterval().F(this, ParentObjectRunSpace2));
						if (interval < 0.0) {
							ErrorReporter.Report(this, (Count() == 0) ? instance.TimeOffset() : instance.TimeInterval(), string.Format(ResourceStrings.ln(), GetRunSpaceContext().ConvertUnits(interval, DorvetecEnums.UnitType.Time).ToString(), GetRunSpaceContext().GetUnitLabel(DorvetecEnums.UnitType.Time) + " ", (Count() == 0) ? instance.TimeOffset().bD() : instance.TimeInterval().bD()));
						}
						// Starts a positive crossing of the Clock value at the interval. An
						// interval exactly equal to double.Epsilon is passed as 0 with a different
						// fifth argument.
						crossTracker.Start((interval == double.Epsilon) ? 0.0 : interval, DorvetecEnums.CrossDirection.Positive, timerHandler, this, (interval == double.Epsilon) ? 2 : 3, 3, false);
						break;
					case DorvetecEnums.TimerIntervalType.ArrivalTable:
						break;
					}
					TraceNextEvent();
				}
			}
		}

		/// <summary>
		/// Rate-table scheduled items and Time-mode crossings both come back through this handler.
		/// </summary>
		private void OnScheduledItemDue(ScheduledItem item)
		{
			FireTimerEvent();
		}

		/// <summary>
		/// The table, row and column are given only by the arrival scheduler. The flag is set first
		/// so ScheduleNext at the end runs the re-arm logic even when this firing is suppressed by
		/// the host being off or by the limit.
		/// </summary>
		private void FireTimerEvent(Table2 table = null, int row = -1, ObjectRunSpace column = null)
		{
			rescheduleRequested = true;
			if (!IsLimitReached()) {
				// Limits are read again only while not yet reached, so once the limit is hit the
				// stored limits stay fixed until ResetTimer reads them again.
				ReadLimits();
			}
			if (Host().Value && !IsLimitReached()) {
				if (TraceFlag) {
					string message = string.Format(ResourceStrings.aVR(), Activation().GetHierarchicalName());
					traceMethod(null, ExperimentPhase.Member0, message);
				}
				int current = Count();
				SetCount(current + 1);
				// Restarts the accumulated clock at 0 with the current rate, so the next Time or
				// TimeInState crossing is measured from this firing.
				Clock().ResetSegment(0.0, GetClockRate());
				if (table != null) {
					Activation().Fire(ParentObjectRunSpace2, table, column, row);
				} else {
					Activation().Fire(ParentObjectRunSpace2);
				}
			}
			ScheduleNext();
		}

		/// <summary>
		/// Returns 0 while disabled. In TimeInState mode it returns 1 only while the watched
		/// state's NumericValue exactly equals the evaluated StateValue (double equality). In every
		/// other case it returns 1.
		/// </summary>
		private double GetClockRate()
		{
			if (!Host().Value) {
				return 0.0;
			}
			if (intervalType == DorvetecEnums.TimerIntervalType.TimeInState) {
				if (stateReference.Kind == default && stateReference.NumericValue == (double)instance.StateValue().F(this, ParentObjectRunSpace2)) {
					return 1.0;
				}
				return 0.0;
			}
			return 1.0;
		}

		private void ReadLimits()
		{
			// Clamped into the int range the same way as the trigger count.
			double events = (double)instance.MaximumEvents().F(this, ParentObjectRunSpace2);
			if (events > 2147483647.0) {
				maximumEvents = 2147483647;
			} else if (events < -2147483648.0) {
				maximumEvents = -2147483648;
			} else {
				maximumEvents = (int)events;
			}
			maximumTime = (double)instance.MaximumTime().F(this, ParentObjectRunSpace2);
			if (maximumTime < 0.0) {
				ErrorReporter.Report(this, instance.MaximumTime(), string.Format(ResourceStrings.ln(), GetRunSpaceContext().ConvertUnits(maximumTime, DorvetecEnums.UnitType.Time).ToString(), GetRunSpaceContext().GetUnitLabel(DorvetecEnums.UnitType.Time) + " ", instance.MaximumTime().bD()));
			}
		}

		private bool IsLimitReached()
		{
			// Example: with maximumEvents 3 the limit holds once Count() reaches 3. With
			// maximumTime 100 and a reset at time 20, it holds from time 120 on.
			if (Count() >= maximumEvents || GetTimeSource().d() - resetTime >= maximumTime) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Called when the watched state changes, so the accumulated clock pauses or resumes as the
		/// state leaves or enters the target value.
		/// </summary>
		private void OnStateValueChanged(StateRunSpace state)
		{
			Clock().SetRate(GetClockRate());
			TraceNextEvent();
		}

		/// <summary>
		/// With a required count of 3, the third firing of the triggering event fires the timer,
		/// and ScheduleNext then resets triggerCount to 0.
		/// </summary>
		private void OnTriggeringEvent(object sender, EventFiredArgs e)
		{
			triggerCount++;
			if (triggerCount == requiredTriggerCount) {
				FireTimerEvent();
			}
		}

		/// <summary>
		/// Traces only while tracing is on and the host is enabled. It reports the remaining
		/// trigger count, the time until the rate item is due, or the current interval, depending
		/// on the mode.
		/// </summary>
		private void TraceNextEvent()
		{
			if (!TraceFlag || !Host().Value) {
				return;
			}
			switch (intervalType) {
			case DorvetecEnums.TimerIntervalType.EventCount:
				if (!(triggeringEvent == null)) {
					string countMessage = string.Format(ResourceStrings.aVt(), triggeringEvent.GetHierarchicalName(), HierarchicalName, (requiredTriggerCount - triggerCount).ToString());
					traceMethod(null, ExperimentPhase.Member0, countMessage);
				}
				break;
			case DorvetecEnums.TimerIntervalType.RateTable:
				if (!(rateTable == null)) {
					string rateMessage = string.Format(ResourceStrings.aVT(), HierarchicalName, GetRunSpaceContext().ConvertUnits(scheduledItem.DueTime() - GetTimeSource().d(), DorvetecEnums.UnitType.Time).ToString(), GetRunSpaceContext().GetUnitLabel(DorvetecEnums.UnitType.Time));
					traceMethod(null, ExperimentPhase.Member0, rateMessage);
				}
				break;
			case DorvetecEnums.TimerIntervalType.Time:
			{
				string timeMessage = (interval == double.Epsilon) ? string.Format(ResourceStrings.aVq(), HierarchicalName, GetRunSpaceContext().GetUnitLabel(DorvetecEnums.UnitType.Time)) : string.Format(ResourceStrings.aVT(), HierarchicalName, GetRunSpaceContext().ConvertUnits(interval, DorvetecEnums.UnitType.Time).ToString(), GetRunSpaceContext().GetUnitLabel(DorvetecEnums.UnitType.Time));
				traceMethod(null, ExperimentPhase.Member0, timeMessage);
				break;
			}
			case DorvetecEnums.TimerIntervalType.TimeInState:
				if (stateReference.Kind == default && Clock().GetRate() > 0.0) {
					string message = (interval != double.Epsilon) ? string.Format(ResourceStrings.aVs(), stateReference.QualifiedName(this), stateReference.NumericValue.ToString(), HierarchicalName, GetRunSpaceContext().ConvertUnits(interval, DorvetecEnums.UnitType.Time).ToString(), GetRunSpaceContext().GetUnitLabel(DorvetecEnums.UnitType.Time)) : string.Format(ResourceStrings.aVQ(), stateReference.QualifiedName(this), stateReference.NumericValue.ToString(), HierarchicalName, GetRunSpaceContext().GetUnitLabel(DorvetecEnums.UnitType.Time));
					traceMethod(null, ExperimentPhase.Member0, message);
				}
				break;
			}
		}

		/// <summary>
		/// On a change from enabled to disabled it drops the trigger subscription and stops the
		/// clock. On a change from disabled to enabled it subscribes, restores the rate and calls
		/// ScheduleNext, which arms only if a request is pending.
		/// </summary>
		private void OnEnabledChanged(StateRunSpace state)
		{
			if (!Host().Value && wasEnabled) {
				UnsubscribeTrigger();
				Clock().SetRate(0.0);
			} else if (Host().Value && !wasEnabled) {
				SubscribeTrigger();
				Clock().SetRate(GetClockRate());
				ScheduleNext();
			}
			wasEnabled = Host().Value;
		}

		private void OnResetEvent(object sender, EventFiredArgs e)
		{
			ResetTimer();
		}

		/// <summary>
		/// Cancels any pending rate item, reads the limits again, clears the count and the limit
		/// message, restarts the clock segment and stamps resetTime with the current time.
		/// </summary>
		private void ResetTimer()
		{
			if (TraceFlag && Host().Value) {
				string message = string.Format(ResourceStrings.aVr(), HierarchicalName);
				traceMethod(null, ExperimentPhase.Member0, message);
			}
			rescheduleRequested = true;
			if (scheduledItem != null) {
				GetTimeSource().F(scheduledItem);
			}
			ReadLimits();
			limitReported = false;
			SetCount(0);
			Clock().ResetSegment(0.0, GetClockRate());
			resetTime = GetTimeSource().d();
			// RateTable mode re-arms even while the timer is disabled. FireTimerEvent checks Host
			// before firing Activation when that item comes due.
			if (Host().Value || intervalType == DorvetecEnums.TimerIntervalType.RateTable) {
				ScheduleNext();
			}
		}

		/// <summary>
		/// Resolves the trigger only when the timer is enabled, and only if it is not already
		/// resolved, so repeated enables do not add the handler twice.
		/// </summary>
		private void SubscribeTrigger()
		{
			switch (intervalType) {
			case DorvetecEnums.TimerIntervalType.TimeInState:
				if (stateReference.Kind != default) {
					// After resolution, the observer is attached only if the result has the
					// default Kind.
					stateReference = ElementResolver.ResolveStateOfType(this, instance.StateVariableName(), ElementResolver.StateValueDataType.Number);
					if (stateReference.Kind == default) {
						stateReference.AddObserver(stateChangedAction);
					}
				}
				break;
			case DorvetecEnums.TimerIntervalType.EventCount:
				if (triggeringEvent == null) {
					triggeringEvent = ElementResolver.ResolveEvent(this, instance.TriggeringEventName());
					if (triggeringEvent != null) {
						triggeringEvent.AddHandler(triggeringEventHandler);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Detaches the observer or handler and forgets the reference, so the next SubscribeTrigger
		/// resolves it again.
		/// </summary>
		private void UnsubscribeTrigger()
		{
			switch (intervalType) {
			case DorvetecEnums.TimerIntervalType.TimeInState:
				if (stateReference.Kind == default) {
					stateReference.RemoveObserver(stateChangedAction);
					stateReference = StateReference.Empty;
				}
				break;
			case DorvetecEnums.TimerIntervalType.EventCount:
				if (triggeringEvent != null) {
					triggeringEvent.RemoveHandler(triggeringEventHandler);
					triggeringEvent = null;
				}
				break;
			}
		}

		/// <summary>
		/// The mode is read only when starting; other calls only run the base initialization. Mode
		/// resources are built first, then the reset event is hooked, then ResetTimer runs, and
		/// Host is set last so the limits, count and resetTime are in place before the timer is
		/// enabled.
		/// </summary>
		public override void Initialize(bool starting, bool restarting)
		{
			base.Initialize(starting, restarting);
			if (!starting) {
				return;
			}
			intervalType = (DorvetecEnums.TimerIntervalType)instance.IntervalType().A(this, ParentObjectRunSpace2);
			switch (intervalType) {
			case DorvetecEnums.TimerIntervalType.ArrivalTable:
				// The stream number is floored before the cast, so 2.7 becomes 2. Negative numbers
				// are reported.
				randomStream = (int)Math.Floor((double)instance.RandomNumberStream().F(this, ParentObjectRunSpace2));
				if (randomStream < 0) {
					ErrorReporter.Report(this, instance.RandomNumberStream(), string.Format(ResourceStrings.lN(), randomStream.ToString()));
				}
				if (scheduler == null) {
					scheduler = new TimerScheduler(this);
				}
				scheduler.Schedule(randomStream);
				break;
			case DorvetecEnums.TimerIntervalType.RateTable:
				randomStream = (int)Math.Floor((double)instance.RandomNumberStream().F(this, ParentObjectRunSpace2));
				if (randomStream < 0) {
					ErrorReporter.Report(this, instance.RandomNumberStream(), string.Format(ResourceStrings.lN(), randomStream.ToString()));
				}
				rateTable = ElementResolver.ResolveReference(this, instance.RateTable());
				// The item is marked inactive and given the shared timer handler. ScheduleNext
				// sets its due time when it arms it.
				scheduledItem = GetRunSpaceContext().GetModelRecord().A();
				scheduledItem.IsActive(false);
				scheduledItem.Handler(timerHandler);
				break;
			case DorvetecEnums.TimerIntervalType.Time:
			case DorvetecEnums.TimerIntervalType.TimeInState:
				crossTracker = new CrossTimeTracker(Clock());
				break;
			}
			resetEvent = ElementResolver.ResolveEvent(this, instance.ResetEventName());
			if (resetEvent != null) {
				resetEvent.AddHandler(resetEventHandler);
			}
			ResetTimer();
			// A value from InitiallyEnabled greater than 0 enables the timer, and 0 or a negative
			// value leaves it disabled.
			Host().Value = (instance.InitiallyEnabled().F(this, ParentObjectRunSpace2).A() > 0.0) ? true : false;
		}

		/// <summary>
		/// ResultKind.None skips teardown. Any other kind removes the subscriptions, returns the
		/// rate item, cancels the arrival entries, drops the tracker and returns the counters to
		/// their initial values before the base clear.
		/// </summary>
		public override void Clear(ResultKind kind)
		{
			if (kind != ResultKind.None) {
				UnsubscribeTrigger();
				if (scheduledItem != null) {
					GetTimeSource().F(scheduledItem);
					GetRunSpaceContext().GetModelRecord().A(scheduledItem);
				}
				scheduledItem = null;
				if (resetEvent != null) {
					resetEvent.RemoveHandler(resetEventHandler);
				}
				resetEvent = null;
				rateTable = null;
				scheduler?.CancelAll();
				crossTracker?.Reset();
				crossTracker = null;
				resetTime = double.NaN;
				SetCount(0);
				wasEnabled = false;
				limitReported = false;
			}
			base.Clear(kind);
		}

		/// <summary>
		/// Turns an arrival table into timed firings. Schedule builds a list of arrival events
		/// sorted by time and row, and pending entries are armed from it one at a time. For a
		/// repeating pattern, each row may also re-arm itself one period later, with the generation
		/// number telling the periods apart.
		/// </summary>
		private class TimerScheduler {
			private readonly TimerTask owner;

			private readonly TimerInstance instance;

			private readonly ObjectRunSpace parent;

			private readonly SimulationRun run;

			/// <summary>
			/// Row source resolved in Schedule. CancelAll sets it to null.
			/// </summary>
			private PropertyBinding binding;

			private bool repeating;

			/// <summary>
			/// Largest per-row value found while building the list, floored at 0. It stays NaN when
			/// the pattern does not repeat.
			/// </summary>
			private double repeatPeriod;

			/// <summary>
			/// Position in events of the base (generation 0) entry currently armed.
			/// </summary>
			private int nextIndex;

			private int randomStream;

			/// <summary>
			/// Head of a singly linked free list of spent TimerEntry objects, chained through
			/// Next/SetNext and reused by ArmEntry.
			/// </summary>
			private TimerEntry freeEntries;

			private readonly List<ScheduledEvent> events = new List<ScheduledEvent>();

			private readonly HashSet<TimerEntry> activeEntries = new HashSet<TimerEntry>();

			/// <summary>
			/// For each row, the generation most recently re-armed, so each period re-arms a row
			/// once.
			/// </summary>
			private readonly Dictionary<int, int> generations = new Dictionary<int, int>();

			public TimerScheduler(TimerTask owner)
			{
				this.owner = owner;
				instance = owner.Definition as TimerInstance;
				parent = owner.ParentObjectRunSpace2;
				run = owner.GetRunSpaceContext();
			}

			public void Schedule(int stream)
			{
				binding = instance.ArrivalTimeProperty().ResolveObjectValue(null, parent);
				if (binding != null && binding.Target != null && binding.Property is NumericPropertyDefinition) {
					// When the run excludes unrelated rows, only the resolved row indices are
					// used. Otherwise all rows of the target's store are used.
					int[] rows = (run.IsUnrelatedRowExcluded() ? ReferenceResolver.Resolve(binding.Target, binding.Column, owner, owner, run, DefinitionFlags.CRB, "Timer Initialization").A(binding.Target, binding.Column) : null);
					int rowCount = ((rows != null) ? rows.Length : binding.Target.GetNameStore().d().Count);
					if (rowCount != 0) {
						repeating = (double)instance.RepeatingArrivalPattern().F(owner, parent) > 0.0;
						events.Capacity = rowCount;
						double latestTime = double.NaN;
						for (int i = 0; i < rowCount; i++) {
							int row = ((rows != null) ? rows[i] : i);
							using (ElementRunContext context = owner.GetRunSpaceContext().GetRunSpaceContextPool().A(parent, owner, parent, binding.Target, binding.Column, row)) {
								double arrivalTime = (double)binding.Target.GetNameStore().d()[row][binding.Property.dup].F(context, binding.Column);
								// Rows with a negative arrival time add no event.
								if (arrivalTime >= 0.0) {
									double slotValue = Math.Floor((double)instance.ArrivalEventsPerTimeSlot().F(context, parent));
									int eventsPerSlot;
									if (slotValue > 2147483647.0) {
										eventsPerSlot = 2147483647;
									} else if (slotValue < -2147483648.0) {
										eventsPerSlot = -2147483648;
									} else {
										eventsPerSlot = (int)slotValue;
									}
									// With N events per slot, the row adds N events, each with its
									// own deviation and clamped at time 0. A count of 0 or less
									// adds one placeholder that keeps the row in the sequence but
									// never fires.
									if (eventsPerSlot > 0) {
										// A count clamped to int.MaxValue is reported and stops
										// building the list, as does running out of memory while
										// adding events.
										if (eventsPerSlot == 2147483647) {
											ErrorReporter.Report(owner, instance.ArrivalEventsPerTimeSlot(), string.Format(ResourceStrings.ND(), owner.HierarchicalName, eventsPerSlot.ToString(), instance.ArrivalEventsPerTimeSlot().bd()));
											return;
										}
										for (int j = 0; j < eventsPerSlot; j++) {
											double deviation = (run.GetRandomnessDisabled() ? 0.0 : ((double)instance.ArrivalTimeDeviation().F(context, parent)));
											try {
												events.Add(new ScheduledEvent(Math.Max(arrivalTime + deviation, 0.0), row, false));
												continue;
											} catch (OutOfMemoryException) {
												ErrorReporter.Report(owner, instance.ArrivalEventsPerTimeSlot(), string.Format(ResourceStrings.ND(), owner.HierarchicalName, eventsPerSlot.ToString(), instance.ArrivalEventsPerTimeSlot().bd()));
												return;
											}
										}
									} else {
										events.Add(new ScheduledEvent(arrivalTime, row, true));
									}
								}
								// Only a repeating pattern reads this second value from the cell.
								// The largest value across rows becomes the repeat period.
								double rowLatest = (repeating ? ((double)binding.Target.GetNameStore().d()[row][binding.Property.dup].A(context, binding.Column, null, null, true)) : double.NaN);
								if (double.IsNaN(latestTime) || rowLatest > latestTime) {
									latestTime = rowLatest;
								}
							}
						}
						repeatPeriod = ((!double.IsNaN(latestTime)) ? Math.Max(latestTime, 0.0) : double.NaN);
						randomStream = stream;
						// Sorting by time and then row makes events at the same time fire in row
						// order. Only the first event is armed, and OnEntryElapsed arms each
						// following one.
						events.Sort(ScheduledEvent.GetComparer());
						nextIndex = 0;
						if (events.Count > 0) {
							ArmEntry(events[0]);
						}
					}
				}
			}

			private void ArmEntry(ScheduledEvent scheduledEvent)
			{
				ArmEntry(scheduledEvent.Time, scheduledEvent.Row, scheduledEvent.IsPlaceholder, 0);
			}

			/// <summary>
			/// Reuses an entry from the free list when there is one, so armed entries are recycled
			/// rather than allocated each time.
			/// </summary>
			private void ArmEntry(double time, int row, bool isPlaceholder, int generation)
			{
				TimerEntry item;
				if (freeEntries == null) {
					item = new TimerEntry(run, this);
				} else {
					item = freeEntries;
					freeEntries = item.Next();
					item.SetNext(null);
				}
				item.Arm(time, row, isPlaceholder, generation);
				activeEntries.Add(item);
			}

			/// <summary>
			/// The entry is released before anything is re-armed, so the same object may be reused
			/// by the ArmEntry calls below.
			/// </summary>
			private void OnEntryElapsed(TimerEntry entry)
			{
				int row = entry.Id();
				// IsValid holds the placeholder flag that was passed to Arm.
				bool isPlaceholder = entry.IsValid();
				int generation = entry.Generation();
				activeEntries.Remove(entry);
				Release(entry);
				// Only base entries advance through the sorted list, which keeps one base entry
				// pending at a time.
				if (generation == 0) {
					int next = nextIndex + 1;
					nextIndex = next;
					if (next < events.Count) {
						ArmEntry(events[nextIndex]);
					}
				}
				if (repeating) {
					if (!generations.TryGetValue(row, out var current)) {
						current = 0;
						generations.Add(row, current);
					}
					// Only the entry whose generation matches the row's current count schedules
					// the next period. With three events per slot, the first of them to elapse
					// re-arms the row and the other two do not.
					if (generation == current) {
						current++;
						using (ElementRunContext context = owner.GetRunSpaceContext().GetRunSpaceContextPool().A(parent, owner, parent, binding.Target, binding.Column, row)) {
							// With a period of 60 and a base time of 10, generation 1 comes at 70
							// and generation 2 at 130. Times already behind the run clock are
							// skipped, and deviations are clamped so no entry falls before the
							// current clock.
							double arrivalTime = repeatPeriod * current + (double)binding.Target.GetNameStore().d()[row][binding.Property.dup].F(context, binding.Column);
							if (arrivalTime >= run.GetRunClock().d()) {
								double eventsPerSlot = Math.Floor((double)instance.ArrivalEventsPerTimeSlot().F(context, parent));
								if (eventsPerSlot > 0.0) {
									for (int i = 0; i < eventsPerSlot; i++) {
										double deviation = (run.GetRandomnessDisabled() ? 0.0 : ((double)instance.ArrivalTimeDeviation().F(context, parent)));
										ArmEntry(Math.Max(arrivalTime + deviation, run.GetRunClock().d()), row, false, current);
									}
								} else {
									ArmEntry(arrivalTime, row, true, current);
								}
							}
						}
						generations[row] = current;
					}
				}
				// Placeholders keep the repeat cycle going but fire nothing.
				if (isPlaceholder) {
					return;
				}
				// With randomness disabled there are no no-shows. Otherwise a probability outside
				// [0, 1] is reported, and a draw from the stream at or below the probability drops
				// this arrival.
				bool noShow = false;
				if (!run.GetRandomnessDisabled()) {
					using (ElementRunContext context = owner.GetRunSpaceContext().GetRunSpaceContextPool().A(parent, owner, parent, binding.Target, binding.Column, row)) {
						double probability = (double)instance.ArrivalNoShowProbability().F(context, parent);
						if (probability < 0.0 || probability > 1.0) {
							ErrorReporter.Report(owner, instance.ArrivalNoShowProbability(), string.Format(ResourceStrings.MB(), probability.ToString()));
						}
						if (probability > 0.0 && run.GetRandomStreams().A(randomStream).A(0.0, 1.0, false) <= probability) {
							noShow = true;
						}
					}
				}
				if (!noShow) {
					owner.FireTimerEvent(binding.Target, row, binding.Column);
				}
			}

			/// <summary>
			/// Pushes the entry onto the free list.
			/// </summary>
			private void Release(TimerEntry entry)
			{
				entry.SetNext(freeEntries);
				freeEntries = entry;
			}

			/// <summary>
			/// Disarms each pending entry, which returns its clock item and puts the entry on the
			/// free list, then empties the event list, the active set and the generation table.
			/// </summary>
			public void CancelAll()
			{
				foreach (TimerEntry item in activeEntries) {
					item.Disarm();
				}
				binding = null;
				events.Clear();
				activeEntries.Clear();
				generations.Clear();
			}

			/// <summary>
			/// One planned arrival: an absolute time, the source row, and whether it is a
			/// placeholder.
			/// </summary>
			private struct ScheduledEvent {
				public readonly double Time;

				public readonly int Row;

				public readonly bool IsPlaceholder;

				public ScheduledEvent(double time, int row, bool isPlaceholder)
				{
					Time = time;
					Row = row;
					IsPlaceholder = isPlaceholder;
				}

				public static Comparer<ScheduledEvent> GetComparer()
				{
					return Comparer;
				}

				/// <summary>
				/// Orders by time and breaks ties by row index.
				/// </summary>
				private static readonly Comparer<ScheduledEvent> Comparer = Comparer<ScheduledEvent>.Create((x, y) => {
					int result = x.Time.CompareTo(y.Time);
					if (result != 0) {
						return result;
					}
					return x.Row.CompareTo(y.Row);
				});
			}

			/// <summary>
			/// One pending clock item for a scheduler arrival. It carries the row, the placeholder
			/// flag and the generation back to OnEntryElapsed, and it is reused through the
			/// scheduler's free list.
			/// </summary>
			private class TimerEntry {
				private readonly SimulationRun run;

				private readonly TimerScheduler scheduler;

				private ScheduledItem item;

				private int id;

				private bool isValid;

				private int generation;

				private readonly BreakpointHandler handler;

				private TimerEntry next;

				public TimerEntry(SimulationRun run, TimerScheduler scheduler)
				{
					this.run = run;
					this.scheduler = scheduler;
					handler = new BreakpointHandler(OnElapsed);
				}

				/// <summary>
				/// Each arming takes a new item from the model record and queues it on the run
				/// clock, with this entry as its state.
				/// </summary>
				public void Arm(double time, int row, bool placeholder, int entryGeneration)
				{
					SetId(row);
					SetIsValid(placeholder);
					SetGeneration(entryGeneration);
					item = run.GetModelRecord().A();
					item.Handler(handler);
					item.DueTime(time);
					item.State(this);
					run.GetRunClock().A(item);
				}

				/// <summary>
				/// Returns the absolute due time rather than a difference, or NaN while the entry
				/// is not armed.
				/// </summary>
				public double Remaining()
				{
					if (item == null) {
						return double.NaN;
					}
					return item.DueTime();
				}

				public int Id()
				{
					return id;
				}

				private void SetId(int value)
				{
					id = value;
				}

				public bool IsValid()
				{
					return isValid;
				}

				private void SetIsValid(bool value)
				{
					isValid = value;
				}

				public int Generation()
				{
					return generation;
				}

				private void SetGeneration(int value)
				{
					generation = value;
				}

				/// <summary>
				/// Takes the item off the run clock, returns it to the model record and puts this
				/// entry on the scheduler's free list.
				/// </summary>
				public void Disarm()
				{
					run.GetRunClock().F(item);
					run.GetModelRecord().A(item);
					item = null;
					scheduler.Release(this);
				}

				private void OnElapsed(ScheduledItem elapsed)
				{
					// The item is cleared before the callback, because the scheduler may release
					// this entry and arm it again inside OnEntryElapsed, and that gives it a new
					// item.
					item = null;
					scheduler.OnEntryElapsed(this);
				}

				public TimerEntry Next()
				{
					return next;
				}

				public void SetNext(TimerEntry value)
				{
					next = value;
				}
			}
		}
	}
}
