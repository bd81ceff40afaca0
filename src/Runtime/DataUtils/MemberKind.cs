// Tag byte of a ChunkResponse part (written by WritePayload's callers, read back by ChunkResponse.ReadFrom).
internal enum MemberKind : byte
{
    FullChunkData = 0,
    ChunkDelta = 1,
    ChunkRange = 2,
    ChunkCount = 3,
}
