using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Geospatial;

/// <summary>
/// A feature of a vector tile that the map labels: its name in the map's language and its position.
/// </summary>
internal sealed class MapFeature
{
    private MapFeature(string name, MercatorCoordinate position)
    {
        Name = name;
        Position = position;
    }

    public string Name { get; }

    public MercatorCoordinate Position { get; }

    /// <summary>
    /// The estimated memory the feature takes, in bytes.
    /// </summary>
    public long MemorySize => 32L + 2L * Name.Length;

    /// <summary>
    /// The feature of the component record, a point geometry in the cell of tileKey, named by the feature's display name
    /// (the name role the grid's directory gives as default) in the culture lcid, else in its first culture. Null without a name.
    /// </summary>
    public static MapFeature Create(EntityRecord record, TileKey tileKey, FeatureRecord feature, EntityGrid grid, int lcid)
    {
        string name = FindName(feature.GetName(), grid.Header?.DefaultRelationType().Id, lcid);
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        return new MapFeature(name, record.GetGeometry().Point().ToMercatorCoordinate(GetGridContext(tileKey)));
    }

    private static string FindName(IList<NameByRoleEntry> names, int? roleId, int lcid)
    {
        string fallback = null;
        if (names == null)
        {
            return null;
        }
        foreach (NameByRoleEntry entry in names)
        {
            if (roleId != null && entry.RoleId() != roleId)
            {
                continue;
            }
            string value = entry.Value().Select(name => name.EntityName()).FirstOrDefault(name => name != null);
            if (entry.Culture().Any(culture => culture == lcid))
            {
                return value;
            }
            fallback = fallback ?? value;
        }
        return fallback;
    }

    /// <summary>
    /// The Mercator extent of the lat/lon grid cell of the key, which its point geometries are relative to.
    /// </summary>
    private static MercatorGridContext GetGridContext(TileKey tileKey)
    {
        short level = GridIds.GetLevelOfDetail(tileKey.QuadTileId);
        GridIds.DecodeGridIdParts(tileKey.QuadTileId, level, out int column, out int row);
        IntPoint size = GridIds.LevelInfos[level];
        double width = 360.0 / size.X();
        double height = 180.0 / size.Y();
        var southWest = new LatLon(Clamp(90.0 - (row + 1) * height), -180.0 + column * width);
        var northEast = new LatLon(Clamp(90.0 - row * height), -180.0 + (column + 1) * width);
        return new MercatorGridContext(southWest.ToMercatorCoordinate(), northEast.ToMercatorCoordinate());
    }

    private static double Clamp(double latitude)
    {
        return Math.Max(MercatorCoordinate.MinimumLatitudeInDegrees, Math.Min(MercatorCoordinate.MaximumLatitudeInDegrees, latitude));
    }
}
