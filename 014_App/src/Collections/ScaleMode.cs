/*
 * Declares four scale options, with default underlying values 0 to 3.
 */
namespace Collections;
internal enum ScaleMode
{
    ScaleOption0,
    ScaleOption1,
    ScaleOption2,
    ScaleOption3,
}
