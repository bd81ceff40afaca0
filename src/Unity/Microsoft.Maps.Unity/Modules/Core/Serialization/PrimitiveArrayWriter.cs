/*
 * Serializes primitive sequences to a caller's stream in a compact binary layout. Each
 * Write...Sequence call writes an element count, then either a nonzero marker meaning every
 * element equals marker minus one, or 0 followed by the values delta-encoded, zig-zag encoded and
 * packed into byte planes. Float, bool, char and segment data are first mapped to integer
 * sequences. Grid positions get per-axis delta and zig-zag encoding before interleaving.
 * WriteNested emits a length-prefixed block built by a second writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Writes compact encodings of primitive sequences: delta, zig-zag and byte-plane packing.
/// </summary>
internal sealed class PrimitiveArrayWriter : IDisposable
{
    private readonly BinaryWriter writer;
    /// <summary>
    /// Reused one-byte buffer shared by every WriteByte call.
    /// </summary>
    private readonly byte[] singleByte = new byte[1];

    public PrimitiveArrayWriter(Stream stream)
    {
        // leaveOpen is true, so disposing this writer flushes it but leaves the stream open for
        // its owner.
        writer = new BinaryWriter(stream, new UTF8Encoding(), true);
    }

    public void Dispose()
    {
        writer.Dispose();
    }

    public void WriteByte(byte value)
    {
        singleByte[0] = value;
        writer.Write(singleByte, 0, 1);
    }

    /// <summary>
    /// Writes unsigned 7-bit groups, lowest first, with the high bit set on every byte but the
    /// last; 300 (0x12C) becomes 0xAC 0x02, and a negative int is taken as its uint bits and needs
    /// five bytes.
    /// </summary>
    public void WriteVarInt(int value)
    {
        uint remaining = (uint)value;
        while (remaining >= 0x80u)
        {
            WriteByte((byte)(remaining | 0x80u));
            remaining >>= 7;
        }
        WriteByte((byte)remaining);
    }

    /// <summary>
    /// Writes how many low bytes the largest element (as unsigned) needs, then one plane per byte
    /// position, most significant first, holding that byte of every element. Empty input writes
    /// nothing and all-zero input writes only 0, so the element count must be written elsewhere.
    /// </summary>
    public void WriteInt64Array(long[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        if (arr.Length == 0)
            return;

        ulong max = arr.Select(value => (ulong)value).Max();
        if (max == 0ul)
        {
            WriteVarInt(0);
            return;
        }

        int byteCount = 8;
        // Shifts max left until its top byte is nonzero, one byte fewer each time; for {1, 0x1234}
        // it stops at byteCount 2, and the planes are 0x00 0x12 then 0x01 0x34.
        while (max < 0x100000000000000ul)
        {
            max <<= 8;
            byteCount--;
        }
        WriteVarInt(byteCount);

        while (byteCount-- > 0)
        {
            int shift = 8 * byteCount;
            foreach (long value in arr)
            {
                WriteByte((byte)(value >> shift));
            }
        }
    }

    public void WriteInt32Array(int[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        if (arr.Length == 0)
            return;

        uint max = arr.Select(value => (uint)value).Max();
        if (max == 0u)
        {
            WriteVarInt(0);
            return;
        }

        int byteCount = 4;
        while (max < 0x1000000u)
        {
            max <<= 8;
            byteCount--;
        }
        WriteVarInt(byteCount);

        while (byteCount-- > 0)
        {
            int shift = 8 * byteCount;
            foreach (int value in arr)
            {
                WriteByte((byte)(value >> shift));
            }
        }
    }

    public void WriteInt16Array(short[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        if (arr.Length == 0)
            return;

        ushort max = arr.Select(value => (ushort)value).Max();
        if (max == 0)
        {
            WriteVarInt(0);
            return;
        }

        int byteCount = 2;
        while (max < 0x100)
        {
            max <<= 8;
            byteCount--;
        }
        WriteVarInt(byteCount);

        while (byteCount-- > 0)
        {
            int shift = 8 * byteCount;
            foreach (short value in arr)
            {
                WriteByte((byte)(value >> shift));
            }
        }
    }

    /// <summary>
    /// Bytes have a single plane, so the header is 0 for all zeros and otherwise 1, followed by the
    /// raw bytes.
    /// </summary>
    public void WriteByteArray(byte[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        if (arr.Length == 0)
            return;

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

    public void DeltaEncodeInt64(long[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        // Works in place in the caller's array, walking backwards so each subtraction sees the
        // original previous value: [5, 7, 4] becomes [5, 2, -3]. Differences outside the type's
        // range wrap.
        for (int i = arr.Length - 1; i > 0; i--)
        {
            arr[i] -= arr[i - 1];
        }
    }

    public void DeltaEncodeInt32(int[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        for (int i = arr.Length - 1; i > 0; i--)
        {
            arr[i] -= arr[i - 1];
        }
    }

    public void DeltaEncodeInt16(short[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        for (int i = arr.Length - 1; i > 0; i--)
        {
            arr[i] -= arr[i - 1];
        }
    }

    public void DeltaEncodeByte(byte[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        for (int i = arr.Length - 1; i > 0; i--)
        {
            arr[i] -= arr[i - 1];
        }
    }

    /// <summary>
    /// Maps signed values in place so that small magnitudes stay small: 0, -1, 1, -2 become 0, 1,
    /// 2, 3; the arithmetic shift gives 0 or all ones from the sign bit.
    /// </summary>
    public void ZigZagEncodeInt64(long[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i] = (arr[i] << 1) ^ (arr[i] >> 63);
        }
    }

    public void ZigZagEncodeInt32(int[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i] = (arr[i] << 1) ^ (arr[i] >> 31);
        }
    }

    public void ZigZagEncodeInt16(short[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i] = (short)((arr[i] << 1) ^ (arr[i] >> 15));
        }
    }

    public void ZigZagEncodeByte(byte[] arr)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        for (int i = 0; i < arr.Length; i++)
        {
            // Reads the byte as sbyte to get its sign, so 0xFF becomes 0x01 and 0x01 becomes 0x02.
            arr[i] = (byte)((arr[i] << 1) ^ ((sbyte)arr[i] >> 7));
        }
    }

    private static bool AllEqual<T>(T[] arr) where T : IEquatable<T>
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        if (arr.Length == 0)
            return true;

        T first = arr[0];
        for (int i = 1; i < arr.Length; i++)
        {
            if (!arr[i].Equals(first))
                return false;
        }
        return true;
    }

    /// <summary>
    /// The list is enumerated several times (Count, Any, ToArray), so it has to yield the same
    /// items each time.
    /// </summary>
    public void WriteInt64Sequence(IEnumerable<long> list)
    {
        if (list == null)
            throw new ArgumentNullException(nameof(list));

        WriteVarInt(list.Count());
        if (!list.Any())
            return;

        long[] values = list.ToArray();
        // Adding one keeps 0 free as the packed-data marker; an all-equal run whose first value is
        // -1, or whose marker would not fit the int that WriteVarInt takes, goes down the packed
        // path.
        long repeated = values[0] + 1L;
        if (AllEqual(values) && repeated != 0L && repeated >= int.MinValue && repeated <= int.MaxValue)
        {
            WriteVarInt((int)repeated);
            return;
        }

        WriteVarInt(0);
        DeltaEncodeInt64(values);
        ZigZagEncodeInt64(values);
        WriteInt64Array(values);
    }

    public void WriteInt32Sequence(IEnumerable<int> list)
    {
        if (list == null)
            throw new ArgumentNullException(nameof(list));

        WriteVarInt(list.Count());
        if (!list.Any())
            return;

        int[] values = list.ToArray();
        int repeated = values[0] + 1;
        // [3, 3, 3] writes 3 then 4; [10, 12, 11] writes 3 and 0, then the deltas [10, 2, -1],
        // zig-zagged to [20, 4, 1] and packed as one plane.
        if (AllEqual(values) && repeated != 0)
        {
            WriteVarInt(repeated);
            return;
        }

        WriteVarInt(0);
        DeltaEncodeInt32(values);
        ZigZagEncodeInt32(values);
        WriteInt32Array(values);
    }

    public void WriteInt16Sequence(IEnumerable<short> list)
    {
        if (list == null)
            throw new ArgumentNullException(nameof(list));

        WriteVarInt(list.Count());
        if (!list.Any())
            return;

        short[] values = list.ToArray();
        int repeated = values[0] + 1;
        if (AllEqual(values) && repeated != 0)
        {
            WriteVarInt(repeated);
            return;
        }

        WriteVarInt(0);
        DeltaEncodeInt16(values);
        ZigZagEncodeInt16(values);
        WriteInt16Array(values);
    }

    public void WriteByteSequence(IEnumerable<byte> list)
    {
        if (list == null)
            throw new ArgumentNullException(nameof(list));

        WriteVarInt(list.Count());
        if (!list.Any())
            return;

        byte[] values = list.ToArray();
        // For bytes the marker runs from 1 to 256 and is never 0, so every all-equal run uses it.
        int repeated = values[0] + 1;
        if (AllEqual(values) && repeated != 0)
        {
            WriteVarInt(repeated);
            return;
        }

        WriteVarInt(0);
        DeltaEncodeByte(values);
        ZigZagEncodeByte(values);
        WriteByteArray(values);
    }

    public void WriteSingleSequence(IEnumerable<float> list)
    {
        if (list == null)
            throw new ArgumentNullException(nameof(list));

        // One cell is reused for every element; each float is written as the IntValue read after
        // setting FloatValue, and the Int32 sequence rules then apply.
        var cell = default(FloatIntUnion);
        WriteInt32Sequence(list.Select(value =>
        {
            cell.FloatValue = value;
            return cell.IntValue;
        }));
    }

    public void WriteBooleanSequence(IEnumerable<bool> list)
    {
        if (list == null)
            throw new ArgumentNullException(nameof(list));

        WriteByteSequence(list.Select(value => value ? (byte)1 : (byte)0));
    }

    public void WriteCharSequence(IEnumerable<char> list)
    {
        if (list == null)
            throw new ArgumentNullException(nameof(list));

        // UTF-16 code units above 0x7FFF become negative shorts before delta encoding.
        WriteInt16Sequence(list.Select(value => (short)value));
    }

    public void WriteIndexSequence(IEnumerable<Segment> list)
    {
        if (list == null)
            throw new ArgumentNullException(nameof(list));

        WriteInt32Sequence(list.Select(segment => segment.Count()));
    }

    /// <summary>
    /// With countsOnly the output equals WriteIndexSequence; otherwise it is two complete Int32
    /// sequences, all offsets and then all counts, each with its own count header.
    /// </summary>
    public void WriteIndexSequenceWithMode(IEnumerable<Segment> list, bool countsOnly)
    {
        if (list == null)
            throw new ArgumentNullException(nameof(list));

        if (countsOnly)
        {
            WriteIndexSequence(list);
            return;
        }

        WriteInt32Sequence(list.Select(segment => segment.Offset()));
        WriteInt32Sequence(list.Select(segment => segment.Count()));
    }

    /// <summary>
    /// Writes the count, then a packed Int32 array; each value interleaves the zig-zag encoded X
    /// and Y deltas from the previous cell, starting from (0, 0). There is no all-equal marker
    /// here.
    /// </summary>
    public void WriteGridPositionSequence(IEnumerable<GridCell> list)
    {
        if (list == null)
            throw new ArgumentNullException(nameof(list));

        int[] encoded = new int[list.Count()];
        int index = 0;
        int previousX = 0;
        int previousY = 0;
        foreach (GridCell cell in list)
        {
            int deltaX = cell.X - previousX;
            int deltaY = cell.Y - previousY;
            previousX = cell.X;
            previousY = cell.Y;
            // The sign comes from the delta's low 16 bits, matching the ushort cast below; cells
            // (3, 5) then (2, 5) give deltas (3, 5) and (-1, 0), encoded as (6, 10) and (1, 0).
            deltaX = (deltaX << 1) ^ ((short)deltaX >> 16);
            deltaY = (deltaY << 1) ^ ((short)deltaY >> 16);
            encoded[index++] = (int)GridCell.Interleave((ushort)deltaX, (ushort)deltaY);
        }

        WriteVarInt(encoded.Length);
        WriteInt32Array(encoded);
    }

    public void WriteLongGridPositionSequence(IEnumerable<MortonPoint> list)
    {
        if (list == null)
            throw new ArgumentNullException(nameof(list));

        long[] encoded = new long[list.Count()];
        int index = 0;
        long previousX = 0L;
        long previousY = 0L;
        foreach (MortonPoint point in list)
        {
            long deltaX = point.X - previousX;
            long deltaY = point.Y - previousY;
            previousX = point.X;
            previousY = point.Y;
            // The same scheme with 32-bit deltas: the sign comes from the low 32 bits, and each
            // delta is cast to uint before interleaving.
            deltaX = (deltaX << 1) ^ ((int)deltaX >> 31);
            deltaY = (deltaY << 1) ^ ((int)deltaY >> 31);
            encoded[index++] = (long)MortonPoint.Interleave((uint)deltaX, (uint)deltaY);
        }

        WriteVarInt(encoded.Length);
        WriteInt64Array(encoded);
    }

    /// <summary>
    /// Runs the callback against a writer on a private memory buffer, then writes the buffer's
    /// length as a varint followed by its bytes.
    /// </summary>
    public void WriteNested(Action<PrimitiveArrayWriter> write)
    {
        using (var buffer = new MemoryStream())
        using (var nested = new PrimitiveArrayWriter(buffer))
        {
            write(nested);
            // Flushing moves bytes still held by the nested BinaryWriter into the buffer before
            // ToArray copies it.
            nested.writer.Flush();
            byte[] bytes = buffer.ToArray();
            WriteVarInt(bytes.Length);
            writer.Write(bytes, 0, bytes.Length);
        }
    }
}
