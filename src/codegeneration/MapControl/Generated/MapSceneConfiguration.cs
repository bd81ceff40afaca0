internal class Venue : ViewBase<VenueInfo> {
    public Venue() {
    }
    internal Venue(VenueInfo source, int index) : base(source, index) {
    }
    public string VenueId() {
        if (dsv().VenueIdChars == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().VenueIdKind == VectorKind.Identity) {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        } else if (dsv().VenueIdKind == VectorKind.Constant) {
            segment = dsv().VenueIds[0];
        } else if (dsv().VenueIdKind != VectorKind.Empty) {
            if (dsv().VenueIds.Count <= dsx()) {
                return null;
            }
            segment = dsv().VenueIds[dsx()];
        }
        return new string(dsv().VenueIdChars, segment.Offset(), segment.Count());
    }
    public string LayoutName() {
        if (dsv().LayoutNameChars == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().LayoutNameKind == VectorKind.Identity) {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        } else if (dsv().LayoutNameKind == VectorKind.Constant) {
            segment = dsv().LayoutNames[0];
        } else if (dsv().LayoutNameKind != VectorKind.Empty) {
            if (dsv().LayoutNames.Count <= dsx()) {
                return null;
            }
            segment = dsv().LayoutNames[dsx()];
        }
        return new string(dsv().LayoutNameChars, segment.Offset(), segment.Count());
    }
    public int DrawingId() {
        if (dsv().DrawingIds == null) {
            return 0;
        }
        if (dsv().DrawingIds.Count <= dsx()) {
            return 0;
        }
        return dsv().DrawingIds[dsx()];
    }
    public string YellowPagesId() {
        if (dsv().YellowPagesChars == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().YellowPagesKind == VectorKind.Identity) {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        } else if (dsv().YellowPagesKind == VectorKind.Constant) {
            segment = dsv().YellowPagesIds[0];
        } else if (dsv().YellowPagesKind != VectorKind.Empty) {
            if (dsv().YellowPagesIds.Count <= dsx()) {
                return null;
            }
            segment = dsv().YellowPagesIds[dsx()];
        }
        return new string(dsv().YellowPagesChars, segment.Offset(), segment.Count());
    }
    private OutlineUnionAccessor GetOutline() {
        if (dsv().Outline == null) {
            return null;
        }
        return new OutlineUnionAccessor(dsv().Outline, dsx());
    }
    public OutlineUnionAccessor Outline() {
        return GetOutline();
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "VenueId: {0}", ViewBase<VenueInfo>.dta(VenueId()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", LayoutName: {0}", ViewBase<VenueInfo>.dta(LayoutName()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", DrawingId: {0}", ViewBase<VenueInfo>.dta(DrawingId()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", YellowPagesId: {0}", ViewBase<VenueInfo>.dta(YellowPagesId()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", Outline: {0}", ViewBase<VenueInfo>.dta(GetOutline()));
        return builder.ToString();
    }
}
internal class OutlineUnion : MessageBase {
    internal System.Collections.Generic.IList<byte> TypeTags;
    internal System.Collections.Generic.IList<int> Offsets;
    public OutlinePolygon Outline;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    public int ComputeSize() {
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
        ModelTable table = model.FindByName("MaybeOutline");
        OutlineUnion result = new OutlineUnion();
        if (table.HasChildTables()) {
            result.TypeTags = reader.ReadDeltaByteArray();
            result.Offsets = reader.ComputeRankTable(result.TypeTags);
            foreach (ModelTable child in table.GetChildren()) {
                int size = reader.ReadVarUInt();
                if (child.GetLabel() == "OutlinePolygon") {
                    result.Outline = OutlinePolygon.ReadOutlinePolygon(reader, model);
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
        writer.WriteNested(new System.Action<ColumnWriter>(WriteOutline));
    }
    internal static OutlineUnion Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        return new OutlineUnion(){lengthsToUpdate = lengthToUpdate, TypeTags = new System.Collections.Generic.List<byte>(), Outline = OutlinePolygon.Create(System.Array.Empty<System.Collections.Generic.IList<int>>())};
    }
    public void AddType(Mode type) {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        TypeTags.Add((byte)type);
    }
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
internal class OutlineUnionAccessor : ViewBase<OutlineUnion> {
    public OutlineUnionAccessor() {
    }
    internal OutlineUnionAccessor(OutlineUnion source, int index) : base(source, index) {
    }
    public Mode ItemType() {
        if (dsv().TypeTags.Count <= dsx()) {
            return default(Mode);
        }
        return (Mode)dsv().TypeTags[dsx()];
    }
    private OutlinePolygonAccessor GetPolygon() {
        if (dsv().TypeTags.Count <= dsx()) {
            return null;
        }
        if (dsv().TypeTags[dsx()] != 1) {
            return null;
        }
        return new OutlinePolygonAccessor(dsv().Outline, dsv().Offsets[dsx()]);
    }
    public OutlinePolygonAccessor Outline() {
        return GetPolygon();
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Type: {0}", ItemType());
        if (ItemType() == Mode.OutlinePolygon) {
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<OutlineUnion>.dta(GetPolygon()));
        }
        return builder.ToString();
    }
}
internal class OutlinePolygon : MessageBase {
    internal System.Collections.Generic.IList<Segment> RingRefs;
    internal VectorKind RingRefsKind;
    public OutlineRing Ring;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    private System.Collections.Generic.IList<int> ringLengths;
    public int ComputeSize() {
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
    internal static OutlinePolygon Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        OutlinePolygon polygon = new OutlinePolygon();
        polygon.lengthsToUpdate = lengthToUpdate;
        polygon.ringLengths = new System.Collections.Generic.List<int>();
        polygon.Ring = OutlineRing.Create(new System.Collections.Generic.IList<int>[]{polygon.ringLengths});
        return polygon;
    }
    public void AddRing() {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        ringLengths.Add(0);
    }
    internal void Finish() {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(ringLengths, out RingRefs);
        ringLengths = null;
        Ring.Finish();
    }
    public OutlinePolygon() {
    }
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
    private System.Collections.Generic.IList<OutlineRingAccessor> GetRings() {
        if (dsv().Ring == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().RingRefsKind == VectorKind.Identity) {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        } else if (dsv().RingRefsKind == VectorKind.Constant) {
            segment = dsv().RingRefs[0];
        } else if (dsv().RingRefsKind != VectorKind.Empty) {
            if (dsv().RingRefs.Count <= dsx()) {
                return null;
            }
            segment = dsv().RingRefs[dsx()];
        }
        return new ChunkList<OutlineRingAccessor, OutlineRing>(dsv().Ring, segment);
    }
    public System.Collections.Generic.IList<OutlineRingAccessor> Rings() {
        return GetRings();
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Ring: {0}", ViewBase<OutlinePolygon>.dta(GetRings()));
        return builder.ToString();
    }
}
internal class OutlineRing : MessageBase {
    internal System.Collections.Generic.IList<Segment> PointRefs;
    internal VectorKind PointRefsKind;
    internal System.Collections.Generic.IList<MortonPoint> Points;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    private System.Collections.Generic.IList<int> pointCounts;
    public int ComputeSize() {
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
    internal static OutlineRing Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        return new OutlineRing(){lengthsToUpdate = lengthToUpdate, pointCounts = new System.Collections.Generic.List<int>(), Points = new System.Collections.Generic.List<MortonPoint>()};
    }
    public void AddPoints(System.Collections.Generic.IList<MortonPoint> points) {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        ((System.Collections.Generic.List<MortonPoint>)Points).AddRange(points);
        pointCounts.Add(points.Count);
    }
    internal void Finish() {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(pointCounts, out PointRefs);
        pointCounts = null;
    }
    public OutlineRing() {
    }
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
    private System.Collections.Generic.IList<MortonPoint> GetPoints() {
        if (dsv().Points == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().PointRefsKind == VectorKind.Identity) {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        } else if (dsv().PointRefsKind == VectorKind.Constant) {
            segment = dsv().PointRefs[0];
        } else if (dsv().PointRefsKind != VectorKind.Empty) {
            if (dsv().PointRefs.Count <= dsx()) {
                return null;
            }
            segment = dsv().PointRefs[dsx()];
        }
        return new RangeList<MortonPoint>(dsv().Points, segment);
    }
    public System.Collections.Generic.IList<MortonPoint> Points() {
        return GetPoints();
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Point: {0}", ViewBase<OutlineRing>.dta(GetPoints()));
        return builder.ToString();
    }
}
internal class DisputantOption : MessageBase {
    internal System.Collections.Generic.IList<byte> TypeTags;
    internal System.Collections.Generic.IList<int> Offsets;
    public DisputantInfo Info;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    public int ComputeSize() {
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
    internal static DisputantOption Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        return new DisputantOption(){lengthsToUpdate = lengthToUpdate, TypeTags = new System.Collections.Generic.List<byte>(), Info = DisputantInfo.Create(System.Array.Empty<System.Collections.Generic.IList<int>>())};
    }
    public void AddType(DisputantKind type) {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        TypeTags.Add((byte)type);
    }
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
        if (dsv().TypeTags.Count <= dsx()) {
            return default(DisputantKind);
        }
        return (DisputantKind)dsv().TypeTags[dsx()];
    }
    private DisputantInfoAccessor GetInfo() {
        if (dsv().TypeTags.Count <= dsx()) {
            return null;
        }
        if (dsv().TypeTags[dsx()] != 1) {
            return null;
        }
        return new DisputantInfoAccessor(dsv().Info, dsv().Offsets[dsx()]);
    }
    public DisputantInfoAccessor Info() {
        return GetInfo();
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Type: {0}", ItemType());
        if (ItemType() == DisputantKind.DisputantInfo) {
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<DisputantOption>.dta(GetInfo()));
        }
        return builder.ToString();
    }
}
internal class DisputantInfo : MessageBase {
    internal System.Collections.Generic.IList<Segment> SourceFilterRefs;
    internal VectorKind SourceFilterRefsKind;
    internal char[] SourceFilterChars;
    internal System.Collections.Generic.IList<Segment> DestinationFilterRefs;
    internal VectorKind DestinationFilterRefsKind;
    internal char[] DestinationFilterChars;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    private System.Collections.Generic.IList<string> sourceFilters;
    private System.Collections.Generic.IList<string> destinationFilters;
    public int ComputeSize() {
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
    internal void Write(ColumnWriter writer) {
        writer.WriteNested(new System.Action<ColumnWriter>(WriteSourceFilter));
        writer.WriteNested(new System.Action<ColumnWriter>(WriteDestinationFilter));
    }
    internal static DisputantInfo Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        return new DisputantInfo(){lengthsToUpdate = lengthToUpdate, sourceFilters = new System.Collections.Generic.List<string>(), destinationFilters = new System.Collections.Generic.List<string>()};
    }
    public void AddFilters(string sourceFilter, string destinationFilter) {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        sourceFilters.Add(sourceFilter);
        destinationFilters.Add(destinationFilter);
    }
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
    public string SourceFilter() {
        if (dsv().SourceFilterChars == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().SourceFilterRefsKind == VectorKind.Identity) {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        } else if (dsv().SourceFilterRefsKind == VectorKind.Constant) {
            segment = dsv().SourceFilterRefs[0];
        } else if (dsv().SourceFilterRefsKind != VectorKind.Empty) {
            if (dsv().SourceFilterRefs.Count <= dsx()) {
                return null;
            }
            segment = dsv().SourceFilterRefs[dsx()];
        }
        return new string(dsv().SourceFilterChars, segment.Offset(), segment.Count());
    }
    public string DestinationFilter() {
        if (dsv().DestinationFilterChars == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().DestinationFilterRefsKind == VectorKind.Identity) {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        } else if (dsv().DestinationFilterRefsKind == VectorKind.Constant) {
            segment = dsv().DestinationFilterRefs[0];
        } else if (dsv().DestinationFilterRefsKind != VectorKind.Empty) {
            if (dsv().DestinationFilterRefs.Count <= dsx()) {
                return null;
            }
            segment = dsv().DestinationFilterRefs[dsx()];
        }
        return new string(dsv().DestinationFilterChars, segment.Offset(), segment.Count());
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "AliasSourceFilter: {0}", ViewBase<DisputantInfo>.dta(SourceFilter()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", AliasDestinationFilter: {0}", ViewBase<DisputantInfo>.dta(DestinationFilter()));
        return builder.ToString();
    }
}
internal class EntityProperty : MessageBase {
    internal System.Collections.Generic.IList<int> Ids;
    public EntityPropertyValue Value;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    public int ComputeSize() {
        int size = 12;
        if (Ids != null) {
            size += Ids.Count * 4;
        }
        if (Value != null) {
            size += Value.ComputeSize();
        }
        return size;
    }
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
    internal void Write(ColumnWriter writer) {
        writer.WriteNested(new System.Action<ColumnWriter>(WriteIds));
        writer.WriteNested(new System.Action<ColumnWriter>(WriteValue));
    }
    internal static EntityProperty Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        return new EntityProperty(){lengthsToUpdate = lengthToUpdate, Ids = new System.Collections.Generic.List<int>(), Value = EntityPropertyValue.Create(System.Array.Empty<System.Collections.Generic.IList<int>>())};
    }
    public void AddId(int id) {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        Ids.Add(id);
    }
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
    public int Id() {
        if (dsv().Ids == null) {
            return 0;
        }
        if (dsv().Ids.Count <= dsx()) {
            return 0;
        }
        return dsv().Ids[dsx()];
    }
    private EntityPropertyValueAccessor GetValue() {
        if (dsv().Value == null) {
            return null;
        }
        return new EntityPropertyValueAccessor(dsv().Value, dsx());
    }
    public EntityPropertyValueAccessor Value() {
        return GetValue();
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Id: {0}", ViewBase<EntityProperty>.dta(Id()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", Value: {0}", ViewBase<EntityProperty>.dta(GetValue()));
        return builder.ToString();
    }
}
internal class EntityPropertyValue : MessageBase {
    internal System.Collections.Generic.IList<byte> TypeTags;
    internal System.Collections.Generic.IList<int> Offsets;
    public BinEntityPropertyValue Bin;
    internal System.Collections.Generic.IList<Segment> StringRefs;
    internal VectorKind StringRefsKind;
    internal char[] StringChars;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    public System.Collections.Generic.IList<string> Strings;
    public int ComputeSize() {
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
            result.Offsets = reader.ComputeRankTable(result.TypeTags);
            foreach (ModelTable child in table.GetChildren()) {
                int size = reader.ReadVarUInt();
                switch (child.GetLabel()) {
                case "BinEntityPropertyValue":
                    result.Bin = BinEntityPropertyValue.ReadBin(reader, model);
                    break;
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
        if (dsv().TypeTags.Count <= dsx()) {
            return default(EntityPropertyValueKind);
        }
        return (EntityPropertyValueKind)dsv().TypeTags[dsx()];
    }
    private BinEntityPropertyValueAccessor GetBin() {
        if (dsv().TypeTags.Count <= dsx()) {
            return null;
        }
        if (dsv().TypeTags[dsx()] != 1) {
            return null;
        }
        return new BinEntityPropertyValueAccessor(dsv().Bin, dsv().Offsets[dsx()]);
    }
    public BinEntityPropertyValueAccessor Bin() {
        return GetBin();
    }
    public string String() {
        if (dsv().TypeTags.Count <= dsx()) {
            return null;
        }
        if (dsv().TypeTags[dsx()] != 2) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().StringRefsKind == VectorKind.Identity) {
            segment.SetOffset(dsv().Offsets[dsx()]);
            segment.SetCount(1);
        } else if (dsv().StringRefsKind == VectorKind.Constant) {
            segment = dsv().StringRefs[0];
        } else if (dsv().StringRefsKind != VectorKind.Empty) {
            segment = dsv().StringRefs[dsv().Offsets[dsx()]];
        }
        return new string(dsv().StringChars, segment.Offset(), segment.Count());
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Type: {0}", ItemType());
        switch (ItemType()) {
        case EntityPropertyValueKind.BinEntityPropertyValue:
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<EntityPropertyValue>.dta(GetBin()));
            break;
        case EntityPropertyValueKind.StringEntityPropertyValue:
            builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<EntityPropertyValue>.dta(String()));
            break;
        }
        return builder.ToString();
    }
}
internal class BinEntityPropertyValue : MessageBase {
    internal System.Collections.Generic.IList<Segment> BinRefs;
    internal VectorKind BinRefsKind;
    internal System.Collections.Generic.IList<byte> Bytes;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    private System.Collections.Generic.IList<int> byteCounts;
    public int ComputeSize() {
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
    internal static BinEntityPropertyValue Create(params System.Collections.Generic.IList<int>[] lengthToUpdate) {
        return new BinEntityPropertyValue(){lengthsToUpdate = lengthToUpdate, byteCounts = new System.Collections.Generic.List<int>(), Bytes = new System.Collections.Generic.List<byte>()};
    }
    public void AddBytes(System.Collections.Generic.IList<byte> bytes) {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate) {
            lengths[lengths.Count - 1]++;
        }
        ((System.Collections.Generic.List<byte>)Bytes).AddRange(bytes);
        byteCounts.Add(bytes.Count);
    }
    internal void Finish() {
        PrefixSplitter splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(byteCounts, out BinRefs);
        byteCounts = null;
    }
    public BinEntityPropertyValue() {
    }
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
    private System.Collections.Generic.IList<byte> GetBytes() {
        if (dsv().Bytes == null) {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().BinRefsKind == VectorKind.Identity) {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        } else if (dsv().BinRefsKind == VectorKind.Constant) {
            segment = dsv().BinRefs[0];
        } else if (dsv().BinRefsKind != VectorKind.Empty) {
            if (dsv().BinRefs.Count <= dsx()) {
                return null;
            }
            segment = dsv().BinRefs[dsx()];
        }
        return new RangeList<byte>(dsv().Bytes, segment);
    }
    public System.Collections.Generic.IList<byte> Bytes() {
        return GetBytes();
    }
    public override string ToString() {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "BinValue: {0}", ViewBase<BinEntityPropertyValue>.dta(GetBytes()));
        return builder.ToString();
    }
}
