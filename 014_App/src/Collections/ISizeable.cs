/*
 * Declares get and set operations for a size passed as an untyped object, so callers must agree on
 * its runtime type.
 */
namespace Collections;
internal interface ISizeable
{
    object GetSize();
    void SetSize(object size);
}
