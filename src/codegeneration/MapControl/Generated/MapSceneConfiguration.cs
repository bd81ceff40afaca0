/// <summary>
/// Stores and reads columnar records: strings, ids, polygons made of rings of points, and tagged
/// unions of child records. Each record comes in two halves: a MessageBase class that holds whole
/// columns, and a ViewBase accessor that decodes one row of them by index. Building runs Create,
/// then Add* calls, then Finish, then Write. Each Add* call bumps the last entry of every length
/// list handed to Create, which is how a child column counts items for its parent's current row.
/// Finish turns lengths, strings and type tags into segment or offset tables and drops the build
/// lists. Reading walks schema tables looked up by name and consumes size-prefixed sections in
/// order, skipping labels it does not know; accessors then resolve per-row segments into strings,
/// lists or child accessors.
/// </summary>
internal class Venue : ViewBase<VenueInfo> {
    public Venue() {
    }
    internal Venue(VenueInfo source, int index) : base(source, index) {
    }
    /// <summary>
    /// Picks this row's segment of VenueIdChars by VenueIdKind. OnePerRow takes one char at the row
    /// index, SingleRange shares the first segment across every row, and any other non-Empty kind
    /// indexes VenueIds by row. For example, row 3 under OnePerRow yields new string(chars, 3, 1),
    /// a one-character string.
    /// </summary>
    public string VenueId() {
        // A missing char column means the field is absent, so the result is null rather than an
        // empty string.
        if (GetMessage().VenueIdChars == null) {
            return null;
        }
        // Starts at offset 0 with count 0. The Empty kind keeps this segment and so returns an
        // empty string.
        Segment segment = new Segment(0, 0);
        if (GetMessage().VenueIdKind == VectorKind.OnePerRow) {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        } else if (GetMessage().VenueIdKind == VectorKind.SingleRange) {
            segment = GetMessage().VenueIds[0];
        } else if (GetMessage().VenueIdKind != VectorKind.Empty) {
            // A row past the end of the segment table returns null instead of throwing an index
            // exception.
            if (GetMessage().VenueIds.Count <= GetRowIndex()) {
                return null;
            }
            segment = GetMessage().VenueIds[GetRowIndex()];
        }
        // The segment's offset and count must lie inside the char array, because the string
        // constructor throws ArgumentOutOfRangeException otherwise.
        return new string(GetMessage().VenueIdChars, segment.Offset(), segment.Count());
    }
    /// <summary>
    /// Uses the same segment resolution as VenueId, over the layout name columns; a row past
    /// LayoutNames yields null.
    /// </summary>
    public string LayoutName() {
        if (GetMessage().LayoutNameChars == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (GetMessage().LayoutNameKind == VectorKind.OnePerRow) {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        } else if (GetMessage().LayoutNameKind == VectorKind.SingleRange) {
            segment = GetMessage().LayoutNames[0];
        } else if (GetMessage().LayoutNameKind != VectorKind.Empty) {
            if (GetMessage().LayoutNames.Count <= GetRowIndex()) {
                return null;
            }
            segment = GetMessage().LayoutNames[GetRowIndex()];
        }
        return new string(GetMessage().LayoutNameChars, segment.Offset(), segment.Count());
    }
    /// <summary>
    /// Returns 0 both when there is no id column and when the row is past its end, so a result of 0
    /// cannot be told apart from a stored zero.
    /// </summary>
    public int DrawingId() {
        if (GetMessage().DrawingIds == null) {
            return 0;
        }
        if (GetMessage().DrawingIds.Count <= GetRowIndex()) {
            return 0;
        }
        return GetMessage().DrawingIds[GetRowIndex()];
    }
    /// <summary>
    /// Uses the same segment resolution as VenueId, over the YellowPages columns.
    /// </summary>
    public string YellowPagesId() {
        if (GetMessage().YellowPagesChars == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (GetMessage().YellowPagesKind == VectorKind.OnePerRow) {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        } else if (GetMessage().YellowPagesKind == VectorKind.SingleRange) {
            segment = GetMessage().YellowPagesIds[0];
        } else if (GetMessage().YellowPagesKind != VectorKind.Empty) {
            if (GetMessage().YellowPagesIds.Count <= GetRowIndex()) {
                return null;
            }
            segment = GetMessage().YellowPagesIds[GetRowIndex()];
        }
        return new string(GetMessage().YellowPagesChars, segment.Offset(), segment.Count());
    }
    /// <summary>
    /// Wraps the union column at this same row index, so union row i belongs to this record's row
    /// i. Returns null when no union column was read or built.
    /// </summary>
    private OutlineUnionAccessor GetOutline() {
        if (GetMessage().Outline == null) {
            return null;
        }
        return new OutlineUnionAccessor(GetMessage().Outline, GetRowIndex());
    }
    public OutlineUnionAccessor Outline() {
        return GetOutline();
    }
    /// <summary>
    /// Each field is formatted through FormatValue under the invariant culture, so the text does
    /// not vary with the current culture.
    /// </summary>
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "VenueId: {0}", ViewBase<VenueInfo>.FormatValue(VenueId()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", LayoutName: {0}", ViewBase<VenueInfo>.FormatValue(LayoutName()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", DrawingId: {0}", ViewBase<VenueInfo>.FormatValue(DrawingId()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", YellowPagesId: {0}", ViewBase<VenueInfo>.FormatValue(YellowPagesId()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", Outline: {0}", ViewBase<VenueInfo>.FormatValue(GetOutline()));
        return builder.ToString();
    }
}
/// <summary>
/// Tagged union column: one type byte per row in TypeTags, and Offsets giving, for each row, the
/// row to read in the Outline child.
/// </summary>
internal class OutlineUnion : MessageBase {
    internal System.Collections.Generic.IList<byte> TypeTags;
    internal System.Collections.Generic.IList<int> Offsets;
    public OutlinePolygon Outline;
    /// <summary>
    /// Length lists of the enclosing records. AddType increments the last entry of each, so the
    /// parent's current row counts one more union item.
    /// </summary>
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    /// <summary>
    /// Computes a base of 12, plus one byte per tag, four per offset, and the child's own size.
    /// With 3 tags, 3 offsets and a child of 20, this gives 12 + 3 + 12 + 20 = 47.
    /// </summary>
    public override int ComputeSize() {
        int size = 12;
        if (TypeTags != null) {
            size += TypeTags.Count;
        }
        if (Offsets != null) {
            size += Offsets.Count * 4;
        }
        if (Outline != null) {
            size += Outline.ComputeSize();
        }
        return size;
    }
    internal static OutlineUnion ReadOutlineUnion(SchemaStreamReader reader, SchemaModel model) {
        // The table is found by its schema name, and its child and field order dictates what the
        // stream holds next.
        ModelTable table = model.FindByName("MaybeOutline");
        OutlineUnion result = new OutlineUnion();
        // Tags and offsets are read only when the schema gives the union child tables; otherwise
        // both stay null.
        if (table.HasChildTables()) {
            result.TypeTags = reader.ReadDeltaByteArray();
            // Offsets are derived from the tags on read rather than stored, and the accessor uses
            // them as the row to read in Outline.
            result.Offsets = reader.ComputeRankTable(result.TypeTags);
            foreach (ModelTable child in table.GetChildren()) {
                // Every child section carries a byte length. The known child is parsed by its own
                // reader, and unknown ones are skipped by that length, which keeps later sections
                // in step.
                int size = reader.ReadVarUInt();
                if (child.GetLabel() == "OutlinePolygon") {
                    result.Outline = OutlinePolygon.ReadOutlinePolygon(reader, model);
                } else {
                    reader.SkipBytes(size);
                }
            }
        }
        // No field of the union is used, so each field section is skipped by its length prefix.
        foreach (ModelField field in table.GetFields()) {
            int size = reader.ReadVarUInt();
            reader.SkipBytes(size);
        }
        return result;
    }
    /// <summary>
    /// Tags go first, then the polygon column in a nested section. Finish must have run first so
    /// the child's segment tables exist.
    /// </summary>
    internal void Write(ColumnWriter writer) {
        writer.WriteBytes(TypeTags);
        writer.WriteNested(new System.Action<ColumnWriter>(WriteOutline));
    }
    /// <summary>
    /// The child polygon gets no length lists, so its AddRing calls do not touch this union's
    /// parents.
    /// </summary>
    internal static OutlineUnion Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        return new OutlineUnion(){lengthsToUpdate = lengthToUpdate, TypeTags = new System.Collections.Generic.List<byte>(), Outline = OutlinePolygon.Create(System.Array.Empty<System.Collections.Generic.IList<int>>())};
    }
    /// <summary>
    /// Each list in lengthsToUpdate must already hold a current entry. On an empty List the index
    /// Count - 1 is -1, which throws.
    /// </summary>
    public void AddType(Mode type) {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        // Stored as a byte, which is how the accessor reads it back and compares it with 1 for the
        // polygon kind.
        TypeTags.Add((byte)type);
    }
    /// <summary>
    /// Builds Offsets from the completed tag list, then finishes the child so its tables exist
    /// before Write.
    /// </summary>
    internal void Finish() {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeTypeOrdinals(TypeTags, out Offsets);
        Outline.Finish();
    }
    public OutlineUnion() {
    }
    private void WriteOutline(ColumnWriter writer) {
        Outline.Write(writer);
    }
}
/// <summary>
/// Reads one union row: the row index selects the tag, and the tag decides which child, if any, is
/// read.
/// </summary>
internal class OutlineUnionAccessor : ViewBase<OutlineUnion> {
    public OutlineUnionAccessor() {
    }
    internal OutlineUnionAccessor(OutlineUnion source, int index) : base(source, index) {
    }
    /// <summary>
    /// A row past the tag list reads as the enum's default value.
    /// </summary>
    public Mode ItemType() {
        if (GetMessage().TypeTags.Count <= GetRowIndex()) {
            return default(Mode);
        }
        return (Mode)GetMessage().TypeTags[GetRowIndex()];
    }
    /// <summary>
    /// Tag 1 selects the polygon; any other tag, or a row past the tags, gives null. The polygon
    /// row read is Offsets[row], not this accessor's row index.
    /// </summary>
    private OutlinePolygonAccessor GetPolygon() {
        if (GetMessage().TypeTags.Count <= GetRowIndex()) {
            return null;
        }
        if (GetMessage().TypeTags[GetRowIndex()] != 1) {
            return null;
        }
        return new OutlinePolygonAccessor(GetMessage().Outline, GetMessage().Offsets[GetRowIndex()]);
    }
    public OutlinePolygonAccessor Outline() {
        return GetPolygon();
    }
    /// <summary>
    /// The polygon text is appended only when the tag names the polygon kind.
    /// </summary>
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Type: {0}", ItemType());
        if (ItemType() == Mode.OutlinePolygon) {
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<OutlineUnion>.FormatValue(GetPolygon()));
        }
        return builder.ToString();
    }
}
/// <summary>
/// Polygon column: for each polygon row, RingRefs holds the segment of rows in the nested Ring
/// column that form its rings.
/// </summary>
internal class OutlinePolygon : MessageBase {
    internal System.Collections.Generic.IList<Segment> RingRefs;
    internal VectorKind RingRefsKind;
    public OutlineRing Ring;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    /// <summary>
    /// During building, holds one entry per polygon row counting its rings. It is handed to Ring as
    /// that child's length list, so each ring added bumps the last entry here.
    /// </summary>
    private System.Collections.Generic.IList<int> ringLengths;
    /// <summary>
    /// Computes a base of 12, plus 8 per ring segment, plus the ring column's size.
    /// </summary>
    public override int ComputeSize() {
        int size = 12;
        if (RingRefs != null) {
            size += RingRefs.Count * 8;
        }
        if (Ring != null) {
            size += Ring.ComputeSize();
        }
        return size;
    }
    internal static OutlinePolygon ReadOutlinePolygon(SchemaStreamReader reader, SchemaModel model) {
        ModelTable table = model.FindByName("OutlinePolygon");
        OutlinePolygon result = new OutlinePolygon();
        // The polygon's own child tables carry nothing used here: the tag bytes are read and
        // dropped, and each child is skipped by its length.
        if (table.HasChildTables()) {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren()) {
                int size = reader.ReadVarUInt();
                reader.SkipBytes(size);
            }
        }
        foreach (ModelField field in table.GetFields()) {
            int size = reader.ReadVarUInt();
            if (field.GetLabel() == "Ring") {
                // The Ring field holds the ring segments followed by the nested ring column
                // inline. The size prefix read above is not used for this field.
                result.RingRefs = reader.ReadEncodedRangesChecked(out result.RingRefsKind);
                result.Ring = OutlineRing.ReadOutlineRing(reader, model);
            } else {
                reader.SkipBytes(size);
            }
        }
        return result;
    }
    internal void Write(ColumnWriter writer) {
        writer.WriteNested(new System.Action<ColumnWriter>(WriteRings));
    }
    /// <summary>
    /// Wires the ring column to ringLengths. AddRing opens a polygon row at 0, and each
    /// OutlineRing.AddPoints then adds one ring to it. For example, AddRing, AddPoints with 4
    /// points, then AddPoints with 3 points leaves ringLengths [2] and pointCounts [4, 3].
    /// </summary>
    internal static OutlinePolygon Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        OutlinePolygon polygon = new OutlinePolygon();
        polygon.lengthsToUpdate = lengthToUpdate;
        polygon.ringLengths = new System.Collections.Generic.List<int>();
        polygon.Ring = OutlineRing.Create(new System.Collections.Generic.IList<int>[]{polygon.ringLengths});
        return polygon;
    }
    /// <summary>
    /// Opens a new polygon row. Calling the ring's AddPoints before the first AddRing fails,
    /// because ringLengths is still empty.
    /// </summary>
    public void AddRing() {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        ringLengths.Add(0);
    }
    /// <summary>
    /// Converts the per-row ring counts into RingRefs and drops ringLengths. AddRing after Finish
    /// throws on the null list, so Finish comes once, after all rows are added.
    /// </summary>
    internal void Finish() {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(ringLengths, out RingRefs);
        ringLengths = null;
        Ring.Finish();
    }
    public OutlinePolygon() {
    }
    /// <summary>
    /// Span starts are written first, then the ring column, inside the one nested section.
    /// </summary>
    private void WriteRings(ColumnWriter writer) {
        writer.WriteSpanStarts(RingRefs);
        Ring.Write(writer);
    }
}
internal class OutlinePolygonAccessor : ViewBase<OutlinePolygon> {
    public OutlinePolygonAccessor() {
    }
    internal OutlinePolygonAccessor(OutlinePolygon source, int index) : base(source, index) {
    }
    /// <summary>
    /// Builds a ChunkList over Ring limited to this polygon's segment, using the same kind rules as
    /// VenueId. The Empty kind gives a zero-length segment, a row past RingRefs gives null, and a
    /// missing Ring column gives null.
    /// </summary>
    private System.Collections.Generic.IList<OutlineRingAccessor> GetRings() {
        if (GetMessage().Ring == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (GetMessage().RingRefsKind == VectorKind.OnePerRow) {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        } else if (GetMessage().RingRefsKind == VectorKind.SingleRange) {
            segment = GetMessage().RingRefs[0];
        } else if (GetMessage().RingRefsKind != VectorKind.Empty) {
            if (GetMessage().RingRefs.Count <= GetRowIndex()) {
                return null;
            }
            segment = GetMessage().RingRefs[GetRowIndex()];
        }
        return new ChunkList<OutlineRingAccessor, OutlineRing>(GetMessage().Ring, segment);
    }
    public System.Collections.Generic.IList<OutlineRingAccessor> Rings() {
        return GetRings();
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Ring: {0}", ViewBase<OutlinePolygon>.FormatValue(GetRings()));
        return builder.ToString();
    }
}
/// <summary>
/// Ring column: Points holds every point of every ring end to end, and PointRefs gives each ring's
/// segment of that list.
/// </summary>
internal class OutlineRing : MessageBase {
    internal System.Collections.Generic.IList<Segment> PointRefs;
    internal VectorKind PointRefsKind;
    internal System.Collections.Generic.IList<MortonPoint> Points;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    /// <summary>
    /// Holds the point count per ring during building, in the same order as the runs appended to
    /// Points.
    /// </summary>
    private System.Collections.Generic.IList<int> pointCounts;
    /// <summary>
    /// Computes a base of 12 plus 8 bytes per segment and 8 per point.
    /// </summary>
    public override int ComputeSize() {
        int size = 12;
        if (PointRefs != null) {
            size += PointRefs.Count * 8;
        }
        if (Points != null) {
            size += Points.Count * 8;
        }
        return size;
    }
    internal static OutlineRing ReadOutlineRing(SchemaStreamReader reader, SchemaModel model) {
        ModelTable table = model.FindByName("OutlineRing");
        OutlineRing result = new OutlineRing();
        // Child tables are not used by rings: the tag bytes are dropped and each child is skipped
        // by its length.
        if (table.HasChildTables()) {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren()) {
                int size = reader.ReadVarUInt();
                reader.SkipBytes(size);
            }
        }
        foreach (ModelField field in table.GetFields()) {
            int size = reader.ReadVarUInt();
            if (field.GetLabel() == "Point") {
                // Segments come first, then the flat point list, both within the one Point field
                // section.
                result.PointRefs = reader.ReadEncodedRangesChecked(out result.PointRefsKind);
                result.Points = reader.ReadUIntPairs();
            } else {
                reader.SkipBytes(size);
            }
        }
        return result;
    }
    internal void Write(ColumnWriter writer) {
        writer.WriteNested(new System.Action<ColumnWriter>(WritePoints));
    }
    /// <summary>
    /// Points starts as a List so AddPoints can cast and append to it. Instances made by the reader
    /// get no pointCounts and are not meant for building.
    /// </summary>
    internal static OutlineRing Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        return new OutlineRing(){lengthsToUpdate = lengthToUpdate, pointCounts = new System.Collections.Generic.List<int>(), Points = new System.Collections.Generic.List<MortonPoint>()};
    }
    /// <summary>
    /// Appends the whole run and records its length. Two calls with 4 and 3 points leave Points
    /// with 7 entries and pointCounts [4, 3], and the enclosing polygon's current row gains 2
    /// rings.
    /// </summary>
    public void AddPoints(System.Collections.Generic.IList<MortonPoint> points) {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        ((System.Collections.Generic.List<MortonPoint>)Points).AddRange(points);
        pointCounts.Add(points.Count);
    }
    /// <summary>
    /// Turns pointCounts into PointRefs and drops the counts. There is no child column, so nothing
    /// else needs finishing.
    /// </summary>
    internal void Finish() {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(pointCounts, out PointRefs);
        pointCounts = null;
    }
    public OutlineRing() {
    }
    /// <summary>
    /// Writes in the reader's order: segment starts, then the points.
    /// </summary>
    private void WritePoints(ColumnWriter writer) {
        writer.WriteSpanStarts(PointRefs);
        writer.WriteCorners(Points);
    }
}
internal class OutlineRingAccessor : ViewBase<OutlineRing> {
    public OutlineRingAccessor() {
    }
    internal OutlineRingAccessor(OutlineRing source, int index) : base(source, index) {
    }
    /// <summary>
    /// Applies the same kind rules as VenueId and returns a RangeList over Points for the segment.
    /// The Empty kind gives an empty range, and a row past PointRefs gives null.
    /// </summary>
    private System.Collections.Generic.IList<MortonPoint> GetPoints() {
        if (GetMessage().Points == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (GetMessage().PointRefsKind == VectorKind.OnePerRow) {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        } else if (GetMessage().PointRefsKind == VectorKind.SingleRange) {
            segment = GetMessage().PointRefs[0];
        } else if (GetMessage().PointRefsKind != VectorKind.Empty) {
            if (GetMessage().PointRefs.Count <= GetRowIndex()) {
                return null;
            }
            segment = GetMessage().PointRefs[GetRowIndex()];
        }
        return new RangeList<MortonPoint>(GetMessage().Points, segment);
    }
    public System.Collections.Generic.IList<MortonPoint> Points() {
        return GetPoints();
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Point: {0}", ViewBase<OutlineRing>.FormatValue(GetPoints()));
        return builder.ToString();
    }
}
/// <summary>
/// Tagged union column laid out like OutlineUnion, with tag 1 selecting the DisputantInfo child.
/// </summary>
internal class DisputantOption : MessageBase {
    internal System.Collections.Generic.IList<byte> TypeTags;
    internal System.Collections.Generic.IList<int> Offsets;
    public DisputantInfo Info;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    public override int ComputeSize() {
        int size = 12;
        if (TypeTags != null) {
            size += TypeTags.Count;
        }
        if (Offsets != null) {
            size += Offsets.Count * 4;
        }
        if (Info != null) {
            size += Info.ComputeSize();
        }
        return size;
    }
    /// <summary>
    /// Reads tag bytes, derives offsets from them, then reads size-prefixed children, of which only
    /// DisputantInfo is parsed; field sections are all skipped.
    /// </summary>
    internal static DisputantOption ReadDisputantOption(SchemaStreamReader reader, SchemaModel model) {
        ModelTable table = model.FindByName("MaybeDisputant");
        DisputantOption result = new DisputantOption();
        if (table.HasChildTables()) {
            result.TypeTags = reader.ReadDeltaByteArray();
            result.Offsets = reader.ComputeRankTable(result.TypeTags);
            foreach (ModelTable child in table.GetChildren()) {
                int size = reader.ReadVarUInt();
                if (child.GetLabel() == "DisputantInfo") {
                    result.Info = DisputantInfo.ReadDisputantInfo(reader, model);
                } else {
                    reader.SkipBytes(size);
                }
            }
        }
        foreach (ModelField field in table.GetFields()) {
            int size = reader.ReadVarUInt();
            reader.SkipBytes(size);
        }
        return result;
    }
    internal void Write(ColumnWriter writer) {
        writer.WriteBytes(TypeTags);
        writer.WriteNested(new System.Action<ColumnWriter>(WriteInfo));
    }
    /// <summary>
    /// The child gets no length lists, so adding filters to it does not bump this option's parents.
    /// </summary>
    internal static DisputantOption Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        return new DisputantOption(){lengthsToUpdate = lengthToUpdate, TypeTags = new System.Collections.Generic.List<byte>(), Info = DisputantInfo.Create(System.Array.Empty<System.Collections.Generic.IList<int>>())};
    }
    /// <summary>
    /// Bumps the item count of the parent's current row, then records the tag.
    /// </summary>
    public void AddType(DisputantKind type) {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        TypeTags.Add((byte)type);
    }
    /// <summary>
    /// Offsets are built first, then the child is finished; both must happen before Write.
    /// </summary>
    internal void Finish() {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeTypeOrdinals(TypeTags, out Offsets);
        Info.Finish();
    }
    public DisputantOption() {
    }
    private void WriteInfo(ColumnWriter writer) {
        Info.Write(writer);
    }
}
internal class DisputantOptionAccessor : ViewBase<DisputantOption> {
    public DisputantOptionAccessor() {
    }
    internal DisputantOptionAccessor(DisputantOption source, int index) : base(source, index) {
    }
    public DisputantKind ItemType() {
        if (GetMessage().TypeTags.Count <= GetRowIndex()) {
            return default(DisputantKind);
        }
        return (DisputantKind)GetMessage().TypeTags[GetRowIndex()];
    }
    /// <summary>
    /// Tag 1 selects the info row at Offsets[row]; other tags, or rows past the tags, give null.
    /// </summary>
    private DisputantInfoAccessor GetInfo() {
        if (GetMessage().TypeTags.Count <= GetRowIndex()) {
            return null;
        }
        if (GetMessage().TypeTags[GetRowIndex()] != 1) {
            return null;
        }
        return new DisputantInfoAccessor(GetMessage().Info, GetMessage().Offsets[GetRowIndex()]);
    }
    public DisputantInfoAccessor Info() {
        return GetInfo();
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Type: {0}", ItemType());
        if (ItemType() == DisputantKind.DisputantInfo) {
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<DisputantOption>.FormatValue(GetInfo()));
        }
        return builder.ToString();
    }
}
/// <summary>
/// Two parallel string columns, each stored as one char array plus a segment per row.
/// </summary>
internal class DisputantInfo : MessageBase {
    internal System.Collections.Generic.IList<Segment> SourceFilterRefs;
    internal VectorKind SourceFilterRefsKind;
    internal char[] SourceFilterChars;
    internal System.Collections.Generic.IList<Segment> DestinationFilterRefs;
    internal VectorKind DestinationFilterRefsKind;
    internal char[] DestinationFilterChars;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    /// <summary>
    /// Build-time strings, one per AddFilters call, kept parallel with destinationFilters so that
    /// row i of each belongs together.
    /// </summary>
    private System.Collections.Generic.IList<string> sourceFilters;
    private System.Collections.Generic.IList<string> destinationFilters;
    /// <summary>
    /// Chars count as 2 bytes each, the size of a .NET char, and segments as 8, on a base of 12.
    /// </summary>
    public override int ComputeSize() {
        int size = 12;
        if (SourceFilterRefs != null) {
            size += SourceFilterRefs.Count * 8;
        }
        if (DestinationFilterRefs != null) {
            size += DestinationFilterRefs.Count * 8;
        }
        if (SourceFilterChars != null) {
            size += SourceFilterChars.Length * 2;
        }
        if (DestinationFilterChars != null) {
            size += DestinationFilterChars.Length * 2;
        }
        return size;
    }
    /// <summary>
    /// Child tables are read past and dropped. Fields are matched by label, and each known field
    /// reads its segments with their kind, then its char data.
    /// </summary>
    internal static DisputantInfo ReadDisputantInfo(SchemaStreamReader reader, SchemaModel model) {
        ModelTable table = model.FindByName("DisputantInfo");
        DisputantInfo result = new DisputantInfo();
        if (table.HasChildTables()) {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren()) {
                int size = reader.ReadVarUInt();
                reader.SkipBytes(size);
            }
        }
        foreach (ModelField field in table.GetFields()) {
            int size = reader.ReadVarUInt();
            switch (field.GetLabel()) {
            case "AliasSourceFilter":
                result.SourceFilterRefs = reader.ReadRangeOrSingle(out result.SourceFilterRefsKind);
                result.SourceFilterChars = reader.ReadDeltaCharArray();
                break;
            case "AliasDestinationFilter":
                result.DestinationFilterRefs = reader.ReadRangeOrSingle(out result.DestinationFilterRefsKind);
                result.DestinationFilterChars = reader.ReadDeltaCharArray();
                break;
            default:
                reader.SkipBytes(size);
                break;
            }
        }
        return result;
    }
    /// <summary>
    /// Writes the source column before the destination column, each in its own nested section,
    /// matching the reader's field handling.
    /// </summary>
    internal void Write(ColumnWriter writer) {
        writer.WriteNested(new System.Action<ColumnWriter>(WriteSourceFilter));
        writer.WriteNested(new System.Action<ColumnWriter>(WriteDestinationFilter));
    }
    internal static DisputantInfo Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        return new DisputantInfo(){lengthsToUpdate = lengthToUpdate, sourceFilters = new System.Collections.Generic.List<string>(), destinationFilters = new System.Collections.Generic.List<string>()};
    }
    /// <summary>
    /// Both strings are appended together, so the two columns always have the same row count.
    /// </summary>
    public void AddFilters(string sourceFilter, string destinationFilter) {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        sourceFilters.Add(sourceFilter);
        destinationFilters.Add(destinationFilter);
    }
    /// <summary>
    /// Splits each list into segments over one char array, then drops the list. AddFilters after
    /// Finish throws on the null lists.
    /// </summary>
    internal void Finish() {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.SplitSharedPrefixes(sourceFilters, out SourceFilterRefs, out SourceFilterChars);
        sourceFilters = null;
        splitter.SplitSharedPrefixes(destinationFilters, out DestinationFilterRefs, out DestinationFilterChars);
        destinationFilters = null;
    }
    public DisputantInfo() {
    }
    private void WriteSourceFilter(ColumnWriter writer) {
        writer.WriteSpans(SourceFilterRefs, false);
        writer.WriteChars(SourceFilterChars);
    }
    private void WriteDestinationFilter(ColumnWriter writer) {
        writer.WriteSpans(DestinationFilterRefs, false);
        writer.WriteChars(DestinationFilterChars);
    }
}
internal class DisputantInfoAccessor : ViewBase<DisputantInfo> {
    public DisputantInfoAccessor() {
    }
    internal DisputantInfoAccessor(DisputantInfo source, int index) : base(source, index) {
    }
    /// <summary>
    /// Applies the same segment rules as VenueId over the source filter columns; OnePerRow gives
    /// the single char at the row index.
    /// </summary>
    public string SourceFilter() {
        if (GetMessage().SourceFilterChars == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (GetMessage().SourceFilterRefsKind == VectorKind.OnePerRow) {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        } else if (GetMessage().SourceFilterRefsKind == VectorKind.SingleRange) {
            segment = GetMessage().SourceFilterRefs[0];
        } else if (GetMessage().SourceFilterRefsKind != VectorKind.Empty) {
            if (GetMessage().SourceFilterRefs.Count <= GetRowIndex()) {
                return null;
            }
            segment = GetMessage().SourceFilterRefs[GetRowIndex()];
        }
        return new string(GetMessage().SourceFilterChars, segment.Offset(), segment.Count());
    }
    /// <summary>
    /// Mirrors SourceFilter for the destination columns, with null for a missing char array or a
    /// row past the segments.
    /// </summary>
    public string DestinationFilter() {
        if (GetMessage().DestinationFilterChars == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (GetMessage().DestinationFilterRefsKind == VectorKind.OnePerRow) {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        } else if (GetMessage().DestinationFilterRefsKind == VectorKind.SingleRange) {
            segment = GetMessage().DestinationFilterRefs[0];
        } else if (GetMessage().DestinationFilterRefsKind != VectorKind.Empty) {
            if (GetMessage().DestinationFilterRefs.Count <= GetRowIndex()) {
                return null;
            }
            segment = GetMessage().DestinationFilterRefs[GetRowIndex()];
        }
        return new string(GetMessage().DestinationFilterChars, segment.Offset(), segment.Count());
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "AliasSourceFilter: {0}", ViewBase<DisputantInfo>.FormatValue(SourceFilter()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", AliasDestinationFilter: {0}", ViewBase<DisputantInfo>.FormatValue(DestinationFilter()));
        return builder.ToString();
    }
}
/// <summary>
/// Pairs an id column with a value union column: row i of Ids and row i of Value describe the same
/// property.
/// </summary>
internal class EntityProperty : MessageBase {
    internal System.Collections.Generic.IList<int> Ids;
    public EntityPropertyValue Value;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    public override int ComputeSize() {
        int size = 12;
        if (Ids != null) {
            size += Ids.Count * 4;
        }
        if (Value != null) {
            size += Value.ComputeSize();
        }
        return size;
    }
    /// <summary>
    /// Reads the Id field as an int array and the Value field through the union's reader; other
    /// fields and all child tables are skipped by length.
    /// </summary>
    internal static EntityProperty ReadEntityProperty(SchemaStreamReader reader, SchemaModel model) {
        ModelTable table = model.FindByName("EntityProperty");
        EntityProperty result = new EntityProperty();
        if (table.HasChildTables()) {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren()) {
                int size = reader.ReadVarUInt();
                reader.SkipBytes(size);
            }
        }
        foreach (ModelField field in table.GetFields()) {
            int size = reader.ReadVarUInt();
            switch (field.GetLabel()) {
            case "Id":
                result.Ids = reader.ReadDeltaInt32Array();
                break;
            case "Value":
                result.Value = EntityPropertyValue.ReadEntityPropertyValue(reader, model);
                break;
            default:
                reader.SkipBytes(size);
                break;
            }
        }
        return result;
    }
    /// <summary>
    /// Writes the ids and then the value union, each in its own nested section.
    /// </summary>
    internal void Write(ColumnWriter writer) {
        writer.WriteNested(new System.Action<ColumnWriter>(WriteIds));
        writer.WriteNested(new System.Action<ColumnWriter>(WriteValue));
    }
    /// <summary>
    /// The value union gets no length lists, so its AddType calls do not count toward this record's
    /// parents.
    /// </summary>
    internal static EntityProperty Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        return new EntityProperty(){lengthsToUpdate = lengthToUpdate, Ids = new System.Collections.Generic.List<int>(), Value = EntityPropertyValue.Create(System.Array.Empty<System.Collections.Generic.IList<int>>())};
    }
    /// <summary>
    /// Counts one more property for the parent's current row. Each id needs a matching
    /// Value.AddType call, because the accessor reads Value at the same row index.
    /// </summary>
    public void AddId(int id) {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        Ids.Add(id);
    }
    /// <summary>
    /// Ids need no conversion; only the value union has tables to build.
    /// </summary>
    internal void Finish() {
        Value.Finish();
    }
    public EntityProperty() {
    }
    private void WriteIds(ColumnWriter writer) {
        writer.WriteInt32s(Ids);
    }
    private void WriteValue(ColumnWriter writer) {
        Value.Write(writer);
    }
}
internal class EntityPropertyAccessor : ViewBase<EntityProperty> {
    public EntityPropertyAccessor() {
    }
    internal EntityPropertyAccessor(EntityProperty source, int index) : base(source, index) {
    }
    /// <summary>
    /// Returns 0 when there is no id column or when the row is past its end.
    /// </summary>
    public int Id() {
        if (GetMessage().Ids == null) {
            return 0;
        }
        if (GetMessage().Ids.Count <= GetRowIndex()) {
            return 0;
        }
        return GetMessage().Ids[GetRowIndex()];
    }
    /// <summary>
    /// Passes this row index straight to the value union, which relies on exactly one value per id.
    /// </summary>
    private EntityPropertyValueAccessor GetValue() {
        if (GetMessage().Value == null) {
            return null;
        }
        return new EntityPropertyValueAccessor(GetMessage().Value, GetRowIndex());
    }
    public EntityPropertyValueAccessor Value() {
        return GetValue();
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Id: {0}", ViewBase<EntityProperty>.FormatValue(Id()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", Value: {0}", ViewBase<EntityProperty>.FormatValue(GetValue()));
        return builder.ToString();
    }
}
/// <summary>
/// Tagged union with two kinds: tag 1 reads from the Bin child column, and tag 2 from the string
/// columns held inline here.
/// </summary>
internal class EntityPropertyValue : MessageBase {
    internal System.Collections.Generic.IList<byte> TypeTags;
    internal System.Collections.Generic.IList<int> Offsets;
    public BinEntityPropertyValue Bin;
    internal System.Collections.Generic.IList<Segment> StringRefs;
    internal VectorKind StringRefsKind;
    internal char[] StringChars;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    /// <summary>
    /// Public build list. The caller appends one string for each string-tagged row, and Finish
    /// converts the list and drops it.
    /// </summary>
    public System.Collections.Generic.IList<string> Strings;
    /// <summary>
    /// Adds 12, plus one per tag, 4 per offset, 8 per segment, 2 per char, and the bin column. With
    /// 2 tags, 2 offsets, 1 segment, 5 chars and a bin of 20, that is 12 + 2 + 8 + 8 + 10 + 20 =
    /// 60.
    /// </summary>
    public override int ComputeSize() {
        int size = 12;
        if (TypeTags != null) {
            size += TypeTags.Count;
        }
        if (Offsets != null) {
            size += Offsets.Count * 4;
        }
        if (StringRefs != null) {
            size += StringRefs.Count * 8;
        }
        if (StringChars != null) {
            size += StringChars.Length * 2;
        }
        if (Bin != null) {
            size += Bin.ComputeSize();
        }
        return size;
    }
    internal static EntityPropertyValue ReadEntityPropertyValue(SchemaStreamReader reader, SchemaModel model) {
        ModelTable table = model.FindByName("EntityPropertyValue");
        EntityPropertyValue result = new EntityPropertyValue();
        if (table.HasChildTables()) {
            result.TypeTags = reader.ReadDeltaByteArray();
            // As with the other unions, offsets are derived from the tags rather than read.
            result.Offsets = reader.ComputeRankTable(result.TypeTags);
            foreach (ModelTable child in table.GetChildren()) {
                int size = reader.ReadVarUInt();
                switch (child.GetLabel()) {
                case "BinEntityPropertyValue":
                    result.Bin = BinEntityPropertyValue.ReadBin(reader, model);
                    break;
                // The string kind has no class of its own; its segments and chars are read
                // straight into this union's fields.
                case "StringEntityPropertyValue":
                    result.StringRefs = reader.ReadRangeOrSingle(out result.StringRefsKind);
                    result.StringChars = reader.ReadDeltaCharArray();
                    break;
                default:
                    reader.SkipBytes(size);
                    break;
                }
            }
        }
        foreach (ModelField field in table.GetFields()) {
            int size = reader.ReadVarUInt();
            reader.SkipBytes(size);
        }
        return result;
    }
    /// <summary>
    /// Writes tags, then the bin column, then the string column.
    /// </summary>
    internal void Write(ColumnWriter writer) {
        writer.WriteBytes(TypeTags);
        writer.WriteNested(new System.Action<ColumnWriter>(WriteBin));
        writer.WriteNested(new System.Action<ColumnWriter>(WriteStrings));
    }
    internal static EntityPropertyValue Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        return new EntityPropertyValue(){lengthsToUpdate = lengthToUpdate, TypeTags = new System.Collections.Generic.List<byte>(), Bin = BinEntityPropertyValue.Create(System.Array.Empty<System.Collections.Generic.IList<int>>()), Strings = new System.Collections.Generic.List<string>()};
    }
    public void AddType(EntityPropertyValueKind type) {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        TypeTags.Add((byte)type);
    }
    /// <summary>
    /// Builds offsets from the tags, then the bin segments, then splits the strings into segments
    /// and chars. Strings is null afterward, so appending to it after Finish throws.
    /// </summary>
    internal void Finish() {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeTypeOrdinals(TypeTags, out Offsets);
        Bin.Finish();
        splitter.SplitSharedPrefixes(Strings, out StringRefs, out StringChars);
        Strings = null;
    }
    public EntityPropertyValue() {
    }
    private void WriteBin(ColumnWriter writer) {
        Bin.Write(writer);
    }
    private void WriteStrings(ColumnWriter writer) {
        writer.WriteSpans(StringRefs, false);
        writer.WriteChars(StringChars);
    }
}
internal class EntityPropertyValueAccessor : ViewBase<EntityPropertyValue> {
    public EntityPropertyValueAccessor() {
    }
    internal EntityPropertyValueAccessor(EntityPropertyValue source, int index) : base(source, index) {
    }
    public EntityPropertyValueKind ItemType() {
        if (GetMessage().TypeTags.Count <= GetRowIndex()) {
            return default(EntityPropertyValueKind);
        }
        return (EntityPropertyValueKind)GetMessage().TypeTags[GetRowIndex()];
    }
    /// <summary>
    /// Tag 1 selects the bin row at Offsets[row]; other tags, or rows past the tags, give null.
    /// </summary>
    private BinEntityPropertyValueAccessor GetBin() {
        if (GetMessage().TypeTags.Count <= GetRowIndex()) {
            return null;
        }
        if (GetMessage().TypeTags[GetRowIndex()] != 1) {
            return null;
        }
        return new BinEntityPropertyValueAccessor(GetMessage().Bin, GetMessage().Offsets[GetRowIndex()]);
    }
    public BinEntityPropertyValueAccessor Bin() {
        return GetBin();
    }
    /// <summary>
    /// Tag 2 selects a string. Unlike the other string getters, the position used is Offsets[row],
    /// not the row index. OnePerRow gives the single char at Offsets[row], and other non-Empty
    /// kinds read StringRefs at that position; for example, row 5 with offset 2 reads
    /// StringRefs[2].
    /// </summary>
    public string String() {
        if (GetMessage().TypeTags.Count <= GetRowIndex()) {
            return null;
        }
        if (GetMessage().TypeTags[GetRowIndex()] != 2) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (GetMessage().StringRefsKind == VectorKind.OnePerRow) {
            segment.SetOffset(GetMessage().Offsets[GetRowIndex()]);
            segment.SetCount(1);
        } else if (GetMessage().StringRefsKind == VectorKind.SingleRange) {
            segment = GetMessage().StringRefs[0];
        } else if (GetMessage().StringRefsKind != VectorKind.Empty) {
            segment = GetMessage().StringRefs[GetMessage().Offsets[GetRowIndex()]];
        }
        return new string(GetMessage().StringChars, segment.Offset(), segment.Count());
    }
    /// <summary>
    /// Appends the bin or string text only for those two kinds; any other tag prints the type
    /// alone.
    /// </summary>
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Type: {0}", ItemType());
        switch (ItemType()) {
        case EntityPropertyValueKind.BinEntityPropertyValue:
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<EntityPropertyValue>.FormatValue(GetBin()));
            break;
        case EntityPropertyValueKind.StringEntityPropertyValue:
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<EntityPropertyValue>.FormatValue(String()));
            break;
        }
        return builder.ToString();
    }
}
/// <summary>
/// Byte-array column: Bytes holds every value end to end, and BinRefs holds the segment of each.
/// </summary>
internal class BinEntityPropertyValue : MessageBase {
    internal System.Collections.Generic.IList<Segment> BinRefs;
    internal VectorKind BinRefsKind;
    internal System.Collections.Generic.IList<byte> Bytes;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    private System.Collections.Generic.IList<int> byteCounts;
    /// <summary>
    /// Counts one byte per stored byte plus 8 per segment, on a base of 12.
    /// </summary>
    public override int ComputeSize() {
        int size = 12;
        if (BinRefs != null) {
            size += BinRefs.Count * 8;
        }
        if (Bytes != null) {
            size += Bytes.Count;
        }
        return size;
    }
    internal static BinEntityPropertyValue ReadBin(SchemaStreamReader reader, SchemaModel model) {
        ModelTable table = model.FindByName("BinEntityPropertyValue");
        BinEntityPropertyValue result = new BinEntityPropertyValue();
        // Child tables are read past and dropped; only the BinValue field is parsed.
        if (table.HasChildTables()) {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren()) {
                int size = reader.ReadVarUInt();
                reader.SkipBytes(size);
            }
        }
        foreach (ModelField field in table.GetFields()) {
            int size = reader.ReadVarUInt();
            if (field.GetLabel() == "BinValue") {
                // Segments come first, then the flat byte list, both within the BinValue field
                // section.
                result.BinRefs = reader.ReadEncodedRangesChecked(out result.BinRefsKind);
                result.Bytes = reader.ReadDeltaByteArray();
            } else {
                reader.SkipBytes(size);
            }
        }
        return result;
    }
    internal void Write(ColumnWriter writer) {
        writer.WriteNested(new System.Action<ColumnWriter>(WriteBinValue));
    }
    /// <summary>
    /// Bytes starts as a List so AddBytes can cast and append.
    /// </summary>
    internal static BinEntityPropertyValue Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        return new BinEntityPropertyValue(){lengthsToUpdate = lengthToUpdate, byteCounts = new System.Collections.Generic.List<int>(), Bytes = new System.Collections.Generic.List<byte>()};
    }
    /// <summary>
    /// Appends the run and records its length. AddBytes with 3 bytes, then with 1 byte, leaves 4
    /// bytes and byteCounts [3, 1]. An empty input still adds a row of length 0.
    /// </summary>
    public void AddBytes(System.Collections.Generic.IList<byte> bytes) {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        ((System.Collections.Generic.List<byte>)Bytes).AddRange(bytes);
        byteCounts.Add(bytes.Count);
    }
    /// <summary>
    /// Turns byteCounts into BinRefs and drops the counts, so AddBytes after Finish throws on the
    /// null list.
    /// </summary>
    internal void Finish() {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(byteCounts, out BinRefs);
        byteCounts = null;
    }
    public BinEntityPropertyValue() {
    }
    /// <summary>
    /// Writes span starts, then the bytes, matching the reader's order.
    /// </summary>
    private void WriteBinValue(ColumnWriter writer) {
        writer.WriteSpanStarts(BinRefs);
        writer.WriteBytes(Bytes);
    }
}
internal class BinEntityPropertyValueAccessor : ViewBase<BinEntityPropertyValue> {
    public BinEntityPropertyValueAccessor() {
    }
    internal BinEntityPropertyValueAccessor(BinEntityPropertyValue source, int index) : base(source, index) {
    }
    /// <summary>
    /// Applies the same kind rules as VenueId and returns a RangeList over Bytes. The Empty kind
    /// gives an empty range, and a row past BinRefs or a missing byte column gives null.
    /// </summary>
    private System.Collections.Generic.IList<byte> GetBytes() {
        if (GetMessage().Bytes == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (GetMessage().BinRefsKind == VectorKind.OnePerRow) {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        } else if (GetMessage().BinRefsKind == VectorKind.SingleRange) {
            segment = GetMessage().BinRefs[0];
        } else if (GetMessage().BinRefsKind != VectorKind.Empty) {
            if (GetMessage().BinRefs.Count <= GetRowIndex()) {
                return null;
            }
            segment = GetMessage().BinRefs[GetRowIndex()];
        }
        return new RangeList<byte>(GetMessage().Bytes, segment);
    }
    public System.Collections.Generic.IList<byte> Bytes() {
        return GetBytes();
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "BinValue: {0}", ViewBase<BinEntityPropertyValue>.FormatValue(GetBytes()));
        return builder.ToString();
    }
}
