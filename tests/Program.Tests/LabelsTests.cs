using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Geospatial;
using Xunit;

public class LabelsTests
{
    // A schema file in the layout SchemaModel.LoadSchema reads ("ONTG"): each table is its name, the index of the union it
    // is a case of (-1: none) and its untyped field names. The code has no schema writer.
    internal static byte[] Schema(params (string Name, int Union, string[] Fields)[] tables)
    {
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        void Bools(IEnumerable<bool> values)
        {
            bool[] all = values.ToArray();
            w.Write(all.Length);
            for (int i = 0; i < all.Length; i += 8)
            {
                w.Write((byte)all.Skip(i).Take(8).Select((b, j) => b ? 0x80 >> j : 0).Sum());
            }
        }

        void Ints(IEnumerable<int> ints)
        {
            int[] all = ints.ToArray();
            w.Write(all.Length);
            Array.ForEach(all, w.Write);
        }

        var fields = tables.SelectMany(t => t.Fields).ToArray();
        w.Write(Encoding.ASCII.GetBytes("ONTG"));
        w.Write((byte)1);
        w.Write("test");
        w.Write(tables.Length + fields.Length);
        Array.ForEach(tables.SelectMany(t => new[] { t.Name }.Concat(t.Fields)).ToArray(), w.Write);
        w.Write(0);
        Bools(tables.Select(t => false));
        Bools(tables.Select(t => t.Union >= 0));
        Bools(fields.Select(f => false));
        Bools(fields.Select(f => true));
        Bools(fields.Select(f => false));
        Bools(fields.Select(f => false));
        Bools(new bool[0]);
        Ints(tables.Select(t => t.Fields.Length));
        Ints(tables.Where(t => t.Union >= 0).Select(t => t.Union));
        Ints(new int[0]);
        Ints(new int[fields.Length]);
        Ints(new int[0]);
        return stream.ToArray();
    }

    private static readonly string[] None = new string[0];

    // The tables the labels read: components (Primitive) with a point geometry, and features (Entity) with names. Other
    // cases of the unions and other fields take names the readers skip.
    internal static byte[] LabelSchema() => Schema(
        ("Primitive", -1, new[] { "EntityGridId", "EntityId", "Bucket", "Geometry", "Skipped" }),
        ("Geometry", -1, None), ("Point", 1, None), ("G2", 1, None), ("G3", 1, None), ("G4", 1, None), ("G5", 1, None), ("G6", 1, None), ("G7", 1, None),
        ("Entity", -1, new[] { "TypeId", "Id", "Name", "E4", "E5", "E6", "E7", "E8", "E9", "E10", "E11" }),
        ("NameByRole", -1, new[] { "RoleId", "Culture", "Value" }),
        ("Name", -1, None), ("EntityName", 11, None), ("N2", 11, None), ("N3", 11, None));

    private static byte[] Written(Action<Stream> write)
    {
        var stream = new MemoryStream();
        write(stream);
        return stream.ToArray();
    }

    private static void Put(StandIn service, string relative, byte[] content)
    {
        string file = Path.Combine(service.DataFolder, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, content);
    }

    // The vector data the stand-in serves, written by the project's own writers: the header (with the ontology whose
    // display name role is MapDisplay), the schema module, a data index mapping each cell to chunk 40, and one chunk
    // per cell whose grid holds named point features: (name, latitude, longitude, level of the cell).
    internal static void PutLabelData(StandIn service, params (string Name, double Lat, double Lon, short Level)[] features)
    {
        Put(service, "generation/7/rvfo&ds=ds_basemap.txt", Encoding.ASCII.GetBytes("30"));
        Put(service, "generation/7/odvs&ods=ods_schema.txt", Encoding.ASCII.GetBytes("31"));
        var ontology = OntologyItem.CreateEmpty();
        ontology.BeginRecord();
        foreach (string role in new[] { "MapDisplay", "ShieldDisplay1", "ShieldDisplay2", "ShieldDisplay3", "ShieldDisplay4", "ShieldDisplay5", "ShieldDisplay6" })
        {
            ontology.NameRoles.AddEntry(role, role.Length);
        }
        ontology.Finish();
        byte[] ontologySchema = Schema(("Ontology", -1, new[] { "PrimitiveType", "EntityType", "NameRole", "RelationshipType" }),
            ("PrimitiveTypeDefinition", -1, new[] { "TypeKeyName", "TypeId", "GeometryType" }), ("EntityTypeDefinition", -1, new[] { "TypeKeyName", "TypeId", "ParentTypeId" }), ("NameIdPair", -1, new[] { "KeyName", "Id" }));
        Put(service, "odvs/header/30/ds_basemap_headmob/2", DecodeTests.Archive(("ScaleRanges", Encoding.ASCII.GetBytes("1|10|2")),
            ("CMF.ont", Written(ontology.Serialize)), ("Schema.ont", ontologySchema), ("BucketVersion", Encoding.ASCII.GetBytes("2.5"))));
        Put(service, "odvs/schema/31", DecodeTests.Archive(("2", DecodeTests.TaggedLzma(DecodeTests.Archive(("Schema.ont", LabelSchema()))))));

        var chunks = DataIndexEntry.Create();
        foreach (var cell in features.GroupBy(f => GridIds.GetGridId(f.Lat, f.Lon, f.Level)))
        {
            chunks.Add(cell.Key, 40);
            var components = Primitive.Create();
            var entities = Entity.Create();
            var context = GridContext(cell.Key);
            long id = 1;
            foreach (var feature in cell)
            {
                components.Append(cell.Key, id, 0);
                components.Geometry.AddType(GeometryKind.Point);
                components.Geometry.Points.Add(new GridCell(new LatLon(feature.Lat, feature.Lon).ToMercatorCoordinate(), context));
                entities.Append(1, id++, 0, 0);
                entities.Name.AddRole("MapDisplay".Length, new List<int> { 1033 });
                entities.Name.Names.AddKind(Category.EntityName);
                entities.Name.Names.Strings.Add(feature.Name);
            }
            components.Finish();
            entities.Finish();
            byte[] grid = new byte[] { 2 }.Concat(DecodeTests.Records((BlockKind.Features, Written(entities.WriteTo)), (BlockKind.Entities, Written(components.WriteTo)))).ToArray();
            var headers = FullChunkHeaderList.CreateEmpty();
            headers.Add(cell.Key, grid.Length, 2);
            headers.Finish();
            var part = new FullChunkDataPart();
            part.SetHeaderBytes(new byte[] { 2 }.Concat(Written(headers.WriteTo)).ToArray());
            part.SetDataBytes(grid);
            var chunk = new ChunkResponse();
            chunk.SetParts(new ChunkPart[] { part });
            Put(service, "odvs/chunk/6/40/" + cell.Key, new byte[] { 1 }.Concat(Written(s => chunk.WriteTo(new BinaryWriter(s)))).ToArray());
        }
        var index = new DataIndexResponse { DataIndexFom = new byte[] { 2 }.Concat(Written(chunks.WriteTo)).ToArray() };
        index.SetDataVersion(8);
        Put(service, "odvs/index/6/8", new byte[] { 1 }.Concat(Written(s => index.WriteTo(new BinaryWriter(s)))).ToArray());
    }

    // The Mercator extent of a cell of the lat/lon grid, which its point geometries are relative to.
    private static MercatorGridContext GridContext(int gridId)
    {
        short level = GridIds.GetLevelOfDetail(gridId);
        GridIds.DecodeGridIdParts(gridId, level, out int column, out int row);
        double width = 360.0 / GridIds.LevelInfos[level].X(), height = 180.0 / GridIds.LevelInfos[level].Y();
        return new MercatorGridContext(new LatLon(90 - (row + 1) * height, -180 + column * width).ToMercatorCoordinate(), new LatLon(90 - row * height, -180 + (column + 1) * width).ToMercatorCoordinate());
    }

    // A feature's label is its name in the map's culture, else its first name; a feature without a name gets no label.
    [Fact]
    public void FeatureNameIsTakenInTheCultureElseTheFirst()
    {
        var schema = SchemaModel.LoadSchema(new MemoryStream(LabelSchema()), null);
        int cell = GridIds.GetGridId(47.6, -122.3, 10);
        var components = Primitive.Create();
        var entities = Entity.Create();
        for (int id = 1; id <= 2; id++)
        {
            components.Append(cell, id, 0);
            components.Geometry.AddType(GeometryKind.Point);
            components.Geometry.Points.Add(new GridCell(new LatLon(47.6, -122.3).ToMercatorCoordinate(), GridContext(cell)));
            entities.Append(1, id, 0, 0);
            foreach (var (culture, name) in id == 1 ? new[] { (1036, "Seattle (fr)"), (1033, "Seattle") } : new (int, string)[0])
            {
                entities.Name.AddRole(10, new List<int> { culture });
                entities.Name.Names.AddKind(Category.EntityName);
                entities.Name.Names.Strings.Add(name);
            }
        }
        components.Finish();
        entities.Finish();
        byte[] componentBytes = Written(components.WriteTo), entityBytes = Written(entities.WriteTo);
        var records = EntityRecord.FromBytes(componentBytes, 0, componentBytes.Length, schema);
        var features = FeatureRecord.FromBytes(entityBytes, 0, entityBytes.Length, schema);
        var grid = new EntityGrid(new GridKey<Flag>(new TileKey(cell), 40, Flag.Set), null, features, records);

        MapFeature english = MapFeature.Create(records[0], new TileKey(cell), features[0], grid, 1033);
        Assert.Equal("Seattle", english.Name);
        Assert.Equal(47.6, english.Position.ToLatLon().LatitudeInDegrees, 4);
        Assert.Equal("Seattle (fr)", MapFeature.Create(records[0], new TileKey(cell), features[0], grid, 1031).Name);
        Assert.Null(MapFeature.Create(records[1], new TileKey(cell), features[1], grid, 1033));
    }
}
