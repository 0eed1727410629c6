using System.Collections.Generic;

using App.Expressions2;
using App.Facility;
using App.Tables;

#pragma warning disable 1591

namespace App.Model
{
  /// <summary>
  /// Provides valid schedules relevant to a given context.
  /// </summary>
  internal class ScheduleValueProvider : IValueSource
  {
    /// <summary>
    /// The schedule property that we will provide valid choices for.
    /// </summary>
    private ScheduleProperty scheduleProperty;

    public ScheduleValueProvider(ScheduleProperty property)
    {
      scheduleProperty = property;
    }

    /// <summary>
    /// Returns the values underneath the passed-in object definition.
    /// </summary>
    /// <param name="objectDefinition">The definition (in the server tree) of the object to search within.  If null, null is returned.</param>
    /// <returns>List of values retrieved.</returns>
    public string[] GetValuesUnder(FacilityModel objectDefinition)
    {
      if (objectDefinition == null)
      {
        return null;
      }

      List<string> returnResult = new();

      // Work and table schedules from the environment are offered only for capacity schedules,
      // sorted among themselves.
      if (scheduleProperty.TypeOfSchedule == Dorvetec.ScheduleType.CapacitySchedule) //if this is a capacity schedule, then include all work schedule and table schedule names
      {
        foreach (var workSchedule in objectDefinition.GetEnvironment().GetWorkSchedules())
        {
          returnResult.Add(workSchedule.Name);
        }

        foreach (var tableSchedule in objectDefinition.GetEnvironment().GetTableSchedules())
        {
          returnResult.Add(tableSchedule.Name);
        }
      }
      returnResult.Sort();

      // Schedule properties on the definition are sorted in their own group and placed after the
      // environment schedules. Only exact ScheduleProperty types count, not subclasses, and the
      // property itself is left out.
      List<string> schedules = new(objectDefinition.GetElementNames((x) => x.GetType() == typeof(ScheduleProperty) && ((object)x != scheduleProperty))); //find all schedules under this definition

      schedules.Sort();

      returnResult.AddRange(schedules); //also add the schedule names

      // When present, the null string always goes first, before both sorted groups.
      if (scheduleProperty.NullString != null)
      {
        returnResult.Insert(0, scheduleProperty.NullString);
      }

      return returnResult.ToArray();
    }
  }
}

#pragma warning restore 1591
