using BrideLin.Enum;
using System;

namespace BrideLin.DTO
{
    /// <summary>
    /// Scheduled plan run
    /// </summary>
    public class ScheduledPlanRunDTO : IScheduledTaskDTO
    {
        /// <summary>
        /// Scheduled plan run id
        /// </summary>
        public int Id
        {
            // Implements IScheduledTaskDTO; this id is what execution records refer to through
            // their TaskId.
            get;
            set;
        }

        /// <summary>
        /// Execution Schedule
        /// </summary>
        public ExecutionSchedule Schedule
        {
            get;
            set;
        }

        /// <summary>
        /// Creator
        /// </summary>
        public string Creator
        {
            get;
            set;
        }

        /// <summary>
        /// Schedule creation time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime CreatedTime
        {
            // Marked as UTC, so assign UTC values only; a local time would be shifted when shown.
            get;
            set;
        }

        /// <summary>
        /// Next occurrence in UTC time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? NextOccurrenceInUTC
        {
            // Null means no further occurrence is scheduled.
            get;
            set;
        }

        /// <summary>
        /// Experiment run id associated with this schedule
        /// </summary>
        public int ExperimentRunId
        {
            // Links the schedule to the experiment run it re-executes.
            get;
            set;
        }

        /// <summary>
        /// Run name
        /// </summary>
        public string ExperimentRunName
        {
            get;
            set;
        }

        /// <summary>
        /// Model id
        /// </summary>
        public int ModelId
        {
            get;
            set;
        }

        /// <summary>
        /// ModelName
        /// </summary>
        public string ModelName
        {
            get;
            set;
        }

        /// <summary>
        /// Project owner
        /// </summary>
        public string ProjectOwner
        {
            get;
            set;
        }

        /// <summary>
        /// Plan owner
        /// </summary>
        public string PlanOwner
        {
            get;
            set;
        }

        /// <summary>
        /// Run As New Plan
        /// </summary>
        public bool RunAsNewPlan
        {
            // Defaults to true, so a payload that omits this field creates a new plan instead of
            // reusing the existing one.
            get;
            set;
        } = true;

        /// <summary>
        /// The start / end time and user settings for this plan run
        /// </summary>
        public TimeOptionsDTO TimeOptions
        {
            get;
            set;
        }

        /// <summary>
        /// Name that run results would be published with
        /// </summary>
        public string PublishName
        {
            get;
            set;
        }

        /// <summary>
        /// Description that run results would be published with
        /// </summary>
        public string PublishDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Users selected to receive all server events at the end of run
        /// </summary>
        public string AllEventsSubscribers
        {
            // Held as a single string, not an array; the list format is decided by whoever fills
            // it.
            get;
            set;
        }

        /// <summary>
        /// Users selected to receive only failed event at the end of run
        /// </summary>
        public string FailureOnlyEventsSubscribers
        {
            // Set apart from AllEventsSubscribers so that a user can ask to be told only about
            // failures.
            get;
            set;
        }
    }
}
