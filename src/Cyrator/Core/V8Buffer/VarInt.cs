/*
 * Reads base-128 varints low group first, seven bits per byte with the high bit marking
 * continuation, and advances the caller's position past the bytes read.
 */
using System;

internal static class VarInt
{
    public static int ReadVarInt(byte[] data, ref int position)
    {
        int result = 0;
        int shift = 0;
        byte b;
        do
        {
            // After five bytes (shift 35) the value cannot fit an int, so reading stops with an
            // exception.
            if (shift >= 35)
            {
                throw new ArgumentException(StringDecoder.Decode(new byte[] { 1, 97, 87, 53, 50, 89, 87, 120, 112, 90, 67, 66, 105, 97, 87, 52, 51, 90, 87, 53, 106, 98, 50, 82, 108, 90, 67, 66, 112, 98, 110, 81, 117, 73, 69, 49, 118, 99, 109, 85, 103, 100, 71, 104, 104, 98, 105, 65, 49, 73, 71, 74, 53, 100, 71, 86, 122 }));
            }
            b = data[position++];
            result |= (b & 0x7F) << shift;
            shift += 7;
        }
        while ((b & 0x80) != 0);
        return result;
    }

    public static byte ReadRawByte(byte[] data, ref int position)
    {
        return data[position++];
    }
}
