using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Geospatial;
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

    // Job 3: an elevation tile is fetched for the generation of its product (here looked up through imggen).
    [Fact]
    public async Task ElevationTileIsFetchedForItsGeneration()
    {
        using (var service = new StandIn())
        {
            var client = await SignInAsync(service);
            Put(service, "generation/7/elevation&diu=hrdtm.txt", System.Text.Encoding.ASCII.GetBytes("9"));
            var tile = new byte[] { 1, 2, 3, 4 };
            Put(service, "elevation/9/hrdtm/0231", tile);
            using (var loader = new ElevationTileLoader2(client, "hrdtm", ChunkOptions.Default))
            {
                Assert.Equal(tile, await loader.GetTileBytesAsync(TileId.Parse("0231")));

                // Job 6: a tile the service lacks ends in the retriever's error.
                await Assert.ThrowsAsync<RetrieverException>(() => loader.GetTileBytesAsync(TileId.Parse("0232")));
            }
        }
    }

    // Job 2 (fetch): the model tile's bytes come back with the product ids of its response.
    [Fact]
    public async Task ModelTileBytesAreFetched()
    {
        using (var service = new StandIn())
        {
            var client = await SignInAsync(service);
            var tile = new byte[] { 5, 6, 7 };
            Put(service, "model/12/3dv3/0123", tile);
            var response = await new TileDataLoader(client).GetTileResponseAsync(TileId.Parse("0123"), 1, 12);
            Assert.Equal(tile, response.GetBytes());
        }
    }

    // Job 5 (HTTP layer): the schema archive of archives, a header archive and a chunk message, each read by ModuleFetcher.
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
}
