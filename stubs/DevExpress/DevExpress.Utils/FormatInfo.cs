// Stand-in for DevExpress Utils: FormatInfo, how a value is turned into display text (a .NET format string of a given kind).
using System;

namespace DevExpress.Utils
{
    public enum FormatType { None, Numeric, DateTime, Custom }

    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = string.Empty;
        public IFormatProvider Format { get; set; }

        public virtual string GetDisplayText(object value)
        {
            if (value == null || value is DBNull)
                return string.Empty;
            if (FormatType != FormatType.None && !string.IsNullOrEmpty(FormatString) && value is IFormattable formattable)
                return formattable.ToString(FormatString, Format);
            return value.ToString();
        }
    }
}
