using System;
using System.Globalization;

namespace Microsoft.Geospatial.VectorMath
{
    /// <summary>
    /// Represents a 3D vector of doubles (X, Y, Z).
    /// </summary>
    public struct Vector3D : IEquatable<Vector3D>
    {
        public static readonly Vector3D Zero;

        public static readonly Vector3D MaxValue = new Vector3D(double.MaxValue, double.MaxValue, double.MaxValue);

        public static readonly Vector3D MinValue = new Vector3D(double.MinValue, double.MinValue, double.MinValue);

        public static readonly Vector3D UnitZ = new Vector3D(0, 0, 1);

        public double X;

        public double Y;

        public double Z;

        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double this[int index]
        {
            get { return index == 0 ? X : (index == 1 ? Y : Z); }
            set
            {
                if (index == 0) X = value;
                else if (index == 1) Y = value;
                else Z = value;
            }
        }

        public double Length() { return Math.Sqrt(LengthSq()); }

        public double LengthSq() { return X * X + Y * Y + Z * Z; }

        /// <summary>Normalizes this vector in place.</summary>
        public void Normalize()
        {
            MultiplyBy(1.0 / Length());
        }

        public void MultiplyBy(double scale)
        {
            X *= scale;
            Y *= scale;
            Z *= scale;
        }

        public double Dot(Vector3D other) { return Dot(ref this, ref other); }

        public bool NearlyEquals(Vector3D other, double epsilon)
        {
            return Math.Abs(X - other.X) <= epsilon && Math.Abs(Y - other.Y) <= epsilon && Math.Abs(Z - other.Z) <= epsilon;
        }

        public bool Equals(ref Vector3D other) { return X == other.X && Y == other.Y && Z == other.Z; }

        public bool Equals(Vector3D other) { return Equals(ref other); }

        public override bool Equals(object obj) { return obj is Vector3D other && Equals(ref other); }

        public override int GetHashCode() { return HashCode.Combine(X, Y, Z); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", X, Y, Z);
        }

        public static double Dot(Vector3D a, Vector3D b) { return Dot(ref a, ref b); }

        public static double Dot(ref Vector3D a, ref Vector3D b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public static Vector3D Cross(Vector3D a, Vector3D b) { return Cross(ref a, ref b); }

        public static Vector3D Cross(ref Vector3D a, ref Vector3D b)
        {
            return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static Vector3D Add(Vector3D a, Vector3D b) { return Add(ref a, ref b); }

        public static Vector3D Add(ref Vector3D a, ref Vector3D b) { return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }

        public static Vector3D Subtract(Vector3D a, Vector3D b) { return Subtract(ref a, ref b); }

        public static Vector3D Subtract(ref Vector3D a, ref Vector3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }

        public static Vector3D Multiply(Vector3D v, double scale) { return Multiply(ref v, scale); }

        public static Vector3D Multiply(ref Vector3D v, double scale) { return new Vector3D(v.X * scale, v.Y * scale, v.Z * scale); }

        public static double Distance(ref Vector3D a, ref Vector3D b) { return Math.Sqrt(DistanceSq(ref a, ref b)); }

        public static double DistanceSq(ref Vector3D a, ref Vector3D b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y, dz = a.Z - b.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>Returns a normalized copy of the vector.</summary>
        public static Vector3D Normalize(Vector3D v)
        {
            v.Normalize();
            return v;
        }

        /// <summary>Transforms a point by the matrix, translation included.</summary>
        public static Vector3D Transform(ref Vector3D v, ref Matrix4x42 m)
        {
            return new Vector3D(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }

        /// <summary>Transforms a direction or normal by the matrix, without the translation.</summary>
        public static Vector3D TransformNormal(Vector3D v, Matrix4x42 m)
        {
            return new Vector3D(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
        }

        public static Vector3D operator +(Vector3D a, Vector3D b) { return Add(ref a, ref b); }

        public static Vector3D operator -(Vector3D a, Vector3D b) { return Subtract(ref a, ref b); }

        public static Vector3D operator -(Vector3D v) { return new Vector3D(-v.X, -v.Y, -v.Z); }

        public static Vector3D operator +(Vector3D v, double d) { return new Vector3D(v.X + d, v.Y + d, v.Z + d); }

        public static Vector3D operator -(Vector3D v, double d) { return new Vector3D(v.X - d, v.Y - d, v.Z - d); }

        public static Vector3D operator *(Vector3D v, double scale) { return Multiply(ref v, scale); }

        public static Vector3D operator *(double scale, Vector3D v) { return Multiply(ref v, scale); }

        public static Vector3D operator /(Vector3D v, double divisor) { return new Vector3D(v.X / divisor, v.Y / divisor, v.Z / divisor); }

        /// <summary>Row vector times matrix (a point: translation included).</summary>
        public static Vector3D operator *(Vector3D v, Matrix4x42 m) { return Transform(ref v, ref m); }

        public static bool operator ==(Vector3D a, Vector3D b) { return a.Equals(ref b); }

        public static bool operator !=(Vector3D a, Vector3D b) { return !a.Equals(ref b); }
    }
}
