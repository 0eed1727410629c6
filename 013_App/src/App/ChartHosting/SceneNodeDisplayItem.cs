/*
 * Shape for a marker with its own billboard set on its own child scene node under the root. The
 * billboard sits at the node's origin, so moving the marker moves the node rather than the
 * billboard. Destroy tears down in reverse order: billboard, attachment, node, then the set.
 */
using System.Drawing;
using App;
using OgreBindingInterfaces;
using AldaLix;

namespace App.ChartHosting;

internal class SceneNodeDisplayItem : IShape
{
    private readonly IOgreBillboardSet billboardSet;
    private readonly IOgreSceneNode sceneNode;
    private readonly IOgreBillboard billboard;

    public SceneNodeDisplayItem(BillboardManagerBase manager, Vector3 paramVector)
    {
        // This set is never in the manager's shared list, so ReleaseSet always destroys it when
        // the item goes.
        this.billboardSet = manager.CreateBillboardSet2(1.0);
        this.sceneNode = manager.GetHost().GetSceneManager().RootSceneNode.CreateChildSceneNode();
        this.sceneNode.AttachObject(this.billboardSet);
        this.sceneNode.Position = paramVector;
        this.billboard = this.billboardSet.CreateBillboard(Vector3.ZERO);
    }

    public void Destroy(BillboardManagerBase manager)
    {
        this.billboardSet.RemoveBillboard(this.billboard);
        this.sceneNode.DetachObject(this.billboardSet);
        manager.GetHost().GetSceneManager().RootSceneNode.RemoveChild(this.sceneNode);
        manager.GetHost().GetSceneManager().DestroySceneNode(this.sceneNode.Name);
        manager.ReleaseSet(this.billboardSet);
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
        this.sceneNode.Position = paramVector;
    }
}
