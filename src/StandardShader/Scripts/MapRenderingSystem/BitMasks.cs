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

    /// <summary>Offsets of the 16 block DC values of a macroblock, in the order of the 4x4 block layout.</summary>
    private static readonly int[] LowpassLayout = { 0, 64, 16, 80, 192, 128, 208, 144, 48, 112, 32, 96, 240, 176, 224, 160 };

    private static readonly int[] BlockLayout = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };

    /// <summary>
    /// Second stage inverse core transform of JPEG XR on the 16 block DC values of the macroblock at the offset.
    /// </summary>
    public static void InverseLowpassTransform(int[] values, int offset)
    {
        InverseCoreTransform(values, offset, LowpassLayout);
    }

    /// <summary>
    /// Inverse core transform of JPEG XR on the 4x4 block at the offset.
    /// </summary>
    public static void InverseBlockTransform(int[] values, int offset)
    {
        InverseCoreTransform(values, offset, BlockLayout);
    }

    /// <summary>
    /// The block holds four groups of coefficients (even-even, even-odd, odd-even, odd-odd frequencies); the first
    /// stage undoes the transform inside each group, the second the 2x2 Hadamard across the groups, which gives the
    /// pixels in four 2x2 quadrants.
    /// </summary>
    private static void InverseCoreTransform(int[] v, int o, int[] at)
    {
        Hadamard(ref v[o + at[0]], ref v[o + at[1]], ref v[o + at[2]], ref v[o + at[3]]);
        InverseOdd(ref v[o + at[5]], ref v[o + at[6]], ref v[o + at[4]], ref v[o + at[7]]);
        InverseOdd(ref v[o + at[10]], ref v[o + at[9]], ref v[o + at[8]], ref v[o + at[11]]);
        Rotate(ref v[o + at[12]], ref v[o + at[14]]);
        Rotate(ref v[o + at[13]], ref v[o + at[15]]);
        Rotate(ref v[o + at[12]], ref v[o + at[13]]);
        Rotate(ref v[o + at[14]], ref v[o + at[15]]);
        for (int i = 0; i < 4; i++)
        {
            Hadamard(ref v[o + at[i]], ref v[o + at[i + 4]], ref v[o + at[i + 8]], ref v[o + at[i + 12]]);
        }
    }

    /// <summary>
    /// The 2x2 Hadamard transform in lifting steps (its own inverse).
    /// </summary>
    private static void Hadamard(ref int a, ref int b, ref int c, ref int d)
    {
        a += d;
        b -= c;
        int half = (a - b) >> 1;
        int oldC = c;
        c = half - d;
        d = half - oldC;
        a -= d;
        b += c;
    }

    /// <summary>
    /// Undoes an even-odd group: the rotation along the odd frequencies, then the sum/difference along the even ones.
    /// </summary>
    private static void InverseOdd(ref int even0Odd1, ref int even0Odd3, ref int even2Odd1, ref int even2Odd3)
    {
        Rotate(ref even0Odd1, ref even0Odd3);
        Rotate(ref even2Odd1, ref even2Odd3);
        Unpair(ref even0Odd1, ref even2Odd1);
        Unpair(ref even0Odd3, ref even2Odd3);
    }

    /// <summary>
    /// Rotation by pi/8 in three lifting steps.
    /// </summary>
    private static void Rotate(ref int x, ref int y)
    {
        x -= (y * 3 + 8) >> 4;
        y += (x * 3 + 4) >> 3;
        x -= (y * 3 + 8) >> 4;
    }

    /// <summary>
    /// Turns a (mean, difference) pair back into two samples.
    /// </summary>
    private static void Unpair(ref int mean, ref int difference)
    {
        mean -= difference >> 1;
        difference += mean;
    }

    /// <summary>
    /// Inverse overlap filter across a block edge: a and d are the outer samples, b and c touch the edge.
    /// </summary>
    public static void OverlapCorner(ref int a, ref int b, ref int c, ref int d)
    {
        d -= a;
        c -= b;
        a += d >> 1;
        b += c >> 1;
        Rotate(ref c, ref d);
        Unpair(ref a, ref d);
        Unpair(ref b, ref c);
    }

    /// <summary>
    /// Inverse 4x4 overlap filter around the corner shared by the blocks at index, index + 16 (below),
    /// index + 64 (right) and index + 80.
    /// </summary>
    public static void OverlapFilter(int[] values, int index, int offset)
    {
        OverlapFilterAcross(values, index, values, index + 16, offset);
    }

    /// <summary>
    /// Inverse 4x4 overlap filter around a corner whose upper blocks are at top[topIndex] (and 64 on) and whose
    /// lower blocks are at bottom[bottomIndex] (and 64 on).
    /// </summary>
    public static void OverlapFilterAcross(int[] top, int topIndex, int[] bottom, int bottomIndex, int offset)
    {
        int t = topIndex + offset;
        int b = bottomIndex + offset;
        OverlapCorner(ref top[t + 15], ref top[t + 14], ref top[t + 74], ref top[t + 75]);
        OverlapCorner(ref top[t + 13], ref top[t + 12], ref top[t + 72], ref top[t + 73]);
        OverlapCorner(ref bottom[b + 5], ref bottom[b + 4], ref bottom[b + 64], ref bottom[b + 65]);
        OverlapCorner(ref bottom[b + 7], ref bottom[b + 6], ref bottom[b + 66], ref bottom[b + 67]);
        OverlapCorner(ref top[t + 15], ref top[t + 13], ref bottom[b + 5], ref bottom[b + 7]);
        OverlapCorner(ref top[t + 14], ref top[t + 12], ref bottom[b + 4], ref bottom[b + 6]);
        OverlapCorner(ref top[t + 74], ref top[t + 72], ref bottom[b + 64], ref bottom[b + 66]);
        OverlapCorner(ref top[t + 75], ref top[t + 73], ref bottom[b + 65], ref bottom[b + 67]);
    }

    /// <summary>
    /// Counts the set bits.
    /// </summary>
    public static int CountBits(int value)
    {
        return System.Numerics.BitOperations.PopCount((uint)value);
    }

    /// <summary>
    /// Keeps a block pattern context counter within [-16, 15].
    /// </summary>
    public static int ClampContext(int value)
    {
        return value < -16 ? -16 : value > 15 ? 15 : value;
    }

    /// <summary>
    /// Shifts a signed coefficient up by the refinement bits; a negative one gets its new low bits set, so that
    /// (result ^ bits) - (result &amp; mask) adds the refinement to its magnitude.
    /// </summary>
    public static uint ShiftMagnitude(uint value, int bits)
    {
        return (value << bits) | ((uint)((int)value >> 31) & (uint)kqt[bits]);
    }
}
