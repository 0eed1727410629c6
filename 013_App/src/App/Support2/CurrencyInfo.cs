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
}
