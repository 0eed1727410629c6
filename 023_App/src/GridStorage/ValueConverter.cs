using System;
using System.Globalization;
using Helpers;

namespace GridStorage
{
    internal static class ValueConverter
    {
        /// <summary>
        /// A double counts as hours added to f, so 1.5 with a midnight base gives 01:30, and NaN
        /// counts as zero and yields f. Blank strings give null, and a string that no parse accepts
        /// is returned as the original string.
        /// </summary>
        public static object ToDateTime(object e, DateTime f)
        {
            if (e is string text)
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }

                // The fixed pattern is tried first, then the round-trip "O" format, and general
                // parsing comes last.
                if (DateTime.TryParseExact(text, "yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                {
                    return result;
                }

                if (DateTime.TryParseExact(text, "O", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    return result;
                }

                if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    return result;
                }
            }
            else if (e is double num)
            {
                if (double.IsNaN(num))
                {
                    num = 0.0;
                }

                return f + TimeSpan.FromHours(num);
            }

            return e;
        }

        /// <summary>
        /// Specifically handles Double values.
        /// </summary>
        public static object ToDouble(object e)
        {
            if (e is string text)
            {
                switch (text)
                {
                    case "Infinity":
                        return double.PositiveInfinity;
                    case "-Infinity":
                        return double.NegativeInfinity;
                    case "NaN":
                        return double.NaN;
                }

                double num = 0.0;
                // NumberStyles.Any allows parentheses and thousands separators, so "(1,234.5)"
                // parses to -1234.5.
                if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out num))
                {
                    return num;
                }

                // Text that still fails to parse gives -1.0, not the input.
                return -1.0;
            }

            return e;
        }

        /// <summary>
        /// Specifically handles Boolean values.
        /// </summary>
        public static object ToBoolean(object e)
        {
            // NaN is checked before Convert.ToBoolean and gives true.
            if (e is double num && double.IsNaN(num))
            {
                return true;
            }

            bool result = false;
            try
            {
                result = Convert.ToBoolean(e);
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Specifically handles Integer values.
        /// </summary>
        public static object ToInt32(object e)
        {
            if (e is string text)
            {
                if (int.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
                {
                    return result;
                }

                // This runs only after numeric parsing fails; any other unparseable string is
                // returned unchanged.
                if (string.Compare(text, "Infinity", ignoreCase: true) == 0)
                {
                    return int.MaxValue;
                }
            }
            else
            {
                if (e is long num2)
                {
                    return (int)num2;
                }

                if (e is double num)
                {
                    if (double.IsNaN(num))
                    {
                        return int.MinValue;
                    }

                    // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
                    return (int)num;
                }
            }

            return e;
        }

        public static object ParseString(object e)
        {
            if (e is string)
            {
                return ColorConverter.A((string)e);
            }

            return e;
        }

        public static object ToIntString(object e)
        {
            // "Infinity" in any casing is returned with its own casing, instead of the digits of
            // int.MaxValue that ToInt32 would produce.
            if (e is string && string.Compare((string)e, "Infinity", ignoreCase: true) == 0)
            {
                return e;
            }

            object obj = ToInt32(e);
            // A type that ToInt32 passes through unchanged is turned into a string by its own
            // ToString.
            return obj?.ToString();
        }

        /// <summary>
        /// Specifically handles Real values.
        /// </summary>
        public static object ToDoubleString(object e)
        {
            if (e is string && string.Compare((string)e, "Infinity", ignoreCase: true) == 0)
            {
                return "Infinity";
            }

            // IsInfinity is true for both signs, so negative infinity also gives "Infinity".
            if (e is double num && double.IsInfinity(num))
            {
                return "Infinity";
            }

            object obj = ToDouble(e);
            // With the invariant culture the decimal separator is ".", so 2.5 gives "2.5".
            return obj == null ? null : Convert.ToString(obj, CultureInfo.InvariantCulture);
        }
    }

}
