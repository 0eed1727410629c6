// Stand-in for the gauge library's major tick marks of a scale (DevExpress.XtraGauges.Core.Model): how their labels read.
using System;
using System.Globalization;

namespace DevExpress.XtraGauges.Core.Model
{
    public class MajorTickmark
    {
        /// <summary>A composite format with the tick's value as {0}.</summary>
        public string FormatString { get; set; } = "{0}";

        internal string Format(float value)
        {
            try
            {
                return string.Format(CultureInfo.CurrentCulture, FormatString, value);
            }
            catch (FormatException)
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }
        }
    }
}
