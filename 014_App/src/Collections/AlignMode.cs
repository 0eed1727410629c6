/*
 * Declares three alignment options, with default underlying values 0 to 2.
 */
namespace Collections;
internal enum AlignMode
{
    AlignOption0,
    AlignOption1,
    AlignOption2,
}
