/*
 * Shape for a marker that lives as one billboard inside a shared set from the manager. The
 * constructor takes a set from GetAvailableSet and places a billboard at the given position.
 * Destroy hands both back through ReleaseBillboard, which may destroy the set once it is empty.
 */
using System.Drawing;
using App;
using OgreBindingInterfaces;
using AldaLix;

namespace App.ChartHosting;

internal class BillboardDisplayItem : IShape
{
    private readonly IOgreBillboard billboard;
    private readonly IOgreBillboardSet billboardSet;

    public BillboardDisplayItem(BillboardManagerBase manager, Vector3 vector)
    {
        this.billboardSet = manager.GetAvailableSet();
        this.billboard = this.billboardSet.CreateBillboard(vector);
    }

    public void Destroy(BillboardManagerBase manager)
    {
        manager.ReleaseBillboard(this.billboard, this.billboardSet);
    }

    public void SetColor(Color paramColor)
    {
        if (this.billboard != null)
        {
            this.billboard.Color = paramColor;
        }
    }

    public void SetDimensions(double paramDouble1, double paramDouble2)
    {
        this.billboard?.SetDimensions(paramDouble1, paramDouble2);
    }

    public void SetPosition(Vector3 paramVector)
    {
        if (this.billboard != null)
        {
            this.billboard.Position = paramVector;
        }
    }
}
