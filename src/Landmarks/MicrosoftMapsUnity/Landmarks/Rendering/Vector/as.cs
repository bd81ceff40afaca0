internal class RelationshipAccessor : ViewBase<Relationship>
{
    [System.Runtime.CompilerServices.SpecialName]
    public int TypeId()
    {
        if (dsv().TypeIds == null)
        {
            return 0;
        }
        if (dsv().TypeIds.Count <= dsx())
        {
            return 0;
        }
        return dsv().TypeIds[(int) dsx()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    public long Target()
    {
        if (dsv().Targets == null)
        {
            return 0L;
        }
        if (dsv().Targets.Count <= dsx())
        {
            return 0L;
        }
        return dsv().Targets[(int) dsx()];
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "TypeId: {0}", ViewBase<Relationship>.dta(TypeId()));
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", Target: {0}", ViewBase<Relationship>.dta(Target()));
        return builder.ToString();
    }

    public RelationshipAccessor()
    {
    }

    internal RelationshipAccessor(Relationship message, int index) : base(message, index)
    {
    }
}
