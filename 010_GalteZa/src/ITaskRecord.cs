using System;

namespace GalteZa
{
   /// <summary>
   /// Log record of one task run by an entity or fixed object. The TaskId identifies the task only
   /// while it is live, because ids of removed tasks can be reused; match records by TaskId
   /// together with the time span.
   /// </summary>
   public interface ITaskRecord : IRuntimeLogRecord
   {
      /// <summary>
      /// A run-time unique identifier of the task.  Tasks that have completed and are removed from tasksequences
      /// can have the same id reused by the system.
      /// </summary>
      int TaskId { get;}
      /// <summary>
      /// Start time of the task
      /// </summary>
      DateTime StartTime { get;}
      /// <summary>
      /// End time of task.
      /// </summary>
      DateTime EndTime { get;  }
      /// <summary>
      /// Unique identifier of the freight running the task.
      /// </summary>
      string EntityId { get;  }
      /// <summary>
      /// Name of the freight running the task - used for generating Titles in Gantt charts.
      /// </summary>
      string EntityName {get;  }
      /// <summary>
      /// Unique Identifier for the fixed object running the task.
      /// </summary>
      string FacilityLocationId { get; }
      /// <summary>
      /// Name of the fixed object running the task, paired with FacilityLocationId.
      /// </summary>
      string FacilityLocationName { get;}
      /// <summary>
      /// Name of the station on which the task is running
      /// </summary>
      string StationName {get;  }
      /// <summary>
      /// Name of the task sequence that the task is associated with.
      /// </summary>
      string TaskSequenceName {get;  }
      /// <summary>
      /// Name of the task, if not specified, the name of the step used to create the task.
      /// </summary>
      string TaskName { get;  }
      /// <summary>
      /// True if the task records is associated with a physical entity, false otherwise.  If false,
      /// the TaskId is the row key.  Otherwise, the EntityId is the row key.
      /// </summary>
      bool ShowEntityInGantt { get;  }


      /// <summary>
      /// Returns the value of the named custom column for the task at the time the task completes.
      /// </summary>
      [Obsolete("Use IRuntimeLogRecord.GetLogExpressionValue instead.")]
      object GetCustomColumnValue(string columnName);
    }
}
