using System;
using BrideLin.Enum;

namespace BrideLin.DTO
{
    /// <summary>
    /// Contains information about the import/export
    /// </summary>
    public class TableImportExportDetailDTO
    {
        /// <summary>
        /// Name of the table
        /// </summary>
        public string Table
        {
            get;
            set;
        }

        /// <summary>
        /// The table binding used in Import / Export
        /// </summary>
        public string Binding
        {
            get;
            set;
        }

        /// <summary>
        /// Import / export start time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime StartDate
        {
            // Recorded in UTC, like every other import/export timestamp in these DTOs.
            get;
            set;
        }

        /// <summary>
        /// Import / export update time
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? UpdateDate
        {
            // Null until the operation reports progress after it starts.
            get;
            set;
        }

        /// <summary>
        /// Status of the import / export
        /// </summary>
        public ImportExportStatus? Status
        {
            // Nullable, so a table with no import or export yet shows no status.
            get;
            set;
        }

        /// <summary>
        /// Error message for each table import / export
        /// </summary>
        public string Error
        {
            // Holds the error for this table only; other tables' results sit in their own entries.
            get;
            set;
        }
    }
}
