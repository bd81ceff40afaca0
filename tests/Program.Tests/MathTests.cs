using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Geospatial.VectorMath;
using Xunit;

public class MathTests
{
    private static Vector3D V(double x, double y, double z) => new Vector3D(x, y, z);

    private static Vector2D P(double x, double y) => new Vector2D(x, y);

    private static void Near(Vector3D expected, Vector3D actual, double eps = 1e-9)
        => Assert.True(expected.NearlyEquals(actual, eps), $"expected {expected}, got {actual}");

    private static Tuple<VectorSlice, VectorSlice> Pair(double x, double y, double u, double v)
        => Tuple.Create(new VectorSlice(x, y), new VectorSlice(u, v));

    // ---- Dense matrices (ajm.cs) and the 4x4 double matrix ----

    [Fact]
    public void MatrixInverseTimesMatrixIsIdentity()
    {
        var m = new Matrix(3, 3, 0, 7, 2, 3, 6, 1, 2, 5, 3);
        Matrix product = m * m.Inverse();
        for (int r = 0; r < 3; r++)
            for (int c = 0; c < 3; c++)
                Assert.Equal(r == c ? 1.0 : 0.0, product.GetValue(r, c), 9);
        // The elimination swaps rows here, and each swap turns the sign.
        Assert.Equal(-43, m.Determinant, 9);

        var m4 = new Matrix4x42(2, 0, 0, 0, 1, 3, 0, 0, 0, 1, 4, 1, 5, 6, 7, 1);
        Matrix4x42 i4 = m4 * Matrix4x42.Invert(m4);
        Near(V(1, 2, 3), V(1, 2, 3) * i4);
        Assert.Equal(1.0, i4.M44, 9);
    }

    [Fact]
    public void EigenDecompositionGivesEigenpairsInColumns()
    {
        var m = new Matrix(3, 3, 2, 1, 0, 1, 2, 0, 0, 0, 5);
        m.Eigen(out VectorSlice values, out Matrix vectors);
        for (int i = 0; i < 3; i++)
        {
            VectorSlice column = vectors.GetColumn(i);
            VectorSlice mv = m * column;
            for (int k = 0; k < 3; k++)
                Assert.Equal(values[i] * column[k], mv[k], 9);
        }

        Assert.Equal(new[] { 1.0, 3.0, 5.0 }, Enumerable.Range(0, 3).Select(i => Math.Round(values[i], 9)).OrderBy(x => x));
    }

    [Fact]
    public void FitAffineTransformRecoversScaleAndShift()
    {
        var pairs = new[] { Pair(0, 0, 1, 2), Pair(1, 0, 3, 2), Pair(0, 1, 1, 5), Pair(1, 1, 3, 5) };
        Matrix t = Matrix.FitAffineTransform(pairs);
        Assert.Equal(2, t.GetValue(0, 0), 9);
        Assert.Equal(0, t.GetValue(0, 1), 9);
        Assert.Equal(1, t.GetValue(0, 2), 9);
        Assert.Equal(3, t.GetValue(1, 1), 9);
        Assert.Equal(2, t.GetValue(1, 2), 9);
    }

    [Fact]
    public void FitPerspectiveTransformMapsTheFourPoints()
    {
        // x' = x / (1 + x/2), y' = y / (1 + x/2)
        var pairs = new[] { Pair(0, 0, 0, 0), Pair(1, 0, 2.0 / 3, 0), Pair(0, 1, 0, 1), Pair(1, 1, 2.0 / 3, 2.0 / 3) };
        Matrix h = Matrix.FitPerspectiveTransform(pairs);
        foreach (var pair in pairs)
        {
            VectorSlice q = h * new VectorSlice(pair.Item1[0], pair.Item1[1], 1.0);
            Assert.Equal(pair.Item2[0], q[0] / q[2], 6);
            Assert.Equal(pair.Item2[1], q[1] / q[2], 6);
        }
    }

    [Fact]
    public void SparseLeastSquaresSolvesAllOrASubsetOfColumns()
    {
        SparseSolver.SparseEntry E(int column, double value)
        {
            var e = new SparseSolver.SparseEntry();
            e.SetColumnIndex(column);
            e.SetValue(value);
            return e;
        }

        // x + y = 3, x - y = -1, 2x = 2 (overdetermined, consistent: x = 1, y = 2)
        var rows = new[] { new[] { E(0, 1), E(1, 1) }, new[] { E(0, 1), E(1, -1) }, new[] { E(0, 2) } };
        var rhs = new[] { 3.0, -1.0, 2.0 };
        var x = new double[2];
        SparseSolver.SolveLeastSquares(rows, x, rhs, 100, 1e-20);
        Assert.Equal(1, x[0], 9);
        Assert.Equal(2, x[1], 9);

        // y held at 4: x alone is fitted to x = -1, x = 3, 2x = 2, giving x = 1
        var y = new[] { 0.0, 4.0 };
        SparseSolver.SolveLeastSquaresSubset(rows, y, rhs, new[] { 0 }, 100, 1e-20);
        Assert.Equal(1.0, y[0], 9);
        Assert.Equal(4.0, y[1]);
    }

    [Fact]
    public void ConjugateGradientMinimizesAQuadraticBowl()
    {
        // f = (x - 1)^2 + 10 (y + 2)^2
        var p = new VectorSlice(5.0, 5.0);
        SparseSolver.MinimizeConjugateGradient(
            v => (v[0] - 1) * (v[0] - 1) + 10 * (v[1] + 2) * (v[1] + 2),
            (v, g) => { g[0] = 2 * (v[0] - 1); g[1] = 20 * (v[1] + 2); },
            p, 1e-12);
        Assert.Equal(1, p[0], 4);
        Assert.Equal(-2, p[1], 4);
    }

    [Fact]
    public void LinesIntersectInTheLeastSquaresPoint()
    {
        var lines = new[] { new Line3D(V(0, 2, 3), V(1, 0, 0)), new Line3D(V(1, 0, 3), V(0, 1, 0)), new Line3D(V(2, 3, 4), V(1, 1, 1)) };
        Assert.True(Line3D.TryIntersect(lines, out Vector3D point));
        Near(V(1, 2, 3), point);
        Assert.Equal(1, lines[0].Distance(V(1, 2, 4)), 12);
    }

    // ---- Vectors and quaternions ----

    [Fact]
    public void VectorsParseMeasureAndProject()
    {
        Vector2D v = Vector2D.Parse("3, 4");
        Assert.Equal(5, v.Length(), 12);
        Assert.Equal(Math.PI / 2, Vector2D.AngleBetween(P(1, 0), P(0, 1)), 12);
        Assert.Equal(-Math.PI / 2, Vector2D.AngleBetween(P(0, 1), P(1, 0)), 12);
        Assert.Equal(1, Vector2D.DistanceToSegment(P(0, 0), P(2, 0), P(1, 1), out double t), 12);
        Assert.Equal(0.5, t, 12);

        Near(V(0, 0, 1), Vector3D.Cross(V(1, 0, 0), V(0, 1, 0)));
        Near(V(11, 22, 33), V(1, 2, 3) * Matrix4x42.CreateTranslation(V(10, 20, 30)));
    }

    [Fact]
    public void QuaternionRotatesConvertsAndSlerps()
    {
        Quaternion quarter = Quaternion.FromAxisAngle(V(0, 0, 2), Math.PI / 2);
        Near(V(0, 1, 0), Quaternion.Rotate(V(1, 0, 0), quarter));
        Near(V(0, 1, 0), Quaternion.Rotate(V(1, 0, 0), Quaternion.FromVectorPair(V(3, 0, 0), V(0, 2, 0))));

        // Row-vector rotation matrix by +90 degrees about Z: x -> y.
        Quaternion fromMatrix = Quaternion.FromMatrix(new Matrix4x42(0, 1, 0, 0, -1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1));
        Near(V(0, 1, 0), Quaternion.Rotate(V(1, 0, 0), fromMatrix));
        // A half turn about X (trace -1) still converts.
        Near(V(0, -1, 0), Quaternion.Rotate(V(0, 1, 0), Quaternion.FromMatrix(new Matrix4x42(1, 0, 0, 0, 0, -1, 0, 0, 0, 0, -1, 0, 0, 0, 0, 1))));

        double h = Math.Sqrt(0.5);
        Near(V(h, h, 0), Quaternion.Rotate(V(1, 0, 0), Quaternion.Slerp(Quaternion.Identity, quarter, 0.5)));
        // The opposite sign of the same rotation still takes the short way.
        Near(V(h, h, 0), Quaternion.Rotate(V(1, 0, 0), Quaternion.Slerp(Quaternion.Identity, quarter * -1.0, 0.5)));

        // Not of unit length: q times its inverse is still the identity.
        Quaternion one = new Quaternion(1, 2, 3, 4) * new Quaternion(1, 2, 3, 4).Inverse();
        Assert.Equal(1, one.W, 9);
        Assert.Equal(1, one.Length(), 9);
    }

    // ---- Planes ----

    [Fact]
    public void PlaneFitPassesThroughPointsOnAPlane()
    {
        // z = x/2 + 2
        var points = new[] { V(0, 0, 2), V(1, 0, 2.5), V(0, 1, 2), V(1, 1, 2.5), V(2, 3, 3) };
        Assert.True(Plane3D.TryFromPoints(points, out Plane3D plane));
        foreach (var p in points)
            Assert.Equal(0, plane.DistanceTo(p), 9);
        Assert.Equal(1 / Math.Sqrt(1.25), plane.DistanceTo(V(0, 0, 3)), 9);
        Near(V(0, 0, 2), plane.Project(V(0, 0, 2)));

        Assert.True(Plane2.TryFit(points.Select(p => new Vector3F(p)), out Plane2 plane2));
        Assert.Equal(0, plane2.DistanceTo(new Vector3F(2, 3, 3)), 4);
    }

    [Fact]
    public void PlanesIntersectInAPointAndALine()
    {
        Plane3D px = Plane3D.FromPointNormal(V(1, 0, 0), V(2, 0, 0));
        Plane3D py = Plane3D.FromPoints(V(0, 2, 0), V(0, 2, 1), V(1, 2, 0));
        Plane3D pz = new Plane3D(0, 0, 1, 3);
        Assert.True(Plane3D.TryGetIntersection(px, py, pz, out Vector3D point));
        Near(V(1, 2, 3), point);

        Assert.True(Plane3D.TryGetIntersection(px, py, out Ray3D line));
        Near(V(1, 2, 0), line.Origin);
        Assert.Equal(1, Math.Abs(line.Direction.Z), 12);

        var fx = new Plane2(1, 0, 0, 1);
        var fy = new Plane2(0, 1, 0, 2);
        Assert.True(Plane2.TryIntersectPlanes(fx, fy, new Plane2(0, 0, 1, 3), out Vector3F fp));
        Assert.True(fp.WithinTolerance(new Vector3F(1, 2, 3), 1e-6f));
        Assert.False(Plane2.TryIntersectLine(fx, new Plane2(2, 0, 0, 5), out _));
        // Parallel but for float rounding: no line.
        Assert.False(Plane2.TryIntersectLine(fx, new Plane2(1, 1e-7f, 0, 5), out _));
    }

    // ---- Boxes ----

    [Fact]
    public void BoxBuildersGrowInflateAndTest()
    {
        var builder = new BoundingBoxBuilder3D(new[] { V(1, 2, 3), V(-1, 0, 9) });
        builder.Inflate(1);
        BoundingBox3D box = builder.ToBox();
        Assert.Equal(V(-2, -1, 2), box.Min);
        Assert.Equal(V(2, 3, 10), box.Max);
        Assert.Equal(Axis.Z, box.GetLongestAxis());
        Assert.True(box.Intersects(new BoundingBox3D(V(1, 1, 1), V(5, 5, 5))));
        Assert.False(box.ContainsPoint(V(0, 0, 11)));

        var b2 = new BoundingBoxBuilder(new[] { P(0, 0), P(4, 1) });
        b2.ExpandToIncludeBox(new BoundingBox2D(-1, -1, 0, 0));
        BoundingBox2D flat = b2.ToBox();
        Assert.Equal(new BoundingBox2D(-1, -1, 4, 1), flat);
        Assert.True(flat.Union(new BoundingBox2D(5, 5, 6, 6)).ContainsBox(flat));

        var bf = new BoundingBoxBuilderF(new[] { new Vector2F(1, 1), new Vector2F(3, 2) });
        Assert.Equal(2f, bf.ToBox().Width);
    }

    [Fact]
    public void FloatBoxMeasuresDistanceFromItsCenter()
    {
        var builder = new BoundsBuilder(new[] { new Vector3F(-1, -1, -1), new Vector3F(1, 1, 1) });
        BoundingBox box = builder.ToBox();
        var p = new Vector3F(3, 4, 0);
        Assert.Equal(5f, box.DistanceTo(p), 4);
        Assert.Equal(25f, box.DistanceSquaredTo(p), 4);
        Assert.Equal(24f, box.SurfaceArea());
    }

    [Fact]
    public void OrientedBoxContainsMeasuresAndIsHitByRays()
    {
        double h = Math.Sqrt(0.5);
        Vector3D ax = V(h, h, 0), ay = V(-h, h, 0), az = V(0, 0, 1);
        var box = new OrientedBox(V(0, 0, 0), V(2, 4, 6), ax, ay, az);
        Assert.True(box.Contains(ay * 1.9));
        Assert.False(box.Contains(ax * 1.1));
        Assert.Equal(3, box.DistanceTo(ax * 4), 9);
        Assert.Equal(9, box.ClosestPointSquaredDistance(ax * 4, out Vector3D nearest), 9);
        Near(ax, nearest);

        Assert.True(box.TryIntersect(new Ray3D(ax * -10, ax), out double distance));
        Assert.Equal(9, distance, 9);
        Assert.False(box.Intersects(new Ray3D(ax * -10 + az * 4, ax)));
    }

    [Fact]
    public void OrientedBoxFitFindsPrincipalAxes()
    {
        double h = Math.Sqrt(0.5);
        Vector3D along = V(h, h, 0), across = V(-h, h, 0), up = V(0, 0, 1);
        var points = new[] { along * 10, along * -10, across * 2, across * -2, up * 0.5, up * -0.5 }
            .Select(p => p + V(5, 6, 7)).ToList();
        var fit = new OrientedBoxFit(points);
        Near(V(5, 6, 7), fit.GetCentroid());
        // Inertia tensor: the least inertia is about the longest spread.
        Assert.Equal(1, Math.Abs(fit.GetSmallestAxis().Dot(along)), 9);
        Assert.Equal(1, Math.Abs(fit.GetMiddleAxis().Dot(across)), 9);
        Assert.Equal(1, Math.Abs(fit.GetLargestAxis().Dot(up)), 9);
        Assert.True(fit.GetSmallestEigenValue() < fit.GetMiddleEigenValue());
    }

    // ---- Geometry helpers ----

    [Fact]
    public void RayHitsTriangleInsideAndMissesOutside()
    {
        Vector3D a = V(0, 0, 0), b = V(1, 0, 0), c = V(0, 1, 0);
        Assert.True(GeometryHelpers.RayIntersectsTriangle(new Ray3D(V(0.2, 0.2, 5), V(0, 0, -1)), a, b, c, out Vector3D hit));
        Near(V(0.2, 0.2, 0), hit);
        Assert.False(GeometryHelpers.RayIntersectsTriangle(new Ray3D(V(2, 2, 5), V(0, 0, -1)), a, b, c, out _));
        Assert.False(GeometryHelpers.RayIntersectsTriangle(new Ray3D(V(0.2, 0.2, 5), V(0, 0, 1)), a, b, c, out _));
    }

    [Fact]
    public void TriangleBoxSeparatingAxisTest()
    {
        var box = new BoundingBox3D(V(0, 0, 0), V(1, 1, 1));
        // A large triangle slicing through the box at z = 0.5.
        Assert.True(GeometryHelpers.TriangleIntersectsBox(box, V(-5, -5, 0.5), V(5, -5, 0.5), V(0, 5, 0.5)));
        // A tilted triangle whose bounds overlap the box but whose plane x + y + z = 3.3 passes beyond its corner.
        Assert.False(GeometryHelpers.TriangleIntersectsBox(box, V(2.3, 0.5, 0.5), V(0.5, 2.3, 0.5), V(0.5, 0.5, 2.3)));
        Assert.False(GeometryHelpers.TriangleIntersectsBox(box, V(2, 2, 2), V(3, 2, 2), V(2, 3, 2)));
    }

    [Fact]
    public void EarClippingTriangulatesAConcaveClockwiseRing()
    {
        // L shape, clockwise, area 3.
        var ring = new List<Vector2D> { P(0, 0), P(0, 2), P(1, 2), P(1, 1), P(2, 1), P(2, 0) };
        var original = ring.ToList();
        Assert.True(GeometryHelpers.IsClockwise(ring));
        List<int> indices = GeometryHelpers.Triangulate(ring);
        Assert.Equal(12, indices.Count);
        double area = 0;
        for (int i = 0; i < indices.Count; i += 3)
            area += Math.Abs(GeometryHelpers.TriangleArea(original[indices[i]], original[indices[i + 1]], original[indices[i + 2]]));
        Assert.Equal(3, area, 12);
        Assert.Equal(original, ring);
        Assert.Null(GeometryHelpers.Triangulate(new List<Vector2D> { P(0, 0), P(1, 1) }));
    }

    // ---- Swept sphere ----

    private sealed class Floor : ISweptSphereIntersector, IHitSource
    {
        public readonly Plane3D Plane = Plane3D.FromPointNormal(Vector3D.Zero, Vector3D.UnitZ);

        bool ISweptSphereIntersector.IntersectSweptSphere(SweptSphere sphere, HitList hits)
        {
            if (!sphere.TryIntersectPlane(Plane, out double t))
                return false;
            Vector3D center = sphere.Sphere().GetCenter() + t * sphere.Sweep();
            hits.AddSweepHit(center - Plane.Normal * sphere.Sphere().GetRadius(), t, center, Plane, 0, RayBoxHit.Intersects, this);
            return true;
        }
    }

    [Fact]
    public void SweptSphereStopsOnTheFloorAndSlidesAlongIt()
    {
        var sphere = new SweptSphere(V(0, 0, 3), 1, V(4, 0, -4));
        Vector3D position = V(0, 0, 3), destination = V(4, 0, -1);
        var results = new Collection<SweepResult>();
        Assert.True(sphere.ResolveCollision(new Floor(), ref position, ref destination, results));
        Near(V(2, 0, 1.0001), position);
        Near(V(4, 0, 1.0001), destination);
        Assert.Single(results);

        var miss = new SweptSphere(V(0, 0, 3), 1, V(4, 0, 0));
        Assert.False(miss.ResolveCollision(new Floor(), ref position, ref destination, null));
        Near(V(4, 0, 3), destination);
    }

    [Fact]
    public void SweptSphereHitsTrianglesAndBoxes()
    {
        // Clockwise seen from +Z, so the face normal points up at the sphere.
        Vector3D a = V(0, 0, 0), b = V(0, 1, 0), c = V(1, 0, 0);
        Assert.True(new SweptSphere(V(0.2, 0.2, 5), 2, V(0, 0, -10)).TryIntersectTriangle(a, b, c, out double t));
        Assert.Equal(0.3, t, 9);
        // Falling beside the face, the sphere still clips the vertex at the origin.
        Assert.True(new SweptSphere(V(-0.5, -0.5, 3), 1, V(0, 0, -10)).TryIntersectTriangle(a, b, c, out t));
        Assert.Equal((60 - Math.Sqrt(200)) / 200, t, 9);

        var box = new BoundingBox3D(V(0, 0, 0), V(1, 1, 1));
        Assert.True(new SweptSphere(V(-5, 0.5, 0.5), 1, V(10, 0, 0)).IntersectsBox(box));
        Assert.False(new SweptSphere(V(-5, 0.5, 0.5), 1, V(2, 0, 0)).IntersectsBox(box));
    }

    // ---- Label placement ----

    [Fact]
    public void LabelPlacementFitsARectangleInsideThePolygon()
    {
        var square = new List<Vector2D> { P(0, 0), P(10, 0), P(10, 10), P(0, 10) };
        Assert.True(OrientedRectangle.TryFit(square, 2f, out OrientedRectangle rect));
        rect.GetCorners(out Vector2D c1, out Vector2D c2, out Vector2D c3, out Vector2D c4);
        foreach (var corner in new[] { c1, c2, c3, c4 })
        {
            Assert.InRange(corner.X, -1e-9, 10 + 1e-9);
            Assert.InRange(corner.Y, -1e-9, 10 + 1e-9);
        }
        Assert.True(rect.GetSize().X > 1 && rect.GetSize().Y > 1);

        // A concave ring whose best rectangle at one angle is a single grid cell wide, so empty, still gets a later angle's.
        var ring = new List<Vector2D> { P(6, 3), P(10, 9), P(19, 5), P(11, 10), P(17, 18) };
        Assert.True(OrientedRectangle.TryFit(ring, 9.25f, out rect));
        Assert.True(rect.GetSize().X > 0 && rect.GetSize().Y > 0);

        Assert.True(BoundingBox2D.TryCreate(square, 1f, out BoundingBox2D box));
        Assert.True(new BoundingBox2D(0, 0, 10, 10).ContainsBox(box));
    }

    // ---- Small utilities ----

    [Fact]
    public void ArrayPoolRoundsUpToBucketsAndReusesReturnedArrays()
    {
        var pool = new ArrayPool<double>(1 << 20);
        double[] first = pool.RentArray(20000, false);
        Assert.Equal(190664 / 8, first.Length);
        pool.Return(first);
        Assert.Equal(1, pool.PooledCount());
        using (RentedArray<double> rented = pool.Rent(15000, false))
        {
            Assert.Same(first, rented.Buffer());
            Assert.Equal(0, pool.PooledCount());
        }

        Assert.Equal(1, pool.PooledCount());
        Assert.Equal(7, pool.RentArray(7, true).Length);

        // The limit counts bytes: five more 240 KB arrays overflow the 1 MB pool.
        for (int i = 0; i < 5; i++)
            pool.Return(new double[30000]);
        Assert.True(pool.PooledCount() < 6);
    }

    [Fact]
    public void PiecewiseSeriesParsesAndPrints()
    {
        var series = new PiecewiseSeries("0|1|2.5|0|10");
        Assert.Equal("0|1|2.5|0|10", series.ToString());
        Assert.Equal(series, new PiecewiseSeries(series.ToString()));
        Assert.Contains(new PiecewiseSeries("0|1|2.5|0|10"), new HashSet<PiecewiseSeries> { series });
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal("0|1|2.5|0|10", series.ToString());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.NotEqual(series, new PiecewiseSeries("0|1|2.5|1|10"));
        Assert.Throws<ArgumentException>(() => new PiecewiseSeries("0|1"));
    }

    [Fact]
    public void StringDecoderReadsTaggedBase64Text()
    {
        byte[] encoded = new byte[] { 1 }.Concat(Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes("Grüße, map")))).ToArray();
        Assert.Equal("Grüße, map", StringDecoder.Decode(encoded));
    }

    // ---- Faults: rules, branches, error paths ----

    [Fact]
    public void SingularMatricesAreReportedNotInverted()
    {
        var singular = new Matrix(2, 2, 1, 2, 2, 4);
        Assert.Null(singular.InverseChecked(false));
        Assert.Throws<ArgumentException>(() => singular.Inverse());
        Assert.Equal(0, singular.Determinant);

        var flat = new Matrix4x42(1, 2, 3, 4, 2, 4, 6, 8, 0, 0, 1, 0, 0, 0, 0, 1);
        Assert.Equal(Matrix4x42.Zero, Matrix4x42.Invert(flat));

        // Points on a vertical plane cannot be fitted as z = f(x, y).
        Assert.False(Plane3D.TryFromPoints(new[] { V(0, 0, 0), V(0, 1, 0), V(0, 0, 1), V(0, 1, 1) }, out _));
        Assert.False(Plane3D.TryFromPoints(new[] { V(0, 0, 0), V(1, 1, 1) }, out _));
        // Collinear correspondences leave the affine fit undetermined.
        Assert.Null(Matrix.FitAffineTransform(new[] { Pair(0, 0, 0, 0), Pair(1, 1, 1, 1), Pair(2, 2, 2, 2) }));
        Assert.Throws<ArgumentException>(() => Matrix.FitPerspectiveTransform(new[] { Pair(0, 0, 0, 0), Pair(1, 0, 1, 0) }));
    }

    [Fact]
    public void EmptyBuildersAndDegenerateInputsAreRejected()
    {
        Assert.Throws<InvalidOperationException>(() => new BoundingBoxBuilder3D().ToBox());
        Assert.Throws<InvalidOperationException>(() => new BoundsBuilder().ToBox());
        Assert.False(new SweptSphere(V(0, 0, 3), 1, V(1, 0, 0)).TryIntersectPlane(Plane3D.FromPointNormal(Vector3D.Zero, Vector3D.UnitZ), out _));
        Assert.False(new SweptSphere(V(0, 0, 3), 1, V(0, 0, 10)).TryIntersectPlane(Plane3D.FromPointNormal(Vector3D.Zero, Vector3D.UnitZ), out _));
    }

    [Fact]
    public void HitListFilterAndSourceScope()
    {
        var floor = new Floor();
        var hits = new HitList(source => source != floor, true);
        object key = hits.PushSourceKey("outer");
        Assert.Null(hits.AddHit(V(0, 0, 0), 1, V(0, 0, 1), 0, RayBoxHit.Intersects, floor));
        SweepIntersection kept = hits.AddHit(V(0, 0, 0), 1, V(0, 0, 1), 0, RayBoxHit.Intersects, null);
        Assert.Equal("outer", kept.Context());
        Assert.Throws<NotSupportedException>(() => kept.Plane());
        hits.PopSourceKey(key);
        Assert.Throws<ArgumentNullException>(() => hits.PopSourceKey(key));
    }
}
