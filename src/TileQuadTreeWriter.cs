/*
 * Builds a quadtree of tile keys and serializes it into a compact byte stream behind a tile
 * header. TileQuadTreeWriter strips the header's key prefix from each added tile and walks the
 * remaining quad digits into QuadTreeNode children, OR-ing coverage bits into the final node.
 * Optimize then pushes coverage down to the children. It also lifts coverage that all four
 * children share up to the parent and prunes children the parent already implies. ComputeSize
 * walks the tree and encodes each node into its Bytes buffer. Write only emits those cached
 * buffers, depth first, so Optimize and ComputeSize must run before WriteTo.
 */
using System;
using System.IO;
using Microsoft.Geospatial;

class QuadTreeNode
{
    /// <summary>
    /// This node's encoded record, filled during ComputeSize and emitted by Write; a node whose
    /// Bytes is null writes nothing of its own.
    /// </summary>
    private byte[] Bytes;
    /// <summary>
    /// Bit 0 marks this node complete; ExpandFlag weighs each set bit k as 4^k leaves, so bit k
    /// stands for every descendant k levels down.
    /// </summary>
    private uint Flag;
    readonly EncodingMode Storage;

    public QuadTreeNode(uint flag, EncodingMode storage)
    {
        Flag = flag;
        Storage = storage;
    }

    public bool HasChildren
    {
        get
        {
            return children[0] != null ||
                children[1] != null ||
                children[2] != null ||
                children[3] != null;
        }
    }

    public QuadTreeNode this[int index]
    {
        get { return children[index]; }
    }

    public bool IsLeaf
    {
        get { return (1u & Flag) == 1u; }
    }

    public ulong ComputeSize()
    {
        Measurement size = new Measurement(0, 0);
        SplitTry(size);
        return size.ByteCount;
    }

    /// <summary>
    /// Every character must be '0' to '3'. Each node on the path is marked dirty so that Optimize
    /// revisits it, and an empty string applies flags to this node itself.
    /// </summary>
    public void AddKey(string items, uint flags = 1)
    {
        QuadTreeNode parent = this;
        parent.isDirty = true;
        foreach (char q in items)
        {
            parent = parent.GetChild(q);
            parent.isDirty = true;
        }
        parent.Flag |= flags;
    }

    private QuadTreeNode GetChild(char q, uint flag = 0)
    {
        if (q < '0' || q > '3')
            throw new ArgumentOutOfRangeException("quadChar", "argument q is out of range");

        QuadTreeNode child = children[q - '0'];
        if (child == null)
        {
            child = new QuadTreeNode(flag, Storage);
            children[q - '0'] = child;
        }
        else
            child.Flag |= flag;

        return child;
    }

    private readonly QuadTreeNode[] children = new QuadTreeNode[4];
    private bool isDirty = true;

    public void Optimize()
    {
        // Subtrees untouched since the last pass are skipped.
        if (!isDirty)
            return;
        isDirty = false;

        FlagUp(children[0]);
        FlagUp(children[1]);
        FlagUp(children[2]);
        FlagUp(children[3]);

        // Example: child flags 0b011, 0b001, 0b111 and 0b001 AND to 0b001, so the parent gains bit
        // 1, meaning full coverage one level down.
        if (children[0] != null && children[1] != null && children[2] != null && children[3] != null) {
            uint completeMask = children[0].Flag & children[1].Flag & children[2].Flag & children[3].Flag;
            Flag |= completeMask << 1;
        }

        // Drops children whose coverage the parent already holds, unless they still have children
        // of their own.
        if (FullySerialized(children[0])) children[0] = null;
        if (FullySerialized(children[1])) children[1] = null;
        if (FullySerialized(children[2])) children[2] = null;
        if (FullySerialized(children[3])) children[3] = null;

        // In FlagC storage, children also lose the bits the parent already implies.
        if (HeaderFlagExtensions.IsFlagC(Storage)) {
            uint mask = Flag >> 1;
            if (children[0] != null) children[0].Flag &= ~mask;
            if (children[1] != null) children[1].Flag &= ~mask;
            if (children[2] != null) children[2].Flag &= ~mask;
            if (children[3] != null) children[3].Flag &= ~mask;
        }
    }

    public void Write(BinaryWriter binaryWriter)
    {
        if (binaryWriter == null)
            throw new ArgumentNullException("writer");
        // aggregate serialized data
        if (Bytes != null && Bytes.Length > 0)
            binaryWriter.Write(Bytes);
        if (children[0] != null) children[0].Write(binaryWriter);
        if (children[1] != null) children[1].Write(binaryWriter);
        if (children[2] != null) children[2].Write(binaryWriter);
        if (children[3] != null) children[3].Write(binaryWriter);
    }

    private class Measurement
    {
        public ulong ByteCount;
        public ulong LeafCount;

        public Measurement(ulong byteCount, ulong leafCount)
        {
            ByteCount = byteCount;
            LeafCount = leafCount;
        }
    }

    private void Simulate(Measurement size)
    {
        switch (GetState())
        {
            case NodeState.Complete:
                Simulate0(size);
                break;
            case NodeState.Partial:
                Simulate2(size);
                break;
            case NodeState.Split:
                SplitTry(size);
                break;
            case NodeState.Empty:
                break;
            default:
                break;
        }
    }

    static void Simulate0(Measurement size)
    {
        size.LeafCount += 1;
    }

    private void Simulate2(Measurement size)
    {
        using (var encoder = new BinaryWriter(new MemoryStream()))
        {
            EncodeFlag(encoder, Flag);
            Bytes = GetBytes(encoder);
            size.ByteCount += (ulong)Bytes.Length;
            size.LeafCount += ExpandFlag(Flag);
        }
    }

    private void SplitTry(Measurement size)
    {
        // The leaf count starts from this node's own coverage bits.
        Measurement childSize = new Measurement(0, ExpandFlag(Flag));

        // Outside FlagC storage, coverage deeper than this node is moved into four explicit
        // children, and only bit 0 stays here.
        if (!HeaderFlagExtensions.IsFlagC(Storage) && Flag > 1)
        {
            uint mask = Flag >> 1;
            if (children[0] == null) children[0] = new QuadTreeNode(mask, EncodingMode.SerializedSize);
            if (children[1] == null) children[1] = new QuadTreeNode(mask, EncodingMode.SerializedSize);
            if (children[2] == null) children[2] = new QuadTreeNode(mask, EncodingMode.SerializedSize);
            if (children[3] == null) children[3] = new QuadTreeNode(mask, EncodingMode.SerializedSize);
            Flag &= 1;
        }

        if (children[0] != null)
            children[0].Simulate(childSize);
        if (children[1] != null)
            children[1].Simulate(childSize);
        if (children[2] != null)
            children[2].Simulate(childSize);
        if (children[3] != null)
            children[3].Simulate(childSize);

        using (var encoder = new BinaryWriter(new MemoryStream()))
        {
            // Record layout: an optional varint leaf count, then an optional varint byte size of
            // the rest of the subtree (children bytes, the type byte counted by the +1, and this
            // node's flag), then the child type byte and the flag.
            if (!HeaderFlagExtensions.IsFlagB(Storage))
                EncodeFlag(encoder, childSize.LeafCount);
            if (!HeaderFlagExtensions.IsFlagA(Storage))
                EncodeFlag(encoder, childSize.ByteCount + 1/*complete*/ + FlagSize(Flag));
            encoder.Write(GetChildNodeTypeBits());
            EncodeFlag(encoder, Flag);

            Bytes = GetBytes(encoder);
            size.ByteCount += (ulong)Bytes.Length + childSize.ByteCount;
            size.LeafCount += childSize.LeafCount;
        }
    }

    private byte GetChildNodeTypeBits()
    {
        // Two bits per child, with child 0 lowest; a missing child packs as 0.
        return (byte)(GetChildNodeType(0) | (GetChildNodeType(1) << 2) |
            (GetChildNodeType(2) << (2 + 2)) | (GetChildNodeType(3) << (2 + 2 + 2)));
    }

    private byte GetChildNodeType(int i)
    {
        if (children[i] == null)
            return 0;
        return (byte)children[i].GetState();
    }

    private void FlagUp(QuadTreeNode child)
    {
        if (child == null)
            return;
        child.Flag |= this.Flag >> 1;
        child.Optimize();
    }

    private bool FullySerialized(QuadTreeNode quad)
    {
        // A missing child has nothing to drop, and a split child must stay to keep its subtree.
        if (quad == null)
            return true;
        if (quad.GetState() == NodeState.Split)
            return false;

        // True when every coverage bit of the child, moved one level up, is already set on this
        // node.
        return this.Flag == (this.Flag | (quad.Flag << 1));
    }

    public NodeState GetState()
    {
        if (HasChildren)
            return NodeState.Split;
        else if (Flag == 0)
            return NodeState.Empty;
        else if (Flag == 1)
            return NodeState.Complete;
        return NodeState.Partial;
    }

    /// <summary>
    /// Writes v seven bits at a time, low bits first, with the high bit set on every byte but the
    /// last: 300 becomes 0xAC 0x02.
    /// </summary>
    static void EncodeFlag(BinaryWriter stream, ulong v)
    {
        bool loop;
        do
        {
            byte b = (byte)(0xffUL & v);
            v >>= 7;
            loop = v != 0;
            stream.Write(loop ? (byte)(b | 0x80) : b);
        } while (loop);
    }

    /// <summary>
    /// Number of bytes EncodeFlag produces for v, never less than one: 300 gives 2.
    /// </summary>
    static uint FlagSize(ulong v)
    {
        uint flaggedSize = 0;
        do
        {
            v >>= 7;
            ++flaggedSize;
        }
        while (v != 0);
        return flaggedSize;
    }
    /// <summary>
    /// Leaf total: each set bit k adds 4^k, so 0b101 gives 1 + 16 = 17.
    /// </summary>
    static ulong ExpandFlag(uint v)
    {
        ulong size = 0;
        ulong factor = 1;
        while (v != 0)
        {
            size += factor * (v & 1);
            factor *= 4;
            v >>= 1;
        }
        return size;
    }

    static byte[] GetBytes(BinaryWriter binaryWriter)
    {

        // dump binaryWriter contents into a byte array
        binaryWriter.Flush();
        // Rewinds the memory stream so the whole encoded record is read back.
        binaryWriter.BaseStream.Position = 0;

        byte[] bytes = new byte[binaryWriter.BaseStream.Length];
        binaryWriter.BaseStream.Read(bytes, 0, bytes.Length);
        return bytes;
    }
}

class TileQuadTreeWriter
{
    readonly TileHeader Header;
    readonly QuadTreeNode quadtree;

    public QuadTreeNode Root { get { return quadtree; } }
    public TileQuadTreeWriter(TileHeader Header)
    {
        this.Header = Header ?? throw new ArgumentNullException("header");
        quadtree = new QuadTreeNode(0, Header.Flags());
    }

    public TileQuadTreeWriter(TileId prefix, byte maxDepth, byte maxSize, EncodingMode storage = EncodingMode.SerializedSize)
        : this(TileHeader.Create(prefix, maxDepth, maxSize, storage))
    { }

    public void AddTile(TileId tileId, uint flags = 1/*complete*/)
    {
        string quadKey = tileId.ToKey();
        // Tiles outside the header's key prefix are silently ignored; the prefix is cut off so
        // that the root stands for it.
        if(Header.MatchesKeyPrefix(quadKey))
            Root.AddKey(quadKey.Substring((int)Header.KeyLength()), flags);
    }


    public void AddTileAtLevel(TileId tileId, int levelMin)
    {
        // A single-level mask; it shifts to the bit for levelMin relative to the tile's own depth.
        uint flags = (uint)MakeLevelMask(levelMin, levelMin, tileId.ToKey().Length);
        AddTile(tileId, flags);
    }

    public void AddTileInRange(TileId tileId, int levelMin, int levelMax)
    {
        uint flags = (uint)MakeLevelMask(levelMin, levelMax, tileId.ToKey().Length);
        AddTile(tileId, flags);
    }

    public void Finish()
    {
        Root.Optimize();
        // The size result is discarded; the call fills each node's Bytes so that WriteTo has data
        // to emit.
        Root.ComputeSize();
    }

    public ulong GetEncodedLength()
    {
        Root.Optimize();
        // Calling this also fills node buffers, the same as Finish.
        return TileHeader.EncodedLength + Root.ComputeSize();
    }

    public void WriteTo(BinaryWriter binaryWriter)
    {
        Header.Write(binaryWriter);
        Root.Write(binaryWriter);
    }

    private static int MakeLevelMask(int levelMin, int levelMax, int levelPeak)
    {
        if (levelMin > levelMax)
            throw new ArgumentException("quadtree encoder error: levelMin > levelMax");
        if (levelPeak > levelMin)
            throw new ArgumentException("quadtree encoder error: levelPeak > levelMin");
        // Example: levelMin 5, levelMax 7 and levelPeak 3 give 0b111 shifted left by 2, which is
        // 28, setting bits 2 to 4 for depths 5 to 7.
        return ((1 << (levelMax - levelMin + 1)) - 1) << (levelMin - levelPeak);
    }
}
