/*
 * Builds, writes and reads a column table whose entries are a short version plus a variable-length
 * byte blob. Building runs CreateBuilder, then AddEntry once per entry, then Finish, which turns
 * the collected blob lengths into range segments, then Save, which writes a marker byte, the entry
 * count and the two columns. BingPOIBinaryIndexItem.Read mirrors that: it skips the marker byte,
 * reads the count, parses the table against a schema and returns row views over it, each reading
 * its version and slicing its blob from the shared byte column.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

#pragma warning disable 1591

/// <summary>BingPOIBinaryIndexForGrid</summary>
internal class BingPOIBinaryIndexForGrid : MessageBase
{
    internal int EntryCount;
    internal IList<short> VersionList;
    internal IList<Segment> BinaryIndexBlobOffsets;
    internal VectorKind BinaryIndexBlobOffsetKind;
    internal IList<byte> BinaryIndexBlobData;
    /// <summary>
    /// Counter lists owned by a parent table; AddEntry bumps the last element of each so the
    /// parent's current row counts the entries it owns.
    /// </summary>
    private IList<int>[] lengthToUpdate;
    /// <summary>
    /// Per-entry blob lengths, held only while building; Finish converts them into
    /// BinaryIndexBlobOffsets and sets this to null.
    /// </summary>
    private IList<int> blobLengths;

    /// <summary>Initializes a new instance of the BingPOIBinaryIndexForGrid class.</summary>
    public BingPOIBinaryIndexForGrid()
    {
    }

    /// <summary>
    /// Estimate of 12 bytes plus 2 per version, 8 per segment and 1 per blob byte; 3 entries with 3
    /// segments and 10 blob bytes in total give 12 + 6 + 24 + 10 = 52.
    /// </summary>
    public override int ComputeSize()
    {
        int totalLength = 12;
        if (VersionList != null)
            totalLength += VersionList.Count * 2;
        if (BinaryIndexBlobOffsets != null)
            totalLength += BinaryIndexBlobOffsets.Count * 8;
        if (BinaryIndexBlobData != null)
            totalLength += BinaryIndexBlobData.Count;
        return totalLength;
    }

    internal static BingPOIBinaryIndexForGrid Read(SchemaStreamReader parser, SchemaModel schema)
    {
        var fbsTable = schema.FindByName("BingPOIBinaryIndexForGrid");
        var instance = new BingPOIBinaryIndexForGrid();
        // Child tables are not used here: one byte array is read and dropped, then each child's
        // length-prefixed block is skipped, leaving the parser at the first field.
        if (fbsTable.HasChildTables())
        {
            parser.ReadDeltaByteArray();
            foreach (var child in fbsTable.GetChildren())
            {
                var childLength = parser.ReadVarUInt();
                parser.SkipBytes(childLength);
            }
        }

        foreach (var field in fbsTable.GetFields())
        {
            // Every field carries a length prefix; known labels parse their own bytes and must
            // consume exactly that many for the next field to line up, while unknown labels are
            // skipped by that length.
            var fieldLength = parser.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "Version":
                    instance.VersionList = parser.ReadDeltaInt16Array();
                    break;
                case "BinaryIndexBlob":
                    // The blob column holds the range list first, then the bytes those ranges
                    // index into.
                    instance.BinaryIndexBlobOffsets = parser.ReadEncodedRangesChecked(out instance.BinaryIndexBlobOffsetKind);
                    instance.BinaryIndexBlobData = parser.ReadDeltaByteArray();
                    break;
                default:
                    parser.SkipBytes(fieldLength);
                    break;
            }
        }

        return instance;
    }

    public void Save(Stream destination)
    {
        // The leading byte is the one BingPOIBinaryIndexItem.Read reads and discards before the
        // entry count.
        destination.WriteByte(1);
        var output = new ColumnWriter(destination);
        output.WriteVarUInt(this.EntryCount);
        this.WriteFields(output);
    }

    internal void WriteFields(ColumnWriter output)
    {
        // Read takes fields in the schema's field order, so Version must stay ahead of
        // BinaryIndexBlob here to match it.
        output.WriteNested(this.WriteVersions);
        output.WriteNested(this.WriteBinaryIndexBlobs);
    }

    internal static BingPOIBinaryIndexForGrid CreateBuilder(params IList<int>[] lengthToUpdate)
    {
        var instance = new BingPOIBinaryIndexForGrid();
        instance.lengthToUpdate = lengthToUpdate;
        instance.VersionList = new List<short>();
        instance.blobLengths = new List<int>();
        instance.BinaryIndexBlobData = new List<byte>();
        return instance;
    }
    /// <summary>
    /// Every parent counter list needs at least one element, otherwise list[-1] throws; only
    /// CreateBuilder instances work here, since the counter array and a List&lt;byte&gt; blob
    /// column exist only there.
    /// </summary>
    public void AddEntry(short version, IList<byte> chunk)
    {
        foreach (var list in this.lengthToUpdate) // for each field of the table that has a prefix on each element
        {
            list[list.Count - 1]++; // we just added an element to the end of each list
        }
        this.EntryCount++;
        this.VersionList.Add(version);
        ((List<byte>)this.BinaryIndexBlobData).AddRange(chunk);
        this.blobLengths.Add(chunk.Count);
    }

    /// <summary>
    /// Call once after the last AddEntry and before Save; afterwards blobLengths is null, so a
    /// further AddEntry throws.
    /// </summary>
    public void Finish()
    {
        var splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(this.blobLengths, out this.BinaryIndexBlobOffsets);
        this.blobLengths = null;
    }

    private void WriteVersions(ColumnWriter output)
    {
        output.WriteInt16s(this.VersionList);
    }

    private void WriteBinaryIndexBlobs(ColumnWriter output)
    {
        output.WriteSpanStarts(this.BinaryIndexBlobOffsets);
        output.WriteBytes(this.BinaryIndexBlobData);
    }
}

/// <summary>BingPOIBinaryIndexItem</summary>
internal class BingPOIBinaryIndexItem : ViewBase<BingPOIBinaryIndexForGrid>
{
    /// <summary>Initializes a new instance of the BingPOIBinaryIndexItem class.</summary>
    public BingPOIBinaryIndexItem()
    {
    }

    internal BingPOIBinaryIndexItem(BingPOIBinaryIndexForGrid table, int index) : base(table, index)
    {
    }

    public short Version
    {
        get
        {
            var versions = this.GetMessage().VersionList;
            var index = this.GetRowIndex();
            if (versions == null || index >= versions.Count)
                return 0;
            return versions[index];
        }
    }

    private IList<byte> BinaryIndexBlobList
    {
        get
        {
            var table = this.GetMessage();
            var index = this.GetRowIndex();
            if (table.BinaryIndexBlobData == null)
                return null;
            var segment = new Segment(0, 0);
            switch (table.BinaryIndexBlobOffsetKind)
            {
                case VectorKind.OnePerRow:
                    segment.SetOffset(index);
                    segment.SetCount(1);
                    break;
                case VectorKind.SingleRange:
                    segment = table.BinaryIndexBlobOffsets[0];
                    break;
                case VectorKind.Empty:
                    break;
                default:
                    if (index >= table.BinaryIndexBlobOffsets.Count)
                        return null;
                    segment = table.BinaryIndexBlobOffsets[index];
                    break;
            }
            // Wraps the shared blob bytes with this row's segment, chosen by the same mode rules
            // as the text getters.
            return new RangeList<byte>(table.BinaryIndexBlobData, segment);
        }
    }

    public IList<byte> BinaryIndexBlob()
    {
        return this.BinaryIndexBlobList;
    }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "Version: {0}", FormatValue(this.Version));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", BinaryIndexBlob: {0}", FormatValue(this.BinaryIndexBlobList));
        return builder.ToString();
    }

    public static IList<BingPOIBinaryIndexItem> Read(Stream stream, SchemaModel schema)
    {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream));
        if (schema == null)
            throw new ArgumentNullException(nameof(schema));
        stream.ReadByte();
        using (var parser = new SchemaStreamReader(stream))
        {
            var count = parser.ReadVarUInt();
            // The list covers rows 0 to count - 1 of the parsed table; the table is fully read
            // before the parser is disposed.
            return new ChunkList<BingPOIBinaryIndexItem, BingPOIBinaryIndexForGrid>(BingPOIBinaryIndexForGrid.Read(parser, schema), new Segment(0, count));
        }
    }

    /// <summary>
    /// Returns the source count for a ChunkList such as Read returns, and 0 for any other list,
    /// null included.
    /// </summary>
    public static int GetRevision(IList<BingPOIBinaryIndexItem> items)
    {
        var chunkList = items as ChunkList<BingPOIBinaryIndexItem, BingPOIBinaryIndexForGrid>;
        if (chunkList != null)
            return chunkList.SourceCount();
        return 0;
    }

    /// <summary>
    /// The builder gets no parent counters, so AddEntry's counter loop has nothing to update.
    /// </summary>
    public static BingPOIBinaryIndexForGrid CreateEmpty()
    {
        return BingPOIBinaryIndexForGrid.CreateBuilder();
    }
}
#pragma warning restore 1591
