/*
 * Tracks one request to export items from a scenario of an experiment run. The request is matched
 * to an active binding name and identified by a correlation id. It holds an overall status and
 * message, plus a status, binding and error for each item.
 */
using Newtonsoft.Json;
using GalteZa;
using BrideLin.DTO;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    public class ExperimentRunScenarioItemExportDTO
    {
        public int Id { get; set; }

        public int ExperimentRunId { get; set; }
        public string ScenarioName {get;set;}   
        public string[] ItemNames { get; set; }
        public string MatchActiveBindingName { get; set; }
        public string CorrelationId { get; set; }

        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime SubmissionTime { get; set; }

        /// <summary>
        /// Nullable, so an export can carry no completion time yet, while the UTC submission time
        /// is always present.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? CompletionTime { get; set; }
        public BrideLin.Enum.ImportExportStatus Status { get; set; }

        public string StatusMessage { get; set; }
        
        public ExperimentRunScenarioItemExportPerItemStatusDTO[] PerItemStatus { get; set; }
    }
    
    public class ExperimentRunScenarioItemExportPerItemStatusDTO
    {
        public string ItemName { get; set; }
        public BrideLin.Enum.ImportExportStatus Status  { get; set; }
        public string Binding { get; set; }
        public string Error { get; set; }
    }
}
