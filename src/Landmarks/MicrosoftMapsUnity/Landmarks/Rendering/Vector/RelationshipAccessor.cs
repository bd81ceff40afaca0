/// <summary>
/// Reads the type id and target of one relationship row. Either value comes back as 0 when its
/// column is missing or the row lies beyond it. ToString formats both values with the invariant
/// culture.
/// </summary>
internal class RelationshipAccessor : ViewBase<Relationship>
{
    [System.Runtime.CompilerServices.SpecialName]
    public int TypeId()
    {
        if (GetMessage().TypeIds == null)
        {
            return 0;
        }
        // A short column reads as 0 for the rows past its end rather than throwing.
        if (GetMessage().TypeIds.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().TypeIds[(int) GetRowIndex()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    public long Target()
    {
        // Target uses the same fallbacks, with 0L for the long column.
        if (GetMessage().Targets == null)
        {
            return 0L;
        }
        if (GetMessage().Targets.Count <= GetRowIndex())
        {
            return 0L;
        }
        return GetMessage().Targets[(int) GetRowIndex()];
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "TypeId: {0}", ViewBase<Relationship>.FormatValue(TypeId()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Target: {0}", ViewBase<Relationship>.FormatValue(Target()));
        return builder.ToString();
    }

    public RelationshipAccessor()
    {
    }

    internal RelationshipAccessor(Relationship message, int index) : base(message, index)
    {
    }
}
