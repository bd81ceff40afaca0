using System;
using System.Text;

// Decodes the string literals the code keeps encoded: byte 0 is the format tag (1), the rest is Base64 of UTF-8 text.
internal static class StringDecoder
{
    public static string Decode(byte[] data)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.ASCII.GetString(data, 1, data.Length - 1)));
    }
}
