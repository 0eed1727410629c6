using System;

namespace GalteZa
{
   public interface IWorkPeriodException
   {
    /// <summary>
    /// Start time of exception
    /// </summary>
     DateTime Start { get; set; }

     /// <summary>
     /// End time of exception.
     /// </summary>
     DateTime End{ get; set; }

      /// <summary>
      /// Value of the period.   This value is used with the Work Schedules AssignedWorkSchedule or WorkScheduleAvailabilityPercentage read
      /// state and search extensions to use a work schedule directly within the system. For example, an agent that has a work schedule
      /// with a work period value of 150 representing overtime would increase service or processing speed of a reader that used the
      /// agent's work schedule at that time.   However, that work period value is not used in the Work Portal calculations by default.
      /// </summary>
      double Value { get; set; }

      /// <summary>
      /// An optional description for this work period.
      /// </summary>
      string Description { get; set; }
  }
}
