/*
 * A font with a texture name, a point size, and glyph metrics and texture coordinates looked up by
 * uint character code.
 */
using AldaLix;

namespace OgreBindingInterfaces;

public interface IOgreFont
{
    string TextureName { get; }
    double PtSize { get; }
    double GetGlyphAspectRatio(uint character);
    double GetGlyphAdvance(uint character);
    double GetGlyphBearing(uint character);
    Vector4 GetGlyphTextureCoordinates(uint character);
}
