using System;
using System.Runtime.CompilerServices;
using Microsoft.Geospatial.VectorMath;

/// <summary>
/// Represents a 2D vector (2 component vector made up of X and Y).
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "I think the performance benefits of not overriding Equals is much stronger than the benefit of getting rid of this warning")]
public struct Vector2D : IEquatable<Vector2D>
{
    /// <summary>
    /// Gets the Zero  vector (0,0)
    /// </summary>
    [Obsolete("A vector is not empty because it is set to 0,0.  Use Zero.")]
    public static readonly Vector2D Empty = new Vector2D();

    /// <summary>
    /// represents a vector with value 0
    /// </summary>
    public static readonly Vector2D Zero;

    /// <summary>
    /// Gets the Max value vector (double.MaxValue,double.MaxValue)
    /// </summary>
    public static readonly Vector2D MaxValue = new Vector2D(1.7976931348623157E+308, 1.7976931348623157E+308);

    /// <summary>
    /// Gets the Min value vector (double.MinValue,double.MinValue)
    /// </summary>
    public static readonly Vector2D MinValue = new Vector2D(-1.7976931348623157E+308, -1.7976931348623157E+308);

    /// <summary>
    /// The X Component of this Vector
    /// </summary>
    public double X;

    /// <summary>
    /// The Y Component of this Vector
    /// </summary>
    public double Y;

    /// <summary>
    /// Initializes a new instance of the struct.
    /// </summary>
    /// <param name="x">The x component of the Vector2D</param>
    /// <param name="y">The y component of the Vector2D</param>
    public Vector2D(double x, double y)
    {
        X = x;
        Y = y;
    }

    /// <summary>
    /// Only X and Y are taken; the third component is discarded, the reverse of ToVector3D.
    /// </summary>
    public Vector2D(Vector3D x)
    {
        X = x.X;
        Y = x.Y;
    }


    /// <summary>
    /// Converts a string representation of 'X, Y' to a Vector2D
    /// </summary>
    /// <param name="text">String representation of 'X, Y'</param>
    /// <returns>Vector2D equal to X,Y</returns>
    public static Vector2D Parse(string text)
    {
        // Exactly two numbers are read, X first. The end check runs after both reads so a longer
        // list does not pass as a two-element one.
        var stringParser = new CommaListReader(text);
        double x = stringParser.ReadDouble();
        double y = stringParser.ReadDouble();
        stringParser.EnsureAtEnd();
        return new Vector2D(x, y);
    }

    /// <summary>
    /// Converts a string representation of 'X, Y' to a Vector2D.
    /// </summary>
    /// <param name="text">String representation of 'X, Y'</param>
    /// <param name="vertex">Vector2D that was parsed</param>
    /// <returns>True if the string was successfully parsed, false otherwise</returns>
    public static bool TryParse(string text, out Vector2D vertex)
    {
        // The && chain stops at the first failed read, and the end check runs only once both
        // numbers are in, so a one-value or three-value list returns false.
        var stringParser = new CommaListReader(text);
        if (stringParser.TryReadDouble(out var x) &&
            stringParser.TryReadDouble(out var y) &&
            stringParser.IsAtEnd())
        {
            vertex = new Vector2D(x, y);
            return true;
        }
        // On failure vertex is Zero, which cannot be told apart from a parsed "0, 0"; only the
        // return value says whether parsing worked.
        vertex = Zero;
        return false;
    }

    /// <summary>
    /// Converts this vector2d to a vector3d with a z component of 0
    /// </summary>
    /// <returns>The new 3d vector</returns>
    public Vector3D ToVector3D()
    {
        return new Vector3D(X, Y, 0.0);
    }

    /// <summary>
    /// Determines if two vectors are equal.
    /// </summary>
    /// <param name="a">Vector2D</param>
    /// <param name="b">Vector2D</param>
    /// <returns>True if the vectors are equal, false otherwise</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool AreEqual(Vector2D a, Vector2D b)
    {
        // Exact comparison with no tolerance; IsWithin is the approximate form. A NaN component
        // makes the vector unequal to everything, itself included, while 0.0 and -0.0 compare
        // equal.
        return (a.X == b.X && a.Y == b.Y);
    }

    /// <summary>
    /// Adds the specified vector to this Vector2D
    /// </summary>
    /// <param name="mult">The Vector2D to add</param>
    [Obsolete("obsolete because the method name is confusing about the target on which the operation occurs")]
    public void AddInPlace(Vector2D mult)
    {
        X += mult.X;
        Y += mult.Y;
    }

    /// <summary>
    /// Subtracts the specified vector from this Vector2D
    /// </summary>
    /// <param name="mult">The Vector2D to subtract</param>
    [Obsolete("obsolete because the method name is confusing about the target on which the operation occurs")]
    public void SubtractInPlace(Vector2D mult)
    {
        X -= mult.X;
        Y -= mult.Y;
    }

    /// <summary>
    /// Scale this Vector2D by the specified scalar
    /// </summary>
    /// <param name="scalar">The value to scale by</param>
    public void ScaleInPlace(double scalar)
    {
        X *= scalar;
        Y *= scalar;
    }

    /// <summary>
    /// Makes this Vector2D's length 1, but maintains it's heading.
    /// </summary>
    public void NormalizeInPlace()
    {
        double length = Length();
        // A zero vector has no heading, so it is left as (0,0) rather than turned into NaN
        // components by dividing by zero.
        if (length == 0)
        {
            return;
        }

        // The reciprocal is taken once and then multiplied in. For (3,4) the length is 5, the
        // inverse 0.2 and the result (0.6,0.8).
        double lengthInverse = 1.0 / length;

        ScaleInPlace(lengthInverse);
    }

    /// <summary>
    /// Lowers each component separately to other's when other's is smaller. Starting from MaxValue
    /// and applying this to every point gives the per-axis lower bound of the set. A NaN in other
    /// is never copied in, because the comparison is false; Minimum does not behave this way.
    /// </summary>
    public void MinimizeInPlace(Vector2D other)
    {
        if (other.X < X)
        {
            X = other.X;
        }

        if (other.Y < Y)
        {
            Y = other.Y;
        }
    }

    /// <summary>
    /// Mirror of MinimizeInPlace: start from MinValue to accumulate the per-axis upper bound.
    /// </summary>
    public void MaximizeInPlace(Vector2D other)
    {
        if (other.X > X)
        {
            X = other.X;
        }

        if (other.Y > Y)
        {
            Y = other.Y;
        }
    }

    /// <summary>
    /// Returns a normalized vector with length = 1
    /// </summary>
    /// <param name="vector">Input vector</param>
    /// <returns>Normalized version of input vector</returns>
    public static Vector2D Normalize(Vector2D vector)
    {
        double length = vector.Length();
        // A zero vector is returned as is, so the result is not always of length 1.
        if (length == 0)
        {
            return vector;
        }

        double lengthInverse = 1.0 / length;

        return new Vector2D(
            vector.X * lengthInverse,
            vector.Y * lengthInverse);
    }

    /// <summary>
    /// returns the distance between two vectors
    /// </summary>
    /// <param name="a">the first vector</param>
    /// <param name="b">the second vector</param>
    /// <returns>the distance between them</returns>
    public static double Distance(Vector2D a, Vector2D b)
    {
        // When only comparing distances, DistanceSquared gives the same ranking, because the
        // square root keeps the order.
        return Math.Sqrt(DistanceSquared(a, b));
    }

    /// <summary>
    /// returns the squared distance between two vectors
    /// </summary>
    /// <param name="a">the first vector</param>
    /// <param name="b">the second vector</param>
    /// <returns>the distance squared</returns>
    public static double DistanceSquared(Vector2D a, Vector2D b)
    {
        double dx = a.X - b.X;
        double dy = a.Y - b.Y;
        return dx * dx + dy * dy;
    }

    /// <summary>
    /// Gets the distance from c to the segment A-B and the corresponding
    /// position t along the vector B-A
    /// </summary>
    /// <param name="a">the first vector</param>
    /// <param name="b">the second vector</param>
    /// <param name="c">the point</param>
    /// <param name="t">the position t along the segment the segment</param>
    /// <returns>the distance</returns>
    /// <remarks>Based on the algorithm found at...
    /// http://www.codeproject.com/KB/graphics/KDTree2.aspx
    /// </remarks>
    public static double DistanceToSegment(Vector2D a, Vector2D b, Vector2D c, out double t)
    {
        // t is 0 at a and 1 at b, with values in between for an interior nearest point; see
        // DistanceToSegmentSquared.
        return Math.Sqrt(DistanceToSegmentSquared(a, b, c, out t));
    }

    /// <summary>
    /// Gets the squared distance from c to the segment A-B and the corresponding
    /// position t along the vector B-A
    /// </summary>
    /// <param name="a">the first vector</param>
    /// <param name="b">the second vector</param>
    /// <param name="c">the point</param>
    /// <param name="t">the position t along the segment the segment</param>
    /// <returns>the distance squared</returns>
    /// <remarks>Based on the algorithm found at...
    /// http://www.codeproject.com/KB/graphics/KDTree2.aspx
    /// </remarks>
    public static double DistanceToSegmentSquared(Vector2D a, Vector2D b, Vector2D c, out double t)
    {
        // special case A = B
        if (a == b)
        {
            // A zero-length segment would make the projection below divide by zero. Its only point
            // is a, so t is 0.
            t = 0.0;
            return DistanceSquared(a, c);
        }

        var vAB = b - a;
        var vAC = c - a;
        double vAB_len = vAB.Length();
        // vAB_proj is the signed length of AC projected onto the segment direction, measured from
        // a. Example: a=(0,0), b=(4,0), c=(2,3) gives vAB_len 4 and vAB_proj 8/4 = 2.
        double vAB_proj = vAC.DotProduct(vAB) / vAB_len;
        // A projection at or before a means a is the nearest point of the segment.
        if (vAB_proj <= 0.0)
        {
            t = 0.0;
            return DistanceSquared(a, c);
        }

        // A projection at or past b means b is the nearest point.
        if (vAB_proj >= vAB_len)
        {
            t = 1.0;
            return DistanceSquared(b, c);
        }

        // Interior case: t = 2/4 = 0.5 in the example. The squared distance is |AC|² minus the
        // projection squared, 13 - 4 = 9, so the distance is 3.
        t = vAB_proj / vAB_len;
        return vAC.LengthSquared() - vAB_proj * vAB_proj;
    }

    /// <summary>
    /// Gets the length of the Vector2D
    /// </summary>
    /// <returns>double</returns>
    public double Length()
    {
        // The squares overflow to infinity once a component exceeds about 1.3e154 in magnitude.
        // The length of MaxValue is therefore infinity, although both components are finite.
        return Math.Sqrt((X * X) + (Y * Y));
    }

    /// <summary>
    /// Gets the length of a vector
    /// </summary>
    /// <param name="a">The vector</param>
    /// <returns>the length</returns>
    public static double GetLength(Vector2D a)
    {
        return a.Length();
    }

    /// <summary>
    /// Gets the squared length of the vector (faster than Length because it skips the sqrt)
    /// </summary>
    /// <returns>Squared Length</returns>
    public double LengthSquared()
    {
        return (X * X) + (Y * Y);
    }

    /// <summary>
    /// Gets the squared length of the vector (faster than Length because it skips the sqrt)
    /// </summary>
    /// <param name="a">The vector</param>
    /// <returns>squared length</returns>
    public static double GetLengthSquared(Vector2D a)
    {
        return a.LengthSquared();
    }

    /// <summary>
    /// Adds two Vector2Ds and returns a Vector2D result
    /// </summary>
    /// <param name="a">First Vector2D to add</param>
    /// <param name="b">Second Vector2D to add</param>
    /// <returns>Vector2D that is the sum of Vector2Ds</returns>
    public static Vector2D operator +(Vector2D a, Vector2D b)
    {
        return new Vector2D(a.X + b.X, a.Y + b.Y);
    }

    /// <summary>
    /// Adds two Vector2Ds and returns a Vector2D result
    /// </summary>
    /// <param name="a">First Vector2D to add</param>
    /// <param name="b">Second Vector2D to add</param>
    /// <returns>Vector2D that is the sum of Vector2Ds</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2D AddVectors(Vector2D a, Vector2D b)
    {
        return new Vector2D(a.X + b.X, a.Y + b.Y);
    }

    /// <summary>
    /// Increases a vector by n amount in all directions
    /// </summary>
    /// <param name="a">Vector2D to be increased</param>
    /// <param name="n">Amount to increase the vector by</param>
    /// <returns>A vector where each component has been increased by n</returns>
    public static Vector2D operator +(Vector2D a, double n)
    {
        // Adds n to each component, not to the length: (1,2) + 3 is (4,5).
        return new Vector2D(a.X + n, a.Y + n);
    }

    /// <summary>
    /// Subtracts two Vector2Ds and returns a Vector2D result
    /// </summary>
    /// <param name="a">Vector2D that we are subtracting from</param>
    /// <param name="b">Vector2D that we are subtracting</param>
    /// <returns>The result of the difference of two Vector2Ds</returns>
    public static Vector2D operator -(Vector2D a, Vector2D b)
    {
        return new Vector2D(a.X - b.X, a.Y - b.Y);
    }

    /// <summary>
    /// Subtracts two Vector2Ds and returns a Vector2D result
    /// </summary>
    /// <param name="a">Vector2D that we are subtracting from</param>
    /// <param name="b">Vector2D that we are subtracting</param>
    /// <returns>The result of the difference of two Vector2Ds</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2D SubtractVectors(Vector2D a, Vector2D b)
    {
        return new Vector2D(a.X - b.X, a.Y - b.Y);
    }

    /// <summary>
    /// Decreases the vector by n amount in all directions
    /// </summary>
    /// <param name="a">Vector2D to be decreased</param>
    /// <param name="n">Amount to decrease the vector by</param>
    /// <returns>A vector where each component has been decreased by n</returns>
    public static Vector2D operator -(Vector2D a, double n)
    {
        // Subtracts n from each component, not from the length.
        return new Vector2D(a.X - n, a.Y - n);
    }

    /// <summary>
    /// Multiplies a scalar against a Vector2D and returns a Vector2D
    /// </summary>
    /// <param name="a">Scalar number to multiply against vector</param>
    /// <param name="b">Vector2D to multiply</param>
    /// <returns>Multiplied Vector2D</returns>
    public static Vector2D operator *(double a, Vector2D b)
    {
        return new Vector2D(a * b.X, a * b.Y);
    }

    /// <summary>
    /// Multiplies a scalar against a Vector2D and returns a Vector2D
    /// </summary>
    /// <param name="a">Vector2D to multiply</param>
    /// <param name="b">Scalar number to multiply against vector</param>
    /// <returns>Multiplied Vector2D</returns>
    public static Vector2D operator *(Vector2D a, double b)
    {
        return new Vector2D(a.X * b, a.Y * b);
    }

    /// <summary>
    /// Multiplies a scalar against a Vector2D and returns a Vector2D
    /// </summary>
    /// <param name="a">Vector2D to multiply</param>
    /// <param name="b">Scalar number to multiply against vector</param>
    /// <returns>Multiplied Vector2D</returns>
    public static Vector2D MultiplyByScalar(Vector2D a, double b)
    {
        return new Vector2D(a.X * b, a.Y * b);
    }

    /// <summary>
    /// Multiplies the unit vectors of one Vector2D against the other
    /// </summary>
    /// <param name="a">Vector2D first operand</param>
    /// <param name="b">Vector2D second operand</param>
    /// <returns>A new Vector2D with its x and y components multiplied by the x and y components of the other operands</returns>
    [Obsolete("Favor using the Multiply method rather than this operator")]
    public static Vector2D operator *(Vector2D a, Vector2D b)
    {
        return Multiply(a, b);
    }

    /// <summary>
    /// Multiplies the unit vectors of one Vector2D against the other
    /// </summary>
    /// <param name="a">Vector2D first operand</param>
    /// <param name="b">Vector2D second operand</param>
    /// <returns>A new Vector2D with its x and y components multiplied by the x and y components of the other operands</returns>
    public static Vector2D Multiply(Vector2D a, Vector2D b)
    {
        // Component-wise product, not a dot product: (2,3) and (4,5) give (8,15).
        return new Vector2D(a.X * b.X, a.Y * b.Y);
    }

    /// <summary>
    /// Divides a Vector2D by a scalar number and returns a Vector2D result
    /// </summary>
    /// <param name="a">Vector2D to be divided</param>
    /// <param name="b">Scalar number to divide Vector2D by</param>
    /// <returns>Divided Vector2D</returns>
    public static Vector2D operator /(Vector2D a, double b)
    {
        // Dividing by zero does not throw. Components become infinite, or NaN where the component
        // itself is 0.
        double reverseScalar = 1.0 / b;
        return new Vector2D(a.X * reverseScalar, a.Y * reverseScalar);
    }

    /// <summary>
    /// Inverts a Vector2D on each axis, making positive values negative and negative values positive
    /// </summary>
    /// <param name="a">Vector2D to be inverted</param>
    /// <returns>An inverted Vector2D</returns>
    public static Vector2D operator -(Vector2D a)
    {
        return a.Negated();
    }

    /// <summary>
    /// Transforms a Vector3D with a Matrix4
    /// </summary>
    /// <param name="v">the Vector3D</param>
    /// <param name="mat">the transform matrix</param>
    /// <returns>the transformed Vector2D</returns>
    public static Vector2D TransformPerspective(Vector3D v, Matrix4x42 mat)
    {
        // v is treated as the point (X, Y, Z, 1) multiplied as a row vector by mat. This is the
        // reciprocal of the resulting fourth component; X and Y are divided by it and Z is
        // dropped. A fourth component of 0 gives infinite or NaN results rather than an exception.
        double mCoord = 1.0 / (v.X * mat.M14 +
                                v.Y * mat.M24 +
                               v.Z * mat.M34 +
                               mat.M44);
        return new Vector2D(
            (v.X * mat.M11 +
             v.Y * mat.M21 +
             v.Z * mat.M31 +
             mat.M41) * mCoord,
            (v.X * mat.M12 +
             v.Y * mat.M22 +
             v.Z * mat.M32 +
             mat.M42) * mCoord);
    }

    /// <summary>
    /// Transforms a Vector3D with a Matrix4
    /// </summary>
    /// <param name="v">the Vector3D</param>
    /// <param name="mat">the transform matrix</param>
    /// <returns>the transformed Vector2D</returns>
    public static Vector2D TransformPerspectiveRef(ref Vector3D v, ref Matrix4x42 mat)
    {
        // Same arithmetic as TransformPerspective; neither v nor mat is written to.
        double mCoord = 1.0 / (v.X * mat.M14 +
                               v.Y * mat.M24 +
                               v.Z * mat.M34 +
                               mat.M44);
        return new Vector2D(
            (v.X * mat.M11 +
             v.Y * mat.M21 +
             v.Z * mat.M31 +
             mat.M41) * mCoord,
            (v.X * mat.M12 +
             v.Y * mat.M22 +
             v.Z * mat.M32 +
             mat.M42) * mCoord);
    }

    /// <summary>
    /// Gets the dot product of two vectors.
    /// </summary>
    /// <param name="a">The first vector.</param>
    /// <param name="b">The second vector</param>
    /// <returns>The dot product a.X * b.X + a.Y * b.Y</returns>
    public static double Dot(Vector2D a, Vector2D b)
    {
        return a.X * b.X + a.Y * b.Y;
    }

    /// <summary>
    /// Gets the dot product of two vectors.
    /// </summary>
    /// <param name="a">The first vector.</param>
    /// <param name="b">The second vector</param>
    /// <returns>The dot product a.X * b.X + a.Y * b.Y</returns>
    public static double DotRef(ref Vector2D a, ref Vector2D b)
    {
        return a.X * b.X + a.Y * b.Y;
    }

    /// <summary>
    /// Gets the cross product of two vectors.
    /// </summary>
    /// <param name="a">The first vector.</param>
    /// <param name="b">The second vector</param>
    /// <returns>The cross product a.X * b.Y - a.Y * b.X</returns>
    public static double Cross(Vector2D a, Vector2D b)
    {
        // Equals the Z of the 3D cross product. It is positive when b turns counterclockwise from
        // a with Y up, so (1,0) and (0,1) give 1, and it is 0 for parallel vectors.
        return a.X * b.Y - a.Y * b.X;
    }

    /// <summary>
    /// Gets the cross product of two vectors.
    /// </summary>
    /// <param name="a">The first vector.</param>
    /// <param name="b">The second vector</param>
    /// <returns>The cross product a.X * b.Y - a.Y * b.X</returns>
    public static double CrossRef(ref Vector2D a, ref Vector2D b)
    {
        return a.X * b.Y - a.Y * b.X;
    }

    /// <summary>
    /// Gets the angle between two vectors (in radians)
    /// </summary>
    /// <param name="a">The first vector.</param>
    /// <param name="b">The second vector</param>
    /// <returns>The angle (in radians) between two vectors.</returns>
    public static double AngleBetween(Vector2D a, Vector2D b)
    {
        var aLength = a.Length();

        // A zero-length vector has no direction and would divide the cosine by zero, so it is
        // rejected.
        if (aLength == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(a));
        }

        var bLength = b.Length();

        if (bLength == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(b));
        }

        double value = DotRef(ref a, ref b);
        // value is the cosine of the angle. Rounding can push it slightly past ±1, where Math.Acos
        // returns NaN, hence the two clamps below.
        value /= aLength * bLength;
        if (value >= 1.0)
        {
            return 0.0;
        }

        if (value <= -1.0)
        {
            return Math.PI;
        }

        double result = Math.Acos(value);
        // The sign comes from the cross product, so the result is signed, from just above -π up to
        // π. For example, (1,0) to (0,1) gives π/2 and (1,0) to (0,-1) gives -π/2.
        var cross = CrossRef(ref a, ref b);
        if (cross < 0.0)
        {
            result *= -1;
        }

        return result;
    }

    /// <summary>
    /// Returns a 90 degree clockwise rotation
    /// </summary>
    /// <param name="a">The original vector</param>
    /// <returns>The rotation of the original vector 90 degrees CW</returns>
    public static Vector2D Perpendicular(Vector2D a)
    {
        // (1,0) becomes (0,-1), which is clockwise when Y points up; applying it twice negates the
        // vector.
        return new Vector2D(a.Y, -a.X);
    }

    /// <summary>
    /// Returns the interpolation vector between first and second using the factor
    /// Vector2D.Lerp(v1, v2, 0.8) will return a vector that is 80% towards v2
    /// </summary>
    /// <param name="a">The first Vector2D</param>
    /// <param name="b">The second Vector2D</param>
    /// <param name="factor">How far to interpolate between the two vectors</param>
    /// <returns>The interpolated Vector2D</returns>
    public static Vector2D Lerp(Vector2D a, Vector2D b, double factor)
    {
        // factor 0 returns a and 1 returns b; values outside 0..1 extrapolate. a=(0,0), b=(10,20)
        // with 0.8 gives (8,16).
        return new Vector2D(
            a.X + (b.X - a.X) * factor,
            a.Y + (b.Y - a.Y) * factor);
    }

    /// <summary>
    /// Determines if two vectors are equal.
    /// </summary>
    /// <param name="a">First vector to test</param>
    /// <param name="b">Second vector to test</param>
    /// <returns>True if equal, false otherwise</returns>
    public static bool operator ==(Vector2D a, Vector2D b)
    {
        return AreEqual(a, b);
    }

    /// <summary>
    /// Determines if two vectors are not  equal.
    /// </summary>
    /// <param name="a">First vector to test</param>
    /// <param name="b">Second vector to test</param>
    /// <returns>True if not equal, false otherwise</returns>
    public static bool operator !=(Vector2D a, Vector2D b)
    {
        return !AreEqual(a, b);
    }

    /// <summary>
    /// Determines if two vectors are equal.
    /// </summary>
    /// <param name="other">vector 2 to test</param>
    /// <returns>True if vectors are equal, otherwise false</returns>
    public bool Equals(Vector2D other)
    {
        return AreEqual(this, other);
    }

    /// <summary>
    /// Determines if two vectors are equal.
    /// </summary>
    /// <param name="other">vector 2 to test</param>
    /// <returns>True if vectors are equal, otherwise false</returns>
    public bool EqualsRef(ref Vector2D other)
    {
        return AreEqual(this, other);
    }

    /// <summary>
    /// Determines if two vectors are approximately equal with the given error
    /// </summary>
    /// <param name="other">vector to compare with</param>
    /// <param name="error">the range of error  we allow</param>
    /// <returns>True if the two vectors have x,y components that are with that given error</returns>
    public bool IsWithin(Vector2D other, double error)
    {
        // Each axis is checked separately and inclusively, so the tolerance region is a square,
        // not a circle. (0,0) and (0.1,0.1) pass with error 0.1 although they are about 0.141
        // apart. A negative error never matches.
        return (Math.Abs(X - other.X) <= error &&
                Math.Abs(Y - other.Y) <= error);
    }

    /// <summary>
    /// returns true if thsi object is a vector2d and it equals this one
    /// </summary>
    /// <param name="obj">Vector2D to test</param>
    /// <returns>returns true if equal</returns>
    public override bool Equals(object obj)
    {
        // Anything that is not a Vector2D, null included, is unequal; a boxed Vector2D compares
        // exactly like ==.
        if (obj is Vector2D)
        {
            var v = (Vector2D)obj;
            return AreEqual(this, v);
        }
        return false;
    }

    /// <summary>
    /// Compares a Vector2D to another
    /// </summary>
    /// <param name="other">The Vector2D to compare to</param>
    /// <returns>-1 if it's less, 0 if it's equal, 1 if it's greater</returns>
    public int CompareTo(Vector2D other)
    {
        double temp;
        // Orders by Y first and falls back to X only on a tie, so (5,1) sorts before (0,2).
        // Returning only the sign keeps the result at -1, 0 or 1 for any difference.
        if ((temp = Y - other.Y) != 0)
        {
            return (temp >= 0 ? 1 : -1);
        }

        if ((temp = X - other.X) != 0)
        {
            return (temp >= 0 ? 1 : -1);
        }

        return 0;
    }

    /// <summary>
    /// Gets the hash code for this Vector2D
    /// </summary>
    /// <returns>int hash code</returns>
    public override int GetHashCode()
    {
        unchecked
        {
            // Must stay consistent with AreEqual: vectors that compare equal have to produce the
            // same hash.
            return X.GetHashCode() ^ Y.GetHashCode();
        }
    }

    /// <summary>
    /// Adds two Vector2Ds and returns a Vector2D result
    /// </summary>
    /// <param name="other">The Vector2D to add</param>
    /// <returns>sum of vectors</returns>
    public Vector2D Plus(Vector2D other)
    {
        return new Vector2D(X + other.X, Y + other.Y);
    }

    /// <summary>
    /// Subtracts another Vector2D from this one
    /// </summary>
    /// <param name="other">The Vector2D that we are subtracting</param>
    /// <returns>difference of vectors</returns>
    public Vector2D Minus(Vector2D other)
    {
        return new Vector2D(X - other.X, Y - other.Y);
    }

    /// <summary>
    /// Scales this vector by the given amount
    /// </summary>
    /// <param name="scale">The amount to scale by</param>
    /// <returns>A vector where each component has been multiplied by scale</returns>
    public Vector2D Scaled(double scale)
    {
        return new Vector2D(X * scale, Y * scale);
    }

    /// <summary>
    /// returns the dot product
    /// </summary>
    /// <param name="other">Vector2D</param>
    /// <returns>dot product</returns>
    public double DotProduct(Vector2D other)
    {
        return (X * other.X) + (Y * other.Y);
    }

    /// <summary>
    /// Negates the x and y components of the vector
    /// </summary>
    /// <returns>A vector where each component has been negated</returns>
    public Vector2D Negated()
    {
        return new Vector2D(-X, -Y);
    }

    /// <summary>
    /// Gets a Vector2D where each component is the min between that Vector2D's component
    /// and the other Vector2D's component
    /// </summary>
    /// <param name="other">The Vector2D used to compare to</param>
    /// <returns>returns the min Vector2D</returns>
    public Vector2D Minimum(Vector2D other)
    {
        return new Vector2D(
           Math.Min(X, other.X),
           Math.Min(Y, other.Y));
    }

    /// <summary>
    /// Gets a Vector2D where each component is the max between that Vector2D's component
    /// and the other Vector2D's component
    /// </summary>
    /// <param name="other">The Vector2D used to compare to</param>
    /// <returns>returns the max Vector2D</returns>
    public Vector2D Maximum(Vector2D other)
    {
        return new Vector2D(
            Math.Max(X, other.X),
            Math.Max(Y, other.Y));
    }

    /// <summary>
    /// Returns the interpolation Vector2D between this and another using the factor
    /// v1.Lerp(v2, 0.8) will return a Vector2D that is 80% towards v2
    /// </summary>
    /// <param name="other">The other Vector2D</param>
    /// <param name="factor">How far to interpolate between the two Vector2Ds</param>
    /// <returns>The interpolated Vector2D</returns>
    [Obsolete("Use static Vector2D.Lerp instead.")]
    public Vector2D LerpTo(Vector2D other, double factor)
    {
        return Lerp(this, other, factor);
    }


    /// <summary>
    /// Returns the minimum component
    /// </summary>
    /// <returns>The minimum component</returns>
    public double MinComponent()
    {
        return Math.Min(X, Y);
    }

    /// <summary>
    /// Returns the maximum component
    /// </summary>
    /// <returns>The maximum component</returns>
    public double MaxComponent()
    {
        return Math.Max(X, Y);
    }

    /// <summary>
    /// Returns the minimum component of the absolute value
    /// </summary>
    /// <returns>The minimum component</returns>
    public double MinAbsComponent()
    {
        return Math.Min(Math.Abs(X), Math.Abs(Y));
    }

    /// <summary>
    /// Returns the maximum component of the absolute value
    /// </summary>
    /// <returns>The maximum component</returns>
    public double MaxAbsComponent()
    {
        return Math.Max(Math.Abs(X), Math.Abs(Y));
    }

    /// <summary>
    /// Swaps the underlying X Y components with the target vector
    /// </summary>
    /// <param name="other">Vector to swap with</param>
    public void Swap(ref Vector2D other)
    {
        double temp;
        // Exchanges whole vectors, X with other.X and Y with other.Y; a vector's own X and Y are
        // never exchanged with each other.
        temp = X;
        X = other.X;
        other.X = temp;

        temp = Y;
        Y = other.Y;
        other.Y = temp;
    }

    /// <summary>
    /// Gets a string representation of the vector (ex: "{X=0,Y=0}")
    /// </summary>
    /// <returns>a string representation of the vector</returns>
    public override string ToString()
    {
        // Doubled braces are literal braces, giving e.g. {X=1.5,Y=2}. No format provider is
        // passed, so numbers follow the current culture.
        return string.Format(
           "{{X={0},Y={1}}}",
           X,
           Y);
    }
}
