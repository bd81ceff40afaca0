/// <summary>
/// Reads one building row out of a Building message by its row index. A missing column or a row
/// past the end gives 0, a default anchor or null instead of throwing. Ring and BuildingId first
/// pick a range for the row according to the column's VectorKind, then return a list built from
/// that range over the shared ring table or identifier bytes.
/// </summary>
internal class BuildingAccessor : ViewBase<Building>
{
    [System.Runtime.CompilerServices.SpecialName]
    private System.Collections.Generic.IList<RingView> GetRing()
    {
        if (GetMessage().RingGeometry == null)
        {
            return null;
        }
        // Range choice works as follows. OnePerRow uses the row's own index with count 1.
        // SingleRange reuses entry 0 for every row. Empty keeps the zero-length range. Any other
        // kind reads the per-row range list. Example: with RingOffsets holding (0,3), (3,1),
        // (4,2), row 2 takes offset 4 and count 2.
        Segment segment = new Segment(0, 0);
        if (GetMessage().RingOffsetsKind == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().RingOffsetsKind == VectorKind.SingleRange)
        {
            segment = GetMessage().RingOffsets[0];
        }
        else if (GetMessage().RingOffsetsKind != VectorKind.Empty)
        {
            // Only the per-row kind can run out of entries, and that case returns null rather than
            // a list.
            if (GetMessage().RingOffsets.Count <= GetRowIndex())
            {
                return null;
            }
            segment = GetMessage().RingOffsets[(int) GetRowIndex()];
        }
        return new ChunkList<RingView, Ring2>(GetMessage().RingGeometry, segment);
    }

    public System.Collections.Generic.IList<RingView> Ring()
    {
        return GetRing();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public short Height()
    {
        if (GetMessage().Heights == null)
        {
            return 0;
        }
        // A row beyond the column gives 0, the same as an absent column, so the two cases look
        // alike to callers.
        if (GetMessage().Heights.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().Heights[(int) GetRowIndex()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    public MortonPoint Anchor()
    {
        if (GetMessage().Anchors == null)
        {
            return default(MortonPoint);
        }
        if (GetMessage().Anchors.Count <= GetRowIndex())
        {
            return default(MortonPoint);
        }
        return GetMessage().Anchors[(int) GetRowIndex()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    private System.Collections.Generic.IList<byte> GetBuildingId()
    {
        if (GetMessage().BuildingIdBytes == null)
        {
            return null;
        }
        // Uses the same range selection as GetRing, applied to BuildingIds over the concatenated
        // identifier bytes.
        Segment segment = new Segment(0, 0);
        if (GetMessage().BuildingIdsKind == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().BuildingIdsKind == VectorKind.SingleRange)
        {
            segment = GetMessage().BuildingIds[0];
        }
        else if (GetMessage().BuildingIdsKind != VectorKind.Empty)
        {
            if (GetMessage().BuildingIds.Count <= GetRowIndex())
            {
                return null;
            }
            segment = GetMessage().BuildingIds[(int) GetRowIndex()];
        }
        return new RangeList<byte>(GetMessage().BuildingIdBytes, segment);
    }

    public System.Collections.Generic.IList<byte> BuildingId()
    {
        return GetBuildingId();
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        // InvariantCulture keeps the text the same under any current locale.
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "Ring: {0}", ViewBase<Building>.FormatValue(GetRing()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Height: {0}", ViewBase<Building>.FormatValue(Height()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Anchor: {0}", ViewBase<Building>.FormatValue(Anchor()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", BuildingId: {0}", ViewBase<Building>.FormatValue(GetBuildingId()));
        return builder.ToString();
    }

    public BuildingAccessor()
    {
    }

    internal BuildingAccessor(Building message, int index) : base(message, index)
    {
    }
}
