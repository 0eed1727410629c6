/*
 * Concrete manager for handle markers: 12-pixel points drawn with the vertex handle material and
 * created as LimePointDisplayItem.
 */
using App.Experimentation;
using AldaLix;

namespace App.ChartHosting;

internal class BillboardManager : BillboardManagerBase
{
    /// <summary>
    /// These fields are static, so the resolved material names and the set counter are shared by
    /// every BillboardManager. Materials are resolved once, and set names stay unique across
    /// instances.
    /// </summary>
    private static string globalMaterialName;
    private static string globalOrthoMaterialName;
    private static int objectCounter = 0;

    public BillboardManager(SceneDisplay display)
        : base(display)
    {
    }

    protected override string BaseMaterialName
    {
        get { return "HandleBillboardSet::"; }
    }

    protected override string PointMaterialName
    {
        get { return MaterialNames.VertexHandleMaterial; }
    }

    protected override string GlobalMaterialName
    {
        get { return globalMaterialName; }
        set { globalMaterialName = value; }
    }

    protected override string GlobalOrthoMaterialName
    {
        get { return globalOrthoMaterialName; }
        set { globalOrthoMaterialName = value; }
    }

    protected override int NextObjectID
    {
        get { return objectCounter += 1; }
    }

    protected override int SizeCore
    {
        get { return 12; }
    }

    /// <summary>
    /// Two groups above the main queue. Ogre renders queue groups in ascending order, so handles
    /// draw after main-queue geometry.
    /// </summary>
    protected override byte RenderQueueGroup
    {
        get { return (byte)(base.host.GetEngine().GetRenderQueueIds().RENDER_QUEUE_MAIN + 2); }
    }

    protected override DisplayItem CreateDisplayable(Vector3 pos)
    {
        return new LimePointDisplayItem(this, pos);
    }
}
