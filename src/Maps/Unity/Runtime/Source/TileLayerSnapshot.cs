using System.Collections.Generic;
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;

/// <summary>
/// What one refresh asks for: the tiles of the view, the fill tiles, and the handlers of the layers at that time.
/// </summary>
internal readonly struct TileLayerSnapshot
{
    private readonly List<TilePosition> tilePositions;
    private readonly List<TilePosition> fillTilePositions;
    private readonly MapTerrainType terrainType;
    private readonly TextureTileState textureSources;
    private readonly ElevationTileCacheList elevationCaches;
    private readonly ElevationSourceList modelSources;
    private readonly List<TileLayerHandler> handlersToRelease;
    private readonly int version;
    private readonly int minLevelOfDetail;

    public TileLayerSnapshot(
        List<TilePosition> tilePositions,
        List<TilePosition> fillTilePositions,
        MapTerrainType terrainType,
        TextureTileState textureSources,
        ElevationTileCacheList elevationCaches,
        ElevationSourceList modelSources,
        List<TileLayerHandler> handlersToRelease,
        int version,
        int minLevelOfDetail)
    {
        this.tilePositions = tilePositions;
        this.fillTilePositions = fillTilePositions;
        this.terrainType = terrainType;
        this.textureSources = textureSources;
        this.elevationCaches = elevationCaches;
        this.modelSources = modelSources;
        this.handlersToRelease = handlersToRelease;
        this.version = version;
        this.minLevelOfDetail = minLevelOfDetail;
    }

    public List<TilePosition> TilePositions() => tilePositions;

    public List<TilePosition> FillTilePositions() => fillTilePositions;

    public MapTerrainType TerrainType() => terrainType;

    public TextureTileState TextureSources() => textureSources;

    public ElevationTileCacheList ElevationCaches() => elevationCaches;

    public ElevationSourceList ModelSources() => modelSources;

    public List<TileLayerHandler> HandlersToRelease() => handlersToRelease;

    /// <summary>Ancestor depth used for elevation.</summary>
    public int MinLevelOfDetail() => minLevelOfDetail;

    /// <summary>
    /// Whether the tile is one the snapshot asks for: a tile of the view or a fill tile, or an ancestor of one.
    /// </summary>
    public bool ContainsTile(TileId tileId)
    {
        return Covers(tilePositions, tileId) || Covers(fillTilePositions, tileId);
    }

    private static bool Covers(List<TilePosition> positions, TileId tileId)
    {
        foreach (TilePosition position in positions)
        {
            TileId visibleTileId = position.ToTileId();
            if (visibleTileId == tileId || tileId.IsParentOf(visibleTileId))
            {
                return true;
            }
        }

        return false;
    }

    public bool Equals(TileLayerSnapshot other)
    {
        return terrainType == other.terrainType
            && version == other.version
            && minLevelOfDetail == other.minLevelOfDetail
            && textureSources == other.textureSources
            && elevationCaches == other.elevationCaches
            && modelSources == other.modelSources
            && handlersToRelease == null && other.handlersToRelease == null
            && SamePositions(tilePositions, other.tilePositions)
            && SamePositions(fillTilePositions, other.fillTilePositions);
    }

    private static bool SamePositions(List<TilePosition> a, List<TilePosition> b)
    {
        if (a.Count != b.Count)
        {
            return false;
        }

        for (int i = 0; i < a.Count; i++)
        {
            if (!a[i].Equals(b[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>Gives the snapshot's lists back to their pools.</summary>
    public void Release(ListPoolRef<List<TilePosition>> tilePositionsRef, ListPoolRef<List<TilePosition>> fillTilesRef)
    {
        tilePositionsRef.Return(tilePositions);
        fillTilesRef.Return(fillTilePositions);
    }
}
