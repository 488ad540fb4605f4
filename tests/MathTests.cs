/*
 * xUnit tests of SolriTo.Graphics.Math: Vector operators, Matrix products, determinant and
 * inverse, BoundingBox growth and intersection, and Intersection's ray, closest-point and swept
 * collision queries. AssertNear is shared with the engine and modeling tests.
 */
using System;
using SolriTo.Graphics.Math;
using Xunit;

namespace SolriTo.Tests
{
    public class MathTests
    {
        /// <summary>
        /// Passes when the vectors are less than 1e-3 apart, to absorb float rounding; the message
        /// prints both.
        /// </summary>
        internal static void AssertNear(Vector expected, Vector actual)
        {
            Assert.True((expected - actual).Length < 1e-3f, "expected " + expected + ", got " + actual);
        }

        /// <summary>
        /// Checks a matrix only in part: one point must come back unchanged, and M44 and M41 must
        /// be 1 and 0; the other fourteen entries go unchecked.
        /// </summary>
        static void AssertIdentity(Matrix m)
        {
            AssertNear(new Vector(1, 2, 3), m.Transform(new Vector(1, 2, 3)));
            Assert.Equal(1, m.M44, 3);
            Assert.Equal(0, m.M41, 3);
        }

        [Fact]
        public void VectorArithmetic()
        {
            Vector a = new Vector(1, 2, 3);
            Vector b = new Vector(4, 5, 6);

            // Between vectors, * and / work per component, ^ is the dot product (4 + 10 + 18 =
            // 32), % the cross product (x × y = z), and == compares values.
            Assert.True(a + b == new Vector(5, 7, 9));
            Assert.True(b - a == new Vector(3, 3, 3));
            Assert.True(a * 2 == new Vector(2, 4, 6));
            Assert.True(b / 2 == new Vector(2, 2.5f, 3));
            Assert.True(a * b == new Vector(4, 10, 18));
            Assert.True(b / a == new Vector(4, 2.5f, 2));
            Assert.Equal(32, a ^ b);
            Assert.True(new Vector(1, 0, 0) % new Vector(0, 1, 0) == new Vector(0, 0, 1));
            Assert.False(a == b);
            Assert.Equal(a.GetHashCode(), new Vector(1, 2, 3).GetHashCode());

            Vector c = new Vector(3, 0, 4);
            Assert.Equal(5, c.Length);
            // Setting Length rescales along the same direction: (3, 0, 4) of length 5 becomes (6,
            // 0, 8).
            c.Length = 10;
            Assert.True(c == new Vector(6, 0, 8));
            Assert.True(c.Normalize() == new Vector(0.6f, 0, 0.8f));
        }

        [Fact]
        public void MatrixProductTransformsScaleThenRotateThenTranslate()
        {
            // Products apply right to left: (1, 0, 0) is scaled to (2, 0, 0), turned a quarter
            // turn about z to (0, 2, 0), then moved by (1, 2, 3) to (1, 4, 3). TransformW0 takes
            // the input as a direction and skips the move.
            Matrix m = Matrix.Translation3d(1, 2, 3) * Matrix.Rotation3d(0, 0, (float)Math.PI / 2) * Matrix.Scale3d(2, 2, 2);

            AssertNear(new Vector(1, 4, 3), m.Transform(new Vector(1, 0, 0)));
            AssertNear(new Vector(0, 2, 0), m.TransformW0(new Vector(1, 0, 0)));
            AssertIdentity(Matrix.Identity());
        }

        [Fact]
        public void DeterminantAndInvertOnTheTransformationAndTheGeneralPath()
        {
            Matrix transformation = Matrix.Translation3d(1, 2, 3) * Matrix.Rotation3d(0.3f, 0.2f, 0.1f) * Matrix.Scale3d(2, 3, 4);
            Assert.True(transformation.IsTransformation);
            // Rotation keeps volume and translation adds none, so the determinant is the scale's 2
            // × 3 × 4 = 24.
            Assert.Equal(24, transformation.Determinant, 3);
            AssertIdentity(transformation.Invert() * transformation);

            Matrix general = Matrix.Scale3d(2, 3, 4);
            general.M41 = 1;
            general.M14 = 5;
            Assert.False(general.IsTransformation);
            // Expanding along the two middle rows gives 3 × 4 × (2 × 1 − 5 × 1) = −36. With both
            // corners set, the matrix leaves the affine form whichever corner holds translation,
            // so Invert must take its general path.
            Assert.Equal(-36, general.Determinant, 3);
            AssertIdentity(general.Invert() * general);
        }

        [Fact]
        public void BoundingBoxGrowsAdjustsAndIntersects()
        {
            // A new box is invalid until Adjust gives it a point; the two points then make it (0,
            // 0, 0)-(2, 4, 6) with centre (1, 2, 3).
            BoundingBox box = new BoundingBox();
            Assert.False(box.IsValid);

            box.Adjust(new Vector(0, 0, 0));
            box.Adjust(2, 4, 6);
            Assert.True(box.IsValid);
            Assert.True(box.Center == new Vector(1, 2, 3));
            Assert.Equal(new float[] { 2, 4, 6 }, new float[] { box.Width, box.Height, box.Depth });

            // Grow(1) pushes each face out by 1, to (−1, −1, −1)-(3, 5, 7); a point on a face
            // counts as inside, and 7.5 lies past it.
            box.Grow(1);
            Assert.True(box.Min == new Vector(-1, -1, -1));
            Assert.True(box.IsPointInside(new Vector(3, 5, 7)));
            Assert.False(box.IsPointInside(new Vector(3, 5, 7.5f)));

            // Built from a corner and three sizes, inner spans (0, 0, 0)-(1, 1, 1); the two misses
            // are apart only along z, one on each side.
            BoundingBox inner = new BoundingBox(new Vector(0, 0, 0), 1, 1, 1);
            Assert.True(box.IsBoxInside(inner));
            Assert.True(inner.Intersect(box));
            Assert.False(inner.Intersect(new BoundingBox(new Vector(0, 0, 2), new Vector(1, 1, 3))));
            Assert.False(inner.Intersect(new BoundingBox(new Vector(0, 0, -3), new Vector(1, 1, -2))));

            // Half a turn about z maps x and y to −x and −y, so the unit box covers x −1..0 and y
            // −1..0, and the move by 10 in x gives (9, −1, 0)-(10, 0, 1).
            BoundingBox moved = inner.Transformed(Matrix.Translation3d(10, 0, 0) * Matrix.Rotation3d(0, 0, (float)Math.PI));
            AssertNear(new Vector(9, -1, 0), moved.Min);
            AssertNear(new Vector(10, 0, 1), moved.Max);
        }

        [Fact]
        public void RayAndClosestPointQueries()
        {
            Vector up = new Vector(0, 0, 1);
            // The ray from height 5 straight down meets the plane z = 1 after 4; the plane point
            // need not lie under the ray.
            Assert.Equal(4, Intersection.IntersectRayAndPlane(new Vector(0, 0, 5), -up, up, new Vector(3, 3, 1)), 3);

            // From x −5 the ray enters the radius-2 sphere at x −2, a distance of 3; offset by 3,
            // more than the radius, it misses and gives negative infinity.
            Assert.Equal(3, Intersection.IntersectRayAndSphere(new Vector(-5, 0, 0), new Vector(1, 0, 0), new Vector(0, 0, 0), 2), 3);
            Assert.Equal(float.NegativeInfinity, Intersection.IntersectRayAndSphere(new Vector(-5, 3, 0), new Vector(1, 0, 0), new Vector(0, 0, 0), 2));

            Vector l1 = new Vector(0, 0, 0), l2 = new Vector(4, 0, 0);
            // The line is a segment: (1, 5, 0) drops straight to (1, 0, 0), but points past either
            // end clamp to that end.
            AssertNear(new Vector(1, 0, 0), Intersection.ClosestPointOnLine(new Vector(1, 5, 0), l1, l2));
            AssertNear(l1, Intersection.ClosestPointOnLine(new Vector(-3, 1, 0), l1, l2));
            AssertNear(l2, Intersection.ClosestPointOnLine(new Vector(9, 1, 0), l1, l2));

            Vector t1 = new Vector(0, 0, 0), t2 = new Vector(4, 0, 0), t3 = new Vector(0, 4, 0);
            Assert.True(Intersection.IsPointOnTriangle(new Vector(1, 1, 0), t1, t2, t3, up));
            // (3, 3, 0) lies beyond the edge x + y = 4, so it is off the triangle, and its nearest
            // triangle point is (2, 2, 0) on that edge.
            Assert.False(Intersection.IsPointOnTriangle(new Vector(3, 3, 0), t1, t2, t3, up));
            AssertNear(new Vector(2, 2, 0), Intersection.ClosestPointOnTriangle(new Vector(3, 3, 0), t1, t2, t3));
        }

        [Fact]
        public void SweptTriangleAndEdgeCollisionTimes()
        {
            Vector t1 = new Vector(0, 0, 0), t2 = new Vector(1, 0, 0), t3 = new Vector(0, 1, 0);
            Vector still = new Vector(0, 0, 0);
            Vector p = new Vector(0.2f, 0.2f, 1);

            // With still passed for the last three vectors, a point 1 above the triangle moving −2
            // in z meets it at 0.5. Moving −0.5, it never arrives and gives positive infinity.
            // Starting 1 below and moving up, on the side away from the normal (1, 0, 0) × (0, 1,
            // 0) = +z, gives negative infinity.
            Assert.Equal(0.5f, Intersection.BinarySearchCollisionTime(p, new Vector(0, 0, -2), 0, 1, t1, t2, t3, still, still, still), 3);
            Assert.Equal(float.PositiveInfinity, Intersection.BinarySearchCollisionTime(p, new Vector(0, 0, -0.5f), 0, 1, t1, t2, t3, still, still, still));
            Assert.Equal(float.NegativeInfinity, Intersection.BinarySearchCollisionTime(new Vector(0.2f, 0.2f, -1), new Vector(0, 0, 2), 0, 1, t1, t2, t3, still, still, still));

            Vector edgePoint = new Vector(0.5f, 0, 2);
            // The point must come within 0.5 of edge t1–t2 on the x axis: from height 2 moving −2
            // that happens at height 0.5, a time of (2 − 0.5) / 2 = 0.75; moving −1 it stops at
            // height 1 and never comes near enough.
            Assert.Equal(0.75f, Intersection.BinarySearchEdgeCollisionTime(edgePoint, new Vector(0, 0, -2), 0.5f, 0, 1, t1, t2, still, still), 3);
            Assert.True(float.IsInfinity(Intersection.BinarySearchEdgeCollisionTime(edgePoint, new Vector(0, 0, -1), 0.5f, 0, 1, t1, t2, still, still)));
        }
    }
}
