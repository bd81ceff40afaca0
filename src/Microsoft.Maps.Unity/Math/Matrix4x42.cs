using System;
using Microsoft.Geospatial.VectorMath;

/// <summary>
/// A 4x4 matrix of doubles. Vectors are rows multiplied on the left; the translation is in M41..M43.
/// </summary>
public struct Matrix4x42 : IEquatable<Matrix4x42>
{
    public static readonly Matrix4x42 Zero;

    public double M11, M12, M13, M14;
    public double M21, M22, M23, M24;
    public double M31, M32, M33, M34;
    public double M41, M42, M43, M44;

    public Matrix4x42(
        double m11, double m12, double m13, double m14,
        double m21, double m22, double m23, double m24,
        double m31, double m32, double m33, double m34,
        double m41, double m42, double m43, double m44)
    {
        M11 = m11; M12 = m12; M13 = m13; M14 = m14;
        M21 = m21; M22 = m22; M23 = m23; M24 = m24;
        M31 = m31; M32 = m32; M33 = m33; M34 = m34;
        M41 = m41; M42 = m42; M43 = m43; M44 = m44;
    }

    /// <summary>The element at a row and column (0..3), the fields being laid out row by row.</summary>
    public unsafe double GetElement(int row, int column)
    {
        fixed (double* m = &M11)
        {
            return m[row * 4 + column];
        }
    }

    public unsafe void SetElement(int row, int column, double value)
    {
        fixed (double* m = &M11)
        {
            m[row * 4 + column] = value;
        }
    }

    public static Matrix4x42 CreateTranslation(Vector3D position)
    {
        return new Matrix4x42(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, position.X, position.Y, position.Z, 1);
    }

    /// <summary>Transforms a point and divides by the resulting w.</summary>
    public Vector3D TransformPerspective(Vector3D v)
    {
        double w = v.X * M14 + v.Y * M24 + v.Z * M34 + M44;
        return new Vector3D(
            (v.X * M11 + v.Y * M21 + v.Z * M31 + M41) / w,
            (v.X * M12 + v.Y * M22 + v.Z * M32 + M42) / w,
            (v.X * M13 + v.Y * M23 + v.Z * M33 + M43) / w);
    }

    /// <summary>Returns the inverse of the matrix, or <see cref="Zero"/> when it is singular.</summary>
    public static Matrix4x42 Invert(Matrix4x42 m)
    {
        double s0 = m.M11 * m.M22 - m.M21 * m.M12;
        double s1 = m.M11 * m.M23 - m.M21 * m.M13;
        double s2 = m.M11 * m.M24 - m.M21 * m.M14;
        double s3 = m.M12 * m.M23 - m.M22 * m.M13;
        double s4 = m.M12 * m.M24 - m.M22 * m.M14;
        double s5 = m.M13 * m.M24 - m.M23 * m.M14;
        double c5 = m.M33 * m.M44 - m.M43 * m.M34;
        double c4 = m.M32 * m.M44 - m.M42 * m.M34;
        double c3 = m.M32 * m.M43 - m.M42 * m.M33;
        double c2 = m.M31 * m.M44 - m.M41 * m.M34;
        double c1 = m.M31 * m.M43 - m.M41 * m.M33;
        double c0 = m.M31 * m.M42 - m.M41 * m.M32;
        double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
        if (det == 0 || double.IsNaN(det))
        {
            return Zero;
        }

        double k = 1.0 / det;
        return new Matrix4x42(
            (m.M22 * c5 - m.M23 * c4 + m.M24 * c3) * k,
            (-m.M12 * c5 + m.M13 * c4 - m.M14 * c3) * k,
            (m.M42 * s5 - m.M43 * s4 + m.M44 * s3) * k,
            (-m.M32 * s5 + m.M33 * s4 - m.M34 * s3) * k,
            (-m.M21 * c5 + m.M23 * c2 - m.M24 * c1) * k,
            (m.M11 * c5 - m.M13 * c2 + m.M14 * c1) * k,
            (-m.M41 * s5 + m.M43 * s2 - m.M44 * s1) * k,
            (m.M31 * s5 - m.M33 * s2 + m.M34 * s1) * k,
            (m.M21 * c4 - m.M22 * c2 + m.M24 * c0) * k,
            (-m.M11 * c4 + m.M12 * c2 - m.M14 * c0) * k,
            (m.M41 * s4 - m.M42 * s2 + m.M44 * s0) * k,
            (-m.M31 * s4 + m.M32 * s2 - m.M34 * s0) * k,
            (-m.M21 * c3 + m.M22 * c1 - m.M23 * c0) * k,
            (m.M11 * c3 - m.M12 * c1 + m.M13 * c0) * k,
            (-m.M41 * s3 + m.M42 * s1 - m.M43 * s0) * k,
            (m.M31 * s3 - m.M32 * s1 + m.M33 * s0) * k);
    }

    public static Matrix4x42 operator *(Matrix4x42 a, Matrix4x42 b)
    {
        return new Matrix4x42(
            a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41,
            a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
            a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43,
            a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
            a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41,
            a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
            a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43,
            a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
            a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41,
            a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
            a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43,
            a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
            a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41,
            a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
            a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43,
            a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44);
    }

    public bool Equals(Matrix4x42 o)
    {
        return M11 == o.M11 && M12 == o.M12 && M13 == o.M13 && M14 == o.M14
            && M21 == o.M21 && M22 == o.M22 && M23 == o.M23 && M24 == o.M24
            && M31 == o.M31 && M32 == o.M32 && M33 == o.M33 && M34 == o.M34
            && M41 == o.M41 && M42 == o.M42 && M43 == o.M43 && M44 == o.M44;
    }

    public override bool Equals(object obj) { return obj is Matrix4x42 other && Equals(other); }

    public override int GetHashCode() { return HashCode.Combine(M11, M22, M33, M44, M41, M42, M43); }

    public static bool operator ==(Matrix4x42 a, Matrix4x42 b) { return a.Equals(b); }

    public static bool operator !=(Matrix4x42 a, Matrix4x42 b) { return !a.Equals(b); }
}
