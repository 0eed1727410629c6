using System.ComponentModel;
using System.Globalization;

namespace Resources
{
    /// <summary>
    /// Converts blank or whitespace text to 0, as the real-number columns do; other values use the
    /// standard integer parsing.
    /// </summary>
    internal class BlankAsZeroInt32Converter : Int32Converter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text && string.IsNullOrWhiteSpace(text))
                return 0;
            return base.ConvertFrom(context, culture, value);
        }
    }
}
