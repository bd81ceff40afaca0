using System;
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
}
