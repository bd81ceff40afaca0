/*
 * Immutable value key made of a transform matrix, bounds and tint. Two keys are equal only when
 * all three match under Unity's == operators, which tolerate tiny float differences. The == and !=
 * operators both go through the same Equals.
 */
using UnityEngine;

internal struct ExtrusionKey : System.IEquatable<ExtrusionKey>
{
    /// <summary>
    /// The fields are readonly and set only in the constructor, so a key never changes after it is
    /// created.
    /// </summary>
    private readonly Matrix4x4 transform;
    private readonly Bounds bounds;
    private readonly UnityEngine.Color tint;

    public Matrix4x4 GetTransform()
    {
        return transform;
    }

    public Bounds GetBounds()
    {
        return bounds;
    }

    public UnityEngine.Color GetTint()
    {
        return tint;
    }

    public ExtrusionKey(Matrix4x4 transform, Bounds bounds, UnityEngine.Color tint)
    {
        this.transform = transform;
        this.bounds = bounds;
        this.tint = tint;
    }

    public static bool operator ==(ExtrusionKey a, ExtrusionKey b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(ExtrusionKey a, ExtrusionKey b)
    {
        return !(a.Equals(b));
    }

    public bool Equals(ExtrusionKey o)
    {
        return o.GetTransform() == GetTransform() &&
            o.GetBounds() == GetBounds() &&
            o.GetTint() == GetTint();
    }

    /// <summary>
    /// A boxed key of another type, or null, is never equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is ExtrusionKey)
        {
            ExtrusionKey o = (ExtrusionKey)obj;
            return Equals(o);
        }
        return false;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override string ToString()
    {
        return base.ToString();
    }
}
