using System;
using GalteZa;
using BrideLin.DTO;

namespace BrideLin.DTO
{
    /// <summary>
    /// Published plans information for plan selection
    /// </summary>
    public class SchedulerPublishedPlans
    {
        /// <summary>
        /// Results table info
        /// </summary>
        public TableReportViewerInfo[] TableReportViewerInfos
        {
            // Report viewer details for each results table; this decides who may view each report.
            get;
            set;
        }
        
        /// <summary>
        /// Published Plan ID
        /// </summary>
        public int? PublishedPlanID
        {
            // Nullable, so an entry can exist before the plan has a published id.
            get;
            set;
        }

        /// <summary>
        /// Plan name
        /// </summary>
        public string PlanName
        {
            get;
            set;
        }

        /// <summary>
        /// Fully qualified plan name
        /// </summary>
        public string PlanFullName
        {
            get;
            set;
        }

        /// <summary>
        /// Details summary of the plan (runs %)
        /// </summary>
        public string Details
        {
            // Summary text that is built elsewhere; the run percentage is already formatted into
            // it.
            get;
            set;
        }

        /// <summary>
        /// Author
        /// </summary>
        public string Author
        {
            get;
            // Defaults to an empty string, not null, so display code needs no null check.
            set;
        } = "";

        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Published date of the plan
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime PublishDate
        {
            // UTC, unlike PlanStartTime and PlanEndTime, which are in model time with an
            // unspecified kind.
            get;
            set;
        }

        /// <summary>
        /// Model Id
        /// </summary>
        public int? ModelId
        {
            get;
            set;
        }

        /// <summary>
        /// Whether the plan is visible to the user
        /// </summary>
        public bool IsCoOwnedByUser
        {
            // Despite the summary, this flag reports co-ownership, and visibility follows from it.
            get;
            set;
        }

        /// <summary>
        /// Owner 
        /// </summary>
        public string Owner
        {
            get;
            // Defaults to an empty string, not null, the same as Author.
            set;
        } = "";

        /// <summary>
        /// Start/end time
        /// </summary>
        public TimeOptionsDTO StartEndTime
        {
            get;
            set;
        }

        /// <summary>
        /// Plan start time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime PlanStartTime
        {
            // Unspecified kind: model time, which must not be converted between time zones.
            get;
            set;
        }

        /// <summary>
        /// Plan end time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? PlanEndTime
        {
            // Null when the plan has no fixed end.
            get;
            set;
        }
    }
}
