/*
 * Base for chunk writers. WriteChunk turns data into a payload through the given factory, then
 * writes a ushort type, a uint length and the payload bytes.
 */
using System.IO;

internal abstract class ChunkWriter
{
    public abstract void WriteChunkData(BinaryWriter writer);

    internal delegate byte[] ChunkPayloadFactory(object data, ushort version);

    internal static void WriteChunk(BinaryWriter writer, SectionType chunkType, ChunkPayloadFactory dataWriter, object data, ushort version)
    {
        byte[] bytes = dataWriter(data, version);

        // An empty payload writes nothing at all, not even a type and length.
        if (bytes.Length == 0)
        {
            return;
        }

        uint length = (uint)bytes.Length;

        writer.Write((ushort)chunkType);
        writer.Write(length);
        writer.Write(bytes, 0, bytes.Length);
    }
}
