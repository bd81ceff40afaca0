internal class BuildingAccessor : ViewBase<Building>
{
    [System.Runtime.CompilerServices.SpecialName]
    private System.Collections.Generic.IList<RingView> GetRing()
    {
        if (dsv().RingGeometry == null)
        {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().RingOffsetsKind == VectorKind.HasZeroOrOneValue)
        {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        }
        else if (dsv().RingOffsetsKind == VectorKind.HasExactlyOneValue)
        {
            segment = dsv().RingOffsets[0];
        }
        else if (dsv().RingOffsetsKind != VectorKind.HasSomeValues)
        {
            if (dsv().RingOffsets.Count <= dsx())
            {
                return null;
            }
            segment = dsv().RingOffsets[(int) dsx()];
        }
        return new ChunkList<RingView, Ring2>(dsv().RingGeometry, segment);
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

    [System.Runtime.CompilerServices.SpecialName]
    private System.Collections.Generic.IList<byte> GetBuildingId()
    {
        if (dsv().BuildingIdBytes == null)
        {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().BuildingIdsKind == VectorKind.HasZeroOrOneValue)
        {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        }
        else if (dsv().BuildingIdsKind == VectorKind.HasExactlyOneValue)
        {
            segment = dsv().BuildingIds[0];
        }
        else if (dsv().BuildingIdsKind != VectorKind.HasSomeValues)
        {
            if (dsv().BuildingIds.Count <= dsx())
            {
                return null;
            }
            segment = dsv().BuildingIds[(int) dsx()];
        }
        return new RangeList<byte>(dsv().BuildingIdBytes, segment);
    }

    public System.Collections.Generic.IList<byte> BuildingId()
    {
        return GetBuildingId();
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "Ring: {0}", ViewBase<Building>.dta(GetRing()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Height: {0}", ViewBase<Building>.dta(Height()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Anchor: {0}", ViewBase<Building>.dta(Anchor()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", BuildingId: {0}", ViewBase<Building>.dta(GetBuildingId()));
        return builder.ToString();
    }

    public BuildingAccessor()
    {
    }

    internal BuildingAccessor(Building message, int index) : base(message, index)
    {
    }
}
