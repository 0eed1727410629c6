/*
 * Recycles ScheduledItem instances on a stack: Rent pops one, or builds a new one for the
 * calendar, and activates it, while Return resets an item and pushes it back; the other public
 * methods are aliases of these two.
 */
using System.Collections.Generic;

namespace AgentStatistics {
   internal class ItemPool {
  readonly CalendarCore calendar;
   readonly Stack<ScheduledItem> items;

   public ItemPool(CalendarCore calendar) {
         this.calendar = calendar;
         items = new Stack<ScheduledItem>();
      }

      public ScheduledItem Rent() {
         ScheduledItem item;
         // The top item is not reused while it is calendar.RunningItem; a fresh item is built
         // instead and the running one stays on the stack.
         if (items.Count == 0 || items.Peek() == calendar.RunningItem) {
            item = new ScheduledItem(calendar);
         } else {
            item = items.Pop();
         }

         item.Activate();

         return item;
      }

      public void Return(ScheduledItem item) {
         item.Reset();

         items.Push(item);
      }

      public ScheduledItem A() => Rent();

      public ScheduledItem Acquire() => Rent();

      public ScheduledItem Create() => Rent();

      public ScheduledItem CreateScheduledItem() => Rent();

      public ScheduledItem RentScheduledItem() => Rent();

      public ScheduledItem CreateAnimationEvent() => Rent();

      public void A(ScheduledItem item) => Return(item);

      public void Release(ScheduledItem item) => Return(item);
   }
}
