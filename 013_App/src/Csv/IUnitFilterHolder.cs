/*
 * Exposes a currency settings filter, named through the global alias.
 */
namespace Csv
{
    internal interface IUnitFilterHolder
    {
        global::App.Support2.ICurrencySettings CurrencyFilter { get; }
    }
}
