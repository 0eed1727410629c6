/*
 * Holds one schedulable entry bound to a CalendarCore: due time, phase, sequence, state, handlers
 * and a delay curve. Schedule reads the stored due time as a relative delay, turns it into an
 * absolute time scaled by the adjusted curve and passes the item to the calendar; Cancel reverses
 * that arithmetic and passes the item back. Reset returns every field except isActive and the
 * calendar to a starting state so ItemPool can reuse the object.
 */
using System;

namespace AgentStatistics {
   internal class ScheduledItem : IComparable<ScheduledItem> {
  Boolean isActive;
   Double dueTime;
   Int32 phase;
   Object state;
   BreakpointHandler handler;
   Boolean isLinked;
   Boolean isCancelled;
   BreakpointKind status;
   UInt64 sequence;
   Int32 heapIndex;
   Boolean isPooled;
   BreakpointHandler completedHandler;
   BreakpointHandler startedHandler;
   DelayCurve delayCurve;

   readonly CalendarCore calendar;

      public ScheduledItem(CalendarCore calendar) {
         isActive = true;
         // Phase 3, heap index -2 and the default curve match what Reset restores.
         phase = 3;
         heapIndex = -2;
         delayCurve = AgentStatistics.DelayCurve.Default;
         this.calendar = calendar;
      }

      internal void Activate() {
         IsActive(true);
      }

      public Boolean IsActive() {
         return isActive;
      }

      public void IsActive(Boolean value) {
         isActive = value;
      }

      public Double DueTime() {
         return dueTime;
      }
      public void DueTime(Double value) {
         dueTime = value;
      }
      public Int32 Phase() {
         return phase;
      }
      public void Phase(Int32 value) {
         phase = value;
      }
      public Object State() {
         return state;
      }
      public void State(Object value) {
         state = value;
      }
      public BreakpointHandler Handler() {
         return handler;
      }
      public void Handler(BreakpointHandler value) {
         handler = value;
      }
      public Boolean IsLinked() {
         return isLinked;
      }
      public void IsLinked(Boolean value) {
         isLinked = value;
      }
      public Boolean IsCancelled() {
         return isCancelled;
      }
      public void IsCancelled(Boolean value) {
         isCancelled = value;
      }
      public BreakpointKind Status() {
         return status;
      }
      public void Status(BreakpointKind value) {
         status = value;
      }
      public UInt64 Sequence() {
         return sequence;
      }
      public void Sequence(UInt64 value) {
         sequence = value;
      }
      public Int32 HeapIndex() {
         return heapIndex;
      }
      public void HeapIndex(Int32 value) {
         heapIndex = value;
      }
      public Boolean IsPooled() {
         return isPooled;
      }
      public void IsPooled(Boolean value) {
         isPooled = value;
      }
      /// <summary>
      /// Only acts on a linked item: it converts the absolute due time back to a delay in curve
      /// units before calling calendar.F, e.g. due 16, calendar.d() 12 and base delay 1.5 give 4 /
      /// 1.5 ≈ 2.67; CompletedHandler runs afterwards.
      /// </summary>
      public void Cancel() {
         if (IsLinked()) {
            DueTime((DueTime() - calendar.d()) / DelayCurve().BaseDelay());

            calendar.F(this);

            CompletedHandler()?.Invoke(this);
         }
      }
      public BreakpointHandler CompletedHandler() {
         return completedHandler;
      }
      public void CompletedHandler(BreakpointHandler value) {
         completedHandler = value;
      }
      /// <summary>
      /// Only acts on an unlinked item: the curve is first replaced by its adjustment for this
      /// item, then due = calendar.d() + due × base delay, e.g. 10 + 4 × 1.5 = 16. A result later
      /// than calendar.d() goes to calendar.A, and anything else, including a zero delay, goes to
      /// calendar.e; StartedHandler runs last.
      /// </summary>
      public void Schedule() {
         if (!IsLinked()) {
            DelayCurve(DelayCurve().Adjust(this));
            DueTime(calendar.d() + (DueTime() * DelayCurve().BaseDelay()));

            if (DueTime() > calendar.d()) {
               calendar.A(this);
            } else {
               calendar.e(this);
            }
            StartedHandler()?.Invoke(this);
         }
      }
      public BreakpointHandler StartedHandler() {
         return startedHandler;
      }
      public void StartedHandler(BreakpointHandler value) {
         startedHandler = value;
      }
      public DelayCurve DelayCurve() {
         return delayCurve;
      }
      public void DelayCurve(DelayCurve value) {
         delayCurve = value;
      }
      internal void Reset() {
         DueTime(0d);
         Phase(3);
         State(null);
         Handler(null);
         IsLinked(false);
         IsCancelled(false);
         Status(BreakpointKind.Normal);
         Sequence(0ul);
         HeapIndex(-2);
         IsPooled(false);
         CompletedHandler(null);
         StartedHandler(null);
         DelayCurve(AgentStatistics.DelayCurve.Default);
      }

      /// <summary>
      /// A null other sorts first. Lower phase sorts first; on equal phases the sign is flipped so
      /// the higher sequence sorts first, e.g. sequence 5 against 3 gives -1.
      /// </summary>
      public int CompareTo(ScheduledItem other) {
         if (other == null) {
            return 1;
         }
         var result = Phase().CompareTo(other.Phase());
         if (result != 0) {
            return result;
         }

         return -Sequence().CompareTo(other.Sequence());
      }
   }
}
