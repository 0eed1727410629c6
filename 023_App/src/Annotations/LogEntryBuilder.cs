/*
 * Builds the titled text blocks shown as log entry details for many kinds of simulation records,
 * with one constructor per record type filling the shared Items list. The constructors for timed
 * records each pick a template by whether the record is open-ended, meaning EndTime equals
 * DateTime.MaxValue. They work out the duration through GetTargetDuration, turn it into words with
 * GetElapsedTimeString, and append LogItem entries. Constructors that fetch custom columns from
 * the data service hand them to AddCustomColumns, which appends one more item. Titles and bodies
 * carry inline size, bold and backcolor markup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using App.OwnerGantt;
using Dorvetec.DorvetecEnums;
using GalteZa;
using TableCellFactory = App.Interop.IModelResults;
using ITargetRiskRecord = App.Interop.IResultTarget;
using TargetInfoMode = App.Interop.ResultRiskLevel;

namespace Annotations
{
    class LogEntryBuilder
    {
        /// <summary>
        /// Turns a span into words by appending only its positive day, hour, minute and second
        /// parts, separated by spaces and made plural above one; milliseconds are dropped. For
        /// example, 1 day, 2 hours, 0 minutes and 5 seconds gives "1 Day 2 Hours 5 Seconds".
        /// </summary>
        private static string GetElapsedTimeString(TimeSpan t)
        {
            // TimeSpan.MaxValue is what GetTargetDuration returns for an open-ended interval with
            // no pause time, so it reads as Infinite.
            if (t == TimeSpan.MaxValue)
            {
                return "Infinite";
            }

            var result = string.Empty;
            if (t.Days > 0)
            {
                result += t.Days + " Day" + (t.Days > 1 ? "s" : "");
            }

            if (t.Hours > 0)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += " "; //spacer
                }

                result += t.Hours + " Hour" + (t.Hours > 1 ? "s" : "");
            }

            if (t.Minutes > 0)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += " "; //spacer
                }

                result += t.Minutes + " Minute" + (t.Minutes > 1 ? "s" : "");
            }

            if (t.Seconds > 0)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += " "; //spacer
                }

                result += t.Seconds + " Second" + (t.Seconds > 1 ? "s" : "");
            }

            // Reached when every part is zero or negative, so a span under one second and a
            // negative span both read "0 Seconds." with the trailing period.
            if (string.IsNullOrEmpty(result))
            {
                result = "0 Seconds.";
            }

            return result;
        }

        /// <summary>
        /// Resource ownership: the first item says who owns the resource over the interval. When
        /// the owned units stayed constant, the average goes into that state text; otherwise a
        /// separate capacity item lists the average, minimum and maximum.
        /// </summary>
        internal LogEntryBuilder(IResourceUsageRecord r, TableCellFactory dorvetecDataService)
        {
            Items = new List<LogItem>();

            var duration = GetTargetDuration(r.StartTime, r.EndTime, dorvetecDataService);
            // Equal minimum and maximum mean the units never changed. For example, 2 and 2 give
            // useInfo true and no capacity item, while 1 and 3 add the capacity item instead and
            // pass an empty last argument to the state template.
            var useInfo = r.MinimumUnitsOwned == r.MaximumUnitsOwned;
            var state = string.Format(r.EndTime == DateTime.MaxValue ? InfoResources.ResourceOwnerInfo_State_Until_End_Of_Simulation_Template : InfoResources.ResourceOwnerInfo_State_Template,
                r.ResourceName,
                r.StartTime,
                r.EndTime,
                GetElapsedTimeString(duration),
                useInfo ? string.Format(InfoResources.ResourceOwnerInfo_UseInfo_Template, r.AverageUnitsOwned.ToString("G15")) : string.Empty
            );
            Items.Add(new LogItem(string.Format(InfoResources.ResourceOwnerInfo_Owner_Template, r.OwnerName), state, true));

            if (!useInfo)
            {
                Items.Add(new LogItem(InfoResources.ResourceOwnerInfo_Capacity_Title, string.Format(InfoResources.ResourceOwnerInfo_Capacity_Template, r.AverageUnitsOwned.ToString("G15"), r.MinimumUnitsOwned.ToString("G15"), r.MaximumUnitsOwned.ToString("G15")), true));
            }

            // Custom columns for ownership records are fetched only when the data service reports
            // that advanced logs can be used.
            if (!dorvetecDataService.CanUseAdvancedLogs)
                return;

            var columns = dorvetecDataService.GetResourceLogCustomColumns(r);
            AddCustomColumns(columns);
        }

        /// <summary>
        /// Appends one item listing each custom column on its own line as its name, then the value
        /// and any units in bold. A null or empty array adds nothing, but once columns are present
        /// an item is added even if every column is skipped, leaving an empty body.
        /// </summary>
        private void AddCustomColumns(Tuple<string, object, string>[] columns)
        {
            if (columns == null || columns.Length == 0)
                return;

            List<string> content = new List<string>();
            foreach (var element in columns)
            {
                var columnName = element.Item1;
                var columnValue = element.Item2;
                var columnUnits = element.Item3;

                // A color becomes a small swatch in its RGB hex plus a short name. ToArgb gives
                // AARRGGBB, so for 0xFF336699 the x8 text is ff336699 and Substring(2) drops the
                // alpha to leave 336699.
                if (columnValue is Color)
                {
                    var color = (Color)columnValue;
                    // The swatch uses the color returned through FromRGB, while the name comes
                    // from the original value.
                    Csv.ColorConverter.FromRGB(color, out Color parsedColor);
                    var description = Csv.ColorConverter.ToNamedColorAbbreviation(color);
                    columnValue = $"<size=-4><backcolor=#{parsedColor.ToArgb().ToString("x8").Substring(2)}>    </backcolor></size> {description}";
                }
                else if (columnValue is double)
                {
                    // G15 keeps up to 15 significant digits, so 0.1 + 0.2 prints as 0.3 instead of
                    // its full round-trip form.
                    columnValue = ((double)columnValue).ToString("G15");
                }

                // Checked after the conversions, so a value whose text is empty is left out
                // instead of showing as a blank entry.
                if (columnValue == null || string.IsNullOrEmpty(columnValue.ToString()))
                    continue;

                if (string.IsNullOrEmpty(columnUnits))
                {
                    content.Add($"{columnName}: <b>{columnValue}</b>");
                }
                else
                {
                    content.Add($"{columnName}: <b>{columnValue} {columnUnits}</b>");
                }
            }

            // The leading newline sets this block apart from the items before it.
            Items.Add(new LogItem(Environment.NewLine + InfoResources.ReplicationInfo_AdditionalColumns_Template, string.Join(Environment.NewLine, content), true));
        }

        /// <summary>
        /// Starts as an empty list through this initializer in every constructor except the one
        /// taking a list, which replaces it with the caller's own list, so changes made through
        /// either reference are shared.
        /// </summary>
        public readonly List<LogItem> Items = new List<LogItem>();

        /// <summary>
        /// Resource state: when StateName equals AutoStateName the not-set templates apply,
        /// otherwise the user-state templates, each with an open-ended variant.
        /// </summary>
        internal LogEntryBuilder(IResourceStateRecord r, TableCellFactory dorvetecDataService)
        {
            var duration = GetTargetDuration(r.StartTime, r.EndTime, dorvetecDataService);
            var string1 =
                r.StateName == r.AutoStateName
                    ? r.EndTime == DateTime.MaxValue
                        ? InfoResources.ResourceIdleOrWorkingInfo_State_Not_Set_Until_End_Of_Simulation_Template
                        : InfoResources.ResourceIdleOrWorkingInfo_State_Not_Set_Template
                    : r.EndTime == DateTime.MaxValue
                        ? InfoResources.ResourceUser_State_In_UserState_Until_End_Of_Simulation_Template
                        : InfoResources.ResourceUser_State_In_UserState_Template;
            // string.Format ignores arguments a template does not reference, so both names can be
            // passed whichever template was chosen.
            var state = string.Format(string1, r.StateName, r.AutoStateName, r.StartTime, r.EndTime, GetElapsedTimeString(duration));
            Items.Add(new LogItem(string.Format(InfoResources.ResourceIdleOrWorkingInfo_Resource_Title, r.ResourceName), state, true));
        }

        internal LogEntryBuilder(IResourceCapacityRecord r, TableCellFactory dorvetecDataService)
        {
            var duration = GetTargetDuration(r.StartTime, r.EndTime, dorvetecDataService);
            var string1 = r.EndTime == DateTime.MaxValue
                ? InfoResources.Result_ResourceCapacities_ResourceState_Until_End_Of_Simulation_Template
                : InfoResources.Result_ResourceCapacities_ResourceState_Template;
            var state = string.Format(string1,
                r.CapacityUtilized, r.CapacityAllocated, r.CapacityScheduled, r.StartTime, r.EndTime, GetElapsedTimeString(duration));
            // Capacity records are the only ones in this class whose item is added with isPrimary
            // false.
            Items.Add(new LogItem(string.Format(InfoResources.Result_ResourceCapacities_Resource_Title, r.ResourceName), state, false));
        }

        internal LogEntryBuilder(IConstraintRecord r, TableCellFactory dorvetecDataService)
        {
            var duration = GetTargetDuration(r.StartTime, r.EndTime, dorvetecDataService);
            var string1 = r.EndTime == DateTime.MaxValue
                ? InfoResources.Constraints_Constraints_Until_End_Of_Simulation_Template
                : InfoResources.Constraints_Constraints_Template;
            // An open-ended end time is passed as null, so the template renders it as empty text
            // instead of DateTime.MaxValue.
            var state = string.Format(string1,
                r.ConstraintDescription, r.ConstraintTypeId, r.StartTime, r.EndTime == DateTime.MaxValue ? null : (DateTime?)r.EndTime, GetElapsedTimeString(duration), r.FacilityLocationName, r.StationName);
            Items.Add(new LogItem(string.Format(InfoResources.Constraints_ConstraintTitle_Template, r.ConstrainedEntityName, r.ConstraintItem), state, true));

            var columns = dorvetecDataService.GetConstraintLogCustomColumns(r);

            AddCustomColumns(columns);
        }

        /// <summary>
        /// Transporter use by a rider: after the main state line, up to three indented lines split
        /// the interval into static time before StartRideTime, travel time up to EndRideTime and
        /// last static time up to EndTime. Each line appears only when its end marker is known and
        /// its span is positive.
        /// </summary>
        internal LogEntryBuilder(ITransporterUsageRecord r, TableCellFactory dorvetecDataService)
        {
            var duration = GetTargetDuration(r.StartTime, r.EndTime, dorvetecDataService);
            var string1 = r.EndTime == DateTime.MaxValue
                ? InfoResources.TransporterUsageInfo_UseRiders_Until_End_Of_Simulation_Template
                : InfoResources.TransporterUsageInfo_UseRiders_Template;
            var state = string.Format(string1, r.TransporterName, r.StartTime, r.EndTime == DateTime.MaxValue ? null : (DateTime?)r.EndTime, GetElapsedTimeString(duration), string.Empty);
            // Example: start 10:00, ride from 10:05 to 10:20 and end at 10:30 add static 5
            // Minutes, travel 15 Minutes and last static 10 Minutes.
            if (r.StartRideTime != DateTime.MaxValue)
            {
                duration = GetTargetDuration(r.StartTime, r.StartRideTime, dorvetecDataService);
                // A zero or negative span is skipped, which covers a ride that starts at or before
                // StartTime.
                if (duration.TotalSeconds > 0)
                {
                    state += string.Format("\r\n\t" + InfoResources.TransporterUsageInfo_UseRiders_StaticTime_Template, GetElapsedTimeString(duration));
                }
            }
            if (r.EndRideTime != DateTime.MaxValue)
            {
                // If StartRideTime is still MaxValue here, the span from it is negative and the
                // travel line is skipped.
                duration = GetTargetDuration(r.StartRideTime, r.EndRideTime, dorvetecDataService);
                if (duration.TotalSeconds > 0)
                {
                    state += string.Format("\r\n\t" + InfoResources.TransporterUsageInfo_UseRiders_TravelTime_Template, GetElapsedTimeString(duration));
                }
            }
            if (r.EndTime != DateTime.MaxValue)
            {
                // Likewise, an unknown EndRideTime makes this span negative, so the last static
                // line is left out.
                duration = GetTargetDuration(r.EndRideTime, r.EndTime, dorvetecDataService);
                if (duration.TotalSeconds > 0)
                {
                    state += string.Format("\r\n\t" + InfoResources.TransporterUsageInfo_UseRiders_LastStaticTime_Template, GetElapsedTimeString(duration));
                }
            }
            Items.Add(new LogItem(string.Format(InfoResources.TransporterUsageInfo_RiderTitle_Template, r.RiderName), state, true));

            var columns = dorvetecDataService.GetTransporterUsageLogCustomColumns(r);

            AddCustomColumns(columns);
        }

        /// <summary>
        /// Observed value: a zero Rate selects the no-rate templates. The value shown is
        /// StringValue when it is set, otherwise the numeric Value in G15.
        /// </summary>
        internal LogEntryBuilder(IStateObservationRecord r, TableCellFactory dorvetecDataService)
        {
            var duration = GetTargetDuration(r.StartTime, r.EndTime, dorvetecDataService);
            var string1 = r.Rate == 0.0
                ? r.EndTime == DateTime.MaxValue
                    ? InfoResources.Result_AnimateValueObserver_NoRate_Until_End_Of_Simulation_Template
                    : InfoResources.Result_AnimateValueObserver_NoRate_Template
                    : r.EndTime == DateTime.MaxValue
                        ? InfoResources.Result_AnimateValueObserver_Rate_Until_End_Of_Simulation_Template
                        : InfoResources.Result_AnimateValueObserver_Rate_Template;
            var value = r.StringValue ?? r.Value.ToString("G15");
            var state = string.Format(string1, value, r.Rate.ToString("G15"), r.StartTime, r.EndTime, GetElapsedTimeString(duration));
            // The title reuses the resource title template, with ObjectName.DataSource as the
            // name.
            Items.Add(new LogItem(string.Format(InfoResources.ResourceIdleOrWorkingInfo_Resource_Title, r.ObjectName + "." + r.DataSource), state, true));
        }

        /// <summary>
        /// Task: a main state item, then a list of sub-states with their own durations, then the
        /// custom columns.
        /// </summary>
        internal LogEntryBuilder(ITaskRecord r, TableCellFactory dorvetecDataService)
        {
            var duration = GetTargetDuration(r.StartTime, r.EndTime, dorvetecDataService);
            var string1 = r.EndTime == DateTime.MaxValue
                ? InfoResources.TaskSequenceCompleted_TaskSequence_Until_End_Of_Simulation_Template
                : InfoResources.TaskSequenceCompleted_TaskSequence_Template;
            var state = string.Format(string1, r.EntityName, r.StartTime, r.EndTime == DateTime.MaxValue ? null : (DateTime?)r.EndTime, GetElapsedTimeString(duration), r.FacilityLocationName, r.StationName);
            Items.Add(new LogItem(string.Format(InfoResources.TaskSequenceCompleted_TaskSequenceTitle_Template, r.TaskSequenceName, r.TaskName), state, true));

            var states = dorvetecDataService.GetTaskStatesFor(r);
            if (states != null)
            {
                // The sub-state list is added only for two or more states; null or a single state
                // adds nothing.
                if (states.Length > 1)
                {
                    List<string> content = new List<string>();
                    foreach (var substate in states)
                    {
                        var duration1 = GetTargetDuration(substate.StartTime, substate.EndTime, dorvetecDataService);
                        content.Add(string.Format(InfoResources.TaskInfo_TaskState_Template, substate.StateName, GetElapsedTimeString(duration1)));
                    }
                    Items.Add(new LogItem(InfoResources.TaskInfo_TaskStates_Title, string.Join(Environment.NewLine, content), true));
                }
            }

            var columns = dorvetecDataService.GetTaskLogCustomColumns(r);
            AddCustomColumns(columns);
        }

        /// <summary>
        /// Task state: the title shows the task id and the body shows the interval, with null in
        /// place of an open-ended end.
        /// </summary>
        internal LogEntryBuilder(ITaskStateRecord r, TableCellFactory dorvetecDataService)
        {
            var duration = GetTargetDuration(r.StartTime, r.EndTime, dorvetecDataService);
            var string1 = r.EndTime == DateTime.MaxValue
                ? InfoResources.TaskState_TaskId_Until_End_Of_Simulation_Template
                : InfoResources.TaskState_TaskId_Template;
            var state = string.Format(string1, r.StartTime, r.EndTime == DateTime.MaxValue ? null : (DateTime?)r.EndTime, GetElapsedTimeString(duration));
            Items.Add(new LogItem(string.Format(InfoResources.TaskInfo_TaskId_Template, r.TaskId), state, true));
        }

        /// <summary>
        /// Risk summary for a replication target; a target that is not IsOk leaves Items empty. The
        /// chosen mode decides which bound and probability lines the body gets.
        /// </summary>
        public LogEntryBuilder(ITargetRiskRecord replicationTarget, TargetInfoMode targetInfoMode, string targetDisplayName, TableCellFactory dorvetecDataService)
        {
            Items = new List<LogItem>();

            if (!replicationTarget.IsOk)
            {
                return;
            }

            var state = $"<size=+2>{targetDisplayName}<size=-2>";

            // Uses TargetDisplayName unless it is null, empty or whitespace, in which case
            // TargetName is used.
            var title = $"<size=+1><b>{(string.IsNullOrWhiteSpace(replicationTarget.TargetDisplayName)?replicationTarget.TargetName:replicationTarget.TargetDisplayName)}</b><size=-1>\r\nPlan status: <b>{replicationTarget.PlanStatus}</b>";

            // NaN means no risk figure; it stays NaN for the plan value bar (None), so the expected, pessimistic
            // and optimistic lines appear only with a bound mode and a known probability.
            var risk = double.NaN;
            // Each target figure goes through HoursConverter.FromHours and is added to this model
            // start time, so it shows as a date-time.
            var replicationBeginTime = dorvetecDataService.ModelStartTime;

            switch (targetInfoMode)
            {
                // The bar at the plan value (None) tells the plan value.
                case TargetInfoMode.None:
                    title += $"\r\nPlan Value: <b>{replicationBeginTime.Add(HoursConverter.FromHours(replicationTarget.PlanValue))}</b>";
                    break;
                case TargetInfoMode.Upper:
                    title += $"\r\nUpper Bound: <b>{replicationBeginTime.Add(HoursConverter.FromHours(replicationTarget.UpperBound))}</b>";
                    // A known probability replaces the NaN default, which lets the expected and
                    // percentile lines below appear.
                    risk = replicationTarget.RiskBelowUpperBoundProbability;
                    if (!double.IsNaN(risk))
                    {
                        // The P format shows a percentage in the current culture, so 0.875 appears
                        // as 87.50 with the culture's percent sign.
                        title += $"\r\nBelow upper bound probability: <b>{risk:P}</b>";
                    }
                    break;

                case TargetInfoMode.Lower:
                    title += $"\r\nLower Bound: <b>{replicationBeginTime.Add(HoursConverter.FromHours(replicationTarget.LowerBound))}</b>";

                    risk = replicationTarget.RiskAboveLowerBoundProbability;
                    if (!double.IsNaN(risk))
                    {
                        title += $"\r\nAbove lower bound probability: <b>{risk:P}</b>";
                    }
                    break;
            }

            // Expected needs both a known risk and a known RiskAverage; Pessimistic and Optimistic
            // each also need their own percentile to be known.
            if (!double.IsNaN(risk))
            {
                if (!double.IsNaN(replicationTarget.RiskAverage))
                {
                    title += $"\r\n\r\nExpected: <b>{replicationBeginTime.Add(HoursConverter.FromHours(replicationTarget.RiskAverage))}</b>";

                    if (!double.IsNaN(replicationTarget.UpperPercentile))
                    {
                        title +=
                            $"\r\nPessimistic: <b>{replicationBeginTime.Add(HoursConverter.FromHours(replicationTarget.UpperPercentile))}</b>";
                    }

                    if (!double.IsNaN(replicationTarget.LowerPercentile))
                    {
                        title += $"\r\nOptimistic: <b>{replicationBeginTime.Add(HoursConverter.FromHours(replicationTarget.LowerPercentile))}</b>";
                    }
                }
            }

            // The argument order puts the target display name in Title and the built text in Body.
            Items.Add(new LogItem(state, title, true));
        }

        /// <summary>
        /// Work calendar exceptions: adds a work day item when a WorkDayExceptionsDate property
        /// exists and a work period item when WorkPeriodExceptionsStartTime exists. A property set
        /// can therefore yield zero, one or two items.
        /// </summary>
        internal LogEntryBuilder(IProperties events)
        {
            //WorkDay Exceptions
            IProperty date = events.FirstOrDefault(prop => prop.Name == "WorkDayExceptionsDate");
            // The other work day properties are read through the indexer only after the date
            // property has been found.
            if (date != null)
            {
                var title = "<size=+2>Work Day Exception<size=-2>";
                var state = string.Format(
                    "Date: <b>{0}</b>\r\nDay Pattern: <b>{1}</b>\r\nDescription: <b>{2}</b>",
                    date.Value,
                    events["WorkDayExceptionsDayPattern"].Value,
                    events["WorkDayExceptionsDescription"].Value
                );
                Items.Add(new LogItem(title, state, true));
            }

            //WorkPeriod Exceptions
            date = events.FirstOrDefault(prop => prop.Name == "WorkPeriodExceptionsStartTime");
            // As above, the remaining work period properties are read only once the start time
            // property is present.
            if (date != null)
            {
                var title = string.Empty;
                var state = string.Empty;
                // Exception type is compared as the enum's name text, so anything other than
                // OffShift, including null, is shown as a work period exception.
                if (events["WorkPeriodExceptionsExceptionType"].Value == WorkPeriodExceptionType.OffShift.ToString())
                {
                    title = "<size=+2>Downtime<size=-2>";
                    state = string.Format(
                        "Start: <b>{0}</b>\r\nEnd: <b>{1}</b>\r\nDescription: <b>{2}</b>",
                        events["WorkPeriodExceptionsStartTime"].Value,
                        events["WorkPeriodExceptionsEndTime"].Value,
                        events["WorkPeriodExceptionsDescription"].Value
                    );
                }
                else
                {
                    title = "<size=+2>Work Period Exception<size=-2>";
                    state = string.Format(
                        "Start: <b>{0}</b>\r\nEnd: <b>{1}</b>\r\nValue: <b>{2}</b>\r\nCost Multiplier: <b>{3}</b>\r\nDescription: <b>{4}</b>",
                        events["WorkPeriodExceptionsStartTime"].Value,
                        events["WorkPeriodExceptionsEndTime"].Value,
                        events["WorkPeriodExceptionsValue"].Value,
                        events["WorkPeriodExceptionsCostMultiplier"].Value,
                        events["WorkPeriodExceptionsDescription"].Value
                    );
                }
                Items.Add(new LogItem(title, state, true));
            }
        }

        /// <summary>
        /// Table cell value over an interval, titled Table.Column[row]. The duration is a plain
        /// subtraction instead of GetTargetDuration, so DateTime.MaxValue gets no open-ended
        /// handling, and lines are split with \n, not \r\n.
        /// </summary>
        internal LogEntryBuilder(ITable table, IPropertyDefinition column, int rowIndex, DateTime startTime, DateTime endTime, string displayValue)
        {
            var duration = endTime - startTime;
            Items.Add(new LogItem(
                string.Format("<size=+2>{0}.{1}[{2}]<size=-2>", table.Name, column.Name, rowIndex),
                string.Format("Start Time: <b>{0}</b>\nEnd Time: <b>{1}</b>\nDuration: <b>{2}</b>\nValue: <b>{3}</b>",
                startTime,
                endTime,
                GetElapsedTimeString(duration),
                displayValue
                ), true));
        }

        /// <summary>
        /// Length of a record's interval. For an open-ended record it runs to ModelTimePaused when
        /// that is set, otherwise it stays TimeSpan.MaxValue. Example: start 10:00, open end,
        /// paused at 10:45 gives 45 minutes, shown as "45 Minutes".
        /// </summary>
        private static TimeSpan GetTargetDuration(DateTime startTime, DateTime endTime, TableCellFactory dorvetecDataService)
        {
            var plannedDuration = TimeSpan.MaxValue;
            if (endTime == DateTime.MaxValue)
            {
                var modelTimePaused = dorvetecDataService.ModelTimePaused;
                if (modelTimePaused != null)
                {
                    plannedDuration = modelTimePaused.Value - startTime;
                }
            }
            else
            {
                plannedDuration = endTime - startTime;
            }
            return plannedDuration;
        }

        /// <summary>
        /// Wraps an already built list without copying it.
        /// </summary>
        public LogEntryBuilder(List<LogItem> items)
        {
            Items = items;
        }

        /// <summary>
        /// One titled block of text; IsPrimary is false only for the resource capacity items built
        /// in this class.
        /// </summary>
        public class LogItem
        {
            public readonly string Title;
            public readonly string Body;
            public readonly bool IsPrimary;

            public LogItem(string title, string body, bool isPrimary)
            {
                Title = title;
                Body = body;
                IsPrimary = isPrimary;
            }
        }
    }
}
