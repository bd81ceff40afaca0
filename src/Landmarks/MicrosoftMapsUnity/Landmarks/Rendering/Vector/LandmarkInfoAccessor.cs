/// <summary>
/// Reads one landmark detail row. Numeric columns come back by row index, with 0 for a missing
/// column or a row out of range. Each text column is rebuilt as a new string from its char array,
/// using the range that the column's VectorKind selects. Blob, TransitJson and Phone share that
/// selection and differ only in the fields they read.
/// </summary>
internal class LandmarkInfoAccessor : ViewBase<LandmarkInfo>
{
    [System.Runtime.CompilerServices.SpecialName]
    public byte Source()
    {
        // Returns 0 both when the column is null and when the row lies beyond it.
        if (GetMessage().Sources == null)
        {
            return 0;
        }
        if (GetMessage().Sources.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().Sources[(int) GetRowIndex()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    public int Category()
    {
        if (GetMessage().Categories == null)
        {
            return 0;
        }
        if (GetMessage().Categories.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().Categories[(int) GetRowIndex()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    public string Blob()
    {
        if (GetMessage().BlobChars == null)
        {
            return null;
        }
        // OnePerRow takes one char at the row's index. SingleRange reuses range 0 for every row.
        // Empty keeps the zero-length range, giving an empty string. Any other kind reads BlobRefs
        // by row. Example: BlobRefs holding (0,4) and (4,6) with row 1 gives the 6 chars starting
        // at index 4.
        Segment segment = new Segment(0, 0);
        if (GetMessage().BlobKind == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().BlobKind == VectorKind.SingleRange)
        {
            segment = GetMessage().BlobRefs[0];
        }
        else if (GetMessage().BlobKind != VectorKind.Empty)
        {
            // Only the per-row kind can run out of entries. That case returns null, whereas Empty
            // yields an empty string.
            if (GetMessage().BlobRefs.Count <= GetRowIndex())
            {
                return null;
            }
            segment = GetMessage().BlobRefs[(int) GetRowIndex()];
        }
        // Allocates a new string on every call. A range that reaches outside BlobChars makes the
        // string constructor throw ArgumentOutOfRangeException.
        return new string(GetMessage().BlobChars, segment.Offset(), segment.Count());
    }

    [System.Runtime.CompilerServices.SpecialName]
    public string TransitJson()
    {
        // Null only when the char column is absent. Otherwise the kind decides the range, as in
        // Blob.
        if (GetMessage().TransitJsonChars == null)
        {
            return null;
        }
        Segment segment = new Segment(0, 0);
        if (GetMessage().TransitJsonKind == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().TransitJsonKind == VectorKind.SingleRange)
        {
            segment = GetMessage().TransitJsonRefs[0];
        }
        else if (GetMessage().TransitJsonKind != VectorKind.Empty)
        {
            if (GetMessage().TransitJsonRefs.Count <= GetRowIndex())
            {
                return null;
            }
            segment = GetMessage().TransitJsonRefs[(int) GetRowIndex()];
        }
        return new string(GetMessage().TransitJsonChars, segment.Offset(), segment.Count());
    }

    [System.Runtime.CompilerServices.SpecialName]
    public int OrganizationId()
    {
        // An absent column and a missing row both read as 0.
        if (GetMessage().OrganizationIds == null)
        {
            return 0;
        }
        if (GetMessage().OrganizationIds.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().OrganizationIds[(int) GetRowIndex()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    public string Phone()
    {
        if (GetMessage().PhoneChars == null)
        {
            return null;
        }
        // Same range selection, applied to PhoneRefs and PhoneChars.
        Segment segment = new Segment(0, 0);
        if (GetMessage().PhoneKind == VectorKind.OnePerRow)
        {
            segment.SetOffset(GetRowIndex());
            segment.SetCount(1);
        }
        else if (GetMessage().PhoneKind == VectorKind.SingleRange)
        {
            segment = GetMessage().PhoneRefs[0];
        }
        else if (GetMessage().PhoneKind != VectorKind.Empty)
        {
            if (GetMessage().PhoneRefs.Count <= GetRowIndex())
            {
                return null;
            }
            segment = GetMessage().PhoneRefs[(int) GetRowIndex()];
        }
        return new string(GetMessage().PhoneChars, segment.Offset(), segment.Count());
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        // Each getter runs again here, so the three text strings are allocated anew for the
        // output.
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "Source: {0}", ViewBase<LandmarkInfo>.FormatValue(Source()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Category: {0}", ViewBase<LandmarkInfo>.FormatValue(Category()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Blob: {0}", ViewBase<LandmarkInfo>.FormatValue(Blob()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", TransitJson: {0}", ViewBase<LandmarkInfo>.FormatValue(TransitJson()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", OrganizationId: {0}", ViewBase<LandmarkInfo>.FormatValue(OrganizationId()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Phone: {0}", ViewBase<LandmarkInfo>.FormatValue(Phone()));
        return builder.ToString();
    }

    public LandmarkInfoAccessor()
    {
    }

    internal LandmarkInfoAccessor(LandmarkInfo message, int index) : base(message, index)
    {
    }
}
