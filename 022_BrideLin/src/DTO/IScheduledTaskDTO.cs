/*
 * Describes a scheduled task as settable properties: its id, execution schedule, creator and
 * creation time.
 */
using System;

namespace BrideLin.DTO
{
    public interface IScheduledTaskDTO
    {
        int Id { get; set; }
        ExecutionSchedule Schedule { get; set; }
        string Creator { get; set; }
        /// <summary>
        /// CreatedTime carries an attribute that expects its DateTimeKind to be Utc.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        DateTime CreatedTime { get; set; }
    }
}
