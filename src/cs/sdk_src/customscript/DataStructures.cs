/*
 * Holds plain copies of rows read from table views and turns them back into table bytes. A row or
 * view is handed to a constructor, which calls CopyFrom to copy each field; list fields are
 * rebuilt as new lists, with a null source becoming an empty list. WriteTo adds one entry's fields
 * to a table builder, and each static ToBytes fills a fresh empty builder from a sequence of
 * entries, finishes it and copies it out through a MemoryStream. LayoutEntry owns lists of
 * RegionEntry, LanguageEntry and DataEntry and writes each into a matching sub-table of its
 * builder. Equality compares every field, and hash codes mix the fields with a shift-and-xor step,
 * counting lists only by length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Value holder for one chunk header row, compared field by field rather than by reference.
/// </summary>
internal class GridEntry : SerializableObject
{
    private int gridIdField;
    private int sizeField;
    private short schemaIdField;

    public int GetGridId()
    {
        return gridIdField;
    }

    public void SetGridId(int value)
    {
        gridIdField = value;
    }

    public int GetSize()
    {
        return sizeField;
    }

    public void SetSize(int value)
    {
        sizeField = value;
    }

    public short GetSchemaId()
    {
        return schemaIdField;
    }

    public void SetSchemaId(short value)
    {
        schemaIdField = value;
    }

    public GridEntry() { }

    public GridEntry(FullChunkHeaderList brow)
    {
        CopyFrom(brow);
    }

    /// <summary>
    /// Overwrites all three fields, so an existing entry can be refilled from another row.
    /// </summary>
    internal void CopyFrom(FullChunkHeaderList brow)
    {
        SetGridId(brow.GridId());
        SetSize(brow.Size());
        SetSchemaId(brow.SchemaId());
    }

    /// <summary>
    /// Writes the data from this object into the table builder.
    /// </summary>
    /// <param name="bform"> The table builder. </param>
    public void WriteTo(FullChunkHeaderEntry bform)
    {
        // Adds one row to the builder, in the order grid id, size, schema id.
        bform.Add(GetGridId(), GetSize(), GetSchemaId());
    }

    public override void Accept(PropertyWriter writer)
    {
        // Property names are string literals, so renaming a getter leaves the written names
        // unchanged.
        writer.WriteProperty(this, "GridId", GetGridId());
        writer.WriteProperty(this, "Size", GetSize());
        writer.WriteProperty(this, "SchemaId", GetSchemaId());
    }

    /// <summary>
    /// Serializes a list of GridEntry objects into bytes.
    /// </summary>
    /// <param name="gridCutCs_List"></param>
    /// <returns></returns>
    public static byte[] ToBytes(IEnumerable<GridEntry> gridCutCs_List)
    {
        // The empty builder comes from a static on the view type; an empty input sequence still
        // produces the bytes of a finished table with no rows.
        FullChunkHeaderEntry gridTable_w = FullChunkHeaderList.CreateEmpty();
        foreach (GridEntry gridCutCs in gridCutCs_List)
            gridCutCs.WriteTo(gridTable_w);
        // Finish runs once, after the last row is added and before the builder is written to the
        // stream.
        gridTable_w.Finish();
        using (MemoryStream ms = new MemoryStream())
        {
            gridTable_w.WriteTo(ms);
            // ToArray copies the stream's contents into a new array, which stays usable after the
            // stream is disposed.
            return ms.ToArray();
        }
    }

    public override bool Equals(object thatObject)
    {
        // The as cast yields null for null or for any object that is not a GridEntry, and the
        // typed overload returns false for that.
        return Equals(thatObject as GridEntry);
    }

    private bool Equals(GridEntry that)
    {
        // Casting to object makes this a reference null check; comparing with the overloaded ==
        // here would call back into the operator.
        if ((object)that == null)
            return false;

        if (!EqualityHelper.ValueEquals(GetGridId(), that.GetGridId()))
            return false;

        if (!EqualityHelper.ValueEquals(GetSize(), that.GetSize()))
            return false;

        if (!EqualityHelper.ValueEquals(GetSchemaId(), that.GetSchemaId()))
            return false;

        return true;
    }

    public override int GetHashCode()
    {
        // With GridId 1 the first mix gives 1 << 11 = 2048; xoring Size 2 gives 2050, and the next
        // mix gives 2050 << 11 = 4198400, since 2050 >> 21 is 0.
        int hash = 0;

        hash = hash ^ GetGridId().GetHashCode();
        // The right shift on int is arithmetic, so a negative hash fills its top bits with ones
        // instead of rotating.
        hash = (hash << 11) ^ (hash >> 21);
        hash = hash ^ GetSize().GetHashCode();
        hash = (hash << 11) ^ (hash >> 21);
        hash = hash ^ GetSchemaId().GetHashCode();
        hash = (hash << 11) ^ (hash >> 21);

        return hash;
    }

    //=====
    // Static methods...

    public static bool operator ==(GridEntry a, GridEntry b)
    {
        // If a is null, equal only when b is null too.
        if ((object)a == null)
        {
            return (object)b == null;
        }

        // The cast to object routes the call through the virtual override rather than the private
        // typed overload.
        return a.Equals((object)b);
    }

    public static bool operator !=(GridEntry a, GridEntry b)
    {
        return !(a == b);
    }
}

/// <summary>
/// Groups the regions, languages and region sizes of one record of the region index.
/// </summary>
internal class LayoutEntry : SerializableObject
{
    /// <summary>
    /// The three lists stay null after the parameterless constructor until a setter or CopyFrom
    /// fills them.
    /// </summary>
    private List<RegionEntry> regionsField;
    private List<LanguageEntry> languagesField;
    private List<DataEntry> regionSizesField;

    public List<RegionEntry> GetRegions()
    {
        return regionsField;
    }

    public void SetRegions(List<RegionEntry> value)
    {
        regionsField = value;
    }

    public List<LanguageEntry> GetLanguages()
    {
        return languagesField;
    }

    public void SetLanguages(List<LanguageEntry> value)
    {
        languagesField = value;
    }

    public List<DataEntry> GetRegionSizes()
    {
        return regionSizesField;
    }

    public void SetRegionSizes(List<DataEntry> value)
    {
        regionSizesField = value;
    }

    public LayoutEntry() { }

    public LayoutEntry(RegionIndexView brow)
    {
        CopyFrom(brow);
    }

    internal void CopyFrom(RegionIndexView brow)
    {
        // Each row is wrapped in a new entry; a null list from the view becomes an empty list, so
        // all three fields are non-null afterwards.
        SetRegions((brow.Regions() ?? new List<RegionRow>()).Select(v => new RegionEntry(v)).ToList());
        SetLanguages((brow.Languages() ?? new List<LanguageRow>()).Select(v => new LanguageEntry(v)).ToList());
        SetRegionSizes((brow.RegionSizes() ?? new List<RegionSizeRow>()).Select(v => new DataEntry(v)).ToList());
    }

    public void WriteTo(RegionIndex bform)
    {
        // The record is added before any child rows are written into the three sub-tables of the
        // builder.
        bform.AddRecord();

        // ForEach requires the list to be non-null; an entry built with the parameterless
        // constructor and never filled would throw here.
        GetRegions().ForEach(i => i.WriteTo(bform.RegionTable));
        GetLanguages().ForEach(i => i.WriteTo(bform.LanguageTable));
        GetRegionSizes().ForEach(i => i.WriteTo(bform.RegionSizeTable));
    }

    public override void Accept(PropertyWriter writer)
    {
        writer.WriteProperty(this, "Regions", GetRegions());
        writer.WriteProperty(this, "Languages", GetLanguages());
        writer.WriteProperty(this, "RegionSizes", GetRegionSizes());
    }

    public static byte[] ToBytes(IEnumerable<LayoutEntry> gridLocCutCs_List)
    {
        // Same pattern as the other ToBytes: one WriteTo per entry, then Finish, then a copy
        // through a MemoryStream.
        RegionIndex gridTable_w = RegionIndexView.CreateEmpty();
        foreach (LayoutEntry gridLocCutCs in gridLocCutCs_List)
            gridLocCutCs.WriteTo(gridTable_w);
        gridTable_w.Finish();
        using (MemoryStream ms = new MemoryStream())
        {
            gridTable_w.WriteTo(ms);
            return ms.ToArray();
        }
    }

    public override bool Equals(object thatObject)
    {
        return Equals(thatObject as LayoutEntry);
    }

    private bool Equals(LayoutEntry that)
    {
        if ((object)that == null)
            return false;

        // Each nested list is compared by sequence, so nested entries are compared using their own
        // Equals.
        if (!EqualityHelper.SequenceEquals(GetRegions(), that.GetRegions()))
            return false;

        if (!EqualityHelper.SequenceEquals(GetLanguages(), that.GetLanguages()))
            return false;

        if (!EqualityHelper.SequenceEquals(GetRegionSizes(), that.GetRegionSizes()))
            return false;

        return true;
    }

    public override int GetHashCode()
    {
        int hash = 0;

        // Only list lengths enter the hash; lists that differ only in content hash alike. Counts
        // 1, 0, 0 give 2048, then 4194304, then 2, because 4194304 << 11 overflows to 0 while
        // 4194304 >> 21 is 2.
        hash = hash ^ GetRegions().Count;
        hash = (hash << 11) ^ (hash >> 21);
        hash = hash ^ GetLanguages().Count;
        hash = (hash << 11) ^ (hash >> 21);
        hash = hash ^ GetRegionSizes().Count;
        hash = (hash << 11) ^ (hash >> 21);

        return hash;
    }


    //=====
    // Static methods...

    public static bool operator ==(LayoutEntry a, LayoutEntry b)
    {
        // If a is null, equal only when b is null too.
        if ((object)a == null)
        {
            return (object)b == null;
        }

        return a.Equals((object)b);
    }

    public static bool operator !=(LayoutEntry a, LayoutEntry b)
    {
        return !(a == b);
    }
}

/// <summary>
/// Value holder for a single chunk id.
/// </summary>
internal class ChunkEntry : SerializableObject
{
    private int chunkIdField;

    public int GetChunkId()
    {
        return chunkIdField;
    }

    public void SetChunkId(int value)
    {
        chunkIdField = value;
    }

    public ChunkEntry() { }

    public ChunkEntry(ChunkRow brow)
    {
        CopyFrom(brow);
    }

    internal void CopyFrom(ChunkRow brow)
    {
        // The only field, so after this call the entry equals any other entry copied from a row
        // with the same id.
        SetChunkId(brow.GetChunkId());
    }

    public void WriteTo(ChunkTable bform)
    {
        // Adds one chunk row holding just the id.
        bform.AddChunk(GetChunkId());
    }

    public override void Accept(PropertyWriter writer)
    {
        writer.WriteProperty(this, "ChunkId", GetChunkId());
    }

    public static byte[] ToBytes(IEnumerable<ChunkEntry> gridLocCutCs_List)
    {
        // The builder comes from a static on the row type and is filled one entry at a time.
        ChunkTable gridTable_w = ChunkRow.CreateEmpty();
        foreach (ChunkEntry gridLocCacheCutCs in gridLocCutCs_List)
            gridLocCacheCutCs.WriteTo(gridTable_w);
        gridTable_w.Finish();
        using (MemoryStream ms = new MemoryStream())
        {
            // This builder type is written with Save rather than WriteTo, unlike the other tables
            // here.
            gridTable_w.Save(ms);
            return ms.ToArray();
        }
    }

    public override bool Equals(object thatObject)
    {
        return Equals(thatObject as ChunkEntry);
    }

    private bool Equals(ChunkEntry that)
    {
        if ((object)that == null)
            return false;

        if (!EqualityHelper.ValueEquals(GetChunkId(), that.GetChunkId()))
            return false;

        return true;
    }

    public override int GetHashCode()
    {
        int hash = 0;

        // int hashes to its own value, so id 5 gives 5 << 11 = 10240, and id -1 gives -2048 xor -1
        // = 2047, because the arithmetic right shift keeps all ones.
        hash = hash ^ GetChunkId().GetHashCode();
        hash = (hash << 11) ^ (hash >> 21);

        return hash;
    }

    //=====
    // Static methods...

    public static bool operator ==(ChunkEntry a, ChunkEntry b)
    {
        // If a is null, equal only when b is null too.
        if ((object)a == null)
        {
            return (object)b == null;
        }

        // Reached only with a non-null left side; a null right side falls through to the override,
        // which returns false.
        return a.Equals((object)b);
    }

    public static bool operator !=(ChunkEntry a, ChunkEntry b)
    {
        return !(a == b);
    }
}


/// <summary>
/// One row of the region table: ids, two short positions and the list of grid ids for the region.
/// </summary>
internal class RegionEntry : SerializableObject
{
    private int regionIdField;
    private int parentRegionIdField;
    private short namePositionField;
    private short sizePositionField;
    /// <summary>
    /// Null until set; CopyFrom always stores a new list, even when the row has no grids.
    /// </summary>
    private List<int> regionGridsField;

    public int GetRegionId()
    {
        return regionIdField;
    }

    public void SetRegionId(int value)
    {
        regionIdField = value;
    }

    public int GetParentRegionId()
    {
        return parentRegionIdField;
    }

    public void SetParentRegionId(int value)
    {
        parentRegionIdField = value;
    }

    public short GetNamePosition()
    {
        return namePositionField;
    }

    public void SetNamePosition(short value)
    {
        namePositionField = value;
    }

    public short GetSizePosition()
    {
        return sizePositionField;
    }

    public void SetSizePosition(short value)
    {
        sizePositionField = value;
    }

    public List<int> GetRegionGrids()
    {
        return regionGridsField;
    }

    public void SetRegionGrids(List<int> value)
    {
        regionGridsField = value;
    }

    public RegionEntry() { }

    public RegionEntry(RegionRow brow)
    {
        CopyFrom(brow);
    }

    internal void CopyFrom(RegionRow brow)
    {
        SetRegionId(brow.GetRegionId());
        SetParentRegionId(brow.GetParentRegionId());
        SetNamePosition(brow.GetNamePosition());
        SetSizePosition(brow.GetSizePosition());
        // ToList copies the grid ids, so later changes to this list do not touch the row's list.
        SetRegionGrids((brow.RegionGrids() ?? new List<int>()).ToList());
    }

    /// <summary>
    /// Writes the data from this object into the region table.
    /// </summary>
    /// <param name="bform"> The region table. </param>
    public void WriteTo(RegionTable bform)
    {
        // The grid list itself is passed to the builder, and the positions keep their short type.
        bform.AddRegion(GetRegionId(), GetParentRegionId(), GetNamePosition(), GetSizePosition(), GetRegionGrids());
    }

    public override void Accept(PropertyWriter writer)
    {
        writer.WriteProperty(this, "RegionId", GetRegionId());
        writer.WriteProperty(this, "ParentRegionId", GetParentRegionId());
        writer.WriteProperty(this, "NamePosition", GetNamePosition());
        writer.WriteProperty(this, "SizePosition", GetSizePosition());
        writer.WriteProperty(this, "RegionGrids", GetRegionGrids());
    }

    public override bool Equals(object thatObject)
    {
        return Equals(thatObject as RegionEntry);
    }

    private bool Equals(RegionEntry that)
    {
        if ((object)that == null)
            return false;

        if (!EqualityHelper.ValueEquals(GetRegionId(), that.GetRegionId()))
            return false;

        if (!EqualityHelper.ValueEquals(GetParentRegionId(), that.GetParentRegionId()))
            return false;

        if (!EqualityHelper.ValueEquals(GetNamePosition(), that.GetNamePosition()))
            return false;

        if (!EqualityHelper.ValueEquals(GetSizePosition(), that.GetSizePosition()))
            return false;

        // Grid lists must match element by element, while the scalar fields are compared by value
        // above.
        if (!EqualityHelper.SequenceEquals(GetRegionGrids(), that.GetRegionGrids()))
            return false;

        return true;
    }

    public override int GetHashCode()
    {
        int hash = 0;

        hash = hash ^ GetRegionId().GetHashCode();
        hash = (hash << 11) ^ (hash >> 21);
        hash = hash ^ GetParentRegionId().GetHashCode();
        hash = (hash << 11) ^ (hash >> 21);
        hash = hash ^ GetNamePosition().GetHashCode();
        hash = (hash << 11) ^ (hash >> 21);
        hash = hash ^ GetSizePosition().GetHashCode();
        hash = (hash << 11) ^ (hash >> 21);
        // The grid list enters the hash only through its length, and GetRegionGrids must not
        // return null here.
        hash = hash ^ GetRegionGrids().Count;
        hash = (hash << 11) ^ (hash >> 21);

        return hash;
    }

    //=====
    // Static methods...

    public static bool operator ==(RegionEntry a, RegionEntry b)
    {
        // If a is null, equal only when b is null too.
        if ((object)a == null)
        {
            return (object)b == null;
        }

        return a.Equals((object)b);
    }

    public static bool operator !=(RegionEntry a, RegionEntry b)
    {
        return !(a == b);
    }

}

/// <summary>
/// One language's list of region names.
/// </summary>
internal class LanguageEntry : SerializableObject
{
    private int languageIdField;
    private List<string> regionNamesField;

    public int GetLanguageId()
    {
        return languageIdField;
    }

    public void SetLanguageId(int value)
    {
        languageIdField = value;
    }

    public List<string> GetRegionNames()
    {
        return regionNamesField;
    }

    public void SetRegionNames(List<string> value)
    {
        regionNamesField = value;
    }

    public LanguageEntry() { }

    public LanguageEntry(LanguageRow brow)
    {
        CopyFrom(brow);
    }

    internal void CopyFrom(LanguageRow brow)
    {
        SetLanguageId(brow.GetLanguageId());
        // A null name list from the row becomes an empty list, and the result is always a new
        // list.
        SetRegionNames((brow.RegionNames() ?? new List<string>()).ToList());
    }

    public void WriteTo(LanguageTable bform)
    {
        // Adds the language id and its names as one row of the language table.
        bform.AddLanguage(GetLanguageId(), GetRegionNames());
    }

    public override void Accept(PropertyWriter writer)
    {
        writer.WriteProperty(this, "LanguageId", GetLanguageId());
        writer.WriteProperty(this, "RegionNames", GetRegionNames());
    }

    public override bool Equals(object thatObject)
    {
        return Equals(thatObject as LanguageEntry);
    }

    private bool Equals(LanguageEntry that)
    {
        if ((object)that == null)
            return false;

        if (!EqualityHelper.ValueEquals(GetLanguageId(), that.GetLanguageId()))
            return false;

        // Names are compared as a sequence, so the same names in a different list instance still
        // count as equal.
        if (!EqualityHelper.SequenceEquals(GetRegionNames(), that.GetRegionNames()))
            return false;

        return true;
    }

    public override int GetHashCode()
    {
        int hash = 0;

        hash = hash ^ GetLanguageId().GetHashCode();
        hash = (hash << 11) ^ (hash >> 21);
        // Only the number of names is hashed, so two languages with the same id and the same count
        // of names hash alike.
        hash = hash ^ GetRegionNames().Count;
        hash = (hash << 11) ^ (hash >> 21);

        return hash;
    }

    //=====
    // Static methods...

    public static bool operator ==(LanguageEntry a, LanguageEntry b)
    {
        // If a is null, equal only when b is null too.
        if ((object)a == null)
        {
            return (object)b == null;
        }

        return a.Equals((object)b);
    }

    public static bool operator !=(LanguageEntry a, LanguageEntry b)
    {
        return !(a == b);
    }
}

/// <summary>
/// One row of region sizes for a given data type and version.
/// </summary>
internal class DataEntry : SerializableObject
{
    private int dataTypeField;
    private int dataVersionField;
    /// <summary>
    /// Filled from the row's RegionSizeValues by CopyFrom and null until then.
    /// </summary>
    private List<int> regionSizeInKBField;

    public int GetDataType()
    {
        return dataTypeField;
    }

    public void SetDataType(int value)
    {
        dataTypeField = value;
    }

    public int GetDataVersion()
    {
        return dataVersionField;
    }

    public void SetDataVersion(int value)
    {
        dataVersionField = value;
    }

    public List<int> GetRegionSizeInKB()
    {
        return regionSizeInKBField;
    }

    public void SetRegionSizeInKB(List<int> value)
    {
        regionSizeInKBField = value;
    }

    public DataEntry() { }

    public DataEntry(RegionSizeRow brow)
    {
        CopyFrom(brow);
    }

    internal void CopyFrom(RegionSizeRow brow)
    {
        SetDataType(brow.GetDataType());
        SetDataVersion(brow.GetDataVersion());
        // Sizes are copied into a new list; a null source becomes an empty list.
        SetRegionSizeInKB((brow.RegionSizeValues() ?? new List<int>()).ToList());
    }

    public void WriteTo(RegionSizeTable bform)
    {
        // Adds type, version and the size list as one row of the region size table.
        bform.AddSize(GetDataType(), GetDataVersion(), GetRegionSizeInKB());
    }

    public override void Accept(PropertyWriter writer)
    {
        writer.WriteProperty(this, "DataType", GetDataType());
        writer.WriteProperty(this, "DataVersion", GetDataVersion());
        writer.WriteProperty(this, "RegionSizeInKB", GetRegionSizeInKB());
    }

    public override bool Equals(object thatObject)
    {
        return Equals(thatObject as DataEntry);
    }

    private bool Equals(DataEntry that)
    {
        if ((object)that == null)
            return false;

        if (!EqualityHelper.ValueEquals(GetDataType(), that.GetDataType()))
            return false;

        if (!EqualityHelper.ValueEquals(GetDataVersion(), that.GetDataVersion()))
            return false;

        // The size lists must match element by element for two entries to be equal.
        if (!EqualityHelper.SequenceEquals(GetRegionSizeInKB(), that.GetRegionSizeInKB()))
            return false;

        return true;
    }

    public override int GetHashCode()
    {
        int hash = 0;

        hash = hash ^ GetDataType().GetHashCode();
        hash = (hash << 11) ^ (hash >> 21);
        hash = hash ^ GetDataVersion().GetHashCode();
        hash = (hash << 11) ^ (hash >> 21);
        // As elsewhere, the list adds only its count, so the size list must be non-null before
        // hashing.
        hash = hash ^ GetRegionSizeInKB().Count;
        hash = (hash << 11) ^ (hash >> 21);

        return hash;
    }

    //=====
    // Static methods...

    public static bool operator ==(DataEntry a, DataEntry b)
    {
        // If a is null, equal only when b is null too.
        if ((object)a == null)
        {
            return (object)b == null;
        }

        // Delegates to the override, so == and Equals always agree for these entries.
        return a.Equals((object)b);
    }

    public static bool operator !=(DataEntry a, DataEntry b)
    {
        return !(a == b);
    }
}
