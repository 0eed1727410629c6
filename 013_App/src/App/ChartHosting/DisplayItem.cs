/*
 * Point marker owned by a billboard manager and drawn through one of two shapes picked by the
 * host. A camera-relative host gets a per-item scene node; otherwise the marker is a billboard in
 * a shared set. The shape is drawn at WorldPosition plus an offset that the manager's viewport
 * update sets, and it is destroyed and rebuilt when the user layer is hidden or shown. Color,
 * selection and moves forward to the shape and ask the host for a new frame.
 */
using System.Drawing;
using App;
using App.ModelHelper;
using AgentPopulations;
using AldaLix;

namespace App.ChartHosting;

internal abstract class DisplayItem : IDrawingElement
{
    private BillboardManagerBase manager;
    private IShape shape;
    private Vector3 position;
    private Vector3 offset;
    private IPositionedObject positionedObject;
    protected abstract Color DefaultColor { get; }

    public DisplayItem(BillboardManagerBase manager, Vector3 paramVector)
    {
        this.manager = manager;
        this.position = paramVector;
        // The shape must exist before ApplyColor runs, because ApplyColor does nothing without
        // one.
        this.CreateShape();
        this.ApplyColor(this.DefaultColor);
    }

    protected BillboardManagerBase GetManager()
    {
        return this.manager;
    }

    internal void SetSize(double paramDouble)
    {
        if (this.shape != null)
        {
            this.shape.SetDimensions(paramDouble, paramDouble);
        }
    }

    protected void ApplyColor(Color paramColor)
    {
        if (this.shape == null)
        {
            return;
        }
        this.shape.SetColor(paramColor);
        this.manager.GetHost().RaiseFrame();
    }

    protected virtual Color SelectedColor
    {
        get { return this.DefaultColor; }
    }

    protected virtual void UpdateColor()
    {
    }

    /// <summary>
    /// Recolors only when the subclass gives a distinct selected color; otherwise selection leaves
    /// the marker unchanged.
    /// </summary>
    public virtual void SetSelected(bool paramBoolean)
    {
        if (this.DefaultColor != this.SelectedColor)
        {
            if (paramBoolean)
            {
                this.ApplyColor(this.SelectedColor);
                return;
            }
            this.ApplyColor(this.DefaultColor);
        }
    }

    public Vector3 GetPosition()
    {
        return this.position;
    }

    public virtual Vector3 WorldPosition
    {
        get { return this.GetPosition(); }
    }

    /// <summary>
    /// Draws at WorldPosition, which subclasses may override, plus the current offset.
    /// </summary>
    protected void UpdateHandlePosition()
    {
        if (this.shape == null)
        {
            return;
        }
        this.shape.SetPosition(this.WorldPosition + this.offset);
    }

    internal void SetOffset(Vector3 paramVector)
    {
        this.offset = paramVector;
        this.UpdateHandlePosition();
    }

    public void MoveTo(Vector3 paramVector)
    {
        this.position = paramVector;
        this.UpdateHandlePosition();
        this.manager.GetHost().RaiseFrame();
    }

    /// <summary>
    /// Returns true only when a new shape was built, so SetUserLayerVisible knows to restore color
    /// and position. The new shape starts at the raw position without the offset.
    /// </summary>
    private bool CreateShape()
    {
        if (this.shape != null)
        {
            return false;
        }
        if (this.manager.GetHost().IsCameraRelative())
        {
            this.shape = new SceneNodeDisplayItem(this.manager, this.position);
        }
        else
        {
            this.shape = new BillboardDisplayItem(this.manager, this.position);
        }
        return true;
    }

    private bool DestroyShape()
    {
        if (this.shape == null)
        {
            return false;
        }
        this.shape.Destroy(this.manager);
        this.shape = null;
        return true;
    }

    /// <summary>
    /// Runs only once: manager is cleared afterwards, and later calls see a null manager. The host is
    /// read before that, so a frame can still be raised.
    /// </summary>
    public void Destroy()
    {
        if (this.manager != null)
        {
            var viz = this.manager.GetHost();
            // Leaving the manager's list first stops picking and viewport sizing from reaching
            // this item.
            this.manager.RemoveDisplayable(this);
            this.DestroyShape();
            this.manager = null;
            viz.RaiseFrame();
        }
    }

    public IPositionedObject Object
    {
        get { return this.positionedObject; }
        set { this.positionedObject = value; }
    }

    /// <summary>
    /// Showing rebuilds the shape and reapplies color and position, and hiding destroys it. A call
    /// in the state the item is already in does nothing, not even a frame request.
    /// </summary>
    public void SetUserLayerVisible(bool paramBoolean)
    {
        if (paramBoolean)
        {
            if (CreateShape())
            {
                UpdateColor();
                this.UpdateHandlePosition();
                manager.GetHost().RaiseFrame();
                return;
            }
        }
        else if (this.DestroyShape())
        {
            manager.GetHost().RaiseFrame();
        }
    }
}
