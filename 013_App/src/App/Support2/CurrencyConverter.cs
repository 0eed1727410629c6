using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace App.Support2;

/// <summary>
/// Finds currencies by their ISO 4217 codes among the regions the .NET library knows.
/// </summary>
internal static class CurrencyConverter
{
    private static readonly Lazy<Dictionary<string, RegionInfo>> regionsByCode = new Lazy<Dictionary<string, RegionInfo>>(LoadRegions);

    private static readonly Lazy<List<string>> codes = new Lazy<List<string>>(() =>
    {
        var list = new List<string>(regionsByCode.Value.Keys);
        list.Sort(StringComparer.OrdinalIgnoreCase);
        return list;
    });

    /// <summary>
    /// The base currency: the one the conversion factors convert into (the exchange rates leave it out).
    /// </summary>
    public const string BaseCurrency = "USD";

    /// <summary>
    /// The codes of the known currencies in alphabetical order; a currency's unit id is its index here.
    /// </summary>
    public static IReadOnlyList<string> GetCodes() => codes.Value;

    /// <summary>
    /// The unit id of a currency code (case ignored); -1 for a code that is not known.
    /// </summary>
    public static int IndexOf(string code)
    {
        if (code == null)
        {
            return -1;
        }
        return codes.Value.FindIndex(known => string.Equals(known, code, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The known currencies in code order, as the default-currency editor offers them.
    /// </summary>
    public static IEnumerable<LookupResult> A() => codes.Value.Select(code => new LookupResult(FindCurrency(code)));

    /// <summary>
    /// The unit id of the base currency.
    /// </summary>
    public static int coT => IndexOf(BaseCurrency);

    /// <summary>
    /// The code is matched without regard to case. An unknown code still gives a currency, one
    /// without details, so callers can drop it.
    /// </summary>
    public static CurrencyInfo FindCurrency(string code)
    {
        regionsByCode.Value.TryGetValue(code, out RegionInfo details);
        return new CurrencyInfo(details?.ISOCurrencySymbol ?? code, details);
    }

    /// <summary>
    /// True when the code names a currency that the library knows; callers drop any other code.
    /// </summary>
    public static bool b(string code) => FindCurrency(code).GetDetails() != null;

    private static Dictionary<string, RegionInfo> LoadRegions()
    {
        var regions = new Dictionary<string, RegionInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
        {
            RegionInfo region;
            try
            {
                region = new RegionInfo(culture.Name);
            }
            catch (ArgumentException)
            {
                continue;
            }
            if (!string.IsNullOrEmpty(region.ISOCurrencySymbol) && !regions.ContainsKey(region.ISOCurrencySymbol))
            {
                regions.Add(region.ISOCurrencySymbol, region);
            }
        }
        return regions;
    }
}
