/*
 * Places a textured quad or box in an Ogre scene and draws its texture on the fly through an image
 * generator that each subclass supplies. The constructor creates a child scene node. Rebuild then
 * creates the entity from a mesh and, when the texture is dynamic, adds a weak rendering listener
 * and a per-object material cloned from an unlit texture material. Before each render for a
 * matching camera, the listener measures how many screen pixels one world unit covers on the
 * object's plane. If the camera moved or the texture was marked dirty, it resizes or repaints the
 * texture to that resolution, and the engine's paint callback reaches DrawToBitmap.
 * GetGeometryData gives the same shape with UVs for picking, and Destroy frees the entity, node,
 * mesh, texture and material.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using AgentPopulations;
using App.ChartHosting;
using App.ModelHelper;
using AutoCompleteUi;
using Csv;
using AldaLix;

namespace App.Elements2
{
    /// <summary>
    ///     Base class for scene objects that use dynamically generated textures
    /// </summary>
    internal abstract class DynamicTextureMoveable : IDrawingElement, SceneDisplay.ISceneObject, IGeometrySource2
    {
        /// <summary>
        /// Child of the root node, created in the constructor and set to null by Destroy, which is
        /// what HasNoSceneNode tests.
        /// </summary>
        private OgreBindingInterfaces.IOgreSceneNode sceneNode;
        protected readonly SceneDisplay context;
        private IMeshSource meshInfo;
        private OgreBindingInterfaces.IOgreEntity entity;
        /// <summary>
        /// Handle returned by SetRenderingListener, kept so DestroyEntity can remove the listener
        /// before the entity goes.
        /// </summary>
        private object renderingListener;
        private readonly string objectName;
        /// <summary>
        /// Static, so it is shared by every instance: read from configuration on first use and then
        /// cached.
        /// </summary>
        private static bool? squareDynamicTextures;
        protected double width;
        protected double depth;
        protected double height;
        /// <summary>
        /// Position last applied by MoveTo and reported as Translation; starts with NaN components.
        /// </summary>
        private Vector3 extent;
        private Quaternion orientationQuat;
        /// <summary>
        /// Starts as NaN so the first SetDimensions call always reports a change, since NaN
        /// compares unequal to any angle.
        /// </summary>
        private double orientationAngle;
        protected string materialName;
        protected string textureName;
        protected object textureHandle;
        /// <summary>
        /// Upper bound for each side of the texture built in UpdateTexture.
        /// </summary>
        private const int MaxTextureSize = 1024;
        /// <summary>
        /// This field and the scale, ratio and padding fields below are set by UpdateTexture and
        /// read later by DrawToBitmap when the engine calls the painter.
        /// </summary>
        private RectangleF imageBounds;
        private double drawScaleX;
        private double drawScaleY;
        private double widthRatio;
        private double heightRatio;
        private double padding;
        /// <summary>
        /// World y of the node, captured by RefreshNode; while null the texture plane sits at y =
        /// 0.
        /// </summary>
        private double? planeHeight;
        private bool meshDirty;
        private bool textureDirty;
        /// <summary>
        /// Last camera height or ortho window height seen by CameraChanged; MaxValue makes the
        /// first render count as a change.
        /// </summary>
        private double lastCameraValue;
        /// <summary>
        /// Triangle cache for IntersectedBy on boxes, built lazily and dropped by InvalidateMesh.
        /// </summary>
        private CameraGeometry.GeometryBuffers[] geometryBuffers;


        /// <summary>
        /// Gets the name used for the entity of this object.
        /// </summary>
        protected abstract string NextObjectName { get; }


        /// <summary>
        /// Creates the image generator that draws the dynamic texture of this object at the given size
        /// </summary>
        /// <returns>A graphics renderable instance</returns>
        protected abstract IChartImageGenerator CreateImageGenerator(double sizeX, double sizeY);


        protected SceneDisplay GetContext()
        {
            return this.context;
        }


        /// <summary>
        /// Extra entity query bits, ORed with bit 1 in Create.
        /// </summary>
        protected virtual uint AdditionalQueryFlags()
        {
            return 0;
        }


        /// <summary>
        /// NextObjectName is read here, in the base constructor, so an override runs before the
        /// derived constructor body and must not rely on fields that body sets. Only the scene node
        /// exists afterwards; the entity waits for Rebuild.
        /// </summary>
        public DynamicTextureMoveable(SceneDisplay ModelBuilder)
        {
            width = 1;
            depth = 1;
            extent = new Vector3(Double.NaN, Double.NaN, Double.NaN);
            orientationAngle = Double.NaN;
            meshDirty = true;
            padding = 0.5;
            widthRatio = 1;
            heightRatio = 1;
            textureDirty = true;
            lastCameraValue = Double.MaxValue;
            this.context = ModelBuilder;
            this.objectName = NextObjectName;
            this.sceneNode = this.context.GetSceneManager().RootSceneNode.CreateChildSceneNode();
        }


        /// <summary>
        /// When false, Create adds no listener and sets no material on the submesh, and Rebuild
        /// skips the placeholder texture resize.
        /// </summary>
        protected virtual bool UsesDynamicTexture
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        ///     Create the entity that provides a user viewable and clickable proxy
        /// </summary>
        private void Create(string mesh)
        {
            this.entity = this.context.GetSceneManager().CreateEntity(this.objectName, mesh);

            if (UsesDynamicTexture)
                this.renderingListener = this.entity.SetRenderingListener(new WeakRenderingListener(this));

            this.sceneNode.AttachObject(this.entity);
            this.entity.QueryFlags = 1u | AdditionalQueryFlags();
            this.entity.VisibilityFlags = VisibilityFlags;
            // Draws one render queue above the main queue.
            this.entity.RenderQueueGroup = (byte)(this.context.GetEngine().GetRenderQueueIds().RENDER_QUEUE_MAIN + 1);

            if (UsesDynamicTexture)
                entity.GetSubEntity(0).MaterialName = this.GetMaterialName();
        }


        /// <summary>
        /// Used both as the entity's visibility mask and in OnObjectRendering to skip cameras whose
        /// viewport mask excludes it.
        /// </summary>
        protected virtual uint VisibilityFlags
        {
            get
            {
                return 32u;
            }
        }

        private bool UseSquareDynamicTextures()
        {
            // Reads the setting once for all instances; with no context the setting is null and
            // false is cached.
            if (!squareDynamicTextures.HasValue)
            {
                string setting = this.context?.GetEngine().GetConfigSetting2("UseSquareDynamicTextures");
                squareDynamicTextures = setting != null && NameComparer.A(setting, "true");
            }
            return squareDynamicTextures.Value;
        }

        /// <summary>
        ///     Indicate that the shape of the model should be recalculated
        /// </summary>
        protected virtual void InvalidateMesh()
        {
            // Rebuild acts on the dirty flag, and dropping the cache makes the next IntersectedBy
            // collect the new shape.
            this.meshDirty = true;
            this.ClearGeometryCache();
        }


        /// <summary>
        ///     The mesh to use for the entity.
        /// </summary>
        protected virtual IMeshSource GetMeshInfo() => this.context.GetLabelRegistry().GetMesh(this.width, this.depth, this.height);


        /// <summary>
        ///     Return true if a mesh is present
        /// </summary>
        protected bool HasMeshInfo() => this.meshInfo != null;


        /// <summary>
        ///     Recreate the internal mesh.
        /// </summary>
        protected internal void Rebuild(bool force = false)
        {
            // Does nothing unless the mesh is dirty or force is set.
            if (!meshDirty && !force)
                return;

            this.DestroyEntity();

            // The old entity is destroyed first, the new mesh is created and attached, and only
            // then is the old mesh disposed.
            var oldMeshInfo = this.meshInfo;
            this.meshInfo = GetMeshInfo();
            Create(this.meshInfo.MeshName);
            oldMeshInfo?.Dispose();

            // if texture is not available, pretend the view isn't zoomed in very
            // close so we don't try to create a gigantic texture
            bool textureIsNotValid;
            // A side of 1 marks the 1x1 placeholder from MaybeCreateTextureAndMaterial.
            // UpdateTexture(10, 10) asks for 10 pixels per world unit, so a flat 4 by 2 object
            // asks for a 40 by 20 image before power-of-two rounding.
            if (this.textureName == null)
                textureIsNotValid = true;
            else
            {
                Size textureSize = this.context.GetEngine().GetTextureManager().SizeOfTexture(this.textureName);
                textureIsNotValid = textureSize.Width == 1 || textureSize.Height == 1;
            }
            if (textureIsNotValid && UsesDynamicTexture)
                UpdateTexture(10, 10);
            meshDirty = false;
        }


        /// <summary>
        ///     Sets the size and orientation of the object; returns true if any of them changed
        /// </summary>
        protected bool SetDimensions(double xSize, double ySize, double orientation, double zSize = 0)
        {
            // The returned flag includes orientation, but only size changes invalidate the mesh
            // and texture; a new angle just rotates the node about the vertical axis.
            var dirty = this.width != xSize || this.depth != ySize || (orientationAngle != orientation) ||
                        this.height != zSize;
            if (this.width != xSize || this.depth != ySize ||
                this.height != zSize)
            {
                this.InvalidateMesh();
                this.MarkTextureDirty();
            }

            this.width = xSize;
            this.depth = ySize;
            this.height = zSize;
            this.orientationQuat = new Quaternion(orientation, Vector3.UNIT_Y);
            this.orientationAngle = orientation;
            this.sceneNode.Orientation = orientationQuat;
            return dirty;
        }


        /// <summary>
        /// Runs its body only while materialName is null. Texture and material names derive from
        /// MoveableName, and an existing texture or material with that name is reused rather than
        /// recreated.
        /// </summary>
        private void MaybeCreateTextureAndMaterial()
        {
            if (this.materialName == null)
            {
                var newTextureName = this.MoveableName + "::Texture";
                if (!context.GetEngine().GetTextureManager().Exists(newTextureName))
                {
                    // Starts at 1x1; the first UpdateTexture resizes it to the measured
                    // resolution.
                    textureHandle = this.CreateImageTexture(newTextureName, 1, 1);
                    textureName = newTextureName;
                }
                else
                    textureName = newTextureName;

                var newMaterialName = this.MoveableName + "::Material";

                if (!context.GetEngine().GetMaterialManager().Exists(newMaterialName))
                    context.GetEngine().GetMaterialManager().CreateClone(newMaterialName, MaterialNames.UnlitTextureMaterial);

                this.materialName = newMaterialName;
                context.GetEngine().GetMaterialManager().ModifyTexture(newMaterialName, this.textureName);
            }
        }


        private string GetMaterialName()
        {
            this.MaybeCreateTextureAndMaterial();
            return this.materialName;
        }


        /// <summary>
        /// Width of the texture in world units: a box (height above 0) uses the larger of width and
        /// depth, a flat object just its width.
        /// </summary>
        protected double GetMaxExtent()
        {
            if (this.height > 0)
                return Math.Max(this.width, this.depth);
            else
                return this.width;
        }


        /// <summary>
        /// Vertical texture extent in world units: the height for a box, the depth for a flat
        /// object.
        /// </summary>
        protected double GetEffectiveHeight()
        {
            if (this.height > 0)
                return this.height;
            else
                return this.depth;
        }


        /// <summary>
        /// Capped at 64 and reset to 1 when NaN. Flat 10 by 2 gives 5; width 4 with depth 0 gives
        /// infinity, capped to 64; 0/0 gives 1.
        /// </summary>
        private double VerticalAspectRatio
        {
            get
            {
                double ratio = Math.Min(64, this.GetMaxExtent()/this.GetEffectiveHeight());
                if (!Double.IsNaN(ratio))
                    return ratio;
                return 1;
            }
        }


        /// <summary>
        ///     Create a dynamic texture for this moveable so that it may be drawn by the subclasses of <see cref="DynamicTextureMoveable" />.
        /// </summary>
        /// <returns>The handle of the created texture.</returns>
        private object CreateImageTexture(string imageName, int width, int height)
        {
            // Each texture creation gets a new painter, so a recreated texture tries drawing again
            // even after an earlier failure.
            var painter = new OneShotBitmapPainter(this);
            return context.GetEngine().GetTextureManager().CreateDynamicTexture(imageName,
                Math.Max(1, width),
                Math.Max(1, height),
                painter.Paint);
        }


        /// <summary>
        ///     Invalidate the texture generated within this object so that it is regenerated on next render.
        /// </summary>
        protected void MarkTextureDirty()
        {
            textureDirty = true;
        }


        /// <summary>
        ///     Invalidate the texture of this object and request a new frame of the scene.
        /// </summary>
        protected void RequestRedraw()
        {
            this.MarkTextureDirty();
            this.GetContext().RaiseFrame();
        }


        /// <summary>
        /// A custom view matrix always counts as a change. Otherwise one value is tracked: camera y
        /// for perspective, ortho window height for orthographic. It also stores the new value, so
        /// each call consumes the change.
        /// </summary>
        private bool CameraChanged(OgreBindingInterfaces.IOgreCamera camera)
        {
            if (camera.IsCustomViewMatrixEnabled) return true;

            if (camera.ProjectionType == OgreBindingInterfaces.OgreCameraProjection.Perspective)
            {
                if (camera.Position.y != this.lastCameraValue)
                {
                    this.lastCameraValue = camera.Position.y;
                    return true;
                }
            }
            else
            {
                if (camera.OrthoWindowHeight != this.lastCameraValue)
                {
                    this.lastCameraValue = camera.OrthoWindowHeight;
                    return true;
                }
            }
            return false;
        }


        private void OnObjectRendering(OgreBindingInterfaces.IOgreCamera camera)
        {
            // Cameras that cannot show this object must not drive its texture size.
            if ((camera.ViewportVisibilityMask & VisibilityFlags) == 0)
                return;
            var cameraUpdated = CameraChanged(camera);

            // CameraChanged has already run, so the camera value is recorded even when nothing is
            // redrawn.
            if (!(this.textureDirty || cameraUpdated) || this.textureName == null)
                return;

            var derivedScale = sceneNode._getDerivedScale();
            // Horizontal plane at the node's world height; Intersects returns a pair whose second
            // value is the distance along the ray.
            var plane = new Plane(Vector3.UNIT_Y, this.planeHeight.GetValueOrDefault());
            Ray centerRay = camera.GetCameraToViewportRay(0.5, 0.5);
            Vector3 originPoint = centerRay.GetPoint(centerRay.Intersects(plane).second);

            Ray leftRay = camera.GetCameraToViewportRay(0.25, 0.5);
            Ray rightRay = camera.GetCameraToViewportRay(0.75, 0.5);
            // Pixels between the viewport centre and the quarter points. An 800 pixel wide
            // viewport gives 200, and a quarter-point hit 50 world units from the centre hit gives
            // 0.25 units per pixel.
            double scaleX = camera.ViewportActualWidth * 0.25;
            var horizontalRays = new[] { leftRay, rightRay };
            var horizontalDistances = horizontalRays
                .Select(o => o.GetPoint(o.Intersects(plane).second))
                .Select(o => (originPoint - o).Length / scaleX);
            // Same measure after dividing both points by the node's derived scale, giving
            // distances in the node's local units.
            var horizontalScaledDistances = horizontalRays
                .Select(o => o.GetPoint(o.Intersects(plane).second))
                .Select(o => (originPoint / derivedScale - o / derivedScale).Length / scaleX);

            Ray topRay = camera.GetCameraToViewportRay(0.5, 0.25);
            Ray bottomRay = camera.GetCameraToViewportRay(0.5, 0.75);
            double scaleY = camera.ViewportActualHeight * 0.25;
            var verticalRays = new[] { topRay, bottomRay };
            var verticalDistances = verticalRays
                .Select(o => o.GetPoint(o.Intersects(plane).second))
                .Select(o => (originPoint - o).Length / scaleY);
            var verticalScaledDistances = verticalRays
                .Select(o => o.GetPoint(o.Intersects(plane).second))
                .Select(o => (originPoint / derivedScale - o / derivedScale).Length / scaleY);

            // Keeps only positive finite distances, such as rays that hit the plane; if none are
            // left it uses 1, and the scaled minimum falls back to the unscaled one.
            var minDistance = horizontalDistances.Concat(verticalDistances)
                .Where(o => o > 0 && !Double.IsNaN(o) && !Double.IsInfinity(o)).DefaultIfEmpty(1).Min();

            var minScaledDistance = horizontalScaledDistances.Concat(verticalScaledDistances)
                .Where(o => o > 0 && !Double.IsNaN(o) && !Double.IsInfinity(o)).DefaultIfEmpty(minDistance).Min();

            // Inverses turn units per pixel into pixels per unit: 0.25 becomes 4.
            this.UpdateTexture(1 / minDistance, 1 / minScaledDistance);
            this.textureDirty = false;
        }

        private void UpdateTexture(double drawScaleX, double drawScaleY)
        {
            this.drawScaleX = drawScaleX;
            this.drawScaleY = drawScaleY;
            this.MaybeCreateTextureAndMaterial();
            // Both image sides use drawScaleY; drawScaleX only reaches the generator in
            // DrawToBitmap, divided by 20.
            double imageWidth = this.drawScaleY * this.GetMaxExtent();
            double imageHeight = this.drawScaleY * this.GetEffectiveHeight();
            
            using (var imageGenerator = CreateImageGenerator(imageWidth, imageHeight))
            {
                // Reported sizes are clamped to at least 1, and the bitmap width comes from the
                // height times VerticalAspectRatio rather than from the reported width.
                var actualImageSize = imageGenerator.ImageSize(this.VerticalAspectRatio);
                actualImageSize.Width = Math.Max(1, actualImageSize.Width);
                actualImageSize.Height = Math.Max(1, actualImageSize.Height);

                double bitmapHeight = actualImageSize.Height;
                double bitmapWidth = actualImageSize.Height*this.VerticalAspectRatio;

                // Each side is the power of two from CameraGeometry for the requested size, at
                // least 1 and at most 1024.
                var textureHeight = Math.Min(MaxTextureSize, Math.Max(1, CameraGeometry.NextPowerOfTwo(imageHeight)));
                var textureWidth = Math.Min(MaxTextureSize, Math.Max(1, CameraGeometry.NextPowerOfTwo(imageWidth)));

                // With square textures enabled both sides take the larger of the two.
                if (this.UseSquareDynamicTextures())
                {
                    textureHeight = Math.Max(textureHeight, textureWidth);
                    textureWidth = textureHeight;
                }

                this.imageBounds = new RectangleF(0, 0, (float)bitmapWidth, (float)bitmapHeight);
                // Fraction of the texture the bitmap fills; DrawToBitmap passes the inverses. A 20
                // pixel bitmap in a 32 pixel texture gives 0.625.
                this.heightRatio = bitmapHeight / textureHeight;
                this.widthRatio = bitmapWidth / textureWidth;
                this.padding = 0.5 + ((1 - this.widthRatio) * 0.5);

                var textureAlreadyExists = context.GetEngine().GetTextureManager().Exists(this.textureName);
                var existingtextureSize = context.GetEngine().GetTextureManager().SizeOfTexture(this.textureName);
                // On a size change the material is unloaded, the texture replaced at the new size
                // and rebound, and the method returns without UpdateDynamicTexture; same size just
                // repaints.
                if (textureAlreadyExists)
                {
                    if (existingtextureSize.Width != textureWidth || existingtextureSize.Height != textureHeight)
                    {
                        context.GetEngine().GetMaterialManager().UnloadMaterial(this.materialName);
                        context.GetEngine().GetTextureManager().RemoveTexture(this.textureHandle);
                        this.textureHandle = this.CreateImageTexture(this.textureName, textureWidth, textureHeight);
                        context.GetEngine().GetMaterialManager().ModifyTexture(this.materialName, this.textureName);
                        context.GetEngine().GetMaterialManager().ForceLoadMaterial(this.materialName);
                        return;
                    }
                }
                context.GetEngine().GetTextureManager().UpdateDynamicTexture(this.textureHandle);
            }
        }

        /// <summary>
        /// Any exception from the generator fills the bitmap purple and returns false, which stops
        /// this texture's painter from drawing again. A failure while filling is ignored.
        /// </summary>
        private bool DrawToBitmap(Bitmap Bitmap)
        {
            bool result = true;

            using (var imageGenerator = CreateImageGenerator(this.drawScaleY * this.GetMaxExtent(), this.drawScaleY * this.GetEffectiveHeight()))
            {
                try
                {
                    imageGenerator.DrawToBitmap(Bitmap, this.imageBounds, 1/this.widthRatio, 1/this.heightRatio, this.drawScaleX/20);
                }
                catch
                {
                    result = false;
                    try
                    {
                        using (var graphicsObj = System.Drawing.Graphics.FromImage(Bitmap))
                        {
                            graphicsObj.FillRectangle(Brushes.Purple, new Rectangle(0,0,Bitmap.Width, Bitmap.Height));
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Requests a new frame for the selection change.
        /// </summary>
        public void SetSelected(bool select)
        {
            this.context.RaiseFrame();
        }


        /// <summary>
        ///     Sets the the translation of the moveable based on its offset, does not affect rotational elements
        /// </summary>
        /// <param name="offset"></param>
        public void MoveTo(Vector3 offset)
        {
            // Repositions and asks for a frame only when the offset differs from the last one.
            if (this.extent != offset)
            {
                this.extent = offset;
                this.sceneNode.Position = offset;
                this.context.RaiseFrame();
            }
        }


        public void RefreshNode()
        {
            // Forces the node update so the derived position is current before its y becomes the
            // texture plane, then marks the texture for remeasuring.
            this.sceneNode?._update(false, true);
            this.planeHeight = sceneNode?._getDerivedPosition().y;
            this.MarkTextureDirty();
        }


        private void DestroyEntity()
        {
            // Safe to call with no entity. The listener is cleared before the entity is detached
            // and destroyed.
            if (this.entity == null)
                return;
            
            if (this.renderingListener != null)
            {
                this.entity.ClearRenderingListener(this.renderingListener);
                this.renderingListener = null;
            }
            
            this.sceneNode.DetachObject(this.entity);
            this.context.GetSceneManager().DestroyEntity(this.entity);
            this.entity = null;
        }


        /// <summary>
        ///     returns true if the moveable has no scene node, i.e. it was destroyed
        /// </summary>
        protected bool HasNoSceneNode() => this.sceneNode == null;


        /// <summary>
        ///     Destroys the entity, scene node, texture and material of this object
        /// </summary>
        public virtual void Destroy()
        {
            // Order: unregister, entity, node (by name), mesh, texture, then material. Afterwards
            // sceneNode is null, so SetDimensions, SetUserLayerVisible and ReparentTo must not be
            // called.
            this.context?.UnregisterObject(this);
            this.DestroyEntity();
            this.sceneNode.ParentSceneNode.RemoveChild(this.sceneNode);
            this.context.GetSceneManager().DestroySceneNode(this.sceneNode.Name);
            this.sceneNode = null;

            this.meshInfo?.Dispose();
            this.meshInfo = null;

            if (this.textureName != null)
            {
                this.context.GetEngine().GetTextureManager().RemoveTexture(this.textureHandle);
                this.textureHandle = null;
                this.textureName = null;
            }
            if (this.materialName != null)
            {
                this.context.GetEngine().GetMaterialManager()
                    .RemoveMaterial(this.materialName); // delete material, we don't need it now that we've deleted the texture it references
                this.materialName = null;
            }

            this.context.RaiseFrame();
        }

        public IPositionedObject Object { get; set; }


        /// <param name="value">True if the element is visible.</param>
        public void SetUserLayerVisible(bool value)
        {
            this.sceneNode.Visible = value;
            this.context.RaiseFrame();
        }

        /// <summary>
        /// Prefix for the texture and material names built in MaybeCreateTextureAndMaterial.
        /// </summary>
        public string MoveableName => this.objectName;


        private void ClearGeometryCache()
        {
            this.geometryBuffers = null;
        }


        public SceneDisplay.HitResult IntersectedBy(Ray ray, OgreBindingInterfaces.IOgreViewport viewport)
        {
            // Height 0 is tested against a width-by-depth rectangle by CameraGeometry. A box uses
            // triangles collected from this geometry source, cached until InvalidateMesh.
            if (this.height == 0)
            {
                Pair<bool, double> hit = CameraGeometry.RayHitsGroundRectangle(ray, this.width, this.depth);

                if (hit.first)
                    return new SceneDisplay.HitResult(ray.GetPoint(hit.second));
            }
            else
            {
                if (this.geometryBuffers == null)
                    this.geometryBuffers = CameraGeometry.CollectGeometry(this);
                return CameraGeometry.PickGeometry(ray, this.geometryBuffers, this);
            }
            return SceneDisplay.HitResult.NoHit;
        }


        /// <summary>
        ///     Re-parents this node to the specified ParentSceneNode.
        /// </summary>
        /// <param name="newParent"></param>
        public void ReparentTo(OgreBindingInterfaces.IOgreSceneNode newParent)
        {
            // The node must have a parent; it is detached before being added under newParent.
            this.sceneNode.ParentSceneNode.RemoveChild(this.sceneNode);
            newParent.AddChild(this.sceneNode);
        }


        /// <summary>
        /// Returns this object's own scene node.
        /// </summary>
        public OgreBindingInterfaces.IOgreSceneNode ParentSceneNode => this.sceneNode;

        public int NumberOfGeometry => 1;


        private List<Vector3> GetBoundsPoints(double width, double depth)
        {
            // Corners of a width-by-depth rectangle centred on the origin at y = 0, in order
            // (-,-), (-,+), (+,+), (+,-); width 4, depth 2 gives x of ±2 and z of ±1.
            var halfWidth = width;
            var halfLength = depth;
            List<Vector3> points = new List<Vector3>();
            points.Add(new Vector3(-halfWidth/2, 0, -halfLength/2));
            points.Add(new Vector3(-halfWidth/2, 0, halfLength/2));
            points.Add(new Vector3(halfWidth/2, 0, halfLength/2));
            points.Add(new Vector3(halfWidth/2, 0, -halfLength/2));
            return points;
        }

        private Vector2 ToUv(double u, double v)
        {
            // Maps a centred coordinate into 0 to 1 over the texture extent: with GetMaxExtent 4,
            // u = -2 gives 0 and u = 2 gives 1.
            return new Vector2((u + this.GetMaxExtent()/2)/this.GetMaxExtent(),
                (v + this.GetEffectiveHeight()/2)/this.GetEffectiveHeight());
        }

        public GeometryData GetGeometryData(int geometryIndex, IList<PNTCVert> listVertices,
            IList<ushort> listTriangles)
        {
            // Triangle indices 0 to 19 are absolute, so the vertex list is expected to be empty on
            // entry. The top face sits at y = height with UVs from ToUv on x and z when flat, or
            // fixed corner UVs for a box.
            var color = ColourValue.White;
            var boundsPoints = this.GetBoundsPoints(this.width, this.depth);
            var offset = new Vector3(0, this.height, 0);

            var basedBoundsPoints = boundsPoints
                .Select(o => o + offset).ToList();


            var five = new Vector2(0, 0);

            listVertices.Add(new PNTCVert(boundsPoints[0] + offset, Vector3.UNIT_Y, color,
                this.height > 0 ? new Vector2(0, 0) : this.ToUv(boundsPoints[0].x, boundsPoints[0].z)));
            listVertices.Add(new PNTCVert(boundsPoints[1] + offset, Vector3.UNIT_Y, color,
                this.height > 0 ? new Vector2(0, 1) : this.ToUv(boundsPoints[1].x, boundsPoints[1].z)));
            listVertices.Add(new PNTCVert(boundsPoints[2] + offset, Vector3.UNIT_Y, color,
                this.height > 0 ? new Vector2(1, 1) : this.ToUv(boundsPoints[2].x, boundsPoints[2].z)));
            listVertices.Add(new PNTCVert(boundsPoints[3] + offset, Vector3.UNIT_Y, color,
                this.height > 0 ? new Vector2(1, 0) : this.ToUv(boundsPoints[3].x, boundsPoints[3].z)));
            listTriangles.Add(0);
            listTriangles.Add(1);
            listTriangles.Add(2);
            listTriangles.Add(0);
            listTriangles.Add(2);
            listTriangles.Add(3);
            // A box adds four side quads, 4 vertices and 2 triangles each. Only the faces running
            // along the longer horizontal axis get ToUv coordinates; the other two get five on
            // every vertex. Bottom vertices pass height/2 and top vertices -height/2, so v runs
            // from 1 at the bottom to 0 at the top.
            if (this.height > 0)
            {
                var width = this.width > this.depth;
                listVertices.Add(new PNTCVert(boundsPoints[0], Vector3.NEGATIVE_UNIT_X, color,
                    width ? five : this.ToUv(boundsPoints[0].z, this.height/2)));
                listVertices.Add(new PNTCVert(boundsPoints[1], Vector3.NEGATIVE_UNIT_X, color,
                    width ? five : this.ToUv(boundsPoints[1].z, this.height/2)));
                listVertices.Add(new PNTCVert(basedBoundsPoints[1], Vector3.NEGATIVE_UNIT_X, color,
                    width ? five : this.ToUv(basedBoundsPoints[1].z, -this.height/2)));
                listVertices.Add(new PNTCVert(basedBoundsPoints[0], Vector3.NEGATIVE_UNIT_X, color,
                    width ? five : this.ToUv(basedBoundsPoints[0].z, -this.height/2)));
                listTriangles.Add(4);
                listTriangles.Add(5);
                listTriangles.Add(6);
                listTriangles.Add(4);
                listTriangles.Add(6);
                listTriangles.Add(7);

                listVertices.Add(new PNTCVert(boundsPoints[1], Vector3.UNIT_Z, color,
                    !width ? five : this.ToUv(boundsPoints[1].x, this.height/2)));
                listVertices.Add(new PNTCVert(boundsPoints[2], Vector3.UNIT_Z, color,
                    !width ? five : this.ToUv(boundsPoints[2].x, this.height/2)));
                listVertices.Add(new PNTCVert(basedBoundsPoints[2], Vector3.UNIT_Z, color,
                    !width ? five : this.ToUv(basedBoundsPoints[2].x, -this.height/2)));
                listVertices.Add(new PNTCVert(basedBoundsPoints[1], Vector3.UNIT_Z, color,
                    !width ? five : this.ToUv(basedBoundsPoints[1].x, -this.height/2)));
                listTriangles.Add(8);
                listTriangles.Add(9);
                listTriangles.Add(10);
                listTriangles.Add(8);
                listTriangles.Add(10);
                listTriangles.Add(11);

                listVertices.Add(new PNTCVert(boundsPoints[2], Vector3.UNIT_X, color,
                    width ? five : this.ToUv(-boundsPoints[2].z, this.height/2)));
                listVertices.Add(new PNTCVert(boundsPoints[3], Vector3.UNIT_X, color,
                    width ? five : this.ToUv(-boundsPoints[3].z, this.height/2)));
                listVertices.Add(new PNTCVert(basedBoundsPoints[3], Vector3.UNIT_X, color,
                    width ? five : this.ToUv(-basedBoundsPoints[3].z, -this.height/2)));
                listVertices.Add(new PNTCVert(basedBoundsPoints[2], Vector3.UNIT_X, color,
                    width ? five : this.ToUv(-basedBoundsPoints[2].z, -this.height/2)));
                listTriangles.Add(12);
                listTriangles.Add(13);
                listTriangles.Add(14);
                listTriangles.Add(12);
                listTriangles.Add(14);
                listTriangles.Add(15);

                listVertices.Add(new PNTCVert(boundsPoints[3], Vector3.NEGATIVE_UNIT_Z, color,
                    !width ? five : this.ToUv(-boundsPoints[3].x, this.height/2)));
                listVertices.Add(new PNTCVert(boundsPoints[0], Vector3.NEGATIVE_UNIT_Z, color,
                    !width ? five : this.ToUv(-boundsPoints[0].x, this.height/2)));
                listVertices.Add(new PNTCVert(basedBoundsPoints[0], Vector3.NEGATIVE_UNIT_Z, color,
                    !width ? five : this.ToUv(-basedBoundsPoints[0].x, -this.height/2)));
                listVertices.Add(new PNTCVert(basedBoundsPoints[3], Vector3.NEGATIVE_UNIT_Z, color,
                    !width ? five : this.ToUv(-basedBoundsPoints[3].x, -this.height/2)));
                listTriangles.Add(16);
                listTriangles.Add(17);
                listTriangles.Add(18);
                listTriangles.Add(16);
                listTriangles.Add(18);
                listTriangles.Add(19);
            }

            // Same placeholder check as in Rebuild, then GetMaterialName makes sure a texture and
            // material exist for the returned data.
            var textureIsNotValid = false;
            if (this.textureName == null)
                textureIsNotValid = true;
            else
            {
                var textureSize = context.GetEngine().GetTextureManager().SizeOfTexture(this.textureName);
                textureIsNotValid = textureSize.Width == 1 || textureSize.Height == 1;
            }
            if (textureIsNotValid)
                this.UpdateTexture(10, 10);

            return new GeometryData() { MaterialName = this.GetMaterialName() };
        }

        public Vector3 Translation => this.extent;

        /// <summary>
        /// Always unit scale, whatever scale the scene node carries.
        /// </summary>
        public Vector3 Scale => Vector3.UNIT_SCALE;

        public Quaternion Orientation => this.orientationQuat;


        /// <summary>
        /// Forwards render callbacks only while the owner is alive; once it is collected, calls do
        /// nothing.
        /// </summary>
        private class WeakRenderingListener : OgreBindingInterfaces.IOgreEntityRenderingListener
        {
            private readonly WeakReference target;

            public WeakRenderingListener(DynamicTextureMoveable owner)
            {
                this.target = new WeakReference(owner);
            }

            public void ObjectRendering(OgreBindingInterfaces.IOgreCamera camera)
            {
                if (this.target.Target is DynamicTextureMoveable owner)
                    owner.OnObjectRendering(camera);
            }
        }


        /// <summary>
        /// Once DrawToBitmap returns false, later Paint calls for the same texture are skipped.
        /// </summary>
        private class OneShotBitmapPainter
        {
            private readonly DynamicTextureMoveable owner;
            private bool enabled = true;

            public OneShotBitmapPainter(DynamicTextureMoveable owner)
            {
                this.owner = owner;
            }

            public void Paint(Bitmap bitmap)
            {
                if (this.enabled)
                    this.enabled = this.owner.DrawToBitmap(bitmap);
            }
        }
    }
}
