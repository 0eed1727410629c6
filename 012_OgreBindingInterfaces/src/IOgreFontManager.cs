/*
 * Finds an IOgreFont by its font name.
 */
namespace OgreBindingInterfaces
{
    public interface IOgreFontManager
    {
        IOgreFont GetFont(string fontName);
    }
}
