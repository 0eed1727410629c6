// Stand-in for DevExpress Charts.Native: Scale, how the values of a chart axis are ordered (categories, numbers or
// dates; Chronological names the date scale too).
namespace DevExpress.Charts.Native
{
    public enum Scale { Numerical, Qualitative, DateTime, Chronological = DateTime }
}
