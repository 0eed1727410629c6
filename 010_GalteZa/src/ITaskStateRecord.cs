using System;

namespace GalteZa
{
 /// <summary>
 /// Log record of one state span within a task; TaskId links it to an ITaskRecord, with the same
 /// reuse caveat for the id.
 /// </summary>
 public interface ITaskStateRecord : IRuntimeLogRecord
  {
    /// <summary>
    /// State Start Time
    /// </summary>
    DateTime StartTime { get; }
    /// <summary>
    /// State End Time
    /// </summary>
    DateTime EndTime { get;  }
    /// <summary>
    /// Task with which this task state is associaed.
    /// </summary>
    int TaskId { get;  }
    /// <summary>
    /// State Name
    /// </summary>
    string StateName { get;  }
    /// <summary>
    /// Unique Identifier of the Entity undergoing the tasks indicated by the state.
    /// </summary>
    string EntityId { get;  }
    /// <summary>
    /// Name of the entity undergoing this task state.  This is used in Gantt charts.
    /// </summary>
    string EntityName { get;  }

  }
}
