/// <summary>
/// Immutable value key made of a tile id, an altitude and a texture tile entry; unlike
/// TileRenderKey2, it carries no bounds or transform. Equality needs an equal tile id, an exactly
/// equal altitude and the very same entry object. The == and != operators both go through Equals.
/// </summary>
internal struct TileScaleKey : System.IEquatable<TileScaleKey>
{
    private readonly Microsoft.Geospatial.TileId tileId;
    private readonly double altitude;
    private readonly TextureTileEntry mesh;

    public Microsoft.Geospatial.TileId GetTileId()
    {
        return tileId;
    }

    public double GetAltitude()
    {
        return altitude;
    }

    public TextureTileEntry GetMesh()
    {
        return mesh;
    }

    public TileScaleKey(Microsoft.Geospatial.TileId tileId, double altitude, TextureTileEntry mesh)
    {
        this.tileId = tileId;
        this.altitude = altitude;
        this.mesh = mesh;
    }

    public static bool operator ==(TileScaleKey a, TileScaleKey b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(TileScaleKey a, TileScaleKey b)
    {
        return !(a.Equals(b));
    }

    public bool Equals(TileScaleKey o)
    {
        // Altitude uses exact double comparison, so 10.0 and 10.0000001 give different keys, and a
        // NaN altitude never matches, not even itself.
        return o.GetTileId() == GetTileId() &&
            o.GetAltitude() == GetAltitude() &&
            ReferenceEquals(o.GetMesh(), GetMesh());
    }

    public override bool Equals(object obj)
    {
        if (obj is TileScaleKey)
        {
            TileScaleKey o = (TileScaleKey)obj;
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
