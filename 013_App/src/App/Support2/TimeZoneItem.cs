/*
 * Wraps an optional TimeZoneInfo for a drop-down entry; when it is null, the entry shows a
 * localized current-device text. Equality and the hash code follow the wrapped zone, so two empty
 * items are equal and an item built from a stored id can match a harvested entry.
 */
using System;

namespace App.Support2
{
    class TimeZoneItem : IEquatable<TimeZoneItem>
    {
        private TimeZoneInfo timeZone;

        public TimeZoneInfo GetTimeZone() => timeZone;

        public void SetTimeZone(TimeZoneInfo value) => timeZone = value;
        public override string ToString()
            => GetTimeZone()?.ToString() ?? LocalizedStrings.RunStartUseCurrentDeviceTimeZone;

        public override bool Equals(object other)
            => (other as TimeZoneItem) switch { var item and not null => Equals(item), _ => false };

        public override int GetHashCode()
            => GetTimeZone()?.GetHashCode() ?? 0;

        /// <summary>
        /// Two empty items are equal, and an item with exactly one side empty is unequal.
        /// </summary>
        public bool Equals(TimeZoneItem other) => (GetTimeZone(), other.GetTimeZone()) switch
        {
            (null, null) => true,
            ({ } own, { } others) => own.Equals(others),
            _ => false
        };
    }
}
