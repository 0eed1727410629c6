// Stand-in for the Ogre renderer plug-in (OgreBindingCLI.dll): the camera, with the engine's conventions: it
// looks down its local -Z axis, turns about the world Y axis when given a direction, and works out its view
// and projection matrices, its rays and selection volumes through the viewport it is shown in.
using System;
using AldaLix;
using OgreBindingInterfaces;

namespace OgreBindingCLI
{
    internal sealed class OgreCamera : IOgreCamera
    {
        private readonly OgreSceneManager manager;
        private Quaternion orientation = Quaternion.IDENTITY;
        private Matrix4? customProjection;
        private Matrix4? customView;

        public OgreCamera(OgreSceneManager manager, string name)
        {
            this.manager = manager;
            Name = name;
        }

        public string Name { get; }

        /// <summary>The viewport the camera is shown in, set by the viewport.</summary>
        internal OgreViewport Viewport { get; set; }

        public OgreCameraProjection ProjectionType { get; set; } = OgreCameraProjection.Perspective;

        public OgreCameraDrawMode DrawMode { get; set; } = OgreCameraDrawMode.Polygon;

        public double NearClipDistance { get; set; } = 100;

        public double FarClipDistance { get; set; } = 100000;

        public double AspectRatio { get; set; } = 4.0 / 3.0;

        public Radian FOVy { get; set; } = new Radian(Math.PI / 4);

        public double OrthoWindowHeight { get; set; } = 1000;

        public Vector3 Position { get; set; }

        public Quaternion Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                orientation.Normalise();
            }
        }

        public Vector3 Direction
        {
            get { return orientation * Vector3.NEGATIVE_UNIT_Z; }
            set
            {
                if (value.IsZeroLength)
                    return;
                Vector3 back = -value.NormalisedCopy;
                Vector3 right = Vector3.UNIT_Y.CrossProduct(back);
                if (right.IsZeroLength)
                {
                    // Straight up or down: the camera keeps its right-hand side.
                    right = orientation * Vector3.UNIT_X;
                    right = right - back * right.DotProduct(back);
                    if (right.IsZeroLength)
                        right = Vector3.UNIT_X;
                }
                right.Normalise();
                Vector3 up = back.CrossProduct(right);
                up.Normalise();
                var axes = default(Matrix3);
                axes.FromAxes(right, up, back);
                orientation = Quaternion.FromRotationMatrix(axes);
            }
        }

        public void LookAt(Vector3 lookAt)
        {
            Direction = lookAt - Position;
        }

        private double HalfHeightAt1 => Math.Tan(FOVy.ValueRadians / 2);

        private double OrthoWidth => OrthoWindowHeight * AspectRatio;

        public Matrix4 ProjectionMatrix
        {
            get
            {
                if (customProjection.HasValue)
                    return customProjection.Value;
                double n = NearClipDistance, f = FarClipDistance;
                var m = default(Matrix4);
                if (ProjectionType == OgreCameraProjection.Perspective)
                {
                    m.m11 = 1 / HalfHeightAt1;
                    m.m00 = m.m11 / AspectRatio;
                    m.m22 = -(f + n) / (f - n);
                    m.m23 = -2 * f * n / (f - n);
                    m.m32 = -1;
                }
                else
                {
                    m.m00 = 2 / OrthoWidth;
                    m.m11 = 2 / OrthoWindowHeight;
                    m.m22 = -2 / (f - n);
                    m.m23 = -(f + n) / (f - n);
                    m.m33 = 1;
                }
                return m;
            }
        }

        /// <summary>World to camera space: the inverse of the camera's placement.</summary>
        public Matrix4 ViewMatrix
        {
            get
            {
                if (customView.HasValue)
                    return customView.Value;
                var placement = default(Matrix4);
                placement.MakeTransform(Position, Vector3.UNIT_SCALE, orientation);
                return placement.Inverse();
            }
        }

        public void SetCustomProjectionMatrix(bool bEnabled, Matrix4 matrix)
        {
            customProjection = bEnabled ? matrix : (Matrix4?)null;
        }

        public bool IsCustomProjectionMatrixEnabled => customProjection.HasValue;

        public void SetCustomViewMatrix(bool bEnabled, Matrix4 matrix)
        {
            customView = bEnabled ? matrix : (Matrix4?)null;
        }

        public bool IsCustomViewMatrixEnabled => customView.HasValue;

        /// <summary>
        /// The ray through a point of the viewport (0,0 its top left, 1,1 its bottom right): from the camera
        /// through the point in perspective, from the point on the camera's plane along its direction in
        /// orthographic projection.
        /// </summary>
        public Ray GetCameraToViewportRay(double x, double y)
        {
            double nx = 2 * x - 1, ny = 1 - 2 * y;
            if (ProjectionType == OgreCameraProjection.Perspective)
            {
                double h = HalfHeightAt1;
                Vector3 local = new Vector3(nx * h * AspectRatio, ny * h, -1);
                return new Ray(Position, (orientation * local).NormalisedCopy);
            }
            Vector3 offset = new Vector3(nx * OrthoWidth / 2, ny * OrthoWindowHeight / 2, 0);
            return new Ray(Position + orientation * offset, Direction);
        }

        /// <summary>
        /// The volume seen through a rectangle of the viewport: the four planes through the rays at its
        /// corners, their normals pointing inward, and the near and far planes.
        /// </summary>
        public PlaneBoundedVolume GetCameraToViewportBoxVolume(double x0, double y0, double x1, double y1)
        {
            Ray topLeft = GetCameraToViewportRay(Math.Min(x0, x1), Math.Min(y0, y1));
            Ray topRight = GetCameraToViewportRay(Math.Max(x0, x1), Math.Min(y0, y1));
            Ray bottomLeft = GetCameraToViewportRay(Math.Min(x0, x1), Math.Max(y0, y1));
            Ray bottomRight = GetCameraToViewportRay(Math.Max(x0, x1), Math.Max(y0, y1));
            Vector3 inside = GetCameraToViewportRay((x0 + x1) / 2, (y0 + y1) / 2).GetPoint(NearClipDistance + 1);
            var volume = new PlaneBoundedVolume { Outside = PlaneSide.Negative };
            Vector3 direction = Direction;
            volume.Planes.Add(new Plane(direction, Position + direction * NearClipDistance));
            volume.Planes.Add(new Plane(-direction, Position + direction * FarClipDistance));
            volume.Planes.Add(SidePlane(topLeft, bottomLeft, inside));
            volume.Planes.Add(SidePlane(bottomRight, topRight, inside));
            volume.Planes.Add(SidePlane(topRight, topLeft, inside));
            volume.Planes.Add(SidePlane(bottomLeft, bottomRight, inside));
            return volume;
        }

        /// <summary>The plane through two corner rays, its normal toward a point inside.</summary>
        private static Plane SidePlane(Ray a, Ray b, Vector3 inside)
        {
            Vector3 p0 = a.Origin, p1 = a.GetPoint(1), p2 = b.GetPoint(1);
            if ((b.Origin - a.Origin).Length > 1e-9)
                p2 = b.Origin;
            Vector3 normal = (p1 - p0).CrossProduct(p2 - p0).NormalisedCopy;
            var plane = new Plane(normal, p0);
            return plane.GetDistance(inside) < 0 ? new Plane(-normal, p0) : plane;
        }

        public void SetViewportMaterialScheme(string scheme)
        {
            if (Viewport != null)
                Viewport.MaterialScheme = scheme;
        }

        public double ViewportActualWidth => Viewport?.ActualWidth ?? 0;

        public double ViewportActualHeight => Viewport?.ActualHeight ?? 0;

        public uint ViewportVisibilityMask => Viewport?.VisibilityMask ?? uint.MaxValue;

        /// <summary>Whether the entity is shown in the scene, passes the viewport's mask and has a corner in the camera's view.</summary>
        public bool IsVisible(IOgreEntity entity)
        {
            var item = (OgreEntity)entity;
            if (!item.IsVisible || item.Node == null || !item.Node.InScene || (item.VisibilityFlags & ViewportVisibilityMask) == 0)
                return false;
            AxisAlignedBox box = item.GetWorldBoundingBox(true);
            if (box.IsNull)
                return false;
            Matrix4 viewProjection = ProjectionMatrix * ViewMatrix;
            foreach (Vector3 corner in box.GetAllCorners())
            {
                Vector3 clip = viewProjection * corner;
                if (Math.Abs(clip.x) <= 1 && Math.Abs(clip.y) <= 1 && Math.Abs(clip.z) <= 1)
                    return true;
            }
            return false;
        }

        /// <summary>A frame through this camera: the rendering listeners of the visible entities are told (nothing else is drawn).</summary>
        internal void NotifyRendering()
        {
            foreach (OgreEntity entity in manager.Entities)
            {
                if (entity.HasRenderingListeners && IsVisible(entity))
                    entity.NotifyRendering(this);
            }
        }
    }
}
