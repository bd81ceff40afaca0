/*
 * Immutable value key that identifies one tile render by its texture tile entry, bounds,
 * transform, tile id and altitude. Equality compares the mesh by reference and the bounds and
 * transform with Unity's tolerant == operators. It compares the tile id with its own == and the
 * altitude exactly. The == and != operators forward to Equals.
 */
using UnityEngine;

internal struct TileRenderKey2 : System.IEquatable<TileRenderKey2>
{
    private readonly TextureTileEntry mesh;
    private readonly Bounds bounds;
    private readonly Matrix4x4 transform;
    private readonly Microsoft.Geospatial.TileId tileId;
    private readonly double altitude;

    public TextureTileEntry GetMesh()
    {
        return mesh;
    }

    public Bounds GetBounds()
    {
        return bounds;
    }

    public Matrix4x4 GetTransform()
    {
        return transform;
    }

    public Microsoft.Geospatial.TileId GetTileId()
    {
        return tileId;
    }

    public double GetAltitude()
    {
        return altitude;
    }

    public TileRenderKey2(TextureTileEntry mesh, Bounds bounds, Matrix4x4 transform, Microsoft.Geospatial.TileId tileId, double altitude)
    {
        this.mesh = mesh;
        this.bounds = bounds;
        this.transform = transform;
        this.tileId = tileId;
        this.altitude = altitude;
    }

    public static bool operator ==(TileRenderKey2 a, TileRenderKey2 b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(TileRenderKey2 a, TileRenderKey2 b)
    {
        return !(a.Equals(b));
    }

    public bool Equals(TileRenderKey2 o)
    {
        // Two distinct TextureTileEntry objects never match here, even when their contents are
        // identical, so keys built from separate entries for the same tile are unequal.
        return ReferenceEquals(o.GetMesh(), GetMesh()) &&
            o.GetBounds() == GetBounds() &&
            o.GetTransform() == GetTransform() &&
            o.GetTileId() == GetTileId() &&
            o.GetAltitude() == GetAltitude();
    }

    public override bool Equals(object obj)
    {
        // Null or an object that is not a TileRenderKey2 gives false.
        if (obj is TileRenderKey2)
        {
            TileRenderKey2 o = (TileRenderKey2)obj;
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
