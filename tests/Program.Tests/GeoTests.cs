using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Geospatial;
using Xunit;

public class GeoTests
{
    // Tile addressing
    [Fact]
    public void TileIdParsesFormatsWalksTheTreeAndRoundTripsBinary()
    {
        var tile = TileId.Parse("0123");
        Assert.Equal("0123", tile.ToKey());
        Assert.Equal("012", tile.GetParent().ToKey());
        Assert.True(tile.GetParent().IsParentOf(tile));
        Assert.False(TileId.TryParse("0124", out _));

        Assert.True(new TileId(1).TryGetChildren(out var rootChildren));
        Assert.Equal(new[] { "0", "1", "2", "3" }, rootChildren.Select(c => c.ToKey()));
        Assert.Equal(TileQuadrant.Southeast, TileId.Parse("03").GetQuadrant());
        Assert.Equal("1", TileId.Parse("0").GetEast().ToKey());
        Assert.Equal(TileId.Null, TileId.Parse("0").GetNorth());

        var stream = new MemoryStream();
        tile.Write(new BinaryWriter(stream));
        stream.Position = 0;
        var read = new TileId();
        read.Read(new BinaryReader(stream));
        Assert.Equal(tile, read);
    }

    [Fact]
    public void InvalidTileIdsAndLevelsAreRejected()
    {
        Assert.Equal(TileId.Null, TileId.Parse("Null"));
        Assert.Equal("Null", TileId.Null.ToKey());
        Assert.Throws<ArgumentOutOfRangeException>(() => new TileId(2));
        Assert.Throws<ArgumentOutOfRangeException>(() => TileId.Parse("0123012301230123012301230"));
        Assert.False(TileId.Parse(new string('3', 23)).TryGetChildren(out _));
        Assert.Throws<ArgumentOutOfRangeException>(() => TileId.Parse("01").GetParentAtLevelOfDetail(new TileLevelOfDetail(3)));
        Assert.Throws<ArgumentOutOfRangeException>(() => GridIds.ToGridId(2, 0, 2));
        Assert.False(GridIds.TryParseGridKey("2", out _));
    }

    // Tile <-> lat/lon, Mercator, pixels, bounds and borders
    [Fact]
    public void TilePositionsBoundsAndBordersAgreeWithTheLocation()
    {
        var seattle = new LatLon(47.6, -122.3);
        var tile = new TileId(seattle, new TileLevelOfDetail(10));
        Assert.Equal(new TilePosition(new TileLevelOfDetail(10), seattle), tile.ToTilePosition());
        Assert.Equal(tile, new TileId(seattle.ToMercatorCoordinate(), new TileLevelOfDetail(10)));
        Assert.Equal(tile.ToTilePosition().GetQuadKey(), tile.ToKey());
        Assert.True(tile.CalculateGeoBoundingBox().Intersects(seattle));
        Assert.True(tile.ToMercatorBoundingBox().Intersects(seattle.ToMercatorCoordinate()));
        Assert.Equal(10, tile.CalculateLevelOfDetail().Value);

        var box = TileId.Parse("0").CalculateGeoBoundingBox();
        Assert.Equal(-180, box.BottomLeft.LongitudeInDegrees, 9);
        Assert.Equal(0, box.BottomLeft.LatitudeInDegrees, 9);
        Assert.Equal(MercatorCoordinate.MaximumLatitudeInDegrees, box.TopRight.LatitudeInDegrees, 6);
        var southWest = TileId.Parse("0").CalculateLatLongAtPixel(0, 0, 256, 256);
        Assert.Equal(-180, southWest.LongitudeInDegrees, 9);
        Assert.Equal(0, southWest.LatitudeInDegrees, 9);
        Assert.Equal(TileBorders.North | TileBorders.West, box.CalculateTileBorders(new LatLon(box.TopRight.LatitudeInDegrees, -180)));
        Assert.Equal(-90, TileId.Parse("0").CalculateCenter().LongitudeInDegrees, 9);
    }

    // Coverage by box (antimeridian) and polygon
    [Fact]
    public void CoveredTilesWrapTheAntimeridianAndFollowAPolygon()
    {
        var acrossDateLine = new GeoBoundingBox(new LatLon(-10, 170), new LatLon(10, -170));
        var keys = TileOperations.GetCoveredTileIds(acrossDateLine, new TileLevelOfDetail(2)).Select(t => t.ToKey()).OrderBy(k => k);
        Assert.Equal(new[] { "13", "20", "31", "02" }.OrderBy(k => k), keys);

        var ring = new List<LatLon> { new LatLon(10, 10), new LatLon(10, 20), new LatLon(20, 20), new LatLon(20, 10) };
        var overlapping = TileOperations.CalculateOverlappingTiles(ring, new TileLevelOfDetail(3)).ToList();
        Assert.Equal(new[] { "122" }, overlapping.Select(t => t.ToKey()));
    }

    // Mercator boxes/circles, geo boxes and builder, lat/lon/alt boxes
    [Fact]
    public void BoxesAndCirclesIntersectAndContain()
    {
        var circle = new MercatorBoundingCircle(new MercatorCoordinate(0.49, 0), 0.05);
        Assert.True(circle.Intersects(new MercatorCoordinate(-0.49, 0)));
        // A centre given past the antimeridian is wrapped first.
        Assert.True(new MercatorBoundingCircle(new MercatorCoordinate(1.49, 0), 0.05).Intersects(new MercatorCoordinate(-0.49, 0)));
        Assert.True(circle.Contains(new MercatorBoundingBox(new MercatorCoordinate(0.48, -0.01), new MercatorCoordinate(0.5, 0.01))));
        Assert.False(circle.Contains(TileId.Parse("1").ToMercatorBoundingBox()));
        Assert.True(circle.Intersects(TileId.Parse("0").ToMercatorBoundingBox()));

        var builder = new GeoBoundingBoxBuilder();
        builder.Grow(new LatLon(1, 2));
        builder.Grow(new LatLon(-3, 4));
        var geo = builder.ToGeoBoundingBox();
        Assert.Equal(new GeoBoundingBox(new LatLon(-3, 2), new LatLon(1, 4)), geo);
        Assert.True(geo.Intersects(new GeoBoundingBox(new LatLon(0, 3), new LatLon(5, 5))));
        Assert.Equal(geo.BottomLeft.LongitudeInDegrees, geo.ToMercatorBoundingBox().ToGeoBoundingBox().BottomLeft.LongitudeInDegrees, 9);

        var wide = new MercatorBoundingBox(new MercatorCoordinate(-0.6, -0.1), new MercatorCoordinate(0.6, 0.1)).ToGeoBoundingBox();
        Assert.Equal(-180, wide.BottomLeft.LongitudeInDegrees);
        Assert.Equal(180, wide.TopRight.LongitudeInDegrees);
        var padded = new MercatorBoundingBox(new MercatorCoordinate(0.4, -0.1), new MercatorCoordinate(0.6, 0.1)).ToGeoBoundingBox();
        Assert.True(padded.Intersects(new LatLon(0, -170)));
        Assert.False(padded.Intersects(new LatLon(0, 0)));

        var lla = new LatLonAltBoundingBoxBuilder(new[] { new LatLonAlt(0, 0, 0), new LatLonAlt(10, 10, 100) }).ToBoundingBox();
        Assert.True(lla.Contains(new LatLonAlt(5, 5, 50)));
        Assert.False(lla.Contains(new LatLonAlt(5, 5, 150)));
    }

    // WGS84
    [Fact]
    public void Wgs84RoundTripsAndGivesNormalAndHorizon()
    {
        var lla = new LatLonAlt(47.6, -122.3, 1234.5);
        var ecef = Wgs84Datum.FromLatLonAlt(lla);
        var back = Wgs84Datum.ToLatLonAlt(ecef);
        Assert.Equal(lla.LatitudeInDegrees, back.LatitudeInDegrees, 6);
        Assert.Equal(lla.LongitudeInDegrees, back.LongitudeInDegrees, 6);
        Assert.Equal(lla.AltitudeInMeters, back.AltitudeInMeters, 3);
        Assert.Equal(Wgs84Datum.MajorRadiusInMeters, Wgs84Datum.FromLatLon(new LatLon(0, 0)).X, 3);

        var up = Wgs84Datum.GetSurfaceNormal(new LatLon(90, 0));
        Assert.Equal(1, up.Z, 9);
        Assert.Equal(Math.Sqrt(2 * Wgs84Datum.MajorRadiusInMeters * 1000 + 1000.0 * 1000), Wgs84Datum.GetApproximateDistanceToHorizon(new LatLonAlt(0, 0, 1000)), 0);
    }

    // Grid ids and TileKey
    [Fact]
    public void GridIdsAndTileKeysWalkToTheRoot()
    {
        int id = GridIds.GetGridId(47.6, -122.3, 3);
        Assert.Equal(3, GridIds.GetLevelOfDetail(id));
        Assert.Equal(id, GridIds.ParseGridKey(GridIds.ToGridKey(id)));
        var key = new TileKey(id);
        Assert.Equal(GridIds.ToGridKey(id), key.ToString());
        Assert.True(key.TryGetParent(out var parent));
        Assert.True(GridIds.IsParentGridId(parent.QuadTileId, id));
        Assert.True(parent.TryGetParent(out var level1));
        Assert.True(level1.TryGetParent(out var root));
        Assert.Equal(new TileKey(1), root);
        Assert.False(root.TryGetParent(out var none));
        Assert.Equal(TileKey.EmptyTile, none);
        Assert.Equal(new IntPoint(8, 4), GridIds.LevelInfos[3]);
    }

    // Morton codes and the Mercator integer grid
    [Fact]
    public void MortonCodesInterleaveAndTheGridMapsMercator()
    {
        var cell = new GridCell(5, 3);
        Assert.Equal(0b100111u, cell.MortonCode);
        Assert.Equal(cell, new GridCell(cell.MortonCode));
        var point = new MortonPoint(70000u, 12345u);
        Assert.Equal(point, new MortonPoint(point.ToMortonCode));

        var context = new MercatorGridContext(new MercatorCoordinate(-0.5, -0.5), new MercatorCoordinate(0.5, 0.5));
        var center = context.ToGridPoint(new LatLon(0, 0));
        Assert.Equal(MercatorGridContext.GridSize / 2.0, center.X, 6);
        var corner = new GridCell(new MercatorCoordinate(0.5, 0.5), context);
        Assert.Equal(0.5, corner.ToMercatorCoordinate(context).X, 9);
        Assert.Equal(0, context.ToLatLons(new[] { new GridCell(8192, 8192) }).Single().LatitudeInDegrees, 9);
    }

    // 16-bit elevation encoding
    [Fact]
    public void ElevationEncodingRoundTripsAndMapsSeaLevel()
    {
        Assert.Equal(-25547, ElevationEncoding.EncodeElevation(0));
        Assert.Equal(0, ElevationEncoding.DecodeElevation(-25547), 6);
        foreach (short code in new short[] { -30000, -26000, -20000, 0, 20000 })
        {
            Assert.Equal(code, ElevationEncoding.EncodeElevation(ElevationEncoding.DecodeElevation(code)));
        }

        Assert.True(ElevationEncoding.DecodeElevation(-20000) < ElevationEncoding.DecodeElevation(0));

        Assert.Equal(ElevationEncoding.MissingValue, ElevationEncoding.EncodeElevation(double.NaN));
    }

    // Offline level index
    [Fact]
    public void LevelIndexReadsAndWritesItsLines()
    {
        const string text = "LOD=8;Format=png;QuadkeyPrefix=02;Top=9;Bottom=12;\nLOD=13;Format=png;QuadkeyPrefix=;Top=13;Bottom=16;";
        var index = LevelIndex.ReadFrom(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)));
        Assert.Equal(2, index.Levels.Count);
        Assert.Equal("02", index.Levels[0].QuadkeyPrefix);
        Assert.Equal(16, index.Levels[1].Bottom);
        Assert.Equal(text, new StreamReader(index.ToStream()).ReadToEnd());
        Assert.Throws<InvalidDataException>(() => new LevelInfo().ParseLine("LOD=8;QuadkeyPrefix=04;Top=9"));
    }

    // Parent-to-child texture sub-rectangle
    [Fact]
    public void ChildTileMapsToASubRectangleOfItsParent()
    {
        var child = TileId.Parse("0312");
        var parent = TileId.Parse("03");
        child.GetRelativeOffsetScale(parent, out float offsetX, out float offsetY, out float childScale);
        Assert.Equal(0.25f, childScale);
        Assert.Equal(0.5f, offsetX);
        Assert.Equal(0.25f, offsetY);

        Assert.True(child.TryGetUvTransform(parent, out float scale, out var origin));
        Assert.Equal(0.25f, scale);
        Assert.Equal(0.5f, origin.x);
        Assert.Equal(0.25f, origin.y);
        Assert.False(parent.TryGetUvTransform(child, out _, out _));

        Assert.True(child.TryGetUvTransformAtLod(parent, 256, out float texelScale, out var texelOrigin));
        Assert.Equal(255.0 / 256 / 4, texelScale, 6);
        Assert.Equal((255.0 * 2 / 4 + 0.5) / 256, texelOrigin.x, 6);
    }
}

public class GeoTreeTests
{
    private static QuadtreeNode WriteAndReadTree(TileId prefix, IEnumerable<TileId> tiles, EncodingMode mode)
    {
        var writer = new TileQuadTreeWriter(prefix, 2, 6, mode);
        foreach (var tile in tiles)
        {
            writer.AddTile(tile);
        }

        writer.Finish();
        writer.GetEncodedLength();
        var stream = new MemoryStream();
        writer.WriteTo(new BinaryWriter(stream));
        stream.Position = 0;
        var reader = new BinaryReader(stream);
        var header = TileHeader.Read(reader);
        Assert.Equal(prefix, header.Tile());
        Assert.Equal(mode, header.Flags());
        return new QuadtreeNode(header, reader, stream.Length - stream.Position);
    }

    private static QuadtreeNode Find(QuadtreeNode root, TileId prefix, TileId tile)
    {
        int shift = (tile.CalculateLevelOfDetail().Value - prefix.CalculateLevelOfDetail().Value) * 2;
        return root.GetChild((ulong)tile.Value, (byte)shift);
    }

    // The quadtree written by TileQuadTreeWriter is read back by QuadtreeNode with the same tiles and data offsets.
    [Theory]
    [InlineData((byte)EncodingMode.Packed)]
    [InlineData((byte)EncodingMode.SerializedSize)]
    public void QuadTreeRoundTripsTilesAndOffsets(byte encoding)
    {
        var mode = (EncodingMode)encoding;
        var prefix = TileId.Parse("1");
        var tiles = new[] { "10", "1023", "103", "12", "1201", "13" }.Select(TileId.Parse).ToList();
        var root = WriteAndReadTree(prefix, tiles, mode);
        for (int i = 0; i < tiles.Count; i++)
        {
            var node = Find(root, prefix, tiles[i]);
            Assert.True(node.HasData, tiles[i].ToKey());
            Assert.Equal(i, node.DataOffset);
        }

        foreach (var missing in new[] { "11", "1022", "1200", "130" })
        {
            Assert.False(Find(root, prefix, TileId.Parse(missing)).HasData, missing);
        }
    }

    [Fact]
    public void TileLayerIndexGroupsTilesUnderTheirLayerPeakAndRejectsGaps()
    {
        TileLevelRange Layer(int peak, int min, int max) => new TileLevelRange(new TileLevelOfDetail(peak), new TileLevelOfDetail(min), new TileLevelOfDetail(max));
        var index = new TileLayerIndex(new[] { Layer(6, 6, 9), Layer(2, 2, 5) });
        Assert.Equal(2, index.Layers()[0].GetPeakLevel().Value);
        var tile = TileId.Parse("0123");
        index.AddTile(tile, new ElevationRange(-5, 10, 1));
        var group = index.TilesAtLevel(new TileLevelOfDetail(2)).Single();
        Assert.Equal("01", group.Key.ToKey());
        Assert.Equal(10, group.Value[tile].ElevationMaximum());
        Assert.Empty(index.TilesAtLevel(new TileLevelOfDetail(6)));

        Assert.Throws<ArgumentException>(() => new TileLayerIndex(new[] { Layer(2, 2, 4), Layer(6, 6, 9) }));
        Assert.Throws<ArgumentException>(() => new TileLayerIndex(new[] { Layer(2, 2, 6), Layer(6, 6, 9) }));
        Assert.Throws<ArgumentException>(() => new TileLayerIndex(new[] { Layer(2, 2, 3), Layer(2, 4, 5) }));

        var deepest = new TileLayerIndex(new[] { Layer(20, 20, 23) });
        var leaf = new TileId(new LatLon(1, 1), new TileLevelOfDetail(23));
        deepest.AddTile(leaf, default);
        Assert.Equal(leaf.GetParentAtLevelOfDetail(new TileLevelOfDetail(20)), deepest.TilesAtLevel(new TileLevelOfDetail(20)).Single().Key);
    }
}

public class GeoCoverageMapTests
{
    private static SchemaModel CoverageSchema()
    {
        ModelField Field(int size, string label) => new ModelField(size, false, false, true, false, label, null);
        return new SchemaModel { new ModelTable("CoverageMap", true, new List<ModelField> { Field(4, "ElevationMaximum"), Field(4, "ElevationMinimum"), Field(1, "TextureResolution") }) };
    }

    // Coverage-map file: TileLayerIndex -> MapDataSerializer (TileQuadTreeWriter) -> TileMapReader
    [Fact]
    public void CoverageMapFileRoundTripsTilesAndElevationRanges()
    {
        var index = new TileLayerIndex(new[] { new TileLevelRange(new TileLevelOfDetail(0), new TileLevelOfDetail(0), new TileLevelOfDetail(4)) });
        var expected = new Dictionary<string, ElevationRange>
        {
            ["0"] = new ElevationRange(-10, 4000, 1),
            ["0123"] = new ElevationRange(-5.5f, 10.25f, 2),
            ["013"] = new ElevationRange(0, 100, 3),
            ["3"] = new ElevationRange(1, 2, 4),
        };
        foreach (var pair in expected)
        {
            index.AddTile(TileId.Parse(pair.Key), pair.Value);
        }

        var group = index.TilesAtLevel(new TileLevelOfDetail(0)).Single();
        var bytes = MapDataSerializer.WriteMapFile(group.Key, 0, 4, group.Value);
        var reader = MapDataSerializer.Deserialize(bytes, CoverageSchema());

        Assert.Equal(new TileId(1), reader.Header().Tile());
        Assert.True(reader.HasMetadata(TileId.Parse("013")));
        Assert.False(reader.HasMetadata(TileId.Parse("01")));
        Assert.Null(reader.GetMetadata(TileId.Parse("2")));
        Assert.Equal(10.25f, reader.GetMetadata(TileId.Parse("0123")).Value.ElevationMaximum());
        var entries = reader.Entries().ToList();
        Assert.Equal(expected.Keys.OrderBy(k => k), entries.Select(e => e.Key.ToKey()));
        Assert.Empty(MapDataSerializer.Deserialize(new byte[0], CoverageSchema()).Entries());
        foreach (var entry in entries)
        {
            var range = expected[entry.Key.ToKey()];
            Assert.Equal(range.ElevationMinimum(), entry.Value.ElevationMinimum());
            Assert.Equal(range.ElevationMaximum(), entry.Value.ElevationMaximum());
            Assert.Equal(range.TextureResolution(), entry.Value.TextureResolution());
        }

        Assert.Equal(bytes, MapDataSerializer.Serialize(reader));
        bytes[0] ^= 1;
        Assert.Throws<InvalidDataException>(() => MapDataSerializer.Deserialize(bytes, CoverageSchema()));
    }
}
