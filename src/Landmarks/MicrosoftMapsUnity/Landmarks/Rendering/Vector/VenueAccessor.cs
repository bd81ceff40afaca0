/// <summary>
/// Reads one OptionalVenue row: the type byte as a Format value and, for rows whose type byte is 1,
/// a Venue. The Venue is built from the nested VenueInfo and the row found in VenueIndexes.
/// </summary>
internal class VenueAccessor : ViewBase<OptionalVenue>
{
    [System.Runtime.CompilerServices.SpecialName]
    public Format Type()
    {
        // A row past the type column gives the default Format.
        if (GetMessage().VenueTypes.Count <= GetRowIndex())
        {
            return default(Format);
        }
        return (Format) GetMessage().VenueTypes[(int) GetRowIndex()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    private Venue GetVenue()
    {
        if (GetMessage().VenueTypes.Count <= GetRowIndex())
        {
            return null;
        }
        // Other types have no venue row, so VenueIndexes is not read for them.
        if (GetMessage().VenueTypes[(int) GetRowIndex()] != 1)
        {
            return null;
        }
        return new Venue(GetMessage().Venue, GetMessage().VenueIndexes[(int) GetRowIndex()]);
    }

    public Venue Venue()
    {
        return GetVenue();
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "Type: {0}", Type());
        // Venue details are appended only for rows of type VenueInfo.
        if (Type() == Format.VenueInfo)
        {
            builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<OptionalVenue>.FormatValue(GetVenue()));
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
