/*
 * Adapts ScheduledItem to PriorityHeapBase: each item stores its own heap position, and both its
 * priority and the comparison between items come from the due time, with NaN as the unknown
 * priority and Math.Min combining priorities.
 */
using System;
using Csv;

namespace AgentStatistics {
   internal class ScheduledItemQueue : PriorityHeapBase<ScheduledItem, double> {
      protected override void AssignHeapIndex(ScheduledItem item, int index) {
         item.HeapIndex(index);
      }

      protected override int GetHeapIndex(ScheduledItem item) {
         return item.HeapIndex();
      }

      protected override double GetPriorityOf(ScheduledItem item) {
         return item.DueTime();
      }

      protected sealed override double UnknownPriority => double.NaN;
      protected sealed override double MinimumOf(double first, double second) {
         return Math.Min(first, second);
      }
      protected sealed override int Compare(ScheduledItem first, ScheduledItem second) {
         return first.DueTime().CompareTo(second.DueTime());
      }
   }
}
