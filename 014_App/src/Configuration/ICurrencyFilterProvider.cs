/*
 * Declares a public, read-only source of currency settings that serve as a filter.
 */
namespace Configuration;
public interface ICurrencyFilterProvider
{
    Interop.ICurrencySettings CurrencyFilter { get; }
}
