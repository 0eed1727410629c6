using System.Collections.Generic;

namespace Display
{
    /// <summary>
    /// Maps saved tile source names to tile providers. Old MapQuest names are redirected through
    /// MapQuestAliases.
    /// </summary>
    internal static class MapProviders
    {
        /// <summary>
        /// Dictionary containing tile provider changes from the deprecated
        /// MapQuest sources to ArcGIS sources.
        /// </summary>
        public static readonly Dictionary<string, string> MapQuestAliases = new Dictionary<string, string>
        {
            { "MapQuest Open Streets", "ArcGIS World Street Map" },
            { "MapQuest Open Satellite", "ArcGIS World Imagery" },
            { "MapQuest Open Hybrid", "ArcGIS World Street Map" }
        };

        private const string StreetMapUrl = "https://services.arcgisonline.com/ArcGIS/rest/services/World_Street_Map/MapServer";
        private const string ImageryUrl = "https://services.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer";
        private static Dictionary<string, NameSet> providers;

        /// <summary>
        /// Built lazily with the default URLs unless Initialize ran first, and a later Initialize
        /// call replaces the whole dictionary.
        /// </summary>
        public static Dictionary<string, NameSet> Providers
        {
            get
            {
                if (providers == null)
                {
                    Initialize("", "");
                }
                return providers;
            }
        }

        /// <summary>
        /// Initialize the dictionary containing tile provider URIs used to render maps.
        /// </summary>
        /// <param name="overrideStreetUrl">Provides the ability to set and override
        /// default ESRI street tiles with a custom URI.</param>
        /// <param name="overrideImageryUrl">Provides the ability to set and override
        /// default ESRI imagery tiles with a custom URI.</param>
        public static void Initialize(string overrideStreetUrl = "", string overrideImageryUrl = "")
        {
            providers = new Dictionary<string, NameSet>
            {
                {
                    "ArcGIS World Street Map",
                    new NameSet((string.IsNullOrWhiteSpace(overrideStreetUrl) ?
                        StreetMapUrl : overrideStreetUrl) + "/tile/{0}/{2}/{1}",
                        (string.IsNullOrWhiteSpace(overrideStreetUrl) ?
                        StreetMapUrl : overrideStreetUrl) + "?f=pjson",
                        "copyrightText",
                        "https://static.arcgis.com/logos/logo-med.png")
                },

                {
                    "ArcGIS World Imagery",
                    new NameSet((string.IsNullOrWhiteSpace(overrideImageryUrl) ?
                        ImageryUrl : overrideImageryUrl) + "/tile/{0}/{2}/{1}",
                        (string.IsNullOrWhiteSpace(overrideImageryUrl) ?
                        ImageryUrl : overrideImageryUrl) + "?f=pjson",
                        "copyrightText",
                        "https://static.arcgis.com/logos/logo-med.png")
                }
            };
        }
    }
}
