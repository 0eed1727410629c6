/*
 * Records one experiment run event for a tenant. The event can be narrowed to a scenario,
 * replication and item, and it carries an event type, an optional outcome and two required UTC
 * timestamps.
 */
using Newtonsoft.Json;
using GalteZa;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    public class ExperimentRunEvent
    {
        public int TenantId { get; set; }

        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }        
        /// <summary>
        /// Nullable, so an event can carry no replication number.
        /// </summary>
        public int? ReplicationNumber { get; set; }
        public string ItemName { get; set; }

        [Required]
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime TimestampInUTC { get; set; }

        [Required]
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime CreationTimestampInUTC { get; set; }
        public BrideLin.Enum.ExperimentRunEventType EventType { get; set; }

        /// <summary>
        /// Nullable, so an event can be recorded without an outcome.
        /// </summary>
        public Enum.OperationResult? Outcome { get; set; }
    }
}
