internal class EdgeView : ViewBase<RoutingEdge>
{
    public EdgeView()
    {
    }

    internal EdgeView(RoutingEdge source, int width) : base(source, width)
    {
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public int EdgeId()
    {
        if (GetSource().EdgeIds == null)
        {
            return 0;
        }

        if (GetSource().EdgeIds.Count <= GetIndex())
        {
            return 0;
        }

        return GetSource().EdgeIds[GetIndex()];
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public int FromNodeIndex()
    {
        if (GetSource().FromNodeIndices == null)
        {
            return 0;
        }

        if (GetSource().FromNodeIndices.Count <= GetIndex())
        {
            return 0;
        }

        return GetSource().FromNodeIndices[GetIndex()];
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public int ToNodeIndex()
    {
        if (GetSource().ToNodeIndices == null)
        {
            return 0;
        }

        if (GetSource().ToNodeIndices.Count <= GetIndex())
        {
            return 0;
        }

        return GetSource().ToNodeIndices[GetIndex()];
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public byte NumberOfClones()
    {
        if (GetSource().NumberOfClones == null)
        {
            return 0;
        }

        if (GetSource().NumberOfClones.Count <= GetIndex())
        {
            return 0;
        }

        return GetSource().NumberOfClones[GetIndex()];
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public long DataBlob()
    {
        if (GetSource().DataBlob == null)
        {
            return 0L;
        }

        if (GetSource().DataBlob.Count <= GetIndex())
        {
            return 0L;
        }

        return GetSource().DataBlob[GetIndex()];
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    public long DataBlob2()
    {
        if (GetSource().DataBlob2 == null)
        {
            return 0L;
        }

        if (GetSource().DataBlob2.Count <= GetIndex())
        {
            return 0L;
        }

        return GetSource().DataBlob2[GetIndex()];
    }

    public override string ToString()
    {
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
