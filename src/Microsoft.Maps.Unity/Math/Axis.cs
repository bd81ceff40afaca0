/// <summary>
/// A coordinate axis.
/// </summary>
internal enum Axis
{
    X,
    Y,
    Z
}
