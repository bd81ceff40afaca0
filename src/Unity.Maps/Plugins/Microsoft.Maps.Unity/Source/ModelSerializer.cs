using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Microsoft.Geospatial.VectorMath;

internal class ModelSerializer
{
    private MeshScene model;

    private Vector3D? center;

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
        byte[] bytes = Serialize(handedness);
        MemoryStream memoryStream = new MemoryStream();
        using (GZipStream destination = new GZipStream(memoryStream, CompressionMode.Compress))
        {
            StreamExtensions2.WriteBytes(destination, bytes);
        }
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
        if (model.GetMeshes().Count == 0 && model.GetVertexData() == null)
        {
            throw new ModelDataException();
        }
        if (model.GetMeshes().Count > 65534)
        {
            throw new ModelStateException();
        }
        frames = new List<Frame>();
        if (handedness != model.GetSpace())
        {
            model.ReverseSpace();
        }
        WriteMagicAndVersionToStream(stream);
        WriteTiles(stream, 256, WriteMetadata, model.GetBounds(), 0);
        WriteTiles(stream, 257, WriteCentroid, model.GetOrigin(), 0);
        WriteTiles(stream, 768, WriteSRID, model.GetName(), 0);
        ushort num2 = ushort.MaxValue;
        WriteTiles(stream, 512, WriteSinglePropertyBag, model.GetMetadata(), num2);
        num2 = 0;
        foreach (Mesh2 mesh in model.GetMeshes())
        {
            if (!mesh.IsValid())
            {
                throw new ModelLoadException();
            }
            WriteTiles(stream, 512, WriteSinglePropertyBag, mesh.GetProperties(), num2);
            num2++;
        }
        WriteTiles(stream, 1024, WriteTransform, model.GetRotation(), 0);
        num2 = 0;
        MeshBuffers buffers = new MeshBuffers();
        List<SectionRecord> list = new List<SectionRecord>();
        SectionRecord record = new SectionRecord();
        ushort flags = 0;
        foreach (Frame frame in model.GetTextures())
        {
            frames.Add(frame);
        }
        foreach (Mesh2 mesh2 in model.GetMeshes())
        {
            if (mesh2.GetTexture() != null)
            {
                frames.Add(mesh2.GetTexture());
            }
            flags |= AddMeshBuffers(mesh2, ref buffers, ref record);
            SectionRecord nextRecord = new SectionRecord();
            nextRecord.SetItemIndex(num2 + 1);
            nextRecord.SetIndexBase(record.GetIndexCount() + 1);
            nextRecord.SetPolyBase(record.GetPolyCount() + 1);
            nextRecord.SetFaceBase(record.GetFaceCount() + 1);
            nextRecord.SetVertexBase(record.GetVertexCount() + 1);
            list.Add(record);
            record = nextRecord;
            WriteTiles(stream, 1536, WriteGeometry, mesh2.GetMaterial(), num2);
            num2++;
        }
        WriteTiles(stream, 2304, WriteGeometryBagOffsets, list, 0);
        WriteTiles(stream, 1280, WriteGeometryData, buffers, flags);
        WriteTiles(stream, 1281, WriteGeometryDataIndices, buffers, 0);
        if (frames.Count != 0)
        {
            WriteTiles(stream, 2048, WritePoints, null, 0);
        }
        num2 = 0;
        foreach (Mesh2 mesh3 in model.GetMeshes())
        {
            if (mesh3.GetTexture() != null && mesh3.GetHighlights() != null)
            {
                WriteTiles(stream, 2305, WritePointMetadata, mesh3, num2);
            }
            num2++;
        }
        if (model.GetVertexData() != null && model.GetVertexData().Length != 0)
        {
            WriteTiles(stream, 4096, WriteFontTable, model.GetVertexData(), 0);
        }
        if (model.GetIndexData() != null && model.GetIndexData().Length != 0)
        {
            WriteTiles(stream, 4097, WriteIconTable, model.GetIndexData(), 0);
        }
        WriteEndOfFileToStream(stream);
    }

    private static ushort AddMeshBuffers(Mesh2 mesh, ref MeshBuffers buffers, ref SectionRecord record)
    {
        ushort num = 1;
        num |= (ushort)((mesh.GetNormals() != null && mesh.GetNormals().Length != 0) ? 2 : 0);
        num |= (ushort)((mesh.GetColors() != null && mesh.GetColors().Length != 0) ? 4 : 0);
        num |= (ushort)((mesh.GetOpacities() != null && mesh.GetOpacities().Length != 0) ? 16 : 0);
        num |= (ushort)((mesh.GetSecondaryColors() != null && mesh.GetSecondaryColors().Length != 0) ? 32 : 0);
        num |= (ushort)((mesh.GetTangents() != null && mesh.GetTangents().Length != 0) ? 64 : 0);
        num |= (ushort)((mesh.GetIds() != null && mesh.GetIds().Length != 0) ? 128 : 0);
        buffers.GetCenters().Add(mesh.GetCenter());
        buffers.GetPositions().Add(mesh.GetRawVertices());
        buffers.GetNormals().Add(mesh.GetNormals());
        buffers.GetColors().Add(mesh.GetColors());
        buffers.GetWeights().Add(mesh.GetOpacities());
        buffers.GetAlphas().Add(mesh.GetSecondaryColors());
        buffers.GetTangents().Add(mesh.GetTangents());
        buffers.GetBoneFlags().Add(mesh.GetIds());
        record.SetVertexCount(record.GetVertexBase() + mesh.GetRawVertices().Length - 1);
        List<int> list = new List<int>();
        foreach (int index in mesh.GetTriangleIndices())
        {
            list.Add(index + record.GetVertexBase());
        }
        buffers.GetTriangles().Add(list);
        List<List<int>> list2 = new List<List<int>>();
        foreach (List<int> strip in mesh.GetTriangleStrips())
        {
            List<int> list3 = new List<int>();
            foreach (int item in strip)
            {
                list3.Add(item + record.GetVertexBase());
            }
            list2.Add(list3);
        }
        buffers.GetPolygons().Add(list2);
        List<List<int>> list4 = new List<List<int>>();
        foreach (List<int> fan in mesh.GetTriangleFans())
        {
            List<int> list5 = new List<int>();
            foreach (int item2 in fan)
            {
                list5.Add(item2 + record.GetVertexBase());
            }
            list4.Add(list5);
        }
        buffers.GetLines().Add(list4);
        int count = mesh.GetTriangleStrips() == null ? 0 : mesh.GetTriangleStrips().Count;
        int count2 = mesh.GetTriangleFans() == null ? 0 : mesh.GetTriangleFans().Count;
        int count3 = mesh.GetTriangleIndices() == null ? 0 : mesh.GetTriangleIndices().Count;
        record.SetFaceCount(record.GetFaceBase() + count - 1);
        record.SetPolyCount(record.GetPolyBase() + count2 - 1);
        record.SetIndexCount(record.GetIndexBase() + count3 - 1);
        return num;
    }

    private static void WriteMagicAndVersionToStream(Stream stream)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(FormatConstants.HeaderMagic);
        stream.Write(bytes, 0, bytes.Length);
        StreamExtensions2.WriteUInt16(stream, 12);
        StreamExtensions2.WriteBytes(stream, new byte[2] { 1, 0 });
    }

    private static void WriteEndOfFileToStream(Stream stream)
    {
        StreamExtensions2.WriteUInt16(stream, ushort.MaxValue);
        StreamExtensions2.WriteUInt32(stream, 0u);
    }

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
            int num = buffer.Length;
            StreamExtensions2.WriteUInt16(stream, tileType);
            StreamExtensions2.WriteInt32(stream, num);
            stream.Write(buffer, 0, num);
        }
    }

    private void WriteMetadata(Stream stream, object data, ushort flags)
    {
        Tuple<Vector3D, Vector3D> metadata = model.GetBounds();
        if (metadata != null)
        {
            Vector3D item = metadata.Item1;
            Vector3D item2 = metadata.Item2;
            StreamExtensions2.WriteVector3D(stream, item);
            StreamExtensions2.WriteVector3D(stream, item2);
        }
    }

    private void WriteCentroid(Stream stream, object data, ushort flags)
    {
        if (!model.GetOrigin().HasValue)
        {
            return;
        }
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
        if (!(data is Dictionary<string, string> dictionary) || dictionary.Count == 0)
        {
            return;
        }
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
        int num = 0;
        foreach (Vector3F[] item in buffers.GetPositions())
        {
            num += item.Length;
        }
        Vector3D vector3D = Vector3D.Zero;
        if (center.HasValue)
        {
            vector3D = center.Value;
        }
        else
        {
            foreach (Vector3D item2 in buffers.GetCenters())
            {
                vector3D += item2 / (double)buffers.GetCenters().Count;
            }
        }
        StreamExtensions2.WriteVector3D(stream, vector3D);
        StreamExtensions2.WriteInt32(stream, num);
        StreamExtensions2.WriteUInt16(stream, flags);
        for (int i = 0; i < buffers.GetPositions().Count; i++)
        {
            Vector3F[] array = buffers.GetPositions()[i];
            Vector3D vector3D2 = buffers.GetCenters()[i];
            bool flag = vector3D != vector3D2;
            for (int j = 0; j < buffers.GetPositions()[i].Length; j++)
            {
                Vector3F value = ((!flag) ? array[j] : new Vector3F(vector3D2 - vector3D + array[j].ToVector3D()));
                StreamExtensions2.WriteVector3F(stream, value);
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
        if (!(data is MeshBuffers buffers) || buffers.GetPolygons().Count == 0 && buffers.GetLines().Count == 0 && buffers.GetTriangles().Count == 0)
        {
            return;
        }
        int num = 0;
        int num2 = 0;
        int num3 = 0;
        foreach (List<List<int>> item in buffers.GetPolygons())
        {
            num += item?.Count ?? 0;
        }
        foreach (List<List<int>> item2 in buffers.GetLines())
        {
            num2 += item2?.Count ?? 0;
        }
        foreach (List<int> item3 in buffers.GetTriangles())
        {
            num3 += item3?.Count ?? 0;
        }
        StreamExtensions2.WriteInt32(stream, num);
        StreamExtensions2.WriteInt32(stream, num2);
        StreamExtensions2.WriteInt32(stream, num3 / 3);
        foreach (List<List<int>> item4 in buffers.GetPolygons())
        {
            if (item4 == null)
            {
                continue;
            }
            foreach (List<int> item5 in item4)
            {
                StreamExtensions2.WriteUInt32(stream, (uint)item5.Count);
                StreamExtensions2.WriteUInt32(stream, (uint)item5[0]);
                for (int i = 1; i < item5.Count; i++)
                {
                    int value = item5[i] - item5[i - 1];
                    StreamExtensions2.WriteInt32(stream, value);
                }
            }
        }
        foreach (List<List<int>> item6 in buffers.GetLines())
        {
            if (item6 == null)
            {
                continue;
            }
            foreach (List<int> item7 in item6)
            {
                StreamExtensions2.WriteUInt32(stream, (uint)item7.Count);
                StreamExtensions2.WriteUInt32(stream, (uint)item7[0]);
                for (int j = 1; j < item7.Count; j++)
                {
                    int value2 = item7[j] - item7[j - 1];
                    StreamExtensions2.WriteInt32(stream, value2);
                }
            }
        }
        foreach (List<int> item8 in buffers.GetTriangles())
        {
            if (item8 == null)
            {
                continue;
            }
            foreach (int item9 in item8)
            {
                StreamExtensions2.WriteInt32(stream, item9);
            }
        }
    }

    private void WriteGeometry(Stream stream, object data, ushort flags)
    {
        if (!(data is Shape shape) || (shape.GetOuterRing() == null || shape.GetOuterRing().CountPoints() == 0) && (shape.GetRings() == null || shape.GetRings().Count == 0))
        {
            return;
        }
        StreamExtensions2.WriteUInt16(stream, flags);
        StreamExtensions2.WriteUInt16(stream, 1);
        StreamExtensions2.WriteString(stream, FormatConstants.MaterialTag);
        StreamExtensions2.WriteUInt8(stream, 0);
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
        if (!(data is List<SectionRecord> list) || list.Count == 0)
        {
            return;
        }
        ushort num = (ushort)list.Count;
        StreamExtensions2.WriteUInt16(stream, num);
        foreach (SectionRecord item in list)
        {
            StreamExtensions2.WriteUInt16(stream, (ushort)item.GetItemIndex());
            StreamExtensions2.WriteInt32(stream, item.GetVertexBase());
            StreamExtensions2.WriteInt32(stream, item.GetVertexCount());
            StreamExtensions2.WriteInt32(stream, item.GetFaceBase());
            StreamExtensions2.WriteInt32(stream, item.GetFaceCount());
            StreamExtensions2.WriteInt32(stream, item.GetPolyBase());
            StreamExtensions2.WriteInt32(stream, item.GetPolyCount());
            StreamExtensions2.WriteInt32(stream, item.GetIndexBase());
            StreamExtensions2.WriteInt32(stream, item.GetIndexCount());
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
        ushort num = (ushort)frames.Count;
        StreamExtensions2.WriteUInt16(stream, num);
        foreach (Frame item in frames)
        {
            stream.WriteByte((byte)item.GetFlags());
            stream.WriteByte((byte)item.GetFrameKind());
            byte[] array = item.GetBodyBytes();
            StreamExtensions2.WriteInt32(stream, array.Length);
            stream.Write(array, 0, array.Length);
            byte[] array2 = item.GetExtraBytes();
            if (array2 != null)
            {
                StreamExtensions2.WriteInt32(stream, array2.Length * 8);
                stream.Write(array2, 0, array2.Length);
            }
        }
    }

    private void WriteFontTable(Stream stream, object data, ushort flags)
    {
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
        ushort num = 0;
        foreach (Frame frame in frames)
        {
            if (mesh.GetTexture().GetBody().ToArray().SequenceEqual(frame.GetBody().ToArray()))
            {
                break;
            }
            num++;
        }
        if (num > frames.Count)
        {
            return;
        }
        StreamExtensions2.WriteUInt16(stream, flags);
        StreamExtensions2.WriteUInt16(stream, num);
        StreamExtensions2.WriteInt32(stream, mesh.GetHighlights().Length);
        Vector2F[] highlights = mesh.GetHighlights();
        foreach (Vector2F v3 in highlights)
        {
            StreamExtensions2.WriteVector2F(stream, v3);
        }
    }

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

    private delegate void SectionWriter(Stream stream, object data, ushort flags);
}
