using System.IO;

/// <summary>
/// Reads double-based values of a tile record.
/// </summary>
internal static class DoubleReader
{
    public static GeoPoint ReadGeoPoint(BinaryReader reader)
    {
        double x = reader.ReadDouble();
        double y = reader.ReadDouble();
        return new GeoPoint(x, y);
    }
}
