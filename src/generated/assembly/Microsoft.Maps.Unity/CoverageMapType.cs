using System.Collections.Specialized;

/// <summary>
/// Names a tile coverage map: the coverage map (also its image type) and the tile format it covers.
/// </summary>
internal sealed class CoverageMapType
{
    private readonly string name;
    private readonly string tileFormat;

    public CoverageMapType(string name, string tileFormat)
    {
        this.name = name;
        this.tileFormat = tileFormat;
    }

    /// <summary>
    /// The request attributes: coverage map, tile format and coverage map type.
    /// </summary>
    public OrderedDictionary ToOrderedDictionary()
    {
        return new OrderedDictionary
        {
            [TileMapReader.MetadataKeyPrimary] = name,
            [TileMapReader.MetadataKeySecondary] = tileFormat,
            [TileMapReader.MetadataKeyTertiary] = name,
        };
    }

    public override string ToString()
    {
        return name + "/" + tileFormat;
    }
}
