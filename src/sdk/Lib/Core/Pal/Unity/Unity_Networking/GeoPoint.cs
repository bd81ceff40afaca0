/// <summary>
/// A point of a tile record: two doubles (X, then Y).
/// </summary>
internal readonly struct GeoPoint
{
    public readonly double X;
    public readonly double Y;

    public GeoPoint(double x, double y)
    {
        X = x;
        Y = y;
    }
}
