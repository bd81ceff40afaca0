using System;
using System.IO;
using Microsoft.Geospatial;

/// <summary>
/// Factory for decoding DEM (elevation bitmap) tiles.
/// </summary>
internal static class ElevationDecoder
{
    private const int ENCODING_SHORT_BYTE = 4;

    private const int ENCODING_QUANTIZED_BYTE = 5;

    private const int ENCODING_FLOAT_BYTE = 6;

    private const int DATA_OFFSET = 17;

    private const int DATA_QUANTIZED_OFFSET = 20;

    private const int DATA_FLOAT_OFFSET = 12;

    /// <summary>
    /// Decodes the tile data.
    /// </summary>
    /// <param name="tileId">The tile ID.</param>
    /// <param name="tileBytes">The tile bytes.</param>
    /// <param name="compressor">The compressor. This is determined by asset metadata.</param>
    /// <returns>The Tile Data.</returns>
    /// <exception cref="NotImplementedException">Throws if the encoding type is not yet supported.</exception>
    public static TileGrid Decode(TileId tileId, byte[] tileBytes, ChunkOptions compressor = ChunkOptions.Default)
    {
        if (tileBytes == null || tileBytes.Length == 0)
        {
            return null;
        }

        byte encoding = tileBytes[0];

        switch (encoding)
        {
            case ENCODING_SHORT_BYTE:
                return ElevationDecoder.DecodeG4(tileId, tileBytes, compressor);
            case ENCODING_QUANTIZED_BYTE:
                return ElevationDecoder.DecodeQuantized(tileId, tileBytes, compressor);
            case ENCODING_FLOAT_BYTE:
                return ElevationDecoder.DecodeFloat(tileId, tileBytes, compressor);
            default:
                throw new NotImplementedException(string.Format("Cannot decode version {0}", encoding));
        }
    }

    /// <summary>
    /// Decodes the 16-bit encoded format.
    /// </summary>
    /// <param name="tileId">The tile Id.</param>
    /// <param name="data">The Data.</param>
    /// <param name="compressor">The compressor.</param>
    /// <returns> The tile data.</returns>
    private static ShortElevationTile DecodeG4(TileId tileId, byte[] data, ChunkOptions compressor)
    {
        int width = BitConverter.ToInt32(data, 1);
        int height = BitConverter.ToInt32(data, 5);
        short nearSealevelValue = (short)BitConverter.ToInt32(data, 9);

        BlockDecoder compressionHelper = new BlockDecoder(compressor);
        short[] decompressed = compressionHelper.DecompressByte(data, out int internalWidth, out int internalHeight, DATA_OFFSET);
        if (width != internalWidth || height != internalHeight)
        {
            throw new InvalidDataException();
        }

        if (nearSealevelValue != 0)
        {
            for (int i = 0; i < decompressed.Length; i++)
            {
                decompressed[i] = (short)(decompressed[i] + nearSealevelValue);
            }
        }

        return new ShortElevationTile(tileId, decompressed, width, height);
    }

    /// <summary>
    /// Decodes the Quantized format.
    /// </summary>
    /// <param name="tileId">The tile Id.</param>
    /// <param name="data">The Data.</param>
    /// <param name="compressor">The compressor.</param>
    /// <returns> The tile data.</returns>
    private static NormalizedElevationTile DecodeQuantized(TileId tileId, byte[] data, ChunkOptions compressor)
    {
        float min = BitConverter.ToSingle(data, 4);
        float max = BitConverter.ToSingle(data, 8);
        ushort width = BitConverter.ToUInt16(data, 12);
        ushort height = BitConverter.ToUInt16(data, 14);

        BlockDecoder compressionHelper = new BlockDecoder(compressor);
        ushort[] decompressed = compressionHelper.DecompressUInt16(data, out int internalWidth, out int internalHeight, DATA_QUANTIZED_OFFSET);
        if (width != internalWidth || height != internalHeight)
        {
            throw new InvalidDataException();
        }

        return new NormalizedElevationTile(tileId, width, height, min, max, decompressed);
    }

    /// <summary>
    /// Decodes the float format.
    /// </summary>
    /// <param name="tileId">The tile Id.</param>
    /// <param name="data">The Data.</param>
    /// <param name="compressor">The compressor.</param>
    /// <returns> The tile data.</returns>
    private static FloatElevationTile DecodeFloat(TileId tileId, byte[] data, ChunkOptions compressor)
    {
        ushort width = BitConverter.ToUInt16(data, 4);
        ushort height = BitConverter.ToUInt16(data, 6);

        BlockDecoder compressionHelper = new BlockDecoder(compressor);
        float[] decompressed = compressionHelper.DecompressFloat(data, out int internalWidth, out int internalHeight, DATA_FLOAT_OFFSET);
        if (width != internalWidth || height != internalHeight)
        {
            throw new InvalidDataException();
        }

        return new FloatElevationTile(tileId, width, height, decompressed);
    }
}
