using System;

namespace BrideLin.DTO
{
    /// <summary>
    /// Information for scheduled plan run execution
    /// </summary>
    public class ScheduledPlanRunExecutionDTO
    {
        /// <summary>
        /// Execution id
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// Scheduled run id
        /// </summary>
        public int TaskId
        {
            // Matches ScheduledPlanRunDTO.Id of the schedule that produced this execution.
            get;
            set;
        }

        /// <summary>
        /// Execution start time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime ExecutionStartTimeInUTC
        {
            // Actual start time, which may differ from ScheduledStartTimeInUTC when execution is
            // delayed.
            get;
            set;
        }

        /// <summary>
        /// Execution end time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? ExecutionEndTimeInUTC
        {
            // Null while the execution is still running.
            get;
            set;
        }

        /// <summary>
        /// Execuion status
        /// </summary>
        public int Status
        {
            // Sent as a plain int, not an enum, so clients must map the numeric codes themselves.
            get;
            set;
        }

        /// <summary>
        /// Failure message
        /// </summary>
        public string FailureMessage
        {
            // Only meaningful when the status reports a failure.
            get;
            set;
        }

        /// <summary>
        /// Scheduled start time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime ScheduledStartTimeInUTC
        {
            get;
            set;
        }

        /// <summary>
        /// Creator's id
        /// </summary>
        public int CreatorId
        {
            get;
            set;
        }

        /// <summary>
        /// Creator's name
        /// </summary>
        public string Creator
        {
            get;
            set;
        }

        /// <summary>
        /// Schedule created time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime CreatedTime
        {
            get;
            set;
        }

        /// <summary>
        /// Id of the experition run tied to this schedule.
        /// </summary>
        public int ExperimentRunId
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the experimental run.
        /// </summary>
        public string ExperimentRunName
        {
            get;
            set;
        }

        /// <summary>
        /// Model Id
        /// </summary>
        public int ModelId
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the model the plan was run against.
        /// </summary>
        public string ModelName
        {
            get;
            set;
        }

        /// <summary>
        /// Project name
        /// </summary>
        public string ProjectName
        {
            get;
            set;
        }

        /// <summary>
        /// The project owner's name
        /// </summary>
        public string ProjectOwner
        {
            get;
            set;
        }

        /// <summary>
        /// Run As New Plan
        /// </summary>
        public bool RunAsNewPlan
        {
            // Defaults to true, the same as ScheduledPlanRunDTO.RunAsNewPlan.
            get;
            set;
        } = true;
    }
}
