/*
 * Copies up to count bytes between streams in 1024-byte chunks, stopping when the source ends.
 */
using System;
using System.IO;

internal static class StreamExtensions
{
    internal static void CopyStreamLimited(this Stream source, Stream destination, long count = long.MaxValue)
    {
        byte[] readBuffer = new byte[1024];

        int nBytesRead;

        long nIterations = count;

        // Once the remaining count reaches zero, zero bytes are requested, which ends the loop.
        while ((nBytesRead = source.Read(readBuffer, 0, (int)Math.Min(nIterations, readBuffer.Length))) != 0) {
            destination.Write(readBuffer, 0, nBytesRead);
            nIterations -= nBytesRead;
        }
    }
}
