using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml;
using AgentPopulations;
using AgentStatistics;
using App.Adapters;
using App.ModelHelper;
using Parsing;
using Presentation;
using Displays;
using AldaLix;

namespace App.Drawing
{
    /// <summary>
    /// An instance of a symbol definition placed at a point of a graphics container (an object's
    /// look, a symbol on a drawing, the symbol shown in the symbol editor).
    /// </summary>
    internal class IStaticSymbol : IDisplayContainer, IPositionedObject, IXmlPersistable
    {
        /// <summary>
        /// What the display of a placed symbol reads from the graphic it shows the symbol for: where
        /// and how it stands, the path it follows, and the materials of its surfaces.
        /// </summary>
        internal interface ISymbolLayout
        {
            Vector3 Location { get; }

            /// <summary>The vertices the symbol is laid along; null when it follows no path.</summary>
            List<Vector3> Vertices { get; }

            IDisplayContainer NotifyObject { get; }

            Vector3 RotationDirection { get; }

            Quaternion RotationOrientation { get; }

            /// <summary>Whether the symbol follows a path (Vertices) rather than its own placement.</summary>
            bool UseLocalParameters { get; }

            bool IsAnimated { get; }

            IEnumerable<SurfaceAddress> SurfaceMaterials { get; }

            SymbolDefinition SymbolData { get; }

            Vector3 SymbolScale { get; }

            void UpdateMaterials(IDisplayStaticFormation graphic, IModelScene scene, IDisplayInstance display);
        }

        private readonly ChangeKind owner;
        private readonly ModelContext context;
        private Vector3 center;
        private SymbolDefinition symbol;
        private List<SurfaceAddress> surfaces = new List<SurfaceAddress>();
        private Vector3 direction = Vector3.UNIT_X;
        private Vector3 scale = Vector3.UNIT_SCALE;
        private bool addedBySelection;

        public IStaticSymbol(Vector3 center, SymbolDefinition symbol, ChangeKind owner, ModelContext context)
        {
            this.center = center;
            this.symbol = symbol;
            this.owner = owner;
            this.context = context;
        }

        /// <summary>The symbol definition this instance shows; null for an instance with no symbol yet.</summary>
        public SymbolDefinition Symbol
        {
            get
            {
                return symbol;
            }
        }

        /// <summary>The symbol definition under its short name.</summary>
        public SymbolDefinition Hzm
        {
            get
            {
                return symbol;
            }
        }

        /// <summary>
        /// The element a display of the instance reports itself for (the group's object); null when
        /// the instance stands for itself.
        /// </summary>
        public IDisplayContainer HzM { get; set; }

        /// <summary>Whether the instance was added by a symbol selection (ObjectSelection sets it on each object it adds).</summary>
        public void f(bool value)
        {
            addedBySelection = value;
        }

        /// <summary>The symbol definition under the name the surface paths use.</summary>
        public SymbolDefinition Definition
        {
            get
            {
                return symbol;
            }
        }

        /// <summary>Where the instance stands (the location its display reads).</summary>
        public Vector3 Bs()
        {
            return center;
        }

        /// <summary>The direction the instance faces.</summary>
        public Vector3 bG()
        {
            return direction;
        }

        /// <summary>The upright orientation that faces the instance's direction.</summary>
        public Quaternion bf()
        {
            return Quaternion.UprightOrientationFromDirection(direction);
        }

        /// <summary>The instance's own scale; its display multiplies it by the scale of the path it follows.</summary>
        public Vector3 BT()
        {
            return scale;
        }

        /// <summary>True when the symbol holds moving graphics.</summary>
        public bool IsAnimated
        {
            get
            {
                return symbol != null && symbol.HasAnimatedObjects();
            }
        }

        /// <summary>The materials set on the symbol's surfaces for this instance.</summary>
        public IEnumerable<SurfaceAddress> GetSurfaces()
        {
            return surfaces;
        }

        /// <summary>
        /// The material set on the instance: the first surface material it carries, or null when it
        /// shows the symbol's own materials. Lines and bars drawn for the object take this colour.
        /// </summary>
        public MaterialBase Material
        {
            get
            {
                foreach (SurfaceAddress surface in surfaces)
                {
                    if (surface.Decorator != null)
                    {
                        return surface.Decorator;
                    }
                }
                return null;
            }
        }

        /// <summary>The surface materials under the name the symbol's display reads.</summary>
        public IEnumerable<SurfaceAddress> bk()
        {
            return GetSurfaces();
        }

        /// <summary>The surface materials under the name the removal undo snapshots.</summary>
        public IEnumerable<SurfaceAddress> CA()
        {
            return GetSurfaces();
        }

        /// <summary>Replaces the surface materials (as a snapshot taken by <see cref="CA"/>); the owner is told the instance changed.</summary>
        public void A(List<SurfaceAddress> newSurfaces)
        {
            surfaces = new List<SurfaceAddress>(newSurfaces);
            owner.NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
        }

        /// <summary>
        /// Gives the instance the materials of <paramref name="look"/>; the owner is told the instance
        /// changed when <paramref name="notify"/> is set.
        /// </summary>
        public void A(SymbolLook look, bool notify)
        {
            surfaces = new List<SurfaceAddress>(look.GetMaterials());
            if (notify)
            {
                owner.NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
            }
        }

        /// <summary>
        /// The scale that gives the symbol the sizes asked for (a run space's maximum, minimum and
        /// nominal size, or an object's dimensions), as the symbol normalizes them; unit scale when
        /// the instance shows no symbol.
        /// </summary>
        public Vector3 a(double maximumSize, double minimumSize, double nominalSize)
        {
            return symbol != null ? symbol.ComputeNormalizedScale(maximumSize, minimumSize, nominalSize) : Vector3.UNIT_SCALE;
        }

        /// <summary>
        /// Turns the instance's direction by <paramref name="rotation"/>; the owner is told the instance changed.
        /// </summary>
        internal void Rotate(Quaternion rotation)
        {
            direction = rotation * direction;
            owner.NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
        }

        /// <summary>
        /// Draws the instance into an image of the given size in a preview host of
        /// <paramref name="host"/>; the temporary display is released after the capture.
        /// </summary>
        public Image A(IHostProvider host, int width, int height)
        {
            using (IModelScene scene = host.CreateHost(HostKind.Preview))
            {
                IDisplayInstance display = CreateDisplayInstance(scene, owner, DisplayRole.Preview, Vector3.ZERO);
                Image image = scene.CreateImage(width, height);
                display.DestroyGraphics(null);
                return image;
            }
        }

        /// <summary>Makes the instance show <paramref name="newSymbol"/>; the owner is told the instance changed.</summary>
        public void B(SymbolDefinition newSymbol)
        {
            symbol = newSymbol;
            owner.NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
        }

        public void Offset(Vector3 delta, SymbolAlignment alignment)
        {
            center += delta;
            owner.NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
        }

        /// <summary>The instance is taken out through the container that holds it.</summary>
        public void Delete(ChangeKind changeOwner)
        {
            owner.B(this, ChangeKind.RemoveKind.EFX);
        }

        /// <summary>The instance's symbol formation, with its surface materials, in a group at its center (plus the offset).</summary>
        public IDisplayInstance CreateDisplayInstance(IModelScene scene, ChangeKind displayOwner, DisplayRole role, Vector3 offset)
        {
            IDisplayTransform group = scene.CreateGroup();
            IDisplayStaticFormation reference = scene.CreateStaticFormationReference();
            group.Object = this;
            group.Add(reference);
            ElementDisplay display = new ElementDisplay(this, group, offset, at =>
            {
                reference.StaticFormation = symbol?.GetOrCreateFormation(scene);
                group.MoveTo(center + at);
            });
            A(reference, scene, display);
            return display;
        }

        /// <summary>
        /// The symbol's formation in a group at the location <paramref name="layout"/> gives (plus the
        /// offset), for a graphic that shows the instance inside its own group: that group, not this
        /// one, takes the direction and scale.
        /// </summary>
        public IDisplayInstance A(ISymbolLayout layout, IModelScene scene, ChangeKind displayOwner, DisplayRole role, Vector3 offset, IPositionedObject linearSource)
        {
            IDisplayTransform group = scene.CreateGroup();
            IDisplayStaticFormation reference = scene.CreateStaticFormationReference();
            group.Object = layout.NotifyObject;
            group.Add(reference);
            ElementDisplay display = new ElementDisplay(this, group, offset, at =>
            {
                reference.StaticFormation = layout.SymbolData?.GetOrCreateFormation(scene);
                group.MoveTo(layout.Location + at);
            });
            layout.UpdateMaterials(reference, scene, display);
            return display;
        }

        /// <summary>
        /// Sets the instance's surface materials on the symbol's formation <paramref name="graphic"/>:
        /// a surface of a subpart is reached through the path of the subparts' elements, found among
        /// the child displays of <paramref name="display"/>; a surface whose subparts have no display
        /// is skipped.
        /// </summary>
        public void A(IDisplayStaticFormation graphic, IModelScene scene, IDisplayInstance display)
        {
            IMaterialAssigner assigner = graphic as IMaterialAssigner;
            if (assigner == null)
            {
                return;
            }
            foreach (SurfaceAddress surface in surfaces)
            {
                List<IDrawingElement> path = null;
                if (surface.Subparts != null && surface.Subparts.Count > 0)
                {
                    path = new List<IDrawingElement>();
                    IEnumerable<IDisplayInstance> children = display?.ChildDisplays;
                    foreach (IDisplayContainer subpart in surface.Subparts)
                    {
                        IDisplayInstance child = children?.FirstOrDefault(candidate => candidate.Source == subpart);
                        IDrawingElement element = child?.TopLevelDisplays.FirstOrDefault();
                        if (element == null)
                        {
                            path = null;
                            break;
                        }
                        path.Add(element);
                        children = child.ChildDisplays;
                    }
                    if (path == null)
                    {
                        continue;
                    }
                }
                assigner.SetMaterial(path, surface.SurfaceId, surface.Decorator?.GetMaterial(scene.MaterialProvider));
            }
        }

        /// <summary>
        /// There are no handles, so the instance can only be moved as a whole.
        /// </summary>
        public List<ILinkNode> Handles
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The symbol's width (x), height (y, up from the floor) and depth (z) round the center; an
        /// instance with no symbol takes one unit scale each side of the center.
        /// </summary>
        public AxisAlignedBox BoundingBox
        {
            get
            {
                AxisAlignedBox box = new AxisAlignedBox();
                if (symbol == null)
                {
                    box.SetExtents(center - Vector3.UNIT_SCALE, center + Vector3.UNIT_SCALE);
                    return box;
                }
                Vector3 half = new Vector3(symbol.GetWidth() / 2, 0, symbol.GetDepth() / 2);
                box.SetExtents(center - half, center + half + new Vector3(0, symbol.GetHeight(), 0));
                return box;
            }
        }

        /// <summary>The element GraphicsContainer reads a placed symbol from.</summary>
        public const string ElementName = "SymbolInstance";

        /// <summary>Writes the center and, when the instance shows a symbol, the symbol's reference.</summary>
        public void WriteToXml(XmlWriter writer, ModelWriter context)
        {
            writer.WriteStartElement(ElementName);
            XmlHelper.a(writer, "Center", GeometryConverter.FormatVector(center));
            symbol?.WriteReference(writer, context);
            writer.WriteEndElement();
        }

        public void ReadFromXml(XmlReader reader, ModelReader context)
        {
            XmlHelper.A(reader, ElementName, attributes =>
            {
                string centerText = attributes.GetAttribute("Center");
                if (!string.IsNullOrEmpty(centerText))
                {
                    center = GeometryConverter.ParseVector(centerText);
                }
            }, child => SymbolDefinition.ReadReference(child, context, null, read => symbol = read));
        }

        public Vector3 Position
        {
            get
            {
                return center;
            }
        }
    }
}
