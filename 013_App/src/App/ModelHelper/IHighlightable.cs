/*
 * A single method that turns an implementer's highlighting on or off by flag.
 */
namespace App.ModelHelper
{
    internal interface IHighlightable
    {
        void SetHilighted(bool isHilighted);
    }
}
