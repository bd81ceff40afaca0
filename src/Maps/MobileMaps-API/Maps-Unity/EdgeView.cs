/// <summary>
/// Exposes one row of a RoutingEdge message as typed values. Each accessor indexes one column of
/// the message with GetRowIndex() and returns 0 when that column is null or has no value for the
/// row. ToString joins all six values into one line. The view keeps no fields of its own beyond
/// what its base receives from the constructor.
/// </summary>
internal class EdgeView : ViewBase<RoutingEdge>
{
    public EdgeView()
    {
    }

    /// <summary>
    /// The width argument is passed to the base unchanged; this class does nothing else with it.
    /// </summary>
    internal EdgeView(RoutingEdge source, int width) : base(source, width)
    {
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public int EdgeId()
    {
        // A message whose column was never filled leaves it null, so every edge then reports 0
        // instead of throwing.
        if (GetMessage().EdgeIds == null)
        {
            return 0;
        }

        // A column shorter than the row index also yields 0: with a three-entry column, rows 3 and
        // above read 0.
        if (GetMessage().EdgeIds.Count <= GetRowIndex())
        {
            return 0;
        }

        return GetMessage().EdgeIds[GetRowIndex()];
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public int FromNodeIndex()
    {
        if (GetMessage().FromNodeIndices == null)
        {
            return 0;
        }

        if (GetMessage().FromNodeIndices.Count <= GetRowIndex())
        {
            return 0;
        }

        return GetMessage().FromNodeIndices[GetRowIndex()];
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public int ToNodeIndex()
    {
        if (GetMessage().ToNodeIndices == null)
        {
            return 0;
        }

        if (GetMessage().ToNodeIndices.Count <= GetRowIndex())
        {
            return 0;
        }

        return GetMessage().ToNodeIndices[GetRowIndex()];
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public byte NumberOfClones()
    {
        if (GetMessage().NumberOfClones == null)
        {
            return 0;
        }

        if (GetMessage().NumberOfClones.Count <= GetRowIndex())
        {
            return 0;
        }

        return GetMessage().NumberOfClones[GetRowIndex()];
    }

    /// <summary>
    /// Both long columns follow the same null and length checks as the int columns, returning 0L
    /// for a missing value.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    public long DataBlob()
    {
        if (GetMessage().DataBlob == null)
        {
            return 0L;
        }

        if (GetMessage().DataBlob.Count <= GetRowIndex())
        {
            return 0L;
        }

        return GetMessage().DataBlob[GetRowIndex()];
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public long DataBlob2()
    {
        if (GetMessage().DataBlob2 == null)
        {
            return 0L;
        }

        if (GetMessage().DataBlob2.Count <= GetRowIndex())
        {
            return 0L;
        }

        return GetMessage().DataBlob2[GetRowIndex()];
    }

    public override string ToString()
    {
        // Output reads like "EdgeId: 7, FromNodeIndex: 2, ..."; the invariant culture keeps number
        // formatting independent of the device locale, and each value passes through FormatValue
        // first.
        global::System.Text.StringBuilder stringBuilder = new global::System.Text.StringBuilder();
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, "EdgeId: {0}", (object)ViewBase<RoutingEdge>.FormatValue((object)EdgeId()));
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, ", FromNodeIndex: {0}", (object)ViewBase<RoutingEdge>.FormatValue((object)FromNodeIndex()));
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, ", ToNodeIndex: {0}", (object)ViewBase<RoutingEdge>.FormatValue((object)ToNodeIndex()));
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, ", NumberOfClones: {0}", (object)ViewBase<RoutingEdge>.FormatValue((object)NumberOfClones()));
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, ", DataBlob: {0}", (object)ViewBase<RoutingEdge>.FormatValue((object)DataBlob()));
        stringBuilder.AppendFormat((global::System.IFormatProvider)global::System.Globalization.CultureInfo.InvariantCulture, ", DataBlob2: {0}", (object)ViewBase<RoutingEdge>.FormatValue((object)DataBlob2()));
        return stringBuilder.ToString();
    }
}
