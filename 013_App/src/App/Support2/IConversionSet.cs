using System.Collections.Generic;

namespace App.Support2;

/// <summary>
/// The project's currency conversions, one per currency, each with its factor into the base currency.
/// </summary>
internal interface IConversionSet
{
    List<ICurrencyConversion> Conversions { get; }
}
