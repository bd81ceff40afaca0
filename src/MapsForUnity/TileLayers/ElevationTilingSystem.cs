using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

#pragma warning disable CA1823

// Elevation tile preparation and load code lives here.


internal abstract class ElevationTileCache : TileCache<LoadedElevationTile, TextureTileEntry>
{
    /// <summary>
    /// Chosen above MaxKnownTiles, so the known-tile dictionary normally never has to grow.
    /// </summary>
    private const int InitialCapacity = 2000;
    /// <summary>
    /// Once the count exceeds this, the whole set is cleared rather than trimmed, and later lookups
    /// ask the layer again.
    /// </summary>
    private const int MaxKnownTiles = 1800;
    protected override void ApplyTile(TextureTileEntry tile)
    {
        // Entries passed to ApplyTile are released, not kept.
        tile.Release();
    }

    private readonly ConcurrentDictionary<TileId, bool> knownTiles = new ConcurrentDictionary<TileId, bool>(4, InitialCapacity);
    private readonly TextureTileEntryComparer comparer = new TextureTileEntryComparer();

    /// <summary>
    /// The result halves with each level because of the 1 &lt;&lt; level divisor, and it is further
    /// scaled by the square of a logistic term in the level. That term rises toward about 0.893 at
    /// high levels and is much smaller at low ones.
    /// </summary>
    internal static float GetGroundResolution(TileLevelOfDetail levelOfDetail)
    {
        short currentLevelOfDetail = levelOfDetail.Value;
        double distancejunk = currentLevelOfDetail + 2.0;
        double backwardsphase = (-0.7741455622289 / (1.0 + Math.Exp((distancejunk - 5.6698950601446) / 1.30758433692704))) + 0.892970267421213;
        double channelWidth = 40075016.68557849 / (1 << currentLevelOfDetail) / 256 * (backwardsphase * backwardsphase);
        return (float)channelWidth;
    }

    public async override Task<bool> HasTile(TileId tileId, CancellationToken cancellationToken = default(CancellationToken))
    {
        // Both true and false answers are cached, so a tile reported as missing is not queried
        // again until the set is cleared.
        if (knownTiles.TryGetValue(tileId, out bool hasDataDerivedFromType))
        {
            return hasDataDerivedFromType;
        }
        bool returnValue = await CheckHasTile(tileId, cancellationToken).ConfigureAwait(false);
        // Clearing happens before the new result is added, so the answer just fetched survives the
        // reset.
        if (knownTiles.Count > MaxKnownTiles)
        {
            knownTiles.Clear();
        }
        knownTiles.TryAdd(tileId, returnValue);
        return returnValue;
    }

    protected abstract Task<bool> CheckHasTile(TileId tileId, CancellationToken cancellationToken = default(CancellationToken));

    public TextureTileEntry[] GetTiles()
    {
        return GetSortedTiles(comparer);
    }

    /// <summary>
    /// All construction arguments are forwarded unchanged to TileCache.
    /// </summary>
    public ElevationTileCache(string name, SemaphoreSlim semaphore, TileLayerLoader loader, DeveloperKeyValidator keyValidator, IReadOnlyList<TileId> tileIds) :
        base(name, semaphore, loader, keyValidator, tileIds)
    {
    }
} // class ElevationTileCache : TileCache<LoadedElevationTile, TextureTileEntry>





internal struct LayerTileKey : IEquatable<LayerTileKey>
{
    private readonly ElevationTileCache cache;
    private readonly List<TileId> tiles;

    public ElevationTileCache Cache()
    {
        return cache;
    }

    public List<TileId> Tiles()
    {
        return tiles;
    }

    public LayerTileKey(ElevationTileCache cache, List<TileId> tiles)
    {
        this.cache = cache; this.tiles = tiles;
    }

    public static bool operator==(LayerTileKey a, LayerTileKey b)
    {
        return a.Equals(b);
    }

    public static bool operator!=(LayerTileKey a, LayerTileKey b)
    {
        return !a.Equals(b);
    }

    public bool Equals(LayerTileKey o)
    {
        // Keys compare by reference identity of both the cache and the list, so two different
        // lists holding the same tile ids are different keys.
        return (object)o.Cache() == (object)Cache() && (object)o.Tiles() == (object)Tiles();
    }

    public override bool Equals(object obj)
    {
        if (obj is LayerTileKey)
        {
            LayerTileKey n = (LayerTileKey)obj;
            return Equals(n);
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

internal class ElevationTileCacheList : TileSourceList<ElevationTileCache, ElevationTileLayer>
{
    public long TotalSize()
    {
        long answer = 0;
        foreach(ElevationTileCache tile in this)
        {
            // Null caches in the list contribute zero instead of throwing.
            answer += tile?.CachedTileCount() ?? 0;
        }
        return answer;
    } // long TotalSize()

    /// <summary>
    /// Go through the list of elevation tile caches and return the first hit available.
    /// </summary>
    public bool TryGetTile(TileId tileId, out TextureTileEntry tile)
    {
        // Caches are tried in list order, and the first one with a matching entry wins, even if a
        // later cache holds something closer.
        foreach(ElevationTileCache pa in this)
        {
            if(pa != null)
            {
                // The ancestor id reported by TryGetAncestor is dropped; only the entry itself is
                // returned.
                if(pa.TryGetAncestor(tileId, out tile, out TileId ancestorId))
                {
                    return true;
                }
            }
        }
        tile = null;
        return false;
    }

    public List<TextureTileEntry> GetTilesInBounds(MercatorBoundingBox bounds)
    {
        Dictionary<TileId, TextureTileEntry> tilesById = new Dictionary<TileId, TextureTileEntry>();
        foreach(ElevationTileCache pa in this)
        {
            if(pa != null)
            {
                TextureTileEntry[] pays = pa.GetTiles();

                foreach(TextureTileEntry pay in pays)
                {
                    // When several caches hold the same tile id, the entry from the earliest cache
                    // in the list is kept.
                    if(pay.Bounds().Intersects(in bounds) && !tilesById.ContainsKey(pay.Tile()))
                    {
                        tilesById.Add(pay.Tile(), pay);
                    }
                }
            }
        }
        // Dictionary order is not defined, so the merged result is sorted again with the same
        // comparer each cache uses.
        List<TextureTileEntry> answer = tilesById.Values.ToList();
        answer.Sort(new TextureTileEntryComparer());
        return answer;
    }
} // class ElevationTileCacheList : TileSourceList<ElevationTileCache, ElevationTileLayer>


// Internal implementation of async layers.
internal class ElevationTileLayerCache : ElevationTileCache
{
    public ElevationTileLayerCache(Microsoft.Maps.Unity.ElevationTileLayer layer, SemaphoreSlim semaphore, TileLayerLoader loader, DeveloperKeyValidator keyValidator, IReadOnlyList<TileId> tileIds) :
        base(StringDecoder.Decode(new byte[] { 1, 82, 88, 104, 48, 90, 88, 74, 117, 89, 87, 120, 70, 98, 71, 86, 50, 89, 88, 82, 112, 98, 50, 53, 85, 97, 87, 120, 108, 85, 72, 74, 118, 100, 109, 108, 107, 90, 88, 73, 61 }), semaphore, loader, keyValidator, tileIds)
    {
        this.layer = layer;
    }

    private readonly Microsoft.Maps.Unity.ElevationTileLayer layer;

    protected async override Task<bool> CheckHasTile(TileId tileId, CancellationToken cancellationToken = default(CancellationToken))
    {
        // A cache without a layer reports every tile as absent rather than throwing.
        if(layer != null)
        {
            return await layer.HasElevationTile(tileId, cancellationToken).ConfigureAwait(false);
        }
        return false;
    }
    
    protected async override Task<LoadedElevationTile?> DownloadAsync(TileId tileId, CancellationToken cancellationToken = default(CancellationToken))
    {
        if(layer != null)
        {
            ElevationTile tile = await layer.GetElevationTileData(tileId, cancellationToken).ConfigureAwait(false);
            // A null tile from the layer, like a missing layer, yields no value instead of an
            // exception.
            if(tile != null)
            {
                // The ground resolution is derived from the tile's level of detail and stored with
                // the tile as its scale.
                float scale = GetGroundResolution(tile.LevelOfDetail);
                NativeBuffer channel = tile.DataSource().GetElevationRange(out float lowOffset, out float highOffset);
                return new LoadedElevationTile(tile, channel, scale, lowOffset, highOffset);
            }
        }
        return default(LoadedElevationTile?);
    }

    protected override void ConvertTile(TileId tileId, LoadedElevationTile source, out TextureTileEntry tile, out long size)
    {
        // Texture and entry are both built from the same native buffer and grid dimensions, so
        // they stay consistent with each other.
        Texture2D firstTier = TileTextureFactory.CreateTextureFromSource(tileId, source.Data(), TileTextureFactory.IsTextureFormatSupported, source.Tile().DataSource().Width(), source.Tile().DataSource().Height(), HideFlags.HideAndDontSave, 0, false);
        tile = new TextureTileEntry(tileId, source.Tile().LevelOfDetail, source.Tile().DataSource().Width(), source.Tile().DataSource().Height(), source.Data(), firstTier, source.Scale(), source.MinHeight(), source.HeightRange());
        // The reported size comes from the finished entry, so the cache accounts for what it
        // actually holds.
        size = tile.SizeInBytes();
    }
} // class ElevationTileLayerCache : ElevationTileCache


// Internal implementation of async layers.
internal class ModelTileLayerCache : CachedElevationSource
{
    public ModelTileLayerCache(Microsoft.Maps.Unity.ModelTileLayer layer, SemaphoreSlim semaphore, TileLayerLoader loader, DeveloperKeyValidator keyValidator) :
        base(StringDecoder.Decode(new byte[] { 1, 82, 88, 104, 48, 90, 88, 74, 117, 89, 87, 120, 78, 98, 50, 82, 108, 98, 70, 82, 112, 98, 71, 86, 81, 99, 109, 57, 50, 97, 87, 82, 108, 99, 103, 61, 61 }), semaphore, loader, keyValidator)
    {
        this.layer = layer;
    }

    private readonly Microsoft.Maps.Unity.ModelTileLayer layer;

    protected async override Task<ElevationRange2?> LoadElevationRange(TileId tileId, CancellationToken cancellationToken = default(CancellationToken))
    {
        if (layer != null)
        {
            // Without a layer, no elevation range is reported.
            return await layer.GetElevationRange(tileId, cancellationToken).ConfigureAwait(false);
        }
        return default(ElevationRange2?);
    }

    protected async override Task<TileCacheKey?> DownloadAsync(TileId tileId, CancellationToken cancellationToken = default(CancellationToken))
    {
        if (layer != null)
        {
            TileModelData modelData = await layer.GetModelData(tileId, cancellationToken).ConfigureAwait(false);
            return new TileCacheKey(new TileGeometry(modelData.GetGeometry().GetVertices(), modelData.GetGeometry().GetVertexNormals(), modelData.GetGeometry().GetIndices(), 0), new TileTextureData(modelData.GetTexture().GetFormat(), modelData.GetTexture().GetData(), modelData.GetTexture().GetWidth(), modelData.GetTexture().GetHeight(), modelData.GetTexture().GetMipLevels()), modelData.GetCenter());
        }
        return default(TileCacheKey?);
    }

    protected override void ConvertTile(TileId tileId, TileCacheKey source, out TileRenderData tile, out long size)
    {
        // The render data is built from source.Tile before that tile's source is released on the
        // next lines.
        tile = new TileRenderData(tileId, source.Layer, source.Tile, source.Position);
        size = tile.MemoryUsage;
        source.Tile.ReleaseSource();
    }
} // class ModelTileLayerCache : CachedElevationSource
