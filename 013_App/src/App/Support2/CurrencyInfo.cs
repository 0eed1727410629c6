using System.Globalization;

namespace App.Support2;

/// <summary>
/// A currency named by its ISO 4217 code, with the region data the .NET library holds for that code.
/// </summary>
internal sealed class CurrencyInfo
{
    private readonly string code;

    private readonly RegionInfo details;

    internal CurrencyInfo(string code, RegionInfo details)
    {
        this.code = code;
        this.details = details;
    }

    public string GetCode() => code;

    /// <summary>
    /// Null when no region of the library uses this code, that is, when the currency is not known.
    /// </summary>
    public RegionInfo GetDetails() => details;

    /// <summary>
    /// The region data under the name the unit lists test a currency by (null for an unknown code).
    /// </summary>
    public RegionInfo GetCurrency() => details;

    /// <summary>
    /// The currency's unit id (its index among the known currencies; -1 when not known), compared with CurrencyConverter.coT.
    /// </summary>
    public int a() => CurrencyConverter.IndexOf(code);
}
