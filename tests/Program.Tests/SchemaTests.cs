using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Geospatial.VectorMath;
using Xunit;

public class SchemaTests
{
    [Fact]
    public void ChunkContainerHasHeaderChunksAndEndMarker()
    {
        var bytes = new ChunkStreamWriter().BuildChunks(new ChunkWriter[]
        {
            new VectorPairChunk(Tuple.Create(new Vector3D(1, 2, 3), new Vector3D(4, 5, 6))),
            new RawChunk(new byte[] { 7, 8 }, SectionType.Metadata, 0),
            new RawChunk(new byte[0], SectionType.TileTree, 0),
        });

        var r = new BinaryReader(new MemoryStream(bytes));
        Assert.Equal("geomodel", Encoding.ASCII.GetString(r.ReadBytes(8)));
        Assert.Equal(ChunkFormatConstants.Signature, BitConverter.ToInt64(bytes, 0));
        Assert.Equal(ChunkFormatConstants.HeaderLength, r.ReadUInt16());
        Assert.Equal(new byte[] { ChunkFormatConstants.VersionMajor, ChunkFormatConstants.VersionMinor }, r.ReadBytes(2));
        Assert.Equal((ushort)SectionType.Tuple_Vector3d_Vector3d, r.ReadUInt16());
        Assert.Equal(48u, r.ReadUInt32());
        Assert.Equal(new[] { 1.0, 2, 3, 4, 5, 6 }, Enumerable.Range(0, 6).Select(_ => r.ReadDouble()));
        Assert.Equal((ushort)SectionType.Metadata, r.ReadUInt16());
        Assert.Equal(2u, r.ReadUInt32());
        Assert.Equal(new byte[] { 7, 8 }, r.ReadBytes(2));
        // the empty chunk is skipped
        Assert.Equal(0xFFFF, r.ReadUInt16());
        Assert.Equal(0u, r.ReadUInt32());
        Assert.Equal(bytes.Length, r.BaseStream.Position);
    }


    static MemoryStream Written(Action<Stream> write)
    {
        var ms = new MemoryStream();
        write(ms);
        ms.Position = 0;
        return ms;
    }

    [Fact]
    public void EmbeddedSchemaReadsARegionIndexWrittenByItsBuilder()
    {
        var schema = BinaryExtensions.GetSchema();
        Assert.Equal(new[] { "RegionId", "ParentRegionId", "NamePosition", "SizePosition", "RegionGrids" },
            schema.FindByName("RegionIndexEntry").GetFields().Select(f => f.GetLabel()));
        Assert.Throws<InvalidDataException>(() => SchemaModel.LoadSchema(new MemoryStream(Encoding.ASCII.GetBytes("FOM\u0001")), null));
        Assert.Null(schema.FindByName("Building"));
        Assert.True(schema.FindByName("LanguageEntry").GetFields()[1].GetIsList());
        Assert.Equal(typeof(string), schema.FindByName("LanguageEntry").GetFields()[1].GetValueType());

        var index = RegionIndexView.CreateEmpty();
        index.AddRecord();
        index.RegionTable.AddRegion(7, 0, 3, -2, new[] { 100, 90, 300 });
        index.RegionTable.AddRegion(8, 7, 1, 5, new int[0]);
        index.LanguageTable.AddLanguage(1033, new[] { "NorthAmerica", "America", "Europe" });
        index.RegionSizeTable.AddSize(2, 9, new[] { 5, 5 });
        index.Finish();

        var row = Assert.Single(RegionIndexView.Read(Written(index.WriteTo), schema));
        Assert.Equal(new[] { 7, 8 }, row.Regions().Select(r => r.GetRegionId()));
        Assert.Equal(new short[] { -2, 5 }, row.Regions().Select(r => r.GetSizePosition()));
        Assert.Equal(new[] { 100, 90, 300 }, row.Regions()[0].RegionGrids());
        Assert.Empty(row.Regions()[1].RegionGrids());
        Assert.Equal(new[] { "NorthAmerica", "America", "Europe" }, row.Languages()[0].RegionNames());
        Assert.Equal(new[] { 5, 5 }, row.RegionSizes()[0].RegionSizeValues());
        Assert.Equal("LanguageId: 1033, RegionNames: [NorthAmerica, America, Europe]", row.Languages()[0].ToString());

        var headers = FullChunkHeaderList.CreateEmpty();
        headers.Add(11, 4096, 2);
        headers.Add(12, 10, -1);
        headers.Finish();
        var bytes = Written(headers.WriteTo).ToArray();
        var read = FullChunkHeaderList.FromBytes(bytes, 0, bytes.Length, schema);
        Assert.Equal(new[] { (11, 4096, (short)2), (12, 10, (short)-1) }, read.Select(h => (h.GridId(), h.Size(), h.SchemaId())));
    }

    // A schema table whose fields (and union children) are read by label in this order.
    static ModelTable Table(SchemaModel schema, string name, params string[] fields)
    {
        var list = new List<ModelField>();
        var table = new ModelTable(name, false, list);
        foreach (var f in fields) list.Add(new ModelField(0, false, false, false, false, f, table));
        schema.Add(table);
        return table;
    }

    static MemoryStream WrittenColumns(Action<ColumnWriter> write) => Written(s => write(new ColumnWriter(s)));

    [Fact]
    public void StreetNameColumnsKeepStringKindsAndBoolLists()
    {
        var schema = new SchemaModel();
        Table(schema, "StreetName", "Body", "Type", "Prefix", "Suffix", "AttachToBody", "PrecedeBody");
        var names = StreetName.Create();
        names.AddPart("Main", "Street", "", "St", true, false);
        names.AddPart("MainStreet", "Road", "", "St", false, false);
        names.AddPart("Oak", "Avenue", "", "St", true, true);
        names.Finish();

        var read = StreetName.Read(new SchemaStreamReader(WrittenColumns(names.Write)), schema);
        Assert.Equal(VectorKind.Encoded, read.BodyMode);
        Assert.Equal(VectorKind.Empty, read.PrefixMode);
        Assert.Equal(VectorKind.SingleRange, read.SuffixMode);
        var rows = new ChunkList<LabelFormat, StreetName>(read, new Segment(0, 3));
        Assert.Equal(new[] { "Main", "MainStreet", "Oak" }, rows.Select(r => r.Body));
        Assert.Equal(new[] { "", "", "" }, rows.Select(r => r.Prefix));
        Assert.Equal(new[] { "St", "St", "St" }, rows.Select(r => r.Suffix));
        Assert.Equal(new[] { true, false, true }, rows.Select(r => r.AttachToBody));
        Assert.Equal(new[] { false, false, true }, rows.Select(r => r.PrecedeBody));
        Assert.IsType<BoolList>(read.AttachFlags);
    }

    [Fact]
    public void GeometryUnionTagsPickTheChildRowByRank()
    {
        var schema = new SchemaModel();
        var geometry = Table(schema, "Geometry");
        foreach (var child in new[] { "Point", "L", "P", "PositionOverride", "E", "A", "B" })
        {
            geometry.GetChildren().Add(Table(schema, child));
        }
        var built = Geometry.Create();
        built.AddType(GeometryKind.Point);
        built.Points.Add(new GridCell(3, 4));
        built.AddType(GeometryKind.PositionOverride);
        built.PositionOverrides.Add(new MortonPoint(70000, 5));
        built.AddType(GeometryKind.Point);
        built.Points.Add(new GridCell(1, 9));
        built.AddType(GeometryKind.None);
        built.Finish();

        var read = Geometry.ReadGeometry(new SchemaStreamReader(WrittenColumns(built.Write)), schema);
        var rows = new ChunkList<GeometryCursor, Geometry>(read, new Segment(0, 4));
        Assert.Equal(new[] { GeometryKind.Point, GeometryKind.PositionOverride, GeometryKind.Point, GeometryKind.None }, rows.Select(r => r.Type()));
        Assert.Equal(new[] { 0, 0, 1, 0 }, read.TypeIndexes);
        Assert.Equal(new GridCell(1, 9), rows[2].Point());
        Assert.Equal(new MortonPoint(70000, 5), rows[1].PositionOverride());
        Assert.Equal(default(GridCell), rows[1].Point());
    }

    [Fact]
    public void RoutingGraphReadListWalksNestedNodes()
    {
        var schema = new SchemaModel();
        Table(schema, "Routing", "Version", "(edges, skipped)", "Nodes", "(sign posts, skipped)");
        Table(schema, "RoutingNode", "NodeId", "Coordinate", "AlterEgos", "TurnTable");
        var graph = RoutingGraphView.CreateEmpty();
        graph.AddVersion(3);
        graph.Nodes.Add(10, new GridCell(5, 6), new long[] { 5000000000, -7 }, new[] { 1 });
        graph.Nodes.Add(4, new GridCell(2, 60000), new long[0], new[] { 2 });
        graph.AddVersion(4);
        graph.Finish();

        var rows = RoutingGraphView.ReadList(Written(graph.WriteTo), schema);
        Assert.Equal(new[] { 3, 4 }, rows.Select(r => r.Version()));
        Assert.Equal(new[] { 10, 4 }, rows[0].Nodes().Select(n => n.NodeId()));
        Assert.Empty(rows[1].Nodes());
        Assert.Equal(new long[] { 5000000000, -7 }, rows[0].Nodes()[0].AlterEgos());
        Assert.Equal(new GridCell(2, 60000), rows[0].Nodes()[1].Coordinate());
        Assert.Equal(new[] { 2 }, rows[0].Nodes()[1].TurnTable());
        Assert.Null(rows[0].GetMessage().Edges);
        Assert.Equal(rows[0].GetMessage().ComputeSize(), RoutingGraphView.GetCount(rows));
    }

    [Fact]
    public void SearchIndexViewsSliceTheirBlobs()
    {
        var schema = new SchemaModel();
        Table(schema, "StreetSearchIndex", "Version", "SearchIndexBlob");
        Table(schema, "PlaceSearchIndex", "Version", "SearchIndexBlob");
        var streets = StreetSearchIndexView.CreateEmpty();
        streets.AddEntry(1, new byte[] { 9 });
        streets.AddEntry(2, new byte[] { 200 });
        streets.Finish();
        var places = PlaceSearchIndexView.CreateEmpty();
        places.AddEntry(5, new byte[0]);
        places.Finish();

        var streetRows = StreetSearchIndexView.ReadList(Written(streets.Write), schema);
        Assert.Equal(VectorKind.OnePerRow, streetRows[0].GetMessage().BlobKind);
        Assert.Equal(new byte[] { 200 }, streetRows[1].SearchIndexBlob());
        Assert.Equal("Version: 2, SearchIndexBlob: [200]", streetRows[1].ToString());
        var placeRow = Assert.Single(PlaceSearchIndexView.ReadList(Written(places.Write), schema));
        Assert.Equal(VectorKind.Empty, placeRow.GetMessage().BlobKind);
        Assert.Empty(placeRow.SearchIndexBlob());
        Assert.Equal(5, placeRow.Version());
    }

    [Fact]
    public void EmitterDescribesUnionsStringsEnumsAndReferencedTables()
    {
        var schema = new SchemaModel();
        var root = new ModelTable("Name", true, new List<ModelField>());
        schema.Add(root);
        var entity = Table(schema, "EntityName", "Text");
        var street = Table(schema, "StreetName", "Body", "Ids");
        root.GetChildren().Add(entity);
        root.GetChildren().Add(street);
        entity.GetFields()[0].SetValueType(typeof(string));
        street.GetFields()[0].SetValueType(typeof(string));
        street.GetFields()[1] = new ModelField(0, false, false, true, false, "Ids", street);
        street.GetFields()[1].SetValueType(typeof(int));
        var kind = new ModelField(0, false, true, false, true, "Kind", root);
        kind.SetReferencedTable(street);
        root.GetFields().Add(kind);

        var events = new List<string>();
        var emitter = schema.CreateWalker();
        emitter.AddTableVisited((s, e) => events.Add("visit " + e.GetTable().GetLabel()));
        emitter.AddTableCompleted((s, e) => events.Add("done " + e.GetTable().GetLabel()));
        emitter.AddScalarFieldEmitted((s, e) => events.Add(e.GetFieldName() + " " + e.GetTypeName()));
        emitter.AddLengthFieldEmitted((s, e) => events.Add((e.GetIsRange() ? "range " : "lengths ") + e.GetName()));
        emitter.AddDataFieldEmitted((s, e) => events.Add("data " + e.GetFieldName() + " " + e.GetTypeName()));
        emitter.EmitTables();

        Assert.Equal(new[]
        {
            "visit Name", "Byte Name_Type", "lengths EntityName_Lengths", "Char EntityName_Chars", "data StreetName_Data StreetName",
            "Byte Kind", "done Name",
            "visit StreetName", "lengths Body_Lengths", "Char Body_Chars", "range Ids_Range", "Int32 Ids", "done StreetName",
        }, events);
        Assert.Equal("StreetNameEnum", kind.GetTypeName());
        Assert.Equal("IList<Int32>", street.GetFields()[1].GetListTypeName());
    }

    [Fact]
    public void PrefixSplitterSharesCharsAndRebuildsEveryString()
    {
        var words = new[] { "MainStreet", "Main", "NorthMainStreet", "Oak", "Street", "Oak" };
        new PrefixSplitter().SplitSharedPrefixes(words, out var ranges, out var chars);

        Assert.Equal(words, ranges.Select(r => new string(chars, r.Offset(), r.Count())));
        Assert.Equal("NorthMainStreetOak", new string(chars));
    }

    [Fact]
    public void TypeOrdinalsMatchTheReadersRankTablePastByteRange()
    {
        var types = Enumerable.Repeat((byte)1, 300).Concat(new byte[] { 2, 1 }).ToList();
        new PrefixSplitter().ComputeTypeOrdinals(types, out var ordinals);

        Assert.Equal(new[] { 299, 0, 300 }, ordinals.Skip(299));
        Assert.Equal(ordinals, new SchemaStreamReader(new MemoryStream()).ComputeRankTable(types));
    }

    [Fact]
    public void LabelSetNamesTheModuleFiles()
    {
        Assert.Equal(new[] { "world.cmf", "landmarks.cmf", "venuemaps.cmf" }, new[] { LabelSet.FirstLabel(), LabelSet.SecondLabel(), LabelSet.ThirdLabel() });
    }

    [Fact]
    public void PlaceDirectoryResolvesAncestorsRelationshipsAndNameRoles()
    {
        var schema = new SchemaModel();
        Table(schema, "Ontology", "PrimitiveType", "EntityType", "NameRole", "RelationshipType");
        Table(schema, "PrimitiveTypeDefinition", "TypeKeyName", "TypeId", "GeometryType");
        Table(schema, "EntityTypeDefinition", "TypeKeyName", "TypeId", "ParentTypeId");
        Table(schema, "NameIdPair", "KeyName", "Id");
        var ontology = OntologyItem.CreateEmpty();
        ontology.BeginRecord();
        ontology.PrimitiveTypes.AddEntry("Road", 1, GeometryKind.Line);
        ontology.EntityTypes.AddEntry("Place", 1, 1);
        ontology.EntityTypes.AddEntry("City", 2, 1);
        ontology.EntityTypes.AddEntry("Capital", 3, 2);
        var roles = new[] { "MapDisplay", "ShieldDisplay1", "ShieldDisplay2", "ShieldDisplay3", "ShieldDisplay4", "ShieldDisplay5", "ShieldDisplay6" };
        for (var i = 0; i < roles.Length; i++) ontology.NameRoles.AddEntry(roles[i], 10 + i);
        ontology.RelationshipTypes.AddEntry("Contains", 5);
        ontology.Finish();

        var item = Assert.Single(OntologyItem.Read(Written(ontology.Serialize), schema));
        var places = new PlaceDirectory(item);
        Assert.Equal(new[] { "City", "Capital" }, places.FindRelatedPlaceNames("City").OrderBy(n => n.Length));
        Assert.Null(places.FindRelatedPlaceNames("Lake"));
        Assert.Equal(5, places.GetRelationshipId("Contains"));
        Assert.Equal("Invalid Relationship Type", places.GetRelationshipName(9));
        Assert.Equal("MapDisplay", places.DefaultRelationType().KeyName);
        Assert.Equal(16, places.GetRelationType(RelationTypeKey.Variant6).Id);
        Assert.Equal(GeometryKind.Line, item.PrimitiveTypes()[0].GeometryType);
    }

    [Fact]
    public void ChunkResponsePartsReadBackWhatWritePayloadWrites()
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.WriteVarInt32(300);
        w.WriteVarInt32(7);
        w.WriteInt16(4);
        w.Write((byte)MemberKind.ChunkDelta);
        w.WriteVarInt32(9); w.WriteVarInt32(2); w.WriteInt16(-3); w.Write(new byte[] { 1, 2 });
        w.Write((byte)MemberKind.ChunkRange);
        w.WriteVarInt32(128); w.WriteVarInt32(1); w.Write(new byte[] { 5 });
        w.Write((byte)MemberKind.ChunkCount);
        w.WriteVarInt32(70000);
        w.Write((byte)MemberKind.FullChunkData);
        w.WriteVarInt32(1); w.WriteVarInt32(2); w.Write(new byte[] { 8, 9, 10 });
        var bytes = ms.ToArray();

        var response = ChunkResponse.ReadFrom(new BinaryReader(new MemoryStream(bytes)));
        Assert.Equal((ushort)300, response.Id());
        var delta = Assert.IsType<ChunkDeltaPart>(response.Parts()[0]);
        Assert.Equal((9, 2, (short)-3), (delta.Start(), delta.Length(), delta.Count()));
        Assert.Equal(new byte[] { 5 }, Assert.IsType<ChunkRangePart>(response.Parts()[1]).Data());
        Assert.Equal(70000, Assert.IsType<ChunkCountPart>(response.Parts()[2]).Count());
        Assert.Equal(new byte[] { 9, 10 }, Assert.IsType<FullChunkDataPart>(response.Parts()[3]).DataBytes());
        var again = new MemoryStream();
        response.WriteTo(new BinaryWriter(again));
        Assert.Equal(bytes, again.ToArray());

        // A message of 128 chunks: its count is a var-int, as SerializeTo writes it.
        var message = new MemoryStream();
        var mw = new BinaryWriter(message);
        mw.WriteVarInt32(128);
        for (int i = 0; i < 128; i++)
        {
            mw.WriteVarInt32(i); mw.WriteVarInt32(1); mw.WriteInt16(0);
        }
        message.Position = 0;
        Assert.Equal((ushort)127, ChunkResponseMessage.ReadFrom(new BinaryReader(message)).Chunks()[127].Id());
    }

    [Fact]
    public void PlainEntriesRoundTripThroughTheirTables()
    {
        var schema = BinaryExtensions.GetSchema();
        var chunks = new[] { new ChunkInfo(), new ChunkInfo() };
        chunks[0].SetChunkId(5);
        chunks[0].SetDataVersion(2);
        chunks[1].SetChunkId(-9);
        var chunkBytes = ChunkInfo.SerializeAll(chunks);
        Assert.Equal(chunks, ChunkItem.ReadChunks(chunkBytes, 0, chunkBytes.Length, schema).Select(c => new ChunkInfo(c)));

        var grids = new[] { new GridEntry(), new GridEntry() };
        grids[0].SetGridId(77);
        grids[1].SetSchemaId(3);
        grids[1].SetSize(1 << 20);
        var gridBytes = GridEntry.ToBytes(grids);
        Assert.Equal(grids, FullChunkHeaderList.FromBytes(gridBytes, 0, gridBytes.Length, schema).Select(g => new GridEntry(g)));
    }
}
