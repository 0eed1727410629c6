using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.ComponentModel;

namespace BrideLin.DTO
{
    /// <summary>
    /// Exposes ExpressionValues to provide results of log expressions and their values
    /// </summary>
    public interface ILogExpressionRecord 
    {
        /// <summary>
        /// Kept out of JSON output; the values reach the payload only through
        /// AdditionalExpressions, so serializing both would emit each value twice.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        LogExpressionValueDTO[] ExpressionValues { get; set; }

        /// <summary>
        /// This collects the contents of your ILogExpressionRecord in to a dictionary when serializing, while still allowing explicit definition of select members outside of the dictionary to keep standard fields separate from any calculated from log expressions.  
        /// </summary>
        [JsonExtensionData]
        [Browsable(false)]
        Dictionary<string, object> AdditionalExpressions { get; }
    }

    /// <summary>
    /// Service submit type that provides Log Expressions and related settings to configure what is returned for a given task.
    /// </summary>
    public class TaskLogExpressionList
    {
        /// <summary>
        /// Each entry is a log expression evaluated per task; results come back as ExpressionValues
        /// on the task records.
        /// </summary>
        public string[] TaskLogExpressions { get; set; }
        public string SelectedOwnerGanttTaskCategoryName { get; set; }
        public string SelectedOwnerGanttTaskRowName { get; set; }
        public string SelectedResourceGanttTaskRowName { get; set; }
        public string SelectedResourceGanttTaskCategoryName { get; set; }
        /// <summary>
        /// The Selected* names pick which expression results drive category, row and grouping in
        /// the owner and resource Gantt views.
        /// </summary>
        public string SelectedOwnerGanttGroupingExpression { get; set; }
    }

    /// <summary>
    /// Service submit type that provides Resource Usage Log Expressions and related settings to configure what is returned for a given task.
    /// </summary>
    public class OwnerGanttResourceUsageExpressionsList
    {

        /// <summary>
        /// Same role as TaskLogExpressions, but for the resource usage rows of the owner Gantt.
        /// </summary>
        public string[] OwnerGanttResourceUsageExpressions { get; set; }
        public string SelectedOwnerGanttResourceUsageCategoryName { get; set; }
        public string SelectedOwnerGanttResourceUsageRowName { get; set; }
    }
}
