/*
 * Parses a binary scene format, optionally gzip-compressed, into a MeshScene. After a header
 * check, ParseScene reads typed blocks until a 0xffff terminator. Most blocks only fill instance
 * state (vertex data, delta-decoded strips, polygons, triangle indices, the primitive table,
 * skins) or set scene values. Meshes are built after the loop by slicing that state per
 * primitive-table entry. Meshes are keyed by a ushort id in one dictionary that ParseScene, the
 * metadata block and ReadNodes all add to, and none of this instance state is reset between calls.
 */
using Microsoft.Geospatial.VectorMath;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

/// <summary>
/// A class for parsing mesh data.
/// </summary>
internal class SceneLoader
{
    /// <summary>
    /// Gzip header signature. Used to check if a gzip header is present.
    /// </summary>
    private static readonly byte[] GzipHeaderSignature = new byte[]
    {
        0x1f, 0x8b, // Gzip file format identifier.
        0x8, // Compression type = DEFLATE.
    };

    /// <summary>
    /// Dictionary of mesh chunks, indexed by chunk ID.
    /// </summary>
    private readonly Dictionary<ushort, Mesh2> meshBuilderBoxes;

    /// <summary>
    /// Dictionary of skin data, indexed by chunk ID.
    /// </summary>
    private readonly Dictionary<ushort, SkinData> skins;
    /// <summary>
    /// Strips, polygons and flat triangle indices gathered by ProcessBoxDescriptorBlock; the
    /// primitive-table ranges index into these lists once the block loop ends.
    /// </summary>
    private readonly BufferLists bufferLists = new BufferLists();
    /// <summary>
    /// Per-primitive ranges read by ProcessMetaPArrayBlock; ParseScene walks it after the loop to
    /// cut each mesh's share out of the vertex data and buffer lists.
    /// </summary>
    private readonly PrimitiveTable primitiveTable = new PrimitiveTable();

    /// <summary>
    /// Initializes a new instance of the <see cref="SceneLoader"/> class.
    /// </summary>
    public SceneLoader()
    {
        this.meshBuilderBoxes = new Dictionary<ushort, Mesh2>();
        this.skins = new Dictionary<ushort, SkinData>();
    }

    /// <summary>
    /// Reads the specified gzip data.
    /// </summary>
    /// <param name="bytes">The gzip compressed data.</param>
    /// <param name="handedness">The handedness of the coordinates.</param>
    /// <param name="triangulate">A value describing whether triangle strips should be converted to triangle lists.</param>
    public MeshScene LoadCompressed(byte[] bytes, Handedness handedness,
        bool triangulate = false)
    {
        // The whole input is inflated into memory and the compressed array is replaced, so parsing
        // runs on the decompressed bytes. The gzip header is not checked first, so non-gzip input
        // throws from the GZipStream read.
        using (GZipStream stream = new GZipStream(new MemoryStream(bytes),
            CompressionMode.Decompress))
        {
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);

                bytes = memory.ToArray();
            }
        }

        return this.LoadFromBytes(bytes, handedness, triangulate);
    }

    /// <summary>
    /// Reads the specified data.
    /// </summary>
    /// <param name="bytes">The data.</param>
    /// <param name="handedness">The handedness of the coordinates.</param>
    /// <param name="triangulate">A value describing whether triangle strips should be converted to triangle lists.</param>
    public MeshScene LoadFromBytes(byte[] bytes, Handedness handedness,
        bool triangulate = false)
    {
        using NativeReader reader = NativeReader.FromArray(bytes);

        return this.ParseScene(reader, handedness, triangulate);
    }

    /// <summary>
    /// Reads the specified native buffer.
    /// </summary>
    /// <param name="buffer">The data.</param>
    /// <param name="handedness">The handedness of the coordinates.</param>
    /// <param name="triangulate">A value describing whether triangle strips should be converted to triangle lists.</param>
    public MeshScene LoadFromBuffer(NativeBuffer buffer, Handedness handedness,
        bool triangulate = false)
    {
        using NativeReader reader = NativeReader.FromNative(buffer);

        return this.ParseScene(reader, handedness, triangulate);
    }

    /// <summary>
    /// Reads the specified data.
    /// </summary>
    public MeshScene ParseScene(NativeReader reader, Handedness handedness,
        bool triangulate = false)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("stream");
        }

        // Stays default until a 0x0500 block arrives; its arrays stay null, and Slice passes null
        // through, so meshes then get no vertex data.
        MeshData meshData = default;

        double tileMinX = 0;
        double tileMinY = 0;
        double tileMinZ = 0;
        double tileMaxX = 0;
        double tileMaxY = 0;
        double tileMaxZ = 0;


        // Set by the primitive-table block; if that block is absent it stays zero and no mesh
        // receives vertex or index data.
        short lodCount = 0;

        // Checks the magic and skips header padding; the size and version values are discarded.
        SceneLoader.ReadHeader(reader, out _, out _, out _, out _);
        MeshScene scene = new MeshScene(handedness);

        bool terminate = false;
        // Each block starts with a ushort type and a UInt32 size. Known types are parsed field by
        // field and ignore the size, so each handler must read exactly its block's bytes for the
        // next header to line up. Unknown types are skipped by size.
        while (!terminate)
        {
            ushort blockType = 0;
            int blockSize = 0;
            if (!this.ProcessBlockHeader(reader, ref blockType,
                ref blockSize))
            {
                break;
            }

            switch (blockType)
            {
                case 0x0100:
                    // The six doubles are read only to advance the reader past this block.
                    this.ProcessTileBoundsBlock(reader,
                        ref tileMinX,
                        ref tileMinY,
                        ref tileMinZ,
                        ref tileMaxX,
                        ref tileMaxY,
                        ref tileMaxZ);
                    break;
                case 0x0101:
                    this.ProcessRootTransformBlock(scene,
                        reader);
                    break;
                case 0x0200:
                    this.ProcessMetaDataBlock(scene, reader,
                        handedness);
                    break;
                case 0x0300:
                    this.ProcessNameBlock(scene, reader);
                    break;
                case 0x0400:
                    this.ProcessValueTypeTableBlock(scene, reader);
                    break;
                // Each call overwrites meshData, so only the last 0x0500 block's vertex data is
                // used.
                case 0x0500:
                    this.ProcessLodDescriptorBlock(reader,
                        out meshData);
                    break;
                case 0x0501:
                    this.ProcessBoxDescriptorBlock(reader,
                        triangulate);
                    break;
                case 0x0700:
                    this.ProcessRotationsBlock(scene, reader);
                    break;
                case 0x0800:
                    this.ProcessMaterialLibraryBlock(scene,
                        reader);
                    break;
                case 0x0900:
                    this.ProcessMetaPArrayBlock(reader
                        , ref lodCount);
                    break;
                case 0x0901:
                    this.ProcessCanvasAppearance(reader);
                    break;
                case 0xffff:
                    terminate = true;
                    break;
                default:
                    // Only a positive size is skipped; a zero-size unknown block has no payload to
                    // pass over.
                    if (blockSize > 0)
                    {
                        reader.Skip(blockSize);
                    }

                    break;
            }
        }

        // Entry i picks or creates the Mesh2 with its id, then gets the ranges of vertices,
        // strips, polygons and triangle indices recorded for it. Last values are inclusive, so
        // each size is Last - First + 1.
        for (int i = 0; i < lodCount; i++)
        {
            ushort index = this.primitiveTable.PrimitiveIds[i];
            Mesh2 box;

            if (this.meshBuilderBoxes.ContainsKey(index))
            {
                box = this.meshBuilderBoxes[index];
            }
            else
            {
                box = new Mesh2(handedness);
                this.meshBuilderBoxes.Add(index, box);
            }


            // Example: FirstAccessor 100 and LastAccessor 149 give meshSize 50, so vertices 100 to
            // 149 are copied into this mesh.
            int meshBase = this.primitiveTable.FirstAccessor[i];
            int meshSize = this.primitiveTable.LastAccessor[i] -
                           meshBase + 1;

            // Every per-vertex array is cut with the same range, so all arrays set on the mesh
            // share one length.
            box.SetRawVertices(SceneLoader.Slice(
                meshData.Positions, meshBase, meshSize));
            box.SetNormals(SceneLoader.Slice(
                meshData.Normals, meshBase, meshSize));
            box.SetColors(SceneLoader.Slice(
                meshData.Uvs, meshBase, meshSize));
            box.SetOpacities(SceneLoader.Slice(
                meshData.Weights, meshBase, meshSize));
            box.SetSecondaryColors(SceneLoader.Slice(
                meshData.Colors, meshBase, meshSize));
            box.SetTangents(SceneLoader.Slice(
                meshData.Extras, meshBase, meshSize));
            box.SetIds(SceneLoader.Slice(
                meshData.Flags, meshBase, meshSize));
            // Every mesh receives the same origin, taken from the LOD descriptor block.
            box.SetCenter(meshData.Origin);


            int indexBase = this.primitiveTable.FirstIndex[i];
            int indexSize = this.primitiveTable.LastIndex[i] -
                            indexBase + 1;
            // When Last is one below First the size is 0 and no strips are set; polygons and
            // points below follow the same rule.
            if (indexSize > 0)
            {
                // Without triangulation the decoded strips in LineStrips stay strips. The whole
                // list is passed when the range covers it; otherwise a GetRange copy of the outer
                // list is passed.
                if (!triangulate)
                {
                    if (indexBase == 0 &&
                        indexSize == this.bufferLists.LineStrips.Count)
                    {
                        box.SetTriangleStrips(this.bufferLists.LineStrips);
                    }
                    else
                    {
                        box.SetTriangleStrips(
                            this.bufferLists.LineStrips.GetRange(indexBase,
                                indexSize));
                    }
                }
                else
                {
                    // With triangulation each strip was already turned into a flat triangle list
                    // in TriangleStrips. The first list in the range seeds the mesh indices and
                    // the later ones are appended, also bounded by the list count.
                    box.SetTriangleIndices(
                        this.bufferLists.TriangleStrips[indexBase]);
                    for (int key = indexBase + 1;
                        key < indexBase + indexSize &&
                        key < this.bufferLists.TriangleStrips.Count;
                        key++)
                    {
                        box.GetTriangleIndices().AddRange(
                            this.bufferLists.TriangleStrips[key]);
                    }
                }
            }

            int polygonBase = this.primitiveTable.FirstPoint[i];
            int polygonSize = this.primitiveTable.LastPoint[i] -
                              polygonBase + 1;
            if (polygonSize > 0)
            {
                if (polygonBase == 0 &&
                    polygonSize == this.bufferLists.Polygons.Count)
                {
                    box.SetTriangleFans(this.bufferLists.Polygons);
                }
                else
                {
                    box.SetTriangleFans(
                        this.bufferLists.Polygons.GetRange(polygonBase,
                            polygonSize));
                }
            }

            int pointBase = this.primitiveTable.FirstExtra[i];
            int pointSize = this.primitiveTable.LastExtra[i] -
                            pointBase + 1;
            // The flat triangles from Points become the mesh's triangle indices. If triangulated
            // strips already filled those indices, the points are appended after them.
            if (pointSize > 0)
            {
                if (box.GetTriangleIndices().Count == 0)
                {
                    if (pointBase == 0 &&
                        pointSize == this.bufferLists.Points.Count)
                    {
                        box.SetTriangleIndices(this.bufferLists.Points);
                    }
                    else
                    {
                        box.SetTriangleIndices(
                            this.bufferLists.Points.GetRange(pointBase,
                                pointSize));
                    }
                }
                else if (pointBase == 0 &&
                         pointSize == this.bufferLists.Points.Count)
                {
                    box.GetTriangleIndices().AddRange(this.bufferLists.Points);
                }
                else
                {
                    box.GetTriangleIndices().AddRange(
                        this.bufferLists.Points.GetRange(pointBase,
                            pointSize));
                }
            }

            // A skin for this id takes its texture from the scene texture list at JointId, so the
            // material library block must have filled that list before the terminator.
            if (this.skins.ContainsKey(index))
            {
                short jointId = this.skins[index].JointId;
                box.SetTexture(scene.GetTextures()[jointId]);
                box.SetHighlights(this.skins[index].Joints);
            }

            // Vertices were sliced to start at meshBase, so every stored index is shifted down by
            // the same amount to stay in range. Example: with meshBase 100, index 105 becomes 5,
            // the sixth vertex of the sliced array.
            if (meshBase != 0)
            {
                foreach (List<int> strip in box.GetTriangleStrips())
                {
                    for (int j = 0; j < strip.Count; j++)
                    {
                        strip[j] -= meshBase;
                    }
                }

                foreach (List<int> fan in box.GetTriangleFans())
                {
                    for (int j = 0; j < fan.Count; j++)
                    {
                        fan[j] -= meshBase;
                    }
                }

                for (int j = 0; j < box.GetTriangleIndices().Count; j++)
                {
                    box.GetTriangleIndices()[j] -= meshBase;
                }
            }
        }


        // Also includes meshes created only by metadata blocks or ReadNodes, which have no
        // primitive-table entry, in the dictionary's enumeration order.
        List<Mesh2> builderBoxes =
            this.meshBuilderBoxes.Values.ToList();
        scene.AddMeshes(builderBoxes);

        return scene;
    }

    /// <summary>
    /// Returns null for a null array, and the same array with no copy when start 0 and count cover
    /// all of it. Otherwise it copies count elements, and Array.Copy throws if the range runs past
    /// the end.
    /// </summary>
    internal static T0[] Slice<T0>(T0[] array, int start,
        int count)
    {
        if (array == null)
        {
            return null;
        }

        if (start == 0 && count == array.Length)
        {
            return array;
        }

        T0[] ranged = new T0[count];
        Array.Copy(array, start, ranged, 0, count);
        return ranged;
    }

    /// <summary>
    /// Compares the first three bytes with the signature; null or shorter input returns false.
    /// LoadCompressed does not call this, so choosing between LoadCompressed and LoadFromBytes is
    /// left to the caller.
    /// </summary>
    public static bool IsGzip(byte[] data)
    {
        if (data == null || data.Length < SceneLoader.GzipHeaderSignature.Length)
        {
            return false;
        }

        for (int i = 0; i < SceneLoader.GzipHeaderSignature.Length;
            i++)
        {
            if (data[i] != SceneLoader.GzipHeaderSignature[i])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reads as many bytes as FormatConstants.HeaderMagic has characters, decodes them as UTF-8 and
    /// throws InvalidDataException on a mismatch. It then reads a ushort header size and two
    /// version bytes. Bytes past the first 12 of the header are skipped: a size of 16 skips 4, and
    /// a size of 12 or less skips none.
    /// </summary>
    private static void ReadHeader(NativeReader reader, out string magic,
        out ushort headerSize, out byte majorVersion, out byte minorVersion)
    {
        byte[] magicBytes = new byte[FormatConstants.HeaderMagic.Length];
        reader.ReadBytes(magicBytes);
        magic = Encoding.UTF8.GetString(magicBytes);
        if (magic != FormatConstants.HeaderMagic)
        {
            throw new InvalidDataException(StringDecoder.Decode(new byte[]
            {
                1, 86, 51, 74, 118, 98, 109, 99, 103, 98, 87, 70, 110, 97, 87,
                77, 103, 98, 110, 86, 116, 89, 109, 86, 121, 73, 71, 108, 117,
                73, 71, 104, 108, 89, 87, 82, 108, 99, 105, 52, 61
            }));
        }

        headerSize = reader.ReadUInt16();
        majorVersion = reader.ReadByte();
        minorVersion = reader.ReadByte();
        if (headerSize - 12 > 0)
        {
            byte[] padding = new byte[headerSize - 12];
            reader.ReadBytes(padding);
        }
    }

    /// <summary>
    /// Always returns true, so ParseScene's loop ends normally only at the 0xffff block.
    /// </summary>
    private bool ProcessBlockHeader(NativeReader reader,
        ref ushort type, ref int size)
    {
        type = reader.ReadUInt16();
        size = (int) reader.ReadUInt32();
        return true;
    }

    /// <summary>
    /// Reads the minimum corner, then the maximum corner, into ParseScene's locals.
    /// </summary>
    private bool ProcessTileBoundsBlock(NativeReader reader,
        ref double minX, ref double minY, ref double minZ,
        ref double maxX, ref double maxY, ref double maxZ)
    {
        minX = reader.ReadDouble();
        minY = reader.ReadDouble();
        minZ = reader.ReadDouble();
        maxX = reader.ReadDouble();
        maxY = reader.ReadDouble();
        maxZ = reader.ReadDouble();
        return true;
    }

    /// <summary>
    /// The block holds a single Vector3, converted to a double-precision Vector3D and set as the
    /// scene origin.
    /// </summary>
    private bool ProcessRootTransformBlock(MeshScene scene,
        NativeReader reader)
    {
        scene.SetOrigin(reader.ReadVector3().ToVector3D());
        return true;
    }

    /// <summary>
    /// Reads a target id and a property count. Id 0xFFFF sends the properties to scene metadata;
    /// any other id adds them to that mesh's properties, creating the Mesh2 if needed. Each
    /// property has a name and a list of strings. Only the first string is kept and the rest are
    /// read to advance; a property with no strings gets null, and a repeated name keeps the later
    /// value.
    /// </summary>
    private bool ProcessMetaDataBlock(MeshScene scene,
        NativeReader reader, Handedness handedness)
    {
        ushort subsetId = reader.ReadUInt16();
        ushort dataCount = reader.ReadUInt16();

        // A zero count means the block holds only its two ushorts.
        if (dataCount == 0)
        {
            return true;
        }

        Dictionary<string, string> values =
            new Dictionary<string, string>(dataCount);
        for (; dataCount > 0; dataCount--)
        {
            string value = default;
            string propertyName = reader.ReadString();
            ushort blobCount = reader.ReadUInt16();
            for (int i = 0; i < blobCount; i++)
            {
                string blob = reader.ReadString();
                value = i == 0 ? blob : value;
            }

            values[propertyName] = value;
        }

        if (subsetId == ushort.MaxValue)
        {
            foreach (string key in values.Keys)
            {
                scene.GetMetadata().Add(key, values[key]);
            }
        }
        else
        {
            Mesh2 box;
            if (this.meshBuilderBoxes.ContainsKey(subsetId))
            {
                box = this.meshBuilderBoxes[subsetId];
            }
            else
            {
                box = new Mesh2(handedness);
                this.meshBuilderBoxes.Add(subsetId, box);
            }

            foreach (string key in values.Keys)
            {
                box.GetProperties().Add(key, values[key]);
            }
        }

        return true;
    }

    private bool ProcessNameBlock(MeshScene scene, NativeReader reader)
    {
        scene.SetName(reader.ReadString());
        return true;
    }

    /// <summary>
    /// Each entry is a string, read and dropped, then 16 doubles with the first SetElement index in
    /// the outer loop. Every entry is passed to SetRotation in order.
    /// </summary>
    private bool ProcessValueTypeTableBlock(MeshScene scene,
        NativeReader reader)
    {
        byte blobCount = reader.ReadByte();
        for (; blobCount > 0; blobCount--)
        {
            string ignored = reader.ReadString();
            Matrix4x42 matrix = default;
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    matrix.SetElement(j, i, reader.ReadDouble());
                }
            }

            scene.SetRotation(matrix);
        }

        return true;
    }

    /// <summary>
    /// Reads an origin, a vertex count and a flag word, then count interleaved vertices. Flag 0x01
    /// (positions) is required. Optional 0x02, 0x04, 0x10, 0x20, 0x40 and 0x80 add a Vector3,
    /// Vector2, float, Vector2, Vector3 and ulong per vertex, read in that order. Arrays for absent
    /// flags stay null.
    /// </summary>
    private bool ProcessLodDescriptorBlock(NativeReader reader,
        out MeshData meshData)
    {
        Vector3D origin = reader.ReadVector3D();
        uint count = reader.ReadUInt32();
        ushort description = reader.ReadUInt16();

        Vector3F[] vertices = new Vector3F[count];
        Vector3F[] normals = null;
        if ((description & 0x02) != 0)
        {
            normals = new Vector3F[count];
        }

        Vector2F[] textureCoordinates = null;
        if ((description & 0x04) != 0)
        {
            textureCoordinates = new Vector2F[count];
        }

        float[] weights = null;
        if ((description & 0x10) != 0)
        {
            weights = new float[count];
        }

        Vector2F[] colors = null;
        if ((description & 0x20) != 0)
        {
            colors = new Vector2F[count];
        }

        Vector3F[] extras = null;
        if ((description & 0x40) != 0)
        {
            extras = new Vector3F[count];
        }

        ulong[] patchIds = null;
        if ((description & 0x80) != 0)
        {
            patchIds = new ulong[count];
        }

        // Example: flags 0x07 read a Vector3, a Vector3 and a Vector2 per vertex. The 0x01 check
        // sits inside the loop, so a count of zero passes without it and gives empty positions.
        for (int i = 0; i < count; i++)
        {
            if ((description & 0x1) != 0)
            {
                vertices[i] = reader.ReadVector3();
            }
            else
            {
                throw new InvalidDataException(StringDecoder.Decode(new byte[]
                {
                    1, 86, 109, 86, 121, 100, 71, 86, 52, 73, 71, 82, 104, 100,
                    71, 69, 103, 98, 88, 86, 122, 100, 67, 66, 106, 98, 50, 53,
                    48, 89, 87, 108, 117, 73, 72, 90, 108, 99, 110, 82, 108,
                    101, 67, 66, 119, 98, 51, 78, 112, 100, 71, 108, 118, 98,
                    110, 77, 61
                }));
            }

            if ((description & 0x02) != 0)
            {
                normals[i] = reader.ReadVector3();
            }

            if ((description & 0x04) != 0)
            {
                textureCoordinates[i] = reader.ReadVector2();
            }

            if ((description & 0x10) != 0)
            {
                weights[i] = reader.ReadSingle();
            }

            if ((description & 0x20) != 0)
            {
                colors[i] = reader.ReadVector2();
            }

            if ((description & 0x40) != 0)
            {
                extras[i] = reader.ReadVector3();
            }

            if ((description & 0x80) != 0)
            {
                patchIds[i] = reader.ReadUInt64();
            }
        }

        MeshData data = default;
        data.Origin = origin;
        data.Positions = vertices;
        data.Normals = normals;
        data.Uvs = textureCoordinates;
        data.Weights = weights;
        data.Colors = colors;
        data.Extras = extras;
        data.Flags = patchIds;
        meshData = data;

        return true;
    }

    /// <summary>
    /// Reads strip, polygon and triangle counts, then each group. Strips and polygons are
    /// length-prefixed and delta-encoded: the first value is absolute and each later one adds to
    /// the previous, so 5,1,1,1 decodes to 5,6,7,8. Results append to lists kept from earlier
    /// blocks.
    /// </summary>
    private bool ProcessBoxDescriptorBlock(NativeReader reader,
        bool triangulate)
    {
        int stripCount = (int) reader.ReadUInt32();
        int polygonCount = (int) reader.ReadUInt32();
        int triangleCount = (int) reader.ReadUInt32();

        for (; stripCount > 0; stripCount--)
        {
            int indexCount = (int) reader.ReadUInt32();
            // Each window of three consecutive strip indices becomes one triangle.
            if (triangulate)
            {
                List<int> triangles = new List<int>(Math.Max(0, 3 * indexCount - 2));
                if (indexCount > 2)
                {
                    int first = (int) reader.ReadUInt32();
                    int second = (int) reader.ReadUInt32() + first;
                    for (int j = 2; j < indexCount; j++)
                    {
                        int third = second + (int) reader.ReadUInt32();
                        if (third != first && third != second &&
                            first != second)
                        {
                            // Odd windows swap the first two indices so winding matches the even
                            // ones. Decoded 5,6,7,8 gives (5,6,7) at j=2 and (7,6,8) at j=3. A
                            // window with a repeated index is degenerate and is dropped.
                            if (j % 2 == 0)
                            {
                                triangles.Add(first);
                                triangles.Add(second);
                                triangles.Add(third);
                            }
                            else
                            {
                                triangles.Add(second);
                                triangles.Add(first);
                                triangles.Add(third);
                            }
                        }

                        first = second;
                        second = third;
                    }
                }
                else
                {
                    // Strips of two or fewer indices are read and discarded. An empty list is
                    // still added, so list positions keep matching the primitive table's strip
                    // ranges.
                    for (int j = 0; j < indexCount; j++)
                    {
                        reader.ReadUInt32();
                    }
                }

                if (this.bufferLists.TriangleStrips == null)
                {
                    this.bufferLists.TriangleStrips =
                        new List<List<int>> { triangles };
                }
                else
                {
                    this.bufferLists.TriangleStrips.Add(triangles);
                }
            }
            else
            {
                List<int> strip = new List<int>(indexCount);
                for (int j = 0; j < indexCount; j++)
                {
                    int delta = (int) reader.ReadUInt32();
                    if (j == 0)
                    {
                        strip.Add(delta);
                    }
                    else
                    {
                        strip.Add(strip[j - 1] + delta);
                    }
                }

                if (this.bufferLists.LineStrips == null)
                {
                    this.bufferLists.LineStrips =
                        new List<List<int>>(stripCount) { strip };
                }
                else
                {
                    this.bufferLists.LineStrips.Add(strip);
                }
            }
        }

        // Polygons are delta-decoded the same way regardless of triangulate and appended to
        // Polygons.
        for (; polygonCount > 0; polygonCount--)
        {
            int indexCount = (int) reader.ReadUInt32();
            List<int> polygon = new List<int>(indexCount);
            for (int j = 0; j < indexCount; j++)
            {
                int delta = (int) reader.ReadUInt32();
                if (j == 0)
                {
                    polygon.Add(delta);
                }
                else
                {
                    polygon.Add(polygon[j - 1] + delta);
                }
            }

            if (this.bufferLists.Polygons == null)
            {
                this.bufferLists.Polygons =
                    new List<List<int>>(polygonCount) { polygon };
            }
            else
            {
                this.bufferLists.Polygons.Add(polygon);
            }
        }

        // Triangles are absolute index triples, not delta-encoded, appended flat to Points;
        // capacity grows by three per triangle before reading.
        if (triangleCount > 0)
        {
            int capacity = 3 * triangleCount;
            if (this.bufferLists.Points == null)
            {
                this.bufferLists.Points = new List<int>(capacity);
            }
            else
            {
                this.bufferLists.Points.Capacity =
                    this.bufferLists.Points.Capacity + capacity;
            }

            for (; triangleCount > 0; triangleCount--)
            {
                this.bufferLists.Points.Add((int) reader.ReadUInt32());
                this.bufferLists.Points.Add((int) reader.ReadUInt32());
                this.bufferLists.Points.Add((int) reader.ReadUInt32());
            }
        }

        return true;
    }

    /// <summary>
    /// Reads a mesh id and a list of shapes from a plain Stream, outside the block loop. Each shape
    /// has a tag, a dimension that must be 0 or InvalidOperationException is thrown, and rings: the
    /// first becomes the outer ring and the rest go to GetRings. The last shape tagged
    /// FormatConstants.MaterialTag becomes the material, or null if none is. The mesh is stored in
    /// the shared dictionary, so a later ParseScene on this loader adds it to its scene.
    /// </summary>
    public bool ReadNodes(Stream stream, Handedness handedness)
    {
        if (stream == null)
        {
            throw new ArgumentNullException(nameof(stream));
        }

        ushort meshId = StreamExtensions2.ReadUInt16(stream);
        ushort shapeCount = StreamExtensions2.ReadUInt16(stream);
        Shape material = null;
        for (; shapeCount > 0; shapeCount--)
        {
            Shape shape = new Shape();
            string tag = StreamExtensions2.ReadNullTerminatedString(stream);
            byte dimension = StreamExtensions2.ReadUInt8(stream);
            if (dimension != 0)
            {
                throw new InvalidOperationException(StringDecoder.Decode(new byte[]
                {
                    1, 82, 109, 57, 118, 100, 72, 66, 121, 97, 87, 53, 48, 73,
                    71, 82, 104, 100, 71, 69, 103, 99, 50, 104, 118, 100, 87,
                    120, 107, 73, 71, 74, 108, 73, 71, 108, 117, 73, 68, 74, 69
                }));
            }

            ushort ringCount = StreamExtensions2.ReadUInt16(stream);
            if (ringCount > 0)
            {
                shape.SetOuterRing(StreamExtensions2.ReadShape(stream, dimension));
                ringCount--;
            }

            for (; ringCount > 0; ringCount--)
            {
                shape.GetRings().Add(StreamExtensions2.ReadShape(stream, dimension));
            }

            if (tag == FormatConstants.MaterialTag)
            {
                material = shape;
            }
        }

        Mesh2 mesh;
        if (this.meshBuilderBoxes.ContainsKey(meshId))
        {
            mesh = this.meshBuilderBoxes[meshId];
        }
        else
        {
            mesh = new Mesh2(handedness);
            this.meshBuilderBoxes[meshId] = mesh;
        }

        mesh.SetMaterial(material);
        return true;
    }

    /// <summary>
    /// A byte count limits this block to 255 matrices, each 16 doubles, appended to the scene's
    /// rotation list.
    /// </summary>
    private bool ProcessRotationsBlock(MeshScene scene,
        NativeReader reader)
    {
        for (byte count = reader.ReadByte(); count > 0; count--)
        {
            Matrix4x42 matrix = default;
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    matrix.SetElement(j, i, reader.ReadDouble());
                }
            }

            scene.GetRotations().Add(matrix);
        }

        return true;
    }

    /// <summary>
    /// Reads the texture frames.
    /// </summary>
    private bool ProcessMaterialLibraryBlock(MeshScene scene,
        NativeReader reader)
    {
        // Each frame has a type byte, a FrameKind byte and a UInt32-length payload. Type 4 also
        // carries a bit count, stored as whole bytes rounded up: 10 bits read (10+7)/8 = 2 bytes.
        // Frames are appended, so read order gives the index that a skin's JointId selects.
        for (ushort i = reader.ReadUInt16(); i > 0; i--)
        {
            byte type = reader.ReadByte();
            Frame.FrameKind mode =
                (Frame.FrameKind) reader.ReadByte();

            NativeBuffer subBin = new NativeBuffer(
                (int) reader.ReadUInt32());
            reader.ReadBuffer(subBin);

            NativeBuffer mask = null;
            if (type == 4)
            {
                mask = new NativeBuffer((int) ((reader.ReadUInt32()
                                                + 7) / 8));
                reader.ReadBuffer(mask);
            }

            Frame frame = new Frame(
                (Frame.FrameFlags) type, mode, subBin, mask);
            scene.GetTextures().Add(frame);
        }

        return true;
    }

    /// <summary>
    /// Reads the primitive table.
    /// </summary>
    private bool ProcessMetaPArrayBlock(NativeReader reader,
        ref short lodCount)
    {
        // The count also sets lodCount. Each entry is an id plus four inclusive First/Last pairs:
        // a vertex range, a strip range, a polygon range and a range into the flat Points list.
        short count = (short) reader.ReadUInt16();
        lodCount = count;
        for (; count > 0; count--)
        {
            this.primitiveTable.PrimitiveIds.Add(
                reader.ReadUInt16());

            this.primitiveTable.FirstAccessor.Add(
                (int) reader.ReadUInt32());
            this.primitiveTable.LastAccessor.Add(
                (int) reader.ReadUInt32());

            this.primitiveTable.FirstIndex.Add(
                (int) reader.ReadUInt32());
            this.primitiveTable.LastIndex.Add(
                (int) reader.ReadUInt32());

            this.primitiveTable.FirstPoint.Add(
                (int) reader.ReadUInt32());
            this.primitiveTable.LastPoint.Add(
                (int) reader.ReadUInt32());

            this.primitiveTable.FirstExtra.Add(
                (int) reader.ReadUInt32());
            this.primitiveTable.LastExtra.Add(
                (int) reader.ReadUInt32());
        }

        return true;
    }


    /// <summary>
    /// Reads the skin data of a chunk.
    /// </summary>
    private bool ProcessCanvasAppearance(NativeReader reader)
    {
        // Reads a chunk id, a texture index and a count of Vector2 values; a later block for the
        // same chunk replaces the earlier skin.
        ushort chunkId = reader.ReadUInt16();
        short jointId = (short) reader.ReadUInt16();
        uint jointCount = reader.ReadUInt32();

        Vector2F[] joints = new Vector2F[jointCount];
        int offset = 0;
        while (jointCount > 0)
        {
            joints[offset] = reader.ReadVector2();
            jointCount--;
            offset++;
        }

        SkinData skin =
            new SkinData { JointId = jointId, Joints = joints };
        this.skins[chunkId] = skin;
        return true;
    }

    /// <summary>
    /// Per-vertex arrays from the LOD descriptor; each optional array is null when its flag is
    /// absent, otherwise it holds one element per vertex.
    /// </summary>
    private struct MeshData
    {
        public Vector3F[] Positions { get; set; }

        public Vector3F[] Normals { get; set; }

        public Vector2F[] Uvs { get; set; }

        public float[] Weights { get; set; }

        public Vector2F[] Colors { get; set; }

        public Vector3F[] Extras { get; set; }

        public ulong[] Flags { get; set; }

        public Vector3D Origin { get; set; }
    }

    /// <summary>
    /// Each list stays null until a box descriptor block adds to it. LineStrips receives decoded
    /// strips and TriangleStrips triangulated ones, chosen by the triangulate flag.
    /// </summary>
    private class BufferLists
    {
        public List<List<int>> LineStrips { get; set; }

        public List<List<int>> Polygons { get; set; }

        public List<int> Points { get; set; }

        public List<List<int>> TriangleStrips { get; set; }
    }

    /// <summary>
    /// Parallel lists: index i in every list describes the same primitive, and all of them grow
    /// together in ProcessMetaPArrayBlock.
    /// </summary>
    private class PrimitiveTable
    {
        public PrimitiveTable()
        {
            this.PrimitiveIds = new List<ushort>();
            this.FirstAccessor = new List<int>();
            this.LastAccessor = new List<int>();
            this.FirstIndex = new List<int>();
            this.LastIndex = new List<int>();
            this.FirstPoint = new List<int>();
            this.LastPoint = new List<int>();
            this.FirstExtra = new List<int>();
            this.LastExtra = new List<int>();
        }

        public List<ushort> PrimitiveIds { get; set; }

        public List<int> FirstAccessor { get; set; }

        public List<int> LastAccessor { get; set; }

        public List<int> FirstIndex { get; set; }

        public List<int> LastIndex { get; set; }

        public List<int> FirstPoint { get; set; }

        public List<int> LastPoint { get; set; }

        public List<int> FirstExtra { get; set; }

        public List<int> LastExtra { get; set; }
    }

    /// <summary>
    /// JointId indexes the scene texture list, and Joints are passed to SetHighlights.
    /// </summary>
    private struct SkinData
    {
        public short JointId { get; set; }

        public Vector2F[] Joints { get; set; }
    }
}
