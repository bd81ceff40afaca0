internal class BuildingPosition : ViewBase<AnchoredExtrusion>
{
    [System.Runtime.CompilerServices.SpecialName]
    private System.Collections.Generic.IList<RingView> GetRing()
    {
        if (dsv().Ring == null)
        {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().RingKind == VectorKind.HasZeroOrOneValue)
        {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        }
        else if (dsv().RingKind == VectorKind.HasExactlyOneValue)
        {
            segment = dsv().RingRanges[0];
        }
        else if (dsv().RingKind != VectorKind.HasSomeValues)
        {
            if (dsv().RingRanges.Count <= dsx())
            {
                return null;
            }
            segment = dsv().RingRanges[(int) dsx()];
        }
        return new ChunkList<RingView, Ring2>(dsv().Ring, segment);
    }

    public System.Collections.Generic.IList<RingView> Ring()
    {
        return GetRing();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public short Height()
    {
        if (dsv().Heights == null)
        {
            return 0;
        }
        if (dsv().Heights.Count <= dsx())
        {
            return 0;
        }
        return dsv().Heights[(int) dsx()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    public MortonPoint Anchor()
    {
        if (dsv().Anchors == null)
        {
            return default(MortonPoint);
        }
        if (dsv().Anchors.Count <= dsx())
        {
            return default(MortonPoint);
        }
        return dsv().Anchors[(int) dsx()];
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "Ring: {0}", ViewBase<AnchoredExtrusion>.dta(GetRing()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Height: {0}", ViewBase<AnchoredExtrusion>.dta(Height()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Anchor: {0}", ViewBase<AnchoredExtrusion>.dta(Anchor()));
        return builder.ToString();
    }

    public BuildingPosition()
    {
    }

    internal BuildingPosition(AnchoredExtrusion message, int index) : base(message, index)
    {
    }
}
