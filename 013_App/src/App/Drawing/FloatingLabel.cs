/*
 * A text label placed at a point in the model. It can be moved, edited in the property grid,
 * persisted as XML, and shown through a nested display that draws it as a scene label. Changes
 * made through Text, Center or Offset are reported to the owning ChangeKind as object changes. The
 * label starts with the text "Text" and has no handles. Its bounding box depends only on the
 * center, whatever the text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AgentPopulations;
using App.Expressions;
using App.ModelHelper;
using Displays;
using Parsing;
using AldaLix;

namespace App.Drawing
{
    internal class FloatingLabel : IDisplayContainer, IPositionedObject, global::PropertyGrid.IGridObject, IXmlPersistable, global::PropertyGrid.IOwnershipCheck, ILockable
    {
        /// <summary>
        /// This is the change owner given at construction. It receives change notifications,
        /// removal requests and layer lookups and assignments for this label.
        /// </summary>
        private ChangeKind owner;
        private Vector3 center;
        public const string ElementName = "FloatingLabel";
        private bool editsLocked;
        /// <summary>
        /// Starts as TextKey, which is "Text". Static fields are initialized before any instance is
        /// created, so the value is already set here.
        /// </summary>
        private string text = TextKey;

        public FloatingLabel(Vector3 center, ChangeKind owner)
        {
            this.owner = owner;
            this.center = center;
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                // Every assignment is reported to the owner, including setting the same text
                // again.
                owner.NotifyChanged((IDisplayContainer)this, ChangeKind.ObjectChangeKind.EfD, true);
            }
        }

        public Vector3 Center
        {
            get
            {
                return center;
            }
            set
            {
                center = value;
                owner.NotifyChanged((IDisplayContainer)this, ChangeKind.ObjectChangeKind.EfD, true);
            }
        }

        /// <summary>
        /// Removes the label through the owner it was created with.
        /// </summary>
        public void Delete(ChangeKind changeOwner)
        {
            owner.B((IDisplayContainer)this, ChangeKind.RemoveKind.EFX);
        }

        /// <summary>
        /// A label has no handles to drag, so callers get null rather than an empty list.
        /// </summary>
        public List<ILinkNode> Handles
        {
            get
            {
                return null;
            }
        }

        public IDisplayInstance CreateDisplayInstance(IModelScene scene, ChangeKind displayOwner, DisplayRole role, Vector3 offset)
        {
            return new LabelDisplay(this, scene, displayOwner, offset);
        }

        public AxisAlignedBox BoundingBox
        {
            get
            {
                // The box has a fixed size around the center and does not grow with the text.
                AxisAlignedBox box = new AxisAlignedBox();
                box.SetExtents(center - Vector3.UNIT_SCALE, center + Vector3.UNIT_SCALE);
                return box;
            }
        }

        /// <summary>
        /// Moves by delta and notifies the owner once. The alignment argument does not change the
        /// result.
        /// </summary>
        public void Offset(Vector3 delta, SymbolAlignment alignment)
        {
            center += delta;
            owner.NotifyChanged((IDisplayContainer)this, ChangeKind.ObjectChangeKind.EfD, true);
        }

        public Vector3 Position
        {
            get
            {
                return center;
            }
        }

        public string GetGridObjectClassName()
        {
            return global::Presentation.BitmapFactory.W();
        }

        public string GetGridObjectDescription()
        {
            return global::Presentation.BitmapFactory.v();
        }

        public string GetGridObjectInstanceName()
        {
            return Text;
        }

        public global::PropertyGrid.GridItemList GetGridPropertyItemList(global::PropertyGrid.GridItemList items, global::App.Model.PropertyGridContext context)
        {
            // Adds one category with one string row whose getter and setter go through Text, so a
            // grid edit notifies the owner like any other text change.
            global::PropertyGrid.PropertyGridItem category = items.AddCategory(global::AddInContexts.ResourceStrings.cS());
            items.Add(new global::PropertyGrid.PropertyGridItem(
                global::Presentation.BitmapFactory.bc(),
                category,
                (object)Text,
                (object)TextKey,
                Dorvetec.PropertyGridFeel.none,
                global::Presentation.BitmapFactory.bE(),
                (global::PropertyGrid.IGridProperty)new global::ValueProviders.GridPropertyBase<string>(
                    () => Text,
                    value => Text = value,
                    (global::PropertyGrid.PropertyValidator<string>)null,
                    (Func<string[]>)null,
                    (Func<string>)null,
                    (Func<bool>)null,
                    (Func<bool>)null,
                    (Func<global::PropertyGrid.IObjectCollection>)null,
                    (Func<System.Drawing.Color>)null)));
            return items;
        }

        /// <summary>
        /// Center, Layer and Locked are written through the helper and read back by ReadAttributes.
        /// Text is a child element written only when non-empty, so an empty text read into a fresh
        /// label comes back as the initial "Text".
        /// </summary>
        public void WriteToXml(XmlWriter writer, ModelWriter helper)
        {
            writer.WriteStartElement(ElementName);
            XmlHelper.a(writer, "Center", GeometryConverter.FormatVector(Center));
            XmlHelper.B(writer, "Layer", owner.GetLayer(this));
            XmlHelper.A(writer, "Locked", EditsLocked);
            if (!string.IsNullOrEmpty(Text))
            {
                writer.WriteElementString("Text", Text);
            }
            writer.WriteEndElement();
        }

        public void ReadFromXml(XmlReader reader, ModelReader helper)
        {
            // ReadAttributes handles the element's own values, and ReadChild handles each child
            // element.
            XmlHelper.A(reader, ElementName, new XmlHelper.ElementReadAction(ReadAttributes), new XmlHelper.ElementHandler(ReadChild));
        }

        public bool IsOwnedBy(global::App.Model.PropertyGridContext context)
        {
            return owner.IsAssociatedWith(context);
        }

        public bool EditsLocked
        {
            get
            {
                return editsLocked;
            }
            set
            {
                editsLocked = value;
            }
        }

        public static readonly string TextKey = "Text";

        private void ReadAttributes(XmlReader reader)
        {
            // Center is set through the property and so notifies the owner. A missing or empty
            // Center attribute leaves the position from the constructor.
            string centerText = reader.GetAttribute("Center");
            if (!string.IsNullOrEmpty(centerText))
            {
                Center = GeometryConverter.ParseVector(centerText);
            }
            // The layer is handed to the owner rather than stored on the label. Locked goes
            // straight into EditsLocked without a change notification.
            XmlHelper.A(reader, "Layer", (string layer) => owner.A((IDisplayContainer)this, layer));
            XmlHelper.A(reader, "Locked", (bool locked) => EditsLocked = locked);
        }

        private bool ReadChild(XmlReader reader)
        {
            // Returns true only for a Text child, whose content replaces the text through the
            // setter.
            return XmlHelper.A(reader, "Text", null, (XmlReader textReader) => XmlHelper.A(textReader, (string value) => Text = value));
        }

        /// <summary>
        /// This is the scene-side view of one label. It is a single text object showing the label's
        /// text at the label's center plus this display's offset.
        /// </summary>
        private class LabelDisplay : IDisplayInstance
        {
            private FloatingLabel label;
            private ITextBounds textBounds;
            private Vector3 offset;

            public LabelDisplay(FloatingLabel label, IModelScene scene, ChangeKind owner, Vector3 offset)
            {
                this.label = label;
                // The offset is set before the first UpdateGraphics, so the initial position
                // already includes it.
                Offset = offset;
                textBounds = scene.CreateLabel();
                // Points the scene object back at the model label, not at this display.
                textBounds.Object = this.label;
                // Draws once at creation so the label appears without waiting for an update. The
                // kind, scale and other arguments passed here are not used by UpdateGraphics.
                UpdateGraphics(DisplayGroupKind.Static, scene, owner, Vector3.UNIT_SCALE, null, null, null);
            }

            public void UpdateGraphics(DisplayGroupKind kind, IModelScene scene, ChangeKind owner, Vector3 scale, IDisplayTransform transform, global::App.Facility.ObjectRunSpace runSpace, PlacementContext context)
            {
                // Takes the text and position from the model label on each call and uses none of
                // its arguments.
                textBounds.SetParameters(label.Text);
                textBounds.MoveTo(label.Center + Offset);
            }

            public void DestroyGraphics(IDisplayTransform transform)
            {
                if (textBounds != null)
                {
                    // A display under a transform is removed through that transform; otherwise the
                    // scene object destroys itself. Clearing the field afterwards makes a second
                    // call do nothing.
                    if (transform != null)
                    {
                        transform.DestroyChild(textBounds);
                    }
                    else
                    {
                        textBounds.Destroy();
                    }
                    textBounds = null;
                }
            }

            public IEnumerable<IDrawingElement> TopLevelDisplays
            {
                get
                {
                    // Yields the single text object, which is null after DestroyGraphics.
                    yield return textBounds;
                }
            }

            public Vector3 Offset
            {
                get
                {
                    return offset;
                }
                set
                {
                    offset = value;
                }
            }

            /// <summary>
            /// There are no child displays and no materials, and both properties return null rather
            /// than an empty sequence.
            /// </summary>
            public IEnumerable<IDisplayInstance> ChildDisplays
            {
                get
                {
                    return null;
                }
            }

            public IDisplayContainer Source
            {
                get
                {
                    return label;
                }
            }

            public IEnumerable<IMaterial> AppliedMaterials
            {
                get
                {
                    return null;
                }
            }
        }
    }
}
