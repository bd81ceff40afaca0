using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Geospatial;
using Microsoft.Geospatial.VectorMath;
using Xunit;

/// <summary> The map data clients against the stand-in service, with data files made by the project's own writers. </summary>
public class ClientsTests
{
    /// <summary> Signs in to the stand-in with every map data endpoint pointing at it. </summary>
    private static async Task<SessionClient> SignInAsync(StandIn service)
    {
        var configuration = service.Configuration();
        string b = service.Base;
        configuration.Set("image\\tile", b + "/tiles/image?subdomain={subdomain}&tileId={tileId}&key={key}&genId={genId}&layers={layers}&language={language}&region={region}");
        configuration.Set("model\\tile", b + "/tiles/model?subdomain={subdomain}&genId={genId}&tileId={tileId}{&{attkey}={attval}}");
        configuration.Set("elevation\\tile", b + "/tiles/elevation?subdomain={subdomain}&genId={genId}&tileId={tileId}{&{attkey}={attval}}");
        configuration.Set("coverageMap\\tile", b + "/tiles/coverage?subdomain={subdomain}&tileId={tileId}&genId={genId}&imageType={imageType}{&{attkey}={attval}}");
        configuration.Set("odvs\\schema", b + "/odvs/schema?genId={genId}&subdomain={subdomain}");
        configuration.Set("odvs\\header", b + "/odvs/header?subdomain={subdomain}&genId={genId}&gridId={gridId}&dataSource={dataSource}");
        configuration.Set("odvs\\version", b + "/odvs/version?dataTypeId={dataTypeId}&src={src}&subdomain={subdomain}");
        configuration.Set("odvs\\index", b + "/odvs/index?dataTypeId={dataTypeId}&dataVersion={dataVersion}&subdomain={subdomain}");
        configuration.Set("odvs\\chunk", b + "/odvs/chunk?dataTypeId={dataTypeId}&dataVersion={dataVersion}&chunkId={chunkId}&subdomain={subdomain}");
        return await ConfigTests.SignInAsync(service, service.Key, configuration);
    }

    private static void Put(StandIn service, string relative, byte[] content)
    {
        string file = Path.Combine(service.DataFolder, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, content);
    }

    // A 1x1 PNG, as imagery tiles are served.
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

    // The imagery tile of a tile id, layer and language is the file the service holds for them.
    [Fact]
    public async Task ImageryTileComesBackForItsLayerAndLanguage()
    {
        using (var service = new StandIn())
        {
            var client = await SignInAsync(service);
            client.GetConfiguration().Set("image\\layers\\aerial", "a");
            Put(service, "generation/7/image/generation.txt", Encoding.ASCII.GetBytes("4"));
            Put(service, "image/4/a/fr-FR/0231", Png);
            Put(service, "image/4/a/en-US/0231", new byte[0]);
            using (var imagery = await TileImageryClient.CreateAsync(client))
            {
                Assert.Equal(Png, (await imagery.GetTileDataAsync(TileId.Parse("0231"), "image\\layers\\aerial", null, "fr", "FR")).Value.ImageData);

                // An empty answer is the client's "no tile".
                Assert.Null(await imagery.GetTileDataAsync(TileId.Parse("0231"), "image\\layers\\aerial"));

                // A style's parameters choose the file too.
                client.GetConfiguration().Set("image\\tile", client.GetConfiguration().Get("image\\tile") + "&{styleKey}={styleValue}");
                client.GetConfiguration().Set("image\\styles\\key", "st");
                client.GetConfiguration().Set("image\\styles\\dark", "dark");
                Put(service, "image/4/a/en-US/0231&st=dark", Png);
                var style = new Dictionary<string, string> { { "styleKey", "image\\styles\\key" }, { "styleValue", "image\\styles\\dark" } };
                Assert.Equal(Png, (await imagery.GetTileDataAsync(TileId.Parse("0231"), "image\\layers\\aerial", style)).Value.ImageData);
            }
        }
    }

    // A 4x4 DXT1 block of one red colour, in a PKM header.
    internal static readonly byte[] RedPkm = Encoding.ASCII.GetBytes("PKM 10").Concat(new byte[] { 0, 0, 0, 4, 0, 4, 0, 4, 0, 4, 0x00, 0xF8, 0x00, 0xF8, 0, 0, 0, 0 }).ToArray();

    internal static NativeBuffer Native(byte[] bytes)
    {
        var buffer = new NativeBuffer(bytes.Length);
        System.Runtime.InteropServices.Marshal.Copy(bytes, 0, (IntPtr)buffer, bytes.Length);
        return buffer;
    }

    // A one-triangle model, or one of the triangles given (right-handed, as the service's files are), with a vertex at each
    // texture coordinate, whose texture is the given frame, gzip-compressed by ModelSerializer.
    internal static byte[] Model(Frame texture, Vector2F[] uvs = null, List<int> indices = null)
    {
        uvs = uvs ?? new[] { new Vector2F(0, 0), new Vector2F(1, 0), new Vector2F(0, 1) };
        var mesh = new Mesh2(Handedness.RightHanded);
        mesh.SetRawVertices(uvs.Select(uv => new Vector3F(uv.X, uv.Y, 0)).ToArray());
        mesh.SetColors(uvs);
        mesh.SetTriangleIndices(indices ?? new List<int> { 0, 1, 2 });
        var scene = new MeshScene(Handedness.RightHanded);
        scene.AddMeshes(new[] { mesh });
        scene.GetTextures().Add(texture);
        return new ModelSerializer(scene).Compress(Handedness.RightHanded);
    }

    // A model tile is fetched and parsed, and rendered to a mesh and RGB texture (its 4x4 DXT1 block, in a PKM header,
    // one red colour); a Basis texture goes to the transcoder stand-in, which cannot transcode it.
    [Fact]
    public async Task ModelTileIsParsedAndRendered()
    {
        using (var service = new StandIn())
        {
            var client = await SignInAsync(service);
            Put(service, "generation/7/mtx&tf=3dv3.txt", Encoding.ASCII.GetBytes("12"));
            Put(service, "model/12/3dv3/0123", Model(new Frame(Frame.FrameFlags.None, Frame.FrameKind.Texture, Native(RedPkm), null)));
            Put(service, "model/12/3dv3/0122", Model(new Frame(Frame.FrameFlags.None, Frame.FrameKind.Basis, Native(CodecTests.BasisFile(4, 4)), null)));

            using (var loader = new ModelTileLoader(client))
            using (var scene = await loader.GetModelTileAsync(TileId.Parse("0123")))
            {
                Assert.Equal(3, Assert.Single(scene.GetMeshes()).GetRawVertices().Length);
            }

            using (var imagery = await TileImageryClient.CreateAsync(client))
            {
                TileRenderKey tile = await imagery.RenderTileAsync(TileId.Parse("0123"), false, MeshEncoding.Etc1);
                Assert.Equal(new List<int> { 1, 0, 2 }, tile.Mesh.Indices); // turned into the default left-handed space
                Assert.Equal((MeshEncoding.Rgb24, 4, 4), (tile.Layer.Style, tile.Layer.Column, tile.Layer.Row));
                Assert.Equal(new byte[] { 255, 0, 0 }, tile.Layer.Source.ToArray().Take(3));
                await Assert.ThrowsAsync<InvalidOperationException>(() => imagery.RenderTileAsync(TileId.Parse("0122")));
            }
        }
    }

    // An 8x8 DXT1 model texture with mipmaps: top blocks a red/black checker, bottom blocks blue. Each level is made from
    // the one above and turned upside down like level 0: 4x4 blue over dark red, 2x2 the same, 1x1 their average.
    [Fact]
    public async Task ModelTextureMipLevelsAreAveraged()
    {
        using (var service = new StandIn())
        {
            var client = await SignInAsync(service);
            Put(service, "generation/7/mtx&tf=3dv3.txt", Encoding.ASCII.GetBytes("12"));
            byte[] checker = { 0x00, 0xF8, 0, 0, 0x44, 0x11, 0x44, 0x11 }, blue = { 0x1F, 0, 0, 0, 0, 0, 0, 0 };
            byte[] pkm = Encoding.ASCII.GetBytes("PKM 10").Concat(new byte[] { 0, 0, 0, 8, 0, 8, 0, 8, 0, 8 }).Concat(checker).Concat(checker).Concat(blue).Concat(blue).ToArray();
            Put(service, "model/12/3dv3/0123", Model(new Frame(Frame.FrameFlags.None, Frame.FrameKind.Texture, Native(pkm), null)));
            using (var imagery = await TileImageryClient.CreateAsync(client))
            {
                TileRenderKey tile = await imagery.RenderTileAsync(TileId.Parse("0123"), true, MeshEncoding.Dxt1);
                Assert.Equal(4, tile.Layer.Level);
                Assert.Equal(new byte[] { 0x00, 0x80, 0x1F, 0, 0x55, 0x55, 0, 0, 0x00, 0x80, 0x1F, 0, 0x55, 0, 0x55, 0x55, 0x10, 0x40, 0x10, 0x40, 0, 0, 0, 0 },
                    tile.Layer.Source.ToArray().Skip(32));
            }
        }
    }

    // An elevation tile is fetched for the generation of its product and decoded (format 6: float meters, stored).
    [Fact]
    public async Task ElevationTileIsFetchedAndDecoded()
    {
        using (var service = new StandIn())
        {
            var client = await SignInAsync(service);
            Put(service, "generation/7/elevation&diu=hrdtm.txt", Encoding.ASCII.GetBytes("9"));
            float[] meters = { -3.5f, 0f, 8848f, 1.25f };
            byte[] tile = new byte[] { 6, 0, 0, 0, 2, 0, 2, 0, 0, 0, 0, 0, 2, 0, 2, 0, 2 }.Concat(meters.SelectMany(BitConverter.GetBytes)).ToArray();
            Put(service, "elevation/9/hrdtm/0231", tile);
            using (var imagery = await TileImageryClient.CreateAsync(client))
            {
                Assert.Equal(meters, (await imagery.GetTileAsync(TileId.Parse("0231"))).GetSamples());

                // A tile the service lacks ends in the retriever's error.
                await Assert.ThrowsAsync<RetrieverException>(() => imagery.GetTileAsync(TileId.Parse("0232")));
            }
        }
    }

    // HTTP layer: the schema archive of archives, a header archive and a chunk message, each read by ModuleFetcher.
    [Fact]
    public async Task VectorSchemaHeaderAndChunkAreFetched()
    {
        using (var service = new StandIn())
        {
            var client = await SignInAsync(service);
            byte[] module = DecodeTests.TaggedLzma(DecodeTests.Archive(("Schema.ont", EmbeddedDataBlob.GetEmbeddedBytes)));
            Put(service, "odvs/schema/21", DecodeTests.Archive(("5", module)));
            Put(service, "odvs/header/21/ds_basemap_headmob/2", new byte[] { 42, 43 });
            var part = new FullChunkDataPart();
            part.SetHeaderBytes(new byte[] { 1 });
            part.SetDataBytes(new byte[] { 2, 3 });
            var chunk = new ChunkResponse();
            chunk.SetParts(new ChunkPart[] { part });
            var message = new MemoryStream();
            message.WriteByte(1);
            chunk.WriteTo(new BinaryWriter(message));
            Put(service, "odvs/chunk/" + (int)DataKind.Standard + "/8/1234", message.ToArray());

            var fetcher = new ModuleFetcher(client);
            var modules = await fetcher.GetModulesAsync(21);
            Assert.Equal(new[] { 5 }, modules.Keys);
            Assert.NotNull(modules[5].FindByName("FullChunkHeaderEntry"));
            Assert.Equal(new byte[] { 42, 43 }, (await fetcher.FetchPayloadAsync(21, "2", "ds_basemap_headmob")).ReadBytes(3));
            var bundle = await fetcher.GetBundleAsync(DataKind.Standard, 8, new TileKey(1234));
            Assert.Equal(new byte[] { 2, 3 }, ((FullChunkDataPart)Assert.Single(Assert.Single(bundle.Chunks()).Parts())).DataBytes());
        }
    }
    // A schema file in the layout SchemaModel.LoadSchema reads ("ONTG"): tables of untyped fields, each given as its name
    // then its field names. The code has no schema writer.
    private static byte[] Schema(params string[][] tables)
    {
        int fields = tables.Sum(t => t.Length - 1);
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        void Bools(bool value, int count)
        {
            w.Write(count);
            for (int i = 0; i < count; i += 8)
            {
                w.Write((byte)(value ? 0xFF << Math.Max(0, 8 - (count - i)) : 0));
            }
        }

        void Ints(int[] ints)
        {
            w.Write(ints.Length);
            Array.ForEach(ints, w.Write);
        }

        w.Write(Encoding.ASCII.GetBytes("ONTG"));
        w.Write((byte)1);
        w.Write("test");
        w.Write(tables.Sum(t => t.Length));
        Array.ForEach(tables.SelectMany(t => t).ToArray(), w.Write);
        w.Write(0);
        Bools(false, tables.Length);
        Bools(false, tables.Length);
        Bools(false, fields);
        Bools(true, fields);
        Bools(false, fields);
        Bools(false, fields);
        Bools(false, 0);
        Ints(tables.Select(t => t.Length - 1).ToArray());
        Ints(new int[0]);
        Ints(new int[0]);
        Ints(new int[fields]);
        Ints(new int[0]);
        return stream.ToArray();
    }

    // The coverage map says which tiles exist and their elevation range, through its level index, schema and tiles.
    [Fact]
    public async Task CoverageMapAnswersWhetherATileExistsAndItsRange()
    {
        using (var service = new StandIn())
        {
            var client = await SignInAsync(service);
            Put(service, "generation/7/cm&cm=dem&tf=hrdtm&cmt=dem.txt", Encoding.ASCII.GetBytes("3"));
            string folder = "coverage/3/dem/dem/hrdtm/";
            var level = new LevelInfo { LevelOfDetail = 1, Format = "cm", QuadkeyPrefix = "", Top = 1, Bottom = 4 };
            Put(service, folder + "2", ((MemoryStream)new LevelIndex(new[] { level }).ToStream()).ToArray());
            Put(service, folder + "3", Schema(new[] { "CoverageMap", "ElevationMaximum", "ElevationMinimum", "TextureResolution" }));
            var ranges = new Dictionary<TileId, ElevationRange> { [TileId.Parse("0")] = new ElevationRange(0, 900, 1), [TileId.Parse("012")] = new ElevationRange(-5, 80, 2) };
            Put(service, folder + "00", MapDataSerializer.WriteMapFile(TileId.Parse("0"), 0, 3, ranges));

            using (var coverage = new TileCoverageMap(client, new CoverageMapType("dem", "hrdtm")))
            {
                Assert.True(await coverage.ContainsTileAsync(TileId.Parse("012")));
                Assert.False(await coverage.ContainsTileAsync(TileId.Parse("013")));
                Assert.Equal(80f, (await coverage.GetTileInfoAsync(TileId.Parse("012"))).Value.ElevationMaximum());

                // A tile outside every level of the index has no covering tile and no range.
                Assert.Null(await coverage.GetTileInfoAsync(TileId.Parse("01230")));
            }
        }
    }

    private static byte[] Written(Action<Stream> write)
    {
        var stream = new MemoryStream();
        write(stream);
        return stream.ToArray();
    }

    // BlockCache loads the header (FLT) and schemas, EntityLoader locates an entity through the lookup grid of the chunk
    // that the data index names, fetched and decoded.
    [Fact]
    public async Task VectorEntityIsLocatedThroughTheChunkOfItsLookupGrid()
    {
        using (var service = new StandIn())
        {
            var client = await SignInAsync(service);
            Put(service, "generation/7/rvfo&ds=ds_basemap.txt", Encoding.ASCII.GetBytes("30"));
            Put(service, "generation/7/odvs&ods=ods_schema.txt", Encoding.ASCII.GetBytes("31"));
            var ontology = OntologyItem.CreateEmpty();
            ontology.BeginRecord();
            foreach (string role in new[] { "MapDisplay", "ShieldDisplay1", "ShieldDisplay2", "ShieldDisplay3", "ShieldDisplay4", "ShieldDisplay5", "ShieldDisplay6" })
            {
                ontology.NameRoles.AddEntry(role, role.Length);
            }

            ontology.Finish();
            byte[] ontologySchema = Schema(new[] { "Ontology", "PrimitiveType", "EntityType", "NameRole", "RelationshipType" },
                new[] { "PrimitiveTypeDefinition", "TypeKeyName", "TypeId", "GeometryType" }, new[] { "EntityTypeDefinition", "TypeKeyName", "TypeId", "ParentTypeId" }, new[] { "NameIdPair", "KeyName", "Id" });
            Put(service, "odvs/header/30/ds_basemap_headmob/2", DecodeTests.Archive(("ScaleRanges", Encoding.ASCII.GetBytes("1|10|2")),
                ("CMF.ont", Written(ontology.Serialize)), ("Schema.ont", ontologySchema), ("BucketVersion", Encoding.ASCII.GetBytes("2.5"))));
            Put(service, "odvs/schema/31", DecodeTests.Archive(("2", DecodeTests.TaggedLzma(DecodeTests.Archive(("Schema.ont", EmbeddedDataBlob.GetEmbeddedBytes))))));

            // The data index of part 8 maps the lookup grid to chunk version 40.
            const int lookupGrid = 134260768;
            var chunks = DataIndexEntry.Create();
            chunks.Add(lookupGrid, 40);
            var index = new DataIndexResponse { DataIndexFom = new byte[] { 2 }.Concat(Written(chunks.WriteTo)).ToArray() };
            index.SetDataVersion(8);
            Put(service, "odvs/index/6/8", new byte[] { 1 }.Concat(Written(s => index.WriteTo(new BinaryWriter(s)))).ToArray());

            // The lookup grid's raw data: part 0 of 1, one row (position key 1000 -> entity grid 4242, ordinal 3).
            byte[] lookup = Written(s => { var w = new BinaryWriter(s); w.Write((short)0); w.Write((short)1); w.Write(1); w.Write(1000L); w.Write(4242); w.Write(3); });
            byte[] grid = new byte[] { 2 }.Concat(DecodeTests.Records((BlockKind.RawData, lookup))).ToArray();
            var headers = FullChunkHeaderList.CreateEmpty();
            headers.Add(lookupGrid, grid.Length, 2);
            headers.Finish();
            var part = new FullChunkDataPart();
            part.SetHeaderBytes(new byte[] { 2 }.Concat(Written(headers.WriteTo)).ToArray());
            part.SetDataBytes(grid);
            var chunk = new ChunkResponse();
            chunk.SetParts(new ChunkPart[] { part });
            Put(service, "odvs/chunk/6/40/" + lookupGrid, new byte[] { 1 }.Concat(Written(s => chunk.WriteTo(new BinaryWriter(s)))).ToArray());

            var cache = await BlockCache.CreateAsync(client, new Config { PackageName = "vector", OwnerId = 8 }, DataKind.Standard);
            var loader = (EntityLoader)cache.TryGetSegment(LabelSet.FirstLabel());
            var found = await loader.LocateAsync(new Stamp(1000));
            Assert.Equal((true, new TileKey(4242), 3), (found.Item1, found.Item2, found.Item4));

            // A position the lookup table lacks, and a grid the data index lacks.
            Assert.False((await loader.LocateAsync(new Stamp(999))).Item1);
            Assert.Null(await loader.FetchEntryAsync(new TileKey(5), Flag.Unset, null, 0));
        }
    }
}
