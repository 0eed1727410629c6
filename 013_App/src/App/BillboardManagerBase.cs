/*
 * Manages screen-sized point markers drawn as billboards for a scene display. Subclasses supply
 * material names, an ID source and a pixel size, and AddDisplayable creates items through
 * CreateDisplayable and keeps them for picking and per-frame sizing. Items draw either into shared
 * billboard sets handed out by GetAvailableSet or into per-item sets from CreateBillboardSet2, and
 * give them back through ReleaseBillboard or ReleaseSet. Before each subscribed viewport updates,
 * the sets are switched between perspective and orthographic materials when vertex programs are
 * available; otherwise each item is resized and offset on the CPU.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.ChartHosting;
using App.ModelHelper;
using OgreBindingInterfaces;
using AldaLix;

namespace App;

internal abstract class BillboardManagerBase
{
    public const double OffsetHeight = 0.5;

    protected readonly SceneDisplay host;
    /// <summary>
    /// Cached capability results: null until the first query, after which this instance never asks
    /// the render system again.
    /// </summary>
    private bool? vertexProgramsSupported;
    private bool? fragmentProgramsSupported;
    /// <summary>
    /// Cap per shared set. GetAvailableSet starts a new set once every existing shared set holds
    /// this many, so the 8001st marker goes into a second set.
    /// </summary>
    private const int MaxBillboardsPerSet = 8000;
    private const string DefaultFragmentProgram = "Dorvetec/PS/SimpleTextureWithLightingVertexColorAlpha";
    protected abstract string BaseMaterialName { get; }
    protected abstract int NextObjectID { get; }
    protected abstract int SizeCore { get; }
    /// <summary>
    /// Pixel size after the overlay scale, truncated to int. A SizeCore of 12 gives 18 at scale
    /// 1.5, and 13 at scale 1.1 (13.2 truncated).
    /// </summary>
    protected int ScaledSize()
    {
        return (int)(SizeCore * SceneOverlayManager.OverlayScale.GetScale());
    }
    protected abstract DisplayItem CreateDisplayable(Vector3 p0);
    protected abstract string PointMaterialName { get; }
    protected abstract string GlobalMaterialName { get; set; }
    protected abstract string GlobalOrthoMaterialName { get; set; }
    /// <summary>
    /// Every set made by CreateBillboardSet2, shared or per-item, and UpdateViewport switches their
    /// material. sharedSets is the subset handed out by GetAvailableSet, kept in creation order.
    /// </summary>
    private readonly HashSet<IOgreBillboardSet> billboardSets = [];
    private readonly List<IOgreBillboardSet> sharedSets = [];
    private List<DisplayItem> displayables = [];

    public BillboardManagerBase(SceneDisplay display)
    {
        this.host = display;
    }

    /// <summary>
    /// Must be called for each viewport the markers appear in. Without it, neither the material
    /// switch nor the CPU sizing runs for that viewport.
    /// </summary>
    public void SubscribeViewport(IOgreViewport param)
    {
        param.PreViewportUpdate += this.OnPreViewportUpdate;
    }

    public void UnsubscribeViewport(IOgreViewport param)
    {
        param.PreViewportUpdate -= this.OnPreViewportUpdate;
    }

    private void OnPreViewportUpdate(IOgreViewport viewport)
    {
        this.UpdateViewport(viewport);
    }

    /// <summary>
    /// With vertex programs only the material changes, chosen by projection. Sizes are left alone,
    /// since sets were created with zero dimensions and the pixel size is baked into the material.
    /// Otherwise each item is resized so its billboard covers ScaledSize pixels at its own depth.
    /// </summary>
    protected virtual void UpdateViewport(IOgreViewport param)
    {
        if (this.UsesVertexPrograms())
        {
            foreach (IOgreBillboardSet bset in this.billboardSets)
            {
                if (param.Camera.ProjectionType == OgreCameraProjection.Orthographic)
                {
                    bset.MaterialName = this.GetOrthoMaterialName();
                }
                else
                {
                    bset.MaterialName = this.GetPerspectiveMaterialName();
                }
            }
            return;
        }
        if (this.displayables == null)
        {
            return;
        }
        // An orthographic view lifts markers 0.5 up the Y axis. A perspective view pulls them 0.5
        // units toward the camera, against its view direction.
        Vector3 zero = new Vector3(0.0, 0.5, 0.0);
        if (param.Camera.ProjectionType != OgreCameraProjection.Orthographic)
        {
            zero = (-param.Camera.Direction).NormalisedCopy * 0.5;
        }
        foreach (DisplayItem disp in this.displayables)
        {
            // Half the pixel size is converted to world units at the item's position, then
            // doubled. An 18 pixel marker asks for the world distance of 9 pixels and sets both
            // dimensions to twice that.
            double a = CameraGeometry.PixelsToWorldDistance(this.ScaledSize() / 2, disp.GetPosition(), param);
            disp.SetSize(a * 2.0);
            disp.SetOffset(zero);
        }
    }

    internal SceneDisplay GetHost()
    {
        return this.host;
    }

    protected bool UsesVertexPrograms()
    {
        // Vertex programs count only if the render system can run them and supports one of the
        // listed vertex shader profiles.
        if (!this.vertexProgramsSupported.HasValue)
        {
            this.vertexProgramsSupported = this.host.GetEngine().EnsureRoot().ActiveRenderSystem.CanDoVertexProgram && (this.host.GetEngine().EnsureRoot().ActiveRenderSystem.IsShaderProfileSupported("vs_4_0") || this.host.GetEngine().EnsureRoot().ActiveRenderSystem.IsShaderProfileSupported("vs_2_0") || this.host.GetEngine().EnsureRoot().ActiveRenderSystem.IsShaderProfileSupported("arbvp1"));
        }
        return this.vertexProgramsSupported.Value;
    }

    protected bool UsesFragmentPrograms()
    {
        // Fragment support means any of the listed pixel shader profiles, and the result is cached
        // like the vertex one.
        if (!this.fragmentProgramsSupported.HasValue)
        {
            this.fragmentProgramsSupported = this.host.GetEngine().EnsureRoot().ActiveRenderSystem.IsShaderProfileSupported("ps_4_0") || this.host.GetEngine().EnsureRoot().ActiveRenderSystem.IsShaderProfileSupported("ps_2_0") || this.host.GetEngine().EnsureRoot().ActiveRenderSystem.IsShaderProfileSupported("arbfp1") || this.host.GetEngine().EnsureRoot().ActiveRenderSystem.IsShaderProfileSupported("fp20");
        }
        return this.fragmentProgramsSupported.Value;
    }

    protected virtual uint VisibilityFlags => 1u;

    protected virtual byte RenderQueueGroup => (byte)this.host.GetEngine().GetRenderQueueIds().RENDER_QUEUE_MAIN;

    /// <summary>
    /// Names the set from BaseMaterialName plus a fresh NextObjectID, so "HandleBillboardSet::" and
    /// 3 give "HandleBillboardSet::3". The set is registered in billboardSets but not attached to
    /// any node, so callers attach it.
    /// </summary>
    internal IOgreBillboardSet CreateBillboardSet2(double parama)
    {
        IOgreBillboardSet ogreBillboardSet = this.host.GetSceneManager().CreateBillboardSet(this.BaseMaterialName + this.NextObjectID);
        ogreBillboardSet.VisibilityFlags = this.VisibilityFlags;
        ogreBillboardSet.RenderQueueGroup = this.RenderQueueGroup;
        if (this.UsesVertexPrograms())
        {
            ogreBillboardSet.SetDefaultDimensions(0.0, 0.0);
        }
        else
        {
            ogreBillboardSet.SetDefaultDimensions(ScaledSize(), ScaledSize());
        }

        ogreBillboardSet.MaterialName = this.GetPerspectiveMaterialName();
        ogreBillboardSet.CastShadows = false;
        // Bounds are set explicitly from (-p,0,-p) to (p,p,p) with radius p. For example, p = 1
        // gives a box two units wide and one unit tall resting on y = 0.
        ogreBillboardSet.SetBounds(new AxisAlignedBox(new Vector3(-parama, 0.0, -parama), new Vector3(parama, parama, parama)), parama);
        this.billboardSets.Add(ogreBillboardSet);
        return ogreBillboardSet;
    }

    /// <summary>
    /// Destroys a set and drops it from billboardSets unless it is a shared set still holding
    /// billboards. Null is ignored. Per-item sets are never in sharedSets, so they are always
    /// destroyed.
    /// </summary>
    internal void ReleaseSet(IOgreBillboardSet param)
    {
        if (param == null || this.IsSetInUse(param))
        {
            return;
        }
        this.billboardSets.Remove(param);
        this.host.GetSceneManager().DestroyBillboardSet(param);
    }

    private bool IsSetInUse(IOgreBillboardSet param)
    {
        foreach (IOgreBillboardSet ogreBillboardSet in this.sharedSets)
        {
            if (ogreBillboardSet == param && ogreBillboardSet.BillboardCount > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first shared set with room. When none has room, or none exists, it creates a new
    /// set sized by the engine's render budget, attaches it to the root scene node and appends it
    /// to sharedSets.
    /// </summary>
    internal IOgreBillboardSet GetAvailableSet()
    {
        foreach (IOgreBillboardSet ogreBillboardSet in this.sharedSets)
        {
            if (ogreBillboardSet.BillboardCount < MaxBillboardsPerSet)
            {
                return ogreBillboardSet;
            }
        }
        IOgreBillboardSet ogreBillboardSet2 = this.CreateBillboardSet2(this.GetHost().GetEngine().GetRenderBudget());
        this.host.GetSceneManager().RootSceneNode.AttachObject(ogreBillboardSet2);
        this.sharedSets.Add(ogreBillboardSet2);
        return ogreBillboardSet2;
    }

    /// <summary>
    /// An emptied shared set is destroyed only while another shared set remains, so the last shared
    /// set stays alive even with no billboards. It leaves sharedSets before ReleaseSet, which then
    /// finds it unused.
    /// </summary>
    internal void ReleaseBillboard(IOgreBillboard param, IOgreBillboardSet param2)
    {
        param2.RemoveBillboard(param);
        if (param2.BillboardCount == 0 && this.sharedSets.Count > 1)
        {
            this.sharedSets.Remove(param2);
            this.ReleaseSet(param2);
        }
    }

    protected virtual string PerspectiveVertexProgram
    {
        get { return @"Dorvetec/VS/OffsetSphere"; }
    }

    protected virtual string OrthoVertexProgram
    {
        get { return @"Dorvetec/VS/OffsetUp"; }
    }
    protected virtual string FragmentProgram
    {
        get { return null; }
    }

    /// <summary>
    /// Resolves both material names once and stores them through the abstract properties, which a
    /// subclass may keep static so all its instances share them. With vertex programs, a material
    /// named PointMaterialName plus "::GivenSize" or "::GivenSize_Ortho" is created if absent. It
    /// carries the vertex program, FragmentProgram or the default one, and ScaledSize at that
    /// moment. Without vertex programs, both names fall back to the plain point material.
    /// </summary>
    private void EnsureMaterials()
    {
        if (this.GlobalMaterialName == null)
        {
            if (UsesVertexPrograms())
            {
                var name = string.Concat(this.PointMaterialName, "::GivenSize");
                // An existing material is reused as it is, so its baked size is whatever
                // ScaledSize was when the material was first created.
                if (!host.GetEngine().GetMaterialManager().Exists(name))
                    host.GetEngine().GetMaterialManager().CreatePointWithVertexProgram(name,
                        PointMaterialName, PerspectiveVertexProgram, FragmentProgram ?? DefaultFragmentProgram, this.ScaledSize());
                this.GlobalMaterialName = name;
            }
            else
            {
                this.GlobalMaterialName = this.PointMaterialName;
            }
        }
        if (this.GlobalOrthoMaterialName == null)
        {
            if (UsesVertexPrograms())
            {
                var name = string.Concat(this.PointMaterialName, "::GivenSize_Ortho");
                if (!host.GetEngine().GetMaterialManager().Exists(name))
                    host.GetEngine().GetMaterialManager().CreatePointWithVertexProgram(name,
                        PointMaterialName, OrthoVertexProgram, FragmentProgram ?? DefaultFragmentProgram, this.ScaledSize());
                this.GlobalOrthoMaterialName = name;
            }
            else
            {
                this.GlobalOrthoMaterialName = this.PointMaterialName;
            }
        }
    }

    private string GetPerspectiveMaterialName()
    {
        this.EnsureMaterials();
        return this.GlobalMaterialName;
    }

    private string GetOrthoMaterialName()
    {
        this.EnsureMaterials();
        return this.GlobalOrthoMaterialName;
    }

    protected void ForEachDisplayable(Action<DisplayItem> paramAction)
    {
        displayables.ForEach(paramAction);
    }

    /// <summary>
    /// The item is kept for UpdateViewport sizing and for picking until RemoveDisplayable is
    /// called.
    /// </summary>
    public DisplayItem AddDisplayable(Vector3 paramVector)
    {
        var item = CreateDisplayable(paramVector);
        this.displayables.Add(item);
        return item;
    }

    internal void RemoveDisplayable(DisplayItem item)
    {
        this.displayables.Remove(item);
    }

    /// <summary>
    /// Tests every displayable against the ray and passes all hits, in insertion order, to
    /// SelectHit. The two doubles scale viewport coordinates in TestDisplayable.
    /// </summary>
    public PlacedReference PickDisplayable(Ray paramRay, IOgreCamera paramIOgreCamera, double paramDouble1, double paramDouble2)
    {
        var list = new List<PlacedReference>();
        foreach (var displayable in this.displayables)
        {
            var item = TestDisplayable(displayable, displayable.WorldPosition, this.ScaledSize(), paramRay, paramIOgreCamera, paramDouble1, paramDouble2);
            if (item.Handle != null)
            {
                list.Add(item);
            }
        }
        return SelectHit(list);
    }

    /// <summary>
    /// Overridable choice among hits; the base version takes the first.
    /// </summary>
    protected virtual PlacedReference SelectHit(IEnumerable<PlacedReference> paramIEnumerator)
    {
        return paramIEnumerator != null ? paramIEnumerator.FirstOrDefault() : PlacedReference.Empty;
    }

    /// <summary>
    /// Intersects the ray with a plane through the item that faces the camera, then projects both
    /// the hit and the item into the viewport and scales them by param6 and param7. It counts a hit
    /// when they lie within half the size. With size 18 the radius is 9, so an offset of (6, 8),
    /// length 10, misses. Integer division makes size 17 give a radius of 8 too.
    /// </summary>
    private static PlacedReference TestDisplayable(IDrawingElement param, Vector3 param2, int param3, Ray param4, IOgreCamera param5, double param6, double param7)
    {
        var pair = param4.Intersects(new Plane(-param5.Direction, param2));
        if (pair.first)
        {
            var point = param4.GetPoint(pair.second);
            var vector = CameraGeometry.WorldToViewport(param5, point);
            var vector2 = CameraGeometry.WorldToViewport(param5, param2);
            // If either point is off screen, there is no hit.
            if (vector != CameraGeometry.OffscreenPoint && vector2 != CameraGeometry.OffscreenPoint)
            {
                vector.x *= param6;
                vector.y *= param7;
                vector2.x *= param6;
                vector2.y *= param7;
                if ((vector2 - vector).Length <= param3 / 2)
                {
                    return new PlacedReference(param, point);
                }
            }
        }
        // A null handle marks a miss, and PickDisplayable filters on it.
        return new PlacedReference(null, Vector3.ZERO);
    }
}
