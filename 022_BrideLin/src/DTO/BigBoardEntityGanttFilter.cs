namespace BrideLin.DTO
{
    /// <summary>
    /// Every flag defaults to false, and the string and array filters stay null unless set.
    /// </summary>
    public class BigBoardEntityGanttFilter

    {
        public bool ShowConstraintRows { get; set; }

        public bool ShowSummaryRows { get; set; }

        public bool ShowTaskRows { get; set; }

        public bool ShowTargets { get; set; }

        public bool ShowTaskResourceUsageRows { get; set; }

        public bool ShowTaskConstraintRows { get; set; }

        /// <summary>
        /// Filter for which rows to show in the Task area of the gantt
        /// Expressions to filter on W.TaskGroup.TaskName
        /// </summary>
        public string TaskGroup { get; set; }

        public string TaskRow { get; set; }

        /// <summary>
        /// The task filters follow the same three-part shape as in BigboardResourceGanttFilter.
        /// </summary>
        public string[] TaskGroupRow { get; set; }

        /// <summary>
        /// Filter for which rows to show in the Owner area of the gantt
        /// Expressions to filter on W.TaskGroup.Owner.Name
        /// </summary>
        public string OwnerGroup { get; set; }

        public string OwnerRow { get; set; }

        public string[] OwnerGroupRow { get; set; }

        /// <summary>
        /// Filter for which rows to show in the Owner Resource Usage area of the gantt
        /// Expressions to filter on W.TaskGroup.Owner.OwnerGroup.Resource.Name
        /// </summary>
        public string OwnerResourceUsageGroup { get; set; }

        public string OwnerResourceUsageRow { get; set; }

        /// <summary>
        /// This is the array member of the owner resource usage set, although its name ends in
        /// Expression rather than GroupRow.
        /// </summary>
        public string[] OwnerResourceUsageExpression { get; set; }
    }
}
