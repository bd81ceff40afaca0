using Microsoft.Geospatial;
using System;
using System.Collections.Generic;
using System.IO;

internal class TileMapReader
{
    private TileHeader header;

    private QuadtreeNode rootNode;

    private IList<CoverageMapEntry> metadata;

    public TileHeader Header()
    {
        return header;
    }

    private void SetHeader(TileHeader value)
    {
        header = value;
    }

    internal QuadtreeNode RootNode()
    {
        return rootNode;
    }

    internal void SetRootNode(QuadtreeNode value)
    {
        rootNode = value;
    }

    internal IList<CoverageMapEntry> MetadataRecords()
    {
        return metadata;
    }

    internal void SetMetadataRecords(IList<CoverageMapEntry> value)
    {
        metadata = value;
    }

    internal long ComputeSectionLength()
    {
        return 14L + (RootNode() != null ? RootNode().Size : 0L) + (MetadataRecords() != null ? CoverageMapEntry.CountEntries(MetadataRecords()) : 0);
    }

    public TileMapReader(Stream stream, SchemaModel schema)
    {
        if (stream == null)
        {
            throw new ArgumentNullException(
                "stream");
        }

        if (stream.Length == 0)
        {
            return;
        }

        stream.Seek(0, SeekOrigin.Begin);
        long initialPosition = stream.Position;

        using (BinaryReader reader = new BinaryReader(
            stream,
            System.Text.Encoding.UTF8,
            true))
        {
            // file signature
            long magic = BitConverter.ToInt64(
                reader.ReadBytes(8),
                0);

            if (magic != ChunkFormatConstants.Signature)
            {
                throw new InvalidDataException(StringDecoder.Decode(new byte[] { 1, 83, 87, 53, 106, 98, 51, 74, 121, 90, 87, 78, 48, 73, 71, 104, 108, 89, 87, 82, 108, 99, 105, 66, 109, 98, 51, 73, 103, 89, 50, 57, 50, 90, 88, 74, 104, 90, 50, 85, 103, 98, 87, 70, 119, 76, 103, 61, 61 }));
            }

            short headerLength = reader.ReadInt16();
            Byte VERSION = reader.ReadByte();
            Byte SUBVERSION = reader.ReadByte();

            stream.Seek(initialPosition + headerLength, SeekOrigin.Begin);

            // read the sections until the end marker
            SectionType element;
            while (true)
            {
                UInt16 type_c = reader.ReadUInt16();
                element = (SectionType)type_c;
                if (type_c == UInt16.MaxValue)
                {
                    break;
                }

                UInt32 length = reader.ReadUInt32();
                long subElementStart = reader.BaseStream.Position; // Position after reading UInt32 'length'

                switch (element)
                {
                    case SectionType.Tuple_Vector3d_Vector3d:

                        // Skip 48 bytes
                        stream.Seek(48, SeekOrigin.Current);
                        break;
                    case SectionType.TileTree:

                        // Reading the tile header and the quadtree
                        using (BinaryReader bReader = new BinaryReader(stream,
                            System.Text.Encoding.UTF8,
                            true))
                        {
                            SetHeader(TileHeader.Read(bReader));

                            long headerLen = length - stream.Position + subElementStart;

                            SetRootNode(new QuadtreeNode(Header(), bReader, headerLen));
                        }

                        break;
                    case SectionType.Metadata:

                        // Reading the metadata records
                        SetMetadataRecords(
                            CoverageMapEntry.ReadEntries(stream, schema));
                        break;
                    default:

                        // Skip unknown tlv structures
                        stream.Seek(length, SeekOrigin.Current);
                        break;
                }

                // Validate that subelement read matched the length of the element
                if (stream.Position - subElementStart != length)
                {
                    throw new InvalidDataException(StringDecoder.Decode(new byte[] { 1, 81, 50, 104, 49, 98, 109, 115, 103, 99, 109, 86, 104, 90, 71, 108, 117, 90, 121, 66, 109, 89, 87, 108, 115, 100, 88, 74, 108, 76, 103, 61, 61 }));
                }
            }
        }
    }

    /// <summary>
    /// Finds the quadtree node of the given tile
    /// </summary>
    /// <param name="id">The tile to look up</param>
    /// <returns>The node if available, null otherwise</returns>
    internal QuadtreeNode FindNode(TileId id)
    {
        if (RootNode() == null)
        {
            return null;
        }

        ComputeBitmapIndex(id, Header().KeyLength(), out ulong offset, out byte shift);
        return RootNode().GetChild(offset, shift);
    }

    /// <summary>
    /// Indicates whether the given tile has data
    /// </summary>
    /// <param name="id">The tile to check</param>
    /// <returns>True if the tile is marked as having data, false otherwise</returns>
    public bool HasMetadata(TileId id)
    {
        return FindNode(id)?.HasData ?? false;
    }

    /// <summary>
    /// Gets metadata for the given tile
    /// </summary>
    /// <param name="id">Tile to fetch data for</param>
    /// <returns>Metadata if available, null otherwise</returns>
    public ElevationRange? GetMetadata(TileId id)
    {
        QuadtreeNode flags = FindNode(id);
        if (flags == null || !flags.HasData)
        {
            return null;
        }

        return this.GetMetadata((int)flags.DataOffset);
    }

    /// <summary>
    /// Helper method that retrieves the given metadata
    /// </summary>
    /// <param name="index">Index of metadata to fetch</param>
    private ElevationRange GetMetadata(int index)
    {
        CoverageMapEntry compacted = this.MetadataRecords()[index];

        return new ElevationRange(
            compacted.ElevationMinimum(),
            compacted.ElevationMaximum(),
            compacted.TextureResolution());
    }

    /// <summary>
    /// Computes the bit index within the file given a tile id
    /// </summary>
    /// <param name="tile">The id to compute from</param>
    /// <param name="quadKeyPrefixLengthInDigits">Number of quadkey digits covered by the key prefix</param>
    /// <param name="offset">Computed bit offset</param>
    /// <param name="shift">Computed bit shift</param>
    private static void ComputeBitmapIndex(TileId tile, byte quadKeyPrefixLengthInDigits, out ulong offset, out byte shift)
    {
        int shiftInBits = TileOperations.CalculateLevelOfDetail(tile).Value - quadKeyPrefixLengthInDigits;
        if (shiftInBits < 0)
        {
            // This can happen if the caller had quadKeyPrefixLengthInDigits greater than the tile's level of detail.
            throw new ArgumentOutOfRangeException(nameof(quadKeyPrefixLengthInDigits));
        }

        shift = (byte)(shiftInBits << 1);
        offset = (UInt64)tile.Value;
    }

    /// <summary>
    /// Gets a collection of tiles that are currently populated
    /// </summary>
    /// <returns>Collection of populated tiles and their metadata</returns>
    public IEnumerable<KeyValuePair<TileId, ElevationRange>> Entries()
    {
        int Metadata = 0;

        if (this.Header() == null)
        {
            yield break;
        }

        // check root for special cases
        QuadtreeNode rootFlags = this.FindNode(this.Header().Tile());
        if (rootFlags != null && rootFlags.NodeType != 0 && rootFlags.HasData)
        {
            if (rootFlags.DataOffset != Metadata)
            {
                throw new InvalidOperationException("The sequence of the existing node and metadata don't match");
            }

            yield return new KeyValuePair<TileId, ElevationRange>(this.Header().Tile(), this.GetMetadata(Metadata++));
        }

        foreach (KeyValuePair<TileId, QuadtreeNode> child in this.GetExistingChildNodes(this.Header().Tile()))
        {
            if (child.Value.DataOffset != Metadata)
            {
                throw new InvalidOperationException("The sequence of the existing nodes and metadata don't match");
            }

            yield return new KeyValuePair<TileId, ElevationRange>(child.Key, this.GetMetadata(Metadata++));
        }

        if (this.MetadataRecords().Count != Metadata)
        {
            throw new InvalidOperationException("The count of the existing nodes and metadata don't match");
        }
    }

    /// <summary>
    /// Fetches all children of the given node that are populated
    /// </summary>
    /// <param name="id">Node to fetch children of</param>
    /// <returns>The children along with their nodes</returns>
    private IEnumerable<KeyValuePair<TileId, QuadtreeNode>> GetExistingChildNodes(TileId id)
    {
        if (id.TryGetChildren(out TileId[] children))
        {
            foreach (TileId child in children)
            {
                QuadtreeNode flags = this.FindNode(child);

                if (flags == null)
                {
                    continue;
                }

                if (flags.NodeType == 0)
                {
                    continue;
                }

                if (flags.HasData)
                {
                    yield return new KeyValuePair<TileId, QuadtreeNode>(child, flags);
                }

                foreach (KeyValuePair<TileId, QuadtreeNode> grandChild in this.GetExistingChildNodes(child))
                {
                    yield return grandChild;
                }
            }
        }
    }

    internal static readonly string MetadataKeyPrimary = StringDecoder.Decode(new byte[] { 1, 89, 50, 48, 61 });
    internal static readonly string MetadataKeySecondary = StringDecoder.Decode(new byte[] { 1, 100, 71, 89, 61 });
    internal static readonly string MetadataKeyTertiary = StringDecoder.Decode(new byte[] { 1, 89, 50, 49, 48 });
}
