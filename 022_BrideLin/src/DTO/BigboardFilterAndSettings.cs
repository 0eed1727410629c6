/*
 * Pairs board settings with gantt filters, in two shapes that differ in their settings and filter
 * types.
 */
namespace BrideLin.DTO
{
    public class BigboardFilterAndSettings
    {
        public BigBoardSettings Settings { get; set; }
        public BigBoardGanttFilter Filters { get; set; }

    }

    /// <summary>
    /// Holds one settings model and only the resource filter, not the combined entity-and-resource
    /// filter.
    /// </summary>
    public class BigboardOldFilterAndSettings
    {
        public BigBoardSettingsModel Settings { get; set; }
        public BigboardResourceGanttFilter Filters { get; set; }
    }
}
