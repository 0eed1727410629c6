using Dorvetec.DorvetecEnums;
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    /// <summary>
    /// One resource's work-period exception over an absolute Start to End range, used by
    /// GanttDataDTO.GeneralExceptionOverrides.
    /// </summary>
    public class GeneralExceptionDTO
    {
        /// <summary>
        /// Name of the resource the exception applies to; it is not marked Required, unlike the
        /// time range and type.
        /// </summary>
        public string ResourceName { get; set; }

        /// <summary>
        /// The absolute start time for this exception. Combined with the <see cref="End"/> time, this creates a time range for this exception.
        /// </summary>
        [ExpectedDateTimeKind()]
        [Required()]
        public DateTime Start { get; set; }

        /// <summary>
        /// The absolute end for the exception. Combined with the <see cref="Start"/> property, this creates a time range for this exception.
        /// </summary>
        [ExpectedDateTimeKind()]
        [Required()]
        public DateTime End { get; set; }

        /// <summary>
        /// Determines whether the exception represents time off or overtime.
        /// </summary>
        [Required()]
        public WorkPeriodExceptionType Type { get; set; }

        /// <summary>
        /// The active value for shift time for this exception. 
        /// </summary>
        /// <remarks>This is for multi-capacity created resources only, leave blank for single capacity resources.</remarks>
        public string Value { get; set; }

        /// <summary>
        /// The cost multiplier for this exception.
        /// </summary>
        public string CostMultiplier { get; set; }

        /// <summary>
        /// A user description of this exception.
        /// </summary>
        public string Description { get; set; }
    }
}
