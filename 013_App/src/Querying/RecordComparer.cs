namespace Querying {
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using App.Drawing;
    using Csv;
    using ScriptHost;

    /// <summary>
    /// Default sorter for the view. Rows with timestamps are sorted chronologically and go before all other rows,
    /// which are sorted by the value of the sort column.
    /// </summary>
    /// <seealso cref="System.Collections.IComparer" />
    /// <seealso cref="System.Collections.Generic.IComparer{LogEntry}" />
    internal class RecordComparer : System.Collections.IComparer, System.Collections.Generic.IComparer<LogEntry> {
        /// <summary>
        /// Backing field for the cache of group timestamps.
        /// </summary>
        private readonly TimestampCache timestampCache;

        /// <summary>
        /// Backing field for the zero indexed column, that will be used to sort the view.
        /// </summary>
        private readonly int columnIndex;

        /// <summary>
        /// Backing field for whether or not to reverse the sort.
        /// </summary>
        private readonly bool reverse;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordComparer"/> class.
        /// </summary>
        /// <param name="timestampCache">The cache of group timestamps.</param>
        /// <param name="columnIndex">The zero indexed column to sort by.</param>
        /// <param name="reverse">Whether or not to reverse the sort.</param>
        public RecordComparer(TimestampCache timestampCache, int columnIndex, bool reverse) {
            this.timestampCache = timestampCache;
            this.columnIndex = columnIndex;
            this.reverse = reverse;
        }

        /// <inheritdoc/>
        public int Compare(object x, object y) {
            // Pairs that are not both LogEntry compare equal, so the sort leaves them in arbitrary
            // relative order.
            var stats1 = x as LogEntry;
            if (stats1 != null) {
                var stats2 = y as LogEntry;
                if (stats2 != null) {
                    return this.Compare(stats1, stats2);
                }
            }

            return 0;
        }

        /// <summary>
        /// Compares the specified rows, sorting rows with timestamps chronologically and everything else by the value of the sort column.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>The positive, negative, or zero result of comparing the specified rows.</returns>
        public int Compare(LogEntry x, LogEntry y) {
            if (x == null && y == null) {
                return 0;
            }

            // Null rows sort last, and this does not change with the reverse flag.
            if (x != null && y == null) {
                return -1;
            }

            if (x == null && y != null) {
                return 1;
            }

            // Swapping the operands reverses the whole comparison, including the fallback to value
            // comparison.
            var pX = this.reverse ? y : x;
            var pY = this.reverse ? x : y;

            bool xIsSpan = pX.IsDerived;
            bool yIsSpan = pY.IsDerived;

            // When both rows are derived they order by start time first and by column value only
            // when the times tie.
            if (xIsSpan && yIsSpan) {
                // Sort by the timestamp first. Then if those are equal, sort by the value.
                return this.CompareTimestamps(pX, pY);
            }

            // The operands are already swapped when reversing, so flipping the sign here keeps
            // derived rows ahead of other rows in both directions.
            if (xIsSpan) {
                if (this.reverse) {
                    return 1;
                }

                return -1;
            }

            if (yIsSpan) {
                if (this.reverse) {
                    return -1;
                }

                return 1;
            }

            // Two rows that are not derived are ordered only by the sort column.
            return this.CompareValue(pX, pY);
        }

        /// <summary>
        /// Gets the value of a row in the specified column.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="j">The zero indexed column.</param>
        /// <returns>The value in the column, or null.</returns>
        private object GetValueAt(LogEntry row, int j) {
            // Column 0 is always the row name, whatever ValuesByIndex holds at index 0.
            if (j == 0) {
                return row.Name;
            }

            // Out-of-range and negative indexes give null instead of throwing.
            if (j >= 0 && j < row.ValuesByIndex.Count) {
                var v = row.ValuesByIndex[j].Payload;
                return v;
            }

            return null;
        }

        /// <summary>
        /// Compares the value columns of rows.
        /// </summary>
        /// <param name="x">The left row.</param>
        /// <param name="y">The right row.</param>
        /// <returns>The positive, negative, or zero result of comparing the specified stats column values.</returns>
        private int CompareValue(LogEntry x, LogEntry y) {
            var xValue = this.GetValueAt(x, this.columnIndex);
            var yValue = this.GetValueAt(y, this.columnIndex);

            // Fall back to the first child when neither row has a value.
            if (xValue == null && yValue == null) {
                // Only one level deep: the first child's value is used, and a child with no value
                // stays null.
                if (x.Children.Count > 0) {
                    x = x.Children[0];
                    xValue = this.GetValueAt(x, this.columnIndex);
                }

                if (y.Children.Count > 0) {
                    y = y.Children[0];
                    yValue = this.GetValueAt(y, this.columnIndex);
                }
            }

            // Colors compare by ARGB integer; a missing value on either side counts as Color.Empty, whose
            // ARGB is 0.
            if (xValue is Color || (xValue == null && yValue is Color)) {
                return System.Collections.Generic.Comparer<int>.Default.Compare(((Color)(xValue ?? Color.Empty)).ToArgb(), ((Color)(yValue ?? Color.Empty)).ToArgb());
            }

            // Two strings use the name comparison; a mix of types falls through to
            // Comparer.Default, which throws when the two types cannot be compared.
            if (xValue is string xString && yValue is string yString) {
                return NameComparer.CompareNames(xString, yString);
            }

            return System.Collections.Comparer.Default.Compare(xValue, yValue);
        }

        /// <summary>
        /// Compares the start times of rows.
        /// </summary>
        /// <param name="x">The left row.</param>
        /// <param name="y">The right row.</param>
        /// <returns>The positive, negative, or zero result of comparing the specified stats column values.</returns>
        private int CompareTimestamps(LogEntry x, LogEntry y) {
            // A row with no timestamped groups gets DateTime.MinValue and so sorts before every
            // row that has one.
            DateTime xTimestamp = this.GetStartTime(x);
            DateTime yTimestamp = this.GetStartTime(y);

            int returnValue = xTimestamp.CompareTo(yTimestamp);
            return returnValue == 0 ? this.CompareValue(x, y) : returnValue;
        }

        /// <summary>
        /// Gets the earliest timestamp of the groups of a row.
        /// The cached timestamp of a group is used when present, otherwise the time of its first column.
        /// </summary>
        /// <param name="x">The row.</param>
        /// <returns>The earliest timestamp, or DateTime.MinValue when there is none.</returns>
        private DateTime GetStartTime(LogEntry x) {
            DateTime? minTime = default;

            foreach (LogGroup item in x.Groups) {
                // Groups without columns are skipped, even when the cache holds a timestamp for
                // them.
                if (item.Columns.Count > 0) {
                    DateTime temp = DateTime.MaxValue;
                    // TryGetValue overwrites temp even on a miss, so the MaxValue start value is
                    // never what ends up in use.
                    if (!this.timestampCache.Timestamps.TryGetValue(item, out temp)) {
                        temp = item.Columns[0].StartTime;
                    }

                    if (!minTime.HasValue) {
                        minTime = temp;
                    } else {
                        // Minimum of previous minTime and this time.
                        minTime = new DateTime(Math.Min(minTime.Value.Ticks, temp.Ticks));
                    }
                }
            }

            return minTime ?? DateTime.MinValue;
        }
    }
}
