using System;
using Microsoft.Geospatial.VectorMath;

/// <summary>
/// A quaternion with double precision components.
/// </summary>
[Serializable]
public struct Quaternion : IEquatable<Quaternion>
{
    /// <summary>
    /// The X component.
    /// </summary>
    public double X;
    /// <summary>
    /// The Y component.
    /// </summary>
    public double Y;
    /// <summary>
    /// The Z component.
    /// </summary>
    public double Z;
    /// <summary>
    /// The W (scalar) component.
    /// </summary>
    public double W;

    /// <summary> Initializes a new instance of the <see cref="Quaternion" /> struct. </summary>
    /// <param name="x"> The x. </param>
    /// <param name="y"> The y. </param>
    /// <param name="z"> The z. </param>
    /// <param name="w"> The w. </param>
    public Quaternion(double x, double y, double z, double w)
    {
        this.X = x;
        this.Y = y;
        this.Z = z;
        this.W = w;
    }

    /// <summary> Initializes a new instance of the <see cref="Quaternion" /> struct with W being 0. </summary>
    /// <param name="v"> The v. </param>
    public Quaternion(Vector3D v)
    {
        this.X = v.X;
        this.Y = v.Y;
        this.Z = v.Z;
        this.W = 0;
    }

    /// <summary>
    /// Component-wise in-place quaternion addition operator.
    /// </summary>
    /// <param name="other">Quaternion to add.</param>
    public void AddInPlace(Quaternion other)
    {
        this.W += other.W;
        this.X += other.X;
        this.Y += other.Y;
        this.Z += other.Z;
    }

    /// <summary>
    /// Component-wise quaternion addition operator.
    /// </summary>
    /// <param name="a">the left side.</param>/// <param name="b">the right side.</param>
    /// <returns>a + b</returns>
    public static Quaternion Add(Quaternion a, Quaternion b)
    {
        return new Quaternion(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
    }

    /// <summary>
    /// Component-wise quaternion addition operator.
    /// </summary>
    /// <param name="a">the left side.</param>/// <param name="b">the right side.</param>
    /// <returns>a + b</returns>
    public static Quaternion operator +(Quaternion a, Quaternion b)
    {
        return new Quaternion(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
    }

    /// <summary>
    /// Component-wise in-place quaternion subtraction operator.
    /// </summary>
    /// <param name="other">Quaternion to subtract.</param>
    public void SubtractInPlace(Quaternion other)
    {
        this.W -= other.W;
        this.X -= other.X;
        this.Y -= other.Y;
        this.Z -= other.Z;
    }

    /// <summary>
    /// Component-wise quaternion subtraction operator.
    /// </summary>
    /// <param name="a">the left side.</param>/// <param name="b">the right side.</param>
    /// <returns>a - b</returns>
    public static Quaternion Subtract(Quaternion a, Quaternion b)
    {
        return new Quaternion(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
    }

    /// <summary>
    /// Component-wise quaternion subtraction operator.
    /// </summary>
    /// <param name="a">the left side.</param>/// <param name="b">the right side.</param>
    /// <returns>a - b</returns>
    public static Quaternion operator -(Quaternion a, Quaternion b)
    {
        return new Quaternion(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
    }

    /// <summary>
    /// Quaternion multiplication with the operands swapped.
    /// </summary>
    /// <param name="a">the left side.</param>/// <param name="b">the right side.</param>
    /// <returns>b * a</returns>
    public static Quaternion ReverseMultiply(Quaternion a, Quaternion b)
    {
        return Multiply(b, a);
    }

    /// <summary>
    /// Quaternion multiplication operator.
    /// </summary>
    /// <param name="a">the left side.</param>/// <param name="b">the right side.</param>
    /// <returns>a * b</returns>
    public static Quaternion Multiply(Quaternion a, Quaternion b)
    {
        return new Quaternion(
            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
            a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
            a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X,
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
    }

    /// <summary>
    /// Quaternion multiplication operator.
    /// </summary>
    /// <param name="a">the left side.</param>/// <param name="b">the right side.</param>
    /// <returns>a * b</returns>
    public static Quaternion operator *(Quaternion a, Quaternion b)
    {
        return Multiply(a, b);
    }

    /// <summary>
    /// Scales each component of a quaternion.
    /// </summary>
    /// <param name="a">the quaternion.</param>/// <param name="b">the scale.</param>
    /// <returns>a * b</returns>
    public static Quaternion operator *(Quaternion a, double b)
    {
        return new Quaternion(a.X * b, a.Y * b, a.Z * b, a.W * b);
    }

    /// <summary>
    /// The conjugate of a quaternion.
    /// </summary>
    /// <param name="q">quaternion to conjugate</param>
    /// <returns>The conjugate of q.</returns>
    public static Quaternion Conjugate(Quaternion q)
    {
        return new Quaternion(-q.X, -q.Y, -q.Z, q.W);
    }

    /// <summary>
    /// Inner-product (a.K.a. dot product) quaternion operator.
    /// </summary>
    /// <param name="a">the left side.</param>/// <param name="b">the right side.</param>
    /// <returns>a <dot> b</returns>
    public static double Dot(Quaternion a, Quaternion b)
    {
        return (a.W * b.W) + (a.X * b.X) + (a.Y * b.Y) + (a.Z * b.Z);
    }

    /// <summary>
    /// The magnitude operator for a quaternion.
    /// </summary>
    /// <returns>|a|.</returns>
    public double Length()
    {
        return Math.Sqrt((this.X * this.X) + (this.Y * this.Y) + (this.Z * this.Z) + (this.W * this.W));
    }

    /// <summary>
    /// The magnitude operator for a quaternion.
    /// </summary>
    /// <param name="a">the Quaternion.</param>
    /// <returns>|a|</returns>
    public static double Magnitude(Quaternion a)
    {
        return Math.Sqrt((a.X * a.X) + (a.Y * a.Y) + (a.Z * a.Z) + (a.W * a.W));
    }

    /// <summary>
    /// The normalize operator for a quaternion.
    /// Sets a quaternion to unit sized.
    /// </summary>
    public void NormalizeInPlace()
    {
        double mag = 1 / this.Length();
        this.X *= mag;
        this.Y *= mag;
        this.Z *= mag;
        this.W *= mag;
    }

    /// <summary>
    /// The normalize operator for a quaternion.
    /// Sets a quaternion to unit sized.
    /// </summary>
    /// <param name="a">the Quaternion.</param>
    /// <returns>a ||a||.</returns>
    public static Quaternion Normalized(Quaternion a)
    {
        double mag = 1 / Magnitude(a);
        return new Quaternion(a.X * mag, a.Y * mag, a.Z * mag, a.W * mag);
    }

    /// <summary>
    /// Converts a rotation matrix to a quaternion.
    /// </summary>
    /// <param name="m">Matrix to convert to a Quaternion.</param>
    /// <returns>Resulting Quaternion.</returns>
    public static Quaternion FromMatrix(Matrix4x42 m)
    {
        Quaternion q = Quaternion.Identity;

        if (m.M11 + m.M22 + m.M33 > 0d)
        {
            q.W = Math.Sqrt(1d + m.M11 + m.M22 + m.M33) / 2d;

            double t = q.W * 4;
            q.X = (m.M23 - m.M32) / t;
            q.Y = (m.M31 - m.M13) / t;
            q.Z = (m.M12 - m.M21) / t;
        }
        else if (m.M11 >= m.M22 && m.M11 >= m.M33)
        {
            q.X = Math.Sqrt(1d + m.M11 - m.M22 - m.M33) / 2d;

            double t = q.X * 4;
            q.W = (m.M23 - m.M32) / t;
            q.Y = (m.M12 + m.M21) / t;
            q.Z = (m.M31 + m.M13) / t;
        }
        else if (m.M22 >= m.M33)
        {
            q.Y = Math.Sqrt(1d - m.M11 + m.M22 - m.M33) / 2d;

            double t = q.Y * 4;
            q.W = (m.M31 - m.M13) / t;
            q.X = (m.M12 + m.M21) / t;
            q.Z = (m.M23 + m.M32) / t;
        }
        else
        {
            q.Z = Math.Sqrt(1d - m.M11 - m.M22 + m.M33) / 2d;

            double t = q.Z * 4;
            q.W = (m.M12 - m.M21) / t;
            q.X = (m.M31 + m.M13) / t;
            q.Y = (m.M23 + m.M32) / t;
        }

        return q;
    }

    /// <summary>
    /// Creates the quaternion that rotates one vector onto another.
    /// </summary>
    /// <param name="u">From vector.</param>
    /// <param name="v">To vector.</param>
    /// <returns>Resulting Quaternion.</returns>
    public static Quaternion FromVectorPair(Vector3D u, Vector3D v)
    {
        u.Normalize();
        v.Normalize();
        Vector3D w = Vector3D.Add(ref u, ref v);
        w.Normalize();

        Vector3D c = Vector3D.Cross(ref u, ref w);
        Quaternion q = new Quaternion(c.X, c.Y, c.Z, Vector3D.Dot(ref u, ref w));

        return q;
    }

    /// <summary>
    /// Creates a quaternion for the given rotation, Angle is in radians.
    /// </summary>
    /// <param name="axis">the axis to rotate around.</param>
    /// <param name="angle">The angle to rotate.</param>
    /// <returns>Resulting Quaternion.</returns>
    public static Quaternion FromAxisAngle(Vector3D axis, double angle)
    {
        Quaternion q;

        double angle2 = angle * 0.5;
        double s = Math.Sin(angle2);
        double mag = axis.Length();

        q.X = s * axis.X / mag;
        q.Y = s * axis.Y / mag;
        q.Z = s * axis.Z / mag;
        q.W = Math.Cos(angle2);

        return q;
    }

    /// <summary>
    /// Rotates a 3D vector by a quaternion.
    /// </summary>
    /// <param name="v">The 3D vector.</param>
    /// <param name="q">The quaternion.</param>
    /// <returns>The rotated vector.</returns>
    public static Vector3D Rotate(Vector3D v, Quaternion q)
    {
        Quaternion qv = Multiply(Multiply(q, new Quaternion(v)), Conjugate(q));
        return new Vector3D(qv.X, qv.Y, qv.Z);
    }

    /// <summary>
    /// Spherical interpolation operator for quaternions.
    /// </summary>
    /// <param name="a">the Quaternion start.</param>
    /// <param name="b">the Quaternion end.</param>
    /// <param name="percent">the percent between 0 and 1.</param>
    /// <returns>Resulting Quaternion.</returns>
    public static Quaternion Slerp(Quaternion a, Quaternion b, double percent)
    {
        double innerProduct = Dot(a, b);

        if (innerProduct < 0d)
        {
            // We want to go the opposite way, so flip it really quick
            b *= -1d;
            innerProduct = -innerProduct;
        }

        // check and see how wide of an angle this is, if under a certain amount, we can just lerp it normally
        if (innerProduct > 0.9995)
        {
            return Normalized(a + ((b - a) * percent));
        }
        else
        {
            double theta = Math.Acos(innerProduct) * percent; // How far we want to spin?
            Quaternion denom = Normalized(b - (a * innerProduct));

            // Rotate around get the normal of the two quaternions
            return (a * Math.Cos(theta)) + (denom * Math.Sin(theta));
        }
    }

    /// <summary> Determines whether two <see cref="Quaternion" />s are equal. </summary>
    /// <param name="a"> The a. </param>
    /// <param name="b"> The b. </param>
    /// <returns> equal or not </returns>
    public static bool operator ==(Quaternion a, Quaternion b)
    {
        return (a.X == b.X) && (a.Y == b.Y) && (a.Z == b.Z) && (a.W == b.W);
    }

    /// <summary> Determines whether two <see cref="Quaternion" />s are different. </summary>
    /// <param name="a"> The a. </param>
    /// <param name="b"> The b. </param>
    /// <returns> different or not </returns>
    public static bool operator !=(Quaternion a, Quaternion b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Checks whether the <see cref="Quaternion"/> is equal to another.
    /// </summary>
    /// <param name="other">Another <see cref="Quaternion"/> to be compared.</param>
    /// <returns>Whether the <see cref="Quaternion"/>s are equal</returns>
    public bool Equals(Quaternion other)
    {
        return this == other;
    }

    /// <summary>
    /// Checks whether the <see cref="Quaternion"/> is equal to an Object.
    /// </summary>
    /// <param name="obj">An object to be compared.</param>
    /// <returns>Whether the object is a <see cref="Quaternion"/> and they are equal</returns>
    public override bool Equals(Object obj)
    {
        if (!(obj is Quaternion))
        {
            return false;
        }

        Quaternion other = (Quaternion)obj;
        return this.Equals(other);
    }
    /// <summary> The hashcode for Quaternion that is used by some collections</summary>
    /// <returns> Returns the hashcode for the class Quaternion. </returns>
    public override int GetHashCode()
    {
        return this.X.GetHashCode() ^ this.Y.GetHashCode() ^ this.Z.GetHashCode() ^ this.W.GetHashCode();
    }

    /// <summary> Use to represent Quaternion in a string format</summary>
    /// <returns>Returns the information for x, y, z and W in the form of { W = , X = , Y = , Z =  }</returns>
    public override string ToString()
    {
        return string.Format("{{W={0},X={1},Y={2},Z={3}}}", this.W, this.X, this.Y, this.Z);
    }

    /// <summary>
    /// Adds values together.
    /// </summary>
    /// <param name="other">The Quaternion being added.</param>
    /// <returns> Returns a Quaternion that is a sum of two Quaternions </returns>
    public Quaternion Plus(Quaternion other)
    {
        return new Quaternion(this.X + other.X, this.Y + other.Y, this.Z + other.Z, this.W + other.W);
    }

    /// <summary>
    /// Subtracts values.
    /// </summary>
    /// <param name="other">The Quaternion being subtracted.</param>
    /// <returns> Returns a Quaternion that is a difference of two Quaternions </returns>
    public Quaternion Minus(Quaternion other)
    {
        return new Quaternion(this.X - other.X, this.Y - other.Y, this.Z - other.Z, this.W - other.W);
    }

    /// <summary>
    /// Scales the quaternion.
    /// </summary>
    /// <param name="scale"> The value to scale each of the variables with.</param>
    /// <returns> Returns an instance of Quaternion. </returns>
    public Quaternion Scale(double scale)
    {
        return new Quaternion(this.X * scale, this.Y * scale, this.Z * scale, this.W * scale);
    }

    /// <summary>
    /// Multiplies this quaternion by the inverse of another.
    /// </summary>
    /// <param name="other"> The quaternion to divide by.</param>
    /// <returns> Returns an instance of Quaternion. </returns>
    public Quaternion Divide(Quaternion other)
    {
        return Multiply(this, other.Inverse());
    }

    /// <summary>
    /// Negates the quaternion.
    /// </summary>
    /// <returns> Returns an instance of Quaternion. </returns>
    public Quaternion Negate()
    {
        return new Quaternion(-this.X, -this.Y, -this.Z, -this.W);
    }

    /// <summary>
    /// Computes the inverse of the quaternion.
    /// </summary>
    /// <returns> Returns an instance of Quaternion. </returns>
    public Quaternion Inverse()
    {
        double mag = 1d / Dot(this, this);

        return new Quaternion(-this.X * mag, -this.Y * mag, -this.Z * mag, this.W * mag);
    }

    /// <summary>
    /// Functionally the same as calling <see cref="Math.Min(double,double)"/> 
    /// for each element.
    /// </summary>
    /// <param name="other"><see cref="Quaternion"/> to compare to.</param>
    /// <returns>A <see cref="Quaternion"/> whose individual members are the smallest of the two individual members.</returns>
    public Quaternion Min(Quaternion other)
    {
        return new Quaternion(Math.Min(this.X, other.X), Math.Min(this.Y, other.Y), Math.Min(this.Z, other.Z), Math.Min(this.W, other.W));
    }

    /// <summary>
    /// Functionally the same as calling <see cref="Math.Max(double,double)"/> 
    /// for each element.
    /// </summary>
    /// <param name="other"><see cref="Quaternion"/> to compare to.</param>
    /// <returns>A <see cref="Quaternion"/> whose individual members are the largest of the two individual members.</returns>
    public Quaternion Max(Quaternion other)
    {
        return new Quaternion(Math.Max(this.X, other.X), Math.Max(this.Y, other.Y), Math.Max(this.Z, other.Z), Math.Max(this.W, other.W));
    }

    /// <summary>
    /// Returns a <see cref="Quaternion"/> whose elements are based on the interpolation between of each corresponding element.
    /// </summary>
    /// <param name="other"><see cref="Quaternion"/> to interpolate towards to.</param>
    /// <param name="fractionOfDistance">The value to multiply the difference of each pair of elements by.</param>
    /// <returns>
    /// A <see cref="Quaternion"/> such that 0.0 returns the original <see cref="Quaternion"/>, 1.0 returns the 
    /// <paramref name="other"/> and numbers in-between return a mix of the two.
    /// </returns>
    public Quaternion Lerp(Quaternion other, double fractionOfDistance)
    {
        return new Quaternion(
            this.X + ((other.X - this.X) * fractionOfDistance),
            this.Y + ((other.Y - this.Y) * fractionOfDistance),
            this.Z + ((other.Z - this.Z) * fractionOfDistance),
            this.W + ((other.W - this.W) * fractionOfDistance));
    }

    /// <summary>
    /// Gets the minimum of any element in this <see cref="Quaternion"/>.
    /// </summary>
    /// <returns>The smallest element.</returns>
    public double MinComponent()
    {
        return Math.Min(Math.Min(this.X, this.Y), Math.Min(this.Z, this.W));
    }

    /// <summary>
    /// Gets the maximum of any element in this <see cref="Quaternion"/>.
    /// </summary>
    /// <returns>The largest element.</returns>
    public double MaxComponent()
    {
        return Math.Max(Math.Max(this.X, this.Y), Math.Max(this.Z, this.W));
    }

    /// <summary>
    /// Gets the smallest absolute value of any component of this <see cref="Quaternion"/>.
    /// </summary>
    /// <returns>The smallest magnitude.</returns>
    public double MinAbsComponent()
    {
        return Math.Min(Math.Min(Math.Abs(this.X), Math.Abs(this.Y)), Math.Min(Math.Abs(this.Z), Math.Abs(this.W)));
    }

    /// <summary>
    /// Gets the largest absolute value of any component of this <see cref="Quaternion"/>.
    /// </summary>
    /// <returns>The largest magnitude.</returns>
    public double MaxAbsComponent()
    {
        return Math.Max(Math.Max(Math.Abs(this.X), Math.Abs(this.Y)), Math.Max(Math.Abs(this.Z), Math.Abs(this.W)));
    }

    /// <summary>
    /// Scales each component of a quaternion.
    /// </summary>
    /// <param name="a">the scale.</param>/// <param name="b">the quaternion.</param>
    /// <returns>a * b</returns>
    public static Quaternion operator *(double a, Quaternion b)
    {
        return b.Scale(a);
    }

    /// <summary>
    /// Identity Quaternion.
    /// </summary>
    public static readonly Quaternion Identity = new Quaternion(0d, 0d, 0d, 1d);

    /// <summary>
    /// Zero Vector.
    /// </summary>
    public static readonly Quaternion Zero = new Quaternion(0d, 0d, 0d, 0d);
}
