/// <summary>
/// Reads one row of an AnchoredExtrusion message: its ring list, height and anchor. The fallbacks
/// match the building accessor: 0, a default anchor or null when a column is missing or the row is
/// out of range.
/// </summary>
internal class BuildingPosition : ViewBase<AnchoredExtrusion>
{
    [System.Runtime.CompilerServices.SpecialName]
    private System.Collections.Generic.IList<RingView> GetRing()
    {
        if (GetMessage().Ring == null)
        {
            return null;
        }
        // RingKind picks the range. OnePerRow uses the row index with count 1. SingleRange reuses
        // RingRanges[0] for every row. Empty keeps the zero-length range. Any other kind reads
        // RingRanges at the row index. The chosen range then selects this row's rings within the
        // shared Ring table.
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
            // Only the per-row kind can run out of entries, and that case returns null instead of
            // a list.
            if (GetMessage().RingRanges.Count <= GetRowIndex())
            {
                return null;
            }
            segment = GetMessage().RingRanges[(int) GetRowIndex()];
        }
        return new ChunkList<RingView, Ring2>(GetMessage().Ring, segment);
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

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        // InvariantCulture keeps the output the same under any current locale.
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "Ring: {0}", ViewBase<AnchoredExtrusion>.FormatValue(GetRing()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Height: {0}", ViewBase<AnchoredExtrusion>.FormatValue(Height()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Anchor: {0}", ViewBase<AnchoredExtrusion>.FormatValue(Anchor()));
        return builder.ToString();
    }

    public BuildingPosition()
    {
    }

    internal BuildingPosition(AnchoredExtrusion message, int index) : base(message, index)
    {
    }
}
