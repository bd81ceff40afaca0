using System;
using System.IO;

using Microsoft.Geospatial;

/// <summary>
/// Decodes terrain tile buffers whose format is identified by their first byte.
/// </summary>
internal sealed class TileReader
{
    /// <summary>
    /// This is the telemetry scope name used to time decoding.
    /// </summary>
    private static string ScopeName = StringDecoder.Decode(new byte[] { 1, 82, 87, 120, 108, 100, 109, 70, 48, 97, 87, 57, 117, 86, 71, 108, 115, 90, 83, 53, 69, 90, 87, 78, 118, 90, 71, 85, 61 });

    /// <summary>
    /// The format marker expected in the first byte of the terrain buffer.
    /// </summary>
    private const byte TerrainFormatKMV = 4;

    /// <summary>
    /// Decodes the specified terrain buffer.
    /// </summary>
    /// <param name="tileKey">The tile key.</param>
    /// <param name="input">The input buffer.</param>
    /// <returns>The decoded tile, or null if the buffer could not be decoded.</returns>
    public static TileGrid ReadTile(TileId tileKey, byte[] input)
    {
        // A null buffer is a caller error, whereas an empty buffer simply yields no tile.
        if (input == null)
        {
            throw new ArgumentNullException(nameof(input));
        }

        if (input.Length == 0)
        {
            return null;
        }

        // A truncated or malformed buffer shows up as an IOException, such as
        // EndOfStreamException, or an ArgumentException, including its out-of-range subtype. Both
        // become a null result, and any other exception propagates.
        try
        {
            // Only marker 4 is decoded; any other first byte falls through to null.
            if (input[0] == TerrainFormatKMV)
            {
                TileGrid tileBuffer = null;
                using (TimingScope scope = TelemetryHub.StartScope(ScopeName))
                {
                    // The header starts right after the one-byte format marker.
                    tileBuffer = DecodeKMV(tileKey, input, 1);
                }
                return tileBuffer;
            }
        }
        catch (IOException)
        {
        }
        catch (ArgumentException)
        {
        }

        return null;
    }

    private static unsafe TileGrid DecodeKMV(TileId tileKey, byte[] array, int startOffset)
    {
        // Samples start 16 bytes after the header start, past four 32-bit ints: width, height,
        // minimum elevation and compressed size. With startOffset 1 they begin at byte 17.
        const int StartOffsetData = 16;

        // Read the width and height of the uncompressed data.
        int width = BitConverter.ToInt32(array, startOffset);
        // Width and height must each lie in 1..1000.
        if (width < 1 || width > 1000)
        {
            return null;
        }

        int height = BitConverter.ToInt32(array, startOffset + sizeof(int));
        if (height < 1 || height > 1000)
        {
            return null;
        }

        // Read the minimum elevation
        int terrainMinimumZ = BitConverter.ToInt32(array, startOffset + (sizeof(int) * 2));
        // The minimum must fit in a short because it is added to each short sample.
        if (terrainMinimumZ < short.MinValue || terrainMinimumZ > short.MaxValue)
        {
            return null;
        }

        // Read the data size
        int sizeCompressed = BitConverter.ToInt32(array, startOffset + (sizeof(int) * 3));
        if (sizeCompressed < 0 || sizeCompressed > 200000)
        {
            return null;
        }

        // Decompress the data
        short[] decompressedData;
        fixed (byte* bytes = array)
        {
            var algorithm = new FrameDecoder();
            decompressedData = algorithm.DecodeFrame(bytes, array.Length, startOffset + StartOffsetData);
        }

        if (decompressedData == null)
        {
            return null;
        }

        // Samples are stored relative to the minimum, so adding it restores absolute elevations.
        // For example, stored 120 with minimum -50 gives 70. The short addition wraps on overflow.
        for (int index = 0; index < decompressedData.Length; index++)
        {
            decompressedData[index] += (short)terrainMinimumZ;
        }

        return new ShortElevationTile(tileKey, decompressedData, width, height);
    }
}
