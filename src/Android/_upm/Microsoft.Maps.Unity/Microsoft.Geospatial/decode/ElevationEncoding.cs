using System;

/// <summary>
/// Maps each 16-bit code to an elevation in meters through a 65535-entry table indexed by code
/// minus NEG_INFINITY, so code -32767 is index 0 and code 32767 is index 65534. Four piecewise
/// sections have steps that change linearly across each section, so codes are densest where the
/// step is smallest.
/// </summary>
internal static class ElevationEncoding
{
    /// <summary>The NO DATA value as an encoded value</summary>
    public const int MissingValue = -32768;

    /// <summary>NEGATIVE INFINITY as an encoded short, also the lowest entry of the decoder table</summary>
    private const short NEG_INFINITY = short.MinValue + 1;

    /// <summary>POSITIVE INFINITY as an encoded short</summary>
    private const short POS_INFINITY = short.MaxValue;

    /// <summary>The encoded value of sea level (zero elevation).</summary>
    private const short encodedDemValueMin = -25547;

    // Input range boundaries
    /// <summary>Secondary sea level</summary>
    private static readonly double[] DECODE_INFLECTIONS = { -11030.0, -280.0, 0.0, 5099.0, 8872.0 };
    /// <summary>The corresponding scalar integers for the input ranges</summary>
    private static readonly int[] DECODE_FLOODS = new int[5];
    /// <summary>Quadratic equation parameter 'a' for the conversion function for the decoding algorithm</summary>
    private static readonly double[] DECODE_A = new double[5];
    /// <summary>Max integer for each conversion range. (used by optimization algorithm)</summary>
    private static readonly int[] DECODE_STAIR = new int[5111];

    /// <summary>The parameter 'a' value for the other piece-wise sections of the conversion function</summary>
    private static readonly double[] DECODE_DELTAS = { 10, 0.1f, 0.01f, 0.2f };

    /// <summary>The decoder scalar table</summary>
    private static readonly float[] DECODE_SCALAR = GenerateDecodeTable();

    /// <summary>
    /// Converts an encoded elevation short into a double value in meters.
    /// INTEGER values are preferred to floating point wherever possible in this logic in order to guarantee the exact, intended result on any platform.
    /// (floating point specifications don't always produce the exact same results)
    /// </summary>
    /// <param name="encodedValue">The 16-bit number encoding an elevation value.</param>
    /// <returns>The elevation value in meters, or the lowest elevation if the value is NO_DATA.</returns>
    public static double DecodeElevation(short encodedValue)
    {
        // check for no data
        if (encodedValue == ElevationEncoding.MissingValue)
        {
            // MissingValue (-32768) lies one below the table's first code and would index -1, so
            // it decodes to the lowest elevation, the same as NEG_INFINITY.
            return DECODE_SCALAR[0];
        }

        // look up floating point conversion
        return DECODE_SCALAR[encodedValue - NEG_INFINITY];
    }

    /// <summary>
    /// Converts an meters in a double to a 16-bit encoded short value.
    /// </summary>
    /// <param name="value">The elevation value in meters.</param>
    /// <returns>The 16-bit number encoding an elevation value.</returns>
    public static short EncodeElevation(double value)
    {
        // Every comparison with NaN is false, so NaN must be caught here; otherwise it would skip
        // the range checks and fall through to the deep ocean formula.
        if (double.IsNaN(value))
        {
            return MissingValue;
        }

        // Values at or beyond the table ends saturate to the infinity codes instead of running the
        // formulas outside their sections.
        if (value <= DECODE_SCALAR[0])
        {
            return NEG_INFINITY;
        }

        if (value >= DECODE_SCALAR[65534])
        {
            return POS_INFINITY;
        }

        // The below code is an optimization.
        // Many elevations require fewer conversions than the worst case for the entire range.
        // For high elevations, and the straightforward decode ranges, optimization converges orders faster.
        // For deep ocean, the quadratic conversion ranges, the worst case computation is used, which can be about .05-.1 seconds / 65k elevations (averaged on PC)

        // To avoid excessive calculations, establish the range of codes where the input is likely to land
        if (value >= DECODE_INFLECTIONS[2] && value <= DECODE_INFLECTIONS[3])
        {
            // HIGH RISE land, uses integer inputs, and constant scalars
            // which makes this range IDEAL for optimization, as it is totally handled in 4-8 iterations or less!

            int target = (int)value;

            // optimization - start and end of range, see comments below in this block for clarification
            int startRange = DECODE_STAIR[target];
            // DECODE_STAIR[k] is the first table index whose value floors to k, so the indices for
            // target and target + 1 bracket the answer. Target is at most 5099 here, well inside
            // the 5111 filled entries.
            int endRange = DECODE_STAIR[target + 1];

            // Use the bounding range (endRange-startRange) as a scalar to the table which is defined on range 0..1
            // a small added improvement was gained by biasing the value by the lesser double integer, and then truncating that to an int, because the table begins iterating from integer zero
            int i = (int)((value - target) * (endRange - startRange)) + startRange;

            // start at the optimal location and move to the minimum distance from target
            double current = DECODE_SCALAR[i];
            // Table values ascend, so this stops at the first entry at or above value.
            while (current < value)
            {
                current = DECODE_SCALAR[++i];
            }

            // local check to upper and lower value to find the closest value in the scalar table
            // to correct for value.
            if (DECODE_SCALAR[i] - value > value - DECODE_SCALAR[i - 1])
            {
                // Step back when the lower neighbor is strictly closer; an exact tie keeps the
                // upper code.
                return (short)(--i + NEG_INFINITY);
            }

            return (short)(i + NEG_INFINITY);
        }

        if (value >= DECODE_INFLECTIONS[3] && value <= DECODE_INFLECTIONS[4])
        {
            // HIGH ALTITUDE LAND, uses quadratic formula; varies by altitude

            double i = DECODE_DELTAS[3];
            double n = i * i;
            double o = DECODE_A[3];

            // Inverts y = y1 + k * (db + a * k / 2) for the step count k with the quadratic
            // formula, rounds to the nearest step, and adds the section's first code.
            return (short)(Math.Round((-i + Math.Sqrt(n - (2 * o * (DECODE_INFLECTIONS[3] - value)))) / o) +
                  DECODE_FLOODS[3]);
        }

        // The 0 to 5099 section was handled above by table search, so only the shallow ocean
        // section needs this formula.
        if (value >= DECODE_INFLECTIONS[1] && value <= DECODE_INFLECTIONS[2])
        {
            // SHALLOW OCEAN, uses quadratic formula; varies by altitude

            double i = DECODE_DELTAS[1];
            double n = i * i;
            double o = DECODE_A[1];

            return (short)(Math.Round((-i + Math.Sqrt(n - (2 * o * (DECODE_INFLECTIONS[1] - value)))) / o) +
                  DECODE_FLOODS[1]);
        }

        // DEEP OCEAN, uses quadratic formula; varies by altitude
        double j = DECODE_DELTAS[0];
        // Everything left lies between the table minimum and -280, the deep ocean section.
        double m = j * j;
        double p = DECODE_A[0];

        return (short)(Math.Round((-j + Math.Sqrt(m - (2 * p * (DECODE_INFLECTIONS[0] - value)))) / p) +
              DECODE_FLOODS[0]);
    }

    // For boxing the scalar tables for optimization reasons, the flooring logic is inline.

    /// <summary>Generates the lookup table for decoding values from upsampled additions to the 16 bit short.</summary>
    /// <returns>The total decoder table range.</returns>
    private static float[] GenerateDecodeTable()
    {
        // Setup
        // This section of code is a cache.
        float[] table = new float[65535];
        // This runs from the DECODE_SCALAR initializer, so every array it fills or reads must be
        // declared above that field. Each section starts where the previous one ended, beginning
        // at code -32767, which is index 0.
        short floor = -32767;
        int stair = 0;
        for (int i = 0; i < DECODE_INFLECTIONS.Length - 1; i++)
        {
            // Each section's first code is saved so EncodeElevation can add it back after solving
            // for a step count.
            DECODE_FLOODS[i] = floor;
            double y1 = DECODE_INFLECTIONS[i];
            double db = DECODE_DELTAS[i];
            double y2 = DECODE_INFLECTIONS[i + 1];
            // The step grows linearly from this section's delta to the next section's, so the code
            // count is span / average step. For example, 2 * 10750 / 10.1 rounds to 2129 deep
            // ocean codes. Then 5091 shallow ocean codes put sea level at -25547, which matches
            // encodedDemValueMin. The last section runs up to POS_INFINITY.
            short ceil = i + 1 < DECODE_DELTAS.Length
                ? (short)Math.Round(floor + ((2 * (y2 - y1)) / (db + DECODE_DELTAS[i + 1])))
                : POS_INFINITY;

            int count = ceil - floor;
            double rise = y2 - y1;
            // Chosen so that count steps exactly cover the rise, which makes each section end on
            // the next inflection.
            double da = (2 * ((rise / count) - db)) / count;
            DECODE_A[i] = da;

            // The ceiling code is excluded because it is the next section's first entry. The final
            // code 32767 is never written here.
            for (short j = floor; j < ceil; j++)
            {
                // This is the conversion function
                float value = (float)(((j - floor) * (db + (da * (j - floor) / 2))) + y1);
                table[j - NEG_INFINITY] = value;

                // This crazy logic is a custom domain specific lookup, since we can enforce
                //   a circular relationship.
                // Track the largest integer below value
                // Track the stairstep integer from the floating point value to the next.
                int flooredValue = (int)Math.Floor(value);
                // Stair only advances on an exact match, so negative depths never match 0. The
                // first index for each integer from 0 through 5110 is recorded, which fits the
                // 5111-entry array.
                if (flooredValue == stair && flooredValue <= 5110)
                {
                    DECODE_STAIR[stair] = j - NEG_INFINITY;
                    stair++;
                }

                // POST CHECKING, guarantees nonzero past the very small seal level range
                if (j == encodedDemValueMin)
                {
                    // Only the sea level code may decode to exactly zero. A violation throws
                    // during type initialization, which makes the whole class unusable.
                    if (table[j - NEG_INFINITY] != 0)
                    {
                        throw new InvalidOperationException("Expected zero dem");
                    }
                }
                else
                {
                    if (table[j - NEG_INFINITY] == 0)
                    {
                        throw new InvalidOperationException("Expected non zero dem");
                    }
                }
            }

            floor = ceil;
        }

        // The last entry, POS_INFINITY's code, is set to the top inflection of 8872 m.
        table[table.Length - 1] = (float)(DECODE_INFLECTIONS[DECODE_INFLECTIONS.Length - 1]);
        return table;
    }
}
