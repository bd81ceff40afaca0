/*
 * Turns a MeshScene into a binary stream of typed tiles. WriteTo checks the scene, flips its
 * handedness in place if needed and writes a header. It then calls WriteTiles once per section:
 * each SectionWriter fills a scratch stream, and only a non-empty result is emitted as a type
 * code, a length and the body. An end marker follows. Vertex attributes and index lists from all
 * meshes are pooled in one MeshBuffers, and SectionRecords track running bases so each mesh's
 * indices point into one shared vertex range. The frames field is rebuilt inside WriteTo and read
 * by WritePoints and WritePointMetadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Microsoft.Geospatial.VectorMath;

internal class ModelSerializer
{
    /// <summary>
    /// WriteTo calls ReverseSpace on this same instance when the requested handedness differs from
    /// the scene's space.
    /// </summary>
    private MeshScene model;

    /// <summary>
    /// When set, WriteGeometryData uses it as the shared origin for all positions. When null, the
    /// mean of the mesh centers is used instead.
    /// </summary>
    private Vector3D? center;

    /// <summary>
    /// Scene textures come first, then each textured mesh's texture in mesh order. WritePoints
    /// writes this list, and WritePointMetadata stores indices into it.
    /// </summary>
    private List<Frame> frames;

    public void SetModel(MeshScene value)
    {
        model = value;
    }

    public MeshScene GetModel()
    {
        return model;
    }

    public Vector3D? GetCenter()
    {
        return center;
    }

    /// <summary>
    /// Set this before calling WriteTo, Serialize or Compress to replace the averaged geometry
    /// origin.
    /// </summary>
    public void SetCenter(Vector3D? value)
    {
        center = value;
    }

    /// <summary>Initializes a new instance of the serializer for the given scene.</summary>
    /// <param name="model">The scene to write.</param>
    public ModelSerializer(MeshScene model)
    {
        this.model = model;
    }

    /// <summary> Serializes the scene to compressed bytes. </summary>
    /// <param name="handedness">The handedness to serialize the scene with.</param>
    /// <returns>The serialized scene, compressed using GZip.</returns>
    public byte[] Compress(Handedness handedness)
    {
        // The whole scene is built in memory before compression starts.
        byte[] bytes = Serialize(handedness);
        MemoryStream memoryStream = new MemoryStream();
        using (GZipStream destination = new GZipStream(memoryStream, CompressionMode.Compress))
        {
            StreamExtensions2.WriteBytes(destination, bytes);
        }
        // The using block disposes the GZipStream first, which flushes the compressed tail into
        // memoryStream. ToArray still works on a MemoryStream after it has been disposed.
        return memoryStream.ToArray();
    }

    /// <summary> Serializes the scene to uncompressed bytes. </summary>
    /// <param name="handedness">The handedness to serialize the scene with.</param>
    /// <returns>The serialized scene, uncompressed.</returns>
    public byte[] Serialize(Handedness handedness)
    {
        using MemoryStream memoryStream = new MemoryStream();
        WriteTo(memoryStream, handedness);
        return memoryStream.ToArray();
    }

    /// <summary>Serializes the scene to the given <see cref="T:System.IO.Stream" />.</summary>
    /// <param name="stream">The <see cref="T:System.IO.Stream" /> to write the scene to.</param>
    /// <param name="handedness">The handedness to serialize the scene with.</param>
    /// <exception cref="T:System.ArgumentNullException">Thrown when the <paramref name="stream" /> is null.</exception>
    public void WriteTo(Stream stream, Handedness handedness)
    {
        if (stream == null)
        {
            throw new ArgumentNullException("stream");
        }
        // A scene with no meshes but with vertex data is still accepted; only a scene with neither
        // is rejected.
        if (model.GetMeshes().Count == 0 && model.GetVertexData() == null)
        {
            throw new ModelDataException();
        }
        if (model.GetMeshes().Count > 65534)
        {
            throw new ModelStateException();
        }
        // Reset on every call, so textures from an earlier WriteTo don't carry over.
        frames = new List<Frame>();
        if (handedness != model.GetSpace())
        {
            // This changes the scene the caller owns, so every later read of the model in this
            // method sees the flipped data.
            model.ReverseSpace();
        }
        WriteMagicAndVersionToStream(stream);
        // Each of these three writers reads the model directly and ignores the data argument. When
        // the value is absent they write nothing, and WriteTiles then drops the tile.
        WriteTiles(stream, 256, WriteMetadata, model.GetBounds(), 0);
        WriteTiles(stream, 257, WriteCentroid, model.GetOrigin(), 0);
        WriteTiles(stream, 768, WriteSRID, model.GetName(), 0);
        // ushort.MaxValue tags the scene-level bag. The per-mesh bags written next are tagged 0,
        // 1, 2 and so on, in mesh order.
        ushort meshIndex = ushort.MaxValue;
        WriteTiles(stream, 512, WriteSinglePropertyBag, model.GetMetadata(), meshIndex);
        meshIndex = 0;
        foreach (Mesh2 mesh in model.GetMeshes())
        {
            if (!mesh.IsValid())
            {
                // Tiles written before this point stay in the caller's stream.
                throw new ModelLoadException();
            }
            WriteTiles(stream, 512, WriteSinglePropertyBag, mesh.GetProperties(), meshIndex);
            meshIndex++;
        }
        WriteTiles(stream, 1024, WriteTransform, model.GetRotation(), 0);
        meshIndex = 0;
        MeshBuffers buffers = new MeshBuffers();
        List<SectionRecord> records = new List<SectionRecord>();
        // The first record keeps its default zero bases and item index 0. Each later record is
        // seeded from the previous one's end values.
        SectionRecord record = new SectionRecord();
        ushort flags = 0;
        foreach (Frame frame in model.GetTextures())
        {
            frames.Add(frame);
        }
        foreach (Mesh2 mesh in model.GetMeshes())
        {
            if (mesh.GetTexture() != null)
            {
                frames.Add(mesh.GetTexture());
            }
            // The flags from all meshes are OR-ed together. If any mesh has normals, every vertex
            // of every mesh gets a normal slot, filled with zeros where a mesh has none.
            flags |= AddMeshBuffers(mesh, ref buffers, ref record);
            SectionRecord nextRecord = new SectionRecord();
            nextRecord.SetItemIndex(meshIndex + 1);
            // The "Count" fields hold the inclusive last index, so the next base is that value
            // plus one. Example: a first mesh with 4 vertices gets vertexCount 0+4-1=3, so the
            // next base is 4. A second mesh with 5 vertices then ends at 4+5-1=8.
            nextRecord.SetIndexBase(record.GetIndexCount() + 1);
            nextRecord.SetPolyBase(record.GetPolyCount() + 1);
            nextRecord.SetFaceBase(record.GetFaceCount() + 1);
            nextRecord.SetVertexBase(record.GetVertexCount() + 1);
            records.Add(record);
            record = nextRecord;
            // Passes the mesh's material as a Shape, with the mesh index as the tile flags.
            WriteTiles(stream, 1536, WriteGeometry, mesh.GetMaterial(), meshIndex);
            meshIndex++;
        }
        // One record per mesh, written only after all meshes have been gathered, because the bases
        // are cumulative.
        WriteTiles(stream, 2304, WriteGeometryBagOffsets, records, 0);
        // The combined attribute flags go to WriteGeometryData as its flags argument, which writes
        // them and uses them to choose the per-vertex fields.
        WriteTiles(stream, 1280, WriteGeometryData, buffers, flags);
        WriteTiles(stream, 1281, WriteGeometryDataIndices, buffers, 0);
        if (frames.Count != 0)
        {
            // WritePoints reads the frames field, so the null data argument is not used.
            WriteTiles(stream, 2048, WritePoints, null, 0);
        }
        meshIndex = 0;
        foreach (Mesh2 mesh in model.GetMeshes())
        {
            if (mesh.GetTexture() != null && mesh.GetHighlights() != null)
            {
                // A highlight tile is written only for a mesh that has both a texture and
                // highlights. The mesh index goes in as the tile's flags.
                WriteTiles(stream, 2305, WritePointMetadata, mesh, meshIndex);
            }
            meshIndex++;
        }
        if (model.GetVertexData() != null && model.GetVertexData().Length != 0)
        {
            // The two byte arrays are copied as they are into their own tiles.
            WriteTiles(stream, 4096, WriteFontTable, model.GetVertexData(), 0);
        }
        if (model.GetIndexData() != null && model.GetIndexData().Length != 0)
        {
            WriteTiles(stream, 4097, WriteIconTable, model.GetIndexData(), 0);
        }
        WriteEndOfFileToStream(stream);
    }

    /// <summary>
    /// Appends one entry per buffer list for this mesh, so entry i in every list always belongs to
    /// mesh i. Triangle, strip and fan indices are shifted by record.GetVertexBase() into the
    /// shared vertex range. Example: with a base of 4, local index 0 becomes 4. The method also
    /// fills the record's end values and returns this mesh's attribute bits.
    /// </summary>
    private static ushort AddMeshBuffers(Mesh2 mesh, ref MeshBuffers buffers, ref SectionRecord record)
    {
        ushort flags = 1;
        flags |= (ushort)((mesh.GetNormals() != null && mesh.GetNormals().Length != 0) ? 2 : 0);
        flags |= (ushort)((mesh.GetColors() != null && mesh.GetColors().Length != 0) ? 4 : 0);
        flags |= (ushort)((mesh.GetOpacities() != null && mesh.GetOpacities().Length != 0) ? 16 : 0);
        flags |= (ushort)((mesh.GetSecondaryColors() != null && mesh.GetSecondaryColors().Length != 0) ? 32 : 0);
        flags |= (ushort)((mesh.GetTangents() != null && mesh.GetTangents().Length != 0) ? 64 : 0);
        flags |= (ushort)((mesh.GetIds() != null && mesh.GetIds().Length != 0) ? 128 : 0);
        buffers.GetCenters().Add(mesh.GetCenter());
        buffers.GetPositions().Add(mesh.GetRawVertices());
        buffers.GetNormals().Add(mesh.GetNormals());
        buffers.GetColors().Add(mesh.GetColors());
        buffers.GetWeights().Add(mesh.GetOpacities());
        buffers.GetAlphas().Add(mesh.GetSecondaryColors());
        buffers.GetTangents().Add(mesh.GetTangents());
        buffers.GetBoneFlags().Add(mesh.GetIds());
        // This is the inclusive last vertex index. A mesh with no vertices gives base-1, so the
        // next mesh starts at the same base.
        record.SetVertexCount(record.GetVertexBase() + mesh.GetRawVertices().Length - 1);
        List<int> triangles = new List<int>();
        foreach (int index in mesh.GetTriangleIndices())
        {
            triangles.Add(index + record.GetVertexBase());
        }
        buffers.GetTriangles().Add(triangles);
        List<List<int>> strips = new List<List<int>>();
        foreach (List<int> strip in mesh.GetTriangleStrips())
        {
            List<int> shiftedStrip = new List<int>();
            foreach (int index in strip)
            {
                shiftedStrip.Add(index + record.GetVertexBase());
            }
            strips.Add(shiftedStrip);
        }
        // Strips are stored in the polygons list, and fans in the lines list.
        buffers.GetPolygons().Add(strips);
        List<List<int>> fans = new List<List<int>>();
        foreach (List<int> fan in mesh.GetTriangleFans())
        {
            List<int> shiftedFan = new List<int>();
            foreach (int index in fan)
            {
                shiftedFan.Add(index + record.GetVertexBase());
            }
            fans.Add(shiftedFan);
        }
        buffers.GetLines().Add(fans);
        int stripCount = mesh.GetTriangleStrips() == null ? 0 : mesh.GetTriangleStrips().Count;
        int fanCount = mesh.GetTriangleFans() == null ? 0 : mesh.GetTriangleFans().Count;
        int indexCount = mesh.GetTriangleIndices() == null ? 0 : mesh.GetTriangleIndices().Count;
        // Strip counts drive the face range, fan counts the poly range, and triangle index counts
        // the index range. Each ends at base + n - 1.
        record.SetFaceCount(record.GetFaceBase() + stripCount - 1);
        record.SetPolyCount(record.GetPolyBase() + fanCount - 1);
        record.SetIndexCount(record.GetIndexBase() + indexCount - 1);
        return flags;
    }

    private static void WriteMagicAndVersionToStream(Stream stream)
    {
        // The magic string goes out as UTF-8, followed by the header size and the bytes 1 and 0,
        // which start with FormatVersion.
        byte[] bytes = Encoding.UTF8.GetBytes(FormatConstants.HeaderMagic);
        stream.Write(bytes, 0, bytes.Length);
        StreamExtensions2.WriteUInt16(stream, 12);
        StreamExtensions2.WriteBytes(stream, new byte[2] { 1, 0 });
    }

    private static void WriteEndOfFileToStream(Stream stream)
    {
        // Written directly rather than through WriteTiles, so the marker has no length field; the
        // zero uint follows it.
        StreamExtensions2.WriteUInt16(stream, ushort.MaxValue);
        StreamExtensions2.WriteUInt32(stream, 0u);
    }

    /// <summary>
    /// The writer fills a scratch stream first so that the body length is known before the header
    /// is written. An empty body means no tile at all, so a reader must treat every section as
    /// optional. Layout: a ushort tile type, an int32 length, then the body bytes.
    /// </summary>
    private static void WriteTiles(Stream stream, ushort tileType, SectionWriter writeData, object data, ushort flags)
    {
        using (MemoryStream memoryStream = new MemoryStream())
        {
            writeData(memoryStream, data, flags);
            byte[] buffer = memoryStream.ToArray();
            if (memoryStream.Length == 0L)
            {
                return;
            }
            int length = buffer.Length;
            StreamExtensions2.WriteUInt16(stream, tileType);
            StreamExtensions2.WriteInt32(stream, length);
            stream.Write(buffer, 0, length);
        }
    }

    private void WriteMetadata(Stream stream, object data, ushort flags)
    {
        // Writes min, then max. With no bounds the body is empty and the tile is skipped.
        Tuple<Vector3D, Vector3D> bounds = model.GetBounds();
        if (bounds != null)
        {
            Vector3D min = bounds.Item1;
            Vector3D max = bounds.Item2;
            StreamExtensions2.WriteVector3D(stream, min);
            StreamExtensions2.WriteVector3D(stream, max);
        }
    }

    private void WriteCentroid(Stream stream, object data, ushort flags)
    {
        if (!model.GetOrigin().HasValue)
        {
            return;
        }
        // Each double is narrowed to float. A coordinate of 1234567.89, for example, is stored as
        // 1234567.875.
        StreamExtensions2.WriteSingle(stream, (float)model.GetOrigin().Value.X);
        StreamExtensions2.WriteSingle(stream, (float)model.GetOrigin().Value.Y);
        StreamExtensions2.WriteSingle(stream, (float)model.GetOrigin().Value.Z);
    }

    private void WriteSRID(Stream stream, object data, ushort flags)
    {
        if (model.GetName() != null)
        {
            StreamExtensions2.WriteString(stream, model.GetName());
        }
    }

    private void WriteSinglePropertyBag(Stream stream, object data, ushort flags)
    {
        // A missing or empty dictionary writes nothing, so that owner gets no bag tile.
        if (!(data is Dictionary<string, string> dictionary) || dictionary.Count == 0)
        {
            return;
        }
        // The flags argument carries the owner index: ushort.MaxValue for the scene, or the mesh
        // index.
        StreamExtensions2.WriteUInt16(stream, flags);
        StreamExtensions2.WriteUInt16(stream, (ushort)dictionary.Count);
        foreach (KeyValuePair<string, string> item in dictionary)
        {
            StreamExtensions2.WriteString(stream, item.Key);
            StreamExtensions2.WriteUInt16(stream, 1);
            StreamExtensions2.WriteString(stream, item.Value);
        }
    }

    private void WriteTransform(Stream stream, object data, ushort flags)
    {
        if (model.GetRotation().HasValue)
        {
            // A leading byte of 1, the matrix tag, then 16 doubles. The outer loop runs over the
            // first GetElement argument, so the order is (0,0), (0,1)…(0,3), (1,0) and on.
            stream.WriteByte(1);
            StreamExtensions2.WriteString(stream, FormatConstants.MatrixTag);
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    StreamExtensions2.WriteDouble(stream, model.GetRotation().Value.GetElement(i, j));
                }
            }
        }
    }

    private void WriteGeometryData(Stream stream, object data, ushort flags)
    {
        if (!(data is MeshBuffers buffers) || buffers.GetCenters().Count == 0)
        {
            return;
        }
        int vertexCount = 0;
        foreach (Vector3F[] positions in buffers.GetPositions())
        {
            vertexCount += positions.Length;
        }
        // Averaging example: mesh centers (0,0,0) and (10,0,0) give a scene center of (5,0,0).
        Vector3D sceneCenter = Vector3D.Zero;
        if (center.HasValue)
        {
            sceneCenter = center.Value;
        }
        else
        {
            foreach (Vector3D meshCenter in buffers.GetCenters())
            {
                sceneCenter += meshCenter / (double)buffers.GetCenters().Count;
            }
        }
        StreamExtensions2.WriteVector3D(stream, sceneCenter);
        // The header holds the shared center, the total vertex count across all meshes, and the
        // combined attribute flags.
        StreamExtensions2.WriteInt32(stream, vertexCount);
        StreamExtensions2.WriteUInt16(stream, flags);
        for (int i = 0; i < buffers.GetPositions().Count; i++)
        {
            Vector3F[] positions = buffers.GetPositions()[i];
            Vector3D meshCenter = buffers.GetCenters()[i];
            // With one mesh and no explicit center, the average equals that mesh's own center (0 +
            // c/1), so its positions are written unchanged.
            bool recenter = sceneCenter != meshCenter;
            for (int j = 0; j < buffers.GetPositions()[i].Length; j++)
            {
                // The offset is worked out in double before narrowing to float. Example: mesh
                // center (10,0,0), scene center (5,0,0) and local vertex (1,0,0) are written as
                // (6,0,0).
                Vector3F value = ((!recenter) ? positions[j] : new Vector3F(meshCenter - sceneCenter + positions[j].ToVector3D()));
                StreamExtensions2.WriteVector3F(stream, value);
                // Fields are interleaved per vertex in bit order: normal, color, weight, alpha,
                // tangent, then id. This gives every vertex the same stride. A non-empty attribute
                // array must have at least as many entries as the mesh's positions.
                if ((flags & 2) > 0)
                {
                    StreamExtensions2.WriteVector3F(stream, (buffers.GetNormals()[i] == null || buffers.GetNormals()[i].Length == 0) ? default(Vector3F) : buffers.GetNormals()[i][j]);
                }
                if ((flags & 4) > 0)
                {
                    StreamExtensions2.WriteVector2F(stream, (buffers.GetColors()[i] == null || buffers.GetColors()[i].Length == 0) ? default(Vector2F) : buffers.GetColors()[i][j]);
                }
                if ((flags & 0x10) > 0)
                {
                    StreamExtensions2.WriteSingle(stream, (buffers.GetWeights()[i] != null && buffers.GetWeights()[i].Length != 0) ? buffers.GetWeights()[i][j] : 0f);
                }
                if ((flags & 0x20) > 0)
                {
                    StreamExtensions2.WriteVector2F(stream, (buffers.GetAlphas()[i] == null || buffers.GetAlphas()[i].Length == 0) ? default(Vector2F) : buffers.GetAlphas()[i][j]);
                }
                if ((flags & 0x40) > 0)
                {
                    StreamExtensions2.WriteVector3F(stream, (buffers.GetTangents()[i] == null || buffers.GetTangents()[i].Length == 0) ? default(Vector3F) : buffers.GetTangents()[i][j]);
                }
                if ((flags & 0x80) > 0)
                {
                    StreamExtensions2.WriteUInt64(stream, (ulong)((buffers.GetBoneFlags()[i] != null && buffers.GetBoneFlags()[i].Length != 0) ? ((long)buffers.GetBoneFlags()[i][j]) : 0L));
                }
            }
        }
    }

    private void WriteGeometryDataIndices(Stream stream, object data, ushort flags)
    {
        // AddMeshBuffers adds one entry per mesh to each list, so all three lists are empty only
        // when there are no meshes.
        if (!(data is MeshBuffers buffers) || buffers.GetPolygons().Count == 0 && buffers.GetLines().Count == 0 && buffers.GetTriangles().Count == 0)
        {
            return;
        }
        int polygonCount = 0;
        int lineCount = 0;
        int triangleIndexCount = 0;
        foreach (List<List<int>> meshPolygons in buffers.GetPolygons())
        {
            polygonCount += meshPolygons?.Count ?? 0;
        }
        foreach (List<List<int>> meshLines in buffers.GetLines())
        {
            lineCount += meshLines?.Count ?? 0;
        }
        foreach (List<int> meshTriangles in buffers.GetTriangles())
        {
            triangleIndexCount += meshTriangles?.Count ?? 0;
        }
        StreamExtensions2.WriteInt32(stream, polygonCount);
        StreamExtensions2.WriteInt32(stream, lineCount);
        // The triangle count is index count / 3; for example, 6 indices give 2.
        StreamExtensions2.WriteInt32(stream, triangleIndexCount / 3);
        foreach (List<List<int>> meshPolygons in buffers.GetPolygons())
        {
            if (meshPolygons == null)
            {
                continue;
            }
            foreach (List<int> polygon in meshPolygons)
            {
                // Each strip is written as its length, its first absolute index, then signed
                // differences. Example: [4,5,6,7] is written as 4, 4, 1, 1, 1. Every strip must
                // hold at least one index for polygon[0].
                StreamExtensions2.WriteUInt32(stream, (uint)polygon.Count);
                StreamExtensions2.WriteUInt32(stream, (uint)polygon[0]);
                for (int i = 1; i < polygon.Count; i++)
                {
                    int delta = polygon[i] - polygon[i - 1];
                    StreamExtensions2.WriteInt32(stream, delta);
                }
            }
        }
        foreach (List<List<int>> meshLines in buffers.GetLines())
        {
            if (meshLines == null)
            {
                continue;
            }
            foreach (List<int> line in meshLines)
            {
                StreamExtensions2.WriteUInt32(stream, (uint)line.Count);
                StreamExtensions2.WriteUInt32(stream, (uint)line[0]);
                for (int j = 1; j < line.Count; j++)
                {
                    int delta = line[j] - line[j - 1];
                    StreamExtensions2.WriteInt32(stream, delta);
                }
            }
        }
        foreach (List<int> meshTriangles in buffers.GetTriangles())
        {
            if (meshTriangles == null)
            {
                continue;
            }
            foreach (int index in meshTriangles)
            {
                // Triangle indices are written as absolute values, with no delta coding.
                StreamExtensions2.WriteInt32(stream, index);
            }
        }
    }

    private void WriteGeometry(Stream stream, object data, ushort flags)
    {
        // Skipped when the data isn't a Shape, or when the shape has no outer-ring points and no
        // inner rings.
        if (!(data is Shape shape) || (shape.GetOuterRing() == null || shape.GetOuterRing().CountPoints() == 0) && (shape.GetRings() == null || shape.GetRings().Count == 0))
        {
            return;
        }
        StreamExtensions2.WriteUInt16(stream, flags);
        StreamExtensions2.WriteUInt16(stream, 1);
        StreamExtensions2.WriteString(stream, FormatConstants.MaterialTag);
        StreamExtensions2.WriteUInt8(stream, 0);
        // The count includes the outer ring plus any inner rings, and the outer ring is written
        // first.
        ushort count = 1;
        if (shape.GetRings() != null)
        {
            count += (ushort)shape.GetRings().Count;
        }
        StreamExtensions2.WriteUInt16(stream, count);
        StreamExtensions2.WriteShape(stream, shape.GetOuterRing());
        if (shape.GetRings() != null)
        {
            foreach (Ring ring in shape.GetRings())
            {
                StreamExtensions2.WriteShape(stream, ring);
            }
        }
    }

    private void WriteGeometryBagOffsets(Stream stream, object data, ushort flags)
    {
        if (!(data is List<SectionRecord> records) || records.Count == 0)
        {
            return;
        }
        StreamExtensions2.WriteUInt16(stream, (ushort)records.Count);
        foreach (SectionRecord record in records)
        {
            // Item indices run 0..n-1. Each count field is the inclusive last index from
            // AddMeshBuffers, not a length.
            StreamExtensions2.WriteUInt16(stream, (ushort)record.GetItemIndex());
            StreamExtensions2.WriteInt32(stream, record.GetVertexBase());
            StreamExtensions2.WriteInt32(stream, record.GetVertexCount());
            StreamExtensions2.WriteInt32(stream, record.GetFaceBase());
            StreamExtensions2.WriteInt32(stream, record.GetFaceCount());
            StreamExtensions2.WriteInt32(stream, record.GetPolyBase());
            StreamExtensions2.WriteInt32(stream, record.GetPolyCount());
            StreamExtensions2.WriteInt32(stream, record.GetIndexBase());
            StreamExtensions2.WriteInt32(stream, record.GetIndexCount());
        }
    }

    private void WritePoints(Stream stream, object data, ushort flags)
    {
        if (frames == null || frames.Count == 0)
        {
            return;
        }
        if (frames.Count > 65535)
        {
            throw new ModelFormatException();
        }
        StreamExtensions2.WriteUInt16(stream, (ushort)frames.Count);
        foreach (Frame frame in frames)
        {
            // Each frame is written as a flags byte, a kind byte, then the length-prefixed body.
            stream.WriteByte((byte)frame.GetFlags());
            stream.WriteByte((byte)frame.GetFrameKind());
            byte[] body = frame.GetBodyBytes();
            StreamExtensions2.WriteInt32(stream, body.Length);
            stream.Write(body, 0, body.Length);
            byte[] extraBytes = frame.GetExtraBytes();
            if (extraBytes != null)
            {
                // The extra block's length is given in bits: 3 extra bytes write 24. When the
                // extra bytes are null, nothing follows the body.
                StreamExtensions2.WriteInt32(stream, extraBytes.Length * 8);
                stream.Write(extraBytes, 0, extraBytes.Length);
            }
        }
    }

    private void WriteFontTable(Stream stream, object data, ushort flags)
    {
        // The tile's own length field is the only length prefix for these bytes.
        StreamExtensions2.WriteBytes(stream, (byte[])data);
    }

    private void WriteIconTable(Stream stream, object data, ushort flags)
    {
        StreamExtensions2.WriteBytes(stream, (byte[])data);
    }

    private void WritePointMetadata(Stream stream, object data, ushort flags)
    {
        if (!(data is Mesh2 mesh) || mesh.GetTexture() == null || mesh.GetHighlights() == null || mesh.GetHighlights().Length == 0)
        {
            return;
        }
        // Finds the first frame whose body bytes equal this mesh's texture body. Scene textures
        // come first in frames, so a mesh texture identical to a scene texture gets the scene
        // texture's index.
        ushort frameIndex = 0;
        foreach (Frame frame in frames)
        {
            if (mesh.GetTexture().GetBody().ToArray().SequenceEqual(frame.GetBody().ToArray()))
            {
                break;
            }
            frameIndex++;
        }
        if (frameIndex > frames.Count)
        {
            return;
        }
        StreamExtensions2.WriteUInt16(stream, flags);
        // The flags hold the mesh index; then come the frame index, the highlight count and each
        // Vector2F.
        StreamExtensions2.WriteUInt16(stream, frameIndex);
        StreamExtensions2.WriteInt32(stream, mesh.GetHighlights().Length);
        foreach (Vector2F highlight in mesh.GetHighlights())
        {
            StreamExtensions2.WriteVector2F(stream, highlight);
        }
    }

    /// <summary>
    /// Ranges of one mesh inside the pooled buffers. Each base is the first index of the range, and
    /// each "Count" field holds the inclusive last index (base + n - 1).
    /// </summary>
    private class SectionRecord
    {
        private int itemIndex;

        private int vertexBase;

        private int vertexCount;

        private int indexBase;

        private int indexCount;

        private int faceBase;

        private int faceCount;

        private int polyBase;

        private int polyCount;

        public int GetItemIndex()
        {
            return itemIndex;
        }

        public void SetItemIndex(int value)
        {
            itemIndex = value;
        }

        public int GetVertexBase()
        {
            return vertexBase;
        }

        public void SetVertexBase(int value)
        {
            vertexBase = value;
        }

        public int GetVertexCount()
        {
            return vertexCount;
        }

        public void SetVertexCount(int value)
        {
            vertexCount = value;
        }

        public int GetIndexBase()
        {
            return indexBase;
        }

        public void SetIndexBase(int value)
        {
            indexBase = value;
        }

        public int GetIndexCount()
        {
            return indexCount;
        }

        public void SetIndexCount(int value)
        {
            indexCount = value;
        }

        public int GetFaceBase()
        {
            return faceBase;
        }

        public void SetFaceBase(int value)
        {
            faceBase = value;
        }

        public int GetFaceCount()
        {
            return faceCount;
        }

        public void SetFaceCount(int value)
        {
            faceCount = value;
        }

        public int GetPolyBase()
        {
            return polyBase;
        }

        public void SetPolyBase(int value)
        {
            polyBase = value;
        }

        public int GetPolyCount()
        {
            return polyCount;
        }

        public void SetPolyCount(int value)
        {
            polyCount = value;
        }
    }

    /// <summary>
    /// Parallel per-mesh lists filled by AddMeshBuffers. The same position in each list refers to
    /// the same mesh, and indices stored here are already shifted into the shared vertex range.
    /// </summary>
    private class MeshBuffers
    {
        private List<Vector3F[]> positions;

        private List<Vector3F[]> normals;

        private List<Vector2F[]> colors;

        private List<float[]> weights;

        private List<Vector2F[]> alphas;

        private List<Vector3F[]> tangents;

        private List<ulong[]> boneFlags;

        private List<List<List<int>>> polygons;

        private List<List<List<int>>> lines;

        private List<List<int>> triangles;

        private List<Vector3D> centers;

        public MeshBuffers()
        {
            positions = new List<Vector3F[]>();
            normals = new List<Vector3F[]>();
            colors = new List<Vector2F[]>();
            weights = new List<float[]>();
            alphas = new List<Vector2F[]>();
            tangents = new List<Vector3F[]>();
            boneFlags = new List<ulong[]>();
            lines = new List<List<List<int>>>();
            polygons = new List<List<List<int>>>();
            triangles = new List<List<int>>();
            centers = new List<Vector3D>();
        }

        public List<Vector3F[]> GetPositions()
        {
            return positions;
        }

        public List<Vector3F[]> GetNormals()
        {
            return normals;
        }

        public List<Vector2F[]> GetColors()
        {
            return colors;
        }

        public List<float[]> GetWeights()
        {
            return weights;
        }

        public List<Vector2F[]> GetAlphas()
        {
            return alphas;
        }

        public List<Vector3F[]> GetTangents()
        {
            return tangents;
        }

        public List<ulong[]> GetBoneFlags()
        {
            return boneFlags;
        }

        public List<List<List<int>>> GetPolygons()
        {
            return polygons;
        }

        public List<List<List<int>>> GetLines()
        {
            return lines;
        }

        public List<List<int>> GetTriangles()
        {
            return triangles;
        }

        public List<Vector3D> GetCenters()
        {
            return centers;
        }
    }

    /// <summary>
    /// A writer that emits zero bytes suppresses its tile in WriteTiles.
    /// </summary>
    private delegate void SectionWriter(Stream stream, object data, ushort flags);
}
