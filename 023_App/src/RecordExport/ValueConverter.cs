/*
 * Turns a string into a typed value by a named or enum data format, and reads numbers as hours
 * after a given base time when a date is wanted. Unparsable input gives a fixed fallback for each
 * format rather than an error, and unknown formats give null.
 */
using System;
using App.OwnerGantt;

namespace RecordExport
{
    static class ValueConverter
    {
        public static object ConvertByFormatName(string value, string format, DateTime offset)
        {
            var dataFormat = Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Number;
            // Format names are matched case-sensitively; a numeric string that parses to an
            // undefined format value falls through to the default case and gives null.
            if (Enum.TryParse(format, out dataFormat))
            {
                return Convert(value, dataFormat, offset);
            }
            return null;
        }
        public static object Convert(string value, Dorvetec.DorvetecEnums.TargetExpressionDataFormat format, DateTime offset)
        {
            if (value == null)
                return null;

            switch (format)
            {
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Number:
                    double doubleval = 0;
                    if (double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out doubleval))
                        return doubleval;
                    return -1d;

                // Whole numbers parse directly, "3.0" included; "3.7" fails that step and is
                // truncated to 3 by the double fallback, and "-3.7" becomes -3.
                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Integer:
                    int intval = 0;
                    if (int.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out intval))
                        return intval;
                    else
                    {
                        double doubleintval = 0;
                        if (double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out doubleintval))
                            return (int)doubleintval;
                    }
                    return -1;

                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.DateTime:
                    double dateval = 0;
                    // A numeric value is hours after offset: "1.5" gives offset plus
                    // FromHours(1.5), while the text "NaN" parses and returns a double NaN rather
                    // than a DateTime.
                    if (double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dateval))
                    {
                        if (double.IsNaN(dateval))
                            return double.NaN;
                        return offset + HoursConverter.FromHours(dateval);
                    }
                    // Text that is not numeric is tried as an invariant-culture date; if that
                    // fails, the result is DateTime.MinValue.
                    DateTime dtval = DateTime.MinValue;
                    if (DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dtval))
                        return dtval;
                    return DateTime.MinValue;

                case Dorvetec.DorvetecEnums.TargetExpressionDataFormat.Bool:
                    bool boolval = false;
                    if (bool.TryParse(value, out boolval))
                        return boolval;
                    else
                    {
                        double doubleboolval = 0;
                        // Only a number equal to 1 counts as true, so "2" or "0.5" give false.
                        if (double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out doubleboolval))
                            return doubleboolval == 1;
                    }
                    return false;
                default:
                    return null;
            }
        }
    }
}
