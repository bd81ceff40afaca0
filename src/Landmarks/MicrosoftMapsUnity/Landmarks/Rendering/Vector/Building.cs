/// <summary>
/// Stores building rows column by column: one height, anchor and byte identifier per building, plus
/// a group of rings kept in a nested Ring2 table. Read decodes whichever fields the schema model
/// lists for "Building". The builder path is CreateWithUpdates, one Add per building, then Finish,
/// which turns the collected per-row ring and identifier lengths into range lists.
/// RegisterWriteActions writes every column, so a built instance needs Finish first, because
/// RingOffsets and BuildingIds only exist after it.
/// </summary>
internal class Building : MessageBase
{
    internal System.Collections.Generic.IList<Segment> RingOffsets;

    internal VectorKind RingOffsetsKind;

    public Ring2 RingGeometry;

    internal System.Collections.Generic.IList<short> Heights;

    internal System.Collections.Generic.IList<MortonPoint> Anchors;

    internal System.Collections.Generic.IList<Segment> BuildingIds;

    internal VectorKind BuildingIdsKind;

    internal System.Collections.Generic.IList<byte> BuildingIdBytes;
    /// <summary>
    /// Count lists belonging to enclosing tables. Add increments the last entry of each one, so a
    /// caller that passes its own per-row count list sees it grow by one for each building added.
    /// </summary>
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;

    private System.Collections.Generic.IList<int> ringLengths;

    private System.Collections.Generic.IList<int> buildingIdLengths;

    public override int ComputeSize()
    {
        // Fixed 12 bytes, plus each present column's count times its element width: 8 per range or
        // anchor, 2 per height and 1 per identifier byte. Example: 3 buildings with 30 identifier
        // bytes give 12 + 24 + 6 + 24 + 24 + 30 = 120, plus the ring table's own size.
        int size = 12;
        if (RingOffsets != null)
        {
            size += RingOffsets.Count * 8;
        }
        if (Heights != null)
        {
            size += Heights.Count * 2;
        }
        if (Anchors != null)
        {
            size += Anchors.Count * 8;
        }
        if (BuildingIds != null)
        {
            size += BuildingIds.Count * 8;
        }
        if (BuildingIdBytes != null)
        {
            size += BuildingIdBytes.Count;
        }
        if (RingGeometry != null)
        {
            size += RingGeometry.ComputeSize();
        }
        return size;
    }

    internal static Building Read(SchemaStreamReader reader, SchemaModel model)
    {
        ModelTable table = model.FindByName("Building");
        Building result = new Building();
        // Child tables are not kept. The leading byte array is read only to move the stream
        // forward, and each child is skipped by its length prefix.
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren())
            {
                int childLength = reader.ReadVarUInt();
                reader.SkipBytes(childLength);
            }
        }
        foreach (ModelField field in table.GetFields())
        {
            // Each field is preceded by its byte length. Recognized labels are consumed by their
            // own decoders, and the length is used only to skip unknown labels, so a field the
            // model does not list stays null.
            int length = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "Ring":
                    result.RingOffsets = reader.ReadEncodedRangesChecked(out result.RingOffsetsKind);
                    result.RingGeometry = Ring2.Read(reader, model);
                    break;
                case "Height":
                    result.Heights = reader.ReadDeltaInt16Array();
                    break;
                case "Anchor":
                    result.Anchors = reader.ReadUIntPairs();
                    break;
                case "BuildingId":
                    result.BuildingIds = reader.ReadEncodedRangesChecked(out result.BuildingIdsKind);
                    result.BuildingIdBytes = reader.ReadDeltaByteArray();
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
        writer.WriteNested(WriteRing);
        writer.WriteNested(WriteHeight);
        writer.WriteNested(WriteAnchor);
        writer.WriteNested(WriteBuildingId);
    }

    internal static Building CreateWithUpdates(params System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        Building building;
        (building = new Building{lengthsToUpdate = lengthToUpdate}).ringLengths = new System.Collections.Generic.List<int>();
        // Ring2.Create receives this same ringLengths instance, so the ring table and this table
        // work on one shared count list.
        building.RingGeometry = Ring2.Create(new[]{building.ringLengths});
        building.Heights = new System.Collections.Generic.List<short>();
        building.Anchors = new System.Collections.Generic.List<MortonPoint>();
        building.buildingIdLengths = new System.Collections.Generic.List<int>();
        building.BuildingIdBytes = new System.Collections.Generic.List<byte>();
        return building;
    }

    public void Add(short height, MortonPoint anchor, System.Collections.Generic.IList<byte> buildingId)
    {
        // Every list supplied at creation must already hold an entry, and its last value is
        // incremented: [2, 5] becomes [2, 6]. An empty list makes last -1, and the indexer fails.
        foreach (var lengths in lengthsToUpdate)
        {
            System.Collections.Generic.IList<int> list;
            int last = (list = lengths).Count - 1;
            int value = list[last] + 1;
            list[last] = value;
        }
        Heights.Add(height);
        Anchors.Add(anchor);
        ((System.Collections.Generic.List<byte>)(object)BuildingIdBytes).AddRange(buildingId);
        buildingIdLengths.Add(buildingId.Count);
        // Opens a zero-count slot for this building in the list shared with RingGeometry.
        ringLengths.Add(0);
    }

    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        // Converts the per-row counts into ranges and then drops the work lists. Add cannot run
        // after this, because ringLengths and buildingIdLengths are now null.
        splitter.ComputeRangesFromLengths(ringLengths, out RingOffsets);
        ringLengths = null;
        splitter.ComputeRangesFromLengths(buildingIdLengths, out BuildingIds);
        buildingIdLengths = null;
        RingGeometry.Finish();
    }

    private void WriteRing(ColumnWriter writer)
    {
        writer.WriteSpanStarts(RingOffsets);
        RingGeometry.WriteContents(writer);
    }

    private void WriteHeight(ColumnWriter writer)
    {
        writer.WriteInt16s(Heights);
    }

    private void WriteAnchor(ColumnWriter writer)
    {
        writer.WriteCorners(Anchors);
    }

    private void WriteBuildingId(ColumnWriter writer)
    {
        writer.WriteSpanStarts(BuildingIds);
        writer.WriteBytes(BuildingIdBytes);
    }
}
