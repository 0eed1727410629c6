/*
 * Pairs a draw mode with an untyped value; value types stored in Value are boxed.
 */
namespace App.Editors
{
    internal struct TaggedValue
    {
        public DrawMode Mode;
        public object Value;
    }
}
