/// <summary>
/// Reads one row of an OptionalLandmark. Type returns the row's type byte cast to Direction. Only
/// for rows whose type byte is 1, Landmark returns an accessor into the nested LandmarkInfo table,
/// at the row that LandmarkIndexes gives.
/// </summary>
internal class LandmarkAccessor : ViewBase<OptionalLandmark>
{
    [System.Runtime.CompilerServices.SpecialName]
    public Direction Type()
    {
        if (GetMessage().LandmarkTypes.Count <= GetRowIndex())
        {
            return default(Direction);
        }
        return (Direction) GetMessage().LandmarkTypes[(int) GetRowIndex()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    private LandmarkInfoAccessor GetLandmark()
    {
        if (GetMessage().LandmarkTypes.Count <= GetRowIndex())
        {
            return null;
        }
        // Rows of any other type carry no landmark, so LandmarkIndexes is never read for them.
        if (GetMessage().LandmarkTypes[(int) GetRowIndex()] != 1)
        {
            return null;
        }
        return new LandmarkInfoAccessor(GetMessage().Landmark, GetMessage().LandmarkIndexes[(int) GetRowIndex()]);
    }

    public LandmarkInfoAccessor Landmark()
    {
        return GetLandmark();
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "Type: {0}", Type());
        // ToString tests the enum value rather than the raw byte, and appends landmark details
        // only for LandmarkInfo rows.
        if (Type() == Direction.LandmarkInfo)
        {
            builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<OptionalLandmark>.FormatValue(GetLandmark()));
        }
        return builder.ToString();
    }

    public LandmarkAccessor()
    {
    }

    internal LandmarkAccessor(OptionalLandmark message, int index) : base(message, index)
    {
    }
}
