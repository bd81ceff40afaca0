/// <summary>
/// Holds venue detail rows: three text columns (venue id, layout name and yellow pages id), an int
/// drawing id, and a nested OutlineUnion. The builder path buffers strings in Add. Finish then
/// converts each text column into ranges over a flat char array with PrefixSplitter, and finishes
/// the outline last. Read fills the same columns from the "VenueInfo" table. RegisterWriteActions
/// writes the columns in Read's label order, with the outline at the end.
/// </summary>
internal class VenueInfo : MessageBase
{
    internal System.Collections.Generic.IList<Segment> VenueIds;

    internal VectorKind VenueIdKind;

    /// <summary>
    /// Holds all venue id characters back to back. VenueIds gives each row's range, and VenueIdKind
    /// says how to pick it. Layout names and yellow pages ids follow the same scheme.
    /// </summary>
    internal char[] VenueIdChars;

    internal System.Collections.Generic.IList<Segment> LayoutNames;

    internal VectorKind LayoutNameKind;

    internal char[] LayoutNameChars;

    internal System.Collections.Generic.IList<int> DrawingIds;

    internal System.Collections.Generic.IList<Segment> YellowPagesIds;

    internal VectorKind YellowPagesKind;

    internal char[] YellowPagesChars;

    public OutlineUnion Outline;
    /// <summary>
    /// Enclosing count lists, bumped once per Add. OptionalVenue passes none.
    /// </summary>
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;

    /// <summary>
    /// Buffered strings, which Finish converts and then sets to null.
    /// </summary>
    private System.Collections.Generic.IList<string> pendingVenueIds;

    private System.Collections.Generic.IList<string> pendingLayoutNames;

    private System.Collections.Generic.IList<string> pendingYellowPagesIds;

    public override int ComputeSize()
    {
        // Base of 12, plus 8 per range, 4 per drawing id and 2 per char, plus the outline's own
        // size. Example: 2 rows, with each text column holding 2 ranges and 10 chars, give 12 + 16
        // + 16 + 8 + 16 + 20 + 20 + 20 = 128 before the outline.
        int size = 12;
        if (VenueIds != null)
        {
            size += VenueIds.Count * 8;
        }
        if (LayoutNames != null)
        {
            size += LayoutNames.Count * 8;
        }
        if (DrawingIds != null)
        {
            size += DrawingIds.Count * 4;
        }
        if (YellowPagesIds != null)
        {
            size += YellowPagesIds.Count * 8;
        }
        if (VenueIdChars != null)
        {
            size += VenueIdChars.Length * 2;
        }
        if (LayoutNameChars != null)
        {
            size += LayoutNameChars.Length * 2;
        }
        if (YellowPagesChars != null)
        {
            size += YellowPagesChars.Length * 2;
        }
        if (Outline != null)
        {
            size += Outline.ComputeSize();
        }
        return size;
    }

    internal static VenueInfo Read(SchemaStreamReader reader, SchemaModel model)
    {
        ModelTable table = model.FindByName("VenueInfo");
        VenueInfo result = new VenueInfo();
        if (table.HasChildTables())
        {
            // Child-table data is read and discarded so that the field section starts in the right
            // place.
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren())
            {
                int childLength = reader.ReadVarUInt();
                reader.SkipBytes(childLength);
            }
        }
        foreach (ModelField field in table.GetFields())
        {
            int length = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "VenueId":
                    result.VenueIds = reader.ReadRangeOrSingle(out result.VenueIdKind);
                    result.VenueIdChars = reader.ReadDeltaCharArray();
                    break;
                case "LayoutName":
                    result.LayoutNames = reader.ReadRangeOrSingle(out result.LayoutNameKind);
                    result.LayoutNameChars = reader.ReadDeltaCharArray();
                    break;
                case "DrawingId":
                    result.DrawingIds = reader.ReadDeltaInt32Array();
                    break;
                case "YellowPagesId":
                    result.YellowPagesIds = reader.ReadRangeOrSingle(out result.YellowPagesKind);
                    result.YellowPagesChars = reader.ReadDeltaCharArray();
                    break;
                case "Outline":
                    // The outline is decoded by its own union reader. As with the other recognized
                    // fields, its length prefix goes unused.
                    result.Outline = OutlineUnion.ReadOutlineUnion(reader, model);
                    break;
                default:
                    reader.SkipBytes(length);
                    break;
            }
        }
        return result;
    }

    internal void RegisterWriteActions(ColumnWriter writer)
    {
        writer.WriteNested(WriteVenueId);
        writer.WriteNested(WriteLayoutName);
        writer.WriteNested(WriteDrawingId);
        writer.WriteNested(WriteYellowPagesId);
        writer.WriteNested(WriteOutline);
    }

    internal static VenueInfo CreateWithUpdates(params System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        VenueInfo info;
        (info = new VenueInfo{lengthsToUpdate = lengthToUpdate}).pendingVenueIds = new System.Collections.Generic.List<string>();
        info.pendingLayoutNames = new System.Collections.Generic.List<string>();
        info.DrawingIds = new System.Collections.Generic.List<int>();
        info.pendingYellowPagesIds = new System.Collections.Generic.List<string>();
        // The outline starts with an empty set of count lists.
        info.Outline = OutlineUnion.Create(new System.Collections.Generic.IList<int>[0]);
        return info;
    }

    public void Add(string venueId, string layoutName, int drawingId, string yellowPagesId)
    {
        // Every supplied count list must be non-empty, and its last entry grows by one for each
        // venue added.
        foreach (var lengths in lengthsToUpdate)
        {
            System.Collections.Generic.IList<int> list;
            int last = (list = lengths).Count - 1;
            int value = list[last] + 1;
            list[last] = value;
        }
        // Strings are held as given until Finish.
        pendingVenueIds.Add(venueId);
        pendingLayoutNames.Add(layoutName);
        DrawingIds.Add(drawingId);
        pendingYellowPagesIds.Add(yellowPagesId);
    }

    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        // Each column is converted and its buffer then set to null, so an Add after Finish fails
        // on the null list.
        splitter.SplitSharedPrefixes(pendingVenueIds, out VenueIds, out VenueIdChars);
        pendingVenueIds = null;
        splitter.SplitSharedPrefixes(pendingLayoutNames, out LayoutNames, out LayoutNameChars);
        pendingLayoutNames = null;
        splitter.SplitSharedPrefixes(pendingYellowPagesIds, out YellowPagesIds, out YellowPagesChars);
        pendingYellowPagesIds = null;
        // The outline is finished after the text columns, which completes the table before
        // writing.
        Outline.Finish();
    }

    private void WriteVenueId(ColumnWriter writer)
    {
        // Ranges go out before the chars, matching the order in Read.
        writer.WriteSpans(VenueIds, false);
        writer.WriteChars(VenueIdChars);
    }

    private void WriteLayoutName(ColumnWriter writer)
    {
        writer.WriteSpans(LayoutNames, false);
        writer.WriteChars(LayoutNameChars);
    }

    private void WriteDrawingId(ColumnWriter writer)
    {
        writer.WriteInt32s(DrawingIds);
    }

    private void WriteYellowPagesId(ColumnWriter writer)
    {
        writer.WriteSpans(YellowPagesIds, false);
        writer.WriteChars(YellowPagesChars);
    }

    private void WriteOutline(ColumnWriter writer)
    {
        Outline.Write(writer);
    }
}
