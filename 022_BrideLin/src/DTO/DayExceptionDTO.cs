/*
 * Assigns a named day pattern to one resource on one day; every field except Description is marked
 * Required, and Day is expected with Unspecified DateTimeKind.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
	#region DATAOBJECTS

    public class DayExceptionDTO
    {
        [Required]
		public string ResourceName { get; set; }
        [Required]
		[ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime Day { get; set; }
        [Required]
		public string DayPattern { get; set; } // name of DayPattern table entry
		public string Description { get; set; }
    }
	#endregion
}
