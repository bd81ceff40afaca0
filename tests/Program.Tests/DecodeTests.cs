using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Geospatial;
using Microsoft.Geospatial.VectorMath;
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

    // Tagged payloads.
    [Fact]
    public void PayloadDecoderUnpacksLzmaZstdAndStored()
    {
        Assert.Equal(Sample, PayloadDecoder.Decode(TaggedLzma(Sample), ChunkOptions.Default));
        Assert.Equal(Sample, PayloadDecoder.Decode(TaggedZstd(Sample), ChunkOptions.Default));
        var streamed = new MemoryStream(); // a frame without content size
        using (var zstd = new ZstdSharp.CompressionStream(streamed)) zstd.Write(Sample);
        Assert.Equal(Sample, PayloadDecoder.Decode(new byte[] { 4 }.Concat(streamed.ToArray()).ToArray(), ChunkOptions.Default));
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

    // Named-entry archives, also LZMA-packed.
    [Fact]
    public void ArchiveReaderReadsNamedEntries()
    {
        byte[] archive = Archive(("a.bin", Sample), ("empty", new byte[0]));
        var entries = ArchiveReader.ReadDictionary(ArchiveReader.DecompressArchive(TaggedLzma(archive)));
        Assert.Equal(new[] { "a.bin", "empty" }, entries.Keys);
        Assert.Equal(Sample, entries["a.bin"]);
        Assert.Empty(entries["empty"]);
    }

    // The FLT file rebuilt from an archive.
    [Fact]
    public void BinaryDataFileRebuildsFltFromArchive()
    {
        byte[] schema = { 1, 2, 3 };
        byte[] ontology = Sample;
        byte[] archive = Archive(("ScaleRanges", new byte[] { (byte)'1', (byte)'|', (byte)'9' }), ("CMF.ont", ontology),
            ("Schema.ont", schema), ("BucketVersion", new byte[] { (byte)'2', (byte)'.', (byte)'5' }));
        using var reader = BinaryDataFile.OpenReader(new BinaryReader(new MemoryStream(archive)), "unified.flt");
        Assert.Equal("1|9", reader.ReadString());
        Assert.Equal(3UL, reader.ReadUInt64());
        Assert.Equal(schema, reader.ReadBytes(3));
        byte[] deflated = reader.ReadBytes((int)reader.ReadUInt32());
        var inflated = new MemoryStream();
        new System.IO.Compression.DeflateStream(new MemoryStream(deflated), System.IO.Compression.CompressionMode.Decompress).CopyTo(inflated);
        Assert.Equal(ontology, inflated.ToArray());
        Assert.Equal("2.5", reader.ReadString());
        Assert.Equal(LabelSet.FirstLabel(), reader.ReadString());
        Assert.Throws<KeyNotFoundException>(() => BinaryDataFile.OpenReader(new BinaryReader(new MemoryStream(archive)), "other.flt"));
    }

    private sealed class TestCache : GridChunkCache
    {
        public TestCache(SchemaModel schema)
        {
            SetSchemas(new Dictionary<int, SchemaModel> { [2] = schema });
            SetUsePool(true);
        }

        protected override System.Threading.Tasks.Task PrepareAsync(System.Threading.CancellationToken p0 = default) => throw new NotSupportedException();
        public override System.Threading.Tasks.Task<ItemKey> FetchChunkAsync(TileKey p0, int p1, System.Threading.CancellationToken p2 = default) => throw new NotSupportedException();
        public override System.Threading.Tasks.Task<EntityGrid> LoadEntityGridAsync(int p0, TileKey p1, GridKey<Flag> p2, TileKey p3, PerfCounters p4, ChunkMap<long, DataSection> p5) => throw new NotSupportedException();

        public EntityGrid Build(FullChunkDataPart part, int grid) => BuildChunk(FromFullChunk(part, ChunkOptions.Default), 3, new GridKey<Flag>(new TileKey(grid), 0, Flag.Unset), new PerfCounters(), ChunkOptions.Default);
    }

    internal static byte[] Records(params (BlockKind Kind, byte[] Payload)[] records)
    {
        var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(records.Length);
            foreach (var record in records)
            {
                writer.Write((int)record.Kind);
                writer.Write(record.Payload.Length);
                writer.Write(record.Payload);
            }
        }
        return stream.ToArray();
    }

    // An entity grid built from a cached section of three grid chunks.
    [Fact]
    public void GridChunkCacheBuildsTheRequestedGrid()
    {
        var schema = new SchemaModel();
        var fields = new List<ModelField>();
        var entity = new ModelTable("Entity", false, fields);
        fields.Add(new ModelField(0, false, false, false, false, "Id", entity));
        schema.Add(entity);
        var ids = new MemoryStream();
        using (var columns = new ColumnWriter(ids))
        {
            columns.WriteByte(1);
            columns.WriteVarUInt(2);
            columns.WriteVarUInt(0);
            columns.WriteInt64s(new long[] { 9, 5 });
        }
        var blobs = new MemoryStream();
        using (var writer = new BinaryWriter(blobs))
        {
            writer.Write(1);
            writer.Write(77L);
            writer.Write(2);
            writer.Write(new byte[] { 6, 6 });
        }
        byte[] other = new byte[] { 2 }.Concat(Records((BlockKind.RawData, new byte[] { 1 }))).ToArray();
        byte[] zstd = TaggedZstd(Records((BlockKind.RawData, new byte[] { 4 })));
        byte[] wanted = TaggedLzma(Records((BlockKind.Features, ids.ToArray()), (BlockKind.Entities, new byte[] { 0xFF }),
            (BlockKind.RawData, new byte[] { 7, 8, 9 }), (BlockKind.Blobs, blobs.ToArray())));
        var headers = FullChunkHeaderList.CreateEmpty();
        headers.Add(10, zstd.Length, 2);
        headers.Add(11, other.Length, 2);
        headers.Add(12, wanted.Length, 2);
        headers.Finish();
        var headerBytes = new MemoryStream();
        headerBytes.WriteByte(2);
        headers.WriteTo(headerBytes);
        var part = new FullChunkDataPart();
        part.SetHeaderBytes(headerBytes.ToArray());
        part.SetDataBytes(zstd.Concat(other).Concat(wanted).ToArray());

        EntityGrid grid = new TestCache(schema).Build(part, 12);
        Assert.Equal(new TileKey(12), grid.GridKey.Grid);
        Assert.Equal(5L, grid.FindEntity(5).Id());
        Assert.Empty(grid.Components); // entities are read only when the grid key's flag is set
        Assert.Equal(new byte[] { 7, 8, 9 }, grid.Trailer);
        Assert.Equal(77L, grid.Blobs[0].Position);
        Assert.Equal(new byte[] { 6, 6 }, grid.Blobs[0].Payload);
        Assert.Null(new TestCache(schema).Build(part, 13));
        Assert.Equal(new byte[] { 4 }, new TestCache(schema).Build(part, 10).Trailer); // a zstd chunk with chunks after it
    }

    private static MeshScene TwoMeshScene()
    {
        var scene = new MeshScene(Handedness.RightHanded);
        var square = new Mesh2(Handedness.RightHanded, new[] { new Vector3D(0, 0, 0), new Vector3D(1, 0, 0), new Vector3D(1, 1, 0), new Vector3D(0, 1, 0) }, new Vector3D(10, 0, 0));
        square.SetTriangleIndices(new List<int> { 0, 1, 2, 0, 2, 3 });
        square.SetTriangleStrips(new List<List<int>> { new List<int> { 0, 1, 3, 2 } });
        var strip = new Mesh2(Handedness.RightHanded, new[] { new Vector3D(0, 0, 1), new Vector3D(2, 0, 1), new Vector3D(0, 2, 1) }, new Vector3D(0, 0, 0));
        strip.SetTriangleStrips(new List<List<int>> { new List<int> { 0, 1, 2 } });
        strip.SetTriangleIndices(new List<int> { 2, 1, 0 });
        scene.AddMeshes(new[] { square, strip });
        return scene;
    }

    // Model tiles written by ModelSerializer and read back raw, gzip-wrapped, .lzma-wrapped and zstd-tagged.
    [Fact]
    public void ModelReaderLoadsWhatModelSerializerWrote()
    {
        MeshScene written = TwoMeshScene();
        var serializer = new ModelSerializer(written);
        byte[] raw = serializer.Serialize(Handedness.RightHanded);
        var lzmaFile = new MemoryStream();
        var encoder = new LzmaStream(new LzmaEncoderProperties(false, 1 << 16), false, lzmaFile);
        encoder.Write(raw, 0, raw.Length);
        encoder.Dispose();
        byte[] lzma = encoder.Properties.Concat(BitConverter.GetBytes((long)raw.Length)).Concat(lzmaFile.ToArray()).ToArray();
        foreach (byte[] input in new[] { raw, serializer.Compress(Handedness.RightHanded), lzma, TaggedZstd(raw) })
        {
            MeshScene read = ModelReader.Load(input);
            Assert.Equal(2, read.GetMeshes().Count);
            for (int i = 0; i < 2; i++)
            {
                Mesh2 expected = written.GetMeshes()[i], actual = read.GetMeshes()[i];
                Assert.Equal(expected.GetWorldVertices(), actual.GetWorldVertices());
                Assert.Equal(expected.GetTriangleIndices(), actual.GetTriangleIndices());
                Assert.Equal(expected.GetTriangleStrips(), actual.GetTriangleStrips());
            }
        }
        // triangulated, the strip becomes a triangle list ahead of the mesh's own triangles
        Assert.Equal(new[] { 0, 1, 2, 2, 1, 0 }, ModelReader.Load(raw, ChunkOptions.Default, true).GetMeshes()[1].GetTriangleIndices());

        // Strips converted in place keep the triangles a mesh already had; an empty scene has the zero box.
        written.PurgeDegenerateFaces();
        Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 0, 1, 3, 3, 1, 2 }, written.GetMeshes()[0].GetTriangleIndices());
        Assert.Equal(new Vector3D(0, 0, 0), new MeshScene(Handedness.RightHanded).GetBounds().Item2);
    }

    // DEM tiles, format 5 (16-bit normalized between min and max) and 6 (float meters).
    [Fact]
    public void ElevationDecoderReadsNormalizedAndFloatTiles()
    {
        ushort[] heights = { 0, 65535, 32768, 13107 };
        byte[] raw = new byte[8];
        Buffer.BlockCopy(heights, 0, raw, 0, 8);
        byte[] format5 = new byte[20].Concat(new byte[] { 2, 0, 2, 0 }).Concat(TaggedLzma(raw)).ToArray();
        format5[0] = 5;
        BitConverter.GetBytes(-100f).CopyTo(format5, 4);
        BitConverter.GetBytes(1210f).CopyTo(format5, 8);
        format5[12] = 2;
        format5[14] = 2;
        TileGrid normalized = ElevationDecoder.Decode(Tile(12), format5);
        Assert.IsType<NormalizedElevationTile>(normalized);
        Assert.Equal(new[] { -100f, 1210f, 555.01f, 162f }, normalized.GetSamples().Select(v => (float)Math.Round(v, 2)));
        Assert.Equal(1210f, normalized.GetValue(0, 1));

        float[] meters = { -3.5f, 0f, 8848f, 1.25f };
        byte[] block = new byte[16];
        Buffer.BlockCopy(meters, 0, block, 0, 16);
        byte[] format6 = new byte[12].Concat(new byte[] { 2, 0, 2, 0 }).Concat(TaggedZstd(block)).ToArray();
        format6[0] = 6;
        format6[4] = 2;
        format6[6] = 2;
        TileGrid floats = ElevationDecoder.Decode(Tile(12), format6);
        Assert.Equal(meters, floats.GetSamples());
        Assert.False(floats.TryGetValue(out _));
        format6[4] = 3;
        Assert.Throws<InvalidDataException>(() => ElevationDecoder.Decode(Tile(12), format6));
    }

    // The public factories and the grids' normalized range output.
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

    // A ridge running north-south, lit from the west, in the shadow and highlight colours; a float or 565 colour keeps its channels as 32-bit.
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
        Assert.Equal(new Rgba32Color(255, 0, 51, 255), RgbaFloatColor.Create(1f, 0f, 0.2f, 1f).ToRgba32());
        Assert.Equal((ushort)0xF800, NamedColors.Red.ToRgb565().GetPacked());
        Assert.Equal(NamedColors.Red, new Rgb565Color2(0xF800).ToRgba32());
    }

    // The mip chain of 4x4 blocks (BC1) the Basis transcoder sizes and turns upside down (levels 1..3 are made anew from level 0: ClientsTests).
    [Fact]
    public unsafe void MipChainSizesAndFlipsEachLevel()
    {
        MipChain.CalculateMipLayout(8, 8, out int bytes, out int mips);
        Assert.Equal((56, 4), (bytes, mips));
        byte[] chain = Enumerable.Range(0, 56).Select(i => (byte)i).ToArray();
        fixed (byte* data = chain)
        {
            MipChain.ProcessTexture((IntPtr)data, chain.Length, 8, 8);
        }
        Assert.Equal(new byte[] { 16, 17, 18, 19, 23, 22, 21, 20 }, chain.Take(8));
    }

    // The cache drops the least recently used item when over size, and tells the handler.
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
