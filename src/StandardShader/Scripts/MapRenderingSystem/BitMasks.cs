/// <summary>
/// Bit mask tables for bit-packed reading.
/// </summary>
internal static class BitMasks
{
    /// <summary>kqt[n] is the mask of the n low bits, (1 &lt;&lt; n) - 1.</summary>
    public static readonly int[] kqt =
    {
        0x0, 0x1, 0x3, 0x7, 0xF, 0x1F, 0x3F, 0x7F, 0xFF, 0x1FF, 0x3FF, 0x7FF, 0xFFF, 0x1FFF, 0x3FFF, 0x7FFF, 0xFFFF
    };
}
