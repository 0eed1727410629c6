using System;
using AldaLix;
using Xunit;

namespace Dorvetec.Tests.Libraries
{
    public class AldaLixMathTests
    {
        private const int Digits = 9;

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.x, actual.x, Digits);
            Assert.Equal(expected.y, actual.y, Digits);
            Assert.Equal(expected.z, actual.z, Digits);
        }

        [Fact]
        public void Quaternion_rotates_vectors_and_its_inverse_turns_them_back()
        {
            var quarterTurn = new Quaternion(new Radian(new Degree(90)), Vector3.UNIT_Y);
            AssertNear(Vector3.NEGATIVE_UNIT_Z, quarterTurn * Vector3.UNIT_X);
            AssertNear(Vector3.UNIT_X, quarterTurn.Inverse() * (quarterTurn * Vector3.UNIT_X));
            AssertNear(Vector3.NEGATIVE_UNIT_Z, quarterTurn.ToRotationMatrix() * Vector3.UNIT_X);

            // (a * b) turns by b first.
            var tilt = new Quaternion(new Radian(Math.PI / 2), Vector3.UNIT_Z);
            AssertNear(Vector3.NEGATIVE_UNIT_Z, (quarterTurn * tilt) * Vector3.NEGATIVE_UNIT_Y);

            quarterTurn.ToAngleAxis(out Degree angle, out Vector3 axis);
            Assert.Equal(90.0, angle.ValueDegrees, Digits);
            AssertNear(Vector3.UNIT_Y, axis);
        }

        [Fact]
        public void Orientations_from_angles_and_directions_agree_with_heading_and_pitch()
        {
            var direction = new Vector3(1, 1, -1).NormalisedCopy;
            var orientation = Quaternion.FromAngles(direction.ComputeHeading(), direction.ComputePitch(), 0);
            AssertNear(direction, orientation * Vector3.NEGATIVE_UNIT_Z);

            // Geometry facing +X is turned to face the direction and stays upright.
            var upright = Quaternion.UprightOrientationFromDirection(direction);
            AssertNear(direction, upright * Vector3.UNIT_X);
            Assert.Equal(0.0, (upright * Vector3.UNIT_Z).y, Digits);
            AssertNear(Vector3.UNIT_X, Quaternion.UprightOrientationFromDirection(Vector3.UNIT_X) * Vector3.UNIT_X);

            AssertNear(Vector3.NEGATIVE_UNIT_Z, Quaternion.ROTATEFROMXFORWARDTOZFORWARD * Vector3.UNIT_X);
        }

        [Fact]
        public void Slerp_halfway_turns_half_the_angle_the_short_way()
        {
            var start = Quaternion.IDENTITY;
            var end = new Quaternion(new Radian(new Degree(90)), Vector3.UNIT_Y);
            var half = Quaternion.Slerp(0.5, start, -end, true);
            AssertNear(new Quaternion(new Radian(new Degree(45)), Vector3.UNIT_Y) * Vector3.UNIT_X, half * Vector3.UNIT_X);
        }

        [Fact]
        public void Matrix_transform_composes_scale_rotation_translation_and_inverts()
        {
            var orientation = new Quaternion(new Radian(new Degree(90)), Vector3.UNIT_Y);
            var transform = new Matrix4();
            transform.MakeTransform(new Vector3(1, 2, 3), new Vector3(2, 2, 2), orientation);

            // Scaled, then turned, then moved.
            AssertNear(new Vector3(1, 2, 1), transform * Vector3.UNIT_X);
            AssertNear(new Vector3(1, 2, 1), transform.TransformAffine(Vector3.UNIT_X));
            AssertNear(Vector3.UNIT_X, transform.Inverse() * (transform * Vector3.UNIT_X));
            AssertNear(new Vector3(5, 6, 7), (Matrix4.GetTrans(new Vector3(4, 4, 4)) * transform) * Vector3.ZERO);
            AssertNear(new Vector3(2, 2, 2), transform.GetScale());
        }

        [Fact]
        public void Bone_poses_round_trip_through_matrices_and_compose_like_them()
        {
            var parent = new SkeletonBonePosition { Position = new Vector3(1, 0, 0), Scale = new Vector3(2, 2, 2), Orientation = new Quaternion(new Radian(new Degree(90)), Vector3.UNIT_Y) };
            var local = new SkeletonBonePosition { Position = new Vector3(1, 0, 0), Scale = Vector3.UNIT_SCALE, Orientation = new Quaternion(new Radian(new Degree(30)), Vector3.UNIT_X) };

            var back = SkeletonBonePosition.FromMatrixTransform(parent.ToMatrixTransform());
            AssertNear(parent.Position, back.Position);
            AssertNear(parent.Scale, back.Scale);
            AssertNear(parent.Orientation * Vector3.UNIT_Z, back.Orientation * Vector3.UNIT_Z);

            var composed = parent * local;
            var viaMatrices = parent.ToMatrixTransform() * local.ToMatrixTransform();
            AssertNear(viaMatrices * new Vector3(0, 1, 0), composed.ToMatrixTransform() * new Vector3(0, 1, 0));
            AssertNear(local.Position, (composed / parent).Position);
        }

        [Fact]
        public void Ray_meets_planes_at_their_height_and_misses_parallel_or_behind()
        {
            var down = new Ray(new Vector3(3, 10, 4), Vector3.NEGATIVE_UNIT_Y);
            var hit = down.Intersects(new Plane(Vector3.UNIT_Y, 2.0));
            Assert.True(hit.first);
            AssertNear(new Vector3(3, 2, 4), down.GetPoint(hit.second));

            var throughPoint = down.Intersects(new Plane(Vector3.UNIT_Y, new Vector3(0, 4, 0)));
            Assert.Equal(6.0, throughPoint.second, Digits);

            Assert.False(new Ray(Vector3.ZERO, Vector3.UNIT_X).Intersects(new Plane(Vector3.UNIT_Y, 2.0)).first);

            // Behind the origin: a miss that still tells how far back the plane is.
            var behind = down.Intersects(new Plane(Vector3.UNIT_Y, 12.0));
            Assert.False(behind.first);
            Assert.Equal(-2.0, behind.second, Digits);
        }

        [Fact]
        public void Ray_enters_boxes_including_flat_ones_and_starts_inside_at_zero()
        {
            var ray = new Ray(new Vector3(0.5, 5, 0.5), Vector3.NEGATIVE_UNIT_Y);
            var flat = ray.Intersects(new AxisAlignedBox(0.0, 0.0, 0.0, 1.0, 0.0, 1.0));
            Assert.True(flat.first);
            Assert.Equal(5.0, flat.second, Digits);

            var slanted = new Ray(new Vector3(-1, 0.5, 0.5), new Vector3(1, 0, 0));
            var entry = slanted.Intersects(new AxisAlignedBox(new Vector3(0, 0, 0), new Vector3(1, 1, 1)));
            Assert.True(entry.first);
            Assert.Equal(1.0, entry.second, Digits);

            Assert.False(new Ray(new Vector3(-1, 5, 0.5), Vector3.UNIT_X).Intersects(new AxisAlignedBox(new Vector3(0, 0, 0), new Vector3(1, 1, 1))).first);
            Assert.False(ray.Intersects(new AxisAlignedBox()).first);

            var inside = new Ray(new Vector3(0.5, 0.5, 0.5), Vector3.UNIT_X).Intersects(new AxisAlignedBox(new Vector3(0, 0, 0), new Vector3(1, 1, 1)));
            Assert.True(inside.first);
            Assert.Equal(0.0, inside.second);
        }

        [Fact]
        public void Ray_hits_a_triangle_inside_and_misses_outside_or_from_the_culled_side()
        {
            Vector3 a = Vector3.ZERO, b = Vector3.UNIT_X, c = Vector3.UNIT_Y;
            var ray = new Ray(new Vector3(0.25, 0.25, 1), Vector3.NEGATIVE_UNIT_Z);
            var hit = ray.Intersects(a, b, c, true, false);
            Assert.True(hit.first);
            Assert.Equal(1.0, hit.second, Digits);

            Assert.False(new Ray(new Vector3(0.75, 0.75, 1), Vector3.NEGATIVE_UNIT_Z).Intersects(a, b, c).first);
            Assert.False(new Ray(new Vector3(0.25, 0.25, -1), Vector3.UNIT_Z).Intersects(a, b, c, true, false).first);
        }

        [Fact]
        public void Boxes_grow_from_null_by_merging_points_and_boxes()
        {
            var box = new AxisAlignedBox();
            Assert.True(box.IsNull);
            box.Merge(new Vector3(1, 2, 3));
            box.Merge(AxisAlignedBox.NullBox);
            box.Merge(new AxisAlignedBox(new Vector3(-1, 0, 0), new Vector3(0, 1, 1)));
            Assert.True(box.IsFinite);
            AssertNear(new Vector3(-1, 0, 0), box.Minimum);
            AssertNear(new Vector3(1, 2, 3), box.Maximum);
            AssertNear(new Vector3(0, 1, 1.5), box.Center);
            AssertNear(new Vector3(2, 2, 3), box.Size);
            Assert.Equal(8, box.GetAllCorners().Length);
        }

        [Fact]
        public void Volumes_hold_points_on_the_inner_side_of_every_plane()
        {
            var slab = new PlaneBoundedVolume();
            slab.Planes.Add(new Plane(Vector3.UNIT_Y, 0.0));
            slab.Planes.Add(new Plane(Vector3.NEGATIVE_UNIT_Y, new Vector3(0, 1, 0)));
            Assert.Equal(PlaneSide.Positive, slab.Planes[0].GetSide(new Vector3(0, 0.5, 0)));
            Assert.Equal(PlaneSide.Positive, slab.Planes[1].GetSide(new Vector3(0, 0.5, 0)));
            Assert.Equal(slab.Outside, slab.Planes[1].GetSide(new Vector3(0, 2, 0)));
        }

        [Fact]
        public void Angles_and_colours_convert_between_their_units()
        {
            Assert.Equal(Math.PI, new Radian(new Degree(180)).ValueRadians, Digits);
            Assert.Equal(90.0, new Degree(new Radian(Math.PI / 2)).ValueDegrees, Digits);
            Assert.Equal(45.0, (new Degree(60) - new Degree(15)).ValueDegrees, Digits);
            Assert.True(Vector3.UNIT_Y.DirectionEquals(new Vector3(0.01, 1, 0), new Radian(new Degree(1))));
            Assert.False(Vector3.UNIT_Y.DirectionEquals(new Vector3(0.1, 1, 0), new Radian(new Degree(1))));

            var colour = new ColourValue();
            colour.SetAsARGB(0x80FF0040u);
            Assert.Equal(1.0, colour.r, Digits);
            Assert.Equal(0x40 / 255.0, colour.b, Digits);
            Assert.Equal(0x80FF0040u, colour.GetAsARGB());
            Assert.Equal(0xFFFFFFFFu, new ColourValue(2, 1, 1, 1).GetAsARGB());
        }

        [Fact]
        public void A_direction_equals_itself_when_its_normalised_dot_product_rounds_above_one()
        {
            // The diagonal's normalised copy dotted with itself gives 1.0000000000000002.
            var diagonal = new Vector3(1, 1, 1);
            Assert.True(diagonal.DirectionEquals(diagonal, new Radian(new Degree(1))));
        }
    }
}
