/*
 * Builds triangle mesh data, as PNTCVert vertices with 16-bit indices, for polylines: flat strips
 * that may be raised into boxes, or swept cross-section profiles, either solid or dashed, with
 * mitred joins. BuildLineGeometry walks the segments, derives clipping planes for each join
 * through ComputeJoinPlanes and passes each segment or dash to AddSegment. AddSegment finds
 * corners by casting rays against those planes in IntersectPlanes and emits quads through
 * AddProfileQuad and AddSideFace. ConvertShapes triangulates extrusion outlines into the profile
 * layers that AddSegment and AddEndCap consume. Indices come from a vertex counter passed by
 * reference from the caller's base vertex, so each method that appends vertices must advance it by
 * the same amount.
 */
using System.Collections.Generic;
using GalteZa.Extensions;
using AldaLix;

namespace App
{
    using System;
    using System.Drawing;
    using AutoCompleteUi;
    using App.ModelHelper;
    using App.Model2;
    using Resources;
    using EvlaRex;
    using Commands;
    using PointMath = global::Commands.PointMath;

    /// <summary>
    /// All members are static and keep no state between calls; everything is passed in, and results
    /// are appended to the caller's lists.
    /// </summary>
    internal class LineMeshBuilder
    {
        /// <summary>
        /// Reference scale: profile points are rescaled only when profileScale differs from it, and
        /// texture coordinates are divided by it, so at 1.0 one world unit maps to one
        /// texture-coordinate unit.
        /// </summary>
        private const double UnitScale = 1.0;

        /// <summary>
        /// Appends a closed strip with no profile around the given points. points must hold at
        /// least one entry, since padding reads points[0]. No join directions are passed, so every
        /// join is derived from neighbouring points.
        /// </summary>
        public static void AddStyledLine(IList<PNTCVert> vertices, IList<ushort> indices, IList<Vector3> points,
            uint argb, double width, double height, EvlaRex.LineStyle style, int baseVertex)
        {
            // Returns without adding anything for zero or negative width, whereas
            // BuildLineGeometry would emit bare points for zero width.
            if (width <= 0.0)
            {
                return;
            }

            ColourValue colour = new ColourValue();
            colour.SetAsARGB(argb);
            List<Vector3> raised = new List<Vector3>(points);
            // Pads with copies of the first point up to three entries. For example, two points A,
            // B become A, B, A. Because the strip is closed, the loop then walks A to B, B to A
            // and a zero-length A to A, which is skipped.
            while (raised.Count < 3)
            {
                raised.Add(points[0]);
            }

            for (int i = 0; i < raised.Count; i++)
            {
                // Lifts every point by 0.01 on Y, e.g. (3, 0, 4) becomes (3, 0.01, 4).
                raised[i] += new Vector3(0.0, 0.01, 0.0);
            }

            // Passes closed and drawBottom as true, plus layer 0, UnitScale, texture offset 0 and
            // keepFlatEdges true. With no profile, the layer, scale and flat-edge arguments have
            // no effect.
            BuildLineGeometry(vertices, indices, raised, width, height, style, colour, baseVertex, true, true, null,
                UnitScale, 0, 0.0, true, null, null);
        }

        /// <summary>
        /// For closed lines, brings an index into 0..Count-1 by repeatedly adding or subtracting
        /// Count; with four points, -1 becomes 3 and 5 becomes 1. Count must be non-zero for this.
        /// For open lines the index is returned unchanged, so callers keep it in range themselves.
        /// </summary>
        private static int WrapIndex(int index, IList<Vector3> points, bool closed)
        {
            if (closed)
            {
                for (; index < 0; index += points.Count)
                {
                }

                for (; index >= points.Count; index -= points.Count)
                {
                }
            }

            return index;
        }

        private static void AddFlatPoints(IList<PNTCVert> vertices, IList<ushort> indices, IList<Vector3> points,
            ColourValue colour, int baseVertex, bool closed)
        {
            // Used for zero-width lines: one vertex per point with normal UNIT_Y and texture
            // coordinate zero, and one index per vertex numbered upward from baseVertex.
            for (int i = 0; i < points.Count; i++)
            {
                vertices.Add(new PNTCVert((AldaLix.Vector3)points[i], AldaLix.Vector3.UNIT_Y, colour, AldaLix.Vector2.ZERO));
                indices.Add((ushort)(baseVertex + i));
            }
        }

        /// <summary>
        /// Result of a ray cast: the point reached and the ray parameter at which it was reached.
        /// AddProfileQuad compares these parameters to align texture coordinates.
        /// </summary>
        private struct RayHit
        {
            public readonly Vector3 Point;
            public readonly double Distance;

            public RayHit(Vector3 point, double distance)
            {
                this.Point = point;
                this.Distance = distance;
            }
        }

        /// <summary>
        /// Clipping planes for one end of a segment. InnerPlane is the join plane that the
        /// segment's edges are cut against; OuterPlane limits how far an edge may run past the
        /// joint at a sharp join.
        /// </summary>
        private struct JoinPlanes
        {
            public Plane InnerPlane;

            public Plane OuterPlane;
        }

        /// <summary>
        /// Builds the planes for the segment end at points[index]. direction runs along the segment
        /// away from that joint, and neighbourDirection runs along the adjoining segment away from
        /// it, so both start at the shared point. offset is how far the outer plane lies beyond the
        /// joint, measured along the bisector.
        /// </summary>
        private static JoinPlanes ComputeJoinPlanes(Vector3 neighbourDirection, Vector3 direction, Plane defaultPlane,
            Plane outerPlane, IList<Vector3> points, int index, double offset)
        {
            JoinPlanes planes = new JoinPlanes
            {
                OuterPlane = outerPlane
            };
            // With no adjoining segment, the inner plane is the supplied square-cut plane and the
            // outer plane stays as passed in.
            if (neighbourDirection.Length == 0.0)
            {
                planes.InnerPlane = defaultPlane;
            }
            else
            {
                Vector3 normal = direction;
                Vector3 neighbour = neighbourDirection.NormalisedCopy;
                // A straight continuation cancels out, e.g. (1,0,0) + (-1,0,0) gives zero. Any
                // bend leaves a bisector pointing into the inside of the corner.
                Vector3 bisector = direction + neighbour;
                if (bisector.Length > 0.001)
                {
                    Vector3 bisectorNormal = bisector.NormalisedCopy;
                    // The join plane bisects the corner. For example, direction (1,0,0) and
                    // neighbour (0,0,-1) give normal (1,0,1)/sqrt 2, a 45-degree cut through the
                    // joint. For a nearly straight line the normal approaches direction, which is
                    // a square cut.
                    normal = (direction + -neighbour).NormalisedCopy;
                    Plane inner = new Plane(normal, points[index]);
                    planes.InnerPlane = inner;
                    // The outer plane faces back along the bisector and lies offset units from the
                    // joint on the outside of the corner. Rays that would run further out along a
                    // sharp mitre stop there instead.
                    planes.OuterPlane = new Plane(-bisectorNormal, points[index] - (bisectorNormal * offset));
                }
                else
                {
                    // For a straight continuation, both planes are the square cut through the
                    // joint, perpendicular to the segment.
                    planes.OuterPlane = new Plane(normal, points[index]);
                    planes.InnerPlane = planes.OuterPlane;
                }
            }

            return planes;
        }

        public static void BuildLineGeometry(IList<PNTCVert> vertices, IList<ushort> indices, IList<Vector3> points,
            double width, double height, EvlaRex.LineStyle style, ColourValue colour, int baseVertex,
            bool closed, bool drawBottom, IList<RenderLayer> profile, double profileScale, int layerIndex,
            double textureOffset, bool keepFlatEdges, Vector3[] startDirections, Vector3[] endDirections)
        {
            // Negative width adds nothing. Zero width, or a profile scaled to zero, falls back to
            // one bare vertex per point.
            if (width < 0.0)
            {
                return;
            }

            if (width == 0.0 || (profile != null && profileScale == 0.0))
            {
                AddFlatPoints(vertices, indices, points, colour, baseVertex, closed);
                return;
            }

            // Dash style uses dashes three widths long, and any other non-solid style one width.
            // Gaps are always one width, and joins reach at most two widths past a joint. Example:
            // width 0.5 with Dash gives 1.5-long dashes, 0.5 gaps and a join offset of 1.
            double dashLength = width * ((style == EvlaRex.LineStyle.Dash) ? 3 : 1);
            double gapLength = width;
            double joinOffset = width * 2.0;
            // Index of the next vertex. It starts at baseVertex and every helper advances it.
            // Indices are cast to ushort, so baseVertex plus the vertices added must stay below
            // 65536 for the indices to address the right vertices.
            int vertexCount = baseVertex;
            // Dash state carried from segment to segment: carry is the part of a dash or gap that
            // ran past the previous segment's end, and dashContinues records whether that part was
            // a dash.
            double carry = 0.0;
            bool dashContinues = false;
            // Texture u at the current segment's start: textureOffset plus the lengths of all
            // earlier segments.
            double distance = textureOffset;
            int index = 0;
            // An open line has Count - 1 segments. A closed line also has the segment from the
            // last point back to the first, reached through WrapIndex.
            while (index < (closed ? points.Count : (points.Count - 1)))
            {
                int next = WrapIndex(index + 1, points, closed);
                if (index > 0)
                {
                    // Example: points (0,0,0), (3,0,0), (3,0,4) give distance textureOffset for
                    // the first segment and textureOffset + 3 for the second.
                    distance += (points[index] - points[index - 1]).Length;
                }

                Vector3 delta = points[next] - points[index];
                double segmentLength = delta.Length;
                // Zero-length segments produce no geometry but still advance index, and their
                // neighbours look past them when computing joins.
                if (segmentLength > 0.0)
                {
                    Vector3 direction = delta.NormalisedCopy;
                    double position = 0.0;
                    // Square cuts through the first and last points, used when no non-zero
                    // neighbouring segment exists. In those cases every segment between that point
                    // and this one has zero length, so the point coincides with this segment's own
                    // end.
                    Plane startPlane = new Plane(direction, points[0]);
                    Plane endPlane = new Plane(-direction, points[points.Count - 1]);
                    Plane startOuter = startPlane;
                    Plane endOuter = endPlane;
                    Plane[] startPlanes = new Plane[2];
                    Plane[] endPlanes = new Plane[2];

                    Vector3 previousDelta = Vector3.ZERO;
                    int back = 0;
                    // Walks backwards over zero-length segments to the nearest earlier one with
                    // length, giving a vector that points away from this segment's start. An open
                    // line stops at its first point and leaves previousDelta zero if none is
                    // found. A closed line may wrap around the whole loop, which always reaches a
                    // non-zero segment.
                    while (previousDelta.Length == 0.0 && (closed ? (back < points.Count) : (back < index)))
                    {
                        int earlier = WrapIndex(index - back - 1, points, closed);
                        int later = WrapIndex(index - back, points, closed);
                        previousDelta = points[earlier] - points[later];
                        back++;
                    }

                    // The first segment of an open line with startDirections gets two join planes,
                    // one per supplied direction. Entry 0 serves profile points with non-negative
                    // X and entry 1 those with negative X, and the outer plane comes from the
                    // first direction. The vectors are negated, so they are expected to point
                    // towards the line's start.
                    if (index == 0 && !closed && startDirections != null)
                    {
                        JoinPlanes startJoin = ComputeJoinPlanes(-startDirections[0], direction, startPlane,
                            startOuter, points, index, joinOffset);
                        startPlanes[0] = startJoin.InnerPlane;
                        startOuter = startJoin.OuterPlane;
                        startPlanes[1] = ComputeJoinPlanes(-startDirections[1], direction, startPlane, startOuter,
                            points, index, joinOffset).InnerPlane;
                    }
                    else
                    {
                        // Otherwise both entries share the plane derived from the previous
                        // non-zero segment, or the square cut if none was found.
                        JoinPlanes startJoin = ComputeJoinPlanes(previousDelta, direction, startPlane, startOuter,
                            points, index, joinOffset);
                        startPlanes[0] = startJoin.InnerPlane;
                        startPlanes[1] = startJoin.InnerPlane;
                        startOuter = startJoin.OuterPlane;
                    }

                    Vector3 nextDelta = Vector3.ZERO;
                    int ahead = 0;
                    // The same search runs forwards, from the segment after this one up to the
                    // last point of an open line, or up to Count - 1 steps around a closed one.
                    while (nextDelta.Length == 0.0 &&
                           (closed ? (ahead < (points.Count - 1)) : (ahead < (points.Count - (index + 2)))))
                    {
                        int further = WrapIndex(index + ahead + 2, points, closed);
                        int nearer = WrapIndex(index + ahead + 1, points, closed);
                        nextDelta = points[further] - points[nearer];
                        ahead++;
                    }

                    // Mirrors the start case at the last segment of an open line. endDirections
                    // are used as given, so they point away from the line's end, and the planes
                    // are placed at points[next].
                    if (!closed && index == points.Count - 2 && endDirections != null)
                    {
                        JoinPlanes endJoin = ComputeJoinPlanes(endDirections[0], -direction, endPlane, endOuter,
                            points, next, joinOffset);
                        endPlanes[0] = endJoin.InnerPlane;
                        endOuter = endJoin.OuterPlane;
                        endPlanes[1] = ComputeJoinPlanes(endDirections[1], -direction, endPlane, endOuter, points,
                            next, joinOffset).InnerPlane;
                    }
                    else
                    {
                        JoinPlanes endJoin = ComputeJoinPlanes(nextDelta, -direction, endPlane, endOuter, points,
                            next, joinOffset);
                        endPlanes[0] = endJoin.InnerPlane;
                        endPlanes[1] = endJoin.InnerPlane;
                        endOuter = endJoin.OuterPlane;
                    }

                    // Horizontal half-width vector perpendicular to the segment, from direction x
                    // UNIT_Y: e.g. (1,0,0) gives (0,0,1). A vertical segment has no such cross
                    // product and falls back to UNIT_Z.
                    Vector3 side = Vector3.UNIT_Z;
                    Vector3 cross = direction.CrossProduct(Vector3.UNIT_Y);
                    if (cross.Length >= 1.0E-05)
                    {
                        side = cross.NormalisedCopy;
                    }

                    side *= width / 2.0;
                    if (style == EvlaRex.LineStyle.Solid)
                    {
                        // A solid segment is one piece centred on its midpoint. End faces are made
                        // only where an open line ends without supplied directions.
                        bool isStart = !closed && index == 0 && startDirections == null;
                        bool isEnd = !closed && index == points.Count - 2 && endDirections == null;
                        AddSegment(layerIndex, vertices, indices, profile, profileScale,
                            points[index] + ((points[next] - points[index]) * 0.5), startPlanes, endPlanes, startOuter,
                            endOuter, direction, side, colour, width, height, distance, isStart, isEnd, drawBottom,
                            keepFlatEdges, ref vertexCount);
                    }
                    else
                    {
                        // Cuts the segment into dashes. Example: width 1 with Dash (dash 3, gap 1)
                        // on a segment of length 5 gives a dash at 0-3, a gap at 3-4 and a dash
                        // from 4 clipped at 5. The 2 units left over become carry with
                        // dashContinues set, so the next segment opens with a 2-long dash that has
                        // no start face.
                        while (position < segmentLength)
                        {
                            if (position == 0.0 && !dashContinues)
                            {
                                // A gap left over from the previous segment is skipped first. If
                                // that gap is longer than this whole segment, the segment stays
                                // empty and the rest of the gap moves on.
                                position += carry;
                                if (position > segmentLength)
                                {
                                    carry = position - segmentLength;
                                    break;
                                }
                            }

                            double length = dashLength;
                            // Reached only for a continued dash, because in every other case carry
                            // has already moved position past zero; the continued dash uses just
                            // its leftover length.
                            if (position == 0.0 && carry > 0.0)
                            {
                                length = carry;
                            }

                            Plane dashStart = new Plane(direction, points[index] + (direction * position));
                            Plane[] dashStartPlanes = new Plane[] { dashStart, dashStart };
                            Plane dashEnd = new Plane(-direction, points[index] + (direction * (position + length)));
                            Plane[] dashEndPlanes = new Plane[] { dashEnd, dashEnd };
                            // A dash that touches the segment's start, or runs past its end, takes
                            // the join planes there. All other dash ends are square cuts across
                            // the line.
                            if (position == 0.0)
                            {
                                dashStartPlanes = startPlanes;
                            }

                            if (position + length > segmentLength)
                            {
                                dashEndPlanes = endPlanes;
                            }

                            // halfLength places the piece's centre, and a dash running past the
                            // end is clipped: a dash at 4-7 on a length-5 segment is centred at
                            // 4.5.
                            double halfLength = length / 2.0;
                            if (position + length > segmentLength)
                            {
                                halfLength = (segmentLength - position) / 2.0;
                            }

                            // Faces are made only at a dash's real start and real end, not at the
                            // start of a continued dash and not where the dash reaches the
                            // segment's end and carries on. Dashes get texture offset 0 rather
                            // than distance.
                            bool reachesEnd = (position + length) >= segmentLength;
                            AddSegment(layerIndex, vertices, indices, profile, profileScale,
                                points[index] + (direction * (position + halfLength)), dashStartPlanes, dashEndPlanes,
                                startOuter, endOuter, direction, side, colour, width, height, 0.0, !dashContinues,
                                !reachesEnd, drawBottom, keepFlatEdges, ref vertexCount);
                            // If the dash passed the end, the overshoot carries to the next
                            // segment as dash. Otherwise a gap follows, and a gap that passes the
                            // end carries over instead.
                            position += length;
                            if (position >= segmentLength)
                            {
                                dashContinues = true;
                                carry = position - segmentLength;
                            }
                            else
                            {
                                dashContinues = false;
                                position += gapLength;
                                if (position >= segmentLength)
                                {
                                    carry = position - segmentLength;
                                    break;
                                }
                            }
                        }
                    }
                }

                index++;
            }

            // Open, solid, profiled lines get end caps built from the profile shapes at any end
            // without supplied directions. The direction passed points outward from the line.
            if (!closed && style == EvlaRex.LineStyle.Solid && profile != null && points != null && points.Count >= 2)
            {
                if (startDirections == null)
                {
                    AddEndCap(points[0], points[0] - points[1], profile, profileScale, vertices, indices,
                        ref vertexCount);
                }

                if (endDirections == null)
                {
                    AddEndCap(points[points.Count - 1], points[points.Count - 1] - points[points.Count - 2], profile,
                        profileScale, vertices, indices, ref vertexCount);
                }
            }
        }

        /// <summary>
        /// Casts a ray from origin + offset along direction and returns where it meets plane, or
        /// outerPlane if that comes first. Each segment corner is found this way: the segment
        /// centre is shifted sideways or by a profile point, then cast back to the start plane or
        /// forward to the end plane.
        /// </summary>
        private static RayHit IntersectPlanes(Vector3 origin, Vector3 offset, Vector3 direction, Plane plane,
            Plane outerPlane, ref Vector3 outerPoint, ref bool hitOuter)
        {
            AldaLix.Ray ray = new Ray(origin + offset, direction);
            Pair<bool, double> hit = ray.Intersects(plane);
            RayHit result = new RayHit(ray.GetPoint(hit.second), hit.second);
            // On a miss, a second ray is cast from origin out along offset, and its result is
            // taken when it reports a hit or a distance beyond 0.001.
            if (!hit.first)
            {
                Ray fallback = new Ray(origin, offset.NormalisedCopy);
                hit = fallback.Intersects(plane);
                if (hit.first || Math.Abs(hit.second) > 0.001)
                {
                    hit.first = true;
                    result = new RayHit(fallback.GetPoint(hit.second), hit.second);
                }
            }

            Pair<bool, double> outerHit = ray.Intersects(outerPlane);
            // When the outer plane is reached first, the corner is clamped there. outerPoint
            // receives that corner moved along the join plane's normal onto the join plane, and
            // AddSegment uses it to fill the wedge between the clamp and the join. Since the flags
            // are shared by reference, each clamp overwrites the previous outerPoint.
            if (outerHit.first && (outerHit.second < hit.second || !hit.first))
            {
                result = new RayHit(ray.GetPoint(outerHit.second), outerHit.second);
                Ray projection = new Ray(result.Point, plane.normal);
                outerPoint = projection.GetPoint(projection.Intersects(plane).second);
                hitOuter = true;
            }

            return result;
        }

        private static void AddAll<T>(IList<T> list, params T[] items)
        {
            foreach (T item in items)
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Gives the texture coordinate of point relative to origin, in the frame from CreateFrame:
        /// u grows along the frame's forward axis and v falls along its third axis, both scaled by
        /// UnitScale. Example: with forward (1,0,0) and normal UNIT_Y, a point 2 units ahead of
        /// origin gets u + 2.
        /// </summary>
        private static Vector2 ProjectTexCoord(Vector3 origin, Vector3 point, Matrix4 frame, double u, double v)
        {
            Vector3 local = point - origin;
            local = frame * local;
            return new Vector2(u + (local.x / UnitScale), v - (local.z / UnitScale));
        }

        /// <summary>
        /// Inverse of the rotation with axes forward (x), normal (y) and normal x forward (z), so
        /// it maps world vectors into that frame. The result is a pure rotation only when forward
        /// and normal are unit length and perpendicular.
        /// </summary>
        private static Matrix4 CreateFrame(Vector3 normal, Vector3 forward)
        {
            Matrix3 axes = new Matrix3();
            axes.FromAxes(forward, normal, normal.CrossProduct(forward));
            return new Matrix4(axes).Inverse();
        }

        /// <summary>
        /// Closes an open end with the faces of every profile layer, not only the layer being
        /// drawn. The profile's Y axis is turned onto the outward direction and its X axis onto
        /// UNIT_Y x direction; outward (1,0,0), for example, maps X to (0,0,-1). Vertices are
        /// scaled, rotated and moved to position, all share the outward normal, and u is shifted by
        /// 0.5.
        /// </summary>
        private static void AddEndCap(Vector3 position, Vector3 direction, IList<RenderLayer> profile, double scale,
            IList<PNTCVert> vertices, IList<ushort> indices, ref int vertexCount)
        {
            direction.Normalise();
            Vector3 xAxis = Vector3.UNIT_Y.CrossProduct(direction);
            Vector3 yAxis = direction;
            Vector3 zAxis = -direction.CrossProduct(xAxis);
            Matrix3 rotation = new Matrix3();
            rotation.FromAxes(xAxis, yAxis, zAxis);
            Matrix4 transform = new Matrix4(rotation);
            transform = Matrix4.GetTrans(position) * transform;
            Vector3 normal = rotation * Vector3.UNIT_Y;
            foreach (RenderLayer layer in profile)
            {
                foreach (GeometryBuffer buffer in layer.Buffers)
                {
                    for (int i = 0; i < buffer.Vertices.Count; i++)
                    {
                        Vector3 scaled = buffer.Vertices[i] * scale;
                        Vector3 placed = rotation * scaled;
                        placed += position;
                        vertices.Add(new PNTCVert(placed, normal, layer.Colour, new Vector2(scaled.x + 0.5, scaled.z)));
                    }

                    // Each buffer's indices are local to that buffer, so they are offset by the
                    // counter before its vertices are counted in.
                    ushort first = (ushort)vertexCount;
                    for (int i = 0; i < buffer.Indices.Count; i++)
                    {
                        indices.Add((ushort)(first + buffer.Indices[i]));
                    }

                    vertexCount += buffer.Vertices.Count;
                }
            }
        }

        /// <summary>
        /// Emits one quad of a profiled segment, sweeping the profile edge from-to, given as
        /// cross-section X and Y, along the segment. Its four corners come from casting the two
        /// profile points back to the start plane and forward to the end plane, so each corner
        /// follows the join cut.
        /// </summary>
        private static void AddProfileQuad(PointF from, PointF to, ColourValue colour, IList<PNTCVert> vertices,
            IList<ushort> indices, Vector3 center, double height, Plane startPlane, Plane endPlane, Plane startOuter,
            Plane endOuter, Vector3 direction, Vector3 side, double u, double v, ref int vertexCount,
            ref bool startHit, ref Vector3 startPoint, ref bool endHit, ref Vector3 endPoint)
        {
            Vector3 sideNormal = side.NormalisedCopy;
            // up is side x direction: side (0,0,1) with direction (1,0,0) gives (0,1,0). Profile X
            // therefore runs along -side and profile Y along up.
            Vector3 up = sideNormal.CrossProduct(direction.NormalisedCopy);
            Vector3 fromOffset = (-side.NormalisedCopy * (double)from.X) + (up.NormalisedCopy * (double)from.Y);
            Vector3 toOffset = (-side.NormalisedCopy * (double)to.X) + (up.NormalisedCopy * (double)to.Y);
            RayHit firstHit = IntersectPlanes(center, fromOffset, -direction, startPlane, startOuter, ref startPoint,
                ref startHit);
            Vector3 corner0 = firstHit.Point;
            Vector3 corner1 = IntersectPlanes(center, toOffset, -direction, startPlane, startOuter, ref startPoint,
                ref startHit).Point;
            Vector3 corner2 = IntersectPlanes(center, fromOffset, direction, endPlane, endOuter, ref endPoint,
                ref endHit).Point;
            Vector3 corner3 = IntersectPlanes(center, toOffset, direction, endPlane, endOuter, ref endPoint,
                ref endHit).Point;
            Vector3 ignoredPoint = Vector3.ZERO;
            bool ignoredHit = false;
            // Ray parameter for a point height/2 above the centre. Subtracting it from the first
            // corner's parameter gives shift, so u is measured from where the mid-height line
            // meets the start plane rather than from the mitred corner.
            double centreDistance = IntersectPlanes(center, new Vector3(0.0, height / 2.0, 0.0), -direction,
                startPlane, startOuter, ref ignoredPoint, ref ignoredHit).Distance;
            Vector3 edge = corner1 - corner0;
            edge = edge.NormalisedCopy;
            // Face normal from the start edge crossed with the edge along the segment, shared by
            // all four vertices until SmoothNormals merges it.
            Vector3 normal = edge.CrossProduct((corner2 - corner0).NormalisedCopy);
            normal.Normalise();
            double shift = firstHit.Distance - centreDistance;
            Matrix4 frame = CreateFrame(normal, direction);
            vertices.Add(new PNTCVert(corner0, normal, colour, ProjectTexCoord(corner0, corner0, frame, u - shift, v)));
            vertices.Add(new PNTCVert(corner1, normal, colour, ProjectTexCoord(corner0, corner1, frame, u - shift, v)));
            vertices.Add(new PNTCVert(corner2, normal, colour, ProjectTexCoord(corner0, corner2, frame, u - shift, v)));
            vertices.Add(new PNTCVert(corner3, normal, colour, ProjectTexCoord(corner0, corner3, frame, u - shift, v)));

            ushort first = (ushort)vertexCount;
            // Vertices 0 and 1 lie on the start plane and 2 and 3 on the end plane; the quad is
            // split into triangles 3-2-0 and 0-1-3.
            AddAll(indices, (ushort)(first + 3), (ushort)(first + 2), first);
            AddAll(indices, first, (ushort)(first + 1), (ushort)(first + 3));
            vertexCount += 4;
        }

        /// <summary>
        /// Merges normals across consecutive profile quads appended from startIndex on. Each quad's
        /// vertices are ordered from-start, to-start, from-end, to-end, so i and i-2 are this
        /// quad's to-edge, and i+3 and i+1 are the next quad's from-edge. Where the two end corners
        /// coincide and the normals differ by less than about 45.6 degrees (dot above 0.7), all
        /// four vertices get the averaged normal.
        /// </summary>
        private static void SmoothNormals(IList<PNTCVert> vertices, int startIndex, Vector3 center)
        {
            for (int i = startIndex + 3; i < vertices.Count; i += 4)
            {
                bool isLast = i == vertices.Count - 1;
                PNTCVert current = vertices[i];
                PNTCVert currentOpposite = vertices[i - 2];
                PNTCVert following = vertices[(i + 3) % vertices.Count];
                PNTCVert followingOpposite = vertices[(i + 1) % vertices.Count];
                Vector3 currentNormal = current.Normal;
                Vector3 followingNormal = following.Normal;
                // Example: normals (1,0,0) and (0.8,0.6,0) have dot 0.8 and become
                // normalise(1.8,0.6,0). Normals (1,0,0) and (0,1,0) have dot 0 and stay a hard
                // edge.
                if (current.Position == following.Position && currentNormal.DotProduct(followingNormal) > 0.7)
                {
                    Vector3 merged = currentNormal + followingNormal;
                    merged.Normalise();
                    current.Normal = merged;
                    currentOpposite.Normal = merged;
                    following.Normal = merged;
                    followingOpposite.Normal = merged;
                }

                // For every quad but the last, coinciding corners also get the mean of their
                // texture coordinates, with end and start corners checked separately.
                if (!isLast)
                {
                    if (current.Position == following.Position)
                    {
                        Vector2 texCoord = Average(current.TexCoord, following.TexCoord);
                        current.TexCoord = texCoord;
                        following.TexCoord = texCoord;
                    }

                    if (currentOpposite.Position == followingOpposite.Position)
                    {
                        Vector2 texCoord = Average(currentOpposite.TexCoord, followingOpposite.TexCoord);
                        currentOpposite.TexCoord = texCoord;
                        followingOpposite.TexCoord = texCoord;
                    }
                }

                vertices[i] = current;
                vertices[i - 2] = currentOpposite;
                vertices[(i + 3) % vertices.Count] = following;
                vertices[(i + 1) % vertices.Count] = followingOpposite;
            }
        }

        private static Vector2 Average(Vector2 first, Vector2 second)
        {
            return (first + second) / 2.0;
        }

        /// <summary>
        /// Appends the geometry of one segment or dash centred on center. With a profile, only
        /// profile[layerIndex] is swept, edge by edge. Without one, a box of the given width and
        /// height is built from top and bottom quads, side faces, optional end faces, and wedge
        /// triangles where a corner was clamped by an outer plane.
        /// </summary>
        private static void AddSegment(int layerIndex, IList<PNTCVert> vertices, IList<ushort> indices,
            IList<RenderLayer> profile, double profileScale, Vector3 center, Plane[] startPlanes, Plane[] endPlanes,
            Plane startOuter, Plane endOuter, Vector3 direction, Vector3 side, ColourValue colour, double width,
            double height, double textureOffset, bool startCap, bool endCap, bool drawBottom, bool keepFlatEdges,
            ref int vertexCount)
        {
            bool startHit = false;
            Vector3 startPoint = Vector3.ZERO;
            bool endHit = false;
            Vector3 endPoint = Vector3.ZERO;
            int smoothStart = vertices.Count;
            if (profile != null)
            {
                ColourValue layerColour = new ColourValue();
                RenderLayer layer = profile[layerIndex];
                layerColour = layer.Colour;
                double scale = (double)profileScale;
                foreach (GeometryBuffer buffer in layer.Buffers)
                {
                    double profileDistance = 0.0;
                    // buffer.Points holds edges as consecutive start/end pairs, as written by
                    // ConvertShapes, so its count must be even.
                    for (int i = 0; i < buffer.Points.Count; i += 2)
                    {
                        PointF start = buffer.Points[i];
                        PointF end = buffer.Points[i + 1];
                        // Edges lying on Y = 0 at both ends are left out unless keepFlatEdges is
                        // set.
                        bool skip = start.Y == 0f && end.Y == 0f && !keepFlatEdges;
                        PointF previous = start;
                        if (i > 0)
                        {
                            previous = buffer.Points[i - 1];
                        }

                        // A new run starts when an edge does not begin where the previous one
                        // ended, or at a skipped edge. The finished run is then smoothed and
                        // texture v restarts at zero.
                        if (previous != start | skip)
                        {
                            profileDistance = 0.0;
                            SmoothNormals(vertices, smoothStart, center);
                            smoothStart = vertices.Count;
                        }

                        if (!skip)
                        {
                            if (scale != UnitScale)
                            {
                                start.X *= (float)scale;
                                start.Y *= (float)scale;
                                end.X *= (float)scale;
                                end.Y *= (float)scale;
                            }

                            // An edge crossing X = 0 is split there, so each half is cut by the
                            // planes for its own side. Example: start (-1,0) and end (1,2) give
                            // slope 1 and crossing (0,1); the first half uses plane entry 1 and
                            // the second entry 0, with v continuing after the first half.
                            // Math.Sign returns 0 for X = 0, so an edge starting on the axis also
                            // enters here, and its empty first half is skipped.
                            if (Math.Sign(start.X) != Math.Sign(end.X))
                            {
                                PointF crossing = new PointF(0f, 0f);
                                float slope = (end.Y - start.Y) / (end.X - start.X);
                                crossing.Y = start.Y - slope * start.X;
                                double firstLength = PointMath.Distance(start, crossing);
                                if (crossing != start)
                                {
                                    AddProfileQuad(start, crossing, layerColour, vertices, indices, center, height,
                                        startPlanes[start.X < 0f ? 1 : 0], endPlanes[start.X < 0f ? 1 : 0],
                                        startOuter, endOuter, direction, side,
                                        textureOffset, profileDistance, ref vertexCount, ref startHit, ref startPoint,
                                        ref endHit, ref endPoint);
                                }

                                if (crossing != end)
                                {
                                    AddProfileQuad(crossing, end, layerColour, vertices, indices, center, height,
                                        startPlanes[end.X < 0f ? 1 : 0], endPlanes[end.X < 0f ? 1 : 0],
                                        startOuter, endOuter, direction, side,
                                        textureOffset, profileDistance + firstLength, ref vertexCount, ref startHit,
                                        ref startPoint, ref endHit, ref endPoint);
                                }
                            }
                            else
                            {
                                // For a whole edge on one side, a negative start X picks entry 1
                                // and any other start X picks entry 0.
                                int planeIndex = 0;
                                if (start.X < 0f)
                                {
                                    planeIndex = 1;
                                }

                                AddProfileQuad(start, end, layerColour, vertices, indices, center, height,
                                    startPlanes[planeIndex], endPlanes[planeIndex], startOuter, endOuter, direction,
                                    side, textureOffset, profileDistance, ref vertexCount, ref startHit,
                                    ref startPoint, ref endHit, ref endPoint);
                            }

                            // v for the next edge continues from this edge's length, measured in
                            // scaled profile units.
                            profileDistance += PointMath.Distance(start, end);
                        }
                    }
                }

                // Smooths the last run; profiled segments get no side or end faces from this
                // method.
                SmoothNormals(vertices, smoothStart, center);
                return;
            }

            // Unprofiled box: the four base corners come from casting centre +/- side back to the
            // start join plane and forward to the end join plane, using entry 0 only. Left is
            // centre + side, which is the +Z side for direction (1,0,0).
            Vector3 leftStart = IntersectPlanes(center, side, -direction, startPlanes[0], startOuter, ref startPoint,
                ref startHit).Point;
            Vector3 rightStart = IntersectPlanes(center, -side, -direction, startPlanes[0], startOuter, ref startPoint,
                ref startHit).Point;
            Vector3 leftEnd = IntersectPlanes(center, side, direction, endPlanes[0], endOuter, ref endPoint,
                ref endHit).Point;
            Vector3 rightEnd = IntersectPlanes(center, -side, direction, endPlanes[0], endOuter, ref endPoint,
                ref endHit).Point;
            Vector3 lift = new Vector3(0.0, height, 0.0);
            // Top quad, raised by height with normal UNIT_Y. Its texture coordinates are measured
            // from its left start corner, with u starting at textureOffset.
            Matrix4 frame = CreateFrame(Vector3.UNIT_Y, direction);
            vertices.Add(new PNTCVert(leftStart + lift, Vector3.UNIT_Y, colour,
                ProjectTexCoord(leftStart + lift, leftStart + lift, frame, textureOffset, 0.0)));
            vertices.Add(new PNTCVert(rightStart + lift, Vector3.UNIT_Y, colour,
                ProjectTexCoord(leftStart + lift, rightStart + lift, frame, textureOffset, 0.0)));
            vertices.Add(new PNTCVert(leftEnd + lift, Vector3.UNIT_Y, colour,
                ProjectTexCoord(leftStart + lift, leftEnd + lift, frame, textureOffset, 0.0)));
            vertices.Add(new PNTCVert(rightEnd + lift, Vector3.UNIT_Y, colour,
                ProjectTexCoord(leftStart + lift, rightEnd + lift, frame, textureOffset, 0.0)));
            ushort topBase = (ushort)vertexCount;
            AddAll(indices, (ushort)vertexCount, (ushort)(vertexCount + 2), (ushort)(vertexCount + 3));
            AddAll(indices, (ushort)(vertexCount + 3), (ushort)(vertexCount + 1), (ushort)vertexCount);
            vertexCount += 4;
            frame = CreateFrame(Vector3.NEGATIVE_UNIT_Y, direction);
            vertices.Add(new PNTCVert(leftStart, Vector3.NEGATIVE_UNIT_Y, colour,
                ProjectTexCoord(leftStart, leftStart, frame, textureOffset, 0.0)));
            vertices.Add(new PNTCVert(rightStart, Vector3.NEGATIVE_UNIT_Y, colour,
                ProjectTexCoord(leftStart, rightStart, frame, textureOffset, 0.0)));
            vertices.Add(new PNTCVert(leftEnd, Vector3.NEGATIVE_UNIT_Y, colour,
                ProjectTexCoord(leftStart, leftEnd, frame, textureOffset, 0.0)));
            vertices.Add(new PNTCVert(rightEnd, Vector3.NEGATIVE_UNIT_Y, colour,
                ProjectTexCoord(leftStart, rightEnd, frame, textureOffset, 0.0)));
            // Bottom vertices are always appended and counted, even when drawBottom leaves them
            // unindexed, because the wedge triangles use bottomBase and later indices rely on the
            // counter.
            ushort bottomBase = (ushort)vertexCount;
            vertexCount += 4;
            if (drawBottom)
            {
                AddAll(indices, (ushort)(bottomBase + 3), (ushort)(bottomBase + 2), (ushort)bottomBase);
                AddAll(indices, bottomBase, (ushort)(bottomBase + 1), (ushort)(bottomBase + 3));
            }

            // Without a positive height, the segment is only the top and bottom quads, and side
            // faces, end faces and wedge triangles are all skipped.
            if (!(height > 0.0))
            {
                return;
            }

            // The right wall is built from the top edge downward and the left wall from the bottom
            // edge upward. AddSideFace reverses the normal for a downward extrusion, so both walls
            // face outward.
            AddSideFace(vertices, indices, rightEnd + lift, rightStart + lift, -lift, colour, direction, textureOffset,
                ref vertexCount);
            AddSideFace(vertices, indices, leftEnd, leftStart, lift, colour, direction, textureOffset,
                ref vertexCount);
            // End faces span the width and face outward: for direction (1,0,0), -(1,0,0) at the
            // start and (1,0,0) at the end.
            if (startCap)
            {
                AddSideFace(vertices, indices, leftStart, rightStart, lift, colour, direction, 0.0, ref vertexCount);
            }

            if (endCap)
            {
                AddSideFace(vertices, indices, rightEnd, leftEnd, lift, colour, direction, 0.0, ref vertexCount);
            }

            // When a start corner was clamped by the outer plane, one bottom and one top triangle
            // join the start edge to the clamped corner's projection on the join plane.
            if (startHit)
            {
                vertices.Add(new PNTCVert(startPoint, Vector3.NEGATIVE_UNIT_Y, colour, new Vector2(0.0, 0.0)));
                AddAll(indices, (ushort)(bottomBase + 1), (ushort)bottomBase, (ushort)vertexCount);
                vertexCount++;
                vertices.Add(new PNTCVert(startPoint + lift, Vector3.UNIT_Y, colour, new Vector2(0.0, 0.0)));
                AddAll(indices, (ushort)vertexCount, topBase, (ushort)(topBase + 1));
                vertexCount++;
            }

            if (!endHit)
            {
                return;
            }

            // Same wedge for the end edge, using corners 2 and 3.
            vertices.Add(new PNTCVert(endPoint, Vector3.NEGATIVE_UNIT_Y, colour, new Vector2(0.0, 0.0)));
            AddAll(indices, (ushort)(bottomBase + 2), (ushort)(bottomBase + 3), (ushort)vertexCount);
            vertexCount++;
            vertices.Add(new PNTCVert(endPoint + lift, Vector3.UNIT_Y, colour, new Vector2(0.0, 0.0)));
            AddAll(indices, (ushort)vertexCount, (ushort)(topBase + 3), (ushort)(topBase + 2));
            vertexCount++;
        }

        /// <summary>
        /// Appends one vertical quad from edge first-second extruded by extrude. The normal is
        /// along x UNIT_Y, reversed when extruding downward. Textures run along the segment unless
        /// the edge is perpendicular or reversed relative to it (dot at most 0.001), as on end
        /// faces, where they run along the edge.
        /// </summary>
        private static void AddSideFace(IList<PNTCVert> vertices, IList<ushort> indices, Vector3 first,
            Vector3 second, Vector3 extrude, ColourValue colour, Vector3 direction, double u, ref int vertexCount)
        {
            Vector3 along = (first - second).NormalisedCopy;
            Vector3 normal = along.CrossProduct(Vector3.UNIT_Y);
            if (extrude.y < 0.0)
            {
                normal = -normal;
            }

            Matrix4 frame = CreateFrame(normal, direction);
            if (along.DotProduct(direction) <= 0.001)
            {
                frame = CreateFrame(normal, along);
            }

            Vector3 origin = second;

            vertices.Add(new PNTCVert(first, normal, colour, ProjectTexCoord(origin, first, frame, u, 0.0)));
            vertices.Add(new PNTCVert(second, normal, colour, ProjectTexCoord(origin, second, frame, u, 0.0)));
            vertices.Add(new PNTCVert(first + extrude, normal, colour,
                ProjectTexCoord(origin, first + extrude, frame, u, 0.0)));
            vertices.Add(new PNTCVert(second + extrude, normal, colour,
                ProjectTexCoord(origin, second + extrude, frame, u, 0.0)));
            // Triangles 2-3-1 and 1-0-2 over vertices first, second, first + extrude and second +
            // extrude.
            AddAll(indices, (ushort)(vertexCount + 2), (ushort)(vertexCount + 3), (ushort)(vertexCount + 1));
            AddAll(indices, (ushort)(vertexCount + 1), (ushort)vertexCount, (ushort)(vertexCount + 2));
            vertexCount += 4;
        }

        /// <summary>
        /// Turns each extrusion shape into one render layer, in input order; null input gives null.
        /// Each usable surface becomes one buffer holding the triangulator's edges as point pairs,
        /// which AddSegment sweeps, plus vertices and indices from the triangulator, which
        /// AddEndCap places.
        /// </summary>
        public static List<RenderLayer> ConvertShapes(IEnumerable<Extrusion> shapes)
        {
            List<RenderLayer> layers = null;
            if (shapes != null)
            {
                layers = new List<RenderLayer>();
                foreach (Extrusion shape in shapes)
                {
                    // The layer is added before its surfaces are checked, so a shape whose
                    // surfaces are all skipped still keeps its index, with no buffers.
                    RenderLayer layer = new RenderLayer();
                    layers.Add(layer);
                    layer.Colour.SetAsARGB((uint)shape.GetColor().ToArgb());
                    foreach (Extrusion.Surface2 surface in shape.GetSurfaces())
                    {
                        // Surfaces with fewer than three points are skipped both before and after
                        // cleaning. Cleaning drops points with NaN coordinates and removes a
                        // closing point equal to the first, so a four-point ring whose last point
                        // repeats the first keeps three points.
                        if (surface.Count < 3)
                        {
                            continue;
                        }

                        List<Vector3> outline = new List<Vector3>(surface.Count);
                        foreach (PointF point in surface)
                        {
                            if (!double.IsNaN((double)point.X) && !double.IsNaN((double)point.Y))
                            {
                                outline.Add(GeometryConverter.FromPointF(point));
                            }
                        }

                        if (outline.Count > 0 && outline[0] == outline[outline.Count - 1])
                        {
                            outline.RemoveAt(outline.Count - 1);
                        }

                        if (outline.Count < 3)
                        {
                            continue;
                        }

                        GeometryBuffer buffer = new GeometryBuffer();
                        layer.Buffers.Add(buffer);
                        Triangulator triangulator = new Triangulator(outline);
                        foreach (Triangulator.TriangleEdge edge in triangulator.GetEdges())
                        {
                            PointF edgeStart = GeometryConverter.ToPointF(edge.GetStart());
                            PointF edgeEnd = GeometryConverter.ToPointF(edge.GetEnd());
                            buffer.Points.Add(edgeStart);
                            buffer.Points.Add(edgeEnd);
                        }

                        buffer.Indices = triangulator.a();
                        buffer.Vertices = triangulator.A();
                    }
                }
            }

            return layers;
        }
    }
}
