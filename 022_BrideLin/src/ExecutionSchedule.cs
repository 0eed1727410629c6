/*
 * Holds when a job runs: start, optional end, cron pattern, expected length, excluded instants and
 * a time zone id, with defaults filled at construction.
 */
using System;

namespace BrideLin;

public record ExecutionSchedule
{

    /// <summary>
    /// Defaults: start is construction time in UTC, duration sixty minutes, no exclusions, UTC
    /// zone; CronExpression and EndAt stay null.
    /// </summary>
    public ExecutionSchedule()
    {
        StartAt = DateTimeOffset.UtcNow;
        EstimatedDuration = TimeSpan.FromMinutes(60);
        Exclusions = [];
        TimeZoneId = TimeZoneInfo.Utc.Id;
    }
    public DateTimeOffset StartAt { get; set; } 
    public DateTimeOffset? EndAt { get; set; } 
    public string CronExpression { get; set; } 
    public TimeSpan? EstimatedDuration { get; set; }
    public DateTimeOffset[] Exclusions { get; set; }
    public string TimeZoneId { get; set; } 

}
