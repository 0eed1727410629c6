/*
 * Declares slider settings: a look index string, float minimum and maximum values, and a tick
 * count.
 */
namespace Collections;
internal interface ISliderRange
{
    string LookIndex { get; set; }
    float MinimumValue { get; set; }
    float MaximumValue { get; set; }
    int Ticks { get; set; }
}
