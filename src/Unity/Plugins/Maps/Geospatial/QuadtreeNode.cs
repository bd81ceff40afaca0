/*
 * Walks a compact, byte-encoded quadtree node to find a descendant and that descendant's data
 * offset. The constructor reads a node header through ReadHead and keeps the remaining bytes.
 * GetChild copies the node and calls ProcessDigit on the copy once per two-bit quadkey digit,
 * sharing one reader over those bytes so that each step continues where the previous one stopped.
 * Along the way the copy keeps a running offset, a child bit mask, packed two-bit child states and
 * the current NodeState, which together decide HasData and DataOffset for the node reached.
 * Integers in the data are 7-bit variable-length values read by ReadLong.
 */
using System;
using System.IO;

internal class QuadtreeNode
{
    private const long MinimumSize = 27;
    /// <summary>
    /// Its flags decide whether offset fields appear in the data, as the IsFlagB checks below show.
    /// </summary>
    private readonly TileHeader m_header;

    private uint m_childMask;
    private byte m_childStates;
    private ulong m_offset;
    private readonly byte[] m_data;
    private NodeState m_currentState;

    public long Size => MinimumSize + m_data.Length;

    /// <summary>
    /// length is the node's total byte count from the reader's current position; once the header is
    /// consumed the rest is copied into m_data. A header longer than length leaves a negative
    /// count, which ReadBytes rejects, and ReadBytes returns fewer bytes if the stream ends early.
    /// </summary>
    public QuadtreeNode(TileHeader header, BinaryReader reader, long length)
    {
        if (reader == null)
            throw new ArgumentNullException(nameof(reader));

        // Must be Unread before ReadHead so the full header (offset, size, child states, mask) is
        // read.
        NodeType = NodeState.Unread;
        var start = reader.BaseStream.Position;

        m_header = header;

        ReadHead(reader);

        length -= (reader.BaseStream.Position - start);

        if (length > int.MaxValue)
            throw new InvalidDataException("Node information too large");

        // Save the rest of the data for later...
        int count = (int)(length);
        m_data = reader.ReadBytes(count);
    }

    /// <summary>
    /// Used by GetChild so that descending mutates a separate object and the original can serve
    /// further lookups; m_data is an array reference, so the bytes are shared, not duplicated.
    /// </summary>
    private QuadtreeNode(QuadtreeNode node)
    {
        NodeType = node.NodeType;

        m_header = node.m_header;
        m_childMask = node.m_childMask;
        m_offset = node.m_offset;
        m_childStates = node.m_childStates;
        m_data = node.m_data;
    }

    /// <summary>
    /// Bit 0 of the mask marks data stored at the current node itself.
    /// </summary>
    public bool HasData => (DataMask & 1UL) != 0UL;

    public NodeState NodeType
    {
        get => m_currentState;
        private set => m_currentState = value;
    }

    /// <summary>
    /// Full reports only bit 0 and Empty reports nothing, while Unread and Partial expose the
    /// stored mask.
    /// </summary>
    private ulong DataMask
    {
        get
        {
            switch (NodeType)
            {
                case NodeState.Empty:
                    return 0UL;
                case NodeState.Full:
                    return 1UL;
                case NodeState.Unread:
                    return m_childMask;
                case NodeState.Partial:
                    return m_childMask;
                default:
                    return 0UL;
            }
        }
    }

    public long DataOffset
    {
        get
        {
            // Returns -1 when flag B is set or no data is present, so callers get a sentinel
            // instead of an offset.
            if (!HeaderFlagExtensions.IsFlagB(m_header.Flags()) && HasData)
                return (long)m_offset;
            return -1;
        }
    }

    /// <summary>
    /// levelOfDetail acts as a bit count, and the loop takes two bits per step from high to low.
    /// Example: quadkey 13 (binary 1101) with levelOfDetail 4 gives i=2 → (13&gt;&gt;2)&amp;3 = 3,
    /// then i=0 → 13&amp;3 = 1, so child 3 and then child 1. Values below 2 run no steps and return
    /// an unchanged copy.
    /// </summary>
    public QuadtreeNode GetChild(ulong quadkey, byte levelOfDetail)
    {
        var result = new QuadtreeNode(this);

        using (var reader = new BinaryReader(new MemoryStream(m_data)))
        {
            // Traverse the tree down following quadkey digits
            // to find the node we are looking for
            for (int i = levelOfDetail - 2; i >= 0; i = i - 2)
            {
                var digit = quadkey >> i & 3UL;
                result.ProcessDigit(reader, (byte)digit);
            }
            return result;
        }
    }

    /// <summary>
    /// Little-endian base-128 varint: each byte adds its low 7 bits at the next 7-bit position, and
    /// a byte below 128 ends the value. Example: 0xAC 0x02 → 44 + (2 &lt;&lt; 7) = 300. Reading
    /// past the end of the data throws EndOfStreamException.
    /// </summary>
    private static ulong ReadLong(BinaryReader reader)
    {
        ulong output = 0;
        int offset = 0;
        while (true)
        {
            ulong b = reader.ReadByte();
            output += (b & 127) << offset;
            if (128 > b)
                return output;
            offset += 7;
        }
    }

    /// <summary>
    /// Keeps only the low 32 bits of the varint.
    /// </summary>
    private static uint ReadInt(BinaryReader reader)
    {
        return (uint)ReadLong(reader);
    }

    private static ulong ReadSize(BinaryReader reader)
    {
        return ReadLong(reader);
    }

    private static ulong ReadOffset(BinaryReader reader)
    {
        return ReadLong(reader);
    }

    private static byte ReadState(BinaryReader reader)
    {
        return reader.ReadByte();
    }

    /// <summary>
    /// Only the two low bits select the state; ProcessChildData shifts the byte to reach later
    /// children.
    /// </summary>
    private static NodeState DecodeState(byte data)
    {
        return (NodeState)(data & 3);
    }

    /// <summary>
    /// Spread the bits of a number into base-4 digits
    /// </summary>
    internal static ulong ExpandBits(uint number)
    {
        // Each binary bit k becomes weight 4^k. Example: 5 (binary 101) → 1 + 16 = 17, and 3
        // (binary 11) → 1 + 4 = 5.
        ulong result = 0;
        ulong add = 1;

        while (number != 0)
        {
            result += (number & 1) * add;
            number >>= 1;
            add *= 4;
        }

        return result;
    }

    /// <summary>
    /// Descend into the child with the given index
    /// </summary>
    /// <param name="reader">Reader over the remaining node data</param>
    /// <param name="q">Child index 0-3</param>
    private void ProcessDigit(BinaryReader reader, byte q)
    {
        // Digits from GetChild are masked with 3, so this guard only trips for other callers.
        if (q > 3)
            throw new ArgumentOutOfRangeException(nameof(q));

        if (!m_firstRead)
        {
            m_childMask = 0;

            if (NodeType != NodeState.Unread)
            {
                NodeType = NodeState.Empty;
                return;
            }
        }

        // Empty stays Empty, and Full has nothing below it, so descending yields Empty. Partial
        // only moves the offset, while Unread must read the selected child's header from the data.
        switch (NodeType)
        {
            case NodeState.Full:
                NodeType = NodeState.Empty;
                break;
            case NodeState.Partial:
                AdvanceOffsetByChildSize(q);
                break;
            case NodeState.Unread:
                ScanChildren(reader, q);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Partial and Unread return early and keep their state. Full and Empty fall through to
    /// ProcessCurrentState, which recomputes the state from the mask; because fields are ORed in
    /// rather than assigned, bits already in the mask take part.
    /// </summary>
    private void ReadHead(BinaryReader reader)
    {
        switch (NodeType)
        {
            case NodeState.Partial:
                m_childMask |= ReadInt(reader);
                return;
            case NodeState.Unread:
                // The offset field is present only when flag B is clear, and it is consumed here
                // to reach the size.
                if (!HeaderFlagExtensions.IsFlagB(m_header.Flags()))
                    ReadOffset(reader);
                // The size is read to move past it; m_childStates then holds two bits per child
                // for ProcessChildData.
                ReadSize(reader);
                m_childStates = ReadState(reader);
                m_childMask |= ReadInt(reader);
                return;
            case NodeState.Full:
                m_childMask |= 1;
                break;
            case NodeState.Empty:
                break;
            default:
                return;
        }
        ProcessCurrentState();
    }

    // Derive the node type from the remaining child bits
    private void ProcessCurrentState()
    {
        // Example: mask 0 → Empty, 1 → Full (data only at this node), 6 → Partial.
        switch (m_childMask)
        {
            case 0:
                NodeType = NodeState.Empty;
                break;
            case 1:
                NodeType = NodeState.Full;
                break;
            default:
                NodeType = NodeState.Partial;
                break;
        }
    }

    /// <summary>
    /// Skips this node's own data entry when bit 0 is set, shifts the mask to describe the child
    /// level, then skips q siblings at ExpandBits(mask) entries each. Example: mask 7 and q 2 →
    /// offset +1, mask becomes 3, ExpandBits(3) = 5, offset +10.
    /// </summary>
    private void AdvanceOffsetByChildSize(byte q)
    {
        if ((m_childMask & 1) != 0)
        {
            m_offset++;
        }

        // "Consume" the child
        m_childMask >>= 1;

        m_offset += ExpandBits(m_childMask) * q;

        // No more children
        if (m_childMask == 0)
            NodeType = NodeState.Empty;
    }

    // Move past the preceding children and
    // read the header of the selected child
    private void ScanChildren(BinaryReader reader, byte q)
    {
        // Order matters: ProcessChildData leaves NodeType set to the selected child's state and
        // the reader at that child's record, which ReadHead then parses.
        AdvanceOffsetByChildSize(q);
        ProcessChildData(reader, q);
        ReadHead(reader);
    }

    // Go through the states of the preceding children,
    // advancing the current offset as needed
    private void ProcessChildData(BinaryReader reader, byte count)
    {
        // Runs exactly count times, once per preceding sibling, consuming each sibling's record
        // from the reader in order.
        while (count-- != 0)
        {
            var type = DecodeState(m_childStates);

            switch (type)
            {
                case NodeState.Full:
                    m_offset++;
                    break;
                case NodeState.Partial:
                    ReadPartialChild(reader);
                    break;
                case NodeState.Unread:
                    SkipUnreadChild(reader);
                    break;
                case NodeState.Empty:
                    break;
            }

            // Moves the next child's two bits into the low position.
            m_childStates >>= 2;
        }
        // After count shifts, the low bits belong to the selected child; the byte is then cleared.
        NodeType = DecodeState(m_childStates);
        m_childStates = 0;
    }

    /// <summary>
    /// A partial sibling stores only its mask, and ExpandBits turns it into the number of entries
    /// to skip.
    /// </summary>
    private void ReadPartialChild(BinaryReader reader)
    {
        m_offset += ExpandBits(ReadInt(reader));
    }

    /// <summary>
    /// An unread sibling adds its stored offset when flag B is clear, then its size is used to seek
    /// past its remaining bytes.
    /// </summary>
    private void SkipUnreadChild(BinaryReader reader)
    {
        if (!HeaderFlagExtensions.IsFlagB(m_header.Flags()))
        {
            m_offset += ReadOffset(reader);
        }
        var length = ReadSize(reader);
        // Guards the cast to long that Seek needs.
        if (length > long.MaxValue)
            throw new InvalidDataException();
        reader.BaseStream.Seek((long)length, SeekOrigin.Current);
    }

    /// <summary>
    /// Static, so a single value is shared by every instance; ProcessDigit checks it before the
    /// state switch.
    /// </summary>
    private static bool m_firstRead = true;
}
