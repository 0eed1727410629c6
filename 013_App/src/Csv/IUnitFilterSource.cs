/*
 * Returns a unit filter holder and exposes the currency conversion set.
 */
using AldaLix;

namespace Csv
{
    interface IUnitFilterSource
    {
        global::Csv.IUnitFilterHolder GetUnitFilter();
        global::App.Support2.IConversionSet CurrencyConversions { get; }
    }
}
