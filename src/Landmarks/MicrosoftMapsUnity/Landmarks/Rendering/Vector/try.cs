internal class LandmarkAccessor : ViewBase<OptionalLandmark>
{
    [System.Runtime.CompilerServices.SpecialName]
    public Direction Type()
    {
        if (dsv().LandmarkTypes.Count <= dsx())
        {
            return default(Direction);
        }
        return (Direction) dsv().LandmarkTypes[(int) dsx()];
    }

    [System.Runtime.CompilerServices.SpecialName]
    private LandmarkInfoAccessor GetLandmark()
    {
        if (dsv().LandmarkTypes.Count <= dsx())
        {
            return null;
        }
        if (dsv().LandmarkTypes[(int) dsx()] != 1)
        {
            return null;
        }
        return new LandmarkInfoAccessor(dsv().Landmark, dsv().LandmarkIndexes[(int) dsx()]);
    }

    public LandmarkInfoAccessor Landmark()
    {
        return GetLandmark();
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "Type: {0}", Type());
        if (Type() == Direction.LandmarkInfo)
        {
            builder.AppendFormat((System.IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<OptionalLandmark>.dta(GetLandmark()));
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
