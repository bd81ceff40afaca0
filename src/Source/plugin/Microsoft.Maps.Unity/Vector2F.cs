using System;
using System.Runtime.CompilerServices;

/// <summary>
/// 2 Dimensional vector representation (x, y)
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification = "I think the performance benefits of not overriding Equals is much stronger than the benefit of getting rid of this warning")]
internal struct Vector2F : IEquatable<Vector2F>
{
    /// <summary>
    /// An empty vector whose two components are set to 0.0f
    /// </summary>
    [Obsolete("A vector is not empty because it is set to 0,0.  Use Zero.")]
    public static readonly Vector2F Empty = new Vector2F();

    /// <summary>
    /// representation of the 0 vector
    /// </summary>
    public static readonly Vector2F Zero;

    /// <summary>
    /// Gets a vector with maximum float value components
    /// </summary>
    public static readonly Vector2F MaxValue = new Vector2F(float.MaxValue, float.MaxValue);

    /// <summary>
    /// Gets a vector with minimum float value components
    /// </summary>
    public static readonly Vector2F MinValue = new Vector2F(float.MinValue, float.MinValue);

    /// <summary>
    /// The X component of this 2D vector
    /// </summary>
    public float X;

    /// <summary>
    /// The Y component of this 2D vector
    /// </summary>
    public float Y;

    /// <summary>
    /// Initializes a new instance of the struct.
    /// </summary>
    /// <param name="x">The x component of the Vector2F</param>
    /// <param name="y">The y component of the Vector2F</param>
    public Vector2F(float x, float y)
    {
        X = x;
        Y = y;
    }
    /// <summary>
    /// Only X and Y are taken; the third component is discarded, the reverse of ToVector3F.
    /// </summary>
    public Vector2F(Vector3F x)
    {
        X = x.X;
        Y = x.Y;
    }

    /// <summary>
    /// Narrowing cast: each double is rounded to the nearest float. Values beyond float range
    /// become infinity, so Vector2F(Vector2D.MaxValue) has infinite components.
    /// </summary>
    public Vector2F(Vector2D x)
    {
        X = (float)x.X;
        Y = (float)x.Y;
    }


    /// <summary>
    /// Converts a string representation of 'X, Y' to a Vector2F
    /// </summary>
    /// <param name="text">String representation of 'X, Y'</param>
    /// <returns>Vector2F equal to 'X, Y'</returns>
    public static Vector2F Parse(string text)
    {
        // Reads two floats, X first, with the end check after both reads so a longer list is not
        // taken as a two-element one.
        var stringParser = new CommaListReader(text);
        var x = stringParser.ReadFloat();
        var y = stringParser.ReadFloat();
        stringParser.EnsureAtEnd();

        return new Vector2F(x, y);
    }

    /// <summary>
    /// Converts a string representation of 'X, Y' to a Vector2F
    /// </summary>
    /// <param name="text">String representation of 'X, Y'</param>
    /// <param name="vertex">Vector2F based on the text</param>
    /// <returns>True if the conversion was successful, false otherwise</returns>
    public static bool TryParse(string text, out Vector2F vertex)
    {
        // Short-circuit order matters: a failed first read skips the second, and the end check
        // runs only after both values are read.
        var stringParser = new CommaListReader(text);
        if (stringParser.TryReadFloat(out var x) &&
            stringParser.TryReadFloat(out var y) &&
            stringParser.IsAtEnd())
        {
            vertex = new Vector2F(x, y);
            return true;
        }
        // Zero on failure is indistinguishable from a parsed "0, 0", so the return value is the
        // only success signal.
        vertex = Zero;
        return false;
    }

    /// <summary>
    /// returns a 3D vector representation of this 2D one
    /// </summary>
    /// <returns>A 3D vector representation of this 2D one x,y,0</returns>
    public Vector3F ToVector3F()
    {
        return new Vector3F(X, Y, 0);
    }

    /// <summary>
    /// Determines if two vectors are equal
    /// </summary>
    /// <param name="first">First vector to test</param>
    /// <param name="second">Second vector to test</param>
    /// <returns>True if equal, false otherwise</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool AreEqual(Vector2F first, Vector2F second)
    {
        // Exact float comparison; IsWithin is the tolerant form. NaN components never compare
        // equal, while 0f and -0f do.
        return first.X == second.X &&
            first.Y == second.Y;
    }

    /// <summary>
    /// Scale this Vector2F by the specified scalar
    /// </summary>
    /// <param name="scalar">The value to scale by</param>
    public void ScaleInPlace(float scalar)
    {
        X *= scalar;
        Y *= scalar;
    }

    /// <summary>
    /// Makes this Vector2F's length 1, but maintains it's heading.  This does nothing
    /// if the length is 0
    /// </summary>
    public void NormalizeInPlace()
    {
        float length = Length();
        // Zero length is left untouched instead of producing NaN from 1/0 times 0.
        if (length == 0)
        {
            return;
        }

        float lengthInverse = 1f / length;

        ScaleInPlace(lengthInverse);
    }

    /// <summary>
    /// Per-axis running minimum; seeding with MaxValue and feeding in every point gives the lower
    /// bound. A NaN in other is never copied in, since the comparison fails.
    /// </summary>
    public void MinimizeInPlace(Vector2F other)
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
    /// Per-axis running maximum, seeded from MinValue to get the upper bound.
    /// </summary>
    public void MaximizeInPlace(Vector2F other)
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
    public static Vector2F Normalize(Vector2F vector)
    {
        float length = vector.Length();
        // A zero vector comes back unchanged, so the result cannot be assumed to have unit length.
        if (length == 0)
        {
            return vector;
        }

        float lengthInverse = 1f / length;

        return new Vector2F(vector.X * lengthInverse, vector.Y * lengthInverse);
    }

    /// <summary>
    /// Gets the absolute distance between two vectors
    /// </summary>
    /// <param name="first">The first vector.</param>
    /// <param name="second">The second vector.</param>
    /// <returns>The distance between the vectors</returns>
    public static float Distance(Vector2F first, Vector2F second)
    {
        // The squared distance is computed in float before Math.Sqrt widens it to double.
        // Coordinate differences beyond about 1.8e19 therefore already overflow to infinity.
        return (float)Math.Sqrt(DistanceSquared(first, second));
    }

    /// <summary>
    /// Gets the squared absolute distance between two vectors
    /// </summary>
    /// <param name="first">The first vector.</param>
    /// <param name="second">The second vector.</param>
    /// <returns>The distance squared</returns>
    public static float DistanceSquared(Vector2F first, Vector2F second)
    {
        float valueX = first.X - second.X;
        float valueY = first.Y - second.Y;
        return (valueX * valueX) + (valueY * valueY);
    }

    /// <summary>
    /// Gets the distance from a point to a segment
    /// </summary>
    /// <param name="first">The first segment vector.</param>
    /// <param name="second">The second segment vector.</param>
    /// <param name="third">The point</param>
    /// <param name="fourth">The position t along the segment the segment</param>
    /// <returns>The distance between the point and the segment</returns>
    /// <remarks>Based on the algorithm found at...
    /// http://www.codeproject.com/KB/graphics/KDTree2.aspx
    /// </remarks>
    public static float DistanceToSegment(Vector2F first, Vector2F second, Vector2F third, out float fourth)
    {
        return (float)Math.Sqrt(DistanceToSegmentSquared(first, second, third, out fourth));
    }

    /// <summary>
    /// Gets the squared distance from a point to a segment
    /// </summary>
    /// <param name="first">The first segment vector.</param>
    /// <param name="second">The second segment vector.</param>
    /// <param name="third">The point.</param>
    /// <param name="fourth">The position t along the segment the segment.</param>
    /// <returns>The distance squared between the point and the segment</returns>
    /// <remarks>Based on the algorithm found at...
    /// http://www.codeproject.com/KB/graphics/KDTree2.aspx
    /// </remarks>
    public static float DistanceToSegmentSquared(Vector2F first, Vector2F second, Vector2F third, out float fourth)
    {
        // special case A = B
        if (first == second)
        {
            // A zero-length segment would make vAB_len 0 and the projection divide by zero. The
            // nearest point is first, at position 0.
            fourth = 0.0f;
            return DistanceSquared(first, third);
        }

        Vector2F vAB = second - first;
        Vector2F vAC = third - first;
        float vAB_len = vAB.Length();
        // Signed distance along the segment from first to the foot of the perpendicular from
        // third. With first=(0,0), second=(0,2), third=(1,1) the length is 2 and the projection
        // 2/2 = 1.
        float vAB_proj = vAC.DotProduct(vAB) / vAB_len;
        // At or before first, first is the nearest point; the next check makes second the nearest
        // point at or past second.
        if (vAB_proj <= 0)
        {
            fourth = 0.0f;
            return DistanceSquared(first, third);
        }

        if (vAB_proj >= vAB_len)
        {
            fourth = 1.0f;
            return DistanceSquared(second, third);
        }

        // Interior case: position 1/2 = 0.5 in the example, and squared distance |AC|² minus
        // projection², 2 - 1 = 1.
        fourth = vAB_proj / vAB_len;
        return vAC.LengthSquared() - vAB_proj * vAB_proj;
    }

    /// <summary>
    /// length of vector
    /// </summary>
    /// <returns>Length</returns>
    public float Length()
    {
        // X*X and Y*Y are float products, so components over about 1.8e19 overflow before the
        // square root; the length of MaxValue is infinity.
        return (float)Math.Sqrt((X * X) + (Y * Y));
    }

    /// <summary>
    /// Gets the length of a vector
    /// </summary>
    /// <param name="a">The vector</param>
    /// <returns>the length</returns>
    public static float GetLength(Vector2F a)
    {
        return a.Length();
    }

    /// <summary>
    /// Gets the squared length of the vector
    /// </summary>
    /// <returns>squared length</returns>
    public float LengthSquared()
    {
        return (X * X) + (Y * Y);
    }


    /// <summary>
    /// Gets the squared length of the vector (faster than Length because it skips the sqrt)
    /// </summary>
    /// <param name="a">The vector</param>
    /// <returns>squared length</returns>
    public static float GetLengthSquared(Vector2F a)
    {
        return a.LengthSquared();
    }

    /// <summary>
    /// Adds two Vector2Fs and returns a new Vector2F as a result
    /// </summary>
    /// <param name="first">First vector to add</param>
    /// <param name="second">Second vector to add</param>
    /// <returns>The sum of the two Vector2Fs</returns>
    public static Vector2F operator +(Vector2F first, Vector2F second)
    {
        return new Vector2F(
            first.X + second.X,
            first.Y + second.Y);
    }

    /// <summary>
    /// Adds two Vector2Fs and returns a new Vector2F as a result
    /// </summary>
    /// <param name="first">First vector to add</param>
    /// <param name="second">Second vector to add</param>
    /// <returns>The sum of the two Vector2Fs</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2F AddVectors(Vector2F first, Vector2F second)
    {
        return new Vector2F(
            first.X + second.X,
            first.Y + second.Y);
    }

    /// <summary>
    /// Increases a vector by n amount in all directions
    /// </summary>
    /// <param name="vector">Vector2F to be increased</param>
    /// <param name="n">Amount to increase the vector by</param>
    /// <returns>A vector where each component has been increased by n</returns>
    public static Vector2F operator +(Vector2F vector, float n)
    {
        // Shifts both components by n: (1,2) + 0.5f is (1.5,2.5). The length does not grow by n.
        return new Vector2F(vector.X + n, vector.Y + n);
    }

    /// <summary>
    /// Subtracts one 2D vector from another
    /// </summary>
    /// <param name="first">First 2D vector</param>
    /// <param name="second">Second 2D vector</param>
    /// <returns>The difference of the two 2D vectors</returns>
    public static Vector2F operator -(Vector2F first, Vector2F second)
    {
        return new Vector2F(
            first.X - second.X,
            first.Y - second.Y);
    }

    /// <summary>
    /// Subtracts one 2D vector from another
    /// </summary>
    /// <param name="first">First 2D vector</param>
    /// <param name="second">Second 2D vector</param>
    /// <returns>The difference of the two 2D vectors</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector2F SubtractVectors(Vector2F first, Vector2F second)
    {
        return new Vector2F(
            first.X - second.X,
            first.Y - second.Y);
    }

    /// <summary>
    /// Decreases the vector by n amount in all directions
    /// </summary>
    /// <param name="vector">Vector2F to be decreased</param>
    /// <param name="n">Amount to decrease the vector by</param>
    /// <returns>A vector where each component has been decreased by n</returns>
    public static Vector2F operator -(Vector2F vector, float n)
    {
        // Shifts both components down by n; the length does not shrink by n.
        return new Vector2F(vector.X - n, vector.Y - n);
    }

    /// <summary>
    /// Multiplies a 2D vector by a scalar
    /// </summary>
    /// <param name="first">Scalar to multiply</param>
    /// <param name="second">2D vector to multiply</param>
    /// <returns>A 2D vector that is the product of the vector and the scalar</returns>
    public static Vector2F operator *(float first, Vector2F second)
    {
        return new Vector2F(first * second.X, first * second.Y);
    }

    /// <summary>
    /// Multiplies a 2D vector by a scalar
    /// </summary>
    /// <param name="first">2D vector to multiply</param>
    /// <param name="second">Scalar to multiply</param>
    /// <returns>A 2D vector that is the product of the vector and the scalar</returns>
    public static Vector2F operator *(Vector2F first, float second)
    {
        return new Vector2F(first.X * second, first.Y * second);
    }

    /// <summary>
    /// Multiplies a 2D vector by a scalar
    /// </summary>
    /// <param name="first">2D vector to multiply</param>
    /// <param name="second">Scalar to multiply</param>
    /// <returns>A 2D vector that is the product of the vector and the scalar</returns>
    public static Vector2F MultiplyByScalar(Vector2F first, float second)
    {
        return new Vector2F(first.X * second, first.Y * second);
    }

    /// <summary>
    /// Multiplies the unit vectors of one Vector2F against the other
    /// </summary>
    /// <param name="a">First operand</param>
    /// <param name="b">Second operand</param>
    /// <returns>A new Vector2F where the X and Y components are the X and Y components of the other 
    /// operands multiplied together</returns>
    [Obsolete("Favor using the Multiply method rather than this operator")]
    public static Vector2F operator *(Vector2F a, Vector2F b)
    {
        return Multiply(a, b);
    }

    /// <summary>
    /// Multiplies the unit vectors of one Vector2F against the other
    /// </summary>
    /// <param name="a">First operand</param>
    /// <param name="b">Second operand</param>
    /// <returns>A new Vector2F where the X and Y components are the X and Y components of the other 
    /// operands multiplied together</returns>
    public static Vector2F Multiply(Vector2F a, Vector2F b)
    {
        // Component-wise: (2,3) and (4,5) give (8,15).
        return new Vector2F(a.X * b.X, a.Y * b.Y);
    }

    /// <summary>
    /// Divides a Vector2F by a scalar number and returns a Vector2F result
    /// </summary>
    /// <param name="a">Vector2F to be divided</param>
    /// <param name="b">Scalar number to divide Vector2F by</param>
    /// <returns>Divided Vector2F</returns>
    public static Vector2F operator /(Vector2F a, float b)
    {
        // Division by 0f does not throw. Components become infinite, or NaN where a component is
        // 0.
        float reverseScalar = 1.0f / b;
        return new Vector2F(a.X * reverseScalar, a.Y * reverseScalar);
    }

    /// <summary>
    /// Gets the dot product of two vectors.
    /// </summary>
    /// <param name="a">The first vector.</param>
    /// <param name="b">The second vector</param>
    /// <returns>The dot product a.X * b.X + a.Y * b.Y</returns>
    public static float Dot(Vector2F a, Vector2F b)
    {
        return a.X * b.X + a.Y * b.Y;
    }

    /// <summary>
    /// Gets the dot product of two vectors.
    /// </summary>
    /// <param name="a">The first vector.</param>
    /// <param name="b">The second vector</param>
    /// <returns>The dot product a.X * b.X + a.Y * b.Y</returns>
    public static float DotRef(ref Vector2F a, ref Vector2F b)
    {
        return a.X * b.X + a.Y * b.Y;
    }

    /// <summary>
    /// Gets the cross product of two vectors.
    /// </summary>
    /// <param name="a">The first vector.</param>
    /// <param name="b">The second vector</param>
    /// <returns>The cross product a.X * b.Y - a.Y * b.X</returns>
    public static float Cross(Vector2F a, Vector2F b)
    {
        // Z of the 3D cross product. Its sign tells which side of a the vector b lies on, and it
        // is 0 when they are parallel.
        return a.X * b.Y - a.Y * b.X;
    }

    /// <summary>
    /// Gets the cross product of two vectors.
    /// </summary>
    /// <param name="a">The first vector.</param>
    /// <param name="b">The second vector</param>
    /// <returns>The cross product a.X * b.Y - a.Y * b.X</returns>
    public static float CrossRef(ref Vector2F a, ref Vector2F b)
    {
        return a.X * b.Y - a.Y * b.X;
    }

    /// <summary>
    /// Gets the angle between two vectors (in radians)
    /// </summary>
    /// <param name="a">The first vector.</param>
    /// <param name="b">The second vector</param>
    /// <returns>The angle (in radians) between two vectors.</returns>
    public static float AngleBetween(Vector2F a, Vector2F b)
    {
        var aLength = a.Length();

        // Zero-length input has no direction and would divide by zero, so it throws.
        if (aLength == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(a));
        }

        var bLength = b.Length();

        if (bLength == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(b));
        }

        float value = DotRef(ref a, ref b);
        // Cosine of the angle. Float rounding can take it a little beyond ±1, outside the domain
        // of Math.Acos, so the checks below clamp it.
        value /= aLength * bLength;

        if (value >= 1.0)
        {
            return 0.0f;
        }

        if (value <= -1.0)
        {
            return (float)Math.PI;
        }

        float result = (float)Math.Acos(value);
        // A negative cross product flips the sign, so the angle is signed: b clockwise from a
        // gives a negative result.
        var cross = CrossRef(ref a, ref b);
        if (cross < 0)
        {
            result *= -1;
        }

        return result;
    }

    /// <summary>
    /// Returns the clockwise rotation of a vector (90 Degrees)
    /// </summary>
    /// <param name="vector">The vector to rotate</param>
    /// <returns>A new vector rotated 90 degrees cw</returns>
    public static Vector2F Perpendicular(Vector2F vector)
    {
        // (0,1) becomes (1,0), which is clockwise with Y up.
        return new Vector2F(vector.Y, -vector.X);
    }

    /// <summary>
    /// Returns the interpolation vector between first and second using the factor
    /// Vector2F.Lerp(v1, v2, 0.8) will return a vector that is 80% towards v2
    /// </summary>
    /// <param name="first">The first Vector2F</param>
    /// <param name="second">The second Vector2F</param>
    /// <param name="factor">How far to interpolate between the two vectors</param>
    /// <returns>The interpolated Vector2F</returns>
    public static Vector2F Lerp(Vector2F first, Vector2F second, float factor)
    {
        // 0 gives first and 1 gives second; other values extrapolate. (0,0) to (10,20) at 0.25f
        // gives (2.5,5).
        return new Vector2F(
            first.X + (second.X - first.X) * factor,
            first.Y + (second.Y - first.Y) * factor);
    }

    /// <summary>
    /// Determines if two vectors are equal.
    /// </summary>
    /// <param name="a">First vector to test</param>
    /// <param name="b">Second vector to test</param>
    /// <returns>True if equal, false otherwise</returns>
    public static bool operator ==(Vector2F a, Vector2F b)
    {
        return AreEqual(a, b);
    }

    /// <summary>
    /// Determines if two vectors are not  equal.
    /// </summary>
    /// <param name="a">First vector to test</param>
    /// <param name="b">Second vector to test</param>
    /// <returns>True if not equal, false otherwise</returns>
    public static bool operator !=(Vector2F a, Vector2F b)
    {
        return !AreEqual(a, b);
    }

    /// <summary>
    /// Determines if two vectors are equal.
    /// </summary>
    /// <param name="other">vector 2 to test</param>
    /// <returns>True if vectors are equal, otherwise false</returns>
    public bool Equals(Vector2F other)
    {
        return AreEqual(this, other);
    }

    /// <summary>
    /// Determines if two vectors are approximately equal with the given error
    /// </summary>
    /// <param name="other">vector to compare with</param>
    /// <param name="error">the range of error  we allow</param>
    /// <returns>True if the two vectors have x,y components that are with that given error</returns>
    public bool IsWithin(Vector2F other, float error)
    {
        // Inclusive per-axis check, so the accepted region is a square of half-width error; a
        // negative error never matches.
        return (Math.Abs(X - other.X) <= error &&
                Math.Abs(Y - other.Y) <= error);
    }


    /// <summary>
    /// Gets a value indicating whether this instance is equal to another object.
    /// </summary>
    /// <param name="obj">object to test</param>
    /// <returns>True if obj is a Vector2F and they are equal, false otherwise</returns>
    public override bool Equals(object obj)
    {
        // null or any other type is unequal; a boxed Vector2F is compared exactly.
        if (obj is Vector2F)
        {
            var v = (Vector2F)obj;
            return AreEqual(this, v);
        }
        return false;
    }

    /// <summary>
    /// Gets the hash code of this 2D vector
    /// </summary>
    /// <returns>int hashcode</returns>
    public override int GetHashCode()
    {
        unchecked
        {
            // Keep in step with AreEqual: equal vectors must hash alike.
            return X.GetHashCode() ^ Y.GetHashCode();
        }
    }

    /// <summary>
    /// Adds another Vector2F to this one
    /// </summary>
    /// <param name="other">The Vector2F to add</param>
    /// <returns>sum of vectors</returns>
    public Vector2F Plus(Vector2F other)
    {
        return new Vector2F(X + other.X, Y + other.Y);
    }

    /// <summary>
    /// Subtracts another Vector2F from this one
    /// </summary>
    /// <param name="other">The Vector2F that we are subtracting</param>
    /// <returns>difference of vectors</returns>
    public Vector2F Minus(Vector2F other)
    {
        return new Vector2F(X - other.X, Y - other.Y);
    }

    /// <summary>
    /// Scales this vector by the given amount
    /// </summary>
    /// <param name="scale">The amount to scale</param>
    /// <returns>A vector where each component has been multiplied by scale</returns>
    public Vector2F Scaled(float scale)
    {
        return new Vector2F(X * scale, Y * scale);
    }

    /// <summary>
    /// returns the dot product
    /// </summary>
    /// <param name="other">Vector2F</param>
    /// <returns>dot product</returns>
    public float DotProduct(Vector2F other)
    {
        return (X * other.X) + (Y * other.Y);
    }

    /// <summary>
    /// Negates the x and y components of a vector, so new.x = -this.x; new.y = -this.y
    /// </summary>
    /// <returns>A vector where each component has been negated</returns>
    public Vector2F Negated()
    {
        return new Vector2F(-X, -Y);
    }

    /// <summary>
    /// Returns a vector which is the minimum of each component between this one and another
    /// </summary>
    /// <param name="other">The Vector2F to compare against</param>
    /// <returns>A vector where each component, is the min of the two concerning components</returns>
    public Vector2F Minimum(Vector2F other)
    {
        return new Vector2F(
           Math.Min(X, other.X),
           Math.Min(Y, other.Y));
    }

    /// <summary>
    /// Returns a vector which is the maximum of each component between this one and another
    /// </summary>
    /// <param name="other">The Vector2F to compare against</param>
    /// <returns>A vector where each component, is the max of the two concerning components</returns>
    public Vector2F Maximum(Vector2F other)
    {
        return new Vector2F(
           Math.Max(X, other.X),
           Math.Max(Y, other.Y));
    }

    /// <summary>
    /// Returns the interpolation Vector2F between this and another using the factor
    /// v1.Lerp(v2, 0.8) will return a Vector2F that is 80% towards v2
    /// </summary>
    /// <param name="other">The other Vector2F</param>
    /// <param name="factor">How far to interpolate between the two Vector2Fs</param>
    /// <returns>The interpolated Vector2F</returns>
    [Obsolete("Use static Vector2F.Lerp instead.")]
    public Vector2F LerpTo(Vector2F other, float factor)
    {
        return Lerp(this, other, factor);
    }


    /// <summary>
    /// Gets the minimum component
    /// </summary>
    /// <returns>the minimum component</returns>
    public float MinComponent()
    {
        return Math.Min(X, Y);
    }

    /// <summary>
    /// Returns the maximum component
    /// </summary>
    /// <returns>the maximum component</returns>
    public float MaxComponent()
    {
        return Math.Max(X, Y);
    }

    /// <summary>
    /// Returns the minimum component of the absolute value
    /// </summary>
    /// <returns>the minimum component of the absolute value</returns>
    public float MinAbsComponent()
    {
        return Math.Min(Math.Abs(X), Math.Abs(Y));
    }

    /// <summary>
    /// Returns the maximum component of the absolute value
    /// </summary>
    /// <returns>the maximum component of the absolute value</returns>
    public float MaxAbsComponent()
    {
        return Math.Max(Math.Abs(X), Math.Abs(Y));
    }

    /// <summary>
    /// Swaps the underlying x and y with another vector
    /// </summary>
    /// <param name="other">the vector to swap with</param>
    public void Swap(ref Vector2F other)
    {
        float temp;
        // Swaps X with other.X and Y with other.Y; it does not exchange X and Y within one vector.
        temp = X;
        X = other.X;
        other.X = temp;

        temp = Y;
        Y = other.Y;
        other.Y = temp;
    }

    /// <summary>
    /// Converts the vector into a string representation.
    /// </summary>
    /// <returns>The string representation of the Vector2F</returns>
    public override string ToString()
    {
        // Doubled braces print as literal braces, e.g. {X=1.5,Y=2}. Numbers use the current
        // culture because no format provider is passed.
        return string.Format(
           "{{X={0},Y={1}}}",
           X,
           Y);
    }
}
