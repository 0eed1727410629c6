using System.Collections.Generic;
using App.Support2;

namespace AutoCompleteProviders
{
    /// <summary>
    /// The project's currency conversions: each currency other than the base one with the factor
    /// that converts its amounts into the base currency.
    /// </summary>
    internal class ProjectContext : IConversionSet
    {
        public List<ICurrencyConversion> Conversions { get; } = new List<ICurrencyConversion>();

        /// <summary>
        /// One currency of the project and its conversion factor; the factor starts at 1.
        /// </summary>
        internal class CurrencyConversion : ICurrencyConversion
        {
            public CurrencyConversion(CurrencyInfo currencyInfo)
            {
                CurrencyInfo = currencyInfo;
            }

            public CurrencyInfo CurrencyInfo { get; }

            public double ConversionFactor { get; private set; } = 1.0;

            public void SetConversionFactor(double value)
            {
                ConversionFactor = value;
            }
        }
    }
}
