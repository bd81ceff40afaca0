using System;

internal static class VarInt
{
    public static int ReadVarInt(byte[] data, ref int position)
    {
        int num = 0;
        int num2 = 0;
        byte b;
        do
        {
            if (num2 >= 35)
            {
                throw new ArgumentException(StringDecoder.Decode(new byte[] { 1, 97, 87, 53, 50, 89, 87, 120, 112, 90, 67, 66, 105, 97, 87, 52, 51, 90, 87, 53, 106, 98, 50, 82, 108, 90, 67, 66, 112, 98, 110, 81, 117, 73, 69, 49, 118, 99, 109, 85, 103, 100, 71, 104, 104, 98, 105, 65, 49, 73, 71, 74, 53, 100, 71, 86, 122 }));
            }
            b = data[position++];
            num |= (b & 0x7F) << num2;
            num2 += 7;
        }
        while ((b & 0x80) != 0);
        return num;
    }

    public static byte ReadRawByte(byte[] data, ref int position)
    {
        return data[position++];
    }
}
