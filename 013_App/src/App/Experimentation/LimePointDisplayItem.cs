/*
 * Handle marker shown lime and turned red when selected; DisplayItem.SetSelected switches between
 * the two because they differ.
 */
using System.Drawing;
using App.ChartHosting;

namespace App.Experimentation;

internal class LimePointDisplayItem : DisplayItem
{
    public LimePointDisplayItem(BillboardManager manager, AldaLix.Vector3 paramVector) : base(manager, paramVector)
    {
    }

    protected override Color DefaultColor
    {
        get { return Color.Lime; }
    }

    protected override Color SelectedColor
    {
        get { return Color.Red; }
    }
}
