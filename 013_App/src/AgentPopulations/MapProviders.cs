/*
 * Holds the built-in map setups, each an AssetReference keyed by its display name, plus a table
 * that maps retired map names onto those keys. Providers builds the dictionary on first use with
 * the default service addresses. LoadProviders can be called at any time to rebuild it from other
 * addresses, and it replaces every entry.
 */
using AgentPopulations;

#pragma warning disable IDE1006 

namespace AgentPopulations
{
    /// <summary>
    /// Built-in map tile providers and aliases for retired map names.
    /// </summary>
    internal static class MapProviders
    {
        /// <summary>
        /// These are built-in maps defined by the map provider
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, App.ModelHelper.AssetReference> providers;
        private const string DefaultStreetMapUrl = "https://services.arcgisonline.com/ArcGIS/rest/services/World_Street_Map/MapServer";
        private const string DefaultImageryUrl = "https://services.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer";
        public static System.Collections.Generic.Dictionary<string, App.ModelHelper.AssetReference> Providers()
        {
            // A null dictionary means LoadProviders has not run yet; the blank arguments select
            // both default addresses.
            if (providers == null)
                LoadProviders("", "");
            return providers;
        }
        /// <summary>
        /// Builds the providers, optionally from custom service addresses.
        /// </summary>
        public static void LoadProviders(string? aa = "", string? ab = "")
        {
            // A null, empty or whitespace address falls back to its default. The first string
            // appends a tile path whose second and third format placeholders are in swapped order.
            // The second string is the same address with the f=pjson query.
            providers = new()
            {
                {
                    "ArcGIS World Street Map",
                    new((string.IsNullOrWhiteSpace(aa) ? DefaultStreetMapUrl : aa) + "/tile/{0}/{2}/{1}",
                    (string.IsNullOrWhiteSpace(aa) ? DefaultStreetMapUrl : aa)+ "?f=pjson",
                        "copyrightText", "https://static.arcgis.com/logos/logo-med.png")
                },
                {
                    "ArcGIS World Imagery",
                    new((string.IsNullOrWhiteSpace(ab) ? DefaultImageryUrl : ab) + "/tile/{0}/{2}/{1}",
                    (string.IsNullOrWhiteSpace(ab) ? DefaultImageryUrl : ab) + "?f=pjson",
                        "copyrightText", "https://static.arcgis.com/logos/logo-med.png")
                }
            };
        }
        /// <summary>
        /// Keys are retired names and values must match keys of the providers dictionary; two
        /// retired names resolve to the street map entry.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, string> MapQuestAliases = new System.Collections.Generic.Dictionary<string, string>
        {
            { "MapQuest Open Streets", "ArcGIS World Street Map" },
            { "MapQuest Open Satellite", "ArcGIS World Imagery" },
            { "MapQuest Open Hybrid", "ArcGIS World Street Map" }
        };
    }
}
