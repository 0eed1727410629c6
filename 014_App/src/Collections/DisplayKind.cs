/*
 * Declares two public display kinds, with default underlying values 0 and 1.
 */
namespace Collections;
public enum DisplayKind
{
    KindFirst,
    KindSecond,
}
