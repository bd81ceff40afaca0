// The vector data of the map labels for the stand-in service, written by the project's own writers: the header archive
// (with the ontology whose display name role is MapDisplay), the schema module, the data index and one chunk per grid cell
// holding the cell's named point features.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Geospatial;
using SharpCompress.Compressors.LZMA;

namespace Example
{
    public static class LabelData
    {
        /// <summary> The configuration of the vector data endpoints, a member of the configuration JSON. </summary>
        public const string Configuration = "\"odvs\":{\"schema\":\"{serviceBase}/odvs/schema?genId={genId}&subdomain={subdomain}\"," +
            "\"header\":\"{serviceBase}/odvs/header?subdomain={subdomain}&genId={genId}&gridId={gridId}&dataSource={dataSource}\"," +
            "\"version\":\"{serviceBase}/odvs/version?dataTypeId={dataTypeId}&src={src}&subdomain={subdomain}\"," +
            "\"index\":\"{serviceBase}/odvs/index?dataTypeId={dataTypeId}&dataVersion={dataVersion}&subdomain={subdomain}\"," +
            "\"chunk\":\"{serviceBase}/odvs/chunk?dataTypeId={dataTypeId}&dataVersion={dataVersion}&chunkId={chunkId}&subdomain={subdomain}\"}";

        /// <summary> Writes the files of the places (name, latitude, longitude, level of the grid cell holding it) with put. </summary>
        public static void Write(Action<string, byte[]> put, params (string Name, double Lat, double Lon, short Level)[] places)
        {
            put("generation/7/rvfo&ds=ds_basemap.txt", Encoding.ASCII.GetBytes("30"));
            put("generation/7/odvs&ods=ods_schema.txt", Encoding.ASCII.GetBytes("31"));
            var ontology = OntologyItem.CreateEmpty();
            ontology.BeginRecord();
            foreach (string role in new[] { "MapDisplay", "ShieldDisplay1", "ShieldDisplay2", "ShieldDisplay3", "ShieldDisplay4", "ShieldDisplay5", "ShieldDisplay6" })
            {
                ontology.NameRoles.AddEntry(role, role.Length);
            }
            ontology.Finish();
            byte[] ontologySchema = Schema(("Ontology", -1, new[] { "PrimitiveType", "EntityType", "NameRole", "RelationshipType" }),
                ("PrimitiveTypeDefinition", -1, new[] { "TypeKeyName", "TypeId", "GeometryType" }), ("EntityTypeDefinition", -1, new[] { "TypeKeyName", "TypeId", "ParentTypeId" }), ("NameIdPair", -1, new[] { "KeyName", "Id" }));
            put("odvs/header/30/ds_basemap_headmob/2", Archive(("ScaleRanges", Encoding.ASCII.GetBytes("1|10|2")),
                ("CMF.ont", Written(ontology.Serialize)), ("Schema.ont", ontologySchema), ("BucketVersion", Encoding.ASCII.GetBytes("2.5"))));
            put("odvs/schema/31", Archive(("2", TaggedLzma(Archive(("Schema.ont", LabelSchema()))))));

            // The index of version 0 puts data type 6 at data version 8, whose data index maps each cell to chunk 40.
            put("odvs/version/6/0", new byte[] { 1, 6, 8 });
            var chunks = DataIndexEntry.Create();
            foreach (var cell in places.GroupBy(p => GridIds.GetGridId(p.Lat, p.Lon, p.Level)))
            {
                chunks.Add(cell.Key, 40);
                var components = Primitive.Create();
                var entities = Entity.Create();
                long id = 1;
                foreach (var place in cell)
                {
                    components.Append(cell.Key, id, 0);
                    components.Geometry.AddType(GeometryKind.Point);
                    components.Geometry.Points.Add(new GridCell(new LatLon(place.Lat, place.Lon).ToMercatorCoordinate(), GridContext(cell.Key)));
                    entities.Append(1, id++, 0, 0);
                    entities.Name.AddRole("MapDisplay".Length, new List<int> { 1033 });
                    entities.Name.Names.AddKind(Category.EntityName);
                    entities.Name.Names.Strings.Add(place.Name);
                }
                components.Finish();
                entities.Finish();
                byte[] grid = new byte[] { 2 }.Concat(Records((BlockKind.Features, Written(entities.WriteTo)), (BlockKind.Entities, Written(components.WriteTo)))).ToArray();
                var headers = FullChunkHeaderList.CreateEmpty();
                headers.Add(cell.Key, grid.Length, 2);
                headers.Finish();
                var part = new FullChunkDataPart();
                part.SetHeaderBytes(new byte[] { 2 }.Concat(Written(headers.WriteTo)).ToArray());
                part.SetDataBytes(grid);
                var chunk = new ChunkResponse();
                chunk.SetParts(new ChunkPart[] { part });
                put("odvs/chunk/6/40/" + cell.Key, new byte[] { 1 }.Concat(Written(s => chunk.WriteTo(new BinaryWriter(s)))).ToArray());
            }
            var index = new DataIndexResponse { DataIndexFom = new byte[] { 2 }.Concat(Written(chunks.WriteTo)).ToArray() };
            index.SetDataVersion(8);
            put("odvs/index/6/8", new byte[] { 1 }.Concat(Written(s => index.WriteTo(new BinaryWriter(s)))).ToArray());
        }

        /// <summary>
        /// The tables the labels read: components (Primitive) with a point geometry and features (Entity) with names. The other
        /// cases of the unions and the other fields have names the readers skip.
        /// </summary>
        public static byte[] LabelSchema() => Schema(
            ("Primitive", -1, new[] { "EntityGridId", "EntityId", "Bucket", "Geometry", "Skipped" }),
            ("Geometry", -1, new string[0]), ("Point", 1, new string[0]), ("G2", 1, new string[0]), ("G3", 1, new string[0]), ("G4", 1, new string[0]),
            ("G5", 1, new string[0]), ("G6", 1, new string[0]), ("G7", 1, new string[0]),
            ("Entity", -1, new[] { "TypeId", "Id", "Name", "E4", "E5", "E6", "E7", "E8", "E9", "E10", "E11" }),
            ("NameByRole", -1, new[] { "RoleId", "Culture", "Value" }),
            ("Name", -1, new string[0]), ("EntityName", 11, new string[0]), ("N2", 11, new string[0]), ("N3", 11, new string[0]));

        /// <summary>
        /// A schema file in the layout SchemaModel.LoadSchema reads ("ONTG"): each table is its name, the index of the union it
        /// is a case of (-1: none) and its untyped field names. The code has no schema writer.
        /// </summary>
        public static byte[] Schema(params (string Name, int Union, string[] Fields)[] tables)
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

            string[] fields = tables.SelectMany(t => t.Fields).ToArray();
            w.Write(Encoding.ASCII.GetBytes("ONTG"));
            w.Write((byte)1);
            w.Write("labels");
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

        /// <summary> The Mercator extent of a cell of the lat/lon grid, which its point geometries are relative to. </summary>
        internal static MercatorGridContext GridContext(int gridId)
        {
            short level = GridIds.GetLevelOfDetail(gridId);
            GridIds.DecodeGridIdParts(gridId, level, out int column, out int row);
            double width = 360.0 / GridIds.LevelInfos[level].X(), height = 180.0 / GridIds.LevelInfos[level].Y();
            return new MercatorGridContext(new LatLon(90 - (row + 1) * height, -180 + column * width).ToMercatorCoordinate(),
                new LatLon(90 - row * height, -180 + (column + 1) * width).ToMercatorCoordinate());
        }

        public static byte[] Written(Action<Stream> write)
        {
            var stream = new MemoryStream();
            write(stream);
            return stream.ToArray();
        }

        // An archive: int32 count, count x (name, int32 length), then the payloads.
        private static byte[] Archive(params (string Name, byte[] Data)[] entries) => Written(s =>
        {
            var w = new BinaryWriter(s);
            w.Write(entries.Length);
            Array.ForEach(entries, e => { w.Write(e.Name); w.Write(e.Data.Length); });
            Array.ForEach(entries, e => w.Write(e.Data));
        });

        // Records of a grid: int32 count, then each record's kind, int32 length and payload.
        private static byte[] Records(params (BlockKind Kind, byte[] Payload)[] records) => Written(s =>
        {
            var w = new BinaryWriter(s);
            w.Write(records.Length);
            Array.ForEach(records, r => { w.Write((int)r.Kind); w.Write(r.Payload.Length); w.Write(r.Payload); });
        });

        // A tagged LZMA payload: bit 7, the size as a varint (6 bits, 0x40 = more, then 7-bit groups), the raw LZMA stream.
        private static byte[] TaggedLzma(byte[] data)
        {
            var header = new List<byte> { (byte)(0x80 | (data.Length & 63) | (data.Length >= 64 ? 0x40 : 0)) };
            for (int rest = data.Length >> 6; rest > 0; rest >>= 7)
            {
                header.Add((byte)((rest & 127) | (rest >= 128 ? 0x80 : 0)));
            }
            return header.Concat(Written(s =>
            {
                using (var lzma = new LzmaStream(new LzmaEncoderProperties(false, 1 << 17), false, s))
                {
                    lzma.Write(data, 0, data.Length);
                }
            })).ToArray();
        }
    }
}
