/*
 * Chunk writer for an already-serialized payload: the stored bytes become the chunk body
 * unchanged, under the given section type.
 */
using System;
using System.IO;

internal class RawChunk : ChunkWriter
{
    private readonly byte[] data;
    private readonly SectionType chunkType;
    private readonly ushort version;

    public RawChunk(byte[] data, SectionType chunkType, ushort version)
    {
        this.data = data;
        this.chunkType = chunkType;
        this.version = version;
    }

    public override void WriteChunkData(BinaryWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(nameof(writer));
        }

        // Null or empty data writes no chunk. The version reaches the factory, but WriteChunk does
        // not put it in the stream.
        if (data != null && data.Length > 0)
        {
            WriteChunk(writer,
                    this.chunkType,
                    (object obj, ushort version) => (byte[])obj,
                    this.data,
                    this.version);
        }
    }
}
