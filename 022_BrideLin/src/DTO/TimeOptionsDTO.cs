/*
 * Describes how a run's start and end are chosen and turns those choices into concrete times. The
 * start is either a fixed time or the current time truncated to a unit such as the day or week,
 * read in a given time zone or from the local clock. The end is a fixed time, an open end at
 * DateTime.MaxValue, or a run length added to the resolved start. IsValid resolves both times,
 * then checks the flag combination and the order of start and end, and the description methods
 * render the same choices as short text.
 */
using BrideLin.DTO;
using System;

namespace BrideLin.DTO
{
    public class TimeOptionsDTO
    {
        /// <summary>
        /// A new instance marks both start and end as specific but sets neither time, so IsValid
        /// fails on the missing starting time until one is assigned; EndTimeRunValue starts at 1 so
        /// a later switch to run length has a non-zero value.
        /// </summary>
        public TimeOptionsDTO()
        {
            IsInfinite = false;
            IsRunLength = false;
            IsSpecificStartTime = true;
            IsSpecificEndTime = true;

            EndTimeRunValue = 1;
        }

        /// <summary>
        /// A null end means the run never ends: IsInfinite is set and ResolvedEndTime will return
        /// DateTime.MaxValue. EndTimeRunValue is left at 0 here, unlike in the parameterless
        /// constructor.
        /// </summary>
        public TimeOptionsDTO(DateTime startTime, DateTime? endTime)
        {
            // config for runtime time options
            IsSpecificStartTime = true;
            SpecificStartingTime = startTime;

            if (endTime != null)
            {
                IsSpecificEndTime = true;
                IsRunLength = false;
                IsInfinite = false;
                SpecificEndingTime = (DateTime)endTime;
            }
            else
            {
                IsSpecificEndTime = false;
                IsRunLength = false;
                IsInfinite = true;
            }
        }

        public bool IsSpecificStartTime { get; set; }
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? SpecificStartingTime { get; set; }
        public TimeSelection? StartTimeSelection { get; set; }

        public bool IsSpecificEndTime { get; set; }
        public bool IsInfinite { get; set; }
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? SpecificEndingTime { get; set; }

        public bool IsRunLength { get; set; }
        public EndTimeRunSelection? EndTimeSelection { get; set; }
        public double EndTimeRunValue { get; set; }
    }

    public static class TimeOptionsDTOExtensions
    {
        /// <summary>
        /// With a zone, the current time is the UTC clock converted into that zone; without one,
        /// the machine's local time is used.
        /// </summary>
        public static DateTime ResolvedStartTime(this TimeOptionsDTO tOptions, TimeZoneInfo modelStartUseCurrentTimeZone)
        {
            DateTime currentTime = DateTime.Now;
            if (modelStartUseCurrentTimeZone != null)
            {
                var baseTime = DateTime.UtcNow;
                currentTime = TimeZoneInfo.ConvertTimeFromUtc(baseTime, modelStartUseCurrentTimeZone); ;
            }

            // A set specific time wins when the specific flag is on, or when there is no relative
            // selection to fall back to; with the flag on but no time set, a selection still
            // applies.
            if (tOptions.SpecificStartingTime != null && (tOptions.IsSpecificStartTime || tOptions.StartTimeSelection == null))
            {
                return (DateTime)tOptions.SpecificStartingTime;
            }

            switch (tOptions.StartTimeSelection)
            {
                case TimeSelection.Day:
                    {
                        return new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 0, 0, 0, 0);
                    }

                case TimeSelection.Hour:
                    {
                        return new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, 0, 0, 0);
                    }

                case TimeSelection.Minute:
                    {
                        return new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, 0, 0);
                    }

                case TimeSelection.Second:
                    {
                        return new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second, 0);
                    }

                // DayOfWeek counts from Sunday as 0, so this goes back to Sunday at midnight: a
                // Wednesday at 15:20 gives the Sunday three days earlier at 00:00, and a Sunday
                // gives its own midnight.
                case TimeSelection.Week:
                    {
                        DateTime midnightCurrentDay = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 0, 0, 0);
                        return midnightCurrentDay - TimeSpan.FromDays((int)currentTime.DayOfWeek);
                    }

                case TimeSelection.Month:
                    {
                        return new DateTime(currentTime.Year, currentTime.Month, 1);
                    }

                case TimeSelection.Year:
                    {
                        return new DateTime(currentTime.Year, 1, 1);
                    }
            }
            // Reached when there is neither a specific time nor a selection, or the selection is
            // not listed above: the untruncated current time.
            return currentTime;
        }

        /// <summary>
        /// The checks run in a fixed order, so when several flags are set IsInfinite wins, then a
        /// specific end, then run length.
        /// </summary>
        public static DateTime ResolvedEndTime(this TimeOptionsDTO timeOptions, TimeZoneInfo modelStartUseCurrentTimeZone, DateTime? resolvedStartTime = null)
        {
            if (timeOptions.IsInfinite)
            {
                return DateTime.MaxValue;
            }

            if (timeOptions.SpecificEndingTime != null && timeOptions.IsSpecificEndTime)
            {
                return (DateTime)timeOptions.SpecificEndingTime;
            }

            // Passing in the already resolved start keeps start and end from reading the clock at
            // different instants. A start of 08:00 with EndTimeSelection Days and a value of 1.5
            // ends 36 hours later, at 20:00 the next day.
            if (timeOptions.IsRunLength)
            {
                return (resolvedStartTime ?? ResolvedStartTime(timeOptions, modelStartUseCurrentTimeZone)) + CalculateTimeSpan(timeOptions.EndTimeSelection, timeOptions.EndTimeRunValue);
            }

            // No end option applies: the machine's local current time, without using the time zone
            // argument.
            return DateTime.Now;
        }

        /// <summary>
        /// Fractional values are kept, so 0.5 weeks is 3.5 days; a null or unlisted selection is
        /// read as hours.
        /// </summary>
        private static TimeSpan CalculateTimeSpan(EndTimeRunSelection? selection, double endRunTimeValue)
        {
            if (selection == EndTimeRunSelection.Weeks)
            {
                return TimeSpan.FromDays(endRunTimeValue * 7);
            }
            else if (selection == EndTimeRunSelection.Days)
            {
                return TimeSpan.FromDays(endRunTimeValue);
            }
            else if (selection == EndTimeRunSelection.Minutes)
            {
                return TimeSpan.FromMinutes(endRunTimeValue);
            }
            else if (selection == EndTimeRunSelection.Hours)
            {
                return TimeSpan.FromHours(endRunTimeValue);
            }
            else if (selection == EndTimeRunSelection.Seconds)
            {
                return TimeSpan.FromSeconds(endRunTimeValue);
            }

            // otherwise assume hours
            return TimeSpan.FromHours(endRunTimeValue);
        }

        /// <summary>
        /// A null options object gives an empty string. A specific start is formatted with the
        /// current culture, and a relative start reads as "Current" plus the selection name, such
        /// as "Current Day".
        /// </summary>
        public static string GetStartDescription(this TimeOptionsDTO timeOptionsDTO)
        {
            string description = string.Empty;
            if (timeOptionsDTO != null)
            {
                if (timeOptionsDTO.IsSpecificStartTime)
                {
                    description = timeOptionsDTO.SpecificStartingTime?.ToString() ?? string.Empty;
                }
                else if (timeOptionsDTO.StartTimeSelection != null)
                {
                    description = $"Current {timeOptionsDTO.StartTimeSelection.Value}";
                }
            }

            return description;
        }

        /// <summary>
        /// A null object gives "[Unknown]"; a run length reads as value then unit, for example "2
        /// Hours", and a null unit falls back to the enum's zero value.
        /// </summary>
        public static string GetEndDescription(this TimeOptionsDTO timeOptionsDTO)
        {
            string description = "[Unknown]";
            if (timeOptionsDTO != null)
            {
                if (timeOptionsDTO.IsSpecificEndTime)
                {
                    description = timeOptionsDTO.SpecificEndingTime?.ToString() ?? string.Empty;
                }
                else if (timeOptionsDTO.IsInfinite)
                {
                    description = "No end time";
                }
                else
                {
                    description = $"{timeOptionsDTO.EndTimeRunValue} {timeOptionsDTO.EndTimeSelection ?? 0}";
                }
            }

            return description;
        }

        /// <summary>
        /// Both times are resolved before any flag is checked. When no end option is set, the
        /// resolved end is the clock fallback, but the check below rejects that case before the
        /// times are compared. Checks stop at the first failure and put its message in error, which
        /// stays null on success.
        /// </summary>
        public static bool IsValid(this TimeOptionsDTO timeOptions, TimeZoneInfo modelStartUseCurrentTimeZone, TimeOptionsValidityCheck check, out string error)
        {
            error = null;
            var resolvedStartTime = ResolvedStartTime(timeOptions, modelStartUseCurrentTimeZone);
            var resolvedEndTime = ResolvedEndTime(timeOptions, modelStartUseCurrentTimeZone, resolvedStartTime);

            // make sure only one end time option is selected
            int endCount = 0;
            if (timeOptions.IsSpecificEndTime) endCount++;
            if (timeOptions.IsInfinite) endCount++;
            if (timeOptions.IsRunLength) endCount++;

            if (endCount > 1)
            {
                error = "Multiple end time options specified";
                return false;
            }

            if (timeOptions.IsSpecificStartTime)
            {
                if (timeOptions.SpecificStartingTime == null)
                {
                    error = "Specific starting time not specified";
                    return false;
                }
            }

            if (timeOptions.IsSpecificEndTime)
            {
                if (timeOptions.SpecificEndingTime == null)
                {
                    error = "Specific ending time not specified";
                    return false;
                }
            }

            // A run length of exactly zero counts as unset.
            if (timeOptions.IsRunLength)
            {
                if (timeOptions.EndTimeRunValue == 0)
                {
                    error = "Run length not specified";
                    return false;
                }
            }

            if (!timeOptions.IsSpecificEndTime && !timeOptions.IsRunLength && !timeOptions.IsInfinite)
            {
                error = "Either IsSpecificEndTime, IsRunLength, or IsInfinite must be set to true.";
                return false;
            }

            // Only this ordering check can be waived: a specific end earlier than the resolved
            // start passes when the caller asks for AllowStartAfterEnd.
            if (resolvedStartTime > resolvedEndTime && check != TimeOptionsValidityCheck.AllowStartAfterEnd)
            {
                error = "The ending time is before the starting time";
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null or empty identifier means the local clock. An identifier the system does not know
        /// makes FindSystemTimeZoneById throw TimeZoneNotFoundException instead of returning false.
        /// </summary>
        public static bool IsValid(this TimeOptionsDTO timeOptions, string startUseCurrentTimeZoneIdentifier, TimeOptionsValidityCheck check, out string error)
        {
            TimeZoneInfo modelStartUseCurrentZoneInfo = null;
            if (!string.IsNullOrEmpty(startUseCurrentTimeZoneIdentifier))
            {
                modelStartUseCurrentZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(startUseCurrentTimeZoneIdentifier);
            }
            return timeOptions.IsValid(modelStartUseCurrentZoneInfo , check, out error);
        }
    }
}
