using System;
using System.Globalization;

namespace Querying {
    /// <summary>Static cell converter utilities for database interop — convert between model data types and database types.</summary>
    internal static class ValueConverter2 {
        /// <summary>Converts a data cell to a DateTime. Handles SQL DATETIME strings (datetime2, timestamptz) and double hours.</summary>
        public static Object ParseDateOrOffset(Object value, DateTime start) {
            if (value is String) {
                var text = (String)value;
                if (String.IsNullOrWhiteSpace(text)) {
                    return null;
                }
                // SQL Server datetime2 format: "yyyy-MM-dd HH:mm:ss.FFF"
                if (DateTime.TryParseExact(text, "yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out var sqlDate)) {
                    return sqlDate;
                }
                // PostgreSQL TIMESTAMPTZ can return ISO 8601 "O" format: "2026-03-13T06:00:00.0000000+00:00".
                if (DateTime.TryParseExact(text, "O", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out var isoDate)) {
                    return isoDate;
                }
                // The exact formats are tried first. This looser parse is the fallback, and text
                // it rejects is returned as the original string.
                if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate)) {
                    return parsedDate;
                }
            } else if (value is Double) {
                var hours = (Double)value;
                if (Double.IsNaN(hours)) {
                    hours = 0;
                }
                // Double cells are hours offset from start, so NaN yields start itself; for
                // example, start 06:00 and 1.5 gives 07:30. Infinite or out-of-range hours make
                // TimeSpan.FromHours throw OverflowException.
                return start + TimeSpan.FromHours(hours);
            }
            return value;
        }

        /// <summary>Converts a data cell to a Double. Handles SQL "Infinity" strings.</summary>
        public static Object ToDouble(Object value) {
            if (value is String) {
                var text = (String)value;
                if (text == "Infinity") {
                    return Double.PositiveInfinity;
                }
                if (text == "-Infinity") {
                    return Double.NegativeInfinity;
                }
                if (text == "NaN") {
                    return Double.NaN;
                }
                if (Double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var number)) {
                    return number;
                }
                // Unparseable text yields -1 rather than the original string.
                return -1d;
            }
            return value;
        }

        /// <summary>Converts a data cell to a Boolean.</summary>
        public static Object ToBoolean(Object value) {
            if (value is Double) {
                var number = (Double)value;
                if (Double.IsNaN(number)) {
                    // A NaN flag counts as true, and it is checked before Convert.ToBoolean.
                    return true; // Needs a value for undefined
                }
            }

            var result = false;
            try {
                result = Convert.ToBoolean(value);
            } catch {
                result = false;
            }
            return result;
        }

        /// <summary>Converts a data cell to an Int32. Handles SQLite strings, Infinity, and NaN (int.MinValue).</summary>
        public static Object ToInt(Object value) {
            if (value is String) {
                // SQLite may store numbers as strings depending on expression type affinity
                var text = (String)value;
                if (Int32.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var number)) {
                    return number;
                }
                // This is checked only after integer parsing fails and ignores case. "-Infinity"
                // and other unparsed text come back unchanged as strings.
                if (String.Compare(text, "Infinity", true) == 0) {
                    return Int32.MaxValue;
                }
            } else if (value is Int64) {
                // PostgreSQL COUNT(*) returns Int64; convert to Int32 for DINT compatibility
                var longValue = (Int64)value;
                return (Int32)longValue;
            } else if (value is Double) {
                var doubleValue = (Double)value;
                if (Double.IsNaN(doubleValue)) {
                    return Int32.MinValue;
                }
                if (doubleValue >= Int32.MaxValue) {
                    return Int32.MaxValue;
                }
                if (doubleValue <= Int32.MinValue) {
                    return Int32.MinValue;
                }
                // The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
                return (Int32)doubleValue;
            }
            return value;
        }

        /// <summary>Converts a string data cell through the CSV value converter.</summary>
        public static Object ConvertStringValue(Object value) {
            if (value is String) {
                var text = (String)value;
                return Csv.ColorConverter.A(text);
            }
            return value;
        }

        /// <summary>Converts a data cell to an integer string. Keeps "Infinity".</summary>
        public static Object ToIntegerString(Object value) {
            var text = value as String;
            if (text != null && String.Compare(text, "Infinity", true) == 0) {
                // This keeps the caller's casing, while every other result goes through ToInt.
                return text;
            }
            return ToInt(value)?.ToString();
        }

        /// <summary>Converts a data cell to a number string. Handles "Infinity".</summary>
        public static Object ToNumberString(Object value) {
            if (value is String) {
                var text = (String)value;
                if (String.Compare(text, "Infinity", true) == 0) {
                    return "Infinity";
                }
            } else if (value is Double) {
                var number = (Double)value;
                // Both positive and negative infinity become "Infinity".
                if (Double.IsInfinity(number)) {
                    return "Infinity";
                }
            }
            // The double is formatted with the invariant culture, the one ToDouble parses with.
            var result = ToDouble(value);
            return result == null ? null : Convert.ToString(result, CultureInfo.InvariantCulture);
        }
    }
} // Querying
