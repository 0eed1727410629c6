using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime;

using AldaLix;
using BrideLin;
using OgreBindingInterfaces;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using App.ChartHosting;
using App.ModelHelper;

namespace App
{
    /// <summary>
    /// Static camera and picking math shared by the 3D view. It holds no state.
    /// </summary>
    class CameraGeometry
    {
        #region Positioning
        /// <summary>
        /// A sentinel for "not visible". Callers compare against it by value, so a real projection
        /// that lands exactly on (1000,1000) would read as off-screen.
        /// </summary>
        public static Vector2 OffscreenPoint = new Vector2(1000,1000);

        /// <summary>
        /// The point is given in world space. We'll project it on the camera screen to figure out its 2d position
        /// where 0,0 is then top left of the screen.
        /// </summary>
        public static Vector2 WorldToViewport(IOgreCamera camera, Vector3 point)
        {
            // World to view space first, then view to clip. Swapping the two multiplications gives
            // a meaningless point.
            Vector3 viewPoint = camera.ViewMatrix * point;
            Vector3 projected = camera.ProjectionMatrix * viewPoint;

            // A projected z above 1 is treated as behind or beyond the camera. Such x and y values
            // are not usable as screen positions.
            if (projected.z > 1)
            {
                // If it's behind the camera, the projections are invalid, so show off the screen
                return OffscreenPoint;
            }

            // Maps normalised device coordinates (-1..1, y up) to 0..1 with y down. For example,
            // x=0, y=1 gives (0.5, 0), the top centre of the screen.
            return new Vector2((projected.x + 1) / 2, -((projected.y + 1) / 2) + 1);
        }

        #endregion

        #region Ray/Panel intersection
        /// <summary>
        /// Tests a ray against a flat rectangle on the y=0 plane, centred on the origin, as two
        /// triangles. The Pair holds whether it hit and the distance along the ray. A miss returns
        /// (false, 0).
        /// </summary>
        public static Pair<bool, double> RayHitsGroundRectangle(Ray ray, double width, double depth)
        {
            Ray r = ray;

            Vector3 p1 = new Vector3(-width / 2, 0, -depth / 2);
            Vector3 p2 = new Vector3(width / 2, 0, -depth / 2);
            Vector3 p3 = new Vector3(width / 2, 0, depth / 2);
            Vector3 p4 = new Vector3(-width / 2, 0, depth / 2);

            // The two triangles share the p1–p3 diagonal and together cover the whole rectangle.
            // The first hit found wins.
            Pair<bool, double> hit = r.Intersects(p3, p2, p1, true, true);
            if (hit.first)
            {
                return hit;
            }

            hit = r.Intersects(p1, p4, p3, true, true);
            if (hit.first)
            {
                return hit;
            }

            return new Pair<bool, double>(false, 0);
        }
        #endregion

        #region Backwards calculation
        public static double PixelsToWorldDistance(double pixelSize, Vector3 pos, IOgreViewport viewport)
        {
            return PixelsToWorldDistance(pixelSize, Enumerable.Repeat(pos, 1), viewport);
        }

        /// <summary>
        /// Returns the result from the first position that projects on screen and hits its
        /// camera-facing plane. It returns 0 when the sequence is empty or every position fails.
        /// </summary>
        public static double PixelsToWorldDistance(double pixelSize, IEnumerable<Vector3> positions, IOgreViewport viewport)
        {
            // Loop over all of the points until we get a valid result
            foreach(Vector3 p in positions)
            {
                var result = PixelsToWorldDistanceAt(pixelSize, p, viewport);
                if (result != null)
                {
                    return result.Value;
                }
            }

            // No points worked, so return 0
            return 0;
        }

        /// <summary>
        /// Given a desired pixel size and a point in world space, this finds the size we should use to get that pixel size. This
        /// is used when you want to get an item of a certain pixel size (text, handles, etc.)
        /// </summary>
        public static double PixelsToWorldDistance(double pixelSize, Vector3[] pos, IOgreViewport viewport)
        {
            // Loop over all of the points until we get a valid result
            foreach(var p in pos)
            {
                double? result = PixelsToWorldDistanceAt(pixelSize, p, viewport);
                if (result != null)
                {
                    return result.Value;
                }
            }

            // No points worked, so return 0
            return 0;
        }

        /// <summary>
        /// Measures how far in world units a horizontal offset of pixelSize pixels reaches at pos.
        /// It shifts the projected point right, casts a ray through the new point, and intersects
        /// the plane through pos facing the camera. For example, at 800 pixels wide, a size of 16
        /// shifts x by 0.02.
        /// </summary>
        private static double? PixelsToWorldDistanceAt(double pixelSize, Vector3 pos, IOgreViewport viewport)
        {
            Vector2 viewportPos = WorldToViewport(viewport.Camera, pos);

            // An off-screen projection has no valid screen position to offset from, so the result
            // is null.
            if (viewportPos != OffscreenPoint)
            {
                viewportPos.x += (pixelSize / viewport.ActualWidth);
                Ray ray = viewport.Camera.GetCameraToViewportRay(viewportPos.x, viewportPos.y);
                Pair<bool, double> result = ray.Intersects(new Plane(-viewport.Camera.Direction, pos));
                if (result.first)
                {
                    return (ray.GetPoint(result.second) - pos).Length;
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// World size of one pixel at the point where the view centre meets the ground. It is null
        /// if the centre ray never reaches y=0.
        /// </summary>
        public static double? CenterGroundDistance(IOgreViewport viewport)
        {
            Ray ray = viewport.Camera.GetCameraToViewportRay(0.5, 0.5);
            Pair<bool, double> hit = ray.Intersects(new Plane(Vector3.UNIT_Y, 0));
            if (hit.first)
            {
                Vector3 point = ray.GetPoint(hit.second);
                return PixelsToWorldDistance(1, point, viewport);
            }

            return null;
        }

        #region GUI / World Size
        /// <summary>
        /// Bounds on the ground plane. Top is the larger z and Bottom the smaller, so Center
        /// subtracts half the height from Top.
        /// </summary>
        public struct ViewBounds
        {
            public double Left, Right, Top, Bottom, Width, Height;
            public Vector3 Center
            {
                get
                {
                    return new Vector3(Left + Width / 2, 0, Top - (Height / 2));
                }
            }

            /// <summary>
            /// Pads the shorter side so that Width equals Height. When Width is greater, only Top
            /// and Bottom are shifted. When Height is greater, Left and Right are widened by half
            /// the difference on each side.
            /// </summary>
            public ViewBounds MakeSquare()
            {
                if (Width > Height)
                {
                    double difference = Width - Height;
                    double minX = Top + difference/2;
                    double maxX = Bottom - difference/2;
                    return new ViewBounds
                        {
                            Left = Left,
                            Right = Right,
                            Top = minX,
                            Bottom = maxX,

                            Width = Width,
                            Height = Width
                        };
                }
                else if (Height > Width)
                {
                    double difference = Height - Width;
                    double minZ = Left - difference/2;
                    double maxZ = Right + difference/2;
                    return new ViewBounds
                    {
                        Left = minZ,
                        Right = maxZ,
                        Top = Top,
                        Bottom = Bottom,

                        Width = Height,
                        Height = Height
                    };
                }
                else
                {
                    return this;
                }
            }
        }

        // Given a shown size, figure out the bounding box we need to encompass that size
        // Not totally accurate, due to camera distortion, but pretty close, and conservative (box is slightly larger than specific camera view)
        public static ViewBounds ComputeViewBounds(IOgreCamera camera)
        {
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minZ = double.MaxValue;
            double maxZ = double.MinValue;

            // Under perspective the horizon can be on screen, and rays above it never reach the
            // ground. The top edge is therefore moved down to just below where a point at 90% of
            // the far clip distance projects.
            double top = 0;
            if(camera.ProjectionType == OgreCameraProjection.Perspective)
            {
                Vector3 direction = camera.Direction;
                direction.y = 0;
                Vector3 position = camera.Position;
                position.y = 0;
                Vector2 intPt = WorldToViewport(camera, position + direction.NormalisedCopy * camera.FarClipDistance * 0.9);
                if (intPt.y > 0)
                {
                    // Moves the top 10% of the way from the horizon point toward the bottom edge.
                    // For example, intPt.y=0.3 gives 0.3+0.7*0.1=0.37.
                    top = intPt.y + (1 - intPt.y) * 0.1;
                }
            }

            // Viewport corners as (x, y) in 0..1. The rays through these four corners are cast
            // onto the ground.
            double[,] corners =
                {
                    {0, top},
                    {0, 1},
                    {1, top},
                    {1, 1}
                };

            bool good = true;
            for (int i = 0; i < 4; i++)
            {
                Ray ray = camera.GetCameraToViewportRay(corners[i, 0], corners[i, 1]);

                Pair<bool, double> hit = ray.Intersects(new Plane(Vector3.UNIT_Y, 0));
                if (hit.first)
                {
                    Vector3 point = ray.GetPoint(hit.second);
                    if (point.x < minX)
                        minX = point.x;

                    if (point.x > maxX)
                        maxX = point.x;

                    if (point.z < minZ)
                        minZ = point.z;

                    if (point.z > maxZ)
                        maxZ = point.z;
                }
                else
                {
                    // A corner ray that misses the ground makes the extent unknown. Width and
                    // height then fall back to 100000, while the Left, Right, Top and Bottom
                    // values stay as they were gathered.
                    good = false;
                }
            }

            double width = maxX - minX, height = maxZ - minZ;
            if (good == false)
            {
                width = 100000;
                height = 100000;
            }

            return new ViewBounds
            {
                Left = minX,
                Right = maxX,
                Top = maxZ,
                Bottom = minZ,

                Width = width,
                Height = height
            };
        }
        #endregion

        /// <summary>
        /// This returns a number that is greater than or equal to size and is a power of two. This is used
        /// since many graphics cards require/prefer power of two textures, and for mipmapping
        /// </summary>
        public static int NextPowerOfTwo(double size)
        {
            // Ceiling of log2. For example, 300 gives exponent ≈8.23, rounded up to 9, so the
            // result is 512. An exact power such as 256 stays 256.
            double exponent = Math.Log(size, 2);
            return (int)Math.Pow(2, Math.Ceiling(exponent));
        }


        #region Util

        public static System.Drawing.Color ColorFromArgb(uint argb)
        {
            // Reinterprets the bits of the uint as a signed int without an overflow check. A value
            // such as 0xFF000000 would overflow a plain int cast.
            return System.Drawing.Color.FromArgb(BitConverter.ToInt32(BitConverter.GetBytes(argb), 0));
        }

        /// <summary>
        /// Creates a quaternion aligned to the given front vector
        /// </summary>
        public static Quaternion RotationFromDirection(Vector3 vec)
        {
            vec.Normalise();

            double len = vec.Length;
            // Yaw in the horizontal plane comes first: it rotates +X toward the direction's XZ
            // projection about +Y.
            Quaternion orientation = Vector3.UNIT_X.GetRotationTo(new Vector3(vec.x, 0, vec.z), Vector3.UNIT_Y);

            // The vector was just normalised, so len is about 1 and this is the elevation angle.
            double yaw = Math.Asin(vec.y / len);
            if (yaw != 0)
            {
                // Get the vector with the same yaw
                double x = (1 / Math.Tan(yaw)) * vec.y;
                orientation *= Vector3.UNIT_X.GetRotationTo(new Vector3(x, vec.y, 0), Vector3.UNIT_Z);
            }

            return orientation;
        }

        /// <summary>
        /// We have some geometry that we would like to transform (such as translation, rotation, scaling). However,
        /// we don't want to actually transform any vertices in it (unless absolutely needed). To do this, we'll take our
        /// world ray and transform it by the inverse transformation. Then, our resulting ray can be checked against the untransformed
        /// geometry.
        /// </summary>
        /// <param name="ray">The original ray that's in world space</param>
        /// <param name="t">The translation we want to apply to the geometry</param>
        /// <param name="s">The scaling we want to apply to the geometry</param>
        /// <param name="r">The rotation we want to apply to the geometry</param>
        public static Ray ToLocalRay(Ray ray, Vector3 t, Quaternion r, Vector3 s)
        {
            // The inverse transform undoes translation, then rotation, then scale, the reverse of
            // the order the geometry transform is applied in.
            Quaternion q = r.Inverse();

            Vector3 origin = ray.Origin - t; // First, we get rid of translation
            Vector3 o2 = (q * origin) / s; // Then rotation
            // Strictly speaking we should scale by the inverse of the matrix, but since we already
            // have the inverse of the rotation, we should just reverse that

            Vector3 dir = (q * ray.Direction) / s;
            // The direction is renormalised after scaling. A hit distance is then measured in
            // local units, not world units.
            return new Ray(o2, dir.NormalisedCopy);
        }

        /// <summary>
        /// Tests each index triple as a triangle. closest is shared across calls, so a triangle
        /// counts only if it is no farther than any hit found so far. A trailing group of fewer
        /// than 3 indices is skipped.
        /// </summary>
        public static Pair<bool, double> IntersectTriangles(Ray ray, List<ushort> indices, List<PNTCVert> vertices, ref double closest)
        {
            Pair<bool, double> retval = new Pair<bool, double>(false, double.MaxValue);

            for (int i = 0; i < indices.Count; i+=3)
            {
                if (i + 2 < indices.Count)
                {
                    Pair<bool, double> result = ray.Intersects(vertices[indices[i + 0]].Position, vertices[indices[i + 1]].Position, vertices[indices[i + 2]].Position, true, false);
                    if (result.first)
                    {
                        if (result.second <= closest)
                        {
                            closest = result.second;
                            retval.first = true;
                            retval.second = result.second;
                        }
                    }
                }
            }

            return retval;
        }


        /// <summary>
        /// Copies each geometry section of the source into its own buffer pair, indexed the same
        /// way as the source.
        /// </summary>
        public static GeometryBuffers[] CollectGeometry(IGeometrySource2 source)
        {
            GeometryBuffers[] retval = new GeometryBuffers[source.NumberOfGeometry];
            for (int i = 0; i < source.NumberOfGeometry; i++)
            {
                retval[i] = new GeometryBuffers();
                source.GetGeometryData(i, retval[i].Vertices, retval[i].Indices);
            }

            return retval;
        }


        public class GeometryBuffers
        {
            public List<PNTCVert> Vertices = new List<PNTCVert>();
            public List<ushort> Indices = new List<ushort>();
        }
        /// <summary>
        /// Because dist is shared across sections, later sections only register hits no farther
        /// than earlier ones. The reverse scan then returns the highest-index section that recorded
        /// a hit.
        /// </summary>
        public static SceneDisplay.HitResult PickGeometry(Ray ray, GeometryBuffers[] buffers, IGeometrySource2 source) // Don't use intersectable directly, or else we have issues with shared meshes.
        {
            double dist = double.MaxValue;
            var results = new Pair<bool, double>[source.NumberOfGeometry];
            for(int i = 0; i < source.NumberOfGeometry; i++)
            {
                results[i] = IntersectTriangles(ray, buffers[i].Indices, buffers[i].Vertices, ref dist);
            }

            for (int i = source.NumberOfGeometry - 1; i >= 0; i--)
            {
                if (results[i].first)
                {
                    return new SceneDisplay.HitResult((IList<IDrawingElement>)null, i, ray.GetPoint(results[i].second));
                }
            }
            
            return SceneDisplay.HitResult.NoHit;
        }

        /// <summary>
        /// A point is inside only if it is not on the outside side of any plane. With no planes, it
        /// is always inside.
        /// </summary>
        public static bool IsInsideVolume(PlaneBoundedVolume volume, Vector3 point)
        {
            foreach (var p in volume.Planes)
            {
                if (p.GetSide(point) == volume.Outside)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The whole box must be inside. Checking all eight corners is enough because the volume is
        /// bounded by planes.
        /// </summary>
        public static bool IsBoxInsideVolume(PlaneBoundedVolume volume, AxisAlignedBox box)
        {
            Vector3[] corners = box.GetAllCorners();
            foreach (var v in corners)
            {
                if (!IsInsideVolume(volume, v))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Default query flag masks for scene bounds. An object is included if it matches the
        /// include mask and none of the exclude masks.
        /// </summary>
        public static List<uint> IncludeFlags()
        {
            return new List<uint> { 1u };
        }

        public static List<uint> ExcludeFlags()
        {
            return new List<uint> { 64u, 8u };
        }

        /// <summary>
        /// Returns the bounding box for the given scene node, including all
        /// objects attached to that node and all children of that node.
        /// </summary>
        public static AxisAlignedBox ComputeSceneBounds(IOgreSceneNode node)
        {           
            return ComputeSceneBounds(node, IncludeFlags(), ExcludeFlags());
        }

        /// <summary>
        /// Recursive union of world bounding boxes over attached objects and child nodes. A null
        /// node gives a null box. When sceneObjects is null, nothing attached is counted, only
        /// children.
        /// </summary>
        public static AxisAlignedBox ComputeSceneBounds(IOgreSceneNode node, List<uint> sceneObjects, List<uint> excludedObjects)
        {
            if(node == null)
            {
                return AxisAlignedBox.NullBox;
            }

            AxisAlignedBox bounds = new AxisAlignedBox();
            for (int i = 0; i < node.NumAttachedObjects(); i++)
            {
                IOgreMoveableObject attached = node.GetAttachedObject(i);
                if (attached != null)
                {
                    bool valid = false;
                    
                    // If we specified one or more scene objects to look for (generally only needed if one of the children is being omitted)
                    if (sceneObjects != null)
                    {
                        foreach (var obj in sceneObjects)
                        {
                            // Found one
                            if ((attached.QueryFlags & obj) != 0)
                            {
                                valid = true;
                                break;
                            }
                        }
                    }

                    // Next, check to see if it's an omitted object, and override it
                    if (excludedObjects != null)
                    {
                        // Exclusion is checked after inclusion, so an object matching both is left
                        // out.
                        foreach (var obj in excludedObjects)
                        {
                            // Found omitted object
                            if((attached.QueryFlags & obj) != 0)
                            {
                                valid = false;
                                break;
                            }
                        }
                    }

                    // If we found an object to bound, handle it
                    if (valid == true)
                    {
                        AxisAlignedBox box = attached.GetWorldBoundingBox(true);
                        if (box != null)
                        {
                            bounds.Merge(box);
                        }
                    }
                }
            }
            for (int j = 0; j < node.NumChildren(); j++)
            {
                IOgreSceneNode child = node.GetSceneNodeChild(j);
                if (child != null)
                {
                    bounds.Merge(ComputeSceneBounds(child, sceneObjects, excludedObjects));
                }
            }

            return bounds;
        }

        /// <summary>
        /// Distance at which a sphere through the box corners fits the vertical field of view:
        /// radius / sin(FOVy/2). For example, radius 10 with FOVy 60° gives 20. A non-finite box
        /// gives 0.
        /// </summary>
        public static double RequiredCameraDistance(AxisAlignedBox aabb, IOgreCamera camera)
        {
            if (!aabb.IsFinite)
                return 0;

            double hypotenuse = (aabb.Maximum - aabb.Center).Length;
            double angle_rad = camera.FOVy.ValueRadians / 2;
            double opposite = 1 / Math.Sin(angle_rad);

            return hypotenuse * opposite;
        }
        #endregion

        public static Vector3 GroundIntersection(Vector3 position, Vector3 direction)
        {
            var r = new Ray(position, direction);
            var inter = r.Intersects(new Plane(Vector3.UNIT_Y, 0));
            if (inter.first)
            {
                return r.GetPoint(inter.second);
            }
            else
            {
                // A direction that never meets y=0 yields the origin, so DistanceToGroundHit then
                // returns the camera's distance to the origin.
                return Vector3.ZERO;
            }
        }

        public static double DistanceToGroundHit(IOgreCamera camera)
        {
            return (camera.Position - GroundIntersection(camera.Position, camera.Direction)).Length;
        }

        /// <summary>
        /// Closest points between a segment along the ray and the segment start–end. The ray is cut
        /// at 1e6 units or at its ground hit, whichever is nearer. The result is the gap and the
        /// point on start–end.
        /// </summary>
        public static ClosestPointResult ClosestPointsOnRay(Ray ray, Vector3 start, Vector3 end)
        {
            var p1 = ray.Origin;
            Vector3 d1 = ray.Origin + ray.Direction * 1e6;

            var first = ray.Intersects(new Plane(Vector3.UNIT_Y, 0));
            if (first.first)
            {
                var firstPoint = ray.GetPoint(first.second);
                if ((firstPoint - p1).Length < (d1 - p1).Length)
                {
                    d1 = firstPoint;
                }
            }

            var p2 = start;
            var d2 = end;

            double S, T;

            // The tolerance below which the lines count as parallel and S or T snap to 0.
            const double SMALL_NUM = 0.00000001;
            var u = d1 - p1;
            var v = d2 - p2;
            var w = p1 - p2;

            var uu = u.DotProduct(u); // always >=0
            var uv = u.DotProduct(v);
            var vv = v.DotProduct(v); // always >=0
            var uw = u.DotProduct(w);
            var vw = v.DotProduct(w);
            var D = (double)(uu * vv - uv * uv); // always >=0
            // S and T are kept as numerator and denominator so that clamping to 0..1 can happen
            // before any division.
            double sN = D, sD = D; // S = sN / sD, default sD = D >= 0
            double tN = D, tD = D; // T = tN / tD, default tD = D >= 0

            // compute the line parameters of the two closest points
            if (D < SMALL_NUM)
            {
                // the lines are almost parallel
                sN = 0.0; // force using point P0 on segment S1
                sD = 1.0; // to prevent possible division by 0.0 later
                tN = vw;
                tD = vv;
            }
            else
            {
                // get the closest points on the infinite lines
                sN = (uv * vw - vv * uw);
                tN = (uu * vw - uv * uw);
                if (sN < 0.0)
                {
                    // S < 0 => the s=0 edge is visible
                    sN = 0.0;
                    tN = vw;
                    tD = vv;
                }
                else if (sN > sD)
                {
                    // S > 1  => the s=1 edge is visible
                    sN = sD;
                    tN = vw + uv;
                    tD = vv;
                }
            }

            if (tN < 0.0)
            {
                // T < 0 => the t=0 edge is visible
                tN = 0.0;
                // recompute S for this edge
                if (-uw < 0.0)
                    sN = 0.0;
                else if (-uw > uu)
                    sN = sD;
                else
                {
                    sN = -uw;
                    sD = uu;
                }
            }
            else if (tN > tD)
            {
                // T > 1  => the t=1 edge is visible
                tN = tD;
                // recompute S for this edge
                if ((-uw + uv) < 0.0)
                    sN = 0;
                else if ((-uw + uv) > uu)
                    sN = sD;
                else
                {
                    sN = (-uw + uv);
                    sD = uu;
                }
            }
            // finally do the division to get S and T
            S = (System.Math.Abs(sN) < SMALL_NUM ? 0.0 : sN / sD);
            T = (System.Math.Abs(tN) < SMALL_NUM ? 0.0 : tN / tD);

            // get the difference of the two closest points
            Vector3 dP = (w + S * u - T * v);  // = S1(S) - S2(T)
            return new ClosestPointResult(System.Math.Sqrt(dP.DotProduct(dP)), (p2 + T * v));
        }

        public readonly struct ClosestPointResult
        {
            public readonly double Distance;
            public readonly Vector3 Point;

            public ClosestPointResult(double min, Vector3 point)
            {
                this.Distance = min;
                this.Point = point;
            }

            /// <summary>The distance between the ray and the segment, under the names the line hit tests read it.</summary>
            public double distToSegment => Distance;

            public double cYD => Distance;
        }
    }
}
