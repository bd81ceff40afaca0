internal class VenueAccessor : ViewBase<OptionalVenue>
{
    [System.Runtime.CompilerServices.SpecialName]
    public Format Type()
    {
        if (dsv().VenueTypes.Count <= dsx())
        {
            return default(Format);
        }
        return (Format) dsv().VenueTypes[(int) dsx()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    private Venue GetVenue()
    {
        if (dsv().VenueTypes.Count <= dsx())
        {
            return null;
        }
        if (dsv().VenueTypes[(int) dsx()] != 1)
        {
            return null;
        }
        return new Venue(dsv().Venue, dsv().VenueIndexes[(int) dsx()]);
    }

    public Venue Venue()
    {
        return GetVenue();
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "Type: {0}", Type());
        if (Type() == Format.VenueInfo)
        {
            builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<OptionalVenue>.dta(GetVenue()));
        }
        return builder.ToString();
    }

    public VenueAccessor()
    {
    }

    internal VenueAccessor(OptionalVenue message, int index) : base(message, index)
    {
    }
}
