/*
 * Holds one summary row of a statistic for a scenario: its identifying names plus the average,
 * minimum, maximum, half width and standard deviation. The ForDisplay properties are read-only
 * views that pass each double through DisplayValueFixup. That helper turns the double into a
 * decimal and maps NaN, infinity and values decimal cannot hold to fixed decimals. So reading
 * these properties never throws and never yields a non-finite number.
 */
using System;
using System.ComponentModel;

namespace BrideLin.DTO
{
    /// <summary>
    /// StatisticScenarioValue
    /// </summary>
    public class StatisticScenarioValueDTO
    {
        /// <summary>
        /// Scenario's name
        /// </summary>
        [DisplayName("Scenario")]
        public string ScenarioName
        {
            get; set;
        }

        /// <summary>
        /// Object type
        /// </summary>
        [DisplayName("Object Type")]
        public string ObjectType
        {
            get; set;
        }

        /// <summary>
        /// Object Name
        /// </summary>
        [DisplayName("Object Name")]
        public string ObjectName
        {
            get; set;
        }

        /// <summary>
        /// Display Name
        /// </summary>
        [DisplayName("Display Name")]
        public string DisplayName
        {
            get; set;
        }

        /// <summary>
        /// Data source
        /// </summary>
        [DisplayName("Data Source")]
        public string DataSource
        {
            get; set;
        }

        /// <summary>
        /// Time period
        /// </summary>
        [DisplayName("Time Period")]
        public string TimePeriod
        {
            get; set;
        }

        /// <summary>
        /// Statistic Category
        /// </summary>
        [DisplayName("Category")]
        public string StatisticCategory
        {
            get; set;
        }

        /// <summary>
        /// Statistic Type
        /// </summary>
        [DisplayName("Statistic")]
        public string StatisticType
        {
            get; set;
        }

        /// <summary>
        /// Data item - value, rate, acceleration, etc
        /// </summary>
        [DisplayName("Data Item")]
        public string DataItem
        {
            get; set;
        }

        /// <summary>
        /// Average
        /// </summary>
        [DisplayName("Average")]
        public double Average
        {
            get;
            set;
        }

        /// <summary>
        /// Minimum
        /// </summary>
        [DisplayName("Minimum")]
        public double Minimum
        {
            get;
            set;
        }

        /// <summary>
        /// Maximum
        /// </summary>
        [DisplayName("Maximum")]
        public double Maximum
        {
            get;
            set;
        }

        /// <summary>
        /// Half Width
        /// </summary>
        [DisplayName("Half Width")]
        public double HalfWidth
        {
            get;
            set;
        }
        
        /// <summary>
        /// Standard Deviation
        /// </summary>
        [DisplayName("Std. Dev.")]
        public double StandardDeviation
        {
            get;
            set;
        }

        /// <summary>
        /// Observations
        /// </summary>
        public double[] Observations
        {
            // Observations has no default, so it stays null until something assigns it.
            get;
            set;
        }

        /// <summary>
        /// Interesting
        /// </summary>
        public bool IsInteresting
        {
            // IsInteresting starts as true for every new instance and becomes false only through
            // an explicit set.
            get;
            set;
        } = true;

        /// <summary>
        /// StatisticTypeForDisplay
        /// </summary>
        public string StatisticTypeForDisplay
        {
            get
            {
                // Returns StatisticType unchanged, including null; no formatting is applied.
                return StatisticType;
            }
        }

        /// <summary>
        /// TimePeriodForDisplay
        /// </summary>
        public string TimePeriodForDisplay
        {
            get
            {
                // Null, empty and whitespace-only periods all fall through to the default, so a
                // TimePeriod of "  " displays as "Run" while "Day 1" displays unchanged.
                if (!string.IsNullOrWhiteSpace(TimePeriod))
                {
                    return TimePeriod;
                }

                return "Run";
            }
        }

        /// <summary>
        /// AverageForDisplay
        /// </summary>
        public decimal AverageForDisplay
        {
            get
            {
                // Each ForDisplay getter recomputes on every read and caches nothing, so changing
                // Average updates AverageForDisplay at once.
                return DisplayValueFixup.Fixup(Average);
            }
        }

        /// <summary>
        /// MinimumForDisplay
        /// </summary>
        public decimal MinimumForDisplay
        {
            get
            {
                return DisplayValueFixup.Fixup(Minimum);
            }
        }

        /// <summary>
        /// MaximumForDisplay
        /// </summary>
        public decimal MaximumForDisplay
        {
            get
            {
                return DisplayValueFixup.Fixup(Maximum);
            }
        }

        /// <summary>
        /// HalfWidthForDisplay
        /// </summary>
        public decimal HalfWidthForDisplay
        {
            get
            {
                return DisplayValueFixup.Fixup(HalfWidth);
            }
        }

        /// <summary>
        /// StandardDeviationForDisplay
        /// </summary>
        public decimal StandardDeviationForDisplay
        {
            get
            {
                return DisplayValueFixup.Fixup(StandardDeviation);
            }
        }
    }

    /// <summary>
    /// Maps a double onto a decimal for display, checking the cases decimal cannot represent in a
    /// fixed order: NaN first, then infinity, then any conversion failure.
    /// </summary>
    internal static class DisplayValueFixup
    {
        public static decimal Fixup(double value)
        {
            if (double.IsNaN(value))
            {
                return 400000000000000000000m;
            }

            if (double.IsInfinity(value))
            {
                // Positive and negative infinity share this one value, since IsInfinity is true
                // for both signs.
                return 500000000000000000000m;
            }

            // The zero initial value is always overwritten, either by the conversion or by the
            // catch.
            decimal result = 0.0m;
            try
            {
                // Convert.ToDecimal throws OverflowException when the magnitude exceeds the
                // decimal range of roughly 7.9e28. For example, 1e30 lands in the catch and
                // returns the third fixed value, while 1e20 converts normally.
                result = Convert.ToDecimal(value);
            }
            catch
            {
                // The bare catch turns any failure of the conversion into this value, so Fixup
                // itself does not throw.
                result = 600000000000000000000m;
            }

            return result;
        }
    }
}
