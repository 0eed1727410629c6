/*
 * Declares three view modes, with default underlying values 0 to 2.
 */
namespace Collections;
internal enum ViewMode
{
    ModeFirst,
    ModeSecond,
    ModeThird,
}
