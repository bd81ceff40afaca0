/// <summary>
/// A channel of an RGBA color, numbered by its byte in the packed value.
/// </summary>
internal enum ColorChannel
{
    Red = 0,
    Green = 1,
    Blue = 2,
    Alpha = 3
}
