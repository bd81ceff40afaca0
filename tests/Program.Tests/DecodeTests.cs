using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using SharpCompress.Compressors.LZMA;
using Xunit;

public class DecodeTests
{
    private static readonly byte[] Sample = Enumerable.Range(0, 300).Select(i => (byte)(i * 7 % 13)).ToArray();

    // Raw LZMA stream with the props the code fixes (5D 00 00 02 00).
    private static byte[] Lzma(byte[] data)
    {
        var output = new MemoryStream();
        var lzma = new LzmaStream(new LzmaEncoderProperties(false, 1 << 17), false, output);
        lzma.Write(data, 0, data.Length);
        lzma.Dispose();
        Assert.Equal(ArchiveReader.LzmaProperties, lzma.Properties);
        return output.ToArray();
    }

    // Tag byte with bit 7 and the size as a varint (6 bits, 0x40 = more, then 7-bit groups), then the LZMA stream.
    internal static byte[] TaggedLzma(byte[] data)
    {
        var header = new List<byte> { (byte)(0x80 | (data.Length & 63) | (data.Length >= 64 ? 0x40 : 0)) };
        for (int rest = data.Length >> 6; rest > 0; rest >>= 7)
        {
            header.Add((byte)((rest & 127) | (rest >= 128 ? 0x80 : 0)));
        }
        return header.Concat(Lzma(data)).ToArray();
    }

    private static byte[] TaggedZstd(byte[] data)
    {
        using var compressor = new ZstdSharp.Compressor();
        return new byte[] { 4 }.Concat(compressor.Wrap(data).ToArray()).ToArray();
    }

    private static TileId Tile(int level) => new TileId(new LatLon(47.6, -122.3), new TileLevelOfDetail(level));

    // Job 1: tagged payloads.
    [Fact]
    public void PayloadDecoderUnpacksLzmaZstdAndStored()
    {
        Assert.Equal(Sample, PayloadDecoder.Decode(TaggedLzma(Sample), ChunkOptions.Default));
        Assert.Equal(Sample, PayloadDecoder.Decode(TaggedZstd(Sample), ChunkOptions.Default));
        Assert.Equal(Sample, PayloadDecoder.DecodeWithMethod(new byte[] { 2 }.Concat(Sample).ToArray(), 0, Sample.Length + 1, ChunkOptions.Default, out CompressionMethod method));
        Assert.Equal(CompressionMethod.Uncompressed, method);
        Assert.Throws<InvalidOperationException>(() => PayloadDecoder.Decode(new byte[] { 9, 1 }, ChunkOptions.Default));
    }

    // int32 count, count x (name, int32 length), then the payloads.
    internal static byte[] Archive(params (string Name, byte[] Data)[] entries)
    {
        var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(entries.Length);
            foreach (var entry in entries)
            {
                writer.Write(entry.Name);
                writer.Write(entry.Data.Length);
            }
            foreach (var entry in entries)
            {
                writer.Write(entry.Data);
            }
        }
        return stream.ToArray();
    }

    // Job 2: named-entry archives, also LZMA-packed.
    [Fact]
    public void ArchiveReaderReadsNamedEntries()
    {
        byte[] archive = Archive(("a.bin", Sample), ("empty", new byte[0]));
        var entries = ArchiveReader.ReadDictionary(ArchiveReader.DecompressArchive(TaggedLzma(archive)));
        Assert.Equal(new[] { "a.bin", "empty" }, entries.Keys);
        Assert.Equal(Sample, entries["a.bin"]);
        Assert.Empty(entries["empty"]);
    }

    // Job 5 (the sample blocks of DEM formats 5 and 6; ElevationDecoder.Decode itself waits for the codec part's DecompressByte).
    [Fact]
    public void BlockDecoderReadsUInt16AndFloatBlocksAtTheirOffsets()
    {
        ushort[] heights = { 0, 1000, 65535, 42 };
        byte[] raw = new byte[8];
        Buffer.BlockCopy(heights, 0, raw, 0, 8);
        byte[] format5 = new byte[20].Concat(new byte[] { 2, 0, 2, 0 }).Concat(TaggedLzma(raw)).ToArray();
        format5[0] = 5;
        Assert.Equal(heights, new BlockDecoder(ChunkOptions.Default).DecompressUInt16(format5, out int w, out int h, 20));
        Assert.Equal((2, 2), (w, h));
        float[] meters = { -3.5f, 0f, 8848f, 1.25f };
        byte[] block = new byte[16];
        Buffer.BlockCopy(meters, 0, block, 0, 16);
        byte[] format6 = new byte[12].Concat(new byte[] { 2, 0, 2, 0 }).Concat(TaggedZstd(block)).ToArray();
        format6[0] = 6;
        Assert.Equal(meters, new BlockDecoder(ChunkOptions.Default).DecompressFloat(format6, out w, out h, 12));
    }

    // Job 6: the public factories and the grids' normalized range output.
    [Fact]
    public void ElevationTileFactoriesGiveRangeAndRows()
    {
        Assert.Null(ElevationTile.FromNull().Result);
        var tile = ElevationTile.FromDataInMeters(Tile(10), 2, 2, new float[] { 10f, 20f, 30f, 50f });
        using (NativeBuffer range = tile.DataSource().GetElevationRange(out float min, out float span))
        {
            Assert.Equal((10f, 40f), (min, span));
            // rows come out south first: 30, 50, 10, 20
            Assert.Equal(new ushort[] { 32767, 65535, 0, 16383 }, Enumerable.Range(0, 4).Select(i => BitConverter.ToUInt16(range.ToArray(), 2 * i)));
        }
        var bytes = new byte[] { 0xEE, 1, 0, 2, 0, 3, 0, 4, 0 };
        var normalized = ElevationTile.FromNormalizedData(Tile(10), 2, 2, -5f, 100f, bytes, 1);
        using (NativeBuffer range = normalized.DataSource().GetElevationRange(out float min, out float span))
        {
            Assert.Equal((-5f, 100f), (min, span));
            Assert.Equal(new byte[] { 3, 0, 4, 0, 1, 0, 2, 0 }, range.ToArray());
        }
        Assert.Throws<ArgumentException>(() => ElevationTile.FromNormalizedData(Tile(10), 2, 3, 0f, 1f, new ushort[6]));
    }

    // Job 7: a ridge running north-south, lit from the west.
    [Fact]
    public void HillshadeLightsFacesTowardTheLight()
    {
        const int size = 9;
        var samples = new float[size * size];
        for (int row = 0; row < size; row++)
            for (int col = 0; col < size; col++)
                samples[row * size + col] = 40f - 10f * Math.Abs(col - 4);
        var grid = new FloatElevationTile(Tile(20), size, size, samples);
        var light = new Vector3F(-1f, 0f, 1f);
        light.NormalizeInPlace();
        var settings = new HillshadeSettings(false, 0f, 1f, -1f, -1f, light, new Rgba32Color(0, 0, 0, 255), new Rgba32Color(255, 255, 255, 255));
        var bitmap = new Grid<Rgba32Color>(size - 1, size - 1);
        HillshadeRenderer.RenderHillshade(settings, grid, null, bitmap);
        Rgba32Color west = bitmap.Get(1, 3), east = bitmap.Get(6, 3);
        Assert.Equal(255, west.GetRed());
        Assert.True(west.GetAlpha() > 0);
        Assert.Equal(0, east.GetRed());
        Assert.True(east.GetAlpha() > 0);
    }

    // Job 8: the cache drops the least recently used item when over size, and tells the handler.
    [Fact]
    public void ChunkMapEvictsBySizeAndReportsRemoved()
    {
        var map = new ChunkMap<int, string>();
        var removed = new List<int>();
        map.AddItemRemovedHandler((k, v) => removed.Add(k));
        long half = ChunkMap<int, string>.DefaultMaxSize / 2;
        map.AddNewEntryWithSize(0, "pinned", half, true);
        map.AddNewEntryWithSize(1, "a", half / 2, false);
        map.AddNewEntryWithSize(2, "b", half / 2, false);
        Assert.True(map.TryGetValue(1, out _)); // 1 is now more recent than 2
        map.AddNewEntryWithSize(3, "c", half / 2, false);
        Assert.Equal(new[] { 2 }, removed);
        Assert.True(map.ContainsKey(0) && map.ContainsKey(1) && map.ContainsKey(3));
        map.Remove(1);
        Assert.Equal(new[] { 2, 1 }, removed);
    }
}
