using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Geospatial.VectorMath;

/// <summary>
/// <para>Holds extension methods for <code>System.IO.Stream</code>.</para>
/// </summary>
internal static class StreamExtensions2
{
    /// <summary>
    /// <para>Copies stream memory to another stream.</para>
    /// </summary>
    /// <param name="input">The stream to read from.</param>
    /// <param name="output">The stream to write to.</param>
    public static void CopyStreamTo(this Stream input, Stream output)
    {
        // One 32 KB buffer is reused for the whole copy. Copying starts at each stream's current
        // position and stops at the first zero-length read, which leaves both streams positioned
        // at the end of the copy.
        var buffer = new byte[32768];
        int read;

        while ((read = input.Read(buffer: buffer, offset: 0, count: buffer.Length)) > 0)
        {
            output.Write(buffer: buffer, offset: 0, count: read);
        }
    }

    /// <summary>
    /// <para>Writes a byte array to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The byte array to read from.</param>
    public static void WriteBytes(this Stream stream, byte[] input)
    {
        stream.Write(buffer: input, offset: 0, count: input.Length);
    }

    /// <summary>
    /// <para>Writes a string to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The string to read from.</param>
    public static void WriteString(this Stream stream, string input)
    {
        // No length prefix is written. The text is UTF-8 followed by FormatConstants.EmptyBuffer,
        // and ReadNullTerminatedString stops at the first zero byte, so text containing U+0000
        // reads back shortened.
        var bytes = Encoding.UTF8.GetBytes(s: input);
        stream.WriteBytes(bytes);
        stream.WriteBytes(FormatConstants.EmptyBuffer);
    }

    /// <summary>
    /// <para>Writes a <code>System.UInt16</code> (ushort) value to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The ushort value to read from.</param>
    public static void WriteUInt16(this Stream stream, ushort input)
    {
        // BitConverter uses the machine's byte order (BitConverter.IsLittleEndian), and the Read
        // methods below use the same, so values round-trip only between machines with the same
        // order.
        var bytes = BitConverter.GetBytes(value: input);
        stream.WriteBytes(bytes);
    }

    /// <summary>
    /// <para>Writes a <code>System.UInt32</code> (uint) value to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The uint value to read from.</param>
    public static void WriteUInt32(this Stream stream, uint input)
    {
        var bytes = BitConverter.GetBytes(value: input);
        stream.WriteBytes(bytes);
    }

    /// <summary>
    /// <para>Writes an <code>System.Int32</code> (int) value to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The int value to read from.</param>
    public static void WriteInt32(this Stream stream, int input)
    {
        var bytes = BitConverter.GetBytes(value: input);
        stream.WriteBytes(bytes);
    }

    /// <summary>
    /// <para>Writes an <code>System.UInt64</code> (ulong) value to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The ulong value to read from.</param>
    public static void WriteUInt64(this Stream stream, ulong input)
    {
        var bytes = BitConverter.GetBytes(value: input);
        stream.WriteBytes(bytes);
    }

    /// <summary>
    /// <para>Writes a <code>System.Single</code> (float) value to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The float value to read from.</param>
    public static void WriteSingle(this Stream stream, float input)
    {
        var bytes = BitConverter.GetBytes(value: input);
        stream.WriteBytes(bytes);
    }

    /// <summary>
    /// <para>Writes an <code>System.Double</code> (double) value to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The double value to read from.</param>
    public static void WriteDouble(this Stream stream, double input)
    {
        var bytes = BitConverter.GetBytes(value: input);
        stream.WriteBytes(bytes);
    }

    /// <summary>
    /// <para>Writes a <code>System.Byte</code> (byte) value to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The byte value to read from.</param>
    public static void WriteUInt8(this Stream stream, byte input)
    {
        stream.WriteByte(value: input);
    }

    /// <summary>
    /// <para>Writes a <code><see cref="Vector2F"/></code> instance to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The <code><see cref="Vector2F"/></code> value to read from.</param>
    public static void WriteVector2F(this Stream stream, Vector2F input)
    {
        // Layout is X then Y at 4 bytes each, 8 bytes in total. ReadShape reads points in this
        // order.
        stream.WriteSingle(input.X);
        stream.WriteSingle(input.Y);
    }

    /// <summary>
    /// <para>Writes a <code><see cref="Vector2D"/></code> instance to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The <code><see cref="Vector2D"/></code> value to read from.</param>
    public static void WriteVector2D(this Stream stream, Vector2D input)
    {
        // 16 bytes: X then Y as 8-byte doubles.
        stream.WriteDouble(input.X);
        stream.WriteDouble(input.Y);
    }

    /// <summary>
    /// <para>Writes a <code><see cref="Vector3F"/></code> instance to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The <code><see cref="Vector3F"/></code> value to read from.</param>
    public static void WriteVector3F(this Stream stream, Vector3F input)
    {
        // 12 bytes: X, Y, Z.
        stream.WriteSingle(input.X);
        stream.WriteSingle(input.Y);
        stream.WriteSingle(input.Z);
    }

    /// <summary>
    /// <para>Writes a <code><see cref="Vector3D"/></code> instance to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The <code><see cref="Vector3D"/></code> value to read from.</param>
    public static void WriteVector3D(this Stream stream, Vector3D input)
    {
        // 24 bytes: X, Y, Z.
        stream.WriteDouble(input.X);
        stream.WriteDouble(input.Y);
        stream.WriteDouble(input.Z);
    }

    /// <summary>
    /// <para>Reads <code>count</code> bytes from a stream into a byte array.</para>
    /// </summary>
    /// <param name="stream">The stream to read from.</param>
    /// <param name="count">The number of bytes to read from the stream.</param>
    /// <param name="buffer">The byte array to read to.</param>
    /// <returns>The number of bytes read.</returns>
    public static int ReadFully(this Stream stream, int count, byte[] buffer)
    {
        // buffer must hold at least count bytes, and data always lands starting at index 0.
        int read = 0, bytesLeft = count, bytesRead;

        while (bytesLeft > 0)
        {
            // Stream.Read may return fewer bytes than asked, so the loop asks for the remainder at
            // the next offset. Example: with count 8, reads of 5 and then 3 fill the buffer.
            bytesRead = stream.Read(buffer: buffer, offset: read, count: bytesLeft);

            // Zero means end of stream. The partial total is returned instead of throwing, and the
            // typed readers turn a short count into EndOfStreamException.
            if (bytesRead <= 0)
            {
                return read;
            }

            bytesLeft -= bytesRead;
            read += bytesRead;
        }

        return read;
    }

    /// <summary>
    /// <para>Reads a <code>System.Byte</code> (byte) value from a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to read from.</param>
    /// <returns>A <code>System.Byte</code> (byte) value.</returns>
    public static byte ReadUInt8(this Stream stream)
    {
        var bytes = new byte[1];
        var bytesRead = stream.ReadFully(1, bytes);

        // This throw makes ReadNullTerminatedString fail, rather than loop forever, on a stream
        // that ends without a zero byte.
        if (bytesRead != bytes.Length)
        {
            throw new EndOfStreamException(string.Format("End of stream reached with {0} bytes left to read", bytesRead));
        }

        return bytes[0];
    }

    /// <summary>
    /// <para>Reads a null-terminated <code>System.String</code> (string) value from a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to read from.</param>
    /// <returns>A <code>System.String</code> (string) value.</returns>
    public static string ReadNullTerminatedString(this Stream stream)
    {
        var text = new List<byte>();
        byte curByte;

        do
        {
            // The zero terminator is added to the list too and dropped by the Count - 1 below.
            // Example: three bytes ending in zero give a list of 3 and decode as 2 bytes.
            curByte = stream.ReadUInt8();
            text.Add(curByte);
        }
        while (curByte != 0);
        return Encoding.UTF8.GetString(bytes: text.ToArray(), index: 0, count: text.Count - 1);
    }

    /// <summary>
    /// <para>Reads a <code>System.UInt16</code> (ushort) value from a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to read from.</param>
    /// <returns>A <code>System.UInt16</code> (ushort) value.</returns>
    public static ushort ReadUInt16(this Stream stream)
    {
        var bytes = new byte[2];
        var bytesRead = stream.ReadFully(2, bytes);

        if (bytesRead != bytes.Length)
        {
            throw new EndOfStreamException(string.Format("End of stream reached with {0} bytes left to read", bytesRead));
        }

        // Uses the same machine byte order as the Write methods.
        return BitConverter.ToUInt16(value: bytes, startIndex: 0);
    }

    /// <summary>
    /// <para>Reads a <code>System.UInt32</code> (uint) value from a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to read from.</param>
    /// <returns>A <code>System.UInt32</code> (uint) value.</returns>
    public static uint ReadUInt32(this Stream stream)
    {
        var bytes = new byte[4];
        var bytesRead = stream.ReadFully(4, bytes);

        if (bytesRead != bytes.Length)
        {
            throw new EndOfStreamException(string.Format("End of stream reached with {0} bytes left to read", bytesRead));
        }

        return BitConverter.ToUInt32(value: bytes, startIndex: 0);
    }

    /// <summary>
    /// <para>Reads a <code>System.UInt64</code> (ulong) value from a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to read from.</param>
    /// <returns>A <code>System.UInt64</code> (ulong) value.</returns>
    public static ulong ReadUInt64(this Stream stream)
    {
        var bytes = new byte[8];
        var bytesRead = stream.ReadFully(8, bytes);

        if (bytesRead != bytes.Length)
        {
            throw new EndOfStreamException(string.Format("End of stream reached with {0} bytes left to read", bytesRead));
        }

        return BitConverter.ToUInt64(value: bytes, startIndex: 0);
    }

    /// <summary>
    /// <para>Reads a <code>System.Double</code> (double) value from a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to read from.</param>
    /// <returns>A <code>System.Double</code> (double) value.</returns>
    public static double ReadDouble(this Stream stream)
    {
        var bytes = new byte[8];
        var bytesRead = stream.ReadFully(8, bytes);

        if (bytesRead != bytes.Length)
        {
            throw new EndOfStreamException(string.Format("End of stream reached with {0} bytes left to read", bytesRead));
        }

        return BitConverter.ToDouble(value: bytes, startIndex: 0);
    }

    /// <summary>
    /// <para>Reads a <code>System.Single</code> (float) value from a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to read from.</param>
    /// <returns>A <code>System.Single</code> (float) value.</returns>
    public static float ReadSingle(this Stream stream)
    {
        var bytes = new byte[4];
        var bytesRead = stream.ReadFully(4, bytes);

        if (bytesRead != bytes.Length)
        {
            throw new EndOfStreamException(string.Format("End of stream reached with {0} bytes left to read", bytesRead));
        }

        return BitConverter.ToSingle(value: bytes, startIndex: 0);
    }

    /// <summary>
    /// <para>Writes a <code><see cref="Ring"/></code> instance to a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="input">The <code><see cref="Ring"/></code> value to read from.</param>
    public static void WriteShape(this Stream stream, Ring input)
    {
        // Record layout is a ushort point count, one ring ID byte, then count × 8-byte points.
        // Example: 3 points take 2 + 1 + 24 = 27 bytes.
        var points = input.GetPoints();

        // Null points are written as count 0, which ReadShape returns as an empty list rather than
        // null.
        if (points == null)
        {
            stream.WriteUInt16((ushort)0);
            stream.WriteUInt8((byte)input.GetRingId());
            return;
        }

        // The header holds the count as a ushort and the ring ID as a byte, so a shape reads back
        // as written only with at most 65535 points and an ID from 0 to 255.
        stream.WriteUInt16((ushort)points.Count);
        stream.WriteUInt8((byte)input.GetRingId());
        foreach (var p in points)
            stream.WriteVector2F(p);
    }

    /// <summary>
    /// <para>Reads a <code><see cref="Ring"/></code> value from a stream.</para>
    /// </summary>
    /// <param name="stream">The stream to read from.</param>
    /// <param name="flags">The flags to use during read.</param>
    /// <returns>A <code><see cref="Ring"/></code> instance.</returns>
    public static Ring ReadShape(this Stream stream, byte flags)
    {
        var positions = new List<Vector2F>();
        var length = stream.ReadUInt16();
        // Stream.ReadByte returns an int, which is passed to SetRingId unchanged.
        var altitudeReference = stream.ReadByte();

        while (length > 0)
        {
            float u = stream.ReadSingle(), v = stream.ReadSingle();

            // Bit 0 of flags marks a third float per point, making each point 12 bytes instead of
            // 8. The float is read to keep the stream in step and then discarded. WriteShape never
            // writes it, so its output must be read with bit 0 clear.
            if ((flags & 1) > 0)
            {
                stream.ReadSingle();
            }

            var pos = new Vector2F(u, v);
            positions.Add(item: pos);
            --length;
        }

        var ring = new Ring();
        ring.SetPoints(positions);
        ring.SetRingId(altitudeReference);
        return ring;
    }
}
