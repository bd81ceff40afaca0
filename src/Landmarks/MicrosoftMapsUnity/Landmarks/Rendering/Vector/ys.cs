internal class LandmarkInfoAccessor : ViewBase<LandmarkInfo>
{
    [System.Runtime.CompilerServices.SpecialName]
    public byte Source()
    {
        if (dsv().Sources == null)
        {
            return 0;
        }
        if (dsv().Sources.Count <= dsx())
        {
            return 0;
        }
        return dsv().Sources[(int) dsx()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    public int Category()
    {
        if (dsv().Categories == null)
        {
            return 0;
        }
        if (dsv().Categories.Count <= dsx())
        {
            return 0;
        }
        return dsv().Categories[(int) dsx()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    public string Blob()
    {
        if (dsv().BlobChars == null)
        {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().BlobKind == VectorKind.HasZeroOrOneValue)
        {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        }
        else if (dsv().BlobKind == VectorKind.HasExactlyOneValue)
        {
            segment = dsv().BlobRefs[0];
        }
        else if (dsv().BlobKind != VectorKind.HasSomeValues)
        {
            if (dsv().BlobRefs.Count <= dsx())
            {
                return null;
            }
            segment = dsv().BlobRefs[(int) dsx()];
        }
        return new string(dsv().BlobChars, segment.Offset(), segment.Count());
    }

    [System.Runtime.CompilerServices.SpecialName]
    public string TransitJson()
    {
        if (dsv().TransitJsonChars == null)
        {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().TransitJsonKind == VectorKind.HasZeroOrOneValue)
        {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        }
        else if (dsv().TransitJsonKind == VectorKind.HasExactlyOneValue)
        {
            segment = dsv().TransitJsonRefs[0];
        }
        else if (dsv().TransitJsonKind != VectorKind.HasSomeValues)
        {
            if (dsv().TransitJsonRefs.Count <= dsx())
            {
                return null;
            }
            segment = dsv().TransitJsonRefs[(int) dsx()];
        }
        return new string(dsv().TransitJsonChars, segment.Offset(), segment.Count());
    }

    [System.Runtime.CompilerServices.SpecialName]
    public int OrganizationId()
    {
        if (dsv().OrganizationIds == null)
        {
            return 0;
        }
        if (dsv().OrganizationIds.Count <= dsx())
        {
            return 0;
        }
        return dsv().OrganizationIds[(int) dsx()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    public string Phone()
    {
        if (dsv().PhoneChars == null)
        {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (dsv().PhoneKind == VectorKind.HasZeroOrOneValue)
        {
            segment.SetOffset(dsx());
            segment.SetCount(1);
        }
        else if (dsv().PhoneKind == VectorKind.HasExactlyOneValue)
        {
            segment = dsv().PhoneRefs[0];
        }
        else if (dsv().PhoneKind != VectorKind.HasSomeValues)
        {
            if (dsv().PhoneRefs.Count <= dsx())
            {
                return null;
            }
            segment = dsv().PhoneRefs[(int) dsx()];
        }
        return new string(dsv().PhoneChars, segment.Offset(), segment.Count());
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "Source: {0}", ViewBase<LandmarkInfo>.dta(Source()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Category: {0}", ViewBase<LandmarkInfo>.dta(Category()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Blob: {0}", ViewBase<LandmarkInfo>.dta(Blob()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", TransitJson: {0}", ViewBase<LandmarkInfo>.dta(TransitJson()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", OrganizationId: {0}", ViewBase<LandmarkInfo>.dta(OrganizationId()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Phone: {0}", ViewBase<LandmarkInfo>.dta(Phone()));
        return builder.ToString();
    }

    public LandmarkInfoAccessor()
    {
    }

    internal LandmarkInfoAccessor(LandmarkInfo message, int index) : base(message, index)
    {
    }
}
