/*
 * Holds the resource gantt's row-visibility switches and its task-row filter expressions. Each
 * boolean switch is given a single-space display name, so labels generated from the Display
 * attribute come out blank.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    public class BigboardResourceGanttFilter
    {
        [Display(Name = " ")]
        public bool ShowTaskRows { get; set; }

        [Display(Name = " ")]
        public bool ShowTaskResourceUsageRows { get; set; }

        [Display(Name = " ")]
        public bool ShowTaskConstraintRows { get; set; }

        [Display(Name = " ")]
        public bool ShowConstraintRows { get; set; }

        [Display(Name = " ")]
        public bool ShowExceptionRows { get; set; }

        [Display(Name = " ")]
        public bool ShowPopulationRows { get; set; }

        [Display(Name = " ")]
        public bool ShowSummaryRows { get; set; }

        [Display(Name = " ")]
        public bool ShowResourceStateRows { get; set; }

        [Display(Name = " ")]
        public bool ShowCapacityRows { get; set; }

        [Display(Name = " ")]
        public bool ShowStateStatisticRows { get; set; }

        [Display(Name = " ")]
        public bool ShowTransporterRidersOnSubRow { get; set; }

        [Display(Name = " ")]
        public bool ShowTimeIndexedTableRows { get; set; }

        /// <summary>
        /// Filter for which rows to show in the Task area of the gantt
        /// Expressions to filter on W.TaskGroup.TaskName
        /// </summary>
        public string TaskGroup { get; set; }

        public string TaskRow { get; set; }

        /// <summary>
        /// Array of task row expressions; it stays null until assigned, since no initializer is
        /// given.
        /// </summary>
        public string[] TaskGroupRow { get; set; }

        /// <summary>
        /// This is the only switch that defaults to true; every other flag starts false, so riders
        /// show on resource rows unless turned off.
        /// </summary>
        [Display(Name = " ")]
        public bool ShowTransporterRidersOnResourceRow { get; set; } = true;
    }
}
