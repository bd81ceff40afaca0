using System;
using System.Globalization;
using Microsoft.Geospatial.VectorMath;

/// <summary>
/// Represents a 3D vector of floats (X, Y, Z).
/// </summary>
internal struct Vector3F
{
    /// <summary>The zero vector.</summary>
    public static readonly Vector3F Unset;

    public static readonly Vector3F MaxValue = new Vector3F(float.MaxValue, float.MaxValue, float.MaxValue);

    public static readonly Vector3F MinValue = new Vector3F(float.MinValue, float.MinValue, float.MinValue);

    public float X;

    public float Y;

    public float Z;

    public Vector3F(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public Vector3F(Vector3D v)
        : this((float)v.X, (float)v.Y, (float)v.Z)
    {
    }

    public float LengthSquared() { return X * X + Y * Y + Z * Z; }

    public float Length() { return (float)Math.Sqrt(LengthSquared()); }

    public void NormalizeInPlace()
    {
        float scale = 1f / Length();
        X *= scale;
        Y *= scale;
        Z *= scale;
    }

    public Vector3D ToVector3D() { return new Vector3D(X, Y, Z); }

    public bool WithinTolerance(Vector3F other, float tolerance)
    {
        return Math.Abs(X - other.X) <= tolerance && Math.Abs(Y - other.Y) <= tolerance && Math.Abs(Z - other.Z) <= tolerance;
    }

    public bool EqualsByRef(ref Vector3F other) { return X == other.X && Y == other.Y && Z == other.Z; }

    public override bool Equals(object obj) { return obj is Vector3F other && EqualsByRef(ref other); }

    public override int GetHashCode() { return HashCode.Combine(X, Y, Z); }

    public override string ToString()
    {
        return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", X, Y, Z);
    }

    public static float Dot(Vector3F a, Vector3F b) { return DotByRef(ref a, ref b); }

    public static float DotByRef(ref Vector3F a, ref Vector3F b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

    public static Vector3F CrossByRef(ref Vector3F a, ref Vector3F b)
    {
        return new Vector3F(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
    }

    public static Vector3F SubtractByRef(ref Vector3F a, ref Vector3F b) { return new Vector3F(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }

    public static Vector3F Scale(Vector3F v, float scale) { return new Vector3F(v.X * scale, v.Y * scale, v.Z * scale); }

    public static float DistanceByRef(ref Vector3F a, ref Vector3F b) { return (float)Math.Sqrt(DistanceSquaredByRef(ref a, ref b)); }

    public static float DistanceSquaredByRef(ref Vector3F a, ref Vector3F b)
    {
        float dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
        return dx * dx + dy * dy + dz * dz;
    }

    public static Vector3F operator +(Vector3F a, Vector3F b) { return new Vector3F(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }

    public static Vector3F operator -(Vector3F a, Vector3F b) { return SubtractByRef(ref a, ref b); }

    public static Vector3F operator +(Vector3F v, float d) { return new Vector3F(v.X + d, v.Y + d, v.Z + d); }

    public static Vector3F operator -(Vector3F v, float d) { return new Vector3F(v.X - d, v.Y - d, v.Z - d); }

    public static Vector3F operator *(Vector3F v, float scale) { return Scale(v, scale); }

    public static Vector3F operator *(float scale, Vector3F v) { return Scale(v, scale); }

    public static Vector3F operator /(Vector3F v, float divisor) { return new Vector3F(v.X / divisor, v.Y / divisor, v.Z / divisor); }

    public static bool operator ==(Vector3F a, Vector3F b) { return a.EqualsByRef(ref b); }

    public static bool operator !=(Vector3F a, Vector3F b) { return !a.EqualsByRef(ref b); }
}
