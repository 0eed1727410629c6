/*
 * Keeps a model's currency conversions together with a delegate that yields its unit filter, and
 * maps between the two unit-type enumerations the program uses. The filter is fetched through the
 * delegate on each request rather than stored. The conversions object is created with the set and
 * saved in an XML element named UnitConversions, but only while it holds conversions. DateParser
 * builds one set from its own filter delegate, stores it both in its own field and in unitFormat,
 * and returns it from GetUnitConversions and J.
 */
using System;
using System.Xml;

using AddInContexts;

using App.Support2;

using Csv;

using Parsing;

using GalteZa;

using NumericPropertyUnitType = App.Properties.NumericPropertyDefinition.NumericPropertyUnitType;

namespace AutoCompleteProviders
{
    internal class UnitConversionsSet : IUnitFilterSource
    {
        /// <summary>
        /// Invoked afresh by each GetUnitFilter call and never cached, so a filter replaced behind
        /// the delegate is seen at once.
        /// </summary>
        private readonly Func<UnitFilter> _getUnitFilter;
        private const string XmlRootElement = "UnitConversions";
        /// <summary>
        /// Never reassigned: CurrencyConversions hands out this same instance, so changes made
        /// through it are what WriteConversions later saves.
        /// </summary>
        private readonly ProjectContext _currencyConversions = new ProjectContext();

        public UnitConversionsSet(Func<UnitFilter> getUnitFilter)
        {
            this._getUnitFilter = getUnitFilter;
        }

        public IUnitFilterHolder GetUnitFilter()
        {
            return _getUnitFilter.Invoke();
        }

        public IConversionSet CurrencyConversions
        {
            get
            {
                return _currencyConversions;
            }
        }

        /// <summary>
        /// With no conversions nothing at all is written, so no UnitConversions element appears; on
        /// load the set then keeps the conversions object it was built with.
        /// </summary>
        internal void WriteConversions(XmlWriter xmlWriter, XmlWriteContext writeContext)
        {
            if (_currencyConversions != null && _currencyConversions.HasConversions())
            {
                xmlWriter.WriteStartElement(XmlRootElement);
                _currencyConversions.A(xmlWriter, writeContext);
                xmlWriter.WriteEndElement();
            }
        }

        internal bool ReadConversions(XmlReader reader, LoadContext loadContext)
        {
            return XmlHelper.A(reader, XmlRootElement, null, (XmlReader context) => _currencyConversions != null && _currencyConversions.A(context, loadContext));
        }

        /// <summary>
        /// Mass and MassFlowRate become Weight and WeightFlowRate, every other listed value keeps
        /// its name, and any value without a case, such as PropertyReferenced, yields Unspecified.
        /// </summary>
        public static NumericPropertyUnitType ToNumericUnitType(DorvetecUnitType unitType)
        {
            switch (unitType)
            {
                case DorvetecUnitType.Time:
                    return NumericPropertyUnitType.Time;
                case DorvetecUnitType.TravelRate:
                    return NumericPropertyUnitType.TravelRate;
                case DorvetecUnitType.Length:
                    return NumericPropertyUnitType.Length;
                case DorvetecUnitType.Currency:
                    return NumericPropertyUnitType.Currency;
                case DorvetecUnitType.CurrencyPerTimeUnit:
                    return NumericPropertyUnitType.CurrencyPerTimeUnit;
                case DorvetecUnitType.Area:
                    return NumericPropertyUnitType.Area;
                case DorvetecUnitType.Volume:
                    return NumericPropertyUnitType.Volume;
                case DorvetecUnitType.Mass:
                    return NumericPropertyUnitType.Weight;
                case DorvetecUnitType.VolumeFlowRate:
                    return NumericPropertyUnitType.VolumeFlowRate;
                case DorvetecUnitType.AreaRate:
                    return NumericPropertyUnitType.AreaRate;
                case DorvetecUnitType.MassFlowRate:
                    return NumericPropertyUnitType.WeightFlowRate;
                case DorvetecUnitType.TravelAcceleration:
                    return NumericPropertyUnitType.TravelAcceleration;
                default:
                    return NumericPropertyUnitType.Unspecified;
            }
        }

        /// <summary>
        /// The inverse mapping, with Weight and WeightFlowRate going back to Mass and MassFlowRate;
        /// Unspecified and any value without a case fall to PropertyReferenced, which
        /// ToNumericUnitType turns back into Unspecified.
        /// </summary>
        public static DorvetecUnitType ToDorvetecUnitType(NumericPropertyUnitType unitType)
        {
            switch (unitType)
            {
                case NumericPropertyUnitType.Time:
                    return DorvetecUnitType.Time;
                case NumericPropertyUnitType.TravelRate:
                    return DorvetecUnitType.TravelRate;
                case NumericPropertyUnitType.TravelAcceleration:
                    return DorvetecUnitType.TravelAcceleration;
                case NumericPropertyUnitType.Length:
                    return DorvetecUnitType.Length;
                case NumericPropertyUnitType.Currency:
                    return DorvetecUnitType.Currency;
                case NumericPropertyUnitType.CurrencyPerTimeUnit:
                    return DorvetecUnitType.CurrencyPerTimeUnit;
                case NumericPropertyUnitType.Area:
                    return DorvetecUnitType.Area;
                case NumericPropertyUnitType.AreaRate:
                    return DorvetecUnitType.AreaRate;
                case NumericPropertyUnitType.Volume:
                    return DorvetecUnitType.Volume;
                case NumericPropertyUnitType.VolumeFlowRate:
                    return DorvetecUnitType.VolumeFlowRate;
                case NumericPropertyUnitType.Weight:
                    return DorvetecUnitType.Mass;
                case NumericPropertyUnitType.WeightFlowRate:
                    return DorvetecUnitType.MassFlowRate;
                case NumericPropertyUnitType.PropertyReferenced:
                    return DorvetecUnitType.PropertyReferenced;
                default:
                    return DorvetecUnitType.PropertyReferenced;
            }
        }
    }
}

namespace App.Diagnostics
{
    internal partial class DateParser
    {
        /// <summary>
        /// Built once in the constructor; GetUnitConversions and J return this instance for the
        /// parser's lifetime.
        /// </summary>
        private readonly global::AutoCompleteProviders.UnitConversionsSet unitConversions;

        /// <summary>
        /// The setup of a model whose unit filter (its default currency and the currencies it
        /// converts) the delegate gives as it is when read.
        /// </summary>
        public DateParser(Func<global::AutoCompleteProviders.UnitFilter> getUnitFilter)
        {
            unitConversions = new global::AutoCompleteProviders.UnitConversionsSet(getUnitFilter);
            // The same object also serves as unitFormat, so conversions read or changed through
            // either field are shared.
            unitFormat = unitConversions;
            // The lambda calls getUnitFilter on every use, so the code follows a later change of
            // filter or default currency rather than the value at construction.
            getDefaultCurrency = () => getUnitFilter().CurrencyFilter.DefaultCurrencyCode;
        }

        /// <summary>
        /// The model's currency conversions, with its unit filter: the format the run's values
        /// are converted with.
        /// </summary>
        public global::AutoCompleteProviders.UnitConversionsSet GetUnitConversions()
        {
            return unitConversions;
        }

        /// <summary>
        /// Same result as GetUnitConversions.
        /// </summary>
        public global::AutoCompleteProviders.UnitConversionsSet J() => GetUnitConversions();
    }
}
