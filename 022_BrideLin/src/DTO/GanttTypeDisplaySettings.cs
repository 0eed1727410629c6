/*
 * Bar label and unproductive-time hatching options; hatching defaults on, full labels off.
 */
namespace BrideLin.DTO
{
    public class GanttTypeDisplaySettings
    {
        public bool ShowFullBarLabels { get; set; }

        public bool ShowHatchForUnproductiveTime { get; set; } = true;
    }
}
