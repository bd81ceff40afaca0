/*
 * Packs sequences of integers, floats, booleans, chars, segment indices and 2D points into a
 * compact binary form, on a stream the writer leaves open. Most sequence methods write a varint
 * count and then one of two forms. If every element is the same, they write a varint of value+1.
 * Otherwise they write 0, followed by the elements delta-encoded, zig-zag-encoded and laid out
 * byte plane by byte plane. The delta and zig-zag helpers change arrays in place, so the sequence
 * methods run them on copies made by ToArray.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

internal sealed class PackedStreamWriter : IDisposable
{
    private BinaryWriter binaryWriter;
    /// <summary>
    /// A one-byte buffer reused by WriteByte, so writing a single byte allocates nothing.
    /// </summary>
    private byte[] singleBytePool = new byte[1];

    public PackedStreamWriter(Stream stream)
    {
        // leaveOpen is true, so Dispose flushes and releases the BinaryWriter but leaves the
        // stream open for the caller.
        this.binaryWriter = new BinaryWriter(stream, new UTF8Encoding(), true);
    }

    public void Dispose()
        => this.binaryWriter.Dispose();

    public void WriteByte(byte value)
    {
        this.singleBytePool[0] = value;
        this.binaryWriter.Write(this.singleBytePool, 0, 1);
    }

    /// <summary>
    /// Unsigned LEB128-style varint: seven bits per byte, least significant group first, with the
    /// high bit set on every byte except the last. For example, 300 writes 0xAC then 0x02. Negative
    /// numbers are cast to uint and take five bytes.
    /// </summary>
    public void WriteVarInt(int number)
    {
        uint data = (uint)number;

        while (data >= 128)
        {
            WriteByte((byte)(data | 128));
            data >>= 7;
        }

        WriteByte((byte)data);
    }

    /// <summary>
    /// Writes a varint width, then the top byte of every value, then the next byte of every value,
    /// down to the lowest. The width is the byte count of the largest value read as unsigned. For a
    /// largest value of 0x1234, the loop shifts six times and leaves width 2. An empty array writes
    /// nothing, and an all-zero array writes only width 0, so the element count must be written
    /// elsewhere.
    /// </summary>
    public void WriteInt64Array(long[] arr)
    {
        if (arr == null)
        {
            throw new ArgumentNullException(nameof(arr));
        }

        if (arr.Length == 0)
        {
            return;
        }

        ulong max = (ulong)arr.Select(x => (ulong)x).Max();
        if (max == 0)
        {
            WriteVarInt(0);
            return;
        }

        int bytes = 8;
        while (max < 0x0100000000000000)
        {
            bytes--;
            max <<= 8;
        }

        WriteVarInt(bytes);

        while (bytes-- > 0)
        {
            int bitShift = 8 * bytes;

            foreach (long value in arr)
            {
                WriteByte((byte)(value >> bitShift));
            }
        }
    }

    /// <summary>
    /// Same byte-plane scheme as WriteInt64Array, with at most four bytes per value.
    /// </summary>
    public void WriteInt32Array(int[] arr)
    {
        if (arr == null)
        {
            throw new ArgumentNullException(nameof(arr));
        }

        if (arr.Length == 0)
        {
            return;
        }

        uint max = (uint)arr.Select(x => (uint)x).Max();
        if (max == 0)
        {
            WriteVarInt(0);
            return;
        }

        int bytes = 4;
        while (max < 0x01000000)
        {
            bytes--;
            max <<= 8;
        }

        WriteVarInt(bytes);

        while (bytes-- > 0)
        {
            int bitShift = 8 * bytes;

            foreach (int value in arr)
            {
                WriteByte((byte)(value >> bitShift));
            }
        }
    }

    /// <summary>
    /// Same scheme with at most two bytes. Each shift is truncated back to ushort, so a largest
    /// value of 0x00FF gives width 1.
    /// </summary>
    public void WriteInt16Array(short[] arr)
    {
        if (arr == null)
        {
            throw new ArgumentNullException(nameof(arr));
        }

        if (arr.Length == 0)
        {
            return;
        }

        ushort max = (ushort)arr.Select(x => (ushort)x).Max();
        if (max == 0)
        {
            WriteVarInt(0);
            return;
        }

        int bytes = 2;
        while (max < 0x00000100)
        {
            bytes--;
            max <<= 8;
        }

        WriteVarInt(bytes);

        while (bytes-- > 0)
        {
            int bitShift = 8 * bytes;

            foreach (short value in arr)
            {
                WriteByte((byte)(value >> bitShift));
            }
        }
    }

    /// <summary>
    /// Bytes need no planes: width 1 followed by the raw bytes, or only width 0 when every byte is
    /// zero.
    /// </summary>
    public void WriteByteArray(byte[] arr)
    {
        if (arr == null)
        {
            throw new ArgumentNullException(nameof(arr));
        }

        if (arr.Length == 0)
        {
            return;
        }

        if (arr.Max() == 0)
        {
            WriteVarInt(0);
            return;
        }

        WriteVarInt(1);

        foreach (byte value in arr)
        {
            WriteByte(value);
        }
    }

    /// <summary>
    /// Replaces each element after the first with its difference from its original predecessor. It
    /// works from the end so that predecessor is still unchanged; for example, [5, 7, 10] becomes
    /// [5, 2, 3].
    /// </summary>
    public void DeltaEncodeInt64(long[] arr)
    {
        if (arr == null)
        {
            throw new ArgumentNullException(nameof(arr));
        }

        for (int i = arr.Length - 1; i > 0; --i)
        {
            arr[i] -= arr[i - 1];
        }
    }

    public void DeltaEncodeInt32(int[] arr)
    {
        if (arr == null)
        {
            throw new ArgumentNullException(nameof(arr));
        }

        for (int i = arr.Length - 1; i > 0; --i)
        {
            arr[i] -= arr[i - 1];
        }
    }

    public void DeltaEncodeInt16(short[] arr)
    {
        if (arr == null)
        {
            throw new ArgumentNullException(nameof(arr));
        }

        for (int i = arr.Length - 1; i > 0; --i)
        {
            arr[i] -= arr[i - 1];
        }
    }

    public void DeltaEncodeBytes(byte[] arr)
    {
        if (arr == null)
        {
            throw new ArgumentNullException(nameof(arr));
        }

        for (int i = arr.Length - 1; i > 0; --i)
        {
            arr[i] -= arr[i - 1];
        }
    }

    /// <summary>
    /// Zig-zag maps signed values to unsigned ones so that small magnitudes stay small: 0 to 0, -1
    /// to 1, 1 to 2, -2 to 3. Deltas near zero therefore pack into few bytes.
    /// </summary>
    public void ZigZagEncodeInt64(long[] arr)
    {
        if (arr == null)
        {
            throw new ArgumentNullException(nameof(arr));
        }

        // Zig-zag encoding (https://developers.google.com/protocol-buffers/docs/encoding#signed-integers)
        for (int i = 0; i < arr.Length; ++i)
        {
            arr[i] = (arr[i] << 1) ^ (arr[i] >> 63);
        }
    }

    public void ZigZagEncodeInt32(int[] arr)
    {
        if (arr == null)
        {
            throw new ArgumentNullException(nameof(arr));
        }

        // Zig-zag encoding (https://developers.google.com/protocol-buffers/docs/encoding#signed-integers)
        for (int i = 0; i < arr.Length; ++i)
        {
            arr[i] = (arr[i] << 1) ^ (arr[i] >> 31);
        }
    }

    public void ZigZagEncodeInt16(short[] arr)
    {
        if (arr == null)
        {
            throw new ArgumentNullException(nameof(arr));
        }

        // Zig-zag encoding (https://developers.google.com/protocol-buffers/docs/encoding#signed-integers)
        for (int i = 0; i < arr.Length; ++i)
        {
            arr[i] = (short)((arr[i] << 1) ^ (arr[i] >> 15));
        }
    }

    /// <summary>
    /// Each byte is read as sbyte for the sign shift, so 0xFF becomes 1 and 0x01 becomes 2.
    /// </summary>
    public void ZigZagEncodeBytes(byte[] arr)
    {
        if (arr == null)
        {
            throw new ArgumentNullException(nameof(arr));
        }

        // Zig-zag encoding (https://developers.google.com/protocol-buffers/docs/encoding#signed-integers)
        for (int i = 0; i < arr.Length; ++i)
        {
            arr[i] = (byte)((arr[i] << 1) ^ ((sbyte)arr[i] >> 7));
        }
    }

    /// <summary>
    /// Returns true for an empty array; otherwise returns true only when every element equals the
    /// first.
    /// </summary>
    private static bool IsOnlyValue<T>(T[] arr)
        where T : IEquatable<T>
    {
        if (arr == null)
        {
            throw new ArgumentNullException(nameof(arr));
        }

        if (arr.Length == 0)
        {
            return true;
        }

        T value = arr[0];

        for (int i = 1; i < arr.Length; ++i)
        {
            if (!arr[i].Equals(value))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Writes the count and stops on empty input. A uniform sequence is written as one varint of
    /// value+1 (all 4s write 5), but only when that fits an int and is not 0, because 0 marks the
    /// full encoding. The input is enumerated by Count, Any and ToArray, so a lazy source must
    /// yield the same items each time.
    /// </summary>
    public void WriteInt64Sequence(IEnumerable<long> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        WriteVarInt(list.Count());
        if (!list.Any())
        {
            return;
        }

        long[] arr = list.ToArray();

        long IsOnly = arr[0] + 1;
        if (IsOnlyValue(arr) && IsOnly != 0 && IsOnly >= -2147483648 && IsOnly <= 2147483647)
        {
            WriteVarInt((int)IsOnly);
            return;
        }

        WriteVarInt(0);

        DeltaEncodeInt64(arr);
        ZigZagEncodeInt64(arr);
        WriteInt64Array(arr);
    }

    /// <summary>
    /// Same layout for ints. A uniform run of -1 gives marker 0, so it takes the full encoding
    /// path.
    /// </summary>
    public void WriteInt32Sequence(IEnumerable<int> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        WriteVarInt(list.Count());
        if (!list.Any())
        {
            return;
        }

        int[] arr = list.ToArray();

        int IsOnly = arr[0] + 1;
        if (IsOnlyValue(arr) && IsOnly != 0)
        {
            WriteVarInt(IsOnly);
            return;
        }

        WriteVarInt(0);

        DeltaEncodeInt32(arr);
        ZigZagEncodeInt32(arr);
        WriteInt32Array(arr);
    }

    public void WriteInt16Sequence(IEnumerable<short> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        WriteVarInt(list.Count());
        if (!list.Any())
        {
            return;
        }

        short[] arr = list.ToArray();

        int IsOnly = arr[0] + 1;
        if (IsOnlyValue(arr) && IsOnly != 0)
        {
            WriteVarInt(IsOnly);
            return;
        }

        WriteVarInt(0);

        DeltaEncodeInt16(arr);
        ZigZagEncodeInt16(arr);
        WriteInt16Array(arr);
    }

    public void WriteByteSequence(IEnumerable<byte> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        WriteVarInt(list.Count());
        if (!list.Any())
        {
            return;
        }

        byte[] arr = list.ToArray();

        // A byte plus one is at least 1, so every uniform byte run uses the marker form.
        int IsOnly = arr[0] + 1;
        if (IsOnlyValue(arr) && IsOnly != 0)
        {
            WriteVarInt(IsOnly);
            return;
        }

        WriteVarInt(0);

        DeltaEncodeBytes(arr);
        ZigZagEncodeBytes(arr);
        WriteByteArray(arr);
    }

    public void WriteSingleSequence(IEnumerable<float> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        // One holder object is reused across the lazy Select. Each float sets FloatValue, and the
        // IntValue read back is written as an int sequence.
        FloatIntUnion cp = new FloatIntUnion();
        WriteInt32Sequence(list.Select(val => { cp.FloatValue = val; return cp.IntValue; }));
    }

    public void WriteBooleanSequence(IEnumerable<bool> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        // True maps to 1 and false to 0, so an all-true list writes marker 2 and an all-false list
        // writes marker 1.
        WriteByteSequence(list.Select(x => x ? (byte)1 : (byte)0));
    }

    public void WriteCharSequence(IEnumerable<char> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        WriteInt16Sequence(list.Select(x => (short)x));
    }

    public void WriteVectorIndexSequence(IEnumerable<Segment> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        WriteInt32Sequence(list.Select(segment => segment.Count()));
    }

    /// <summary>
    /// Variable-length mode writes only each segment's Count(). Otherwise two sequences follow: all
    /// Offset() values, then all Count() values.
    /// </summary>
    public void WriteIndexSequence(IEnumerable<Segment> list, bool variableLength)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        if (variableLength)
        {
            WriteVectorIndexSequence(list);
        }
        else
        {
            WriteInt32Sequence(list.Select(segment => segment.Offset()));
            WriteInt32Sequence(list.Select(segment => segment.Count()));
        }
    }

    /// <summary>
    /// Writes each point as its difference from the previous point, starting from (0, 0), zig-zag
    /// encoded on 16 bits and merged by GridCell.Interleave into one int. For example, points (3,
    /// 1) then (2, 4) give deltas (3, 1) and (-1, 3), which zig-zag to (6, 2) and (1, 6). The count
    /// is written first because WriteInt32Array writes none.
    /// </summary>
    public void WriteVectorDeltaSequence(IEnumerable<GridCell> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        int[] zScoreEncoded = new int[list.Count()];

        int i = 0;
        int prevX = 0, prevY = 0;
        foreach (GridCell pair in list)
        {
            int x = pair.X - prevX;
            int y = pair.Y - prevY;

            // Zig-zag encoding (https://developers.google.com/protocol-buffers/docs/encoding#signed-integers)
            prevX = pair.X; prevY = pair.Y;
            // (short)x >> 16 is 0 for a non-negative 16-bit delta and -1 for a negative one. The
            // result is later cut to ushort, so deltas outside the short range lose their high
            // bits.
            x = (x << 1) ^ (short)x >> 16;
            y = (y << 1) ^ (short)y >> 16;

            zScoreEncoded[i++] = (int)GridCell.Interleave((ushort)x, (ushort)y);
        }

        WriteVarInt(zScoreEncoded.Length);
        WriteInt32Array(zScoreEncoded);
    }

    /// <summary>
    /// Same scheme for points with 32-bit deltas, merged by MortonPoint.Interleave into a long and
    /// written in byte planes of up to eight bytes.
    /// </summary>
    public void WriteNanoDeltaSequence(IEnumerable<MortonPoint> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        long[] zScoreEncoded = new long[list.Count()];

        int i = 0;
        long prevX = 0, prevY = 0;
        foreach (MortonPoint pair in list)
        {
            long x = pair.X - prevX;
            long y = pair.Y - prevY;

            // Zig-zag encoding (https://developers.google.com/protocol-buffers/docs/encoding#signed-integers)
            prevX = pair.X; prevY = pair.Y;
            // (int)x >> 31 yields 0 or -1 from the sign of the low 32 bits and is widened to long
            // for the XOR. The uint cast below keeps only the low 32 bits.
            x = (x << 1) ^ (int)x >> 31;
            y = (y << 1) ^ (int)y >> 31;

            zScoreEncoded[i++] = (long)MortonPoint.Interleave((uint)x, (uint)y);
        }

        WriteVarInt(zScoreEncoded.Length);
        WriteInt64Array(zScoreEncoded);
    }

    /// <summary>
    /// Runs the callback against a temporary writer over a memory stream. It then writes the byte
    /// length as a varint followed by the bytes, so the nested block is length-prefixed.
    /// </summary>
    public void WriteNested(Action<PackedStreamWriter> writer)
    {
        using (var stream = new MemoryStream())
        using (var tempWriter = new PackedStreamWriter(stream))
        {
            writer(tempWriter);

            // Because tempWriter isn't being disposed before we want to grab the array.
            tempWriter.binaryWriter.Flush();
            byte[] data = stream.ToArray();

            WriteVarInt(data.Length);
            this.binaryWriter.Write(data, 0, data.Length);
        }
    }
}
