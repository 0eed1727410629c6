using System;
using System.Globalization;
using OfficeOpenXml;

namespace ExcelGridData
{
    class ExcelUtils
    {
        /// <summary>
        /// Returns text for string, number, bool and DateTime values and null for anything else,
        /// including empty cells.
        /// </summary>
        public static string GetCellValue(ExcelRange cell)
        {
            if (cell.Value is string)
            {
                return cell.Value.ToString();
            }
            if ((cell.Value is double) || (cell.Value is int))
            {
                return ExcelUtils.GetDateTimeOrNumericValueAsString(cell);
            }
            if (cell.Value is bool)
            {
                return ((bool)cell.Value).ToString(CultureInfo.InvariantCulture);
            }
            if (cell.Value is DateTime)
            {
                return ExcelUtils.GetDateTimeOrNumericValueAsString(cell);
            }
            return null;
        }

        //This is meant as a guess, which is better than nothing
        public static bool WeThinkItsDisplayedAsDate(ExcelRange c)
        {
            var f=c.Style.Numberformat?.Format;
            if (string.IsNullOrWhiteSpace(f) == false)
            {
                var hasDayMonthOrYear = (f.Contains("m") || f.Contains("d") || f.Contains("y"));
                if (hasDayMonthOrYear)
                {
                    return true;
                }
            }

            return false;
        }

        private static string GetDateTimeOrNumericValueAsString(ExcelRange cell)
        {
            if ((cell.Value is DateTime) || ExcelUtils.WeThinkItsDisplayedAsDate(cell))
            {
                var dt = DateTime.MinValue;

                if (cell.Value is DateTime)
                {
                    dt = (DateTime)cell.Value;
                }
                else
                {
                    try
                    {
                        // If the number cannot be converted, the value stays DateTime.MinValue
                        // instead of failing the read.
                        dt = DateTime.FromOADate(Convert.ToDouble(cell.Value));
                    }
                    catch 
                    { 
                    }
                }

                //some funky rounding between EPPlus and Excel - maybe to do with different schemes for storing dates
                //we just want to round to the nearest second as we do not support millisecond scale resolution for entity positions (etc) anyway
                if (dt.Millisecond >= 995)
                {
                    dt = dt.AddSeconds(1);
                }

                // Uses the current culture, unlike numbers, which use the invariant culture.
                return dt.ToString();
            }
            else
            {
                var d = 0.0;
                try
                {
                    d = Convert.ToDouble(cell.Value);
                }
                catch
                {
                }

                // A value that cannot be converted is printed as 0.
                return d.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
