using System;

/// <summary>
/// Represents a 3x3 matrix in homogeneous coordinates.
/// </summary>
internal struct Matrix3x3 : IEquatable<Matrix3x3>
{
    /// <summary>
    /// Translation sits in the bottom row (M31, M32), which matches points used as row vectors (x,
    /// y, 1) multiplied on the left.
    /// </summary>
    public static readonly Matrix3x3 Identity = new Matrix3x3(1, 0, 0, 0, 1, 0, 0, 0, 1);

    /// <summary>
    /// The matrix with all elements zero.
    /// </summary>
    public static readonly Matrix3x3 Zero;

    /// <summary>
    /// The top-left element of this matrix.
    /// </summary>
    public double M11;

    /// <summary>
    /// The top-center element of this matrix.
    /// </summary>
    public double M12;

    /// <summary>
    /// The top-right element of this matrix.
    /// </summary>
    public double M13;

    /// <summary>
    /// The middle-left element of this matrix.
    /// </summary>
    public double M21;

    /// <summary>
    /// The middle-center element of this matrix.
    /// </summary>
    public double M22;

    /// <summary>
    /// The middle-right element of this matrix.
    /// </summary>
    public double M23;

    /// <summary>
    /// The bottom-left element of this matrix.
    /// </summary>
    public double M31;

    /// <summary>
    /// The bottom-center element of this matrix.
    /// </summary>
    public double M32;

    /// <summary>
    /// The bottom-right element of this matrix.
    /// </summary>
    public double M33;

    /// <summary>
    /// Initializes a new instance of this Matrix3x3 struct from three
    /// vectors, one per row.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="c"></param>
    public Matrix3x3(Microsoft.Geospatial.VectorMath.Vector3D a, Microsoft.Geospatial.VectorMath.Vector3D b, Microsoft.Geospatial.VectorMath.Vector3D c)
    {
        // Each vector becomes one row, in the order a, b, c.
        this.M11 = a.X;
        this.M12 = a.Y;
        this.M13 = a.Z;

        this.M21 = b.X;
        this.M22 = b.Y;
        this.M23 = b.Z;

        this.M31 = c.X;
        this.M32 = c.Y;
        this.M33 = c.Z;
    }

    /// <summary>
    /// Initializes a new instance of this Matrix3x3 struct from a
    /// vector, that scales the axis by different amounts.
    /// </summary>
    /// <param name="a"></param>
    public Matrix3x3(Microsoft.Geospatial.VectorMath.Vector3D a)
    {
        // Diagonal matrix: X, Y and Z scale the first, second and third axes, and every
        // off-diagonal element is zero.
        this.M11 = a.X;
        this.M12 = 0;
        this.M13 = 0;

        this.M21 = 0;
        this.M22 = a.Y;
        this.M23 = 0;

        this.M31 = 0;
        this.M32 = 0;
        this.M33 = a.Z;
    }

    /// <summary>
    /// Initializes a new instance of this Matrix3x3 struct from its individual elements.
    /// </summary>
    /// <param name="m11"></param>
    /// <param name="m12"></param>
    /// <param name="m13"></param>
    /// <param name="m21"></param>
    /// <param name="m22"></param>
    /// <param name="m23"></param>
    /// <param name="m31"></param>
    /// <param name="m32"></param>
    /// <param name="m33"></param>
    public Matrix3x3(double m11, double m12, double m13, double m21, double m22, double m23, double m31, double m32, double m33)
    {
        this.M11 = m11;
        this.M12 = m12;
        this.M13 = m13;

        this.M21 = m21;
        this.M22 = m22;
        this.M23 = m23;

        this.M31 = m31;
        this.M32 = m32;
        this.M33 = m33;
    }

    /// <summary>
    /// Initializes a new instance of this Matrix3x3 struct from its individual elements.
    /// </summary>
    /// <param name="array"></param>
    public Matrix3x3(double[] array) : this(array[0], array[1], array[2], array[3], array[4], array[5], array[6], array[7], array[8])
    {
    }

    /// <summary>
    /// Addition operator.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static Matrix3x3 operator +(Matrix3x3 a, Matrix3x3 b)
    {
        return a.Add(b);
    }

    /// <summary>
    /// Subtraction operator.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static Matrix3x3 operator -(Matrix3x3 a, Matrix3x3 b)
    {
        return a.Subtract(b);
    }

    /// <summary>
    /// Negation operator.
    /// </summary>
    /// <param name="a"></param>
    /// <returns></returns>
    public static Matrix3x3 operator -(Matrix3x3 a)
    {
        return a.Negate();
    }

    /// <summary>
    /// A matrix scalar operator.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static Matrix3x3 operator *(Matrix3x3 a, double b)
    {
        return a.Scale(b);
    }

    /// <summary>
    /// A matrix scalar operator.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static Matrix3x3 operator *(double a, Matrix3x3 b)
    {
        return b.Scale(a);
    }

    /// <summary>
    /// A matrix product operator.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static Matrix3x3 operator *(Matrix3x3 a, Matrix3x3 b)
    {
        // Row-by-column product. With row vectors, v * (a * b) equals (v * a) * b, so a acts
        // first: Translation(5, 0) * Rotation(θ) moves a point, then rotates it about the origin.
        return new Matrix3x3((a.M11 * b.M11) + (a.M12 * b.M21) + (a.M13 * b.M31), (a.M11 * b.M12) + (a.M12 * b.M22) + (a.M13 * b.M32), (a.M11 * b.M13) + (a.M12 * b.M23) + (a.M13 * b.M33), (a.M21 * b.M11) + (a.M22 * b.M21) + (a.M23 * b.M31), (a.M21 * b.M12) + (a.M22 * b.M22) + (a.M23 * b.M32), (a.M21 * b.M13) + (a.M22 * b.M23) + (a.M23 * b.M33), (a.M31 * b.M11) + (a.M32 * b.M21) + (a.M33 * b.M31), (a.M31 * b.M12) + (a.M32 * b.M22) + (a.M33 * b.M32), (a.M31 * b.M13) + (a.M32 * b.M23) + (a.M33 * b.M33));
    }

    /// <summary>
    /// Apply a matrix transform to a 2-Vector (e.g. the scene rectangle).
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static Vector2D operator *(Vector2D a, Matrix3x3 b)
    {
        // Treats a as the row (X, Y, 1). The third column is ignored and nothing is divided, so
        // this matches TransformPoint only for affine matrices. For example, (2, 3) *
        // Translation(10, 20) gives (12, 23).
        return new Vector2D(a.X * b.M11 + a.Y * b.M21 + b.M31,
                a.X * b.M12 + a.Y * b.M22 + b.M32);
    }

    /// <summary>
    /// Check if two matrices are equal.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool operator ==(Matrix3x3 a, Matrix3x3 b)
    {
        // Exact element-wise comparison, as in Equals; a NaN element makes the matrices unequal.
        return a.M11 == b.M11 && a.M12 == b.M12 && a.M13 == b.M13 && a.M21 == b.M21 && a.M22 == b.M22 && a.M23 == b.M23 && a.M31 == b.M31 && a.M32 == b.M32 && a.M33 == b.M33;
    }

    /// <summary>
    /// Check if two matrices are not equal.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool operator !=(Matrix3x3 a, Matrix3x3 b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Create the matrix that computes the cross product with a vector.
    /// </summary>
    /// <param name="a"></param>
    /// <returns></returns>
    public static Matrix3x3 CrossProductMatrix(Microsoft.Geospatial.VectorMath.Vector3D a)
    {
        // Antisymmetric. With v as a row vector, v times this matrix gives a × v; for example, a =
        // (0, 0, 1) sends v = (1, 0, 0) to (0, 1, 0).
        return new Matrix3x3(0.0, a.Z, -a.Y, -a.Z, 0.0, a.X, a.Y, -a.X, 0.0);
    }

    /// <summary>
    /// Create translation matrix
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static Matrix3x3 Translation(double a, double b)
    {
        // Offsets go in the bottom row, so (x, y, 1) times this matrix is (x + a, y + b, 1).
        return new Matrix3x3(1.0, 0.0, 0.0, 0.0, 1.0, 0.0, a, b, 1.0);
    }

    /// <summary>
    /// Create scale matrix
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static Matrix3x3 Scaling(double a, double b)
    {
        // Scales x by a and y by b; the homogeneous element stays 1.
        return new Matrix3x3(a, 0.0, 0.0, 0.0, b, 0.0, 0.0, 0.0, 1.0);
    }

    /// <summary>
    /// Create rotation matrix
    /// </summary>
    /// <param name="theta"></param>
    /// <returns></returns>
    public static Matrix3x3 Rotation(double theta)
    {
        double c = Math.Cos(theta); double s = Math.Sin(theta);
        // The 2D rotation fills the upper-left block; with row vectors it turns points
        // counterclockwise by theta radians and leaves the homogeneous coordinate unchanged.
        return new Matrix3x3(c, s, 0, -s, c, 0, 0, 0, 1);
    }

    /// <summary>
    /// Calculates the determinant of a 3D matrix.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="c"></param>
    /// <param name="d"></param>
    /// <param name="e"></param>
    /// <param name="f"></param>
    /// <param name="g"></param>
    /// <param name="h"></param>
    /// <param name="i"></param>
    /// <returns></returns>
    public static double Determinant3(double a, double b, double c, double d, double e, double f, double g, double h,
            double i)
    {
        // Cofactor expansion down the first column of (a b c / d e f / g h i). Each 2x2 minor is
        // passed transposed, which does not change its value. For diag(2, 3, 4) this gives 2 * 12
        // = 24.
        return a * Matrix2D.DeterminantOf(e, h, f, i) - d * Matrix2D.DeterminantOf(b, h, c, i) + g * Matrix2D.DeterminantOf(b, e, c, f);
    }

    /// <summary>
    /// Check if two matrices are equal (==)
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool AreEqual(Matrix3x3 a, Matrix3x3 b)
    {
        return a == b;
    }

    /// <summary>
    /// Return the elements of the matrix as a new array.
    /// </summary>
    /// <returns></returns>
    public double[] ToArray()
    {
        // Row-major order, the same order the double[] constructor reads, so new
        // Matrix3x3(m.ToArray()) equals m. That constructor reads indices 0 to 8 and ignores any
        // further elements.
        return new double[] { M11, M12, M13, M21, M22, M23, M31, M32, M33 };
    }

    /// <summary>
    /// Add a matrix to this one.
    /// </summary>
    /// <param name="a">The other matrix</param>
    /// <returns>The resulting matrix.</returns>
    public Matrix3x3 Add(Matrix3x3 a)
    {
        return new Matrix3x3(this.M11 + a.M11, this.M12 + a.M12, this.M13 + a.M13,
           this.M21 + a.M21, this.M22 + a.M22, this.M23 + a.M23,
           this.M31 + a.M31, this.M32 + a.M32, this.M33 + a.M33);
    }

    /// <summary>
    /// Subtract a matrix from this matrix.
    /// </summary>
    /// <param name="a">The other matrix</param>
    /// <returns>The resulting matrix.</returns>
    public Matrix3x3 Subtract(Matrix3x3 a)
    {
        return new Matrix3x3(this.M11 - a.M11, this.M12 - a.M12, this.M13 - a.M13,
           this.M21 - a.M21, this.M22 - a.M22, this.M23 - a.M23,
           this.M31 - a.M31, this.M32 - a.M32, this.M33 - a.M33);
    }

    /// <summary>
    /// Negate a matrix
    /// </summary>
    /// <returns></returns>
    public Matrix3x3 Negate()
    {
        return new Matrix3x3(-this.M11, -this.M12, -this.M13,
           -this.M21, -this.M22, -this.M23,
           -this.M31, -this.M32, -this.M33);
    }

    /// <summary>
    /// Multiply the matrix by a value
    /// </summary>
    /// <param name="a"></param>
    /// <returns></returns>
    public Matrix3x3 Scale(double a)
    {
        return new Matrix3x3(M11 * a, M12 * a, M13 * a, M21 * a, M22 * a, M23 * a, M31 * a, M32 * a, M33 * a);
    }

    /// <summary>
    /// Return the matrix determinant.
    /// </summary>
    /// <returns></returns>
    public double Determinant()
    {
        return Determinant3(M11, M12, M13, M21, M22, M23, M31, M32, M33);
    }

    /// <summary>
    /// Return the matrix inverse, or the zero matrix if it is singular.
    /// </summary>
    /// <returns></returns>
    public Matrix3x3 Inverse()
    {
        double det = Determinant();

        // Only an exactly zero determinant gives Zero; a nearly singular matrix is still inverted
        // and can produce very large elements.
        if (det == 0) return Zero;

        // Inverse is adjugate over determinant. For diag(2, 3, 4): adjugate diag(12, 8, 6), det
        // 24, inverse diag(0.5, 1/3, 0.25).
        return 1.0 / det * this.Adjugate();
    }

    /// <summary>
    /// Check if the specified matrix is equal to this matrix.
    /// </summary>
    /// <param name="other">The matrix the compare.</param>
    /// <returns>False if the matrices do not match</returns>
    public bool Equals(Matrix3x3 other)
    {
        return this.M11 == other.M11 && this.M12 == other.M12 && this.M13 == other.M13 && this.M21 == other.M21 && this.M22 == other.M22 && this.M23 == other.M23 && this.M31 == other.M31 && this.M32 == other.M32 && this.M33 == other.M33;
    }

    /// <summary>
    /// inner
    /// </summary>
    /// <param name="a"></param>
    /// <returns></returns>
    public bool EqualsRef(ref Matrix3x3 a)
    {
        // Reads a by reference without changing it; same exact comparison as Equals.
        return this.M11 == a.M11 && this.M12 == a.M12 && this.M13 == a.M13 && this.M21 == a.M21 && this.M22 == a.M22 && this.M23 == a.M23 && this.M31 == a.M31 && this.M32 == a.M32 && this.M33 == a.M33;
    }

    /// <summary>
    /// Check if the specified object is equal to this Matrix.
    /// </summary>
    /// <param name="obj">The object to check.</param>
    /// <returns>True if they are equal.</returns>
    public override bool Equals(object obj)
    {
        // A null or any other type gives false.
        if (obj is Matrix3x3)
        {
            Matrix3x3 a = (Matrix3x3)obj;
            return this.EqualsRef(ref a);
        }
        return false;
    }

    /// <summary>
    /// For hashmaps and such.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        // XOR ignores position, so a matrix and its transpose hash the same. Equal matrices still
        // always get equal hashes.
        return M11.GetHashCode() ^ M12.GetHashCode() ^ M13.GetHashCode() ^
               M21.GetHashCode() ^ M22.GetHashCode() ^ M23.GetHashCode() ^
               M31.GetHashCode() ^ M32.GetHashCode() ^ M33.GetHashCode();
    }

    /// <summary>
    /// Return the matrix transpose.
    /// </summary>
    /// <returns></returns>
    public Matrix3x3 Transpose()
    {
        return new Matrix3x3(M11, M21, M31,
                            M12, M22, M32,
                            M13, M23, M33);
    }

    /// <summary>
    /// Apply a perspective matrix transform to a 2-vector (e.g. the scene rectangle).
    /// </summary>
    /// <param name="a"></param>
    /// <returns></returns>
    public Vector2D TransformPoint(Vector2D a)
    {
        // Homogeneous divide by w = X*M13 + Y*M23 + M33. For an affine matrix (third column 0, 0,
        // 1) w is 1 and the result equals a * this. When w is 0 the double division gives
        // infinities or NaN rather than throwing.
        double scale = 1 / (a.X * M13 + a.Y * M23 + M33);
        return new Vector2D((a.X * M11 + a.Y * M21 + M31) * scale, (a.X * M12 + a.Y * M22 + M32) * scale);
    }

    /// <summary>
    /// Return the matrix adjugate.
    /// For each element, calculate the determinant of the matrix that
    /// remains when the element's row and column have been eliminated.
    /// </summary>
    /// <returns></returns>
    public Matrix3x3 Adjugate()
    {
        // Transposed cofactor matrix: entry (i, j) is the signed minor of element (j, i), so this
        // times Adjugate() is Determinant() times Identity. The -1.0 factors supply the
        // checkerboard signs.
        return new Matrix3x3(Matrix2D.DeterminantOf(M22, M32, M23, M33),
            -1.0 * Matrix2D.DeterminantOf(M12, M32, M13, M33),
            Matrix2D.DeterminantOf(M12, M22, M13, M23),
            -1.0 * Matrix2D.DeterminantOf(M21, M31, M23, M33),
            Matrix2D.DeterminantOf(M11, M31, M13, M33),
            -1.0 * Matrix2D.DeterminantOf(M11, M21, M13, M23),
            Matrix2D.DeterminantOf(M21, M31, M22, M32),
            -1.0 * Matrix2D.DeterminantOf(M11, M31, M12, M32),
            Matrix2D.DeterminantOf(M11, M21, M12, M22));
    }
}
