/*
 * Defines a region index made of three nested column tables: regions, per-language region names
 * and region sizes. Each table has a builder side and a row-view side. Building starts at
 * RegionIndex.Create, which wires each child table to a per-record counter list. Every record
 * needs AddRecord before the child Add calls for it, and Finish then turns the counts into row
 * segments for the index and for each child. WriteTo emits a version byte, the record count and
 * each column as a nested block, and the Read methods walk the schema's field order to decode the
 * same columns. Views resolve a row to a segment of a child table or of a flat value array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

internal class RegionIndex : MessageBase
{
    /// <summary>
    /// Number of AddRecord calls. It is written after the version byte and read back as the row
    /// count.
    /// </summary>
    internal int RecordCount;
    /// <summary>
    /// Per-record slices of RegionTable rows; the matching Kind field says how this list is to be
    /// read.
    /// </summary>
    internal IList<Segment> RegionRanges;
    internal VectorKind RegionRangesKind;
    public RegionTable RegionTable;
    internal IList<Segment> LanguageRanges;
    internal VectorKind LanguageRangesKind;
    public LanguageTable LanguageTable;
    internal IList<Segment> SizeRanges;
    internal VectorKind SizeRangesKind;
    public RegionSizeTable RegionSizeTable;
    /// <summary>
    /// Counters of parent tables that AddRecord increments. This is an empty array when Create is
    /// called with no arguments, as CreateEmpty does.
    /// </summary>
    private IList<int>[] lengthsToUpdate;
    /// <summary>
    /// Per-record child counts, each handed to the matching child table's Create. Finish sets them
    /// to null.
    /// </summary>
    private IList<int> regionCounts;
    private IList<int> languageCounts;
    private IList<int> sizeCounts;

    public override int ComputeSize() {
        // Each range segment costs 8 bytes; for example, three segments in each of the three range
        // lists add 3 × 3 × 8 = 72 bytes on top of the fixed 12, plus each child table's own
        // estimate.
        var size = 12;
        if (RegionRanges != null) size += (RegionRanges.Count * 8);
        if (LanguageRanges != null) size += (LanguageRanges.Count * 8);
        if (SizeRanges != null) size += (SizeRanges.Count * 8);
        if (RegionTable != null) size += RegionTable.ComputeSize();
        if (LanguageTable != null) size += LanguageTable.ComputeSize();
        if (RegionSizeTable != null) size += RegionSizeTable.ComputeSize();
        return size;
    }

    /// <summary>
    /// Reads fields in schema order because the stream is sequential. Each known field is a range
    /// list, whose kind is recorded, followed directly by its child table in the same block.
    /// Unknown fields are skipped by their length prefix, and child-table sections ahead of the
    /// fields are skipped the same way after a leading byte array.
    /// </summary>
    internal static RegionIndex ReadIndex(SchemaStreamReader reader, SchemaModel schema) {
        var table = schema.FindByName("RegionIndex");
        var value = new RegionIndex();
        if (table.HasChildTables()) {
            reader.ReadDeltaByteArray();
            foreach (var child in table.GetChildren()) {
                var length = reader.ReadVarUInt();
                reader.SkipBytes(length);
            }
        }
        foreach (var field in table.GetFields()) {
            var field_length = reader.ReadVarUInt();
            switch (field.GetLabel()) {
            case "Regions": {
                value.RegionRanges = reader.ReadEncodedRangesChecked(out value.RegionRangesKind);
                value.RegionTable = RegionTable.ReadRegions(reader, schema);
                break;
            }
            case "Languages": {
                value.LanguageRanges = reader.ReadEncodedRangesChecked(out value.LanguageRangesKind);
                value.LanguageTable = LanguageTable.ReadLanguages(reader, schema);
                break;
            }
            case "RegionSizes": {
                value.SizeRanges = reader.ReadEncodedRangesChecked(out value.SizeRangesKind);
                value.RegionSizeTable = RegionSizeTable.ReadSizes(reader, schema);
                break;
            }
            default: {
                reader.SkipBytes(field_length);
                break;
            }
            }
        }
        return value;
    }

    public void WriteTo(Stream output) {
        // Version byte that RegionIndexView.Read discards.
        output.WriteByte((byte)1);
        var writer = new PrimitiveArrayWriter(output);
        writer.WriteVarInt(RecordCount);
        RegisterWriters(writer);
    }

    /// <summary>
    /// Writes three blocks in this order, each a range list followed by its child table's columns.
    /// ReadIndex matches blocks by field label in schema order, so the two orders need to agree.
    /// </summary>
    internal void RegisterWriters(PrimitiveArrayWriter writer) {
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteRegions));
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteLanguages));
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteRegionSizes));
    }

    /// <summary>
    /// Shares each counter list with its child table. The child increments the list's last element
    /// as rows are added, so the list ends up holding how many child rows each record owns.
    /// </summary>
    internal static RegionIndex Create(params IList<int>[] lengthToUpdate) {
        var value = new RegionIndex();
        value.lengthsToUpdate = lengthToUpdate;
        value.regionCounts = new List<int>();
        value.RegionTable = RegionTable.Create(value.regionCounts);
        value.languageCounts = new List<int>();
        value.LanguageTable = LanguageTable.Create(value.languageCounts);
        value.sizeCounts = new List<int>();
        value.RegionSizeTable = RegionSizeTable.Create(value.sizeCounts);
        return value;
    }

    public void AddRecord() {
        // Credits this record to any parent's current record, then opens a zero counter in each
        // child list. The following AddRegion, AddLanguage and AddSize calls then land on this
        // record. Calling a child Add before the first AddRecord indexes an empty list and throws.
        foreach (var list in lengthsToUpdate) list[list.Count - 1]++;
        RecordCount++;
        regionCounts.Add(0);
        languageCounts.Add(0);
        sizeCounts.Add(0);
    }

    /// <summary>
    /// Run once, after the last record. Each counter list becomes a range list: counts 2, 0, 3
    /// describe records owning two, none and three child rows. The counters are then nulled, so a
    /// later AddRecord throws NullReferenceException.
    /// </summary>
    public void Finish() {
        var splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(regionCounts, out RegionRanges);
        regionCounts = null;
        splitter.ComputeRangesFromLengths(languageCounts, out LanguageRanges);
        languageCounts = null;
        splitter.ComputeRangesFromLengths(sizeCounts, out SizeRanges);
        sizeCounts = null;
        RegionTable.Finish();
        LanguageTable.Finish();
        RegionSizeTable.Finish();
    }

    public RegionIndex() {
    }

    /// <summary>
    /// Range list first, then the child's columns, all inside the block opened by WriteNested.
    /// </summary>
    private void WriteRegions(PrimitiveArrayWriter writer) {
        writer.WriteIndexSequence(RegionRanges);
        RegionTable.RegisterWriters(writer);
    }

    private void WriteLanguages(PrimitiveArrayWriter writer) {
        writer.WriteIndexSequence(LanguageRanges);
        LanguageTable.RegisterWriters(writer);
    }

    private void WriteRegionSizes(PrimitiveArrayWriter writer) {
        writer.WriteIndexSequence(SizeRanges);
        RegionSizeTable.WriteSizeEntries(writer);
    }
}

internal class RegionIndexView : ViewBase<RegionIndex>
{
    public RegionIndexView() {
    }

    internal RegionIndexView(RegionIndex message, int index) : base(message, index) {
    }

    /// <summary>
    /// Picks the slice of RegionTable rows owned by this row. OnePerRow means row n owns exactly
    /// child row n, so row 3 yields offset 3 and count 1. SingleRange shares the first segment with
    /// every row, and Empty keeps the zero-length segment at 0. Any other kind looks up this row's
    /// own segment and returns null if the range list is shorter than the row index.
    /// </summary>
    private IList<RegionRow> GetRegions() {
        if (GetMessage().RegionTable == null) return null;
        var index = new Segment(0, 0);
        if (GetMessage().RegionRangesKind == VectorKind.OnePerRow) {
            index.SetOffset(GetRowIndex());
            index.SetCount(1);
        } else if (GetMessage().RegionRangesKind == VectorKind.SingleRange) {
            index = GetMessage().RegionRanges[0];
        } else if (GetMessage().RegionRangesKind != VectorKind.Empty) {
            if (GetMessage().RegionRanges.Count <= GetRowIndex()) return null;
            index = GetMessage().RegionRanges[GetRowIndex()];
        }
        return new ChunkList<RegionRow, RegionTable>(GetMessage().RegionTable, index);
    }

    public IList<RegionRow> Regions() {
        return GetRegions();
    }

    /// <summary>
    /// Same segment selection as GetRegions, applied to the language ranges.
    /// </summary>
    private IList<LanguageRow> GetLanguages() {
        if (GetMessage().LanguageTable == null) return null;
        var index = new Segment(0, 0);
        if (GetMessage().LanguageRangesKind == VectorKind.OnePerRow) {
            index.SetOffset(GetRowIndex());
            index.SetCount(1);
        } else if (GetMessage().LanguageRangesKind == VectorKind.SingleRange) {
            index = GetMessage().LanguageRanges[0];
        } else if (GetMessage().LanguageRangesKind != VectorKind.Empty) {
            if (GetMessage().LanguageRanges.Count <= GetRowIndex()) return null;
            index = GetMessage().LanguageRanges[GetRowIndex()];
        }
        return new ChunkList<LanguageRow, LanguageTable>(GetMessage().LanguageTable, index);
    }

    public IList<LanguageRow> Languages() {
        return GetLanguages();
    }

    /// <summary>
    /// Same segment selection, applied to the size ranges.
    /// </summary>
    private IList<RegionSizeRow> GetRegionSizes() {
        if (GetMessage().RegionSizeTable == null) return null;
        var index = new Segment(0, 0);
        if (GetMessage().SizeRangesKind == VectorKind.OnePerRow) {
            index.SetOffset(GetRowIndex());
            index.SetCount(1);
        } else if (GetMessage().SizeRangesKind == VectorKind.SingleRange) {
            index = GetMessage().SizeRanges[0];
        } else if (GetMessage().SizeRangesKind != VectorKind.Empty) {
            if (GetMessage().SizeRanges.Count <= GetRowIndex()) return null;
            index = GetMessage().SizeRanges[GetRowIndex()];
        }
        return new ChunkList<RegionSizeRow, RegionSizeTable>(GetMessage().RegionSizeTable, index);
    }

    public IList<RegionSizeRow> RegionSizes() {
        return GetRegionSizes();
    }

    /// <summary>
    /// Renders each child list through FormatValue. A null list, from a missing table or a short
    /// range list, is passed on as it is.
    /// </summary>
    public override string ToString() {
        var _sb = new StringBuilder();
        _sb.AppendFormat(CultureInfo.InvariantCulture, "Regions: {0}", FormatValue(GetRegions()));
        _sb.AppendFormat(CultureInfo.InvariantCulture, ", Languages: {0}", FormatValue(GetLanguages()));
        _sb.AppendFormat(CultureInfo.InvariantCulture, ", RegionSizes: {0}", FormatValue(GetRegionSizes()));
        return _sb.ToString();
    }

    /// <summary>
    /// Discards the version byte, reads the record count and exposes rows 0 to count - 1 as views
    /// over the decoded index. ReadIndex returns before the reader is disposed.
    /// </summary>
    public static IList<RegionIndexView> Read(Stream stream, SchemaModel schema) {
        if (stream == null) throw new ArgumentNullException("stream");
        if (schema == null) throw new ArgumentNullException("schema");
        stream.ReadByte();
        using (var reader = new SchemaStreamReader(stream)) {
            var position = reader.ReadVarUInt();
            return new ChunkList<RegionIndexView, RegionIndex>(RegionIndex.ReadIndex(reader, schema), new Segment(0, position));
        }
    }

    /// <summary>
    /// Gives the record count of a list returned by Read; any other list, or null, gives 0.
    /// </summary>
    public static int GetRecordCount(IList<RegionIndexView> table) {
        var asTable = table as ChunkList<RegionIndexView, RegionIndex>;
        if (asTable != null) return asTable.SourceCount();
        return 0;
    }

    /// <summary>
    /// Root builder: with no parent counters, AddRecord only updates this index and its children.
    /// </summary>
    public static RegionIndex CreateEmpty() {
        return RegionIndex.Create();
    }
}

/// <summary>
/// Holds a data type, a version and a variable-length list of sizes for each entry. Sizes from all
/// entries share one flat array, which RegionSizeRanges slices per entry.
/// </summary>
internal class RegionSizeTable : MessageBase
{
    internal IList<int> DataTypes;
    internal IList<int> DataVersions;
    internal IList<Segment> RegionSizeRanges;
    internal VectorKind RegionSizeRangesKind;
    internal IList<int> RegionSizeValues;
    private IList<int>[] lengthsToUpdate;
    private IList<int> sizeCounts;

    public override int ComputeSize() {
        var size = 12;
        if (DataTypes != null) size += (DataTypes.Count * 4);
        if (DataVersions != null) size += (DataVersions.Count * 4);
        if (RegionSizeRanges != null) size += (RegionSizeRanges.Count * 8);
        if (RegionSizeValues != null) size += (RegionSizeValues.Count * 4);
        return size;
    }

    /// <summary>
    /// Decodes the schema entry named SizeEntry. The RegionSizeInKB field carries the range list
    /// followed by the flat value array; unknown fields are skipped by their length.
    /// </summary>
    internal static RegionSizeTable ReadSizes(SchemaStreamReader reader, SchemaModel schema) {
        var table = schema.FindByName("SizeEntry");
        var value = new RegionSizeTable();
        if (table.HasChildTables()) {
            reader.ReadDeltaByteArray();
            foreach (var child in table.GetChildren()) {
                var length = reader.ReadVarUInt();
                reader.SkipBytes(length);
            }
        }
        foreach (var field in table.GetFields()) {
            var field_length = reader.ReadVarUInt();
            switch (field.GetLabel()) {
            case "DataType": {
                value.DataTypes = reader.ReadDeltaInt32Array();
                break;
            }
            case "DataVersion": {
                value.DataVersions = reader.ReadDeltaInt32Array();
                break;
            }
            case "RegionSizeInKB": {
                value.RegionSizeRanges = reader.ReadEncodedRangesChecked(out value.RegionSizeRangesKind);
                value.RegionSizeValues = reader.ReadDeltaInt32Array();
                break;
            }
            default: {
                reader.SkipBytes(field_length);
                break;
            }
            }
        }
        return value;
    }

    /// <summary>
    /// Column blocks go out in the order DataType, DataVersion, RegionSizeInKB, matching the labels
    /// that ReadSizes decodes.
    /// </summary>
    internal void WriteSizeEntries(PrimitiveArrayWriter writer) {
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteDataTypes));
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteDataVersions));
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteRegionSizeValues));
    }

    internal static RegionSizeTable Create(params IList<int>[] lengthToUpdate) {
        var value = new RegionSizeTable();
        value.lengthsToUpdate = lengthToUpdate;
        value.DataTypes = new List<int>();
        value.DataVersions = new List<int>();
        value.sizeCounts = new List<int>();
        value.RegionSizeValues = new List<int>();
        return value;
    }

    /// <summary>
    /// Appends one entry: its sizes go onto the shared flat array and their count into sizeCounts,
    /// which Finish turns into ranges. Entries with 2 and 3 sizes leave five values and counts 2,
    /// 3. Only a table from Create has the counter lists this needs.
    /// </summary>
    public void AddSize(int dataType, int dataVersion, IList<int> regionSizes) {
        foreach (var list in lengthsToUpdate) list[list.Count - 1]++;
        DataTypes.Add(dataType);
        DataVersions.Add(dataVersion);
        ((List<int>)RegionSizeValues).AddRange(regionSizes);
        sizeCounts.Add(regionSizes.Count);
    }

    internal void Finish() {
        var splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(sizeCounts, out RegionSizeRanges);
        sizeCounts = null;
    }

    public RegionSizeTable() {
    }

    private void WriteDataTypes(PrimitiveArrayWriter writer) {
        writer.WriteInt32Sequence(DataTypes);
    }

    private void WriteDataVersions(PrimitiveArrayWriter writer) {
        writer.WriteInt32Sequence(DataVersions);
    }

    private void WriteRegionSizeValues(PrimitiveArrayWriter writer) {
        writer.WriteIndexSequence(RegionSizeRanges);
        writer.WriteInt32Sequence(RegionSizeValues);
    }
}

internal class RegionSizeRow : ViewBase<RegionSizeTable>
{
    public RegionSizeRow() {
    }

    internal RegionSizeRow(RegionSizeTable message, int index) : base(message, index) {
    }

    /// <summary>
    /// A missing column or an out-of-range row reads as 0.
    /// </summary>
    public int GetDataType() {
        if (GetMessage().DataTypes == null) return 0;
        if (GetMessage().DataTypes.Count <= GetRowIndex()) return 0;
        return GetMessage().DataTypes[GetRowIndex()];
    }

    public int GetDataVersion() {
        if (GetMessage().DataVersions == null) return 0;
        if (GetMessage().DataVersions.Count <= GetRowIndex()) return 0;
        return GetMessage().DataVersions[GetRowIndex()];
    }

    /// <summary>
    /// Slices the flat size array using the same OnePerRow, SingleRange, Empty and per-row segment
    /// rules as the index views.
    /// </summary>
    private IList<int> GetRegionSizeValues() {
        if (GetMessage().RegionSizeValues == null) return null;
        var index = new Segment(0, 0);
        if (GetMessage().RegionSizeRangesKind == VectorKind.OnePerRow) {
            index.SetOffset(GetRowIndex());
            index.SetCount(1);
        } else if (GetMessage().RegionSizeRangesKind == VectorKind.SingleRange) {
            index = GetMessage().RegionSizeRanges[0];
        } else if (GetMessage().RegionSizeRangesKind != VectorKind.Empty) {
            if (GetMessage().RegionSizeRanges.Count <= GetRowIndex()) return null;
            index = GetMessage().RegionSizeRanges[GetRowIndex()];
        }
        return new RangeList<int>(GetMessage().RegionSizeValues, index);
    }

    public IList<int> RegionSizeValues() {
        return GetRegionSizeValues();
    }

    public override string ToString() {
        var _sb = new StringBuilder();
        _sb.AppendFormat(CultureInfo.InvariantCulture, "DataType: {0}", FormatValue(GetDataType()));
        _sb.AppendFormat(CultureInfo.InvariantCulture, ", DataVersion: {0}", FormatValue(GetDataVersion()));
        _sb.AppendFormat(CultureInfo.InvariantCulture, ", RegionSizeInKB: {0}", FormatValue(GetRegionSizeValues()));
        return _sb.ToString();
    }
}

/// <summary>
/// Holds language ids, each with its list of region names. The names of all languages are pooled
/// and, in Finish, stored as blocks over one shared character array.
/// </summary>
internal class LanguageTable : MessageBase
{
    internal IList<int> LanguageIds;
    internal IList<Segment> NameRanges;
    internal VectorKind NameRangesKind;
    internal IList<Segment> NameBlocks;
    internal VectorKind NameBlocksKind;
    /// <summary>
    /// Characters of all the names; NameBlocks index into this array.
    /// </summary>
    internal char[] NameChars;
    private IList<int>[] lengthsToUpdate;
    private IList<string> names;
    private IList<int> nameCounts;

    public override int ComputeSize() {
        var size = 12;
        if (LanguageIds != null) size += (LanguageIds.Count * 4);
        if (NameRanges != null) size += (NameRanges.Count * 8);
        if (NameBlocks != null) size += (NameBlocks.Count * 8);
        // Each character costs 2 bytes, the size of a UTF-16 char.
        if (NameChars != null) size += (NameChars.Length * 2);
        return size;
    }

    internal static LanguageTable ReadLanguages(SchemaStreamReader reader, SchemaModel schema) {
        var table = schema.FindByName("LanguageEntry");
        var value = new LanguageTable();
        if (table.HasChildTables()) {
            reader.ReadDeltaByteArray();
            foreach (var child in table.GetChildren()) {
                var length = reader.ReadVarUInt();
                reader.SkipBytes(length);
            }
        }
        foreach (var field in table.GetFields()) {
            var field_length = reader.ReadVarUInt();
            switch (field.GetLabel()) {
            case "LanguageId": {
                value.LanguageIds = reader.ReadDeltaInt32Array();
                break;
            }
            case "RegionNames": {
                value.NameRanges = reader.ReadEncodedRangesChecked(out value.NameRangesKind);
                // Name data comes as three consecutive parts: the per-language range list, the
                // block list, then the characters.
                value.NameBlocks = reader.ReadRangeOrSingle(out value.NameBlocksKind);
                value.NameChars = reader.ReadDeltaCharArray();
                break;
            }
            default: {
                reader.SkipBytes(field_length);
                break;
            }
            }
        }
        return value;
    }

    internal void RegisterWriters(PrimitiveArrayWriter writer) {
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteLanguageIds));
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteRegionNames));
    }

    internal static LanguageTable Create(params IList<int>[] lengthToUpdate) {
        var value = new LanguageTable();
        value.lengthsToUpdate = lengthToUpdate;
        value.LanguageIds = new List<int>();
        value.nameCounts = new List<int>();
        value.names = new List<string>();
        return value;
    }

    /// <summary>
    /// Region names are pooled into one list and counted per language. The strings only become
    /// blocks and characters in Finish.
    /// </summary>
    public void AddLanguage(int languageId, IList<string> regionNames) {
        foreach (var list in lengthsToUpdate) list[list.Count - 1]++;
        LanguageIds.Add(languageId);
        ((List<string>)names).AddRange(regionNames);
        nameCounts.Add(regionNames.Count);
    }

    /// <summary>
    /// SplitSharedPrefixes turns the pooled names into blocks and characters, then the per-language
    /// counts become NameRanges. Both source lists are nulled, so a later AddLanguage throws.
    /// </summary>
    internal void Finish() {
        var splitter = new PrefixSplitter();
        splitter.SplitSharedPrefixes(names, out NameBlocks, out NameChars);
        names = null;
        splitter.ComputeRangesFromLengths(nameCounts, out NameRanges);
        nameCounts = null;
    }

    public LanguageTable() {
    }

    private void WriteLanguageIds(PrimitiveArrayWriter writer) {
        writer.WriteInt32Sequence(LanguageIds);
    }

    private void WriteRegionNames(PrimitiveArrayWriter writer) {
        writer.WriteIndexSequence(NameRanges);
        // The block list is written with the flag false and is read back by ReadRangeOrSingle,
        // unlike the plain range list before it.
        writer.WriteIndexSequenceWithMode(NameBlocks, false);
        writer.WriteCharSequence(NameChars);
    }
}

internal class LanguageRow : ViewBase<LanguageTable>
{
    public LanguageRow() {
    }

    internal LanguageRow(LanguageTable message, int index) : base(message, index) {
    }

    public int GetLanguageId() {
        if (GetMessage().LanguageIds == null) return 0;
        if (GetMessage().LanguageIds.Count <= GetRowIndex()) return 0;
        return GetMessage().LanguageIds[GetRowIndex()];
    }

    /// <summary>
    /// Checks NameBlocks rather than NameChars. The row's segment selects which blocks belong to
    /// this language, and StringSegmentList receives those blocks, the shared characters and that
    /// segment.
    /// </summary>
    private IList<string> GetRegionNames() {
        if (GetMessage().NameBlocks == null) return null;
        var index = new Segment(0, 0);
        if (GetMessage().NameRangesKind == VectorKind.OnePerRow) {
            index.SetOffset(GetRowIndex());
            index.SetCount(1);
        } else if (GetMessage().NameRangesKind == VectorKind.SingleRange) {
            index = GetMessage().NameRanges[0];
        } else if (GetMessage().NameRangesKind != VectorKind.Empty) {
            if (GetMessage().NameRanges.Count <= GetRowIndex()) return null;
            index = GetMessage().NameRanges[GetRowIndex()];
        }
        return new StringSegmentList(GetMessage().NameBlocks, GetMessage().NameChars, index);
    }

    public IList<string> RegionNames() {
        return GetRegionNames();
    }

    public override string ToString() {
        var _sb = new StringBuilder();
        _sb.AppendFormat(CultureInfo.InvariantCulture, "LanguageId: {0}", FormatValue(GetLanguageId()));
        _sb.AppendFormat(CultureInfo.InvariantCulture, ", RegionNames: {0}", FormatValue(GetRegionNames()));
        return _sb.ToString();
    }
}

/// <summary>
/// Holds one row per region with its parent id, two short positions and a variable number of grid
/// ids. The grid ids sit in one flat array that RegionGridRanges slices.
/// </summary>
internal class RegionTable : MessageBase
{
    internal IList<int> RegionIds;
    internal IList<int> ParentRegionIds;
    /// <summary>
    /// NamePositions and SizePositions are 16-bit, so ComputeSize counts 2 bytes each and they are
    /// read and written as Int16 sequences.
    /// </summary>
    internal IList<short> NamePositions;
    internal IList<short> SizePositions;
    internal IList<Segment> RegionGridRanges;
    internal VectorKind RegionGridRangesKind;
    internal IList<int> RegionGrids;
    private IList<int>[] lengthsToUpdate;
    private IList<int> gridCounts;

    public override int ComputeSize() {
        var size = 12;
        if (RegionIds != null) size += (RegionIds.Count * 4);
        if (ParentRegionIds != null) size += (ParentRegionIds.Count * 4);
        if (NamePositions != null) size += (NamePositions.Count * 2);
        if (SizePositions != null) size += (SizePositions.Count * 2);
        if (RegionGridRanges != null) size += (RegionGridRanges.Count * 8);
        if (RegionGrids != null) size += (RegionGrids.Count * 4);
        return size;
    }

    /// <summary>
    /// Decodes the schema entry named RegionIndexEntry field by field in schema order. RegionGrids
    /// holds its range list followed by the flat grid array.
    /// </summary>
    internal static RegionTable ReadRegions(SchemaStreamReader reader, SchemaModel schema) {
        var table = schema.FindByName("RegionIndexEntry");
        var value = new RegionTable();
        if (table.HasChildTables()) {
            reader.ReadDeltaByteArray();
            foreach (var child in table.GetChildren()) {
                var length = reader.ReadVarUInt();
                reader.SkipBytes(length);
            }
        }
        foreach (var field in table.GetFields()) {
            var field_length = reader.ReadVarUInt();
            switch (field.GetLabel()) {
            case "RegionId": {
                value.RegionIds = reader.ReadDeltaInt32Array();
                break;
            }
            case "ParentRegionId": {
                value.ParentRegionIds = reader.ReadDeltaInt32Array();
                break;
            }
            case "NamePosition": {
                value.NamePositions = reader.ReadDeltaInt16Array();
                break;
            }
            case "SizePosition": {
                value.SizePositions = reader.ReadDeltaInt16Array();
                break;
            }
            case "RegionGrids": {
                value.RegionGridRanges = reader.ReadEncodedRangesChecked(out value.RegionGridRangesKind);
                value.RegionGrids = reader.ReadDeltaInt32Array();
                break;
            }
            default: {
                reader.SkipBytes(field_length);
                break;
            }
            }
        }
        return value;
    }

    internal void RegisterWriters(PrimitiveArrayWriter writer) {
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteRegionIds));
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteParentRegionIds));
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteNamePositions));
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteSizePositions));
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteRegionGrids));
    }

    internal static RegionTable Create(params IList<int>[] lengthToUpdate) {
        var value = new RegionTable();
        value.lengthsToUpdate = lengthToUpdate;
        value.RegionIds = new List<int>();
        value.ParentRegionIds = new List<int>();
        value.NamePositions = new List<short>();
        value.SizePositions = new List<short>();
        value.gridCounts = new List<int>();
        value.RegionGrids = new List<int>();
        return value;
    }

    /// <summary>
    /// Appends the region's scalar columns and its grid ids. The count of grid ids becomes this
    /// region's range in Finish: regions with 1 and 4 grids give counts 1, 4 over five flat values.
    /// </summary>
    public void AddRegion(int RegionId, int ParentRegionId, short NamePosition, short SizePosition, IList<int> RegionGridId) {
        foreach (var list in lengthsToUpdate) list[list.Count - 1]++;
        RegionIds.Add(RegionId);
        ParentRegionIds.Add(ParentRegionId);
        NamePositions.Add(NamePosition);
        SizePositions.Add(SizePosition);
        ((List<int>)RegionGrids).AddRange(RegionGridId);
        gridCounts.Add(RegionGridId.Count);
    }

    /// <summary>
    /// Converts the grid counts to ranges and drops the counter list, so a later AddRegion throws.
    /// </summary>
    internal void Finish() {
        var splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(gridCounts, out RegionGridRanges);
        gridCounts = null;
    }

    public RegionTable() {
    }

    private void WriteRegionIds(PrimitiveArrayWriter writer) {
        writer.WriteInt32Sequence(RegionIds);
    }

    private void WriteParentRegionIds(PrimitiveArrayWriter writer) {
        writer.WriteInt32Sequence(ParentRegionIds);
    }

    private void WriteNamePositions(PrimitiveArrayWriter writer) {
        writer.WriteInt16Sequence(NamePositions);
    }

    private void WriteSizePositions(PrimitiveArrayWriter writer) {
        writer.WriteInt16Sequence(SizePositions);
    }

    private void WriteRegionGrids(PrimitiveArrayWriter writer) {
        writer.WriteIndexSequence(RegionGridRanges);
        writer.WriteInt32Sequence(RegionGrids);
    }
}

internal class RegionRow : ViewBase<RegionTable>
{
    public RegionRow() {
    }

    internal RegionRow(RegionTable message, int index) : base(message, index) {
    }

    /// <summary>
    /// A missing column or a row beyond its end reads as 0.
    /// </summary>
    public int GetRegionId() {
        if (GetMessage().RegionIds == null) return 0;
        if (GetMessage().RegionIds.Count <= GetRowIndex()) return 0;
        return GetMessage().RegionIds[GetRowIndex()];
    }

    public int GetParentRegionId() {
        if (GetMessage().ParentRegionIds == null) return 0;
        if (GetMessage().ParentRegionIds.Count <= GetRowIndex()) return 0;
        return GetMessage().ParentRegionIds[GetRowIndex()];
    }

    public short GetNamePosition() {
        if (GetMessage().NamePositions == null) return 0;
        if (GetMessage().NamePositions.Count <= GetRowIndex()) return 0;
        return GetMessage().NamePositions[GetRowIndex()];
    }

    public short GetSizePosition() {
        if (GetMessage().SizePositions == null) return 0;
        if (GetMessage().SizePositions.Count <= GetRowIndex()) return 0;
        return GetMessage().SizePositions[GetRowIndex()];
    }

    /// <summary>
    /// Same segment rules as the other views, returning a slice of the flat grid ids.
    /// </summary>
    private IList<int> GetRegionGrids() {
        if (GetMessage().RegionGrids == null) return null;
        var index = new Segment(0, 0);
        if (GetMessage().RegionGridRangesKind == VectorKind.OnePerRow) {
            index.SetOffset(GetRowIndex());
            index.SetCount(1);
        } else if (GetMessage().RegionGridRangesKind == VectorKind.SingleRange) {
            index = GetMessage().RegionGridRanges[0];
        } else if (GetMessage().RegionGridRangesKind != VectorKind.Empty) {
            if (GetMessage().RegionGridRanges.Count <= GetRowIndex()) return null;
            index = GetMessage().RegionGridRanges[GetRowIndex()];
        }
        return new RangeList<int>(GetMessage().RegionGrids, index);
    }

    public IList<int> RegionGrids() {
        return GetRegionGrids();
    }

    public override string ToString() {
        var _sb = new StringBuilder();
        _sb.AppendFormat(CultureInfo.InvariantCulture, "RegionId: {0}", FormatValue(GetRegionId()));
        _sb.AppendFormat(CultureInfo.InvariantCulture, ", ParentRegionId: {0}", FormatValue(GetParentRegionId()));
        _sb.AppendFormat(CultureInfo.InvariantCulture, ", NamePosition: {0}", FormatValue(GetNamePosition()));
        _sb.AppendFormat(CultureInfo.InvariantCulture, ", SizePosition: {0}", FormatValue(GetSizePosition()));
        _sb.AppendFormat(CultureInfo.InvariantCulture, ", RegionGrids: {0}", FormatValue(GetRegionGrids()));
        return _sb.ToString();
    }
}
