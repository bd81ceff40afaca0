using System;

/// <summary>
/// A 2x2 matrix stored as four public fields. Vectors are treated as rows: every transform here
/// computes v times the matrix, so the first row is the image of the x axis.
/// </summary>
internal struct Matrix2D : IEquatable<Matrix2D>
{
    public static readonly Matrix2D Identity = new Matrix2D(1, 0, 0, 1);

    /// <summary>
    /// The matrix with all elements zero.
    /// </summary>
    public static readonly Matrix2D Zero;

    /// <summary>
    /// The top-left element of this matrix.
    /// </summary>
    public double M11;

    /// <summary>
    /// The top-right element of this matrix.
    /// </summary>
    public double M12;

    /// <summary>
    /// The bottom-left element of this matrix.
    /// </summary>
    public double M21;

    /// <summary>
    /// The bottom-right element of this matrix.
    /// </summary>
    public double M22;

    /// <summary>
    /// Initializes a new instance of this <see cref="Matrix2D"/> struct from <see cref="Vector2D"/>.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    public Matrix2D(Vector2D a, Vector2D b)
        : this(a.X, a.Y, b.X, b.Y)
    {
    }

    /// <summary>
    /// Initializes a new instance of this <see cref="Matrix2D"/> struct from its individual elements.
    /// </summary>
    /// <param name="m11"></param>
    /// <param name="m12"></param>
    /// <param name="m21"></param>
    /// <param name="m22"></param>
    public Matrix2D(double m11, double m12, double m21, double m22)
    {
        this.M11 = m11;
        this.M12 = m12;
        this.M21 = m21;
        this.M22 = m22;
    }

    /// <summary>
    /// Adds two Matrix2D structs
    /// </summary>
    /// <param name="a">Matrix2D Struct</param>
    /// <param name="b">Matrix2D Struct</param>
    /// <returns></returns>
    public static Matrix2D operator +(Matrix2D a, Matrix2D b)
    {
        return new Matrix2D(a.M11 + b.M11, a.M12 + b.M12, a.M21 + b.M21, a.M22 + b.M22);
    }

    /// <summary>
    /// Subtracts one Matrix2D struct from another.
    /// </summary>
    /// <param name="a">Matrix2D struct</param>
    /// <param name="b">Matrix2D struct</param>
    /// <returns></returns>
    public static Matrix2D operator -(Matrix2D a, Matrix2D b)
    {
        return new Matrix2D(a.M11 - b.M11, a.M12 - b.M12, a.M21 - b.M21, a.M22 - b.M22);
    }

    /// <summary>
    /// Negates a Matrix2D struct.
    /// </summary>
    /// <param name="a"></param>
    /// <returns></returns>
    public static Matrix2D operator -(Matrix2D a)
    {
        return new Matrix2D(-a.M11, -a.M12, -a.M21, -a.M22);
    }

    /// <summary>
    /// Scales a Matrix2D by a double
    /// </summary>
    /// <param name="a">Matrix2D struct</param>
    /// <param name="b">double</param>
    /// <returns></returns>
    public static Matrix2D operator *(Matrix2D a, double b)
    {
        return new Matrix2D(a.M11 * b, a.M12 * b, a.M21 * b, a.M22 * b);
    }

    /// <summary>
    /// Scales a Matrix2D by a double
    /// </summary>
    /// <param name="a">double</param>
    /// <param name="b">Matrix2D</param>
    /// <returns></returns>
    public static Matrix2D operator *(double a, Matrix2D b)
    {
        return new Matrix2D(b.M11 * a, b.M12 * a, b.M21 * a, b.M22 * a);
    }

    /// <summary>
    /// Multiplies a Matrix2D by another Matrix2D
    /// </summary>
    /// <param name="a">Matrix2D</param>
    /// <param name="b">Matrix2D</param>
    /// <returns></returns>
    public static Matrix2D operator *(Matrix2D a, Matrix2D b)
    {
        // Row-by-column product. Points are row vectors, so (a * b) * v equals b * (a * v): a is
        // applied first, then b.
        return new Matrix2D(
           (a.M11 * b.M11) + (a.M12 * b.M21), (a.M11 * b.M12) + (a.M12 * b.M22),
           (a.M21 * b.M11) + (a.M22 * b.M21), (a.M21 * b.M12) + (a.M22 * b.M22));
    }

    /// <summary>
    /// Multiplies a Matrix2D by a Vector2D to get a Vector2D.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static Vector2D operator *(Matrix2D a, Vector2D b)
    {
        // Despite the operand order, this is the row vector b times a, so X is built from the
        // first column (M11, M21). For example, Rotation(π/2) maps (1, 0) to about (0, 1).
        return new Vector2D((a.M11 * b.X) + (a.M21 * b.Y), (a.M12 * b.X) + (a.M22 * b.Y));
    }

    /// <summary>
    /// Returns the rotation matrix
    /// </summary>
    /// <param name="theta"></param>
    /// <returns></returns>
    public static Matrix2D Rotation(double theta)
    {
        double c = Math.Cos(theta); double s = Math.Sin(theta);
        // With row vectors this turns points counterclockwise by theta radians; its transpose
        // turns them clockwise.
        return new Matrix2D(c, s, -s, c);
    }

    /// <summary>
    /// Calculates the determinant of a 2x2 matrix from its elements.
    /// </summary>
    /// <param name="m11"></param>
    /// <param name="m12"></param>
    /// <param name="m21"></param>
    /// <param name="m22"></param>
    /// <returns></returns>
    public static double DeterminantOf(double m11, double m12, double m21, double m22)
    {
        // Swapping m12 and m21 does not change the result, so callers may pass a transposed
        // matrix; Matrix3x3.Determinant3 passes its minors that way.
        return (m11 * m22) - (m21 * m12);
    }

    /// <summary>
    /// Add this <see cref="Matrix2D"/> to another.
    /// </summary>
    /// <param name="rhs">The other matrix.</param>
    /// <returns>The resulting matrix.</returns>
    public Matrix2D Add(Matrix2D rhs)
    {
        return new Matrix2D(this.M11 + rhs.M11, this.M12 + rhs.M12,
           this.M21 + rhs.M21, this.M22 + rhs.M22);
    }

    /// <summary>
    /// Subtract another <see cref="Matrix2D"/> from this one.
    /// </summary>
    /// <param name="rhs">The other matrix.</param>
    /// <returns>The resulting matrix.</returns>
    public Matrix2D Subtract(Matrix2D rhs)
    {
        return new Matrix2D(this.M11 - rhs.M11, this.M12 - rhs.M12,
           this.M21 - rhs.M21, this.M22 - rhs.M22);
    }

    /// <summary>
    /// Negate the <see cref="Matrix2D"/>
    /// </summary>
    /// <returns></returns>
    public Matrix2D Negate()
    {
        return new Matrix2D(-this.M11, -this.M12,
           -this.M21, -this.M22);
    }

    /// <summary>
    /// Multiply the <see cref="Matrix2D"/> by a value, negating the right column.
    /// </summary>
    /// <param name="rhs"></param>
    /// <returns></returns>
    public Matrix2D ScaleFlipped(double rhs)
    {
        // Only M12 and M22 change sign. For example, Identity.ScaleFlipped(2) is (2, 0, 0, -2),
        // and the determinant becomes -rhs² times the old one.
        return new Matrix2D(M11 * rhs, -M12 * rhs, M21 * rhs, -M22 * rhs);
    }

    public double Determinant()
    {
        return DeterminantOf(M11, M12, M21, M22);
    }

    public Matrix2D Transpose()
    {
        // Swaps M12 and M21; the diagonal stays in place.
        return new Matrix2D(M11, M21, M12, M22);
    }

    public Matrix2D Inverse()
    {
        double det = Determinant();

        // Only an exactly zero determinant gives Zero. A nearly singular matrix is still inverted
        // and can give very large elements, and a NaN determinant fails this test and gives NaN
        // elements.
        if (det == 0) return Zero;

        var t = 1.0 / det;
        // Swap the diagonal, negate the off-diagonal, then divide by the determinant. For (2, 0,
        // 0, 4): det = 8, t = 0.125, result (0.5, 0, 0, 0.25).
        return t * new Matrix2D(M22, -M12, -M21, M11);
    }

    /// <summary>
    /// Check if the specified matrix is equal to this matrix.
    /// </summary>
    /// <param name="other">The matrix the compare.</param>
    /// <returns>False if the matrices do not match</returns>
    public bool Equals(Matrix2D other)
    {
        return this.EqualsRef(ref other);
    }

    /// <summary>
    /// inner
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool EqualsRef(ref Matrix2D other)
    {
        // Exact double equality with no tolerance: a NaN element makes the matrices unequal, even
        // to themselves, and 0.0 equals -0.0. The ref parameter is only read.
        return (this.M11 == other.M11 &&
           this.M12 == other.M12 &&
           this.M21 == other.M21 &&
           this.M22 == other.M22);
    }

    /// <summary>
    /// Check if two matrices are equal.
    /// </summary>
    /// <param name="a">One matrix</param>
    /// <param name="b">The other</param>
    /// <returns></returns>
    public static bool operator ==(Matrix2D a, Matrix2D b)
    {
        return a.EqualsRef(ref b);
    }

    /// <summary>
    /// Check if two matrices are not equal
    /// </summary>
    /// <param name="a">One matrix</param>
    /// <param name="b">The other</param>
    /// <returns></returns>
    public static bool operator !=(Matrix2D a, Matrix2D b)
    {
        return !a.EqualsRef(ref b);
    }

    /// <summary>
    /// Check if two Matrices are equal.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns>True if they are equal.</returns>
    public static bool AreEqual(Matrix2D a, Matrix2D b)
    {
        return a.Equals(b);
    }

    /// <summary>
    /// Check if the specified object is equal to this Matrix.
    /// </summary>
    /// <param name="obj">The object to check.</param>
    /// <returns>True if they are equal.</returns>
    public override bool Equals(object obj)
    {
        // A null or any other type gives false.
        if (obj is Matrix2D)
        {
            Matrix2D other = (Matrix2D)obj;
            return Equals(other);
        }
        return false;
    }

    /// <summary>
    /// For hashmaps and such.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        // XOR ignores field order, so a matrix and its transpose hash the same, and Identity and
        // Zero both hash to 0. Equal matrices still always get equal hashes.
        return M11.GetHashCode() ^ M12.GetHashCode() ^
               M21.GetHashCode() ^ M22.GetHashCode();
    }
}
