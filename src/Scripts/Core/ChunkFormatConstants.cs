/*
 * Format constants: version bytes 1.0, a 12-byte header length, and a 64-bit signature read from
 * the first eight bytes of a decoded ASCII string.
 */
using System;

internal class ChunkFormatConstants
{
    public const byte VersionMajor = 0x01;
    public const byte VersionMinor = 0x00;

    public const ushort HeaderLength = 12;

    public static readonly long Signature = BitConverter.ToInt64(System.Text.Encoding.ASCII.GetBytes(StringDecoder.Decode(new byte[] { 0x01, 0x5A, 0x32, 0x56, 0x76, 0x62, 0x57, 0x39, 0x6B, 0x5A, 0x57, 0x77, 0x3D })), 0);
}
