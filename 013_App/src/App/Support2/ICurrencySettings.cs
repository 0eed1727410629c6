using System.Collections.Generic;

namespace App.Support2;

/// <summary>
/// The project's currency settings: the default currency, by code and by unit id, and the
/// currencies offered for conversion.
/// </summary>
internal interface ICurrencySettings
{
    string DefaultCurrency { get; }

    int DefaultCurrencyCode { get; }

    IEnumerable<string> ConversionCurrencies { get; }
}
