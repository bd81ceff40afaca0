/*
 * Turns a byte array into a MeshScene by looking at its leading bytes to choose a decoding path: a
 * gzip header, a two-byte LZMA properties prefix, a leading 4 that marks chunk-encoded data, or
 * otherwise raw bytes. Every path ends in SceneLoader with right-handed coordinates, given either
 * a byte array or the native buffer from the chunk decoder. Each stage runs inside a telemetry
 * timing scope: metadata for chunk decoding, secondary for LZMA, and primary for the scene load
 * itself.
 */
using Microsoft.Geospatial;
using System;
using System.IO;
using System.IO.Compression;

internal static class ModelReader
{
    /// <summary>
    /// Reads a model from the given bytes, which may be gzip- or LZMA-compressed or chunk-encoded.
    /// </summary>
    /// <param name="data">The model bytes.</param>
    /// <param name="options">The options passed to the chunk decoder.</param>
    /// <param name="includeIndices">Whether to load indices.</param>
    public static MeshScene Load(byte[] data, ChunkOptions options = default(ChunkOptions), bool includeIndices = false)
    {
        if (data == null)
        {
            throw new ArgumentNullException("data");
        }
        // Inputs shorter than seven bytes are rejected before any header byte is read, so the
        // checks below can index the first bytes without going out of range.
        if (data.Length < 7)
        {
            throw new InvalidDataException(StringDecoder.Decode(new byte[]
            {
        1,
        84,
        87,
        86,
        122,
        97,
        67,
        66,
        111,
        90,
        87,
        70,
        107,
        90,
        88,
        73,
        103,
        97,
        88,
        77,
        103,
        98,
        109,
        57,
        48,
        73,
        72,
        74,
        108,
        89,
        50,
        57,
        110,
        98,
        109,
        108,
        54,
        90,
        87,
        81,
        117
            }));
        }

        // The bytes 31, 139, 8 are the gzip magic number followed by the deflate method byte.
        if (data[0] == 31 && data[1] == 139 && data[2] == 8)
        {
            byte[] decompressed;
            MeshScene result;
            using (MemoryStream compressedStream = new MemoryStream(data))
            {
                using (GZipStream gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                {
                    // The last four bytes of a gzip stream hold the uncompressed size, and the
                    // output array is sized from them. A MemoryStream over a fixed array cannot
                    // grow, so the data must fit exactly: for example, a trailer of 00 10 00 00
                    // gives a 4096-byte buffer.
                    decompressed = new byte[(int)BitConverter.ToUInt32(data, data.Length - 4)];
                    using (MemoryStream outputStream = new MemoryStream(decompressed))
                    {
                        gzipStream.CopyTo(outputStream);
                        result = LoadBytes(decompressed, includeIndices);
                    }
                }
            }
            return result;
        }

        // This format uses LZMA.
        if (data[0] == 93 && data[1] == 0)
        {
            // The whole array, header included, goes to DecompressLzma, which reads the properties
            // and size fields itself.
            return LoadBytes(DecompressLzma(data), includeIndices);
        }

        // The marker byte is left out of the ArraySegment, so the decoder sees only the bytes
        // after it.
        if (data[0] == 4)
        {
            using (TimingScope scope = TelemetryHub.StartScope(ServiceConstants.MetadataResourceName))
            {
                using (DecodeStream decoder = new DecodeStream(new DecoderOptions(options)))
                {
                    // The native buffer is disposed when LoadBuffer returns, so SceneLoader must
                    // be finished with it before then.
                    using (NativeBuffer buffer = decoder.Decode(new ArraySegment<byte>(data, 1, data.Length - 1)))
                    {
                        return LoadBuffer(buffer, includeIndices);
                    }
                }
            }
        }

        // Data that matches no header is treated as an uncompressed model.
        return LoadBytes(data, includeIndices);
    }

    /// <summary>
    /// Byte-array and native-buffer inputs are both loaded as right-handed with the same options,
    /// differing only in the SceneLoader entry point.
    /// </summary>
    private static MeshScene LoadBytes(byte[] data, bool includeIndices)
    {
        using (TimingScope scope = TelemetryHub.StartScope(ServiceConstants.PrimaryResourceName))
        {
            return new SceneLoader().LoadFromBytes(data, Handedness.RightHanded, includeIndices);
        }
    }

    private static MeshScene LoadBuffer(NativeBuffer buffer, bool includeIndices)
    {
        using (TimingScope scope = TelemetryHub.StartScope(ServiceConstants.PrimaryResourceName))
        {
            return new SceneLoader().LoadFromBuffer(buffer, Handedness.RightHanded, includeIndices);
        }
    }

    private static byte[] DecompressLzma(byte[] compressed)
    {
        using (TimingScope scope = TelemetryHub.StartScope(ServiceConstants.SecondaryResourceName))
        {
            using (MemoryStream input = new MemoryStream(compressed))
            {
                // Expected layout: 5 properties bytes, then an 8-byte little-endian uncompressed
                // size, then the compressed stream.
                byte[] properties = new byte[5];
                if (input.Read(properties, 0, 5) != 5)
                {
                    throw new InvalidOperationException(StringDecoder.Decode(new byte[]
                    {
                1,
                97,
                87,
                53,
                119,
                100,
                88,
                81,
                103,
                76,
                109,
                120,
                54,
                98,
                87,
                69,
                103,
                97,
                88,
                77,
                103,
                100,
                71,
                57,
                118,
                73,
                72,
                78,
                111,
                98,
                51,
                74,
                48
                    }));
                }
                LzmaDecoder decoder = new LzmaDecoder();
                decoder.SetDecoderProperties(properties);
                long outputSize = 0L;
                // Reads the size one byte at a time and throws if the stream ends first. Load
                // accepts inputs of seven bytes or more, so a 7-to-12-byte input passes the
                // properties read but fails here.
                for (int i = 0; i < 8; i++)
                {
                    int next = input.ReadByte();
                    if (next < 0)
                    {
                        throw new InvalidOperationException(StringDecoder.Decode(new byte[]
                        {
                    1,
                    81,
                    50,
                    70,
                    117,
                    74,
                    51,
                    81,
                    103,
                    85,
                    109,
                    86,
                    104,
                    90,
                    67,
                    65,
                    120
                        }));
                    }
                    // Each byte is shifted into place by 8 times its position: bytes 00 01 00 00
                    // 00 00 00 00 give 256.
                    outputSize |= (long)((byte)next) << 8 * i;
                }
                byte[] output = new byte[outputSize];
                using (MemoryStream outputStream = new MemoryStream(output))
                {
                    // The decoder gets the remaining compressed length and the expected output
                    // size, and writes into the pre-sized array.
                    decoder.Code(input, outputStream, input.Length - input.Position, outputSize, null);
                }
                return output;
            }
        }
    }
}
