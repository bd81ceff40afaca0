/*
 * Assembles a chunked binary stream from a fixed head chunk, then the data of each supplied chunk
 * writer in enumeration order, then a closing end-of-file chunk. BuildChunks does this in memory
 * and returns the bytes, while WriteChunks targets a writer the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal class ChunkStreamWriter
{
    public byte[] BuildChunks(IEnumerable<ChunkWriter> chunkWriters)
    {
        if (chunkWriters == null)
        {
            throw new ArgumentNullException(nameof(chunkWriters));
        }

        using (var stream = new MemoryStream())
        using (var tempBinaryWriter = new BinaryWriter(stream))
        {
            WriteChunks(tempBinaryWriter, chunkWriters);

            tempBinaryWriter.Flush();
            return stream.ToArray();
        }
    }

    public void WriteChunks(BinaryWriter writer, IEnumerable<ChunkWriter> chunkWriters)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(nameof(writer));
        }

        if (chunkWriters == null)
        {
            throw new ArgumentNullException(nameof(chunkWriters));
        }

        WriteHeadChunk(writer);

        foreach (var chunkWriter in chunkWriters)
        {
            chunkWriter.WriteChunkData(writer);
        }

        WriteEndOfFileChunk(writer);
    }

    /// <summary>
    /// The 8-byte signature, the ushort 12 and the version bytes 1 and 0 add up to exactly the 12
    /// header bytes.
    /// </summary>
    private static void WriteHeadChunk(BinaryWriter binaryWriter)
    {
        binaryWriter.Write(ChunkFormatConstants.Signature);
        binaryWriter.Write((ushort)12);
        binaryWriter.Write(new byte[] { 0x01, 0x00 });
    }

    /// <summary>
    /// The end marker uses the same type-then-length layout as ChunkWriter.WriteChunk: type 0xFFFF,
    /// a zero uint length and no payload.
    /// </summary>
    private static void WriteEndOfFileChunk(BinaryWriter binaryWriter)
    {
        binaryWriter.Write((ushort)0xFFFF);
        binaryWriter.Write((uint)0u);
    }
}
