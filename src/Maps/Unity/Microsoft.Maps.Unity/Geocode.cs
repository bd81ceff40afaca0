/*
 * Stores geocode name data and map-view options as column tables: each class keeps one table as
 * parallel lists, and its Entry view reads one row by index. A table is built by Create, filled
 * one row at a time through an Add method, and then sealed by Finish. Each Add method also bumps
 * the last counter in every parent length list that was passed to Create. Finish turns the
 * collected strings and lengths into segments and character arrays, and Write then emits each
 * column or child as a nested block. Read rebuilds a table from a SchemaStreamReader by walking
 * the child tables and fields that the SchemaModel lists, skipping any unknown label by its length
 * prefix. NameByRole reaches NameValue through a shared length list, while NameValue and
 * BestMapViewOption use kind bytes to choose both a child table and a row inside it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Tagged-union table: each row is either a NoBestMapView row (kind 1) or a BestMapView row (kind
/// 2), as the entry view decodes it, and points at its row in the matching child table.
/// </summary>
internal class BestMapViewOption : MessageBase
{
    /// <summary>
    /// One Status byte per row, appended by AddKind; the entry view checks it before it reads
    /// either child.
    /// </summary>
    internal IList<byte> ValueKinds;
    /// <summary>
    /// For each row, its index inside the child table of its kind. Finish or Read derives it from
    /// ValueKinds, and Write never stores it.
    /// </summary>
    internal IList<int> ValueOffsets;
    public NoBestMapView NoView;
    public BestMapView BestView;
    /// <summary>
    /// Length lists owned by enclosing tables; AddKind increments the last element of each one, so
    /// a parent can count the options that belong to its current row.
    /// </summary>
    private IList<int>[] lengthsToUpdate;

    /// <summary>
    /// Byte estimate: 12 fixed, plus 1 per kind byte, plus 4 per offset, plus the children's own
    /// sizes. For 3 rows with offsets this gives 12 + 3 + 12 = 27 before the children.
    /// </summary>
    public override int ComputeSize()
    {
        int binarySize__ = 12;
        if (ValueKinds != null)
        {
            binarySize__ += ValueKinds.Count;
        }

        if (ValueOffsets != null)
        {
            binarySize__ += ValueOffsets.Count * 4;
        }

        if (NoView != null)
        {
            binarySize__ += NoView.ComputeSize();
        }

        if (BestView != null)
        {
            binarySize__ += BestView.ComputeSize();
        }

        return binarySize__;
    }

    internal static BestMapViewOption Read(SchemaStreamReader reader, SchemaModel model)
    {
        // The schema entry is looked up by the stored table name, which is not the class name.
        ModelTable table = model.FindByName("MaybeBestMapView");
        BestMapViewOption result = new BestMapViewOption();
        // Kinds and children are read only when the schema lists child tables for this table;
        // otherwise ValueKinds and ValueOffsets stay null.
        if (table.HasChildTables())
        {
            result.ValueKinds = reader.ReadDeltaByteArray();
            // Offsets are rebuilt from the kinds here because Write emits only ValueKinds.
            result.ValueOffsets = reader.ComputeRankTable(result.ValueKinds);
            foreach (var child in table.GetChildren())
            {
                // Every child block carries a length prefix. Only the default branch uses it, to
                // skip; known children rely on their own Read to consume the block.
                int childLength = reader.ReadVarUInt();
                switch (child.GetLabel())
                {
                    case "NoBestMapView":
                        {
                            result.NoView = NoBestMapView.Read(reader, model);
                        }

                        break;
                    case "BestMapView":
                        {
                            result.BestView = BestMapView.ReadBestMapView(reader, model);
                        }

                        break;
                    // An unrecognised child is skipped by its length so that the reader stays
                    // aligned for the next child and the fields.
                    default:
                        {
                            reader.SkipBytes(childLength);
                        }

                        break;
                }
            }
        }

        // Fields of this table are not kept: each is skipped by its length prefix, so the reader
        // ends past the whole table.
        foreach (ModelField field in table.GetFields())
        {
            int fieldLength = reader.ReadVarUInt();
            field.GetLabel();
            reader.SkipBytes(fieldLength);
        }

        return result;
    }

    /// <summary>
    /// Emits the kind bytes and then one nested block per child, in the order NoView, BestView.
    /// Read consumes blocks in the schema's child order, so the two orders must agree. Finish must
    /// have run first.
    /// </summary>
    internal void Write(ColumnWriter writer)
    {
        writer.WriteBytes(ValueKinds);
        writer.WriteNested(WriteNoView);
        writer.WriteNested(WriteBestView);
    }

    /// <summary>
    /// Children are created with no parent lists, so their own counters bump nothing. A params call
    /// with no arguments gives an empty array, which leaves the counter loop in AddKind with
    /// nothing to do.
    /// </summary>
    internal static BestMapViewOption Create(params IList<int>[] lengthToUpdate)
    {
        return new BestMapViewOption
        {
            lengthsToUpdate = lengthToUpdate,
            ValueKinds = new System.Collections.Generic.List<byte>(),
            NoView = NoBestMapView.Create(),
            BestView = BestMapView.Create(),
        };
    }

    /// <summary>
    /// Adds one row. First it increments the last element of every parent list, so a parent list
    /// [2, 0] becomes [2, 1]. Then it appends the kind byte. Each parent list must already hold an
    /// entry for the current parent row, or index -1 throws. The matching child row must be added
    /// to NoView or BestView separately.
    /// </summary>
    public void AddKind(Status kind)
    {
        foreach (IList<int> item in lengthsToUpdate)
        {
            IList<int> lengths = item;
            int last = lengths.Count - 1;
            int incremented = lengths[last] + 1;
            lengths[last] = incremented;
        }

        ValueKinds.Add((byte)kind);
    }

    /// <summary>
    /// Derives ValueOffsets from the finished kinds and then seals the children. Call it after the
    /// last AddKind and before Write or any entry lookup.
    /// </summary>
    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeTypeOrdinals(ValueKinds, out ValueOffsets);
        NoView.Finish();
        BestView.InitializeDefaults();
    }

    private void WriteNoView(ColumnWriter writer)
    {
        NoView.Write(writer);
    }

    private void WriteBestView(ColumnWriter writer)
    {
        BestView.WriteBody(writer);
    }
}

internal class BestMapViewOptionEntry : ViewBase<BestMapViewOption>
{
    public BestMapViewOptionEntry()
    {
    }

    /// <summary>
    /// Binds the view to a finished or read message and to one row of it.
    /// </summary>
    internal BestMapViewOptionEntry(BestMapViewOption message, int index)
        : base(message, index)
    {
    }

    /// <summary>
    /// A row past the end of ValueKinds yields the default value 0 instead of throwing.
    /// </summary>
    public Status Kind()
    {
        if (GetMessage().ValueKinds.Count <= GetRowIndex())
        {
            return 0;
        }

        return (Status)GetMessage().ValueKinds[GetRowIndex()];
    }

    /// <summary>
    /// Returns null for an out-of-range row or when the row's kind byte is not 1. Otherwise it
    /// returns a view of NoView at the row's offset, not at the row index, because NoView holds
    /// only kind-1 rows.
    /// </summary>
    private NoBestMapViewEntry ReadNoView()
    {
        if (GetMessage().ValueKinds.Count <= GetRowIndex())
        {
            return null;
        }

        if (GetMessage().ValueKinds[GetRowIndex()] != 1)
        {
            return null;
        }

        return new NoBestMapViewEntry(GetMessage().NoView, GetMessage().ValueOffsets[GetRowIndex()]);
    }

    public NoBestMapViewEntry NoView()
    {
        return ReadNoView();
    }

    /// <summary>
    /// Same selection as ReadNoView but for kind 2, giving a cursor into BestView at the row's
    /// offset.
    /// </summary>
    private BestMapViewCursor ReadBestView()
    {
        if (GetMessage().ValueKinds.Count <= GetRowIndex())
        {
            return null;
        }

        if (GetMessage().ValueKinds[GetRowIndex()] != 2)
        {
            return null;
        }

        return new BestMapViewCursor(GetMessage().BestView, GetMessage().ValueOffsets[GetRowIndex()]);
    }

    public BestMapViewCursor BestView()
    {
        return ReadBestView();
    }

    /// <summary>
    /// Prints "Type: X" and then, only for the two known kinds, the decoded child value. Any other
    /// kind prints only its type.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "Type: {0}", Kind());
        switch (Kind())
        {
            case Status.NoBestMapView:
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, ", {0}", FormatValue(ReadNoView()));
                }

                break;
            case Status.BestMapView:
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, ", {0}", FormatValue(ReadBestView()));
                }

                break;
        }

        return builder.ToString();
    }
}

/// <summary>
/// Table with no columns: its rows carry no data, so only the number of rows matters.
/// </summary>
internal class NoBestMapView : MessageBase
{
    private IList<int>[] lengthsToUpdate;

    /// <summary>
    /// No columns, so the estimate is only the fixed 12 bytes.
    /// </summary>
    public override int ComputeSize()
    {
        int binarySize__ = 12;
        return binarySize__;
    }

    /// <summary>
    /// Consumes and discards everything the schema lists for this table, so that the reader
    /// advances past it.
    /// </summary>
    internal static NoBestMapView Read(SchemaStreamReader reader, SchemaModel model)
    {
        ModelTable table = model.FindByName("NoBestMapView");
        NoBestMapView result = new NoBestMapView();
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (var child in table.GetChildren())
            {
                int childLength = reader.ReadVarUInt();
                reader.SkipBytes(childLength);
            }
        }

        foreach (ModelField field in table.GetFields())
        {
            int fieldLength = reader.ReadVarUInt();
            field.GetLabel();
            reader.SkipBytes(fieldLength);
        }

        return result;
    }

    internal void Write(ColumnWriter writer)
    {
    }

    internal static NoBestMapView Create(params IList<int>[] lengthToUpdate)
    {
        return new NoBestMapView
        {
            lengthsToUpdate = lengthToUpdate,
        };
    }

    /// <summary>
    /// Bumps only the parent counters for a new row. An instance from Create() without arguments
    /// has no parent lists, so nothing changes.
    /// </summary>
    public void UpdateLengths()
    {
        foreach (IList<int> item in lengthsToUpdate)
        {
            IList<int> lengths = item;
            int last = lengths.Count - 1;
            int incremented = lengths[last] + 1;
            lengths[last] = incremented;
        }
    }

    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
    }
}

internal class NoBestMapViewEntry : ViewBase<NoBestMapView>
{
    public NoBestMapViewEntry()
    {
    }

    internal NoBestMapViewEntry(NoBestMapView message, int index)
        : base(message, index)
    {
    }
}

/// <summary>
/// Each row holds a role id, a variable-length list of culture ids and a variable-length list of
/// NameValue rows. Both lists are flattened into shared storage and sliced per row by segments.
/// </summary>
internal class NameByRole : MessageBase
{
    internal IList<int> RoleIds;
    /// <summary>
    /// One Segment per row into CultureIds; CultureMode tells whether slices are stored per row,
    /// shared, implied or empty.
    /// </summary>
    internal IList<Segment> CultureSlices;
    internal VectorKind CultureMode;
    internal IList<int> CultureIds;
    /// <summary>
    /// One Segment per row into the rows of Names, built from valueLengths by Finish.
    /// </summary>
    internal IList<Segment> ValueSlices;
    internal VectorKind ValueMode;
    public NameValue Names;
    private IList<int>[] lengthsToUpdate;
    /// <summary>
    /// Count of culture ids added per row; Finish turns it into CultureSlices and then drops it.
    /// </summary>
    private IList<int> cultureLengths;
    /// <summary>
    /// Count of NameValue rows per role. Names was created with this list as its parent, so each
    /// Names.AddKind raises its last element.
    /// </summary>
    private IList<int> valueLengths;

    /// <summary>
    /// Byte estimate: 12 fixed, plus 4 per role id, 8 per segment and 4 per culture id, plus Names.
    /// For 2 roles with 3 culture ids this gives 12 + 8 + 16 + 12 + 16 = 64 before Names.
    /// </summary>
    public override int ComputeSize()
    {
        int binarySize__ = 12;
        if (RoleIds != null)
        {
            binarySize__ += RoleIds.Count * 4;
        }

        if (CultureSlices != null)
        {
            binarySize__ += CultureSlices.Count * 8;
        }

        if (CultureIds != null)
        {
            binarySize__ += CultureIds.Count * 4;
        }

        if (ValueSlices != null)
        {
            binarySize__ += ValueSlices.Count * 8;
        }

        if (Names != null)
        {
            binarySize__ += Names.ComputeSize();
        }

        return binarySize__;
    }

    internal static NameByRole Read(SchemaStreamReader reader, SchemaModel model)
    {
        ModelTable table = model.FindByName("NameByRole");
        NameByRole result = new NameByRole();
        if (table.HasChildTables())
        {
            // Kind bytes for child tables are consumed and discarded, since this table keeps no
            // children.
            reader.ReadDeltaByteArray();
            foreach (var child in table.GetChildren())
            {
                int childLength = reader.ReadVarUInt();
                reader.SkipBytes(childLength);
            }
        }

        foreach (ModelField field in table.GetFields())
        {
            int fieldLength = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "RoleId":
                    {
                        result.RoleIds = reader.ReadDeltaInt32Array();
                    }

                    break;
                case "Culture":
                    {
                        // The Culture field is stored as the range encoding followed by the flat
                        // culture id array; WriteCultures emits them in that order.
                        result.CultureSlices = reader.ReadEncodedRangesChecked(out result.CultureMode);
                        result.CultureIds = reader.ReadDeltaInt32Array();
                    }

                    break;
                case "Value":
                    {
                        // The Value field is stored as the range encoding followed by the whole
                        // nested NameValue table.
                        result.ValueSlices = reader.ReadEncodedRangesChecked(out result.ValueMode);
                        result.Names = NameValue.Read(reader, model);
                    }

                    break;
                default:
                    {
                        reader.SkipBytes(fieldLength);
                    }

                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Writes the three fields as nested blocks in the order role ids, cultures, values. Finish
    /// must have run first so that the slices exist.
    /// </summary>
    internal void WriteFields(ColumnWriter writer)
    {
        writer.WriteNested(WriteRoleIds);
        writer.WriteNested(WriteCultures);
        writer.WriteNested(WriteValues);
    }

    /// <summary>
    /// Names is bound to valueLengths, which ties every NameValue row to the role row that is
    /// current when it is added.
    /// </summary>
    internal static NameByRole Create(params IList<int>[] lengthToUpdate)
    {
        NameByRole result = new NameByRole();
        result.lengthsToUpdate = lengthToUpdate;
        result.RoleIds = new System.Collections.Generic.List<int>();
        result.cultureLengths = new System.Collections.Generic.List<int>();
        result.CultureIds = new System.Collections.Generic.List<int>();
        result.valueLengths = new System.Collections.Generic.List<int>();
        result.Names = NameValue.Create(result.valueLengths);
        return result;
    }

    /// <summary>
    /// Adds one role row. For roles with cultures [3, 5] and then [7], CultureIds becomes 3, 5, 7
    /// and cultureLengths becomes 2, 1. Each parent list must already hold an element for its
    /// current row. Must not be called after Finish, which nulls cultureLengths.
    /// </summary>
    public void AddRole(int roleId, IList<int> cultures)
    {
        foreach (IList<int> item in lengthsToUpdate)
        {
            IList<int> lengths = item;
            int last = lengths.Count - 1;
            int incremented = lengths[last] + 1;
            lengths[last] = incremented;
        }

        RoleIds.Add(roleId);
        ((List<int>)CultureIds).AddRange(cultures);
        cultureLengths.Add(cultures.Count);
        // Opens a value count of 0 for this role. The role's NameValue rows must be added after
        // this call and before the next AddRole, or they are counted against the wrong role.
        valueLengths.Add(0);
    }

    /// <summary>
    /// Converts both length lists into segments and releases them, then seals Names. After this
    /// call the table accepts no more rows.
    /// </summary>
    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        // Each row's segment must cover that row's run in CultureIds: lengths 2, 1 correspond to
        // runs starting at 0 and at 2.
        splitter.ComputeRangesFromLengths(cultureLengths, out CultureSlices);
        cultureLengths = null;
        splitter.ComputeRangesFromLengths(valueLengths, out ValueSlices);
        valueLengths = null;
        Names.Finish();
    }

    private void WriteRoleIds(ColumnWriter writer)
    {
        writer.WriteInt32s(RoleIds);
    }

    /// <summary>
    /// Span starts come before the flat ids, matching the order in which Read consumes the Culture
    /// field.
    /// </summary>
    private void WriteCultures(ColumnWriter writer)
    {
        writer.WriteSpanStarts(CultureSlices);
        writer.WriteInt32s(CultureIds);
    }

    private void WriteValues(ColumnWriter writer)
    {
        writer.WriteSpanStarts(ValueSlices);
        Names.Write(writer);
    }
}

internal class NameByRoleEntry : ViewBase<NameByRole>
{
    public NameByRoleEntry()
    {
    }

    internal NameByRoleEntry(NameByRole message, int index)
        : base(message, index)
    {
    }

    /// <summary>
    /// Returns 0 when role ids are absent or the row is past their end.
    /// </summary>
    public int RoleId()
    {
        if (GetMessage().RoleIds is null)
        {
            return 0;
        }

        if (GetMessage().RoleIds.Count <= GetRowIndex())
        {
            return 0;
        }

        return GetMessage().RoleIds[GetRowIndex()];
    }

    /// <summary>
    /// Chooses a segment into the shared CultureIds according to CultureMode, then wraps CultureIds
    /// with it as a list for this row.
    /// </summary>
    private IList<int> ReadCulture()
    {
        if (GetMessage().CultureIds is null)
        {
            return null;
        }

        // The starting (0, 0) segment is kept in Empty mode, so the row gets an empty list.
        Segment segment = new Segment(0, 0);
        // OnePerRow: row i owns exactly element i, so no slices are consulted.
        if (GetMessage().CultureMode == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().CultureMode == VectorKind.SingleRange)
        {
            segment = GetMessage().CultureSlices[0];
        }
        else if (GetMessage().CultureMode != VectorKind.Empty)
        {
            // Per-row slices: a row past the stored slices yields null instead of throwing.
            if (GetMessage().CultureSlices.Count <= GetRowIndex())
            {
                return null;
            }

            segment = GetMessage().CultureSlices[GetRowIndex()];
        }

        return new RangeList<int>(GetMessage().CultureIds, segment);
    }

    public IList<int> Culture()
    {
        return ReadCulture();
    }

    /// <summary>
    /// Same segment selection as ReadCulture, but the segment picks a run of rows in Names, each
    /// exposed as a NameValueEntry.
    /// </summary>
    private IList<NameValueEntry> ReadValue()
    {
        if (GetMessage().Names is null)
        {
            return null;
        }

        Segment segment = new Segment(0, 0);
        if (GetMessage().ValueMode == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().ValueMode == VectorKind.SingleRange)
        {
            segment = GetMessage().ValueSlices[0];
        }
        else if (GetMessage().ValueMode != VectorKind.Empty)
        {
            if (GetMessage().ValueSlices.Count <= GetRowIndex())
            {
                return null;
            }

            segment = GetMessage().ValueSlices[GetRowIndex()];
        }

        return new ChunkList<NameValueEntry, NameValue>(GetMessage().Names, segment);
    }

    public IList<NameValueEntry> Value()
    {
        return ReadValue();
    }

    /// <summary>
    /// Prints the role id, the culture list and the value list, each passed through FormatValue.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "RoleId: {0}", FormatValue(RoleId()));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Culture: {0}", FormatValue(ReadCulture()));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Value: {0}", FormatValue(ReadValue()));
        return builder.ToString();
    }
}

/// <summary>
/// Tagged-union table of names: kind 1 is an entity name string, 2 a street name and 3 a shield
/// name, as the entry view decodes them.
/// </summary>
internal class NameValue : MessageBase
{
    internal IList<byte> Kinds;
    /// <summary>
    /// For each row, its index among the rows of the same kind. It selects the row in Street or
    /// Shield and, for kind 1, the string in the entity columns.
    /// </summary>
    internal IList<int> Offsets;
    internal IList<Segment> EntitySlices;
    internal VectorKind EntityMode;
    internal char[] EntityChars;
    public StreetName Street;
    public ShieldName Shield;
    private IList<int>[] lengthsToUpdate;
    /// <summary>
    /// Entity names collected while building, one for each kind-1 row and in the same order.
    /// AddKind does not touch this list, so callers append to it themselves. Finish packs it and
    /// then drops it.
    /// </summary>
    public IList<string> Strings;

    /// <summary>
    /// Byte estimate: 12 fixed, 1 per kind, 4 per offset, 8 per entity segment and 2 per UTF-16
    /// char, plus the street and shield tables.
    /// </summary>
    public override int ComputeSize()
    {
        int binarySize__ = 12;
        if (Kinds != null)
        {
            binarySize__ += Kinds.Count;
        }

        if (Offsets != null)
        {
            binarySize__ += Offsets.Count * 4;
        }

        if (EntitySlices != null)
        {
            binarySize__ += EntitySlices.Count * 8;
        }

        if (EntityChars != null)
        {
            binarySize__ += EntityChars.Length * 2;
        }

        if (Street != null)
        {
            binarySize__ += Street.ComputeSize();
        }

        if (Shield != null)
        {
            binarySize__ += Shield.ComputeSize();
        }

        return binarySize__;
    }

    internal static NameValue Read(SchemaStreamReader reader, SchemaModel model)
    {
        ModelTable table = model.FindByName("Name");
        NameValue result = new NameValue();
        // Kinds, and thus all names, exist only when the schema lists child tables; otherwise
        // every list stays null.
        if (table.HasChildTables())
        {
            result.Kinds = reader.ReadDeltaByteArray();
            result.Offsets = reader.ComputeRankTable(result.Kinds);
            foreach (var child in table.GetChildren())
            {
                int childLength = reader.ReadVarUInt();
                switch (child.GetLabel())
                {
                    case "EntityName":
                        {
                            // Entity names are stored as a range encoding followed by one shared
                            // char array that the segments index.
                            result.EntitySlices = reader.ReadRangeOrSingle(out result.EntityMode);
                            result.EntityChars = reader.ReadDeltaCharArray();
                        }

                        break;
                    case "StreetName":
                        {
                            result.Street = StreetName.Read(reader, model);
                        }

                        break;
                    case "ShieldName":
                        {
                            result.Shield = ShieldName.Read(reader, model);
                        }

                        break;
                    default:
                        {
                            reader.SkipBytes(childLength);
                        }

                        break;
                }
            }
        }

        foreach (ModelField field in table.GetFields())
        {
            int fieldLength = reader.ReadVarUInt();
            field.GetLabel();
            reader.SkipBytes(fieldLength);
        }

        return result;
    }

    /// <summary>
    /// Emits the kinds and then nested blocks for the entity names, street and shield, in the order
    /// Read walks the schema's children.
    /// </summary>
    internal void Write(ColumnWriter writer)
    {
        writer.WriteBytes(Kinds);
        writer.WriteNested(WriteEntityName);
        writer.WriteNested(WriteStreet);
        writer.WriteNested(WriteShield);
    }

    /// <summary>
    /// Street and Shield are created without parent lists. Their rows are counted only through this
    /// table's kinds and offsets.
    /// </summary>
    internal static NameValue Create(params IList<int>[] lengthToUpdate)
    {
        return new NameValue
        {
            lengthsToUpdate = lengthToUpdate,
            Kinds = new System.Collections.Generic.List<byte>(),
            Strings = new System.Collections.Generic.List<string>(),
            Street = StreetName.Create(),
            Shield = ShieldName.Create(),
        };
    }

    /// <summary>
    /// Adds one row of the given kind and increments the last element of each parent list;
    /// NameByRole's valueLengths is one such list. The row's payload must be added separately, to
    /// Strings, Street or Shield.
    /// </summary>
    public void AddKind(Category kind)
    {
        foreach (IList<int> item in lengthsToUpdate)
        {
            IList<int> lengths = item;
            int last = lengths.Count - 1;
            int incremented = lengths[last] + 1;
            lengths[last] = incremented;
        }

        Kinds.Add((byte)kind);
    }

    /// <summary>
    /// Order matters: offsets are derived from the final kinds, and the children are sealed before
    /// the entity strings are packed. Strings is set to null afterwards, so no further names can be
    /// added.
    /// </summary>
    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeTypeOrdinals(Kinds, out Offsets);
        Street.Finish();
        Shield.Finish();
        // Packs the entity strings into segments over one char array; the slices are stored later
        // without being marked per-row.
        splitter.SplitSharedPrefixes(Strings, out EntitySlices, out EntityChars);
        Strings = null;
    }

    private void WriteEntityName(ColumnWriter writer)
    {
        writer.WriteSpans(EntitySlices, false);
        writer.WriteChars(EntityChars);
    }

    private void WriteStreet(ColumnWriter writer)
    {
        Street.Write(writer);
    }

    private void WriteShield(ColumnWriter writer)
    {
        Shield.Write(writer);
    }
}

internal class NameValueEntry : ViewBase<NameValue>
{
    public NameValueEntry()
    {
    }

    internal NameValueEntry(NameValue message, int index)
        : base(message, index)
    {
    }

    /// <summary>
    /// A row past the end of Kinds yields the default value 0.
    /// </summary>
    public Category Kind()
    {
        if (GetMessage().Kinds.Count <= GetRowIndex())
        {
            return 0;
        }

        return (Category)GetMessage().Kinds[GetRowIndex()];
    }

    /// <summary>
    /// Returns null unless the row's kind is 1. The row's offset, not its index, picks the string,
    /// because only kind-1 rows have one. With kinds 2, 1, 1, the third row has offset 1 and reads
    /// the second entity string.
    /// </summary>
    public string EntityName()
    {
        if (GetMessage().Kinds.Count <= GetRowIndex())
        {
            return null;
        }

        if (GetMessage().Kinds[GetRowIndex()] != 1)
        {
            return null;
        }

        Segment segment = new Segment(0, 0);
        // OnePerRow: the result is the single char at the offset position.
        if (GetMessage().EntityMode == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetMessage().Offsets[GetRowIndex()]);
            segment.SetCount(1);
        }
        else if (GetMessage().EntityMode == VectorKind.SingleRange)
        {
            // SingleRange: every entity row reads the same shared slice.
            segment = GetMessage().EntitySlices[0];
        }
        else if (GetMessage().EntityMode != VectorKind.Empty)
        {
            segment = GetMessage().EntitySlices[GetMessage().Offsets[GetRowIndex()]];
        }

        // Builds a new string from the shared char array using the chosen segment's offset and
        // count.
        return new string(GetMessage().EntityChars, segment.Offset(), segment.Count());
    }

    /// <summary>
    /// Returns null unless the row's kind is 2; otherwise returns a view of Street at the row's
    /// offset.
    /// </summary>
    private LabelFormat ReadStreet()
    {
        if (GetMessage().Kinds.Count <= GetRowIndex())
        {
            return null;
        }

        if (GetMessage().Kinds[GetRowIndex()] != 2)
        {
            return null;
        }

        return new LabelFormat(GetMessage().Street, GetMessage().Offsets[GetRowIndex()]);
    }

    public LabelFormat Street()
    {
        return ReadStreet();
    }

    /// <summary>
    /// Returns null unless the row's kind is 3; otherwise returns a view of Shield at the row's
    /// offset.
    /// </summary>
    private ShieldNameEntry ReadShield()
    {
        if (GetMessage().Kinds.Count <= GetRowIndex())
        {
            return null;
        }

        if (GetMessage().Kinds[GetRowIndex()] != 3)
        {
            return null;
        }

        return new ShieldNameEntry(GetMessage().Shield, GetMessage().Offsets[GetRowIndex()]);
    }

    public ShieldNameEntry Shield()
    {
        return ReadShield();
    }

    /// <summary>
    /// Prints "Type: X" and, for the three known kinds, the decoded value. Other kinds print only
    /// their type.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "Type: {0}", Kind());
        switch (Kind())
        {
            case Category.EntityName:
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, ", {0}", FormatValue(EntityName()));
                }

                break;
            case Category.StreetName:
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, ", {0}", FormatValue(ReadStreet()));
                }

                break;
            case Category.ShieldName:
                {
                    builder.AppendFormat(CultureInfo.InvariantCulture, ", {0}", FormatValue(ReadShield()));
                }

                break;
        }

        return builder.ToString();
    }
}

/// <summary>
/// Shield names as four parallel string columns: numeric, prefix, directional and modifier. Row i
/// of each column belongs to the same shield.
/// </summary>
internal class ShieldName : MessageBase
{
    internal IList<Segment> NumericSlices;
    internal VectorKind NumericMode;
    internal char[] NumericChars;
    internal IList<Segment> PrefixSlices;
    internal VectorKind PrefixMode;
    internal char[] PrefixChars;
    internal IList<Segment> DirectionalSlices;
    internal VectorKind DirectionalMode;
    internal char[] DirectionalChars;
    internal IList<Segment> ModifierSlices;
    internal VectorKind ModifierMode;
    internal char[] ModifierChars;
    /// <summary>
    /// Parent length lists bumped once per AddParts call.
    /// </summary>
    private IList<int>[] lengthsToUpdate;
    /// <summary>
    /// Collected column values; Finish packs each one into its slices and char array, then releases
    /// it.
    /// </summary>
    private IList<string> numericParts;
    private IList<string> prefixParts;
    private IList<string> directionalParts;
    private IList<string> modifierParts;

    /// <summary>
    /// Byte estimate: 12 fixed, 8 per segment and 2 per char. For 2 rows with a slice per row in
    /// each column and 5 numeric chars, it gives 12 + 64 + 10 = 86, plus the other columns' chars.
    /// </summary>
    public override int ComputeSize()
    {
        int binarySize__ = 12;
        if (NumericSlices != null)
        {
            binarySize__ += NumericSlices.Count * 8;
        }

        if (PrefixSlices != null)
        {
            binarySize__ += PrefixSlices.Count * 8;
        }

        if (DirectionalSlices != null)
        {
            binarySize__ += DirectionalSlices.Count * 8;
        }

        if (ModifierSlices != null)
        {
            binarySize__ += ModifierSlices.Count * 8;
        }

        if (NumericChars != null)
        {
            binarySize__ += NumericChars.Length * 2;
        }

        if (PrefixChars != null)
        {
            binarySize__ += PrefixChars.Length * 2;
        }

        if (DirectionalChars != null)
        {
            binarySize__ += DirectionalChars.Length * 2;
        }

        if (ModifierChars != null)
        {
            binarySize__ += ModifierChars.Length * 2;
        }

        return binarySize__;
    }

    /// <summary>
    /// A column whose field is absent keeps null chars, and its accessor on the entry then returns
    /// null.
    /// </summary>
    internal static ShieldName Read(SchemaStreamReader reader, SchemaModel model)
    {
        ModelTable table = model.FindByName("ShieldName");
        ShieldName result = new ShieldName();
        if (table.HasChildTables())
        {
            // Child-table kinds and blocks are consumed and discarded, since this table has only
            // fields.
            reader.ReadDeltaByteArray();
            foreach (var child in table.GetChildren())
            {
                int childLength = reader.ReadVarUInt();
                reader.SkipBytes(childLength);
            }
        }

        foreach (ModelField field in table.GetFields())
        {
            int fieldLength = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "Numeric":
                    {
                        result.NumericSlices = reader.ReadRangeOrSingle(out result.NumericMode);
                        result.NumericChars = reader.ReadDeltaCharArray();
                    }

                    break;
                case "Prefix":
                    {
                        result.PrefixSlices = reader.ReadRangeOrSingle(out result.PrefixMode);
                        result.PrefixChars = reader.ReadDeltaCharArray();
                    }

                    break;
                case "Directional":
                    {
                        result.DirectionalSlices = reader.ReadRangeOrSingle(out result.DirectionalMode);
                        result.DirectionalChars = reader.ReadDeltaCharArray();
                    }

                    break;
                case "Modifier":
                    {
                        result.ModifierSlices = reader.ReadRangeOrSingle(out result.ModifierMode);
                        result.ModifierChars = reader.ReadDeltaCharArray();
                    }

                    break;
                default:
                    {
                        reader.SkipBytes(fieldLength);
                    }

                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Writes the four columns as nested blocks in the same order as the fields, each block holding
    /// slices and then chars.
    /// </summary>
    internal void Write(ColumnWriter writer)
    {
        writer.WriteNested(WriteNumeric);
        writer.WriteNested(WritePrefix);
        writer.WriteNested(WriteDirectional);
        writer.WriteNested(WriteModifier);
    }

    internal static ShieldName Create(params IList<int>[] lengthToUpdate)
    {
        return new ShieldName
        {
            lengthsToUpdate = lengthToUpdate,
            numericParts = new System.Collections.Generic.List<string>(),
            prefixParts = new System.Collections.Generic.List<string>(),
            directionalParts = new System.Collections.Generic.List<string>(),
            modifierParts = new System.Collections.Generic.List<string>(),
        };
    }

    /// <summary>
    /// Adds one shield row, appending one value to each column so the four lists stay the same
    /// length. Each parent list must already hold an element for its current row.
    /// </summary>
    public void AddParts(string numeric, string prefix, string directional, string modifier)
    {
        foreach (IList<int> item in lengthsToUpdate)
        {
            IList<int> lengths = item;
            int last = lengths.Count - 1;
            int incremented = lengths[last] + 1;
            lengths[last] = incremented;
        }

        numericParts.Add(numeric);
        prefixParts.Add(prefix);
        directionalParts.Add(directional);
        modifierParts.Add(modifier);
    }

    /// <summary>
    /// Packs each column separately and nulls its list, so AddParts cannot be called after this.
    /// </summary>
    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.SplitSharedPrefixes(numericParts, out NumericSlices, out NumericChars);
        numericParts = null;
        splitter.SplitSharedPrefixes(prefixParts, out PrefixSlices, out PrefixChars);
        prefixParts = null;
        splitter.SplitSharedPrefixes(directionalParts, out DirectionalSlices, out DirectionalChars);
        directionalParts = null;
        splitter.SplitSharedPrefixes(modifierParts, out ModifierSlices, out ModifierChars);
        modifierParts = null;
    }

    private void WriteNumeric(ColumnWriter writer)
    {
        writer.WriteSpans(NumericSlices, false);
        writer.WriteChars(NumericChars);
    }

    private void WritePrefix(ColumnWriter writer)
    {
        writer.WriteSpans(PrefixSlices, false);
        writer.WriteChars(PrefixChars);
    }

    private void WriteDirectional(ColumnWriter writer)
    {
        writer.WriteSpans(DirectionalSlices, false);
        writer.WriteChars(DirectionalChars);
    }

    private void WriteModifier(ColumnWriter writer)
    {
        writer.WriteSpans(ModifierSlices, false);
        writer.WriteChars(ModifierChars);
    }
}

internal class ShieldNameEntry : ViewBase<ShieldName>
{
    public ShieldNameEntry()
    {
    }

    internal ShieldNameEntry(ShieldName message, int index)
        : base(message, index)
    {
    }

    /// <summary>
    /// Chooses a segment into NumericChars by NumericMode and copies those chars into a new string.
    /// It returns null when the column is absent or a per-row slice is missing.
    /// </summary>
    public string Numeric()
    {
        if (GetMessage().NumericChars is null)
        {
            return null;
        }

        Segment segment = new Segment(0, 0);
        if (GetMessage().NumericMode == VectorKind.OnePerRow)
        {
            // OnePerRow: the result is the single char at the row's position.
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().NumericMode == VectorKind.SingleRange)
        {
            segment = GetMessage().NumericSlices[0];
        }
        else if (GetMessage().NumericMode != VectorKind.Empty)
        {
            if (GetMessage().NumericSlices.Count <= GetRowIndex())
            {
                return null;
            }

            segment = GetMessage().NumericSlices[GetRowIndex()];
        }

        return new string(GetMessage().NumericChars, segment.Offset(), segment.Count());
    }

    /// <summary>
    /// Same selection as Numeric, applied to the prefix column.
    /// </summary>
    public string Prefix()
    {
        if (GetMessage().PrefixChars is null)
        {
            return null;
        }

        Segment segment = new Segment(0, 0);
        if (GetMessage().PrefixMode == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().PrefixMode == VectorKind.SingleRange)
        {
            segment = GetMessage().PrefixSlices[0];
        }
        else if (GetMessage().PrefixMode != VectorKind.Empty)
        {
            if (GetMessage().PrefixSlices.Count <= GetRowIndex())
            {
                return null;
            }

            segment = GetMessage().PrefixSlices[GetRowIndex()];
        }

        return new string(GetMessage().PrefixChars, segment.Offset(), segment.Count());
    }

    /// <summary>
    /// Same selection as Numeric, applied to the directional column.
    /// </summary>
    public string Directional()
    {
        if (GetMessage().DirectionalChars is null)
        {
            return null;
        }

        Segment segment = new Segment(0, 0);
        if (GetMessage().DirectionalMode == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().DirectionalMode == VectorKind.SingleRange)
        {
            segment = GetMessage().DirectionalSlices[0];
        }
        else if (GetMessage().DirectionalMode != VectorKind.Empty)
        {
            if (GetMessage().DirectionalSlices.Count <= GetRowIndex())
            {
                return null;
            }

            segment = GetMessage().DirectionalSlices[GetRowIndex()];
        }

        return new string(GetMessage().DirectionalChars, segment.Offset(), segment.Count());
    }

    /// <summary>
    /// Same selection as Numeric, applied to the modifier column.
    /// </summary>
    public string Modifier()
    {
        if (GetMessage().ModifierChars is null)
        {
            return null;
        }

        Segment segment = new Segment(0, 0);
        if (GetMessage().ModifierMode == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().ModifierMode == VectorKind.SingleRange)
        {
            segment = GetMessage().ModifierSlices[0];
        }
        else if (GetMessage().ModifierMode != VectorKind.Empty)
        {
            if (GetMessage().ModifierSlices.Count <= GetRowIndex())
            {
                return null;
            }

            segment = GetMessage().ModifierSlices[GetRowIndex()];
        }

        return new string(GetMessage().ModifierChars, segment.Offset(), segment.Count());
    }

    /// <summary>
    /// Prints all four columns, each passed through FormatValue.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "Numeric: {0}", FormatValue(Numeric()));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Prefix: {0}", FormatValue(Prefix()));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Directional: {0}", FormatValue(Directional()));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Modifier: {0}", FormatValue(Modifier()));
        return builder.ToString();
    }
}

/// <summary>
/// Street names as four parallel string columns plus two per-row flags. Row i of every column
/// describes the same street name.
/// </summary>
internal class StreetName : MessageBase
{
    internal IList<Segment> BodySlices;
    internal VectorKind BodyMode;
    internal char[] BodyChars;
    internal IList<Segment> TypeSlices;
    internal VectorKind TypeMode;
    internal char[] TypeChars;
    internal IList<Segment> PrefixSlices;
    internal VectorKind PrefixMode;
    internal char[] PrefixChars;
    internal IList<Segment> SuffixSlices;
    internal VectorKind SuffixMode;
    internal char[] SuffixChars;
    /// <summary>
    /// One flag per row, added straight to the stored list; Finish leaves both flag lists as they
    /// are.
    /// </summary>
    internal IList<bool> AttachFlags;
    internal IList<bool> PrecedeFlags;
    private IList<int>[] lengthsToUpdate;
    private IList<string> bodyParts;
    private IList<string> typeParts;
    private IList<string> prefixParts;
    private IList<string> suffixParts;

    /// <summary>
    /// Byte estimate: 12 fixed, 8 per segment, 1 per flag and 2 per char. For 2 rows with a slice
    /// per row in each column, it gives 12 + 64 + 2 + 2 = 80 before chars.
    /// </summary>
    public override int ComputeSize()
    {
        int binarySize__ = 12;
        if (BodySlices != null)
        {
            binarySize__ += BodySlices.Count * 8;
        }

        if (TypeSlices != null)
        {
            binarySize__ += TypeSlices.Count * 8;
        }

        if (PrefixSlices != null)
        {
            binarySize__ += PrefixSlices.Count * 8;
        }

        if (SuffixSlices != null)
        {
            binarySize__ += SuffixSlices.Count * 8;
        }

        if (AttachFlags != null)
        {
            binarySize__ += AttachFlags.Count;
        }

        if (PrecedeFlags != null)
        {
            binarySize__ += PrecedeFlags.Count;
        }

        if (BodyChars != null)
        {
            binarySize__ += BodyChars.Length * 2;
        }

        if (TypeChars != null)
        {
            binarySize__ += TypeChars.Length * 2;
        }

        if (PrefixChars != null)
        {
            binarySize__ += PrefixChars.Length * 2;
        }

        if (SuffixChars != null)
        {
            binarySize__ += SuffixChars.Length * 2;
        }

        return binarySize__;
    }

    /// <summary>
    /// Columns missing from the schema stay null; the flag columns are read as plain bool arrays.
    /// </summary>
    internal static StreetName Read(SchemaStreamReader reader, SchemaModel model)
    {
        ModelTable table = model.FindByName("StreetName");
        StreetName result = new StreetName();
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (var child in table.GetChildren())
            {
                int childLength = reader.ReadVarUInt();
                reader.SkipBytes(childLength);
            }
        }

        foreach (ModelField field in table.GetFields())
        {
            int fieldLength = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "Body":
                    {
                        result.BodySlices = reader.ReadRangeOrSingle(out result.BodyMode);
                        result.BodyChars = reader.ReadDeltaCharArray();
                    }

                    break;
                case "Type":
                    {
                        result.TypeSlices = reader.ReadRangeOrSingle(out result.TypeMode);
                        result.TypeChars = reader.ReadDeltaCharArray();
                    }

                    break;
                case "Prefix":
                    {
                        result.PrefixSlices = reader.ReadRangeOrSingle(out result.PrefixMode);
                        result.PrefixChars = reader.ReadDeltaCharArray();
                    }

                    break;
                case "Suffix":
                    {
                        result.SuffixSlices = reader.ReadRangeOrSingle(out result.SuffixMode);
                        result.SuffixChars = reader.ReadDeltaCharArray();
                    }

                    break;
                case "AttachToBody":
                    {
                        result.AttachFlags = reader.ReadBoolArray();
                    }

                    break;
                case "PrecedeBody":
                    {
                        result.PrecedeFlags = reader.ReadBoolArray();
                    }

                    break;
                default:
                    {
                        reader.SkipBytes(fieldLength);
                    }

                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Writes the six fields as nested blocks: four string columns, then the two flag lists.
    /// </summary>
    internal void Write(ColumnWriter writer)
    {
        writer.WriteNested(WriteBody);
        writer.WriteNested(WriteType);
        writer.WriteNested(WritePrefix);
        writer.WriteNested(WriteSuffix);
        writer.WriteNested(WriteAttachFlags);
        writer.WriteNested(WritePrecedeFlags);
    }

    internal static StreetName Create(params IList<int>[] lengthToUpdate)
    {
        return new StreetName
        {
            lengthsToUpdate = lengthToUpdate,
            bodyParts = new System.Collections.Generic.List<string>(),
            typeParts = new System.Collections.Generic.List<string>(),
            prefixParts = new System.Collections.Generic.List<string>(),
            suffixParts = new System.Collections.Generic.List<string>(),
            AttachFlags = new System.Collections.Generic.List<bool>(),
            PrecedeFlags = new System.Collections.Generic.List<bool>(),
        };
    }

    /// <summary>
    /// Adds one row to all six columns at once, keeping them the same length. Each parent list must
    /// already hold an element for its current row.
    /// </summary>
    public void AddPart(string body, string type, string prefix, string suffix, bool attachToBody, bool precedeBody)
    {
        foreach (IList<int> item in lengthsToUpdate)
        {
            IList<int> lengths = item;
            int last = lengths.Count - 1;
            int incremented = lengths[last] + 1;
            lengths[last] = incremented;
        }

        bodyParts.Add(body);
        typeParts.Add(type);
        prefixParts.Add(prefix);
        suffixParts.Add(suffix);
        AttachFlags.Add(attachToBody);
        PrecedeFlags.Add(precedeBody);
    }

    /// <summary>
    /// Packs the four string columns and releases their lists; the flag lists stay in place as
    /// collected.
    /// </summary>
    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.SplitSharedPrefixes(bodyParts, out BodySlices, out BodyChars);
        bodyParts = null;
        splitter.SplitSharedPrefixes(typeParts, out TypeSlices, out TypeChars);
        typeParts = null;
        splitter.SplitSharedPrefixes(prefixParts, out PrefixSlices, out PrefixChars);
        prefixParts = null;
        splitter.SplitSharedPrefixes(suffixParts, out SuffixSlices, out SuffixChars);
        suffixParts = null;
    }

    private void WriteBody(ColumnWriter writer)
    {
        writer.WriteSpans(BodySlices, false);
        writer.WriteChars(BodyChars);
    }

    private void WriteType(ColumnWriter writer)
    {
        writer.WriteSpans(TypeSlices, false);
        writer.WriteChars(TypeChars);
    }

    private void WritePrefix(ColumnWriter writer)
    {
        writer.WriteSpans(PrefixSlices, false);
        writer.WriteChars(PrefixChars);
    }

    private void WriteSuffix(ColumnWriter writer)
    {
        writer.WriteSpans(SuffixSlices, false);
        writer.WriteChars(SuffixChars);
    }

    /// <summary>
    /// Flags need no packing step, so they are written straight from the list that AddPart filled.
    /// </summary>
    private void WriteAttachFlags(ColumnWriter writer)
    {
        writer.WriteBooleans(AttachFlags);
    }

    private void WritePrecedeFlags(ColumnWriter writer)
    {
        writer.WriteBooleans(PrecedeFlags);
    }
}
