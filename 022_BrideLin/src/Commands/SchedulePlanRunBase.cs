/*
 * Abstract base holding plan run scheduling settings for derived types: time options, an optional
 * estimated duration, publish name and description, two subscriber strings and an
 * ExecutionSchedule. It does not implement ICommand itself.
 */
using BrideLin.DTO;
using System;

namespace BrideLin.Commands
{
    public abstract class SchedulePlanRunBase
    {
        public TimeOptionsDTO TimeOptions { get; set; }
        public TimeSpan? EstimatedDurationTicks { get; set; }
        public string PublishName { get; set; }
        public string PublishDescription { get; set; }
        public string AllEventsSubscribers { get; set; }
        public string FailureOnlyEventsSubscribers { get; set; }
        /// <summary>
        /// A new instance starts with this set to true until a caller sets it otherwise.
        /// </summary>
        public bool RunAsNewPlan { get; set; } = true;
        public ExecutionSchedule Schedule { get; set; }
    }
}
