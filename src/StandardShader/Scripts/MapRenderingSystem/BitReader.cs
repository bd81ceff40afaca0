using System.IO;

/// <summary>
/// Represents an object that can read arbitrary length bit arrays from memory.
/// </summary>
internal unsafe class BitReader
{
    /// <summary>
    /// This buffer holds the bytes being read.
    /// </summary>
    private byte bitBuffer;

    /// <remarks>
    /// This is used as a left shifter for buffered
    /// bytes and as a storage variable for incoming bytes while reading.
    /// </remarks>
    private uint bits;

    /// <summary>
    /// Number of unprocessed bits remaining in the buffer variable.
    /// </summary>
    private uint bitsProcessed;

    /// <summary>
    /// Position in array of the next byte to be processed.
    /// </summary>
    private uint position;

    /// <summary>
    /// This is the array of bytes to read.
    /// </summary>
    /// <remarks>
    /// We store a constant pointer to an input unmanaged heap buffer directly because
    /// resolving logical indexes and checking bounds while accessing a managed array has
    /// been shown to significantly slow the performance of reading the bits from the array.
    /// </remarks>
    private readonly byte* address;

    /// <summary>
    /// This value indicates the original data size.
    /// </summary>
    private readonly int dataSize;

    /// <summary>
    /// Initializes a new instance of the <see cref="BitReader"/> class.
    /// </summary>
    /// <param name="data">The array.</param>
    /// <param name="dataSize">The data size.</param>
    /// <param name="offset">The data stream offset.</param>
    internal BitReader(byte* data, int dataSize, uint offset)
    {
        // The pointer is stored, not the data, so the buffer must stay pinned and alive while this
        // reader is used.
        address = data;
        this.dataSize = dataSize;
        position = offset;
    }

    /// <summary>
    /// Reads the specified number of bits from the array.
    /// </summary>
    /// <param name="count">The number of bits to read.</param>
    /// <returns>The read bits.</returns>
    internal uint ReadBits(uint count)
    {
        var readBits = 0u;

        // Bits are taken most significant first. For example, with 0xB4 buffered and 8 bits left,
        // ReadBits(3) returns 5 (binary 101), leaving 0xA0 with 5 bits. ReadBits keeps pending
        // bits in bitBuffer while ReadBitsBuffered uses bits, but both share bitsProcessed and
        // position.
        while (bitsProcessed < count)
        {
            readBits <<= (ushort)bitsProcessed;
            readBits |= (uint)(bitBuffer >> (ushort)(8 - bitsProcessed));

            count -= bitsProcessed;

            // Get the next byte into the buffer.
            bitBuffer = ReadByte();
            bitsProcessed = 8;
        }

        // Add any bits to the output we still have in the buffer.
        readBits <<= (ushort)count;
        readBits |= (uint)(bitBuffer >> (ushort)(8 - count));

        // Remove the bits we have added from the buffer.
        bitBuffer <<= (ushort)count;
        bitsProcessed -= (ushort)count;

        return readBits;
    }

    /// <summary>
    /// Resets this instance.
    /// </summary>
    internal void Reset()
    {
        // Reset drops buffered bits but keeps position, so the next read starts at the next unread
        // byte.
        bits = 0;
        bitBuffer = 0;
        bitsProcessed = 0;
    }

    /// <summary>
    /// Reads the byte.
    /// </summary>
    /// <returns>The byte.</returns>
    internal byte ReadByte()
    {
        // Reading past dataSize throws EndOfStreamException, which is an IOException.
        if (position >= dataSize)
        {
            throw new EndOfStreamException();
        }

        return address[position++];
    }

    /// <summary>
    /// Reads up to sixteen bits through the buffer.
    /// </summary>
    /// <param name="count">The count.</param>
    /// <returns>The short.</returns>
    internal ushort ReadBitsBuffered(uint count)
    {
        // If we don't have enough bits in the buffer then get the next byte.
        while (bitsProcessed < count)
        {
            // The unread low bits are masked, shifted up a byte, and the new byte is appended
            // below them.
            bits = ((bits & (ushort)BitMasks.kqt[bitsProcessed]) << 8) + ReadByte();
            bitsProcessed += 8;
        }

        bitsProcessed -= count;

        // This returns the oldest count unread bits as the low bits of the result.
        return (ushort)((bits >> (byte)bitsProcessed) & (ushort)BitMasks.kqt[count]);
    }

    /// <summary>
    /// Reads a signed encoded number.
    /// </summary>
    /// <param name="count">The count.</param>
    /// <returns>The number.</returns>
    internal int ReadSignedBits(uint count)
    {
        // The low bit of the peeked value selects the sign. With count 2, 100 gives 2, 101 gives
        // -2, and 000 or 001 give 0.
        int number = PeekBits(count + 1);
        number = ((number >> 1) ^ -(number & 1)) + (number & 1);

        // Zero consumes only count bits, while any other value consumes count + 1.
        uint bitsToRead = count + ((number == 0) ? 0u : 1u);
        ReadBitsBuffered(bitsToRead);
        return number;
    }

    /// <summary>
    /// Reads up to sixteen bits without advancing the reader.
    /// </summary>
    /// <param name="count">The count.</param>
    /// <returns>The number.</returns>
    internal unsafe ushort PeekBits(uint count)
    {
        // Local copies leave the reader's state unchanged.
        var position = this.position;
        var savedBits = bits;

        int processed;

        // If we don't have enough bits in the buffer then get the next byte.
        for (processed = (int)bitsProcessed; processed < count && position < dataSize; processed += 8)
        {
            savedBits = ((savedBits & (ushort)BitMasks.kqt[processed]) << 8) + address[position++];
        }

        // Process what we do have.
        if (processed < count)
        {
            // Ran out of bits to process.
            return (ushort)((savedBits << (byte)(count - processed)) & (ushort)BitMasks.kqt[count]);
        }

        return (ushort)((savedBits >> (byte)(processed - count)) & (ushort)BitMasks.kqt[count]);
    }

    /// <summary>
    /// Reads up to thirty-two bits.
    /// </summary>
    /// <param name="count">The count.</param>
    /// <returns>The number.</returns>
    internal uint ReadLargeBits(uint count)
    {
        var number = 0u;

        // Counts above 16 are read in two parts, high bits first. For count 20, 16 bits are read
        // and shifted left by 4, then 4 more are read.
        if (count > 16)
        {
            number = ReadBitsBuffered(16);
            count -= 16;
            number <<= (byte)count;
        }

        number |= ReadBitsBuffered(count);
        return number;
    }

    /// <summary>
    /// Reads a single bit.
    /// </summary>
    /// <returns>True if the bit is set.</returns>
    internal bool ReadBit()
    {
        return ReadBitsBuffered(1) == 1;
    }
}
