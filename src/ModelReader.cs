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

        if (data[0] == 31 && data[1] == 139 && data[2] == 8)
        {
            byte[] array;
            MeshScene result;
            using (MemoryStream memoryStream = new MemoryStream(data))
            {
                using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    array = new byte[(int)BitConverter.ToUInt32(data, data.Length - 4)];
                    using (MemoryStream memoryStream2 = new MemoryStream(array))
                    {
                        gzipStream.CopyTo(memoryStream2);
                        result = LoadBytes(array, includeIndices);
                    }
                }
            }
            return result;
        }

        // This format uses LZMA.
        if (data[0] == 93 && data[1] == 0)
        {
            return LoadBytes(DecompressLzma(data), includeIndices);
        }

        if (data[0] == 4)
        {
            byte[] src = data;
            using (TimingScope scope = TelemetryHub.StartScope(ServiceConstants.MetadataResourceName))
            {
                using (DecodeStream decoder = new DecodeStream(new DecoderOptions(options)))
                {
                    using (NativeBuffer buffer = decoder.Decode(new ArraySegment<byte>(src, 1, src.Length - 1)))
                    {
                        return LoadBuffer(buffer, includeIndices);
                    }
                }
            }
        }

        return LoadBytes(data, includeIndices);
    }

    private static MeshScene LoadBytes(byte[] data, bool includeIndices)
    {
        using (TimingScope scope = TelemetryHub.StartScope(ServiceConstants.PrimaryResourceName))
        {
            SceneLoader loader = new SceneLoader();
            return loader.LoadFromBytes(data, Handedness.RightHanded, includeIndices);
        }
    }

    private static MeshScene LoadBuffer(NativeBuffer buffer, bool includeIndices)
    {
        using (TimingScope scope = TelemetryHub.StartScope(ServiceConstants.PrimaryResourceName))
        {
            SceneLoader loader = new SceneLoader();
            return loader.LoadFromBuffer(buffer, Handedness.RightHanded, includeIndices);
        }
    }

    private static byte[] DecompressLzma(byte[] compressed)
    {
        using (TimingScope scope = TelemetryHub.StartScope(ServiceConstants.SecondaryResourceName))
        {
            using (MemoryStream memoryStream = new MemoryStream(compressed))
            {
                byte[] array = new byte[5];
                if (memoryStream.Read(array, 0, 5) != 5)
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
                decoder.SetDecoderProperties(array);
                long num = 0L;
                for (int i = 0; i < 8; i++)
                {
                    int num2 = memoryStream.ReadByte();
                    if (num2 < 0)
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
                    num |= (long)((byte)num2) << 8 * i;
                }
                byte[] output = new byte[num];
                using (MemoryStream memoryStream2 = new MemoryStream(output))
                {
                    long num3 = memoryStream.Length - memoryStream.Position;
                    decoder.Code(memoryStream, memoryStream2, num3, num, null);
                }
                return output;
            }
        }
    }
}
