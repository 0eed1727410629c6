/*
 * Plain chart settings: an on/off flag and two text options with defaults.
 */
namespace App.Support2
{
    internal class ChartSettings
    {
        public bool Enabled { get; set; }

        public string Mode { get; set; } = "Interactive";

        public string Aggregation { get; set; } = "Average";
    }
}
