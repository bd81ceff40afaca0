/*
 * Holds a plane as four coefficients and builds planes from a point and normal, from three points,
 * from a least-squares fit or from an averaged offset. The factories and the three-plane
 * intersection all treat the plane as the points x with (a, b, c)·x = d. The two-plane
 * intersection adds a helper plane and reuses the three-plane solver. Equality compares the four
 * coefficients exactly.
 */
namespace Microsoft.Geospatial.VectorMath
{
    using System;
    using System.Collections.Generic;

    public struct Plane3D : IEquatable<Plane3D>
    {
        /// <summary>
        /// This is an absolute tolerance for the intersection determinant and for the near-zero
        /// cross product. It is not scaled by the lengths of the normals.
        /// </summary>
        private const double Epsilon = 1e-14;

        private readonly double a;
        private readonly double b;
        private readonly double c;
        private readonly double d;

        public Plane3D(double a, double b, double c, double d)
        {
            // Only an all-zero normal is rejected. A default Plane3D skips this constructor and
            // has all four coefficients zero.
            if (a == 0 && b == 0 && c == 0)
            {
                throw new ArgumentException("Plane coefficients must not all equal 0");
            }

            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        public double A
        {
            get { return this.a; }
        }

        public double B
        {
            get { return this.b; }
        }

        public double C
        {
            get { return this.c; }
        }

        public double D
        {
            get { return this.d; }
        }

        public Vector3D Normal
        {
            get { return new Vector3D(A, B, C); }
        }

        /// <summary>
        /// Creates a plane from a coplanar point and a normal.
        /// </summary>
        /// <param name="point">The coplanar point.</param>
        /// <param name="normal">The orientation of the plane.</param>
        /// <returns>The plane defined by the given point and normal.</returns>
        public static Plane3D FromPointNormal(Vector3D point, Vector3D normal)
        {
            // d becomes the projection of the point onto the unit normal, so the point satisfies
            // normal·x = d.
            normal.Normalize();
            return new Plane3D(normal.X, normal.Y, normal.Z, Vector3D.Dot(ref normal, ref point));
        }

        public static Plane3D FromPoints(Vector3D point1, Vector3D point2, Vector3D point3, bool clockwise = true)
        {
            var edge1 = Vector3D.Subtract(ref point3, ref point2);
            var edge2 = Vector3D.Subtract(ref point2, ref point1);
            // The normal is (p3 − p2) × (p2 − p1). Passing clockwise as false flips it, and d is
            // taken from point1.
            var normal = Vector3D.Cross(ref edge1, ref edge2);

            if (!clockwise)
            {
                normal *= -1.0;
            }

            normal.Normalize();
            return new Plane3D(normal.X, normal.Y, normal.Z, Vector3D.Dot(ref normal, ref point1));
        }

        public static bool TryFromPoints(IEnumerable<Vector3D> points, out Plane3D plane)
        {
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }

            // Find the centroid of the points.
            Vector3D c = new Vector3D();
            int numPoints = 0;
            var centeredPoints = new List<Vector3D>();

            foreach (var point in points)
            {
                centeredPoints.Add(point);
                c += point;
                numPoints++;
            }

            if (numPoints < 3)
            {
                // On failure the out value is the all-zero default plane. Rely only on the return
                // value.
                plane = new Plane3D();
                return false;
            }

            c /= numPoints;

            // Shift the points so they are centered on the origin.
            for (int i = 0; i < centeredPoints.Count; ++i)
            {
                centeredPoints[i] -= c;
            }

            // Create the matrix of the least-squares plane fit.
            double xx = 0, yy = 0, xy = 0;
            double xz = 0, yz = 0;
            double sum_x = 0, sum_y = 0, sum_z = 0;

            foreach (var p in centeredPoints)
            {
                xx += p.X * p.X;
                yy += p.Y * p.Y;
                xy += p.X * p.Y;
                xz += p.X * p.Z;
                yz += p.Y * p.Z;
                sum_x += p.X;
                sum_y += p.Y;
                sum_z += p.Z;
            }

            // These are the normal equations for the least-squares fit of A·x + B·y + z = D over
            // the centered points, with C fixed at 1 and unknowns (A, B, D). The fourth row and
            // column pad the 3×3 system to fit the 4×4 type.
            var n = new Matrix4x42(
                xx, xy, -sum_x, 0,
                xy, yy, -sum_y, 0,
                -sum_x, -sum_y, numPoints, 0,
                0, 0, 0, 1);

            // Invert matrix.
            var inverted = Matrix4x42.Invert(n);

            // A zero inverse marks a singular system. This happens when the points' x-y
            // projections are collinear, for example when the points lie on a plane that contains
            // the z direction.
            if (inverted == Matrix4x42.Zero)
            {
                plane = new Plane3D();
                return false;
            }

            // Find the unknowns: A, B, C, and D with the following equation:
            // Ax + By + Cz + D = 0
            var abcd = new Vector3D(-xz, -yz, sum_z) * inverted;

            // Create the normalized, shifted normal by using its length.
            // The normalized normal points away from the origin, so
            // translating the normal back to the centroid is needed.
            // It should be normalized to make the plane more useful.
            var v = new Vector3D(abcd.X, abcd.Y, 1);
            // Dividing by |(A, B, 1)| makes the normal unit length; for example, A = B = 0 gives
            // length 1 and normal (0, 0, 1). The fitted offset is relative to the centroid, so
            // adding normal·centroid restores the original coordinates.
            var length = v.Length();
            var a = abcd.X / length;
            var b = abcd.Y / length;
            var cTerm = 1 / length;
            var ncBase = abcd.Z / length;

            // Both the normal and centroid points must be used to calculate D.
            plane = new Plane3D(a, b, cTerm, ncBase + (a * c.X) + (b * c.Y) + (cTerm * c.Z));
            return true;
        }

        public static double EstimatePlaneD(IEnumerable<Vector3D> points, Vector3D normal)
        {
            if (points == null)
            {
                throw new ArgumentNullException("points");
            }

            double estimatedD = 0;
            int numberOfPoints = 0;

            foreach (var p in points)
            {
                // Averages p·normal over the points. For example, points (0,0,2) and (1,0,4) with
                // normal (0,0,1) give 3. The normal is not normalized, so the result scales with
                // its length.
                estimatedD += Vector3D.Dot(p, normal);
                numberOfPoints++;
            }

            if (numberOfPoints == 0)
            {
                throw new ArgumentException("Argument cannot be empty", "points");
            }

            estimatedD /= numberOfPoints;
            return estimatedD;
        }

        public static bool TryGetIntersection(Plane3D plane1, Plane3D plane2, Plane3D plane3, out Vector3D point)
        {
            var n1 = plane1.Normal;
            var n2 = plane2.Normal;
            var n3 = plane3.Normal;

            // The scalar triple product is near zero when the three normals are nearly coplanar.
            // In that case the planes have no single common point.
            double det = Vector3D.Dot(Vector3D.Cross(ref n1, ref n2), n3);

            if (Math.Abs(det) < Epsilon)
            {
                point = Vector3D.Zero;
                return false;
            }

            // Solves n_i·x = d_i using cross products. For the planes x = 1, y = 2 and z = 3 with
            // unit axis normals, det is 1 and the point is (1, 2, 3).
            var ijk = plane1.D * Vector3D.Cross(ref n2, ref n3) +
                    plane2.D * Vector3D.Cross(ref n3, ref n1) +
                    plane3.D * Vector3D.Cross(ref n1, ref n2);

            point = Vector3D.Multiply(ijk, 1.0 / det);
            return true;
        }

        public static bool TryGetIntersection(Plane3D plane1, Plane3D plane2, out Ray3D line)
        {
            var n1 = plane1.Normal;
            var n2 = plane2.Normal;
            var n3 = Vector3D.Cross(ref n1, ref n2);

            // Parallel or coincident planes give a near-zero cross product, so there is no unique
            // line.
            if (n3.NearlyEquals(Vector3D.Zero, Epsilon))
            {
                line = Ray3D.Empty;
                return false;
            }

            Vector3D point;
            // The helper plane passes through the origin perpendicular to the line, so the point
            // found is the point on the line closest to the origin. The line direction is the
            // unnormalized cross product.
            TryGetIntersection(Plane3D.FromPointNormal(Vector3D.Zero, n3), plane1, plane2, out point);
            line = new Ray3D(point, n3);
            return true;
        }

        public static bool operator ==(Plane3D left, Plane3D right)
        {
            // The comparison is exact, so a scaled copy of the same plane, such as one with all
            // coefficients doubled, compares unequal.
            return left.A == right.A && left.B == right.B && left.C == right.C && left.D == right.D;
        }

        public static bool operator !=(Plane3D left, Plane3D right)
        {
            return !(left == right);
        }

        public bool Equals(Plane3D other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            if (obj is Plane3D)
            {
                return Equals((Plane3D)obj);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return this.A.GetHashCode() ^ this.B.GetHashCode() ^ this.C.GetHashCode() ^ this.D.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{{A={0},B={1},C={2},D={3}}}", A, B, C, D);
        }

        public double DistanceTo(Vector3D vector)
        {
            return GeometryHelpers.PlaneSignedDistance(this, vector);
        }

        public Vector3D Project(Vector3D vector)
        {
            return GeometryHelpers.ProjectPointOntoPlane(this, vector);
        }
    }
}
