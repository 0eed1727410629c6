/*
 * Lets a blank or whitespace-only entry bind as 0.0 instead of failing to convert; any other value
 * goes through the standard DoubleConverter parsing.
 */
using System.ComponentModel;
using System.Globalization;

namespace App.Bindings
{
    class BlankAsZeroDoubleConverter : DoubleConverter
    {
        #region Methods

        public override object ConvertFrom( ITypeDescriptorContext context , CultureInfo culture , object value )
        {
            if (string.IsNullOrWhiteSpace(value.ToString()))
                return 0.0;
            return base.ConvertFrom( context , culture , value );
        }

        #endregion
    }
}
