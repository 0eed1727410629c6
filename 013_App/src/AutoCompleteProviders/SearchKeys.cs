namespace AutoCompleteProviders;

/// <summary>
/// The keys an ISearchable hands to a search sink with each of its searchable values, and is asked
/// back with (GetNameForKey, GetDisplayNameForKey, SearchableValueFor). Keys are told apart by
/// reference (key == SearchKeys.X), so each is its own object.
/// </summary>
internal static class SearchKeys
{
    public static readonly object Name = new object();

    public static readonly object Description = new object();

    public static readonly object NameKey = new object();

    public static readonly object DescriptionKey = new object();

    public static readonly object DPu = new object();

    public static readonly object DPV = new object();

    public static readonly object Definitions = new object();

    public static readonly object Simulator = new object();
}
