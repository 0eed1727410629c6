/*
 * Tracks one request to import tables into a scenario of an experiment run. The request is matched
 * to an active binding name and identified by a correlation id. It holds an overall status and
 * message, plus a status, binding, error and last import time for each table.
 */
using Newtonsoft.Json;
using GalteZa;
using BrideLin.DTO;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    public class ExperimentRunScenarioTableImportDTO
    {
        public int Id { get; set; }

        public int ExperimentRunId { get; set; }

        public string ScenarioName {get;set;}   
        public string[] TableNames { get; set; }
        public string MatchActiveBindingName { get; set; }
        public string CorrelationId { get; set; }

        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime SubmissionTime { get; set; }

        /// <summary>
        /// Nullable, so an import can carry no completion time yet, while the UTC submission time
        /// is always present.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? CompletionTime { get; set; }
        public BrideLin.Enum.ImportExportStatus Status { get; set; }

        public string StatusMessage { get; set; }
        
        public ExperimentRunScenarioTableImportPerTableStatusDTO[] PerTableStatus { get; set; }
    }
    
    public class ExperimentRunScenarioTableImportPerTableStatusDTO
    {
        public string TableName { get; set; }
        public BrideLin.Enum.ImportExportStatus Status  { get; set; }
        /// <summary>
        /// The last import time for each table is nullable and expected in UTC, as is
        /// LastTableImport on ExperimentRunActiveTableBindingDTO.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? LastImportTime { get; set; }
        public string Binding { get; set; }
        public string Error { get; set; }
    }
}
