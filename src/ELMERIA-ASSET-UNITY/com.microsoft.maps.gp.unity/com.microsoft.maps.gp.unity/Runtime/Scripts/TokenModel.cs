using System.Collections.Generic;

/// <summary>
/// Adaptive VLC model of JPEG XR: each alphabet has one or more prefix code tables. While symbols are decoded
/// the callers add the table's delta for the symbol to the discriminants (the codeword length saved by the
/// neighbouring table); <see cref="Adapt"/> then moves to the lower or higher table once a discriminant passes
/// the threshold. The 6 and 12 symbol alphabets keep two discriminants (lower and higher neighbour), the
/// others one.
/// </summary>
internal sealed class TokenModel
{
    private const int Threshold = 8;
    private const int Memory = 8;

    /// <summary>Codeword lengths per alphabet size, one row per table; codewords are given canonically
    /// (shorter first, then in symbol order).</summary>
    private static readonly Dictionary<int, int[][]> CodeLengths = new Dictionary<int, int[][]>
    {
        { 4, new[] { new[] { 1, 2, 3, 3 } } },
        { 5, new[] { new[] { 1, 3, 3, 3, 3 }, new[] { 1, 2, 3, 4, 4 }, new[] { 2, 2, 2, 3, 3 } } },
        { 6, new[] { new[] { 1, 2, 4, 4, 4, 4 }, new[] { 2, 2, 2, 3, 4, 4 }, new[] { 2, 1, 3, 4, 5, 5 }, new[] { 3, 2, 2, 2, 4, 4 } } },
        { 7, new[] { new[] { 1, 2, 3, 4, 5, 6, 6 }, new[] { 2, 2, 2, 3, 4, 5, 5 } } },
        { 8, new[] { new[] { 2, 2, 2, 3, 5, 5, 5, 5 }, new[] { 1, 3, 3, 4, 4, 4, 5, 5 } } },
        { 9, new[] { new[] { 1, 3, 3, 4, 4, 4, 5, 6, 6 }, new[] { 2, 2, 3, 3, 4, 4, 4, 5, 5 } } },
        { 12, new[]
            {
                new[] { 1, 3, 3, 4, 4, 5, 5, 6, 6, 6, 7, 7 }, new[] { 2, 2, 3, 3, 4, 5, 5, 5, 5, 5, 6, 6 },
                new[] { 2, 2, 3, 4, 4, 4, 5, 5, 5, 5, 5, 5 }, new[] { 3, 3, 3, 3, 4, 4, 4, 4, 4, 4, 4, 4 }
            }
        }
    };

    internal bool Initialized;
    internal int Discriminant;
    internal int Discriminant2;
    internal IntSegment DeltaTable;
    internal IntSegment DeltaTable2;

    private int[][] lengths;
    private int[][] codes;
    private int[] deltas;
    private int symbolCount;
    private int table;
    private bool twoDiscriminants;

    /// <summary>
    /// Sets the model up for an alphabet of the given size.
    /// </summary>
    internal void Setup(int nSymbols)
    {
        symbolCount = nSymbols;
        twoDiscriminants = nSymbols == 6 || nSymbols == 12;
        lengths = CodeLengths[nSymbols];
        codes = new int[lengths.Length][];
        deltas = new int[lengths.Length * 2 * nSymbols];
        for (int t = 0; t < lengths.Length; t++)
        {
            codes[t] = new int[nSymbols];
            int code = 0;
            for (int length = 1; length <= 16; length++, code <<= 1)
            {
                for (int s = 0; s < nSymbols; s++)
                {
                    if (lengths[t][s] == length)
                    {
                        codes[t][s] = code++;
                    }
                }
            }

            // Row 2t: bits saved by the lower table; row 2t+1: bits saved by the higher table.
            for (int s = 0; s < nSymbols; s++)
            {
                deltas[2 * t * nSymbols + s] = t > 0 ? lengths[t - 1][s] - lengths[t][s] : 0;
                deltas[(2 * t + 1) * nSymbols + s] = t + 1 < lengths.Length ? lengths[t][s] - lengths[t + 1][s] : 0;
            }
        }
    }

    /// <summary>
    /// Moves to a neighbouring code table when a discriminant has passed the threshold.
    /// </summary>
    internal void Adapt()
    {
        if (!Initialized)
        {
            Initialized = true;
            Discriminant = Discriminant2 = 0;
            table = twoDiscriminants ? 1 : 0;
        }

        int last = lengths.Length - 1;
        int low = Discriminant;
        int high = twoDiscriminants ? Discriminant2 : Discriminant;
        if (table > 0 && low < -Threshold)
        {
            table--;
            Discriminant = Discriminant2 = 0;
        }
        else if (table < last && high > Threshold)
        {
            table++;
            Discriminant = Discriminant2 = 0;
        }

        Discriminant = System.Math.Max(-Threshold * Memory, System.Math.Min(Threshold * Memory, Discriminant));
        Discriminant2 = System.Math.Max(-Threshold * Memory, System.Math.Min(Threshold * Memory, Discriminant2));

        if (twoDiscriminants)
        {
            DeltaTable = new IntSegment(deltas, 2 * table * symbolCount);
            DeltaTable2 = new IntSegment(deltas, (2 * table + 1) * symbolCount);
        }
        else
        {
            // One discriminant: compare with the higher table, or with the lower one from the last table.
            DeltaTable = new IntSegment(deltas, (2 * table + (table < last ? 1 : 0)) * symbolCount);
            DeltaTable2 = DeltaTable;
        }
    }

    /// <summary>
    /// Reads one codeword of the current table and returns its symbol.
    /// </summary>
    internal int DecodeSymbol(BitReader reader)
    {
        int code = 0;
        for (int length = 1; ; length++)
        {
            code = code << 1 | (reader.ReadBit() ? 1 : 0);
            for (int s = 0; s < symbolCount; s++)
            {
                if (lengths[table][s] == length && codes[table][s] == code)
                {
                    return s;
                }
            }
        }
    }
}
