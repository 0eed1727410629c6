/*
 * Holds a project's unit filter: the model it belongs to and a store of currency settings, namely
 * a default currency code and a list of further currency codes. Setting the default currency
 * through its property calls back into the filter, which asks the model to reset, while loading
 * from XML sets the field directly and triggers no reset. The settings go to XML as a UnitFilter
 * element with one DefaultCurrency child and one Currency child per listed code, and only when
 * they differ from a new project's; reading passes child elements to the store one at a time.
 */
using System.Xml;

using AddInContexts;

using App.Facility;

using Parsing;
using Csv;

using App.Support2;

namespace AutoCompleteProviders
{
    internal class UnitFilter : IUnitFilterHolder
    {
        private readonly FacilityModel _controller;
        private readonly CurrencyFilterStore _currencyFilter;
        private const string XmlRootElement = "UnitFilter";

        public UnitFilter(FacilityModel controller)
        {
            // The store gets this filter so that its DefaultCurrency setter can call Refresh.
            _currencyFilter = new CurrencyFilterStore(this);
            _controller = controller;
        }

        public FacilityModel Source
        {
            get
            {
                return _controller;
            }
        }

        public ICurrencySettings CurrencyFilter
        {
            get
            {
                return _currencyFilter;
            }
        }

        internal void WriteFilter(XmlWriter writer, XmlWriteContext writeContext)
        {
            if (_currencyFilter.DiffersFromDefault())
            {
                writer.WriteStartElement(XmlRootElement);
                _currencyFilter.A(writer, writeContext);
                writer.WriteEndElement();
            }
        }

        internal bool ReadFilter(XmlReader reader, LoadContext loadContext)
        {
            return XmlHelper.A(reader, XmlRootElement, null, (XmlReader context) => _currencyFilter.A(context, loadContext));
        }

        /// <summary>
        /// Without a model the change is only recorded and nothing is reset.
        /// </summary>
        internal void Refresh()
        {
            if (_controller != null)
            {
                _controller.ResetNow();
            }
        }
    }

    /// <summary>
    /// The project's currency settings as the unit filter keeps them: the default currency (the
    /// base currency until the project names another) and the currencies chosen for the unit
    /// lists and the exchange rates, saved in the filter's element.
    /// </summary>
    internal class CurrencyFilterStore : ICurrencySettings
    {
        private const string DefaultCurrencyElement = "DefaultCurrency";
        private const string CurrencyElement = "Currency";
        private readonly UnitFilter _owner;
        private readonly System.Collections.Generic.List<string> _currencies = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Starts as the base currency, the same value DiffersFromDefault compares against.
        /// </summary>
        private string _defaultCurrency = CurrencyConverter.BaseCurrency;

        public CurrencyFilterStore(UnitFilter owner)
        {
            _owner = owner;
        }

        public string DefaultCurrency
        {
            get
            {
                return _defaultCurrency;
            }
            set
            {
                _defaultCurrency = value;
                // Every assignment resets the model, even one that sets the same code again.
                _owner.Refresh();
            }
        }

        public int DefaultCurrencyCode
        {
            get
            {
                // Looked up from the current code on each read, so it tracks later assignments.
                return CurrencyConverter.IndexOf(_defaultCurrency);
            }
        }

        public System.Collections.Generic.IEnumerable<string> ConversionCurrencies
        {
            get
            {
                // The live list is returned, not a copy, so callers see codes added by later
                // reads.
                return _currencies;
            }
        }

        /// <summary>True when the settings differ from a new project's (another default currency, or currencies chosen).</summary>
        internal bool DiffersFromDefault()
        {
            return _defaultCurrency != CurrencyConverter.BaseCurrency || _currencies.Count > 0;
        }

        internal void A(XmlWriter writer, XmlWriteContext writeContext)
        {
            writer.WriteStartElement(DefaultCurrencyElement);
            writer.WriteString(_defaultCurrency);
            writer.WriteEndElement();
            foreach (string code in _currencies)
            {
                writer.WriteStartElement(CurrencyElement);
                writer.WriteString(code);
                writer.WriteEndElement();
            }
        }

        /// <summary>Reads one element that A writes; false for other elements.</summary>
        internal bool A(XmlReader reader, LoadContext loadContext)
        {
            string code = null;
            // code stays null unless a lambda sets it; the text is trimmed, so a blank element
            // leaves the current setting unchanged.
            if (XmlHelper.A(reader, DefaultCurrencyElement, null, text => XmlHelper.A(text, value => code = value.Trim())))
            {
                if (!string.IsNullOrEmpty(code))
                    _defaultCurrency = code;
            }
            else if (XmlHelper.A(reader, CurrencyElement, null, text => XmlHelper.A(text, value => code = value.Trim())))
            {
                // Blank codes and codes already listed are skipped, so a code read twice is listed
                // once.
                if (!string.IsNullOrEmpty(code) && !_currencies.Contains(code))
                    _currencies.Add(code);
            }
            else
            {
                // False tells the caller this element is not one of the currency settings.
                return false;
            }
            return true;
        }
    }
}
