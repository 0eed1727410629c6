/*
 * Keeps one scheduled item on a calendar, timed to when a state variable will cross a threshold in
 * a chosen direction. The constructor subscribes to the variable's value changes and takes an
 * inactive item from the run space's pool. Start stores the threshold, direction, handler, payload
 * and priorities, then calls Recompute. Every later value change calls Recompute again, which asks
 * the variable for the time until the crossing and then schedules, moves or removes the item. The
 * item's due time, lastEventTime and the calendar's current time together drive IsScheduled and
 * the guard against queueing the same immediate crossing twice.
 */
using AgentStatistics;
using App.Model;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;

namespace App.Expressions3
{
  internal class CrossTimeTracker
  {
    private StateRunSpace variable;
    /// <summary>
    /// Passed to GetTimeUntilCross, GetRateValue and IsRateParameter to pick what is tracked; the
    /// constructors that omit it use -1.
    /// </summary>
    private int variableParameterIndex;
    private CalendarCore calendar;
    private ScheduledItem scheduledItem;
    private CrossDirection direction;
    /// <summary>
    /// Fixed phases used when the matching Func is null; the Start overloads without explicit
    /// priorities pass 3 for both.
    /// </summary>
    private int currentEventPriority;
    private Func<object, int> getCurrentEventPriorityFunc;
    private int futureEventPriority;
    private Func<object, int> getFutureEventPriorityFunc;
    /// <summary>
    /// Set by each Start; when true, Recompute may keep an item due now after a change to a rate
    /// parameter that leaves the rate at zero.
    /// </summary>
    private bool recomputeLocalCrossEventsOnVariableChange;

    public CrossTimeTracker(StateRunSpace variable)
      : this(variable, -1, true)
    {
    }

    public CrossTimeTracker(StateRunSpace variable, int variableParameterIndex)
      : this(variable, variableParameterIndex, true)
    {
    }

    public CrossTimeTracker(StateRunSpace variable, bool onlyRecomputeCrossEventsWhenRateZero)
      : this(variable, -1, onlyRecomputeCrossEventsWhenRateZero)
    {
    }

    /// <summary>
    /// NaN until Start and again after Reset; Recompute treats NaN as "nothing to track" and
    /// removes any pending item.
    /// </summary>
    private double crossValue = double.NaN;
    /// <summary>
    /// Due time the item was last scheduled for, or NaN when it was removed; compared with the
    /// current time to answer IsScheduled and to skip re-queueing an immediate crossing in the same
    /// instant.
    /// </summary>
    private double lastEventTime = double.NaN;

    public CrossTimeTracker(
      StateRunSpace variable,
      int variableParameterIndex,
      bool onlyRecomputeCrossEventsWhenRateZero)
    {
      this.variable = variable;
      this.variableParameterIndex = variableParameterIndex;
      // The subscription lasts as long as the tracker; Reset does not remove it, so every value
      // change reaches Recompute with the changed slot's index.
      this.variable.AddValueChangedHandler(new Action<ValueSlot>(this.OnVariableChanged), null);
      this.calendar = variable.GetRunSpace().GetTimeSource();
      this.scheduledItem = this.variable.GetRunSpace().GetRunSpaceContext().GetScheduledItemPool().Create();
      // The item comes out of the pool inactive, and its status is WhenRateZero or Always
      // depending on the constructor flag.
      this.scheduledItem.IsActive(false);
      this.scheduledItem.Status(onlyRecomputeCrossEventsWhenRateZero ? BreakpointKind.WhenRateZero : BreakpointKind.Always);
    }

    public void Start(double thresholdValue, CrossDirection direction, BreakpointHandler eventFunction, object eventPayload, bool recomputeLocalCrossEventsOnVariableChange = false)
    {
      this.Start(thresholdValue, direction, eventFunction, eventPayload, 3, 3, (Func<object, int>) null, (Func<object, int>) null, recomputeLocalCrossEventsOnVariableChange);
    }

    public void Start(double thresholdValue, CrossDirection direction, BreakpointHandler eventFunction, object eventPayload, int currentEventPriority, int futureEventPriority, bool recomputeLocalCrossEventsOnVariableChange = false)
    {
      this.Start(thresholdValue, direction, eventFunction, eventPayload, currentEventPriority, futureEventPriority, (Func<object, int>) null, (Func<object, int>) null, recomputeLocalCrossEventsOnVariableChange);
    }

    public void Start(
      double thresholdValue,
      CrossDirection direction,
      BreakpointHandler eventFunction,
      object eventPayload,
      Func<object, int> getCurrentEventPriorityFunc,
      Func<object, int> getFutureEventPriorityFunc,
      bool recomputeLocalCrossEventsOnVariableChange = false)
    {
      this.Start(thresholdValue, direction, eventFunction, eventPayload, 3, 3, getCurrentEventPriorityFunc, getFutureEventPriorityFunc, recomputeLocalCrossEventsOnVariableChange);
    }

    public void Start(
      double thresholdValue,
      CrossDirection direction,
      BreakpointHandler eventFunction,
      object eventPayload,
      int currentEventPriority,
      int futureEventPriority,
      Func<object, int> getCurrentEventPriorityFunc,
      Func<object, int> getFutureEventPriorityFunc,
      bool recomputeLocalCrossEventsOnVariableChange)
    {
      // The threshold and direction must be set before Recompute, because it reads both to ask the
      // variable for the crossing time.
      this.CrossValue = thresholdValue;
      this.Direction = direction;
      this.scheduledItem.Handler(eventFunction);
      this.scheduledItem.State(eventPayload);
      this.currentEventPriority = currentEventPriority;
      this.futureEventPriority = futureEventPriority;
      this.getCurrentEventPriorityFunc = getCurrentEventPriorityFunc;
      this.getFutureEventPriorityFunc = getFutureEventPriorityFunc;
      this.recomputeLocalCrossEventsOnVariableChange = recomputeLocalCrossEventsOnVariableChange;
      // Cleared so that a crossing due at the current instant is not suppressed by an earlier
      // Start or event in the same instant.
      this.lastEventTime = double.NaN;
      // -1 is passed as the changed-slot index because no particular value changed here.
      this.Recompute(-1);
    }

    public double CrossValue
    {
      get
      {
        return this.crossValue;
      }
      private set
      {
        this.crossValue = value;
      }
    }

    public CrossDirection Direction
    {
      get
      {
        return this.direction;
      }
      private set
      {
        this.direction = value;
      }
    }

    public double EventTime
    {
      get
      {
        // NaN whenever the item is not on the calendar.
        return this.scheduledItem.IsLinked() ? this.scheduledItem.DueTime() : double.NaN;
      }
    }

    public double TimeUntilEvent
    {
      get
      {
        // Example: due at 12.5 with the clock at 10 gives 2.5; NaN when nothing is scheduled.
        return this.scheduledItem.IsLinked() ? this.scheduledItem.DueTime() - this.calendar.CurrentTime() : double.NaN;
      }
    }

    public int CurrentPriority()
    {
      // The Func receives the current payload, so the phase can depend on it; it is read each time
      // the item is scheduled, not once at Start.
      return this.getCurrentEventPriorityFunc != null ? this.getCurrentEventPriorityFunc(this.scheduledItem.State()) : this.currentEventPriority;
    }

    public int FuturePriority()
    {
      return this.getFutureEventPriorityFunc != null ? this.getFutureEventPriorityFunc(this.scheduledItem.State()) : this.futureEventPriority;
    }

    public BreakpointHandler Tag
    {
      get
      {
        return this.scheduledItem.Handler();
      }
    }

    public object Payload
    {
      get
      {
        return this.scheduledItem.State();
      }
    }

    private void OnVariableChanged(ValueSlot obj)
    {
      // The changed slot's index is passed on as Recompute's argument, which is separate from the
      // tracker's own variableParameterIndex field.
      this.Recompute(obj.Index);
    }

    public bool IsScheduled
    {
      get
      {
        // True once the last scheduled due time equals the clock, so an item due later reads false
        // until the clock reaches it.
        return this.lastEventTime == this.calendar.CurrentTime();
      }
    }

    private void Recompute(int variableParameterIndex)
    {
      // A NaN threshold (not started or reset) or a NaN variable value means no crossing can be
      // computed, so any pending item is removed.
      if (double.IsNaN(this.CrossValue) || double.IsNaN(this.variable.ExpressionValue.GetNumber()))
      {
        if (!this.scheduledItem.IsLinked())
          return;
        this.calendar.Unschedule(this.scheduledItem);
        this.lastEventTime = double.NaN;
      }
      else
      {
        double timeUntilCross = this.variable.GetTimeUntilCross(this.variableParameterIndex, this.CrossValue, this.Direction);
        // The flag marks a crossing that is "now": any result other than -1.0 so small that adding
        // it to the clock leaves the double unchanged, e.g. 1e-20 added to 100.0 still gives
        // 100.0, including tiny negative values.
        bool flag = timeUntilCross != -1.0 && this.calendar.CurrentTime() + timeUntilCross == this.calendar.CurrentTime();
        // A crossing ahead or now is put on the calendar; anything else falls to the removal
        // branch below.
        if (timeUntilCross >= 0.0 || flag)
        {
          if (!this.scheduledItem.IsLinked())
          {
            if (flag)
            {
              // If an immediate event for this instant was already queued and has left the
              // calendar, queueing it again would fire the same crossing twice.
              if (this.lastEventTime == this.calendar.CurrentTime())
                return;
              // Immediate events take the current priority, while later events below take the
              // future priority.
              this.scheduledItem.Phase(this.CurrentPriority());
              this.calendar.ScheduleNow(this.scheduledItem);
            }
            else
            {
              this.scheduledItem.DueTime(this.calendar.CurrentTime() + timeUntilCross);
              this.scheduledItem.Phase(this.FuturePriority());
              this.calendar.Schedule(this.scheduledItem);
            }
          }
          else if (this.scheduledItem.HeapIndex() == -1)
          {
            this.calendar.Unschedule(this.scheduledItem);
            if (flag)
            {
              this.scheduledItem.Phase(this.CurrentPriority());
              this.calendar.ScheduleNow(this.scheduledItem);
            }
            else
            {
              this.scheduledItem.DueTime(this.calendar.CurrentTime() + timeUntilCross);
              this.scheduledItem.Phase(this.FuturePriority());
              this.calendar.Schedule(this.scheduledItem);
            }
          }
          else if (flag)
          {
            this.calendar.Unschedule(this.scheduledItem);
            this.scheduledItem.Phase(this.CurrentPriority());
            this.calendar.ScheduleNow(this.scheduledItem);
          }
          else
          {
            // Rescheduling in place changes only the due time; the phase set when the item was
            // first queued is kept.
            this.scheduledItem.DueTime(this.calendar.CurrentTime() + timeUntilCross);
            this.calendar.Reschedule(this.scheduledItem);
          }
          // Recorded after every branch so that IsScheduled and the immediate-event guard see the
          // new due time.
          this.lastEventTime = this.scheduledItem.DueTime();
        }
        else
        {
          if (!this.scheduledItem.IsLinked())
            return;
          // Keeps an item due now when the rate still drives the value in the tracked direction,
          // e.g. a Positive direction with rate 0.5, even though the time query reports no
          // crossing ahead.
          if (timeUntilCross != -1.0 && this.scheduledItem.DueTime() == this.calendar.CurrentTime() && (this.Direction == CrossDirection.Positive && this.variable.GetRateValue(this.variableParameterIndex) > 0.0 || this.Direction == CrossDirection.Negative && this.variable.GetRateValue(this.variableParameterIndex) < 0.0))
            return;
          // Keeps an item due now when the option is on, the changed slot is a rate parameter of
          // the tracked one, and the rate is exactly zero.
          if (this.recomputeLocalCrossEventsOnVariableChange && this.scheduledItem.DueTime() == this.calendar.CurrentTime() && (this.variable.IsRateParameter(this.variableParameterIndex, variableParameterIndex) && this.variable.GetRateValue(this.variableParameterIndex) == 0.0))
            return;
          // In every other case there is no crossing ahead, so the item is removed and the record
          // cleared.
          this.calendar.Unschedule(this.scheduledItem);
          this.lastEventTime = double.NaN;
        }
      }
    }

    public void Reset()
    {
      // With a NaN threshold, later value changes only remove the item; the handler, payload and
      // priority Funcs are dropped, and the item stays with this tracker for the next Start.
      this.CrossValue = double.NaN;
      this.scheduledItem.Handler(null);
      this.scheduledItem.State(null);
      this.lastEventTime = double.NaN;
      this.getCurrentEventPriorityFunc = (Func<object, int>) null;
      this.getFutureEventPriorityFunc = (Func<object, int>) null;
      this.calendar.Unschedule(this.scheduledItem);
    }
  }
}
