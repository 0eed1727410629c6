// Stand-in for DevExpress XtraDiagram: the items of a diagram (shapes, images, containers, lists, connectors) with
// their position, size, appearance and data bindings, and the collections that hold them.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using DevExpress.Diagram.Core;
using DevExpress.Utils;

namespace DevExpress.XtraDiagram
{
    public class DiagramAppearanceObject : AppearanceObject
    {
        public int BorderSize { get; set; } = 1;
    }

    public class DiagramBinding
    {
        public DiagramBinding() { }

        public DiagramBinding(string propertyName, string expression)
        {
            PropertyName = propertyName;
            Expression = expression;
        }

        public string PropertyName { get; set; }
        public string Expression { get; set; }
    }

    public class DiagramBindingCollection : Collection<DiagramBinding>
    {
    }

    public class DiagramItem : Component
    {
        private PointFloat position;
        private SizeF size = new SizeF(100, 75);

        public DiagramAppearanceObject Appearance { get; } = new DiagramAppearanceObject();
        public DiagramBindingCollection Bindings { get; } = new DiagramBindingCollection();
        public object Tag { get; set; }
        public object DataContext { get; set; }
        public string Name { get; set; } = string.Empty;
        public Sides Anchors { get; set; }
        public float MinHeight { get; set; }
        public float MinWidth { get; set; }
        public bool? CanSnapToThisItem { get; set; }
        public bool CanCopy { get; set; } = true;
        public bool? CanCopyWithoutParent { get; set; }
        public bool? CanMove { get; set; }
        public bool? CanResize { get; set; }
        public bool? CanRotate { get; set; }
        public bool? CanSelect { get; set; }
        public bool? CanSnapToOtherItems { get; set; }
        public bool? CanEdit { get; set; }
        public bool CanDelete { get; set; } = true;
        public DiagramShapeStyleId ThemeStyleId { get; set; }
        public DiagramThemeColorId? ForegroundId { get; set; }
        public DiagramThemeColorId? StrokeId { get; set; }
        public DiagramThemeColorId? BackgroundId { get; set; }
        public System.Windows.Forms.Padding Padding { get; set; }
        public PointCollection ConnectionPoints { get; set; } = new PointCollection();
        public DiagramItem ParentItem { get; internal set; }
        public DiagramControl Diagram { get; internal set; }
        public bool AffectedByLayoutAlgorithms { get; set; } = true;
        public float Angle { get; set; }

        public PointFloat Position
        {
            get => position;
            set
            {
                position = value;
                Diagram?.Invalidate();
            }
        }

        public float X
        {
            get => position.X;
            set => Position = new PointFloat(value, position.Y);
        }

        public float Y
        {
            get => position.Y;
            set => Position = new PointFloat(position.X, value);
        }

        public SizeF Size
        {
            get => size;
            set
            {
                var old = size;
                size = new SizeF(value.Width, Math.Max(MinHeight, value.Height));
                if (old != size)
                    Diagram?.RaiseItemBoundsChanged(this, old);
            }
        }

        public float Width
        {
            get => size.Width;
            set => Size = new SizeF(value, size.Height);
        }

        public float Height
        {
            get => size.Height;
            set => Size = new SizeF(size.Width, value);
        }

        /// <summary>The index of the item in its parent's items.</summary>
        internal int Index => (ParentItem as DiagramContainer)?.Items.IndexOf(this) ?? Diagram?.Items.IndexOf(this) ?? -1;

        protected virtual void OnAttached(DiagramControl diagram) { }

        protected virtual void OnDetached(DiagramControl diagram) { }

        internal void Attach(DiagramControl diagram)
        {
            if (Diagram == diagram)
                return;
            Diagram = diagram;
            if (this is DiagramContainer container)
                foreach (var child in container.Items)
                    child.Attach(diagram);
            OnAttached(diagram);
        }

        internal void Detach()
        {
            var diagram = Diagram;
            if (diagram == null)
                return;
            if (this is DiagramContainer container)
                foreach (var child in container.Items)
                    child.Detach();
            Diagram = null;
            OnDetached(diagram);
        }

        /// <summary>A copy of the item (settings, appearance and bindings; a container's items too).</summary>
        internal virtual DiagramItem CloneItem()
        {
            var clone = (DiagramItem)Activator.CreateInstance(GetType());
            clone.position = position;
            clone.size = size;
            clone.Tag = Tag;
            clone.Anchors = Anchors;
            clone.Padding = Padding;
            clone.Appearance.Assign(Appearance);
            clone.Appearance.BorderSize = Appearance.BorderSize;
            clone.ConnectionPoints = new PointCollection(ConnectionPoints);
            foreach (var binding in Bindings)
                clone.Bindings.Add(new DiagramBinding(binding.PropertyName, binding.Expression));
            return clone;
        }
    }

    public class DiagramShape : DiagramItem
    {
        public string Content { get; set; } = string.Empty;
        public ShapeDescription Shape { get; set; } = BasicShapes.Rectangle;

        internal override DiagramItem CloneItem()
        {
            var clone = (DiagramShape)base.CloneItem();
            clone.Content = Content;
            clone.Shape = Shape;
            return clone;
        }
    }

    public class DiagramImage : DiagramItem
    {
        public Image Image { get; set; }
        public object ImageData { get => Image; set => Image = value as Image; }
        public StretchMode StretchMode { get; set; }

        internal override DiagramItem CloneItem()
        {
            var clone = (DiagramImage)base.CloneItem();
            clone.Image = Image;
            clone.StretchMode = StretchMode;
            return clone;
        }
    }

    public class DiagramItemCollection : Collection<DiagramItem>
    {
        private readonly DiagramControl diagram;
        private readonly DiagramContainer container;

        internal DiagramItemCollection(DiagramControl diagram, DiagramContainer container)
        {
            this.diagram = diagram;
            this.container = container;
        }

        private DiagramControl OwnerDiagram => diagram ?? container?.Diagram;

        public void AddRange(DiagramItem[] items)
        {
            foreach (var item in items)
                Add(item);
        }

        protected override void InsertItem(int index, DiagramItem item)
        {
            var oldParent = item.ParentItem;
            base.InsertItem(index, item);
            item.ParentItem = container;
            var owner = OwnerDiagram;
            if (owner != null)
            {
                item.Attach(owner);
                owner.RaiseItemBoundsChanged(item, oldParent, container, -1, index, item.Size, item.Size);
                owner.Invalidate();
            }
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.ParentItem = null;
            var owner = OwnerDiagram;
            if (owner != null)
            {
                owner.RaiseItemBoundsChanged(item, container, null, index, -1, item.Size, item.Size);
                item.Detach();
                owner.Invalidate();
            }
        }

        protected override void ClearItems()
        {
            while (Count > 0)
                RemoveItem(Count - 1);
        }
    }

    public class DiagramContainer : DiagramItem
    {
        internal const float HeaderHeight = 28;
        private ThicknessInfo padding;

        public DiagramContainer()
        {
            Items = new DiagramItemCollection(null, this);
        }

        public DiagramItemCollection Items { get; }
        public bool ShowHeader { get; set; }
        public string Header { get; set; } = string.Empty;
        public ContainerDragMode DragMode { get; set; }
        public ShapeDescription Shape { get; set; } = StandardContainers.Classic;
        public bool CanCollapse { get; set; }
        public bool IsCollapsed { get; set; }
        public bool CanAddItems { get; set; } = true;
        public bool ItemsCanAttachConnectorBeginPoint { get; set; } = true;
        public bool ItemsCanAttachConnectorEndPoint { get; set; } = true;
        public bool ItemsCanChangeParent { get; set; } = true;
        public bool ItemsCanCopyWithoutParent { get; set; } = true;
        public bool ItemsCanDeleteWithoutParent { get; set; } = true;
        public bool ItemsCanEdit { get; set; } = true;
        public bool ItemsCanMove { get; set; } = true;
        public bool ItemsCanResize { get; set; } = true;
        public bool ItemsCanRotate { get; set; } = true;
        public bool ItemsCanSelect { get; set; } = true;
        public bool ItemsCanSnapToOtherItems { get; set; } = true;
        public bool ItemsCanSnapToThisItem { get; set; } = true;
        public bool MoveWithSubordinates { get; set; } = true;
        public string TemplateName { get; set; }

        public virtual ThicknessInfo ContentPadding
        {
            get => padding;
            protected set => padding = value;
        }

        /// <summary>The padding in force around the items.</summary>
        public ThicknessInfo ActualPaddingF
        {
            get => padding;
            protected set
            {
                padding = value;
                Diagram?.Invalidate();
            }
        }

        /// <summary>Where the items' coordinates start, in the container's own coordinates.</summary>
        internal PointF ContentOrigin => new PointF((float)padding.Left, (ShowHeader ? HeaderHeight : 0) + (float)padding.Top);

        internal override DiagramItem CloneItem()
        {
            var clone = (DiagramContainer)base.CloneItem();
            clone.ShowHeader = ShowHeader;
            clone.Header = Header;
            clone.padding = padding;
            foreach (var item in Items)
                clone.Items.Add(item.CloneItem());
            return clone;
        }
    }

    public class DiagramList : DiagramContainer
    {
        public System.Windows.Forms.Orientation Orientation { get; set; } = System.Windows.Forms.Orientation.Vertical;
    }

    public class DiagramConnector : DiagramItem
    {
        public DiagramItem BeginItem { get; set; }
        public DiagramItem EndItem { get; set; }
        public ConnectorType Type { get; set; }
        public string BeginLeftLabel { get; set; }
        public string BeginRightLabel { get; set; }
        public string EndLeftLabel { get; set; }
        public string EndRightLabel { get; set; }
        public string Content { get; set; }
        public double BeginLabelArrowOffset { get; set; }
        public double EndLabelArrowOffset { get; set; }
        public bool CanDragBeginPoint { get; set; } = true;
        public bool CanDragEndPoint { get; set; } = true;
        public bool CanChangeRoute { get; set; } = true;
    }
}
