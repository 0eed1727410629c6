/*
 * Declares access to a currency filter provider and a currency conversion table.
 */
namespace Configuration;
internal interface IUnitFilterProvider
{
    ICurrencyFilterProvider GetUnitFilter();
    Interop.ICurrencyConversionTable CurrencyConversions { get; }
}
