using App.ModelHelper;

namespace AutoCompleteUi
{
    /// <summary>
    /// A gauge drawn along a bar that can lie horizontally or stand vertically.
    /// </summary>
    interface IOrientable : IChartAxis
    {
        ShapeKind Orientation { get; set; }
    }
}
