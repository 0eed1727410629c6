/*
 * Defines the pieces that turn curve and material data into display objects, and the text formats
 * for vectors and rotations. PolygonFactory and LineFactory obtain a renderer from the display
 * context and an object from a graphics group. ClosedCurve and Curve wrap a point list and create
 * per-view instances that get their graphic from the same context calls. ColorMaterial keeps one
 * instance per color in a dictionary held by a model context and writes its color to XML.
 * VectorConverter maps between vector types, 2D points and space-separated invariant-culture
 * strings. RunSpaceBinding refreshes graphics nodes when its archive context raises events, and
 * NameSet holds up to five labels.
 */
namespace AddInRegistry
{
    /// <summary>
    /// CreatePolygonObject asks the context for its sampler, the same call
    /// ClosedCurveInstance.CreateGraphic makes, so polygons from this factory and closed-curve
    /// instances render through one kind of renderer.
    /// </summary>
    internal class PolygonFactory : Charts.ObjectFactoryBase<Charts.GraphicsGroup>
    {
        public PolygonFactory(Charts.GraphicsGroup group)
            : base(group)
        {
        }

        public override Bindings.IPolylineStyleRenderer CreatePolygonObject(Display.IDisplayContext context)
        {
            return context.GetSampler();
        }

        public override Charts.IDisplayObject CreateObject(Charts.GraphicsGroup group)
        {
            return group.CreateClosedCurve(cgg);
        }
    }
}

namespace Curves
{
    /// <summary>
    /// A closed point list whose display instances draw through the context's sampler; its point
    /// storage and XML writing come from CurveBase.
    /// </summary>
    internal class ClosedCurve : ReplenishmentPolicies.CurveBase
    {
        /// <summary>
        /// Public so other code can match the same element name that XmlElementName reports for
        /// this type.
        /// </summary>
        public const string ClosedCurveElementName = "ClosedCurve";

        public ClosedCurve(System.Collections.Generic.List<AldaLix.Vector3> points, Charts.GraphicsGroup group)
            : base(points, group)
        {
        }

        /// <summary>
        /// The mode argument is not passed on, because ClosedCurveInstance's constructor takes no
        /// mode; Curve's instance does receive it.
        /// </summary>
        public override Display.IGraphicsNode CreateDisplayInstance(Display.IDisplayContext context, global::AgentPopulations.ChangeKind owner, Display.GizmoMode mode, AldaLix.Vector3 location)
        {
            return new ClosedCurveInstance(this, context, owner, location);
        }

        protected override string XmlElementName
        {
            get { return ClosedCurveElementName; }
        }

        public override string ToString()
        {
            return Interop.StringProvider.J();
        }

        private class ClosedCurveInstance : ReplenishmentPolicies.CurveBase.CurveInstanceBase
        {
            public ClosedCurveInstance(ClosedCurve curve, Display.IDisplayContext context, global::AgentPopulations.ChangeKind owner, AldaLix.Vector3 location)
                : base(curve, context, owner, location)
            {
            }

            protected override Bindings.IPolylineStyleRenderer CreateGraphic(Display.IDisplayContext context)
            {
                return context.GetSampler();
            }
        }
    }
}

namespace Materials
{
    /// <summary>
    /// A flow material defined only by one color; it cannot be renamed and shows no extra grid
    /// properties.
    /// </summary>
    internal class ColorMaterial : Charts.FlowMaterial
    {
        /// <summary>
        /// Set by the constructor or by SetColor during XML reading; the material factory, the
        /// name, the thumbnail and IsAlreadyDefined all read this value.
        /// </summary>
        private System.Drawing.Color materialColor;
        internal const string ColorMaterialElementName = "ColorMaterial";

        /// <summary>
        /// Looks up the color in a dictionary obtained from the model context under
        /// RegistryKey.Cos, with ColorCacheHolder.CreateCache supplied as the delegate that makes
        /// an empty one. While that same dictionary is returned, repeated calls with the same color
        /// get the same instance. Dictionary keys use Color.Equals, which also compares the name
        /// and known-color state, so Color.Red and Color.FromArgb(255, 0, 0) get two separate
        /// materials.
        /// </summary>
        public static ColorMaterial GetForColor(System.Drawing.Color color, global::AgentStatistics.ModelContext cacheStore)
        {
            System.Collections.Generic.Dictionary<System.Drawing.Color, ColorMaterial> materials;
            materials = cacheStore.A<System.Collections.Generic.Dictionary<System.Drawing.Color, ColorMaterial>>(
                global::AgentStatistics.ModelContext.RegistryKey.Cos,
                new System.Func<global::AgentStatistics.ModelContext, System.Collections.Generic.Dictionary<System.Drawing.Color, ColorMaterial>>(ColorMaterial.ColorCacheHolder.Instance.CreateCache));
            ColorMaterial material;
            // On a miss, the new material is stored before it is returned, so the next call with
            // this color finds it.
            if (!materials.TryGetValue(key: color, value: out material))
            {
                material = new ColorMaterial(color);
                materials[color] = material;
            }

            return material;
        }

        public ColorMaterial(System.Drawing.Color color)
        {
            materialColor = color;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public System.Drawing.Color GetColor()
        {
            return materialColor;
        }

        internal override AldaLix.IMaterial CreateMaterial(Display.IMaterialFactory factory)
        {
            return factory.CreateColorMaterial(materialColor);
        }

        /// <summary>
        /// Color.Name gives the known name, such as "Red", for named colors and a hex ARGB string,
        /// such as "ff102030", for colors built from values. Description returns the same text.
        /// </summary>
        public override string Name
        {
            get { return materialColor.Name; }
        }

        public override string Description
        {
            get { return materialColor.Name; }
        }

        /// <summary>
        /// Always builds a new bitmap filled edge to edge with the color. The host argument is not
        /// used, and the caller owns the returned image. A width or height of zero or less makes
        /// the Bitmap constructor throw.
        /// </summary>
        public override System.Drawing.Image GetOrCreateThumbnail(Display.IDisplayHost host, int width, int height)
        {
            System.Drawing.Bitmap bitmap;
            bitmap = new System.Drawing.Bitmap(width, height);
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                using (System.Drawing.Brush brush = new System.Drawing.SolidBrush(materialColor))
                {
                    graphics.FillRectangle(
                        brush,
                        new System.Drawing.Rectangle(x: 0, y: 0, width: width, height: height));
                }
            }

            return bitmap;
        }

        public override string ObjectType
        {
            get { return null; }
        }

        /// <summary>
        /// Each read builds a fresh 32 by 32 thumbnail with a null host, which GetOrCreateThumbnail
        /// ignores.
        /// </summary>
        public override System.Drawing.Image Icon
        {
            get { return GetOrCreateThumbnail(null, 32, 32); }
        }

        public override void Rename(string newName)
        {
        }

        /// <summary>
        /// Renaming is always refused, and the reason text comes from the string provider; Rename
        /// above does nothing, to match.
        /// </summary>
        public override bool CanRenameTo(string newName, ref string reason)
        {
            reason = Interop.StringProvider.P();
            return false;
        }

        public override global::PropertyGrid.GridItemList GetGridPropertyItemList(global::PropertyGrid.GridItemList items, global::App.Model.PropertyGridContext context)
        {
            return items;
        }

        internal override string XmlElementName
        {
            get { return ColorMaterialElementName; }
        }

        /// <summary>
        /// Only the exact Color.Empty value counts as undefined; Color.FromArgb(0, 0, 0, 0) is not
        /// equal to Color.Empty, so it reports true.
        /// </summary>
        protected internal override bool IsAlreadyDefined
        {
            get { return materialColor != System.Drawing.Color.Empty; }
        }

        /// <summary>
        /// Base attributes are written first, then the "Color" attribute; ReadAttributesFromXml
        /// uses the same attribute name in the same order.
        /// </summary>
        internal override void WriteAttributesToXml(System.Xml.XmlWriter writer)
        {
            base.WriteAttributesToXml(writer);
            global::Parsing.XmlHelper.A(writer, "Color", materialColor);
        }

        internal override void ReadAttributesFromXml(System.Xml.XmlReader reader)
        {
            base.ReadAttributesFromXml(reader);
            // The color is handed back through SetColor rather than returned, so materialColor
            // keeps its prior value unless this call invokes the callback.
            global::Parsing.XmlHelper.A(
                reader,
                "Color",
                new System.Action<System.Drawing.Color>(this.SetColor));
        }

        private void SetColor(System.Drawing.Color color)
        {
            materialColor = color;
        }
        /// <summary>
        /// Its single Instance supplies the CreateCache method group used as the cache-creation
        /// delegate in GetForColor. Each CreateCache call returns a new empty dictionary.
        /// </summary>
        [System.Serializable]
        private sealed class ColorCacheHolder
        {
            public static readonly ColorCacheHolder Instance;
            static ColorCacheHolder()
            {
                Instance = new ColorCacheHolder();
            }

            public ColorCacheHolder()
            {
            }

            internal System.Collections.Generic.Dictionary<System.Drawing.Color, ColorMaterial> CreateCache(global::AgentStatistics.ModelContext cacheStore)
            {
                return new System.Collections.Generic.Dictionary<System.Drawing.Color, ColorMaterial>();
            }
        }
    }
}

namespace AddInRegistry
{
    /// <summary>
    /// Every method is static and stateless. Vector3 fields map to the other vector types in x, y,
    /// z order, and the string forms use single spaces and the invariant culture, so the output
    /// does not depend on the user's locale.
    /// </summary>
    internal class VectorConverter
    {
        public static AldaLix.Vector3 FromAgVector(Licensing.AgVector vector)
        {
            return new AldaLix.Vector3(vector.akz, vector.aLA, vector.aLa);
        }

        public static AldaLix.Vector3 FromBaVector(ProcessSteps.BaVector vector)
        {
            return new AldaLix.Vector3(vector.aNs, vector.aNT, vector.aNt);
        }

        public static ProcessSteps.BaVector ToBaVector(AldaLix.Vector3 vector)
        {
            return new ProcessSteps.BaVector(vector.x, vector.y, vector.z);
        }

        public static Licensing.AgVector ToAgVector(AldaLix.Vector3 vector)
        {
            return new Licensing.AgVector(vector.x, vector.y, vector.z);
        }

        /// <summary>
        /// Projects onto the X/Z plane with Z flipped and drops Y, narrowing to float; for example,
        /// (2, 5, 3) becomes PointF(2, -3).
        /// </summary>
        public static System.Drawing.PointF ToPointF(AldaLix.Vector3 vector)
        {
            return new System.Drawing.PointF(x: (float)vector.x, y: (float)-vector.z);
        }

        /// <summary>
        /// Reverses ToPointF with Y set to 0, so (2, 5, 3) comes back as (2, 0, 3) after a round
        /// trip.
        /// </summary>
        public static AldaLix.Vector3 FromPointF(System.Drawing.PointF point)
        {
            return new AldaLix.Vector3(point.X, 0, (double)-point.Y);
        }

        public static string Vector3ToString(AldaLix.Vector3 vector)
        {
            return string.Format(
                provider: System.Globalization.CultureInfo.InvariantCulture,
                format: "{0} {1} {2}",
                arg0: vector.x,
                arg1: vector.y,
                arg2: vector.z);
        }

        /// <summary>
        /// Returns ZERO unless the text splits into exactly three parts on single spaces. For
        /// example, "1  2 3" has a double space and splits into four parts, so the result is (0, 0,
        /// 0). A null text throws on Split.
        /// </summary>
        public static AldaLix.Vector3 ParseVector3(string text)
        {
            AldaLix.Vector3 result;
            result = AldaLix.Vector3.ZERO;
            string[] parts;
            parts = text.Split(' ');
            if (parts.Length == 3)
            {
                // Results are not checked: a part that fails to parse leaves 0 in that component,
                // because TryParse writes 0 on failure, so "1 x 3" gives (1, 0, 3).
                double.TryParse(
                    s: parts[0],
                    style: System.Globalization.NumberStyles.Any,
                    provider: System.Globalization.CultureInfo.InvariantCulture,
                    result: out result.x);
                double.TryParse(
                    s: parts[1],
                    style: System.Globalization.NumberStyles.Any,
                    provider: System.Globalization.CultureInfo.InvariantCulture,
                    result: out result.y);
                double.TryParse(
                    s: parts[2],
                    style: System.Globalization.NumberStyles.Any,
                    provider: System.Globalization.CultureInfo.InvariantCulture,
                    result: out result.z);
            }

            return result;
        }

        public static string PointFToString(System.Drawing.PointF point)
        {
            return string.Format(
                provider: System.Globalization.CultureInfo.InvariantCulture,
                format: "{0} {1}",
                arg0: point.X,
                arg1: point.Y);
        }

        /// <summary>
        /// Same scheme as ParseVector3 with two parts: the wrong count gives PointF.Empty, and an
        /// unparsable part yields 0 for that coordinate.
        /// </summary>
        public static System.Drawing.PointF ParsePointF(string text)
        {
            System.Drawing.PointF result;
            result = System.Drawing.PointF.Empty;
            string[] parts;
            parts = text.Split(' ');
            if (parts.Length == 2)
            {
                float x;
                float.TryParse(
                    s: parts[0],
                    style: System.Globalization.NumberStyles.Any,
                    provider: System.Globalization.CultureInfo.InvariantCulture,
                    result: out x);
                float y;
                float.TryParse(
                    s: parts[1],
                    style: System.Globalization.NumberStyles.Any,
                    provider: System.Globalization.CultureInfo.InvariantCulture,
                    result: out y);
                result = new System.Drawing.PointF(x: x, y: y);
            }

            return result;
        }

        /// <summary>
        /// Writes w first, then x, y and z; ParseQuaternion reads the parts in the same order.
        /// </summary>
        public static string QuaternionToString(AldaLix.Quaternion quaternion)
        {
            System.Globalization.CultureInfo culture;
            culture = System.Globalization.CultureInfo.InvariantCulture;
            string format = "{0} {1} {2} {3}";
            return string.Format(culture, format, quaternion.w, quaternion.x, quaternion.y, quaternion.z);
        }

        /// <summary>
        /// Starts from IDENTITY, so a wrong part count keeps the identity rotation. With four parts
        /// every component is overwritten, and a failed part becomes 0, not its identity value: "1
        /// 0 0 q" gives w=1, x=0, y=0, z=0.
        /// </summary>
        public static AldaLix.Quaternion ParseQuaternion(string text)
        {
            AldaLix.Quaternion result;
            result = AldaLix.Quaternion.IDENTITY;
            string[] parts;
            parts = text.Split(' ');
            if (parts.Length == 4)
            {
                double.TryParse(
                    s: parts[0],
                    style: System.Globalization.NumberStyles.Any,
                    provider: System.Globalization.CultureInfo.InvariantCulture,
                    result: out result.w);
                double.TryParse(
                    s: parts[1],
                    style: System.Globalization.NumberStyles.Any,
                    provider: System.Globalization.CultureInfo.InvariantCulture,
                    result: out result.x);
                double.TryParse(
                    s: parts[2],
                    style: System.Globalization.NumberStyles.Any,
                    provider: System.Globalization.CultureInfo.InvariantCulture,
                    result: out result.y);
                double.TryParse(
                    s: parts[3],
                    style: System.Globalization.NumberStyles.Any,
                    provider: System.Globalization.CultureInfo.InvariantCulture,
                    result: out result.z);
            }

            return result;
        }
    }

    /// <summary>
    /// The line counterpart of PolygonFactory: its renderer comes from the context's GetMatrix
    /// call, which CurveInstance.CreateGraphic also uses.
    /// </summary>
    internal class LineFactory : Charts.LineFactoryBase<Charts.GraphicsGroup>
    {
        public LineFactory(Charts.GraphicsGroup group)
            : base(group)
        {
        }

        public override Materials.ILineDrawable CreateLineObject(Display.IDisplayContext context)
        {
            return context.GetMatrix();
        }

        public override ReplenishmentPolicies.CurvedBase CreateObject(Charts.GraphicsGroup group)
        {
            return group.CreateCurve(
                cgI);
        }
    }
}

namespace Curves
{
    /// <summary>
    /// An open point list whose display instances draw through the context's GetMatrix renderer and
    /// receive the gizmo mode.
    /// </summary>
    internal class Curve : ReplenishmentPolicies.CurvedBase
    {
        public const string CurveElementName = "Curve";

        public Curve(System.Collections.Generic.List<AldaLix.Vector3> points, Charts.GraphicsGroup group)
            : base(points, group)
        {
        }

        /// <summary>
        /// Always true for this type, whatever points it holds.
        /// </summary>
        protected override bool IsCurved
        {
            get { return true; }
        }

        public override Display.IGraphicsNode CreateDisplayInstance(Display.IDisplayContext context, global::AgentPopulations.ChangeKind owner, Display.GizmoMode mode, AldaLix.Vector3 location)
        {
            return new CurveInstance(this, context, owner, mode, location);
        }

        protected override string XmlElementName
        {
            get { return CurveElementName; }
        }

        public override string ToString()
        {
            return Interop.StringProvider.L();
        }

        private class CurveInstance : ReplenishmentPolicies.CurvedBase.CurvedInstanceBase
        {
            public CurveInstance(Curve curve, Display.IDisplayContext context, global::AgentPopulations.ChangeKind owner, Display.GizmoMode mode, AldaLix.Vector3 location)
                : base(curve, context, owner, mode, location)
            {
            }

            protected override Materials.ILineDrawable CreateGraphic(Display.IDisplayContext context)
            {
                return context.GetMatrix();
            }
        }
    }
}

namespace Bindings
{
    /// <summary>
    /// Links one attached element to an archive context and updates the graphics nodes returned by
    /// x() when the context raises its changed, updated or cleared events. It subscribes in the
    /// constructor, and Dispose must be called to unsubscribe.
    /// </summary>
    internal sealed class RunSpaceBinding : global::AgentPopulations.ChangeKind, global::Layout.IRunSpaceHolder, System.IDisposable
    {
        private global::App.Facility.AttachedObjectType linkedElement;
        private ObjectRuntime.ArchiveContext archiveContext;
        private ReplenishmentPolicies.ChartElement chartElement;

        public RunSpaceBinding(ObjectRuntime.ArchiveContext context, global::App.Facility.AttachedObjectType element, global::Display.IGridUpdateHandler updateHandler)
            : base(updateHandler, context.aT().eeu)
        {
            // Rejects a null element, a null Ctu, or a null result from ck() on the Ctu cast to
            // FacilityModel, before any field is set or any handler is attached.
            if (element == null || element.Ctu == null || ((global::App.Facility.FacilityModel)(object)element.Ctu).ck() == null)
            {
                throw new System.ArgumentException();
            }

            linkedElement = element;
            archiveContext = context;
            Curves.DecoratorRecord decorator;
            // The `as` cast leaves chartElement null when that result is not a DecoratorRecord;
            // ExistingObjects reads through chartElement.
            decorator = (object)((object)element.Ctu as global::App.Facility.FacilityModel).ck() as Curves.DecoratorRecord;
            chartElement = decorator;
            // Subscribing last means no handler can run before linkedElement and archiveContext
            // are set.
            this.Subscribe();
        }

        /// <summary>
        /// After the base binding, the nodes are brought in line with the current state at once
        /// when archiveContext.az() is true, without waiting for the next event.
        /// </summary>
        protected override void BindToExistingObjects()
        {
            base.BindToExistingObjects();
            if (archiveContext.az())
            {
                // archiveContext is passed as the sender because the handler casts sender to
                // ArchiveContext to reach bSA.
                this.OnRunSpaceChanged(archiveContext, System.EventArgs.Empty);
            }
        }

        internal override System.Collections.Generic.IEnumerable<Charts.IDisplayObject> ExistingObjects
        {
            get { return chartElement.ExistingObjects; }
        }

        private void Subscribe()
        {
            archiveContext.A(new System.EventHandler(this.OnRunSpaceChanged));
            archiveContext.E(new System.EventHandler(this.OnRunSpaceUpdated));
            archiveContext.B(new System.EventHandler(this.OnRunSpaceCleared));
        }

        private void Unsubscribe()
        {
            archiveContext.a(new System.EventHandler(this.OnRunSpaceChanged));
            archiveContext.e(new System.EventHandler(this.OnRunSpaceUpdated));
            archiveContext.b(new System.EventHandler(this.OnRunSpaceCleared));
        }

        [System.Runtime.CompilerServices.SpecialName]
        public global::App.Facility.AttachedObjectType GetRunSpace()
        {
            return linkedElement;
        }

        /// <summary>
        /// Returns early when linkedElement.eeV is null. Otherwise it builds the destination from
        /// the sending context and updates every node with a lasso shape, unit scale and this
        /// binding as owner. OnRunSpaceUpdated does the same work for its event.
        /// </summary>
        private void OnRunSpaceChanged(object sender, System.EventArgs e)
        {
            if (linkedElement.eeV == null)
            {
                return;
            }

            global::App.Facility.ObjectRunSpace destination;
            destination = (global::App.Facility.ObjectRunSpace)((s.ModelObject)linkedElement).C(((ObjectRuntime.ArchiveContext)sender).bSA.O());
            foreach (global::Display.IGraphicsNode node in this.x())
            {
                node.UpdateGraphics(
                    global::Display.SelectionShape.Lasso,
                    this.eDh,
                    this,
                    AldaLix.Vector3.UNIT_SCALE,
                    null,
                    destination,
                    null);
            }
        }

        private void OnRunSpaceUpdated(object sender, System.EventArgs e)
        {
            if (linkedElement.eeV == null)
            {
                return;
            }

            global::App.Facility.ObjectRunSpace destination;
            destination = (global::App.Facility.ObjectRunSpace)((s.ModelObject)linkedElement).C(((ObjectRuntime.ArchiveContext)sender).bSA.O());
            foreach (global::Display.IGraphicsNode node in this.x())
            {
                node.UpdateGraphics(
                    global::Display.SelectionShape.Lasso,
                    this.eDh,
                    this,
                    AldaLix.Vector3.UNIT_SCALE,
                    null,
                    destination,
                    null);
            }
        }

        /// <summary>
        /// Unlike the other two handlers, it uses a box shape and passes a null destination to
        /// every node.
        /// </summary>
        private void OnRunSpaceCleared(object sender, System.EventArgs e)
        {
            if (linkedElement.eeV == null)
            {
                return;
            }

            foreach (global::Display.IGraphicsNode node in this.x())
            {
                node.UpdateGraphics(
                    global::Display.SelectionShape.Box,
                    this.eDh,
                    this,
                    AldaLix.Vector3.UNIT_SCALE,
                    null,
                    null,
                    null);
            }
        }

        /// <summary>
        /// Performs the same conversion as the handlers, but from the stored archiveContext. It
        /// returns null when any field is null, az() is false or eeV is null.
        /// </summary>
        public global::App.Facility.ObjectRunSpace ObjectRunSpace
        {
            get
            {
                if (linkedElement != null && archiveContext != null && archiveContext.az() && linkedElement.eeV != null)
                {
                    return (global::App.Facility.ObjectRunSpace)((s.ModelObject)linkedElement).C(archiveContext.bSA.O());
                }

                return null;
            }
        }

        /// <summary>
        /// Passes the same three handler methods that Subscribe passed; no other cleanup is done.
        /// </summary>
        public void Dispose()
        {
            this.Unsubscribe();
        }
    }
}

namespace Display
{
    /// <summary>
    /// Holds up to five immutable labels. The first constructor sets only the primary and secondary
    /// texts, and the second sets every text except the secondary. A getter for a text its
    /// constructor did not set returns null.
    /// </summary>
    public class NameSet
    {
        private readonly string primaryText;
        private readonly string secondaryText;
        private readonly string tertiaryText;
        private readonly string quaternaryText;
        private readonly string quinaryText;

        public NameSet(string primary, string secondary)
        {
            primaryText = primary;
            secondaryText = secondary;
            tertiaryText = null;
            quaternaryText = null;
        }

        public NameSet(string primary, string tertiary, string quaternary, string quinary)
        {
            primaryText = primary;
            secondaryText = null;
            tertiaryText = tertiary;
            quaternaryText = quaternary;
            quinaryText = quinary;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetPrimaryText()
        {
            return primaryText;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetSecondaryText()
        {
            return secondaryText;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetTertiaryText()
        {
            return tertiaryText;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetQuaternaryText()
        {
            return quaternaryText;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetQuinaryText()
        {
            return quinaryText;
        }
    }
}
