using System;
using System.Linq;
using DevExpress.Diagram.Core;
using DevExpress.Utils;
using DevExpress.XtraDiagram;

namespace App.Editors
{
    /// <summary>
    /// Stacks its children vertically and keeps its own height equal to the sum of their heights
    /// plus top and bottom padding, so it grows and shrinks with its contents.
    /// </summary>
    internal class StackedContainer : DiagramContainer
    {
        // layouts children of this container top-to-bottom

        public StackedContainer()
        {
            // Start at zero height, because LayoutItem and the bounds handler add heights
            // incrementally; any starting height would become a permanent offset.
            MinHeight = 0f;
            Height = 0f;
            // Children are placed by this container, so the user may not select, move or resize
            // them directly.
            ItemsCanSelect = false;  
            ItemsCanMove = false;
            ItemsCanResize = false;
        }

        [System.ComponentModel.DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public override ThicknessInfo ContentPadding
        {
            get => base.ActualPaddingF;
            // Only the vertical padding change is applied to Height, because the stacked
            // children's heights are already counted. For example, going from 4+4 to 10+6 adds 8.
            protected set
            {
                ThicknessInfo oldPadding = base.ActualPaddingF;
                base.ActualPaddingF = value;
                // adjust the available height for new padding
                this.Height += (float)(value.Top + value.Bottom - oldPadding.Top - oldPadding.Bottom);
            }
        }

        /// <summary>
        /// Subscribes before laying out, and recomputes the stack from the current Items in order.
        /// The first item resets Height to the padding alone.
        /// </summary>
        protected override void OnAttached(DiagramControl diagram)
        {
            base.OnAttached(diagram);
            diagram.ItemBoundsChanged += this.OnItemBoundsChanged;
            diagram.ItemsResizing += this.OnItemsResizing;
            // lay out the existing child items
            bool isFirst = true;
            foreach(DiagramItem item in Items)
            {
                this.LayoutItem(item, isFirst);
                isFirst = false;
            }
        }

        /// <summary>
        /// Unsubscribes from the same diagram it attached to, so a detached container no longer
        /// reacts to item changes.
        /// </summary>
        protected override void OnDetached(DiagramControl diagram)
        {
            base.OnDetached(diagram);
            diagram.ItemsResizing -= this.OnItemsResizing;
            diagram.ItemBoundsChanged -= this.OnItemBoundsChanged;
        }

        /// <summary>
        /// Appends the item at the bottom of the stack. This is only correct when it is called in
        /// item order, since the position comes from the height accumulated so far.
        /// </summary>
        private void LayoutItem(DiagramItem item, bool isFirst)
        {
            // The first item restarts the running height, so repeated layouts never double-count
            // earlier children.
            if (isFirst)
            {
                // compute the height including the padding for the first item
                this.Height = (float)(ActualPaddingF.Top + ActualPaddingF.Bottom);
            }

            // assign how much width remains within padding
            item.Width = Width - (float)(ActualPaddingF.Left + ActualPaddingF.Right);

            // stretch to the entire width
            item.Anchors |= Sides.Left | Sides.Right;

            // place the item below the items already stacked
            item.Position = new PointFloat(
                0f, 
                this.Height - (float)(ActualPaddingF.Top + ActualPaddingF.Bottom)); 

            // grow by the height of the new item
            this.Height += item.Height;
        }

        /// <summary>
        /// Handles three cases: a child added, a child removed, or a child resized while staying in
        /// this container. Moves between other containers are ignored.
        /// </summary>
        private void OnItemBoundsChanged(object sender, DiagramItemBoundsChangedEventArgs args)
        {
            // A child added to an empty container restarts the stack height, the same as the first
            // item during attach. Otherwise it is placed at its index and its followers move down.
            if (object.Equals(args.NewParent, this) && !object.Equals(args.OldParent, this))
            {
                // a new item has been added to this control
                bool isFirst = !Items.Any(other => !object.Equals(other, args.Item));
                this.LayoutItem(args.Item, isFirst);
                float offset = Items.Take(args.NewIndex).Where(other => !object.Equals(other, args.Item)).Sum(other => other.Height);
                args.Item.Position = new PointFloat(0f, offset);
                foreach(DiagramItem following in Items.Skip(args.NewIndex).Where(other => !object.Equals(other, args.Item)))
                {
                    following.Position = new PointFloat(following.Position.X, following.Position.Y + args.Item.Height);
                }
                return;
            }
            // The removed child's height is subtracted, and every item that followed it moves up
            // by that height. Skip(OldIndex) works because the list has already shrunk, so
            // OldIndex now names the first follower.
            if (object.Equals(args.OldParent, this) && !object.Equals(args.NewParent, this))
            {
                // an item has been removed from this control
                this.Height -= args.OldSize.Height;
                // fill gap
                foreach(DiagramItem following in Items.Skip(args.OldIndex))
                {
                    following.Position = new PointFloat(following.Position.X, following.Position.Y - args.OldSize.Height);
                }
            }
            else if (object.Equals(args.OldParent, this) && object.Equals(args.NewParent, this))
            {
                // an item had its size changed
                float heightChange = args.NewSize.Height - args.OldSize.Height;
                // An unchanged height means neither the container nor the later items need to
                // move.
                if (heightChange == 0)
                {
                    return;
                }
                this.Height += heightChange;
                // Only the items after the resized one shift. SkipWhile finds the resized item,
                // and Skip(1) excludes it.
                foreach(DiagramItem following in Items.SkipWhile(other => !object.Equals(other, args.Item)).Skip(1))
                {
                    following.Position = new PointFloat(following.Position.X, following.Position.Y + heightChange);
                }
            }
        }

        /// <summary>
        /// Keeps the user from resizing this container's height, which is always derived from its
        /// children. Only the width may change.
        /// </summary>
        private void OnItemsResizing(object sender, DiagramItemsResizingEventArgs args)
        {
            ResizingItem resizing = args.Items.FirstOrDefault(this.IsThisContainer);
            if(resizing != null)
            {
                resizing.NewSize = new System.Drawing.SizeF(resizing.NewSize.Width, resizing.OldSize.Height);
            }
        }

        private bool IsThisContainer(ResizingItem resizing)
        {
            return object.Equals(resizing.Item, this);
        }

    }
}
