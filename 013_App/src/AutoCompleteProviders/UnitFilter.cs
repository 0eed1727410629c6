using System.Xml;

using AddInContexts;

using App.Facility;

using Parsing;
using Csv;

using App.Support2;

namespace AutoCompleteProviders
{
    /// <summary>
    /// Wraps a currency filter store together with the facility model it refreshes.
    /// </summary>
    internal class UnitFilter : IUnitFilterHolder
    {
        private readonly FacilityModel _controller;
        private readonly CurrencyFilterStore _currencyFilter;
        private const string XmlRootElement = "UnitFilter";

        public UnitFilter(FacilityModel controller)
        {
            // The store receives this before _controller is set, so reading Source during the
            // store's construction gives null.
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
            // The UnitFilter element is written only when the store's c() check passes.
            if (_currencyFilter.c())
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

        internal void Refresh()
        {
            // Without a controller, Refresh does nothing.
            if (_controller != null)
            {
                _controller.ResetNow();
            }
        }
    }
}
