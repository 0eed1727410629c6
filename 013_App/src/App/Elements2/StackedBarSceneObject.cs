/*
 * Draws one stacked bar in a 3D scene. The bar has a ground plate made of a border ring and an
 * inner plate, which a floor mode extends to one side. It stacks one solid per material fraction,
 * can add one flat strip per fraction beside the bar, and shows a translucent outline box for the
 * total. SetParameters stores size, shape, scale type and floor mode, and SetData stores the
 * fractions and total; both lead into UpdateParts, which reuses, adds or removes parts and
 * restacks them, and into UpdateTotal for the outline. Parts and the outline are manual objects
 * that start as a placeholder triangle and are later rewritten in place by ShapeMeshBuilder. The
 * entity, every part and the outline hang on one scene node owned by the bar, and Destroy releases
 * them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldaLix;
using EvlaRex;

using OgreBindingInterfaces;
using AgentPopulations;
using App.ChartHosting;
using App.ModelHelper;
using Displays;
using LocalMaterial = App.ChartHosting.MaterialBuilder;

namespace App.Elements2
{
    internal class StackedBarSceneObject : IDisplayStackedBar, IDrawingElement, SceneDisplay.ISceneObject, IGeometrySource2, IMaterialAssigner
    {
        #region Static State

        /// <summary>
        /// Shared by every instance and only ever increased, so each entity, part and outline name
        /// built from it is distinct across all bars; NextId returns 1 on its first call.
        /// </summary>
        private static int nameCounter;

        /// <summary>
        /// Colour of the ground border ring, geometry index 0 in GetGeometryData.
        /// </summary>
        private static readonly ColourValue LightGrey = new ColourValue(0.8, 0.8, 0.8);

        /// <summary>
        /// Colour of the inner ground plate, geometry index 1, and the base colour of the total
        /// outline box.
        /// </summary>
        private static readonly ColourValue MediumGrey = new ColourValue(0.6, 0.6, 0.6);

        private static int NextId()
        {
            return ++nameCounter;
        }

        /// <summary>
        /// Prefix for every scene-manager name this bar creates, e.g. "StackedBar1" for the entity
        /// and "StackedBar1::Mesh" for its mesh.
        /// </summary>
        protected string GetKindName()
        {
            return "StackedBar";
        }

        #endregion

        #region Native Resources

        /// <summary>
        /// The single node that holds the entity, every part mesh and the outline; MoveTo,
        /// SetParameters and SetUserLayerVisible act on it, so all of them move, turn and hide
        /// together.
        /// </summary>
        private IOgreSceneNode sceneNode;

        private SceneDisplay display;

        /// <summary>
        /// Set up in the constructor from geometrySource, which calls back into GetGeometryData;
        /// SetParameters asks it to update when the ground geometry changes, and Destroy disposes
        /// it.
        /// </summary>
        private IOgreMeshInfo meshInfo;

        private IOgreEntity entity;

        /// <summary>
        /// Translucent box drawn around the whole bar at the height of the total; null only between
        /// DestroyTotalObject and the next CreateTotalObject.
        /// </summary>
        private IOgreManualObject totalObject;

        private GeometrySource geometrySource;

        /// <summary>
        /// Rotation about the Y axis built in SetParameters and applied to sceneNode; the
        /// Orientation property returns it.
        /// </summary>
        private Quaternion orientation;

        /// <summary>
        /// Sum of all fraction values from the last SetData; GetFloorLength divides by it when the
        /// total is zero or not finite.
        /// </summary>
        private double fractionSum;

        private StackedBarShape shape;

        private StackedBarScaleType scaleType;

        private StackedBarFloorDisplayType floorDisplayType;

        /// <summary>
        /// Live parts, one per fraction; UpdateParts keeps them in the same relative order as the
        /// fractions array by matching materials.
        /// </summary>
        private readonly List<StackedBarPart> parts = new List<StackedBarPart>();

        /// <summary>
        /// Opacity used when building translucent materials for the outline box.
        /// </summary>
        private const double TranslucentOpacity = 0.3;

        /// <summary>
        /// Number of straight pieces that approximate an ellipse, both for the ground geometry and
        /// for the part solids.
        /// </summary>
        private const int SegmentCount = 32;

        /// <summary>
        /// Fractions from the last SetData; null or empty means no parts are shown.
        /// </summary>
        private MaterialFraction[] fractions;

        /// <summary>
        /// Value drawn as the outline box; UpdateTotal hides the box unless this is positive and
        /// finite.
        /// </summary>
        private double total = 0.0;

        private IPositionedObject positionedObject;

        #endregion

        #region User State

        /// <summary>
        /// Outer ground size; parts and the outline use InnerScale of it, so with the default 1.0 a
        /// part is 0.9 wide.
        /// </summary>
        private double width = 1.0;

        private double depth = 1.0;

        /// <summary>
        /// Starts as NaN so it matches no real position and the first MoveTo is applied.
        /// </summary>
        private Vector3 position = new Vector3(double.NaN, double.NaN, double.NaN);

        private double rotation = double.NaN;

        /// <summary>
        /// Share of width and depth taken by the parts and the inner plate; the rest forms the
        /// light-grey border ring.
        /// </summary>
        private const double InnerScale = 0.9;

        /// <summary>
        /// Share of width used for each floor strip; with width 2 a strip is 0.2 wide.
        /// </summary>
        private const double FloorWidthScale = 0.1;

        /// <summary>
        /// Material last set through SetMaterial; null means the default lit colour material.
        /// </summary>
        private LocalMaterial material = null;
        /// <summary>
        /// Source of the outline box material; replaced on every material change in SetMaterial.
        /// </summary>
        private LocalMaterial translucentMaterial;

        #endregion

        #region Constructor

        /// <summary>
        /// Both names take their number from NextId before anything is created, so the mesh and
        /// entity share it. The entity carries the ground geometry, the outline box starts hidden,
        /// and no parts exist until SetData or SetParameters supplies fractions.
        /// </summary>
        public StackedBarSceneObject(SceneDisplay sceneDisplay)
        {
            display = sceneDisplay;

            string entityName = this.GetKindName() + (NextId()).ToString();
            string meshName = entityName + "::Mesh";

            geometrySource = new GeometrySource(this);
            // The geometry source holds this object, so GetGeometryData may run during this call;
            // it reads width, depth, shape and floor mode, which still have their field defaults
            // here.
            meshInfo = display.GetEngine().GetMeshCreator().SetupStandardMesh(meshName, geometrySource);

            entity = display.GetSceneManager().CreateEntity(entityName, meshName);
            // The entity starts with the lit colour material; SetMaterial can later replace it per
            // sub-entity.
            entity.SetMaterialName(MaterialNames.LitColorMaterial);

            sceneNode = display.GetSceneManager().RootSceneNode.CreateChildSceneNode();
            sceneNode.AttachObject(entity);

            // Part meshes get the same query flag in InitializeManualObject; the outline adds one
            // more value in CreateTotalObject.
            entity.QueryFlags = 1;

            // Outline material used until the first SetMaterial call, built at TranslucentOpacity.
            translucentMaterial = LocalMaterial.A(display, MaterialNames.LitColorTranslucentMaterial, TranslucentOpacity);
            translucentMaterial.a();

            // Needs display and sceneNode to be set already, because CreateTotalObject attaches
            // the outline to sceneNode and registers its name with display.
            this.CreateTotalObject(translucentMaterial.A());
        }

        #endregion

        #region Shape Parameters

        /// <summary>
        /// Each argument is compared with the stored value to decide how much work is needed: a
        /// restack for a size or scale-type change, a full part rebuild for a shape or floor
        /// change, and a ground mesh refresh whenever size, shape or floor mode change.
        /// </summary>
        public void SetParameters(double newWidth, double newDepth, double newRotation, StackedBarShape newShape, 
            StackedBarScaleType newScaleType, StackedBarFloorDisplayType newFloorDisplayType)
        {
            // We consider the shape, scale type and floor as having been 
            // materially changed if the value that we already have is
            // different from the new value.
            //
            bool shapeChanged = shape != newShape;
            bool scaleTypeChanged = scaleType != newScaleType;
            bool floorChanged = floorDisplayType != newFloorDisplayType;

            // The bar is considered to be changed if the passed dimensions
            // are different from our current dimensions, or if we've 
            // changed the shape or floor.
            //
            bool barChanged = newWidth != width || newDepth != depth || shapeChanged || floorChanged;

            width = newWidth;
            depth = newDepth;
            // Orientation is reapplied on every call, even when nothing else changed, because
            // rotation feeds none of the change flags.
            orientation = new Quaternion(newRotation, Vector3.UNIT_Y);
            rotation = newRotation;
            sceneNode.Orientation = orientation;

            shape = newShape;
            scaleType = newScaleType;
            floorDisplayType = newFloorDisplayType;

            // A scale-type or dimension change alone only rebuilds the existing parts. A shape or
            // floor change rebuilds every part, because AddPart decides at creation time whether a
            // part gets a floor mesh.
            if ((scaleTypeChanged || barChanged) && !(shapeChanged || floorChanged))
            {
                // Restacks the existing parts with new heights; passing true also rebuilds the
                // outline, whose height depends on scale type and footprint.
                this.UpdateParts(true);
            }

            if (shapeChanged || floorChanged)
            {
                // Parts are dropped first so AddPart recreates them with or without a floor mesh
                // under the new floor mode.
                this.RemoveAllParts();
                this.UpdateParts(true);
            }

            if (barChanged)
            {
                // GetGeometryData draws the ground from width, depth, shape and floor mode but
                // never reads the scale type, so a scale-type change alone does not refresh this
                // mesh.
                meshInfo.UpdateInPlace();
                this.UpdateTotal();
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// The array is stored, not copied, and read again on later SetParameters calls. Parts are
        /// always restacked, but the outline is rebuilt only when the total differs from the stored
        /// value.
        /// </summary>
        public void SetData(MaterialFraction[] newFractions, double newTotal)
        {
            fractions = newFractions;

            // The bar is considered to be changed if the total has 
            //   changed.  If the total is zero, recalculate the proportions.
            //
            bool totalChanged = total != newTotal;
            total = newTotal;
            // Reset on each call so fractionSum covers only the new array; a null array leaves it
            // at zero.
            fractionSum = 0;

            if (newFractions != null)
            {
                foreach (MaterialFraction fraction in newFractions)
                {
                    fractionSum += fraction.Fraction;
                }
            }

            this.UpdateParts(totalChanged);
        }

        /// <summary>
        /// Maps a value to a bar height. Negative, infinite and NaN values give 0. With scale type
        /// None the height equals the value; with Volume it is the value divided by the part's
        /// footprint area, so the solid's volume equals the value. Example: Rectangle with width 2
        /// and depth 1 gives area 1.8 × 0.9 = 1.62, so value 3.24 gives height 2. Any other scale
        /// type returns 0.
        /// </summary>
        private double GetBarHeight(double value)
        {
            if (double.IsInfinity(value) || double.IsNaN(value) || value < 0)
            {
                value = 0;
            }

            double height = 0.0;
            if (scaleType == StackedBarScaleType.None)
            {
                height = value;
            }
            else if (scaleType == StackedBarScaleType.Volume)
            {
                double area = 1.0;

                // A shape other than these two keeps area 1, so the value becomes the height.
                switch (shape)
                {
                    case StackedBarShape.Rectangle:
                        area = width * InnerScale * (depth * InnerScale);
                        break;
                    case StackedBarShape.Ellipse:
                        // Area of the inner ellipse, π × half-width × half-depth; width and depth
                        // of 2 give about 2.545.
                        area = (width * InnerScale * 0.5) * (depth * InnerScale * 0.5) * Math.PI;
                        break;
                }

                height = value / area;
            }

            return height;
        }

        /// <summary>
        /// Length of one fraction's floor strip along Z, as a share of the inner depth. Example:
        /// total 10, value 4, depth 1 gives 4 / 10 × 0.9 = 0.36. When the total is zero, NaN or
        /// infinite, the share is taken of fractionSum instead, so the strips still fill the inner
        /// depth: fractions 1 and 3 with depth 1 give 0.225 and 0.675.
        /// </summary>
        private double GetFloorLength(double value)
        {
            if (double.IsInfinity(total) || double.IsNaN(total) || total == 0)
            {
                return (value / fractionSum) * (depth * InnerScale);
            }
            return (value / total) * (depth * InnerScale);
        }

        #endregion

        #region Geometry

        /// <summary>
        /// Brings the parts in line with the fractions in three passes. It matches each fraction to
        /// an existing part with the same material, creates parts for the rest while stacking all
        /// of them bottom-up, and then removes parts that no fraction used. A part rebuilds its
        /// meshes only when its own values change, so an unchanged stack costs no geometry work.
        /// </summary>
        private void UpdateParts(bool updateTotal)
        {
            if (fractions == null || fractions.Length == 0)
            {
                this.RemoveAllParts();
            }
            else
            {
                // partIndices[i] is the index in parts that serves fractions[i]; -1 means no match
                // yet.
                int[] partIndices = new int[fractions.Length];
                for (int i = 0; i < partIndices.Length; i++)
                {
                    partIndices[i] = -1;
                }

                // Searching only after the last match keeps matched parts in fraction order and
                // lets two fractions with the same material claim two different parts. Example:
                // parts [A, B] and fractions [B, A] match B at index 1, then find no A after it,
                // so a new A part is added and the old A is removed.
                int searchStart = 0;
                for (int fractionIndex = 0; fractionIndex < fractions.Length; fractionIndex++)
                {
                    int foundIndex = parts.FindIndex(
                        searchStart,
                        delegate (StackedBarPart part)
                        {
                            return part.material == fractions[fractionIndex].Material;
                        }
                    );

                    if (foundIndex != -1)
                    {
                        searchStart = foundIndex + 1;
                        partIndices[fractionIndex] = foundIndex;
                    }
                }

                // Running bottom of the next solid and the Z at which the next floor strip starts;
                // both advance across the fractions in array order.
                double baseHeight = 0.0, floorPosition = 0.0;
                for (int j = 0; j < partIndices.Length; j++)
                {
                    if (partIndices[j] == -1)
                    {
                        // AddPart appends, so indices already stored in partIndices stay valid.
                        partIndices[j] = this.AddPart(fractions[j].Material);
                    }

                    StackedBarPart part = parts[partIndices[j]];

                    MaterialFraction fraction = fractions[j];

                    double partHeight = this.GetBarHeight(fraction.Fraction);
                    // Each solid sits on top of the previous ones, centred on the node and using
                    // the inner footprint.
                    part.UpdateShape(shape, baseHeight, partHeight, width * InnerScale, depth * InnerScale);
                    baseHeight += partHeight;

                    if (floorDisplayType != StackedBarFloorDisplayType.None)
                    {
                        double floorWidth = width * FloorWidthScale;
                        double floorLength = this.GetFloorLength(fraction.Fraction);

                        // Puts the strip's centre just outside the bar's outer edge; width 2 gives
                        // 1 + 0.1 = 1.1, or -1.1 for Left.
                        double floorOffsetX = width / 2.0 + floorWidth / 2.0;
                        if (floorDisplayType == StackedBarFloorDisplayType.Left)
                        {
                            floorOffsetX = -floorOffsetX;
                        }
                        // The first strip starts at the inner plate's +Z edge, and each strip runs
                        // toward -Z from its start, so the strips lie end to end.
                        part.UpdateFloor(floorOffsetX, floorPosition + depth * InnerScale / 2, floorLength, floorWidth);

                        // Moves the next start back by this strip's length, e.g. from 0.45 to 0.09
                        // after a 0.36 strip.
                        floorPosition = floorPosition - floorLength;
                    }
                }

                // Sized after any AddPart calls, so new parts are covered.
                bool[] used = new bool[parts.Count];
                for (int k = 0; k < partIndices.Length; k++)
                {
                    used[partIndices[k]] = true;
                }

                // Removing from the highest index down keeps the lower indices in used pointing at
                // the same parts.
                for (int m = used.Length - 1; m >= 0; m--)
                {
                    if (!used[m])
                    {
                        this.RemovePart(m);
                    }
                }
            }

            // The outline is rebuilt only when asked, because its geometry depends on total,
            // shape, size and scale type but not on the fractions.
            if (updateTotal)
            {
                this.UpdateTotal();
            }
        }

        /// <summary>
        /// Shows the outline box for a positive finite total, at the height GetBarHeight gives the
        /// total, and hides it otherwise. The box starts at height 0 like the bottom part, so with
        /// scale type None and fractions that add up to the total its top sits at about the top of
        /// the stack.
        /// </summary>
        private void UpdateTotal()
        {
            if (total > 0 && !double.IsNaN(total) && !double.IsInfinity(total))
            {
                totalObject.Visible = true;

                ColourValue colour;
                colour = new ColourValue();

                // Starts from the medium grey and then overrides its alpha.
                colour.SetAsARGB(MediumGrey.GetAsARGB());

                colour.a = 76;

                // Makes the box 0.1% larger in every dimension than the inner footprint and the
                // total height, so its faces lie just outside the parts' faces.
                double scale = 1.001;

                switch (shape)
                {
                    case StackedBarShape.Rectangle:
                        ShapeMeshBuilder.BuildBox(totalObject, Vector3.ZERO, width * InnerScale * scale, depth * InnerScale * scale, this.GetBarHeight(total) * scale, colour);
                        break;
                    case StackedBarShape.Ellipse:
                        ShapeMeshBuilder.BuildEllipse(totalObject, Vector3.ZERO, width * InnerScale * scale, depth * InnerScale * scale, this.GetBarHeight(total) * scale, colour);
                        break;
                }
            }
            else
            {
                totalObject.Visible = false;
            }
        }

        /// <summary>
        /// Walks the unit circle in SegmentCount equal steps, passing the callback each step's
        /// start and end directions plus a running value; the callback's return becomes the running
        /// value for the next step. The first start is (1, 0) and the last end lies at angle 2π, so
        /// the pieces close the loop; with 32 segments each step spans 11.25 degrees.
        /// </summary>
        private static void ForEachEllipseSegment(Func<Tuple<Vector2, Vector2, double>, double> emitSegment)
        {
            Vector2 previous = new Vector2(1.0, 0);
            double accumulated = 0.0;
            for (int segment = 0; segment < SegmentCount; segment++)
            {
                // Angle of this segment's end point; segment 0 ends at 2π / 32.
                double angle = (((double)(segment) + 1.0) / SegmentCount) * 2.0 * Math.PI;

                // Cos and sin already give unit length, so normalising only trims rounding error.
                Vector2 next = new Vector2(Math.Cos(angle), Math.Sin(angle)).NormalisedCopy;

                accumulated = emitSegment(Tuple.Create(previous, next, accumulated));
                previous = next;
            }
        }

        #endregion

        #region Native Methods

        /// <summary>
        /// Gives a new manual object one section holding a degenerate triangle of three identical
        /// vertices at the origin, so the later BeginUpdate(0) calls in ShapeMeshBuilder have a
        /// section 0 to rewrite. It also attaches the object to sceneNode and registers its name
        /// with display, which DestroyManualObject undoes.
        /// </summary>
        private void InitializeManualObject(IOgreManualObject manualObject, String materialName)
        {
            // Marked dynamic because its section is rewritten whenever sizes or values change.
            manualObject.Dynamic = true;

            manualObject.Begin(materialName);

            // Set Position.
            manualObject.Position(new Vector3(0, 0, 0));

            // Set Normal.
            manualObject.Normal(Vector3.UNIT_Y);

            // Set Color.
            manualObject.Colour(ColourValue.White);

            // Set Texture Coordinate.
            manualObject.TextureCoord(0, 0);

            //
            // Set All Data In Immediate Mode To Create First Triangle:
            //

            // Set Position.
            manualObject.Position(new Vector3(0, 0, 0));

            // Set Normal.
            manualObject.Normal(Vector3.UNIT_Y);

            // Set Color.
            manualObject.Colour(ColourValue.White);

            // Set Texture Coordinate.
            manualObject.TextureCoord(0, 0);

            // Set Position.
            manualObject.Position(new Vector3(0, 0, 0));

            // Set Normal.
            manualObject.Normal(Vector3.UNIT_Y);

            // Set Color.
            manualObject.Colour(ColourValue.White);

            // Set Texture Coordinate.
            manualObject.TextureCoord(0, 0);

            manualObject.Triangle(0, 1, 2);

            manualObject.End();

            // Attaching here makes every part and the outline follow the bar's position, rotation
            // and visibility.
            sceneNode.AttachObject(manualObject);

            manualObject.QueryFlags = 1;
            // Registers the object's name against this bar in display; DestroyManualObject removes
            // it again.
            display.RegisterObjectName(manualObject.Name, this);
        }

        /// <summary>
        /// Creates the manual objects for one fraction, appends the part and returns its index. The
        /// floor mesh exists only if floor display is on at creation time, which is why
        /// SetParameters rebuilds all parts when the floor mode changes.
        /// </summary>
        private int AddPart(IMaterial partMaterial)
        {
            LocalMaterial localMaterial = partMaterial as LocalMaterial;

            // A material that is not a LocalMaterial, or null, falls back to the plain lit colour
            // material.
            String materialName = MaterialNames.LitColorMaterial;
            if (localMaterial != null)
            {
                materialName = localMaterial.A();
            }

            // Each mesh draws its own number from the shared counter, so its name matches no other
            // part or bar.
            IOgreManualObject mesh3D = display.GetSceneManager().CreateManualObject(this.GetKindName() + "::ManualPart3D::" + (NextId()).ToString());

            this.InitializeManualObject(mesh3D, materialName);

            IOgreManualObject mesh2D = null;

            if (floorDisplayType != StackedBarFloorDisplayType.None)
            {
                mesh2D = display.GetSceneManager().CreateManualObject(this.GetKindName() + "::ManualPart2D::" + (NextId()).ToString());
                this.InitializeManualObject(mesh2D, materialName);
            }

            // UpdateParts later compares this stored material with == against each fraction's
            // material to reuse the part.
            parts.Add(new StackedBarPart(mesh3D, mesh2D, partMaterial, null));

            return parts.Count - 1;
        }


        /// <summary>
        /// Takes the part out of the list before freeing its meshes; Mesh2D may be null, which
        /// DestroyManualObject skips.
        /// </summary>
        private void RemovePart(int partIndex)
        {
            StackedBarPart part = parts[partIndex];
            parts.RemoveAt(partIndex);
            this.DestroyManualObject(part.Mesh3D);
            this.DestroyManualObject(part.Mesh2D);
        }

        /// <summary>
        /// Reverses InitializeManualObject: unregisters the name, detaches from sceneNode, then
        /// destroys the object in the scene manager. A null object is ignored, which covers parts
        /// created without a floor mesh.
        /// </summary>
        private void DestroyManualObject(IOgreManualObject manualObject)
        {
            if (manualObject == null)
            {
                return;
            }

            display.RemoveObjectName(manualObject.Name);
            sceneNode.DetachObject(manualObject);
            display.GetSceneManager().DestroyManualObject(manualObject);
        }

        /// <summary>
        /// Removes from the end so no remaining element shifts during removal.
        /// </summary>
        private void RemoveAllParts()
        {
            while (parts.Count > 0)
            {
                this.RemovePart(parts.Count - 1);
            }
        }

        #endregion

        #region IDisplayStackedBar Methods

        public void SetSelected(bool selected)
        {
            display.RaiseFrame();
        }

        public void MoveTo(Vector3 newPosition)
        {
            // Requests a redraw only when the position actually changes.
            if (position != newPosition)
            {
                position = newPosition;
                sceneNode.Position = newPosition;
                display.RaiseFrame();
            }
        }

        /// <summary>
        /// Leaves totalObject null; the caller either recreates it at once, as SetMaterial does, or
        /// is tearing the bar down.
        /// </summary>
        private void DestroyTotalObject()
        {
            sceneNode.DetachObject(totalObject);
            display.GetSceneManager().DestroyManualObject(totalObject);
            totalObject = null;
        }

        /// <summary>
        /// Creates the outline hidden and leaves visibility to UpdateTotal. It is drawn in the
        /// overlay render queue, and 8 is OR-ed into the query flag set by InitializeManualObject.
        /// </summary>
        private void CreateTotalObject(string materialName)
        {
            totalObject = display.GetSceneManager().CreateManualObject(this.GetKindName() + "::ManualPart3D::Total::" + (NextId()).ToString());
            this.InitializeManualObject(totalObject, materialName);

            totalObject.Visible = false;
            totalObject.RenderQueueGroup = (byte)display.GetEngine().GetRenderQueueIds().RENDER_QUEUE_OVERLAY;
            totalObject.QueryFlags = totalObject.QueryFlags | 8u;
        }

        /// <summary>
        /// The order matters. The entity and outline are detached before the node is removed and
        /// destroyed, and meshInfo is disposed last. Segment parts are removed before the node goes.
        /// </summary>
        public void Destroy()
        {
            if (display != null)
            {
                display.UnregisterObject(this);
            }

            this.RemoveAllParts();

            sceneNode.DetachObject(entity);
            display?.GetSceneManager().DestroyEntity(entity);

            this.DestroyTotalObject();

            sceneNode.ParentSceneNode.RemoveChild(sceneNode);
            display?.GetSceneManager().DestroySceneNode(sceneNode.Name);

            // With entity null, MoveableName returns null after teardown.
            sceneNode = null;
            entity = null;
            totalObject = null;
            meshInfo.Dispose();
            display?.RaiseFrame();
        }

        /// <summary>
        /// Stored and returned as given; nothing else in this class reads it.
        /// </summary>
        public IPositionedObject Object
        {
            get
            {
                return positionedObject;
            }

            set
            {
                positionedObject = value;
            }
        }

        /// <summary>
        /// Hiding the node hides the entity, the parts and the outline together, since all are
        /// attached to it.
        /// </summary>
        public void SetUserLayerVisible(bool visible)
        {
            sceneNode.Visible = visible;
            display.RaiseFrame();
        }

        /// <summary>
        /// Name of the ground entity, or null once Destroy has run.
        /// </summary>
        public String MoveableName
        {
            get
            {
                if (entity != null)
                {
                    return entity.Name;
                }
                return null;
            }
        }

        #endregion

        #region ISceneObject Members

        /// <summary>
        /// Tests the ray against a flat width × depth rectangle for both shapes, so only the ground
        /// footprint counts and not the bar's height. A hit returns the point at the distance the
        /// test reports.
        /// </summary>
        public SceneDisplay.HitResult IntersectedBy(Ray ray, IOgreViewport viewport)
        {
            Pair<bool, double> hit = CameraGeometry.RayHitsGroundRectangle(ray, width, depth);

            if (hit.first)
            {
                return new SceneDisplay.HitResult(null, 1, ray.GetPoint(hit.second));
            }

            return SceneDisplay.HitResult.NoHit;
        }

        #endregion

        /// <summary>
        /// Moves the bar's node, with everything attached, under a new parent; the node must
        /// already have a parent.
        /// </summary>
        public void ReparentTo(IOgreSceneNode newParent)
        {
            sceneNode.ParentSceneNode.RemoveChild(sceneNode);
            newParent.AddChild(sceneNode);
        }

        /// <summary>
        /// Returns the bar's own node, not its parent.
        /// </summary>
        public IOgreSceneNode ParentSceneNode
        {
            get
            {
                return sceneNode;
            }
        }

        #region IDrawingElement Members

        /// <summary>
        /// Matches the two geometryIndex values GetGeometryData handles: 0 for the border and 1 for
        /// the inner plate.
        /// </summary>
        public int NumberOfGeometry
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Corners in the order (-x,-z), (-x,+z), (+x,+z), (+x,-z) at height 0, centred on the
        /// origin; GetGeometryData and the floor code index them in this order.
        /// </summary>
        private List<Vector3> GetRectangleCorners(double rectWidth, double rectDepth)
        {
            double w = (double)rectWidth;
            double d = (double)rectDepth;

            return new List<Vector3>{
                new Vector3(-w/2, 0, -d/2),
                new Vector3(-w/2, 0,  d/2),
                new Vector3(w/2, 0, d/2),
                new Vector3(w/2, 0, -d/2)
            };
        }

        /// <summary>
        /// Fills the ground mesh for one geometry index: 0 is the light-grey border ring between
        /// the outer and inner footprints, and 1 is the medium-grey inner plate. A floor mode adds
        /// a matching frame or plate beside the bar. Vertices are appended to the given lists, and
        /// indices refer to positions in the vertex list.
        /// </summary>
        public GeometryData GetGeometryData(int geometryIndex, IList<PNTCVert> vertices, IList<ushort> indices)
        {
            if (shape == StackedBarShape.Rectangle)
            {
                // Outer is the full footprint and inner the 90% footprint where the parts stand.
                List<Vector3> outer = this.GetRectangleCorners(width, depth);
                List<Vector3> inner = this.GetRectangleCorners(width * InnerScale, depth * InnerScale);

                // Eight triangles, two per side, fill the ring between the outer and inner
                // rectangles; each run of three vertices forms one triangle.
                if (geometryIndex == 0)
                {
                    vertices.Add(new PNTCVert(outer[0], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(outer[1], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(inner[0], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(inner[0], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(outer[1], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(inner[1], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(inner[1], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(outer[1], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(outer[2], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(outer[2], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(inner[2], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(inner[1], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(outer[2], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(outer[3], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(inner[2], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(inner[2], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(outer[3], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(inner[3], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(inner[3], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(outer[3], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(outer[0], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(outer[0], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(inner[0], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(inner[3], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                }

                if (geometryIndex == 1)
                {
                    // Two triangles cover the inner rectangle; texture coordinates run from 0 to
                    // the inner width and depth, so the texture scales with world size.
                    vertices.Add(new PNTCVert(inner[3], Vector3.UNIT_Y, MediumGrey, new Vector2(width * InnerScale, 0)));
                    vertices.Add(new PNTCVert(inner[0], Vector3.UNIT_Y, MediumGrey, new Vector2(0, 0)));
                    vertices.Add(new PNTCVert(inner[2], Vector3.UNIT_Y, MediumGrey, new Vector2(width * InnerScale, depth * InnerScale)));
                    vertices.Add(new PNTCVert(inner[2], Vector3.UNIT_Y, MediumGrey, new Vector2(width * InnerScale, depth * InnerScale)));
                    vertices.Add(new PNTCVert(inner[0], Vector3.UNIT_Y, MediumGrey, new Vector2(0, 0)));
                    vertices.Add(new PNTCVert(inner[1], Vector3.UNIT_Y, MediumGrey, new Vector2(0, depth * InnerScale)));
                }

                // Every vertex gets its own index in order, so the mesh is drawn as an unshared
                // triangle list.
                for (int i = 0; i < vertices.Count; i++)
                {
                    indices.Add((ushort)i);
                }
            }
            else if (shape == StackedBarShape.Ellipse)
            {
                // Index 0 in the segment triangles below refers to this centre vertex, so the
                // plate is a fan around it.
                if (geometryIndex == 1)
                {
                    vertices.Add(new PNTCVert(Vector3.ZERO, Vector3.UNIT_Y, MediumGrey,
                        Vector2.ZERO));
                }

                // Half sizes of the inner ellipse, used as texture coordinates so the plate's
                // texture is in world units.
                double halfWidth = width * InnerScale / 2.0;
                double halfDepth = depth * InnerScale / 2.0;

                ForEachEllipseSegment(
                    delegate (Tuple<Vector2, Vector2, double> segment)
                    {
                        Vector2 start = segment.Item1, end = segment.Item2;
                        // Position in the vertex list where this segment's vertices begin.
                        int firstVertex = vertices.Count;
                        if (geometryIndex == 1)
                        {
                            // Rim point of the inner ellipse: the unit direction scaled by width
                            // and depth, then by half of InnerScale; direction (1, 0) with width 2
                            // gives x = 0.9.
                            vertices.Add(new PNTCVert(new Vector3(start.x * width, 0, start.y * depth) * (InnerScale * 0.5), 
                                Vector3.UNIT_Y, MediumGrey, new Vector2(start.x * halfWidth, start.y * halfDepth)));
                            vertices.Add(new PNTCVert(new Vector3(end.x * width, 0, end.y * depth) * (InnerScale * 0.5), 
                                Vector3.UNIT_Y, MediumGrey, new Vector2(end.x * halfWidth, end.y * halfDepth)));
                        }

                        // Set when this segment adds two extra vertices that extend the border out
                        // to the floor side.
                        bool hasFloorLink = false;
                        if (geometryIndex == 0)
                        {
                            vertices.Add(new PNTCVert(new Vector3(start.x * width, 0, start.y * depth) * (InnerScale * 0.5), 
                                Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                            vertices.Add(new PNTCVert(new Vector3(end.x * width, 0, end.y * depth) * (InnerScale * 0.5), 
                                Vector3.UNIT_Y, LightGrey, Vector2.ZERO));

                            // Outer rim at half the full width and depth, so each segment adds a
                            // four-vertex quad of the border ring.
                            vertices.Add(new PNTCVert(new Vector3(end.x * width, 0, end.y * depth) * 0.5, 
                                Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                            vertices.Add(new PNTCVert(new Vector3(start.x * width, 0, start.y * depth) * 0.5, 
                                Vector3.UNIT_Y, LightGrey, Vector2.ZERO));

                            // Only segments with a point on the floor's side get a link; the
                            // 0.0001 margin keeps points that lie at x = 0 only up to rounding
                            // from counting on their own.
                            if (floorDisplayType == StackedBarFloorDisplayType.Left)
                            {
                                if (end.x < -0.0001 || start.x < -0.0001)
                                {
                                    hasFloorLink = true;
                                    // Link vertices lie on the line x = -width/2 at the Z of the
                                    // segment's ends, reaching the outer edge where the floor
                                    // frame begins.
                                    vertices.Add(new PNTCVert(new Vector3(-width, 0, end.y * depth) * 0.5, 
                                        Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                                    vertices.Add(new PNTCVert(new Vector3(-width, 0, start.y * depth) * 0.5, 
                                        Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                                }
                            }
                            if (floorDisplayType == StackedBarFloorDisplayType.Right)
                            {
                                if (end.x > 0.0001 || start.x > 0.0001)
                                {
                                    hasFloorLink = true;
                                    vertices.Add(new PNTCVert(new Vector3(width, 0, end.y * depth) * 0.5, 
                                        Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                                    vertices.Add(new PNTCVert(new Vector3(width, 0, start.y * depth) * 0.5, 
                                        Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                                }
                            }
                        }

                        // Make the triangles.  One triangle connects the edge of the shape
                        // to the floor, and the other makes the floor plate for the bar.

                        if (geometryIndex == 1)
                        {
                            // One fan triangle from the centre to this segment's two rim points.
                            indices.Add(0);
                            indices.Add((ushort)(firstVertex + 1));
                            indices.Add((ushort)(firstVertex));
                        }

                        if (geometryIndex == 0)
                        {
                            // Two triangles fill the quad between the inner and the outer rim.
                            indices.Add((ushort)(firstVertex + 1));
                            indices.Add((ushort)(firstVertex + 2));
                            indices.Add((ushort)(firstVertex + 3));

                            indices.Add((ushort)(firstVertex + 3));
                            indices.Add((ushort)(firstVertex));
                            indices.Add((ushort)(firstVertex + 1));

                            if (hasFloorLink)
                            {
                                // Two triangles fill the quad between the outer rim and the link
                                // vertices at the footprint's side edge.
                                indices.Add((ushort)(firstVertex + 3));
                                indices.Add((ushort)(firstVertex + 2));
                                indices.Add((ushort)(firstVertex + 5));

                                indices.Add((ushort)(firstVertex + 5));
                                indices.Add((ushort)(firstVertex + 2));
                                indices.Add((ushort)(firstVertex + 4));
                            }
                        }

                        // The running value is not needed here, so it stays 0.
                        return 0;
                    }
                );
            }

            // Shared by both shapes: builds the floor frame for index 0 or the floor plate for
            // index 1, centred at the same X offset UpdateParts gives the strips.
            if (floorDisplayType != StackedBarFloorDisplayType.None)
            {
                double offsetX = width / 2.0 + width * FloorWidthScale / 2.0;
                if (floorDisplayType == StackedBarFloorDisplayType.Left)
                {
                    offsetX = -offsetX;
                }

                Vector3 offset = new Vector3(offsetX, 0, 0);

                // The outer frame is as wide as the strip plus the border width, 0.1 of the width,
                // and as deep as the footprint; the inner rectangle matches the strip width and
                // the inner depth. Example: width 2, depth 1, Right gives an outer span of x 0.9
                // to 1.3 and an inner span of 1.0 to 1.2.
                List<Vector3> floorOuter = GetRectangleCorners(width * FloorWidthScale + (1.0 - InnerScale) * width, depth).Select(corner => corner + offset).ToList();
                List<Vector3> floorInner = GetRectangleCorners(width * FloorWidthScale, depth * InnerScale).Select(corner => corner + offset).ToList();

                // The frame corners on the side facing the bar are pulled in to the inner
                // rectangle's x, which equals the bar's outer edge, so the frame does not overlap
                // the bar's own border; in the Right example the corners at x 0.9 move to 1.0.
                if (floorDisplayType == StackedBarFloorDisplayType.Left)
                {
                    Vector3 corner = floorOuter[2];
                    corner.x = floorInner[2].x;
                    floorOuter[2] = corner;

                    corner = floorOuter[3];
                    corner.x = floorInner[3].x;
                    floorOuter[3] = corner;
                }
                else if (floorDisplayType == StackedBarFloorDisplayType.Right)
                {
                    Vector3 corner = floorOuter[0];
                    corner.x = floorInner[0].x;
                    floorOuter[0] = corner;

                    corner = floorOuter[1];
                    corner.x = floorInner[1].x;
                    floorOuter[1] = corner;
                }

                // Only vertices added from here on are indexed below, because the shape code above
                // has already indexed its own.
                int floorStart = vertices.Count;

                // The frame is the ring between the outer and inner rectangles without its side
                // facing the bar: Left draws the -x, +z and -z sides, and Right the +z, +x and -z
                // sides.
                if (geometryIndex == 0)
                {
                    if (floorDisplayType == StackedBarFloorDisplayType.Left)
                    {
                        vertices.Add(new PNTCVert(floorOuter[0], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                        vertices.Add(new PNTCVert(floorOuter[1], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                        vertices.Add(new PNTCVert(floorInner[0], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                        vertices.Add(new PNTCVert(floorInner[0], Vector3.UNIT_Y, LightGrey, Vector2.ZERO)); 
                        vertices.Add(new PNTCVert(floorOuter[1], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                        vertices.Add(new PNTCVert(floorInner[1], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    }

                    vertices.Add(new PNTCVert(floorInner[1], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(floorOuter[1], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(floorOuter[2], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(floorOuter[2], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(floorInner[2], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(floorInner[1], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));

                    if (floorDisplayType == StackedBarFloorDisplayType.Right)
                    {
                        vertices.Add(new PNTCVert(floorOuter[2], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                        vertices.Add(new PNTCVert(floorOuter[3], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                        vertices.Add(new PNTCVert(floorInner[2], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                        vertices.Add(new PNTCVert(floorInner[2], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                        vertices.Add(new PNTCVert(floorOuter[3], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                        vertices.Add(new PNTCVert(floorInner[3], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    }

                    vertices.Add(new PNTCVert(floorInner[3], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(floorOuter[3], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(floorOuter[0], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(floorOuter[0], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(floorInner[0], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                    vertices.Add(new PNTCVert(floorInner[3], Vector3.UNIT_Y, LightGrey, Vector2.ZERO));
                }

                // The plate covers the inner floor rectangle, with texture coordinates in world
                // units like the bar's plate.
                if (geometryIndex == 1)
                {
                    vertices.Add(new PNTCVert(floorInner[3], Vector3.UNIT_Y, MediumGrey, new Vector2(width * FloorWidthScale, 0)));
                    vertices.Add(new PNTCVert(floorInner[0], Vector3.UNIT_Y, MediumGrey, new Vector2(0, 0)));
                    vertices.Add(new PNTCVert(floorInner[2], Vector3.UNIT_Y, MediumGrey, new Vector2(width * FloorWidthScale, depth * InnerScale)));
                    vertices.Add(new PNTCVert(floorInner[2], Vector3.UNIT_Y, MediumGrey, new Vector2(width * FloorWidthScale, depth * InnerScale)));
                    vertices.Add(new PNTCVert(floorInner[0], Vector3.UNIT_Y, MediumGrey, new Vector2(0, 0)));
                    vertices.Add(new PNTCVert(floorInner[1], Vector3.UNIT_Y, MediumGrey, new Vector2(0, depth * InnerScale)));
                }

                for (int i = floorStart; i < vertices.Count; i++)
                {
                    indices.Add((ushort)i);
                }
            }

            // Both geometries use the lit colour material; SetMaterial may later change the
            // entity's sub-entity material.
            return new GeometryData() { MaterialName = MaterialNames.LitColorMaterial };
        }

        /// <summary>
        /// Reports the node's last position set by MoveTo, or NaN components before the first move.
        /// </summary>
        public Vector3 Translation
        {
            get
            {
                return position;
            }
        }

        public Vector3 Scale
        {
            get
            {
                return Vector3.UNIT_SCALE;
            }
        }

        public Quaternion Orientation
        {
            get
            {
                return orientation;
            }
        }

        /// <summary>
        /// Switches the ground entity's sub-entity to the new material and rebuilds the outline
        /// with a translucent version of it; nothing happens if the material is unchanged. The
        /// argument must be a LocalMaterial or null, since the cast throws otherwise. Parts keep
        /// the materials of their own fractions.
        /// </summary>
        public void SetMaterial(IList<IDrawingElement> elements, int subEntityIndex, IMaterial newMaterial)
        {
            LocalMaterial localMaterial = (LocalMaterial)newMaterial;

            if (localMaterial != material)
            {
                material = localMaterial;
                // Null resets to the default lit colour material.
                string materialName = material == null ? MaterialNames.LitColorMaterial : material.A();

                IOgreSubEntity subEntity = entity.GetSubEntity(subEntityIndex);
                // Skips the assignment when the sub-entity already uses that material.
                if (materialName != null && subEntity.MaterialName != materialName)
                {
                    subEntity.MaterialName = materialName;
                }

                if (material != null)
                {
                    translucentMaterial = material.CreateTranslucentClone(StackedBarSceneObject.TranslucentOpacity);
                }
                else
                {
                    translucentMaterial = LocalMaterial.A(display, MaterialNames.LitColorTranslucentMaterial, StackedBarSceneObject.TranslucentOpacity);
                }

                if (totalObject != null)
                {
                    translucentMaterial.a();
                }

                string translucentName = translucentMaterial == null ? MaterialNames.LitColorTranslucentMaterial : translucentMaterial.A();

                // The outline is recreated instead of being given a new material, so it returns as
                // a placeholder; UpdateTotal then rebuilds its box and sets its visibility.
                this.DestroyTotalObject();
                this.CreateTotalObject(translucentName);

                this.UpdateTotal();
            }
        }

        #endregion

        /// <summary>
        /// One fraction's visuals: a stacked solid and, when floor display was on at creation, a
        /// flat strip beside the bar. It caches the last values used for each mesh and rebuilds a
        /// mesh only when they change.
        /// </summary>
        private class StackedBarPart
        {
            public readonly IOgreManualObject Mesh3D;
            public readonly IOgreManualObject Mesh2D;
            /// <summary>
            /// Compared with each fraction's material in UpdateParts to decide whether this part
            /// can be reused.
            /// </summary>
            public readonly IMaterial material;
            public readonly String meshName;

            /// <summary>
            /// Start at -1 so the first call differs from the cache and builds the mesh; the bottom
            /// part's base height of 0, for example, never matches.
            /// </summary>
            private double baseHeight = -1.0;
            private double height = -1.0;
            private double width = -1.0;
            private double depth = -1.0;
            private double floorX = -1.0;
            private double floorZ = -1.0;
            private double floorLength = -1.0;
            private double floorWidth = -1.0;

            private StackedBarShape shape;

            public StackedBarPart(IOgreManualObject mesh3D, IOgreManualObject mesh2D, IMaterial partMaterial, String partMeshName)
            {
                Mesh3D = mesh3D;
                Mesh2D = mesh2D;
                material = partMaterial;
                meshName = partMeshName;
            }

            /// <summary>
            /// Rebuilds the solid only when shape, base, height, width or depth differ from the
            /// cached values; the solid's bottom sits at baseHeight above the node.
            /// </summary>
            public void UpdateShape(StackedBarShape newShape, double newBaseHeight, double newHeight, double newWidth, double newDepth)
            {
                if (shape != newShape ||
                    newBaseHeight != baseHeight ||
                    height != newHeight ||
                    newWidth != width ||
                    newDepth != depth)
                {
                    shape = newShape;
                    baseHeight = newBaseHeight;
                    height = newHeight;
                    width = newWidth;
                    depth = newDepth;

                    switch (shape)
                    {
                        case StackedBarShape.Rectangle:
                            ShapeMeshBuilder.BuildBox(
                                Mesh3D,
                                new Vector3(0.0, baseHeight, 0.0),
                                width,
                                depth,
                                height,
                                ColourValue.White
                            );
                            break;
                        case StackedBarShape.Ellipse:
                            ShapeMeshBuilder.BuildEllipse(
                                Mesh3D,
                                new Vector3(0.0, baseHeight, 0.0),
                                width,
                                depth,
                                height,
                                ColourValue.White
                            );
                            break;
                    }
                }
            }

            /// <summary>
            /// Parts created without a floor mesh ignore floor updates. The strip is rebuilt only
            /// when its position or size changes, and it lies at y 0.01, just above the ground
            /// plate.
            /// </summary>
            public void UpdateFloor(double newFloorX, double newFloorZ, double newFloorLength, double newFloorWidth)
            {
                if (Mesh2D == null)
                {
                    return;
                }

                if (floorX != newFloorX ||
                    floorZ != newFloorZ ||
                    floorLength != newFloorLength ||
                    floorWidth != newFloorWidth)
                {
                    floorX = newFloorX;
                    floorZ = newFloorZ;
                    floorLength = newFloorLength;
                    floorWidth = newFloorWidth;

                    ShapeMeshBuilder.BuildRectangle(
                        Mesh2D,
                        new Vector3(floorX, 0.01, floorZ),
                        floorWidth,
                        floorLength,
                        ColourValue.White
                    );
                }
            }
        }

        /// <summary>
        /// Each builder rewrites section 0 of an existing manual object, so the object must first
        /// have been set up by InitializeManualObject. Texture coordinates are in world units.
        /// </summary>
        private class ShapeMeshBuilder
        {
            /// <summary>
            /// Builds a box whose base centre is at origin: six faces of four vertices each, 24
            /// vertices in all, with two triangles per face.
            /// </summary>
            public static void BuildBox(IOgreManualObject manualObject, Vector3 origin, double width, double depth,
                double height, ColourValue colour)
            {
                double halfWidth = (double)(width / 2);
                double halfDepth = (double)(depth / 2);

                // Replaces the vertices of section 0 instead of adding a new section.
                manualObject.BeginUpdate(0);

                // Top face.
                manualObject.Position(origin + new Vector3(-halfWidth, height, -halfDepth));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(-halfWidth, -halfDepth);
                manualObject.Position(origin + new Vector3(-halfWidth, height, halfDepth));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(-halfWidth, halfDepth);
                manualObject.Position(origin + new Vector3(halfWidth, height, halfDepth));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(halfWidth, halfDepth);
                manualObject.Position(origin + new Vector3(halfWidth, height, -halfDepth));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(halfWidth, -halfDepth);

                // +z face.

                manualObject.Position(origin + new Vector3(-halfWidth, height, halfDepth));
                manualObject.Normal(new Vector3(0, 0, 1));
                manualObject.Colour(colour);
                // Side faces map texture V from -height at the top to 0 at the bottom and U across
                // the face's width.
                manualObject.TextureCoord(0, -height);
                manualObject.Position(origin + new Vector3(-halfWidth, 0, halfDepth));
                manualObject.Normal(new Vector3(0, 0, 1));
                manualObject.Colour(colour);
                manualObject.TextureCoord(0, 0);
                manualObject.Position(origin + new Vector3(halfWidth, 0, halfDepth));
                manualObject.Normal(new Vector3(0, 0, 1));
                manualObject.Colour(colour);
                manualObject.TextureCoord(width, 0);
                manualObject.Position(origin + new Vector3(halfWidth, height, halfDepth));
                manualObject.Normal(new Vector3(0, 0, 1));
                manualObject.Colour(colour);
                manualObject.TextureCoord(width, -height);

                //-x face.

                manualObject.Position(origin + new Vector3(-halfWidth, height, -halfDepth));
                manualObject.Normal(new Vector3(-1, 0, 0));
                manualObject.Colour(colour);
                manualObject.TextureCoord(0, -height);
                manualObject.Position(origin + new Vector3(-halfWidth, 0, -halfDepth));
                manualObject.Normal(new Vector3(-1, 0, 0));
                manualObject.Colour(colour);
                manualObject.TextureCoord(0, 0);
                manualObject.Position(origin + new Vector3(-halfWidth, 0, halfDepth));
                manualObject.Normal(new Vector3(-1, 0, 0));
                manualObject.Colour(colour);
                manualObject.TextureCoord(depth, 0);
                manualObject.Position(origin + new Vector3(-halfWidth, height, halfDepth));
                manualObject.Normal(new Vector3(-1, 0, 0));
                manualObject.Colour(colour);
                manualObject.TextureCoord(depth, -height);

                // +x face.

                manualObject.Position(origin + new Vector3(halfWidth, height, halfDepth));
                manualObject.Normal(new Vector3(1, 0, 0));
                manualObject.Colour(colour);
                manualObject.TextureCoord(0, -height);

                manualObject.Position(origin + new Vector3(halfWidth, 0, halfDepth));
                manualObject.Normal(new Vector3(1, 0, 0));
                manualObject.Colour(colour);
                manualObject.TextureCoord(0, 0);

                manualObject.Position(origin + new Vector3(halfWidth, 0, -halfDepth));
                manualObject.Normal(new Vector3(1, 0, 0));
                manualObject.Colour(colour);
                manualObject.TextureCoord(depth, 0);
                manualObject.Position(origin + new Vector3(halfWidth, height, -halfDepth));
                manualObject.Normal(new Vector3(1, 0, 0));
                manualObject.Colour(colour);
                manualObject.TextureCoord(depth, -height);

                // The -z face, laid out like the other sides.
                manualObject.Position(origin + new Vector3(halfWidth, height, -halfDepth));
                manualObject.Normal(new Vector3(0, 0, -1));
                manualObject.Colour(colour);
                manualObject.TextureCoord(0, -height);
                manualObject.Position(origin + new Vector3(halfWidth, 0, -halfDepth));
                manualObject.Normal(new Vector3(0, 0, -1));
                manualObject.Colour(colour);
                manualObject.TextureCoord(0, 0);
                manualObject.Position(origin + new Vector3(-halfWidth, 0, -halfDepth));
                manualObject.Normal(new Vector3(0, 0, -1));
                manualObject.Colour(colour);
                manualObject.TextureCoord(width, 0);
                manualObject.Position(origin + new Vector3(-halfWidth, height, -halfDepth));
                manualObject.Normal(new Vector3(0, 0, -1));
                manualObject.Colour(colour);
                manualObject.TextureCoord(width, -height);

                // A base at ground level is lifted by 0.01 for the bottom face only, so that face
                // does not share a plane with the ground plate.
                if (origin.y == 0)
                {
                    origin.y = 0.01;
                }

                // Bottom face.

                manualObject.Position(origin + new Vector3(-halfWidth, 0, -halfDepth));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(-halfWidth, -halfDepth);
                manualObject.Position(origin + new Vector3(-halfWidth, 0, halfDepth));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(-halfWidth, halfDepth);
                manualObject.Position(origin + new Vector3(halfWidth, 0, halfDepth));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(halfWidth, halfDepth);
                manualObject.Position(origin + new Vector3(halfWidth, 0, -halfDepth));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(halfWidth, -halfDepth);

                // Each face uses (a, b, d) and (d, b, c) on its four vertices in order.
                manualObject.Triangle(0, 1, 3);
                manualObject.Triangle(3, 1, 2);

                manualObject.Triangle(4, 5, 7);
                manualObject.Triangle(7, 5, 6);

                manualObject.Triangle(8, 9, 11);
                manualObject.Triangle(11, 9, 10);

                manualObject.Triangle(12, 13, 15);
                manualObject.Triangle(15, 13, 14);

                manualObject.Triangle(16, 17, 19);
                manualObject.Triangle(19, 17, 18);

                manualObject.Triangle(20, 21, 23);
                manualObject.Triangle(23, 21, 22);

                // Closes the update opened by BeginUpdate(0).
                manualObject.End();
            }

            /// <summary>
            /// Builds an elliptic cylinder from center up to height. Vertex 0 is the top centre and
            /// vertex 1 the bottom centre; each of the 32 segments then adds eight vertices (two
            /// top rim, four side, two bottom rim) and four triangles, 258 vertices in all.
            /// </summary>
            public static void BuildEllipse(IOgreManualObject manualObject, Vector3 center, double width, double depth,
                double height, ColourValue colour)
            {
                double halfWidth = (double)(width / 2);
                double halfDepth = (double)(depth / 2);

                manualObject.BeginUpdate(0);

                // Enter center.

                manualObject.Position(center + new Vector3(0, height, 0));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(0, 0);

                // Enter zero point.

                manualObject.Position(center + new Vector3(0, 0, 0));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(0, 0);

                // Index of the first segment vertex, after the two centre vertices.
                int vertexIndex = 2;

                ForEachEllipseSegment(
                    delegate (Tuple<Vector2, Vector2, double> segment)
                    {
                        Vector2 start = segment.Item1, end = segment.Item2;
                        // Straight length of this segment on the ellipse's edge; it advances the
                        // side texture's U so the texture follows the perimeter.
                        double length = (end * new Vector2(halfWidth, halfDepth) - start * new Vector2(halfWidth, halfDepth)).Length;

                        // Top rim pair for the fan around vertex 0.
                        manualObject.Position(center + new Vector3(start.x * halfWidth, height, start.y * halfDepth));
                        manualObject.Normal(Vector3.UNIT_Y);
                        manualObject.Colour(colour);
                        manualObject.TextureCoord(start.x * halfWidth, start.y * halfDepth);

                        manualObject.Position(center + new Vector3(end.x * halfWidth, height, end.y * halfDepth));
                        manualObject.Normal(Vector3.UNIT_Y);
                        manualObject.Colour(colour);
                        manualObject.TextureCoord(end.x * halfWidth, end.y * halfDepth);

                        // Side quad in the order top start, top end, bottom end, bottom start;
                        // normals point outward along the unit direction.
                        manualObject.Position(center + new Vector3(start.x * halfWidth, height, start.y * halfDepth));
                        manualObject.Normal(new Vector3(start.x, 0, start.y));
                        manualObject.Colour(colour);
                        // U starts at the running value and falls by the segment length, so
                        // neighbouring side quads share U along their common edge.
                        manualObject.TextureCoord(segment.Item3, -height);

                        manualObject.Position(center + new Vector3(end.x * halfWidth, height, end.y * halfDepth));
                        manualObject.Normal(new Vector3(end.x, 0, end.y));
                        manualObject.Colour(colour);
                        manualObject.TextureCoord(segment.Item3 - length, -height);

                        manualObject.Position(center + new Vector3(end.x * halfWidth, 0, end.y * halfDepth));
                        manualObject.Normal(new Vector3(end.x, 0, end.y));
                        manualObject.Colour(colour);
                        manualObject.TextureCoord(segment.Item3 - length, 0.0);

                        manualObject.Position(center + new Vector3(start.x * halfWidth, 0, start.y * halfDepth));
                        manualObject.Normal(new Vector3(start.x, 0, start.y));
                        manualObject.Colour(colour);
                        manualObject.TextureCoord(segment.Item3, 0.0);

                        Vector3 floorCenter = center;

                        // Eliminate z-block.
                        if (floorCenter.y == 0)
                        {
                            floorCenter.y = 0.01;
                        }

                        // Bottom rim pair for the fan around vertex 1.
                        manualObject.Position(floorCenter + new Vector3(start.x * halfWidth, 0, start.y * halfDepth));
                        manualObject.Normal(Vector3.UNIT_Y);
                        manualObject.Colour(colour);
                        manualObject.TextureCoord(start.x * halfWidth, start.y * halfDepth);

                        manualObject.Position(floorCenter + new Vector3(end.x * halfWidth, 0, end.y * halfDepth));
                        manualObject.Normal(Vector3.UNIT_Y);
                        manualObject.Colour(colour);
                        manualObject.TextureCoord(end.x * halfWidth, end.y * halfDepth);

                        // Draw the triangles.

                        manualObject.Triangle(0, (ushort)(vertexIndex + 1), (ushort)vertexIndex);
                        // Two triangles cover the side quad.
                        manualObject.Triangle((ushort)(vertexIndex + 3), (ushort)(vertexIndex + 4),
                            (ushort)(vertexIndex + 5));
                        manualObject.Triangle((ushort)(vertexIndex + 5), (ushort)(vertexIndex + 2),
                            (ushort)(vertexIndex + 3));
                        // Bottom fan triangle from vertex 1 to this segment's bottom rim pair.
                        manualObject.Triangle(1, (ushort)(vertexIndex + 7), (ushort)(vertexIndex + 6));

                        // Eight vertices per segment, so segment k starts at 2 + 8k.
                        vertexIndex += 8;
                        // Becomes Item3 for the next segment.
                        return segment.Item3 - length;
                    }
                );

                manualObject.End();
            }

            /// <summary>
            /// Flat rectangle in the XZ plane at origin's height, centred on origin's x and running
            /// from origin's z toward -z by length; UpdateFloor uses it for the floor strips.
            /// </summary>
            public static void BuildRectangle(IOgreManualObject manualObject, Vector3 origin, double width, double length,
                ColourValue colour)
            {
                double halfWidth = (double)(width / 2);

                manualObject.BeginUpdate(0);

                manualObject.Position(origin + new Vector3(-halfWidth, 0, 0));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(0, 0);

                manualObject.Position(origin + new Vector3(-halfWidth, 0, -length));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(0, -length);

                manualObject.Position(origin + new Vector3(halfWidth, 0, -length));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(width, -length);

                manualObject.Position(origin + new Vector3(halfWidth, 0, 0));
                manualObject.Normal(Vector3.UNIT_Y);
                manualObject.Colour(colour);
                manualObject.TextureCoord(width, 0);

                // Two triangles over the four corners in the order they were added.
                manualObject.Triangle(3, 1, 0);
                manualObject.Triangle(2, 1, 3);

                manualObject.End();
            }
        }
    }
}
