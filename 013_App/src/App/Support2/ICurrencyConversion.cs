namespace App.Support2;

/// <summary>
/// A currency of the project with the factor that converts its amounts into the base currency.
/// </summary>
internal interface ICurrencyConversion
{
    CurrencyInfo CurrencyInfo { get; }

    double ConversionFactor { get; }
}
