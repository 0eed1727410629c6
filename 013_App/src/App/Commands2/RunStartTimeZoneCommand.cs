/*
 * Binds a drop-down to the time zone id in the runner's settings. The update step enables it only
 * when the run start type is TimeZone and Be() is false, and it sets the current value even when
 * disabled. Execution writes the chosen zone's id back through HUX.ChangeValue. Harvesting lists
 * an empty item followed by the system time zones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Commands;
using AddInRegistry;
using App.Diagnostics;
using App.Support2;

namespace App.Commands2
{
    class RunStartTimeZoneCommand : CommandBase
    {
        public RunStartTimeZoneCommand() : base(Dorvetec.Subdermal.DorvetecCommand.RunStartTimeZone)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) =>
            {
                ExperimentRunner runner = item.GetCommandManager().GetContext().r();
                item.SetEnabled(runner != null && (runner.GetSettings().RunStartType == Dorvetec.RunStartType.TimeZone && !runner.Be()));

                // The item stays empty when there is no runner, when the id is blank, or when
                // FindSystemTimeZoneById throws for an id it cannot resolve; the empty catch
                // swallows that exception.
                TimeZoneItem timeZoneItem = new();
                try
                {
                    if (runner != null && !String.IsNullOrWhiteSpace(runner.GetSettings().GetTimeZoneId()))
                    {
                        TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(runner.GetSettings().GetTimeZoneId());
                        timeZoneItem.SetTimeZone(timeZone);
                    }
                }
                catch
                {
                }

                item.SetCurrentValue(timeZoneItem);
            };

        public override CommandItem.ExecuteHandler ExecuteHandler
            => (item) =>
            {
                ExperimentRunner runner = item.GetCommandManager().GetContext().r();

                // Two of the update step's disabling conditions, a missing runner or a true Be(),
                // raise InvalidOperationException here.
                if (runner == null || runner.Be())
                {
                    throw new System.InvalidOperationException();
                }

                if (item.GetCurrentValue() is TimeZoneItem timeZoneItem)
                {
                    // The empty entry has no zone, so choosing it stores a null id.
                    string timeZoneId = timeZoneItem.GetTimeZone()?.Id;

                    item.GetCommandManager().GetContext().GetProjectContext().HUX.ChangeValue<string, DateParser>
                    (runner.GetSettings(), "run start current time zone", runner.GetSettings().GetTimeZoneId(), timeZoneId,
                     static (settings, value) => settings.SetTimeZoneId(value));
                }
            };

        public override CommandItem.ValueHandler HarvestValuesHandler
            => (item) =>
            {
                List<TimeZoneItem> items = TimeZoneInfo.GetSystemTimeZones().Select
                    (static timeZone =>
                    {
                        TimeZoneItem timeZoneItem = new();
                        timeZoneItem.SetTimeZone(timeZone);
                        return timeZoneItem;
                    }).ToList();

                // Index 0 is the empty item, whose text stands for using the device's current time
                // zone.
                items.Insert(0, new TimeZoneItem());
                return items.ToArray();
            };
    }
}
