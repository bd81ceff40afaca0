using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Geospatial;
using Microsoft.Geospatial.VectorMath;

internal static class MapDataSerializer
{
    /// <summary>
    /// Constant bounding volume for a root that's unset
    /// </summary>
    private static readonly Tuple<Vector3D, Vector3D> BoundingVolumePlaceholder = new Tuple<Vector3D, Vector3D>(
        new Vector3D(double.MinValue, double.MinValue, double.MinValue),
        new Vector3D(double.MaxValue, double.MaxValue, double.MaxValue));

    /// <summary>
    /// Serializes the given map data
    /// </summary>
    /// <param name="mapData">Map data to serialize</param>
    /// <returns>Serialized data</returns>
    public static byte[] Serialize(TileMapReader mapData)
    {
        if (mapData == null)
        {
            throw new ArgumentNullException(
                nameof(mapData));
        }

        return WriteMapFile(
            mapData.Header().Tile(),
            mapData.Header().MinLength(),
            mapData.Header().MaxLength(),
            mapData.Entries());
    }

    public static TileMapReader Deserialize(byte[] buffer, SchemaModel schema)
    {
        using (MemoryStream stream = new MemoryStream(buffer))
        {
            return new TileMapReader(stream, schema);
        }
    }

    public static byte[] WriteMapFile(
        TileId rootNode,
        byte minLength,
        byte maxLength,
        IEnumerable<KeyValuePair<
            TileId,
            ElevationRange>> metadata)
    {
        List<KeyValuePair<TileId, ElevationRange>> sorted = metadata.OrderBy(p => p.Key.ToKey()).ToList();

        ChunkStreamWriter chunkWriter = new ChunkStreamWriter();
        return chunkWriter.BuildChunks(new ChunkWriter[]
        {
            new VectorPairChunk(BoundingVolumePlaceholder),
            new RawChunk(WriteTileTree(rootNode, minLength, maxLength, sorted.Select(p => p.Key)), SectionType.TileTree, 0),
            new RawChunk(WriteMetadata(sorted.Select(p => p.Value)), SectionType.Metadata, 0),
        });
    }

    /// <summary>
    /// Helper method to construct a tile tree buffer given tile existence data
    /// </summary>
    /// <param name="rootNode">The logical root node of this tree</param>
    /// <param name="minLength">Minimum length taken from the tile header</param>
    /// <param name="maxLength">Maximum length taken from the tile header</param>
    /// <param name="existanceTiles">Collection of tiles that should be flagged as populated/existing/having data</param>
    /// <returns>Serialized tree buffer</returns>
    public static byte[] WriteTileTree(
        TileId rootNode,
        byte minLength,
        byte maxLength,
        IEnumerable<TileId> existanceTiles)
    {
        if (existanceTiles == null)
        {
            throw new ArgumentNullException(
                nameof(existanceTiles));
        }

        TileQuadTreeWriter treeWriter = new TileQuadTreeWriter(rootNode, minLength, maxLength, EncodingMode.Packed);
        foreach (TileId tile in existanceTiles)
        {
            treeWriter.AddTile(tile, 1u);
        }

        treeWriter.Finish();

        MemoryStream writerStream = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(writerStream))
        {
            treeWriter.WriteTo(writer);
            writer.Flush();
            return writerStream.ToArray();
        }
    }

    /// <summary>
    /// Helper method to serialize metadata
    /// </summary>
    /// <param name="metadata">Existing node data</param>
    /// <returns>Serialized metadata</returns>
    public static byte[] WriteMetadata(
        IEnumerable<ElevationRange> metadata)
    {
        if (metadata == null)
        {
            throw new ArgumentNullException(
                nameof(metadata));
        }

        CoverageMap coverageMap = CoverageMapEntry.CreateEmpty();
        foreach (ElevationRange m in metadata)
        {
            coverageMap.Add(
                m.ElevationMaximum(),
                m.ElevationMinimum(),
                m.TextureResolution());
        }

        using (MemoryStream writerStream = new MemoryStream())
        {
            coverageMap.WriteTo(writerStream);
            return writerStream.ToArray();
        }
    }
}
