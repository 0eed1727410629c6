using System.Collections.Generic;
using System.Xml;
using AddInContexts;
using App.Support2;
using Parsing;

namespace AutoCompleteProviders
{
    /// <summary>
    /// The project's currency conversions: each currency other than the base one with the factor
    /// that converts its amounts into the base currency.
    /// </summary>
    internal class ProjectContext : IConversionSet
    {
        public List<ICurrencyConversion> Conversions { get; } = new List<ICurrencyConversion>();

        private const string ConversionElement = "CurrencyConversion";

        /// <summary>True when there are conversions to save.</summary>
        internal bool HasConversions()
        {
            return Conversions.Count > 0;
        }

        /// <summary>Writes each conversion as an element with the currency's code and its factor.</summary>
        internal void A(XmlWriter writer, XmlWriteContext context)
        {
            foreach (ICurrencyConversion conversion in Conversions)
            {
                writer.WriteStartElement(ConversionElement);
                XmlHelper.WriteAttribute(writer, "Currency", conversion.CurrencyInfo.GetCode());
                XmlHelper.WriteAttribute(writer, "Factor", conversion.ConversionFactor, 1.0);
                writer.WriteEndElement();
            }
        }

        /// <summary>Reads one conversion element (written by A); false for other elements.</summary>
        internal bool A(XmlReader reader, LoadContext context)
        {
            string code = null;
            double factor = 1.0;
            if (!XmlHelper.A(reader, ConversionElement, element =>
            {
                XmlHelper.ReadAttribute(element, "Currency", (string value) => code = value);
                XmlHelper.ReadAttribute(element, "Factor", (double value) => factor = value);
            }, null))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(code))
            {
                CurrencyConversion conversion = new CurrencyConversion(CurrencyConverter.FindCurrency(code));
                conversion.SetConversionFactor(factor);
                Conversions.Add(conversion);
            }
            return true;
        }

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
