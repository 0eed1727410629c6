namespace App.Support2;

/// <summary>
/// A currency as the currency lists offer it, under its display name: the code followed by the
/// currency's English name ("EUR (Euro)"); the commands take the first three characters back as
/// the code.
/// </summary>
internal sealed class LookupResult
{
    private readonly CurrencyInfo currency;

    internal LookupResult(CurrencyInfo currency)
    {
        this.currency = currency;
    }

    /// <summary>
    /// The code alone when the library knows no name for the currency.
    /// </summary>
    public string GetDisplayName()
    {
        return currency.GetDetails() == null ? currency.GetCode() : currency.GetCode() + " (" + currency.GetDetails().CurrencyEnglishName + ")";
    }
}
