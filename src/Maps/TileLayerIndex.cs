using Microsoft.Geospatial;
using System.Collections.Generic;

/// <summary>
/// Manager for all of the map data layers, tracking which data is populated
/// and which layer each level of detail belongs to.
/// </summary>
internal class TileLayerIndex
{
    private readonly IReadOnlyList<TileLevelRange> _stackedMapLayers;

    /// <summary>
    /// Initializes a new instance of the <see cref="TileLayerIndex"/> class providing a set
    /// of layers that each cover a range of level of details.
    /// </summary>
    /// <param name="layers">Set of layers to provide. The layers must be non-overlapping and must
    /// cover a contiguous range of tile levels.</param>
    public TileLayerIndex(IEnumerable<TileLevelRange> layers)
    {
        List<TileLevelRange> sorted = new List<TileLevelRange>(layers);
        sorted.Sort((a, b) => a.GetPeakLevel().CompareTo(b.GetPeakLevel()));

        // validate the set has no overlaps
        for (int i = 0; i < MapDataLayersForLevels.Length; i++)
        {
            MapDataLayersForLevels[i] = TileLevelOfDetail.Null;
        }

        short prevLayerPeakLevel = -1;
        foreach (TileLevelRange layer in sorted)
        {
            TileLevelOfDetail peakLevel = layer.GetPeakLevel();
            if (peakLevel.Value <= prevLayerPeakLevel)
            {
                throw new System.ArgumentException($"Peak level {prevLayerPeakLevel} is duplicated, but each must be unique", nameof(layers));
            }

            TileLevelOfDetail minLevel = layer.GetMinimumLevel();
            for (short idx = minLevel.Value; idx <= layer.GetMaximumLevel().Value; idx++)
            {
                if (MapDataLayersForLevels[idx] != TileLevelOfDetail.Null)
                {
                    throw new System.ArgumentException($"Level {idx} is covered by multiple layers", nameof(layers));
                }

                MapDataLayersForLevels[idx] = layer.GetPeakLevel();
            }

            prevLayerPeakLevel = peakLevel.Value;
        }

        // validie the set has no gaps
        short firstValidIdx = -1;
        short lastValidIdx = -1;
        for (short idx = 0; idx < MapDataLayersForLevels.Length; idx++)
        {
            if (MapDataLayersForLevels[idx] != TileLevelOfDetail.Null)
            {
                if (firstValidIdx == -1)
                {
                    firstValidIdx = idx;
                }

                if (lastValidIdx != -1)
                {
                    throw new System.ArgumentException($"Gap in coverage exists between {lastValidIdx + 1} and {idx - 1}", nameof(layers));
                }
            }
            else if (firstValidIdx != -1 && lastValidIdx == -1)
            {
                lastValidIdx = (short)(idx - 1);
            }
        }

        _stackedMapLayers = sorted;
    }

    public IReadOnlyList<TileLevelRange> Layers()
    {
        return _stackedMapLayers;
    }

    private readonly TileLevelOfDetail[] MapDataLayersForLevels = new TileLevelOfDetail[24];

    private readonly Dictionary<TileLevelOfDetail, Dictionary<TileId, Dictionary<TileId, ElevationRange>>> layerToParentToNodes = new Dictionary<TileLevelOfDetail, Dictionary<TileId, Dictionary<TileId, ElevationRange>>>();

    public void AddTile(TileId id, ElevationRange data)
    {
        TileLevelOfDetail idLayer = MapDataLayersForLevels[TileOperations.CalculateLevelOfDetail(id).Value];
        TileId idParent = TileOperations.GetParentAtLevelOfDetail(id, idLayer);

        if (!this.layerToParentToNodes.TryGetValue(idLayer, out var parentToNodes))
        {
            parentToNodes = new Dictionary<TileId, Dictionary<TileId, ElevationRange>>();
            this.layerToParentToNodes[idLayer] = parentToNodes;
        }

        if (!parentToNodes.TryGetValue(idParent, out var idToNode))
        {
            idToNode = new Dictionary<TileId, ElevationRange>();
            parentToNodes[idParent] = idToNode;
        }

        idToNode[id] = data;
    }

    public IEnumerable<KeyValuePair<TileId, IReadOnlyDictionary<TileId, ElevationRange>>> TilesAtLevel(TileLevelOfDetail layer)
    {
        if (this.layerToParentToNodes.TryGetValue(layer, out var parentToNodes))
        {
            foreach (var entry in parentToNodes)
            {
                yield return new KeyValuePair<TileId, IReadOnlyDictionary<TileId, ElevationRange>>(entry.Key, entry.Value);
            }
        }
    }
}
