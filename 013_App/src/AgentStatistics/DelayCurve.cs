/*
 * Pairs a base delay with an optional per-item multiplier function; Adjust returns a copy whose
 * base delay is that function's result for the given item, or the current base delay when no
 * function is set.
 */
using System;

namespace AgentStatistics {
   internal readonly struct DelayCurve {
      readonly Double baseDelay;
      readonly Func<ScheduledItem, Double> delayMultiplierFunc;

      public static readonly DelayCurve Default = new DelayCurve(1, null);
      public DelayCurve(Double baseDelay, Func<ScheduledItem, Double> getDelayMultiplierFunc) {
         this.baseDelay = baseDelay;
         delayMultiplierFunc = getDelayMultiplierFunc;
      }

      public Double BaseDelay() {
         return baseDelay;
      }

      public DelayCurve Adjust(ScheduledItem item) {
         return new DelayCurve(delayMultiplierFunc?.Invoke(item) ?? BaseDelay(), delayMultiplierFunc);
      }
   }
}
