using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using App.ResourceLocations;

namespace Resources
{
    /// <summary>
    /// The rows of a list cut at the boundaries of a period, so that each row lies within one
    /// period: an hour for the Default read mode, a day for Sequential and a week for Random (the
    /// "By Hour", "By Day" and "By Week" views). A row that ends where it starts, or never ends,
    /// is kept whole. The columns are the source list's.
    /// </summary>
    internal abstract class TimeRangeListBase<TList, TItem> : List<TItem>, ITypedList
        where TList : IEnumerable<TItem>, ITypedList
    {
        private readonly TList source;

        protected TimeRangeListBase(ReadMode mode, TList source)
        {
            this.source = source;
            foreach (TItem item in source)
            {
                AddPieces(item, mode);
            }
        }

        protected abstract DateTime GetStartTimeOf(TItem item);

        protected abstract DateTime GetEndTimeOf(TItem item);

        protected abstract TItem WithStartEndTime(TItem item, DateTime startTime, DateTime endTime);

        private void AddPieces(TItem item, ReadMode mode)
        {
            DateTime start = GetStartTimeOf(item);
            DateTime end = GetEndTimeOf(item);
            if (end <= start || end == DateTime.MaxValue)
            {
                Add(item);
                return;
            }
            DateTime pieceStart = start;
            while (pieceStart < end)
            {
                DateTime boundary = NextBoundary(pieceStart, mode);
                DateTime pieceEnd = boundary < end ? boundary : end;
                Add(pieceStart == start && pieceEnd == end ? item : WithStartEndTime(item, pieceStart, pieceEnd));
                pieceStart = pieceEnd;
            }
        }

        /// <summary>The start of the period after the one the time falls in.</summary>
        private static DateTime NextBoundary(DateTime time, ReadMode mode)
        {
            switch (mode)
            {
                case ReadMode.Sequential:
                    return time.Date.AddDays(1);
                case ReadMode.Random:
                    DayOfWeek firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                    int intoWeek = ((int)time.DayOfWeek - (int)firstDay + 7) % 7;
                    return time.Date.AddDays(7 - intoWeek);
                default:
                    return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, time.Kind).AddHours(1);
            }
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) => source.GetItemProperties(listAccessors);

        public string GetListName(PropertyDescriptor[] listAccessors) => source.GetListName(listAccessors);
    }
}
