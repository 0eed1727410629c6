using System.Drawing;

namespace Dorvetec.Containers;

/// <summary>
/// The background a grid cell takes from its row's companion "Color" property: a colour and a
/// second colour the background blends into (Color.Empty for a plain background).
/// </summary>
[System.Reflection.Obfuscation( Exclude=true )]
internal sealed class DynamicDisplayBackgroundColorInfo
{
    public DynamicDisplayBackgroundColorInfo(Color backColor, Color backColor2)
    {
        BackColor = backColor;
        BackColor2 = backColor2;
    }

    public Color BackColor { get; }

    public Color BackColor2 { get; }
}
