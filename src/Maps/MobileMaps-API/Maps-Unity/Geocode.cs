/// <summary>
/// Defines columnar messages for street and place search indexes, address ranges, polygons, rings
/// and extrusions, most of them paired with a view class that reads one row. A builder starts from
/// Create, which receives the count lists of any enclosing builder, so each add call increments the
/// parent's current count; Finish then turns the collected lengths into ranges and has to run
/// before WriteContents. Read walks the schema table's fields in order, decoding known labels and
/// skipping the rest by their length prefix. Views choose a row's slice according to the column's
/// VectorKind. Polygon and both extrusion types own a nested Ring2 whose per-entry ring counts
/// become their ring ranges.
/// </summary>
internal class StreetSearchIndex : MessageBase
{
    /// <summary>
    /// Counts AddEntry calls and is written by Write ahead of the fields; Read leaves it at 0, and
    /// ReadList reads the row count separately.
    /// </summary>
    internal int EntryCount;

    /// <summary>
    /// One version per entry, stored as a plain column indexed by row.
    /// </summary>
    internal global::System.Collections.Generic.IList<short> Version;

    /// <summary>
    /// Slice of BlobData for each entry; null after Create until Finish computes it from
    /// blobLengths, or filled by Read.
    /// </summary>
    internal global::System.Collections.Generic.IList<Segment> BlobRanges;

    /// <summary>
    /// Set by Read; the view uses it to choose between one byte per row, one range shared by all
    /// rows, an empty slice or one range per row.
    /// </summary>
    internal VectorKind BlobKind;

    /// <summary>
    /// All entry blobs concatenated back to back: blobs of 3 and 2 bytes occupy indexes 0 to 2 and
    /// 3 to 4.
    /// </summary>
    internal global::System.Collections.Generic.IList<byte> BlobData;

    /// <summary>
    /// Count lists of enclosing builders; AddEntry adds one to the last element of each, so the
    /// parent must already have opened its entry.
    /// </summary>
    private global::System.Collections.Generic.IList<int>[] lengthsToUpdate;

    /// <summary>
    /// Byte length of each added blob in order, read and then cleared by Finish.
    /// </summary>
    private global::System.Collections.Generic.IList<int> blobLengths;

    /// <summary>
    /// Sums a fixed 12 with 2 per version, 8 per range and 1 per blob byte: 3 entries with 3 ranges
    /// and 50 bytes give 12 + 6 + 24 + 50 = 92.
    /// </summary>
    public override int ComputeSize()
    {
        int size = 12;
        if (Version != null)
        {
            size += Version.Count * 2;
        }

        if (BlobRanges != null)
        {
            size += BlobRanges.Count * 8;
        }

        if (BlobData != null)
        {
            size += BlobData.Count;
        }

        return size;
    }

    /// <summary>
    /// Fills a new index from the stream using the schema table named for this type; a field the
    /// schema lacks stays null, and view accessors then return 0 or null for it.
    /// </summary>
    internal static StreetSearchIndex Read(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("StreetSearchIndex");
        StreetSearchIndex result = new StreetSearchIndex();
        // Child table data is not decoded here: the delta byte array and each child's
        // length-prefixed bytes are read only to move the stream past them.
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable item in table.GetChildren())
            {
                int offset = reader.ReadVarUInt();
                reader.SkipBytes(offset);
            }
        }

        // Fields are read in the order the schema lists them, so the stream has to carry them in
        // that same order.
        foreach (ModelField field in table.GetFields())
        {
            // Each field is preceded by its length; known fields decode by their own format and
            // leave this value unused, unknown ones are skipped with it.
            int fieldLength = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
            case "SearchIndexBlob":
                // The ranges come first and report their VectorKind through the out parameter,
                // then the concatenated bytes they index.
                result.BlobRanges = reader.ReadEncodedRangesChecked(out result.BlobKind);
                result.BlobData = reader.ReadDeltaByteArray();
                break;
            case "Version":
                result.Version = reader.ReadDeltaInt16Array();
                break;
            // Labels this type does not know are skipped, so a schema with extra fields still
            // reads.
            default:
                reader.SkipBytes(fieldLength);
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Writes a leading byte 1, the entry count and then the fields; ReadList reads them back in
    /// this order, discarding the first byte.
    /// </summary>
    public void Write(global::System.IO.Stream stream)
    {
        stream.WriteByte(1);
        ColumnWriter writer = new ColumnWriter(stream);
        writer.WriteVarUInt(EntryCount);
        WriteContents(writer);
    }

    /// <summary>
    /// Fields go out through WriteNested in a fixed order, Version then SearchIndexBlob.
    /// </summary>
    internal void WriteContents(ColumnWriter writer)
    {
        writer.WriteNested(WriteVersion);
        writer.WriteNested(WriteSearchIndexBlob);
    }

    /// <summary>
    /// Starts an empty builder whose lists are ready for AddEntry, with BlobRanges left null until
    /// Finish. Pass the count lists of any enclosing builders, or none for a top-level index.
    /// </summary>
    internal static StreetSearchIndex Create(params global::System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        return new StreetSearchIndex
        {
            lengthsToUpdate = lengthToUpdate,
            Version = new global::System.Collections.Generic.List<short>(),
            blobLengths = new global::System.Collections.Generic.List<int>(),
            BlobData = new global::System.Collections.Generic.List<byte>()
        };
    }

    /// <summary>
    /// Adds one row: raises the parent counts and EntryCount, records the version, then copies the
    /// blob bytes and remembers their number for Finish.
    /// </summary>
    public void AddEntry(short version, global::System.Collections.Generic.IList<byte> blob)
    {
        foreach (global::System.Collections.Generic.IList<int> lengths in lengthsToUpdate)
        {
            // With an empty parent list this index is -1 and the indexer throws, so the parent's
            // own add call has to come first.
            int index = lengths.Count - 1;
            lengths[index] = lengths[index] + 1;
        }

        EntryCount++;
        Version.Add(version);
        for (int i = 0; i < blob.Count; i++)
        {
            BlobData.Add(blob[i]);
        }

        // Entries belong before Finish, which sets this list to null.
        blobLengths.Add(blob.Count);
    }

    /// <summary>
    /// Turns the recorded blob lengths into BlobRanges through PrefixSplitter and drops the
    /// lengths; call it after the last AddEntry and before writing.
    /// </summary>
    public void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(blobLengths, out BlobRanges);
        blobLengths = null;
    }

    public StreetSearchIndex()
    {
    }

    private void WriteVersion(ColumnWriter writer)
    {
        writer.WriteInt16s(Version);
    }

    /// <summary>
    /// Range starts are written before the bytes, the same order Read uses for ranges then data.
    /// </summary>
    private void WriteSearchIndexBlob(ColumnWriter writer)
    {
        writer.WriteSpanStarts(BlobRanges);
        writer.WriteBytes(BlobData);
    }
}
/// <summary>
/// Reads one row of a StreetSearchIndex; accessors look up the row in the shared message and return
/// 0 or null where data is missing.
/// </summary>
internal class StreetSearchIndexView : ViewBase<StreetSearchIndex>
{
    public StreetSearchIndexView()
    {
    }

    internal StreetSearchIndexView(StreetSearchIndex source, int index)
        : base(source, index)
    {
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public short Version()
    {
        if (GetMessage().Version == null)
        {
            return 0;
        }

        // Rows past the end of the version column read as 0.
        if (GetMessage().Version.Count <= GetRowIndex())
        {
            return 0;
        }

        return GetMessage().Version[GetRowIndex()];
    }

    /// <summary>
    /// Picks this row's slice of BlobData according to BlobKind and wraps it as a list.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    private global::System.Collections.Generic.IList<byte> GetSearchIndexBlob()
    {
        if (GetMessage().BlobData == null)
        {
            return null;
        }

        // Starts as an empty slice, which is what VectorKind.Empty rows get.
        Segment segment = new Segment(0, 0);
        // OnePerRow gives each row a one-element slice at its own index, so row 4 sees
        // BlobData[4].
        if (GetMessage().BlobKind == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().BlobKind == VectorKind.SingleRange)
        {
            // SingleRange hands the first range to every row, so all rows see the same bytes.
            segment = GetMessage().BlobRanges[0];
        }
        else if (GetMessage().BlobKind != VectorKind.Empty)
        {
            // Any other kind keeps one range per row; rows beyond the range list get null rather
            // than an empty list.
            if (GetMessage().BlobRanges.Count <= GetRowIndex())
            {
                return null;
            }

            segment = GetMessage().BlobRanges[GetRowIndex()];
        }

        return new RangeList<byte>(GetMessage().BlobData, segment);
    }

    public global::System.Collections.Generic.IList<byte> SearchIndexBlob()
    {
        return GetSearchIndexBlob();
    }

    public override string ToString()
    {
        global::System.Text.StringBuilder stringBuilder = new global::System.Text.StringBuilder();
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, "Version: {0}", (object)ViewBase<StreetSearchIndex>.FormatValue((object)Version()));
        // The blob slice is passed to FormatValue as a list, or as null when the row has none.
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, ", SearchIndexBlob: {0}", (object)ViewBase<StreetSearchIndex>.FormatValue(GetSearchIndexBlob()));
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Decodes a whole stream into a list of views over one shared StreetSearchIndex, covering rows
    /// 0 to entryCount - 1.
    /// </summary>
    public static global::System.Collections.Generic.IList<StreetSearchIndexView> ReadList(global::System.IO.Stream stream, SchemaModel schema)
    {
        if (stream == null)
        {
            throw new global::System.ArgumentNullException("stream");
        }

        if (schema == null)
        {
            throw new global::System.ArgumentNullException("schema");
        }

        // The leading byte that Write emits is read and discarded without being checked.
        stream.ReadByte();
        using SchemaStreamReader reader = new SchemaStreamReader(stream);
        // The row count comes from the stream, not from the message, because Read leaves
        // EntryCount at 0.
        int entryCount = reader.ReadVarUInt();
        StreetSearchIndex sourceIndex = StreetSearchIndex.Read(reader, schema);
        // The reader is disposed when this returns; the list keeps only the decoded message and
        // the segment.
        return new ChunkList<StreetSearchIndexView, StreetSearchIndex>(sourceIndex, new Segment(0, entryCount));
    }

    /// <summary>
    /// Returns the source row count for lists built by ReadList, and 0 for any other list, null
    /// included.
    /// </summary>
    public static int GetCount(global::System.Collections.Generic.IList<StreetSearchIndexView> list)
    {
        ChunkList<StreetSearchIndexView, StreetSearchIndex> chunkList = list as ChunkList<StreetSearchIndexView, StreetSearchIndex>;
        if (chunkList != null)
        {
            return chunkList.SourceCount();
        }

        return 0;
    }

    public static StreetSearchIndex CreateEmpty()
    {
        // An empty parent array makes AddEntry's count loop do nothing, which suits a top-level
        // index.
        global::System.Collections.Generic.IList<int>[] noLengthsToUpdate = new global::System.Collections.Generic.IList<int>[0];
        return StreetSearchIndex.Create(noLengthsToUpdate);
    }
}
/// <summary>
/// Same layout and builder flow as StreetSearchIndex, bound to the schema table named
/// "PlaceSearchIndex".
/// </summary>
internal class PlaceSearchIndex : MessageBase
{
    /// <summary>
    /// Raised once per AddEntry and written by Write; ReadList takes the row count from the stream
    /// instead.
    /// </summary>
    internal int EntryCount;

    internal global::System.Collections.Generic.IList<short> Version;

    internal global::System.Collections.Generic.IList<Segment> BlobRanges;

    internal VectorKind BlobKind;

    internal global::System.Collections.Generic.IList<byte> BlobData;

    /// <summary>
    /// Parent count lists; each AddEntry increments the last element of every one of them.
    /// </summary>
    private global::System.Collections.Generic.IList<int>[] lengthsToUpdate;

    private global::System.Collections.Generic.IList<int> blobLengths;

    /// <summary>
    /// With 2 versions, 2 ranges and 10 blob bytes this gives 12 + 4 + 16 + 10 = 42.
    /// </summary>
    public override int ComputeSize()
    {
        int size = 12;
        if (Version != null)
        {
            size += Version.Count * 2;
        }

        if (BlobRanges != null)
        {
            size += BlobRanges.Count * 8;
        }

        if (BlobData != null)
        {
            size += BlobData.Count;
        }

        return size;
    }

    internal static PlaceSearchIndex Read(SchemaStreamReader reader, SchemaModel schema)
    {
        // The table found under this name decides which fields are decoded and in what order.
        ModelTable table = schema.FindByName("PlaceSearchIndex");
        PlaceSearchIndex result = new PlaceSearchIndex();
        // Child tables are stepped over by their length prefixes without being decoded.
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable item in table.GetChildren())
            {
                int offset = reader.ReadVarUInt();
                reader.SkipBytes(offset);
            }
        }

        foreach (ModelField field in table.GetFields())
        {
            // The length prefix is used only when the label is skipped.
            int fieldLength = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
            case "SearchIndexBlob":
                // Ranges and their VectorKind are decoded before the byte column they point into.
                result.BlobRanges = reader.ReadEncodedRangesChecked(out result.BlobKind);
                result.BlobData = reader.ReadDeltaByteArray();
                break;
            case "Version":
                result.Version = reader.ReadDeltaInt16Array();
                break;
            default:
                reader.SkipBytes(fieldLength);
                break;
            }
        }

        return result;
    }

    public void Write(global::System.IO.Stream stream)
    {
        // This leading byte 1 is what ReadList later skips.
        stream.WriteByte(1);
        ColumnWriter writer = new ColumnWriter(stream);
        writer.WriteVarUInt(EntryCount);
        WriteContents(writer);
    }

    internal void WriteContents(ColumnWriter writer)
    {
        writer.WriteNested(WriteVersion);
        writer.WriteNested(WriteSearchIndexBlob);
    }

    internal static PlaceSearchIndex Create(params global::System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        return new PlaceSearchIndex
        {
            lengthsToUpdate = lengthToUpdate,
            Version = new global::System.Collections.Generic.List<short>(),
            blobLengths = new global::System.Collections.Generic.List<int>(),
            BlobData = new global::System.Collections.Generic.List<byte>()
        };
    }

    /// <summary>
    /// Each call adds one row: two calls with blobs of 4 and 6 bytes fill BlobData indexes 0 to 3
    /// and 4 to 9, and Version gains two items.
    /// </summary>
    public void AddEntry(short version, global::System.Collections.Generic.IList<byte> blob)
    {
        foreach (global::System.Collections.Generic.IList<int> lengths in lengthsToUpdate)
        {
            // Parent lists must already hold an entry, otherwise this index is -1.
            int index = lengths.Count - 1;
            lengths[index] = lengths[index] + 1;
        }

        EntryCount++;
        Version.Add(version);
        for (int i = 0; i < blob.Count; i++)
        {
            BlobData.Add(blob[i]);
        }

        blobLengths.Add(blob.Count);
    }

    /// <summary>
    /// Has to run after the last AddEntry so WriteSearchIndexBlob has ranges to write.
    /// </summary>
    public void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(blobLengths, out BlobRanges);
        blobLengths = null;
    }

    public PlaceSearchIndex()
    {
    }

    private void WriteVersion(ColumnWriter writer)
    {
        writer.WriteInt16s(Version);
    }

    private void WriteSearchIndexBlob(ColumnWriter writer)
    {
        writer.WriteSpanStarts(BlobRanges);
        writer.WriteBytes(BlobData);
    }
}
/// <summary>
/// Row view over PlaceSearchIndex; missing columns or rows read as 0 or null.
/// </summary>
internal class PlaceSearchIndexView : ViewBase<PlaceSearchIndex>
{
    public PlaceSearchIndexView()
    {
    }

    internal PlaceSearchIndexView(PlaceSearchIndex source, int index)
        : base(source, index)
    {
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public short Version()
    {
        if (GetMessage().Version == null)
        {
            return 0;
        }

        if (GetMessage().Version.Count <= GetRowIndex())
        {
            return 0;
        }

        return GetMessage().Version[GetRowIndex()];
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    private global::System.Collections.Generic.IList<byte> GetSearchIndexBlob()
    {
        if (GetMessage().BlobData == null)
        {
            return null;
        }

        Segment segment = new Segment(0, 0);
        // With OnePerRow the row index itself selects a single byte.
        if (GetMessage().BlobKind == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().BlobKind == VectorKind.SingleRange)
        {
            // Every row shares the first range under SingleRange.
            segment = GetMessage().BlobRanges[0];
        }
        else if (GetMessage().BlobKind != VectorKind.Empty)
        {
            // A range list shorter than the row count yields null for that row.
            if (GetMessage().BlobRanges.Count <= GetRowIndex())
            {
                return null;
            }

            segment = GetMessage().BlobRanges[GetRowIndex()];
        }

        return new RangeList<byte>(GetMessage().BlobData, segment);
    }

    public global::System.Collections.Generic.IList<byte> SearchIndexBlob()
    {
        return GetSearchIndexBlob();
    }

    public override string ToString()
    {
        global::System.Text.StringBuilder stringBuilder = new global::System.Text.StringBuilder();
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, "Version: {0}", (object)ViewBase<PlaceSearchIndex>.FormatValue((object)Version()));
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, ", SearchIndexBlob: {0}", (object)ViewBase<PlaceSearchIndex>.FormatValue(GetSearchIndexBlob()));
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Null arguments throw ArgumentNullException before anything is read from the stream.
    /// </summary>
    public static global::System.Collections.Generic.IList<PlaceSearchIndexView> ReadList(global::System.IO.Stream stream, SchemaModel schema)
    {
        if (stream == null)
        {
            throw new global::System.ArgumentNullException("stream");
        }

        if (schema == null)
        {
            throw new global::System.ArgumentNullException("schema");
        }

        // Skips the marker byte written by Write.
        stream.ReadByte();
        using SchemaStreamReader reader = new SchemaStreamReader(stream);
        // The row count for the returned list comes from here.
        int entryCount = reader.ReadVarUInt();
        PlaceSearchIndex sourceIndex = PlaceSearchIndex.Read(reader, schema);
        return new ChunkList<PlaceSearchIndexView, PlaceSearchIndex>(sourceIndex, new Segment(0, entryCount));
    }

    /// <summary>
    /// Gives a count only for lists returned by ReadList; other lists give 0.
    /// </summary>
    public static int GetCount(global::System.Collections.Generic.IList<PlaceSearchIndexView> list)
    {
        ChunkList<PlaceSearchIndexView, PlaceSearchIndex> chunkList = list as ChunkList<PlaceSearchIndexView, PlaceSearchIndex>;
        if (chunkList != null)
        {
            return chunkList.SourceCount();
        }

        return 0;
    }

    public static PlaceSearchIndex CreateEmpty()
    {
        // No parent lists, so AddEntry updates only this index.
        global::System.Collections.Generic.IList<int>[] noLengthsToUpdate = new global::System.Collections.Generic.IList<int>[0];
        return PlaceSearchIndex.Create(noLengthsToUpdate);
    }
}
/// <summary>
/// Holds one byte blob per entry with ranges into a flat byte column; it has no entry count or
/// version, and it offers WriteContents but no Write method.
/// </summary>
internal class AddressRange : MessageBase
{
    internal global::System.Collections.Generic.IList<Segment> BlobRanges;

    internal VectorKind BlobKind;

    internal global::System.Collections.Generic.IList<byte> BlobData;

    private global::System.Collections.Generic.IList<int>[] lengthsToUpdate;

    private global::System.Collections.Generic.IList<int> blobLengths;

    /// <summary>
    /// 12 plus 8 per range and 1 per byte: 4 ranges over 30 bytes give 12 + 32 + 30 = 74.
    /// </summary>
    public override int ComputeSize()
    {
        int size = 12;
        if (BlobRanges != null)
        {
            size += BlobRanges.Count * 8;
        }

        if (BlobData != null)
        {
            size += BlobData.Count;
        }

        return size;
    }

    internal static AddressRange Read(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("AddressRange");
        AddressRange result = new AddressRange();
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable item in table.GetChildren())
            {
                int offset = reader.ReadVarUInt();
                reader.SkipBytes(offset);
            }
        }

        foreach (ModelField field in table.GetFields())
        {
            int fieldLength = reader.ReadVarUInt();
            // Only the "ByteAddressRange" label is decoded; any other field is skipped by its
            // length.
            if (field.GetLabel() == "ByteAddressRange")
            {
                result.BlobRanges = reader.ReadEncodedRangesChecked(out result.BlobKind);
                result.BlobData = reader.ReadDeltaByteArray();
            }
            else
            {
                reader.SkipBytes(fieldLength);
            }
        }

        return result;
    }

    internal void WriteContents(ColumnWriter writer)
    {
        writer.WriteNested(WriteByteAddressRange);
    }

    /// <summary>
    /// Parent lists passed here receive one increment per AddEntry.
    /// </summary>
    internal static AddressRange Create(params global::System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        return new AddressRange
        {
            lengthsToUpdate = lengthToUpdate,
            blobLengths = new global::System.Collections.Generic.List<int>(),
            BlobData = new global::System.Collections.Generic.List<byte>()
        };
    }

    /// <summary>
    /// Appends the blob bytes to BlobData and records their count; an empty blob still adds a
    /// zero-length entry.
    /// </summary>
    public void AddEntry(global::System.Collections.Generic.IList<byte> blob)
    {
        foreach (global::System.Collections.Generic.IList<int> lengths in lengthsToUpdate)
        {
            int index = lengths.Count - 1;
            lengths[index] = lengths[index] + 1;
        }

        for (int i = 0; i < blob.Count; i++)
        {
            BlobData.Add(blob[i]);
        }

        blobLengths.Add(blob.Count);
    }

    /// <summary>
    /// Converts the recorded lengths to BlobRanges and clears them, so AddEntry afterwards reaches
    /// a null list.
    /// </summary>
    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(blobLengths, out BlobRanges);
        blobLengths = null;
    }

    public AddressRange()
    {
    }

    private void WriteByteAddressRange(ColumnWriter writer)
    {
        writer.WriteSpanStarts(BlobRanges);
        writer.WriteBytes(BlobData);
    }
}
/// <summary>
/// Row view returning one entry's bytes from AddressRange.
/// </summary>
internal class AddressRangeView : ViewBase<AddressRange>
{
    public AddressRangeView()
    {
    }

    internal AddressRangeView(AddressRange source, int index)
        : base(source, index)
    {
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    private global::System.Collections.Generic.IList<byte> GetByteAddressRange()
    {
        // Without a byte column no row has a value.
        if (GetMessage().BlobData == null)
        {
            return null;
        }

        Segment segment = new Segment(0, 0);
        if (GetMessage().BlobKind == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().BlobKind == VectorKind.SingleRange)
        {
            segment = GetMessage().BlobRanges[0];
        }
        else if (GetMessage().BlobKind != VectorKind.Empty)
        {
            // Rows past the end of the per-row range list read as null.
            if (GetMessage().BlobRanges.Count <= GetRowIndex())
            {
                return null;
            }

            segment = GetMessage().BlobRanges[GetRowIndex()];
        }

        return new RangeList<byte>(GetMessage().BlobData, segment);
    }

    public global::System.Collections.Generic.IList<byte> ByteAddressRange()
    {
        return GetByteAddressRange();
    }

    public override string ToString()
    {
        global::System.Text.StringBuilder stringBuilder = new global::System.Text.StringBuilder();
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, "ByteAddressRange: {0}", (object)ViewBase<AddressRange>.FormatValue(GetByteAddressRange()));
        return stringBuilder.ToString();
    }
}
/// <summary>
/// Keeps its rings in a nested Ring2; RingRanges gives each polygon the slice of Ring rows that
/// belong to it.
/// </summary>
internal class Polygon : MessageBase
{
    internal global::System.Collections.Generic.IList<Segment> RingRanges;

    internal VectorKind RingKind;

    /// <summary>
    /// Ring storage shared by all polygons; each Ring2 row is one ring.
    /// </summary>
    public Ring2 Ring;

    private global::System.Collections.Generic.IList<int>[] lengthsToUpdate;

    /// <summary>
    /// Ring count per polygon, raised by Ring.AddPoints because Create hands this list to Ring2 as
    /// its parent counts.
    /// </summary>
    private global::System.Collections.Generic.IList<int> ringLengths;

    public override int ComputeSize()
    {
        int size = 12;
        if (RingRanges != null)
        {
            size += RingRanges.Count * 8;
        }

        // The nested ring's own size is added to the polygon's.
        if (Ring != null)
        {
            size += Ring.ComputeSize();
        }

        return size;
    }

    internal static Polygon Read(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("Polygon");
        Polygon result = new Polygon();
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable item in table.GetChildren())
            {
                int offset = reader.ReadVarUInt();
                reader.SkipBytes(offset);
            }
        }

        foreach (ModelField field in table.GetFields())
        {
            int fieldLength = reader.ReadVarUInt();
            if (field.GetLabel() == "Ring")
            {
                // The ring ranges are followed directly by the nested Ring table, which Ring2.Read
                // decodes from the same reader.
                result.RingRanges = reader.ReadEncodedRangesChecked(out result.RingKind);
                result.Ring = Ring2.Read(reader, schema);
            }
            else
            {
                reader.SkipBytes(fieldLength);
            }
        }

        return result;
    }

    internal void WriteContents(ColumnWriter writer)
    {
        writer.WriteNested(WriteRing);
    }

    /// <summary>
    /// Passes ringLengths into Ring2.Create so every AddPoints on the ring counts toward the
    /// current polygon.
    /// </summary>
    internal static Polygon Create(params global::System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        Polygon polygon = new Polygon();
        polygon.lengthsToUpdate = lengthToUpdate;
        polygon.ringLengths = new global::System.Collections.Generic.List<int>();
        polygon.Ring = Ring2.Create(new global::System.Collections.Generic.IList<int>[1] { polygon.ringLengths });
        return polygon;
    }

    /// <summary>
    /// Opens a new polygon with zero rings that later Ring.AddPoints calls raise: AddEntry,
    /// AddPoints twice, AddEntry, AddPoints once leaves ringLengths as [2, 1].
    /// </summary>
    public void AddEntry()
    {
        foreach (global::System.Collections.Generic.IList<int> lengths in lengthsToUpdate)
        {
            int index = lengths.Count - 1;
            lengths[index] = lengths[index] + 1;
        }

        ringLengths.Add(0);
    }

    /// <summary>
    /// Polygon ranges are computed before the nested ring finishes its own; both have to be done
    /// before WriteContents.
    /// </summary>
    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(ringLengths, out RingRanges);
        ringLengths = null;
        Ring.Finish();
    }

    public Polygon()
    {
    }

    /// <summary>
    /// Ring data is written inline after the ring range starts, with no leading byte or count of
    /// its own.
    /// </summary>
    private void WriteRing(ColumnWriter writer)
    {
        writer.WriteSpanStarts(RingRanges);
        Ring.WriteContents(writer);
    }
}
/// <summary>
/// Row view over Polygon whose ring accessor returns ring views instead of raw values.
/// </summary>
internal class PolygonView : ViewBase<Polygon>
{
    public PolygonView()
    {
    }

    internal PolygonView(Polygon source, int index)
        : base(source, index)
    {
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    private global::System.Collections.Generic.IList<RingView> GetRingItems()
    {
        // A polygon without decoded Ring data has no rings.
        if (GetMessage().Ring == null)
        {
            return null;
        }

        Segment segment = new Segment(0, 0);
        if (GetMessage().RingKind == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().RingKind == VectorKind.SingleRange)
        {
            segment = GetMessage().RingRanges[0];
        }
        else if (GetMessage().RingKind != VectorKind.Empty)
        {
            // Rows beyond the ring range list give null.
            if (GetMessage().RingRanges.Count <= GetRowIndex())
            {
                return null;
            }

            segment = GetMessage().RingRanges[GetRowIndex()];
        }

        // Wraps the chosen slice of Ring rows as a list of RingView.
        return new ChunkList<RingView, Ring2>(GetMessage().Ring, segment);
    }

    public global::System.Collections.Generic.IList<RingView> RingItems()
    {
        return GetRingItems();
    }

    public override string ToString()
    {
        global::System.Text.StringBuilder stringBuilder = new global::System.Text.StringBuilder();
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, "Ring: {0}", (object)ViewBase<Polygon>.FormatValue(GetRingItems()));
        return stringBuilder.ToString();
    }
}
/// <summary>
/// Stores the points of many rings in two column pairs, Point and IsGenerated, each with ranges
/// into its own flat data list.
/// </summary>
internal class Ring2 : MessageBase
{
    internal global::System.Collections.Generic.IList<Segment> Points;

    internal VectorKind PointKind;

    /// <summary>
    /// Point data of all rings concatenated; each GridCell counts as 4 bytes in ComputeSize.
    /// </summary>
    internal global::System.Collections.Generic.IList<GridCell> PointData;

    internal global::System.Collections.Generic.IList<Segment> IsGeneratedRanges;

    internal VectorKind IsGeneratedKind;

    internal global::System.Collections.Generic.IList<bool> IsGeneratedData;

    private global::System.Collections.Generic.IList<int>[] lengthsToUpdate;

    /// <summary>
    /// Per-ring counts for each column, kept apart because AddPoints accepts point and flag lists
    /// of different lengths.
    /// </summary>
    private global::System.Collections.Generic.IList<int> pointLengths;

    private global::System.Collections.Generic.IList<int> isGeneratedLengths;

    /// <summary>
    /// 2 rings with 10 points and 10 flags give 12 + 16 + 40 + 16 + 10 = 94.
    /// </summary>
    public override int ComputeSize()
    {
        int size = 12;
        if (Points != null)
        {
            size += Points.Count * 8;
        }

        if (PointData != null)
        {
            size += PointData.Count * 4;
        }

        if (IsGeneratedRanges != null)
        {
            size += IsGeneratedRanges.Count * 8;
        }

        if (IsGeneratedData != null)
        {
            size += IsGeneratedData.Count;
        }

        return size;
    }

    internal static Ring2 Read(SchemaStreamReader reader, SchemaModel schema)
    {
        // The schema table for this class is looked up under the name "Ring".
        ModelTable table = schema.FindByName("Ring");
        Ring2 result = new Ring2();
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable item in table.GetChildren())
            {
                int offset = reader.ReadVarUInt();
                reader.SkipBytes(offset);
            }
        }

        foreach (ModelField field in table.GetFields())
        {
            int fieldLength = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
            case "Point":
                // Point ranges come before the point data; IsGenerated below follows the same
                // ranges-then-data order with ReadBoolArray.
                result.Points = reader.ReadEncodedRangesChecked(out result.PointKind);
                result.PointData = reader.ReadUShortPairs();
                break;
            case "IsGenerated":
                result.IsGeneratedRanges = reader.ReadEncodedRangesChecked(out result.IsGeneratedKind);
                result.IsGeneratedData = reader.ReadBoolArray();
                break;
            default:
                reader.SkipBytes(fieldLength);
                break;
            }
        }

        return result;
    }

    internal void WriteContents(ColumnWriter writer)
    {
        writer.WriteNested(WritePoints);
        writer.WriteNested(WriteIsGenerated);
    }

    internal static Ring2 Create(params global::System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        return new Ring2
        {
            lengthsToUpdate = lengthToUpdate,
            pointLengths = new global::System.Collections.Generic.List<int>(),
            PointData = new global::System.Collections.Generic.List<GridCell>(),
            isGeneratedLengths = new global::System.Collections.Generic.List<int>(),
            IsGeneratedData = new global::System.Collections.Generic.List<bool>()
        };
    }

    /// <summary>
    /// Adds one ring: raises parent counts once, then appends points and flags and records each
    /// list's own length.
    /// </summary>
    public void AddPoints(global::System.Collections.Generic.IList<GridCell> points, global::System.Collections.Generic.IList<bool> isGenerated)
    {
        foreach (global::System.Collections.Generic.IList<int> lengths in lengthsToUpdate)
        {
            int index = lengths.Count - 1;
            lengths[index] = lengths[index] + 1;
        }

        for (int i = 0; i < points.Count; i++)
        {
            PointData.Add(points[i]);
        }

        // Lengths are stored per column, so a ring with 5 points and 0 flags gets a point range of
        // 5 and a flag range of 0.
        pointLengths.Add(points.Count);
        for (int j = 0; j < isGenerated.Count; j++)
        {
            IsGeneratedData.Add(isGenerated[j]);
        }

        isGeneratedLengths.Add(isGenerated.Count);
    }

    /// <summary>
    /// Both length lists are turned into ranges with the same splitter and then cleared.
    /// </summary>
    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(pointLengths, out Points);
        pointLengths = null;
        splitter.ComputeRangesFromLengths(isGeneratedLengths, out IsGeneratedRanges);
        isGeneratedLengths = null;
    }

    public Ring2()
    {
    }

    /// <summary>
    /// Writes point range starts, then the points through WriteGridPoints.
    /// </summary>
    private void WritePoints(ColumnWriter writer)
    {
        writer.WriteSpanStarts(Points);
        writer.WriteGridPoints(PointData);
    }

    private void WriteIsGenerated(ColumnWriter writer)
    {
        writer.WriteSpanStarts(IsGeneratedRanges);
        writer.WriteBooleans(IsGeneratedData);
    }
}
/// <summary>
/// Row view over Ring2 returning one ring's points and flags as lists.
/// </summary>
internal class RingView : ViewBase<Ring2>
{
    public RingView()
    {
    }

    internal RingView(Ring2 source, int index)
        : base(source, index)
    {
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    private global::System.Collections.Generic.IList<GridCell> GetPoint()
    {
        if (GetMessage().PointData == null)
        {
            return null;
        }

        Segment segment = new Segment(0, 0);
        // OnePerRow maps the row to a single point at its own index.
        if (GetMessage().PointKind == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().PointKind == VectorKind.SingleRange)
        {
            segment = GetMessage().Points[0];
        }
        else if (GetMessage().PointKind != VectorKind.Empty)
        {
            // Rows past the end of Points read as null.
            if (GetMessage().Points.Count <= GetRowIndex())
            {
                return null;
            }

            segment = GetMessage().Points[GetRowIndex()];
        }

        return new RangeList<GridCell>(GetMessage().PointData, segment);
    }

    public global::System.Collections.Generic.IList<GridCell> Point()
    {
        return GetPoint();
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    private global::System.Collections.Generic.IList<bool> GetIsGenerated()
    {
        if (GetMessage().IsGeneratedData == null)
        {
            return null;
        }

        Segment segment = new Segment(0, 0);
        if (GetMessage().IsGeneratedKind == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().IsGeneratedKind == VectorKind.SingleRange)
        {
            segment = GetMessage().IsGeneratedRanges[0];
        }
        else if (GetMessage().IsGeneratedKind != VectorKind.Empty)
        {
            // Flags are sliced separately from points, so a row's flag count can differ from its
            // point count.
            if (GetMessage().IsGeneratedRanges.Count <= GetRowIndex())
            {
                return null;
            }

            segment = GetMessage().IsGeneratedRanges[GetRowIndex()];
        }

        return new RangeList<bool>(GetMessage().IsGeneratedData, segment);
    }

    public global::System.Collections.Generic.IList<bool> IsGenerated()
    {
        return GetIsGenerated();
    }

    public override string ToString()
    {
        global::System.Text.StringBuilder stringBuilder = new global::System.Text.StringBuilder();
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, "Point: {0}", (object)ViewBase<Ring2>.FormatValue(GetPoint()));
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, ", IsGenerated: {0}", (object)ViewBase<Ring2>.FormatValue(GetIsGenerated()));
        return stringBuilder.ToString();
    }
}
/// <summary>
/// Pairs one height per entry with rings kept in a nested Ring2.
/// </summary>
internal class Extrusion : MessageBase
{
    internal global::System.Collections.Generic.IList<Segment> RingRanges;

    internal VectorKind RingKind;

    public Ring2 Ring;

    /// <summary>
    /// One height per extrusion, added together with each new entry.
    /// </summary>
    internal global::System.Collections.Generic.IList<short> Heights;

    private global::System.Collections.Generic.IList<int>[] lengthsToUpdate;

    private global::System.Collections.Generic.IList<int> ringLengths;

    /// <summary>
    /// 2 extrusions with 2 ranges and a ring size of 94 give 12 + 16 + 4 + 94 = 126.
    /// </summary>
    public override int ComputeSize()
    {
        int size = 12;
        if (RingRanges != null)
        {
            size += RingRanges.Count * 8;
        }

        if (Heights != null)
        {
            size += Heights.Count * 2;
        }

        if (Ring != null)
        {
            size += Ring.ComputeSize();
        }

        return size;
    }

    internal static Extrusion Read(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("Extrusion");
        Extrusion result = new Extrusion();
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable item in table.GetChildren())
            {
                int offset = reader.ReadVarUInt();
                reader.SkipBytes(offset);
            }
        }

        foreach (ModelField field in table.GetFields())
        {
            int fieldLength = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
            // Ring ranges are read first, then the nested Ring table from the same reader.
            case "Ring":
                result.RingRanges = reader.ReadEncodedRangesChecked(out result.RingKind);
                result.Ring = Ring2.Read(reader, schema);
                break;
            case "Height":
                result.Heights = reader.ReadDeltaInt16Array();
                break;
            default:
                reader.SkipBytes(fieldLength);
                break;
            }
        }

        return result;
    }

    internal void WriteContents(ColumnWriter writer)
    {
        writer.WriteNested(WriteRing);
        writer.WriteNested(WriteHeight);
    }

    /// <summary>
    /// Like Polygon.Create, and also prepares the Heights list.
    /// </summary>
    internal static Extrusion Create(params global::System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        Extrusion extrusion = new Extrusion();
        extrusion.lengthsToUpdate = lengthToUpdate;
        extrusion.ringLengths = new global::System.Collections.Generic.List<int>();
        extrusion.Ring = Ring2.Create(new global::System.Collections.Generic.IList<int>[1] { extrusion.ringLengths });
        extrusion.Heights = new global::System.Collections.Generic.List<short>();
        return extrusion;
    }

    /// <summary>
    /// Adds an extrusion with its height and zero rings; the following Ring.AddPoints calls count
    /// toward it.
    /// </summary>
    public void AddHeight(short height)
    {
        foreach (global::System.Collections.Generic.IList<int> lengths in lengthsToUpdate)
        {
            int index = lengths.Count - 1;
            lengths[index] = lengths[index] + 1;
        }

        Heights.Add(height);
        ringLengths.Add(0);
    }

    /// <summary>
    /// Same order as Polygon: own ranges first, then Ring.Finish.
    /// </summary>
    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(ringLengths, out RingRanges);
        ringLengths = null;
        Ring.Finish();
    }

    public Extrusion()
    {
    }

    private void WriteRing(ColumnWriter writer)
    {
        writer.WriteSpanStarts(RingRanges);
        Ring.WriteContents(writer);
    }

    private void WriteHeight(ColumnWriter writer)
    {
        writer.WriteInt16s(Heights);
    }
}
/// <summary>
/// Row view over Extrusion giving its rings and height.
/// </summary>
internal class ExtrusionView : ViewBase<Extrusion>
{
    public ExtrusionView()
    {
    }

    internal ExtrusionView(Extrusion source, int index)
        : base(source, index)
    {
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    private global::System.Collections.Generic.IList<RingView> GetRings()
    {
        if (GetMessage().Ring == null)
        {
            return null;
        }

        Segment segment = new Segment(0, 0);
        if (GetMessage().RingKind == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().RingKind == VectorKind.SingleRange)
        {
            segment = GetMessage().RingRanges[0];
        }
        else if (GetMessage().RingKind != VectorKind.Empty)
        {
            // Rows past the range list give null, not an empty list.
            if (GetMessage().RingRanges.Count <= GetRowIndex())
            {
                return null;
            }

            segment = GetMessage().RingRanges[GetRowIndex()];
        }

        return new ChunkList<RingView, Ring2>(GetMessage().Ring, segment);
    }

    public global::System.Collections.Generic.IList<RingView> Rings()
    {
        return GetRings();
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public short Height()
    {
        if (GetMessage().Heights == null)
        {
            return 0;
        }

        // A short Heights column reads as 0 for the rows it lacks.
        if (GetMessage().Heights.Count <= GetRowIndex())
        {
            return 0;
        }

        return GetMessage().Heights[GetRowIndex()];
    }

    public override string ToString()
    {
        global::System.Text.StringBuilder stringBuilder = new global::System.Text.StringBuilder();
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, "Ring: {0}", (object)ViewBase<Extrusion>.FormatValue(GetRings()));
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, ", Height: {0}", (object)ViewBase<Extrusion>.FormatValue((object)Height()));
        return stringBuilder.ToString();
    }
}
/// <summary>
/// Extends the extrusion layout with one MortonPoint anchor per entry.
/// </summary>
internal class AnchoredExtrusion : MessageBase
{
    internal global::System.Collections.Generic.IList<Segment> RingRanges;

    internal VectorKind RingKind;

    public Ring2 Ring;

    internal global::System.Collections.Generic.IList<short> Heights;

    internal global::System.Collections.Generic.IList<MortonPoint> Anchors;

    private global::System.Collections.Generic.IList<int>[] lengthsToUpdate;

    private global::System.Collections.Generic.IList<int> ringLengths;

    /// <summary>
    /// Anchors count 8 bytes each: 2 entries with ranges 16, heights 4, anchors 16 and a ring of 94
    /// give 12 + 16 + 4 + 16 + 94 = 142.
    /// </summary>
    public override int ComputeSize()
    {
        int size = 12;
        if (RingRanges != null)
        {
            size += RingRanges.Count * 8;
        }

        if (Heights != null)
        {
            size += Heights.Count * 2;
        }

        if (Anchors != null)
        {
            size += Anchors.Count * 8;
        }

        if (Ring != null)
        {
            size += Ring.ComputeSize();
        }

        return size;
    }

    internal static AnchoredExtrusion Read(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("AnchoredExtrusion");
        AnchoredExtrusion result = new AnchoredExtrusion();
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable item in table.GetChildren())
            {
                int offset = reader.ReadVarUInt();
                reader.SkipBytes(offset);
            }
        }

        foreach (ModelField field in table.GetFields())
        {
            int fieldLength = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
            case "Ring":
                result.RingRanges = reader.ReadEncodedRangesChecked(out result.RingKind);
                result.Ring = Ring2.Read(reader, schema);
                break;
            case "Height":
                result.Heights = reader.ReadDeltaInt16Array();
                break;
            // Anchors are decoded with ReadUIntPairs.
            case "Anchor":
                result.Anchors = reader.ReadUIntPairs();
                break;
            default:
                reader.SkipBytes(fieldLength);
                break;
            }
        }

        return result;
    }

    internal void WriteContents(ColumnWriter writer)
    {
        writer.WriteNested(WriteRing);
        writer.WriteNested(WriteHeight);
        writer.WriteNested(WriteAnchor);
    }

    /// <summary>
    /// Like Extrusion.Create, and also prepares the Anchors list.
    /// </summary>
    internal static AnchoredExtrusion Create(params global::System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        AnchoredExtrusion extrusion = new AnchoredExtrusion();
        extrusion.lengthsToUpdate = lengthToUpdate;
        extrusion.ringLengths = new global::System.Collections.Generic.List<int>();
        extrusion.Ring = Ring2.Create(new global::System.Collections.Generic.IList<int>[1] { extrusion.ringLengths });
        extrusion.Heights = new global::System.Collections.Generic.List<short>();
        extrusion.Anchors = new global::System.Collections.Generic.List<MortonPoint>();
        return extrusion;
    }

    /// <summary>
    /// Heights, Anchors and ringLengths each gain one item per call, so they stay in step by row.
    /// </summary>
    public void AddEntry(short height, MortonPoint anchor)
    {
        foreach (global::System.Collections.Generic.IList<int> lengths in lengthsToUpdate)
        {
            int index = lengths.Count - 1;
            lengths[index] = lengths[index] + 1;
        }

        Heights.Add(height);
        Anchors.Add(anchor);
        ringLengths.Add(0);
    }

    /// <summary>
    /// Ring.Finish runs after the ring ranges are computed.
    /// </summary>
    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(ringLengths, out RingRanges);
        ringLengths = null;
        Ring.Finish();
    }

    public AnchoredExtrusion()
    {
    }

    private void WriteRing(ColumnWriter writer)
    {
        writer.WriteSpanStarts(RingRanges);
        Ring.WriteContents(writer);
    }

    private void WriteHeight(ColumnWriter writer)
    {
        writer.WriteInt16s(Heights);
    }

    /// <summary>
    /// Anchors are written by WriteCorners, the last of the three nested fields.
    /// </summary>
    private void WriteAnchor(ColumnWriter writer)
    {
        writer.WriteCorners(Anchors);
    }
}
