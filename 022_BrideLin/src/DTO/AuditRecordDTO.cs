using System;

namespace BrideLin.DTO
{
    /// <summary>
    /// Contains information about the audit records within a log in the server
    /// </summary>
    /// <remarks>
    /// BrideLin v1.0.0
    /// Added: 6/21/2023
    /// </remarks>
    public class AuditRecordDTO
    {
        /// <summary>
        /// The status of the originating request
        /// </summary>
        [Flags]
        public enum StatusFlags
        {
            /// <summary>
            /// Unknown - No great reason why it's unknown, others may have added new enum values and not recompiled a downlevel client app
            /// </summary>
            /// <remarks>
            /// BrideLin v1.0.0
            /// Added: 6/21/2023
            /// </remarks>
            Unknown = 0,

            /// <summary>
            /// Failed to complete the action as requested
            /// </summary>
            /// <remarks>
            /// BrideLin v1.0.0
            /// Added: 6/21/2023
            /// </remarks>
            Failure = 1,
            /// <summary>
            /// Succeeded to complete the action as requested
            /// </summary>
            /// <remarks>
            /// BrideLin v1.0.0
            /// Added: 6/21/2023
            /// </remarks>
            Success = 1 << 1,
        }

        /// <summary>
        /// (Output) The unique id of the record
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public int Id { get; set; }

        /// <summary>
        /// (Output) The CDate (UTC) of the record
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        [ExpectedDateTimeKind( DateTimeKind.Utc )]
        public DateTime Date { get; set; }

        /// <summary>
        /// (Output) The BINARY_USER name of the record
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string User { get; set; }

        /// <summary>
        /// (Output) The ACTION only description of the record
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string Action { get; set; }

        /// <summary>
        /// (Output) The ASTRING_2 values description of the record
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string Values { get; set; }

        /// <summary>
        /// (Output) The ASTRING_1 where the request originated from
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string IPAddress { get; set; }

        /// <summary>
        /// (Output) The ADATE_1 indicating when the request was started
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        [ExpectedDateTimeKind( DateTimeKind.Utc )]
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// (Output) The ADATE_2 indicating when the request was completed
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        [ExpectedDateTimeKind( DateTimeKind.Utc )]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// (Calculated) The total length of time the request took to complete
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public TimeSpan? TimeTaken
        {
            // The value is computed on every read and has no setter. System.Text.Json and
            // Newtonsoft.Json write it out when serializing but ignore it when deserializing.
            get
            {
                // Both ends must be present. A request still in progress (no EndTime) or one with
                // no StartTime gives null, never a span measured from a default date. For example,
                // StartTime 10:00:00 and EndTime 10:00:02.5 give 00:00:02.5. Both are marked as
                // expected UTC, so no kind or offset conversion is done before subtracting. The
                // result is not clamped, so an EndTime earlier than StartTime gives a negative
                // span.
                if ( this.EndTime.HasValue && StartTime.HasValue )
                    return this.EndTime - this.StartTime;

                // Null means the duration is unknown, not zero. Callers that sum or average
                // TimeTaken need to skip nulls rather than count them as instant requests.
                return null;
            }
        }

        /// <summary>
        /// (Output) The ASTRING_3 indicating the status of the originating request, i.e SUCCESS or FAILURE
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public StatusFlags Status { get; set; }

        /// <summary>
        /// (Output) The command type that was executed
        /// </summary>
        /// <remarks>
        /// BrideLin v1.0.0
        /// Added: 6/21/2023
        /// </remarks>
        public string CommandType { get; set; }
    }
}
