using System;

namespace GalteZa
{
   /// <summary>
   /// One period of a day pattern, given as offsets within the day.
   /// </summary>
   public interface IWorkPeriod
   {
     /// <summary>
     /// Start time of the work period.  If the final period in the week is smaller than the default period
     /// (five minutes), this must be a multiple of the final period.
     /// </summary>
     TimeSpan Start{ get; set; }

     /// <summary>
     /// End time of the work period.  If the final period in the week is smaller than the default period
     /// (five minutes), this must be a multiple of the final period.
     /// </summary>
     TimeSpan End{ get; set; }

      /// <summary>
      /// Value of the period.   This value is used with the WorkSchedules AssignedWorkSchedule or WorkSchedulePercentAvailable read
      /// stateand search extensions to use a work schedule directly within the system. For example, an agent that has a work schedule
      /// with a work period value of 150 representing overtime would increase sevice or processing speed of a reader that used the
      /// agent's work schedule at that time.   However, that work period value is not used in the Work Portal calculations by default.
      /// </summary>
      double Value { get; set; }

      /// <summary>
      /// An optional description for this work period.
      /// </summary>
      string Description { get; set; }
   }
}
