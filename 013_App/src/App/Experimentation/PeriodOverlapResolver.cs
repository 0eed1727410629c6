using System;
using System.Collections.Generic;

namespace App.Experimentation
{
    /// <summary>
    /// Turns a schedule's periods into non-overlapping ones: sorted by start, overlaps resolved,
    /// then numbered in that order. A subclass says how a period's bounds and index are read and
    /// how a period is made with new bounds or a new index.
    /// </summary>
    internal abstract class PeriodOverlapResolver<T, TTime> where TTime : IComparable<TTime>
    {
        protected abstract T CreateNewItem(TTime start, TTime end, T template);

        protected abstract TTime GetEnd(T period);

        protected abstract int GetIndex(T period);

        protected abstract TTime GetStart(T period);

        protected abstract T SetIndex(T period, int index);

        /// <summary>
        /// Sorts by start, then by end; periods with equal bounds keep their given order.
        /// </summary>
        public void SortPeriods(T[] periods)
        {
            var order = new int[periods.Length];
            for (var i = 0; i < order.Length; i++)
            {
                order[i] = i;
            }
            var keys = (T[])periods.Clone();
            Array.Sort(order, (x, y) =>
            {
                var result = GetStart(keys[x]).CompareTo(GetStart(keys[y]));
                if (result == 0)
                {
                    result = GetEnd(keys[x]).CompareTo(GetEnd(keys[y]));
                }
                return result == 0 ? x.CompareTo(y) : result;
            });
            for (var i = 0; i < order.Length; i++)
            {
                periods[i] = keys[order[i]];
            }
        }

        /// <summary>
        /// Takes periods sorted by start. Where a period starts before the one before it ends, the
        /// later period holds the overlap: the earlier one ends where it starts and, when the
        /// earlier one reaches past it, goes on after its end.
        /// </summary>
        public T[] MergeOverlaps(T[] periods)
        {
            var result = new List<T>(periods.Length);
            foreach (var period in periods)
            {
                // Periods already placed that reach past this one's start: their parts before it
                // stay before it, their parts after its end follow it.
                var after = new List<T>();
                while (result.Count > 0 && GetEnd(result[result.Count - 1]).CompareTo(GetStart(period)) > 0)
                {
                    var previous = result[result.Count - 1];
                    result.RemoveAt(result.Count - 1);
                    if (GetEnd(previous).CompareTo(GetEnd(period)) > 0)
                    {
                        after.Insert(0, GetStart(previous).CompareTo(GetEnd(period)) >= 0 ? previous : CreateNewItem(GetEnd(period), GetEnd(previous), previous));
                    }
                    if (GetStart(previous).CompareTo(GetStart(period)) < 0)
                    {
                        result.Add(CreateNewItem(GetStart(previous), GetStart(period), previous));
                        break;
                    }
                }
                result.Add(period);
                result.AddRange(after);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Numbers the periods 0, 1, 2, … in their order in the array.
        /// </summary>
        public void AssignIndices(T[] periods)
        {
            for (var i = 0; i < periods.Length; i++)
            {
                if (GetIndex(periods[i]) != i)
                {
                    periods[i] = SetIndex(periods[i], i);
                }
            }
        }
    }
}
