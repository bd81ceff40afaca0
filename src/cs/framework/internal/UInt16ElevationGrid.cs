/*
 * Holds a width-by-height grid of 16-bit normalized elevation samples in a ushort array, along
 * with the elevation range they map onto. GetElevationRange returns that range through its out
 * parameters and copies the samples into a new native buffer with the rows reversed, so the
 * source's north-to-south order becomes south to north.
 */
using Microsoft.Geospatial.VectorMath;
using System;
using System.Numerics;

internal class UInt16ElevationGrid : ElevationGrid
{
    private readonly ushort[] normalizedElevationData;

    private readonly float minElevation;
    private readonly float maxElevation;

    internal UInt16ElevationGrid(int width, int height, float minElevation, float maxElevation, ushort[] normalizedElevationData)
        : base(width, height)
    {
        // validate inputs
        if (normalizedElevationData == null)
        {
            throw new ArgumentNullException(nameof(normalizedElevationData));
        }

        // The array must hold exactly one sample per cell; for example, a 64 x 64 grid needs 4096
        // entries.
        if (normalizedElevationData.Length != width * height)
        {
            throw new ArgumentOutOfRangeException(nameof(normalizedElevationData));
        }

        this.normalizedElevationData = normalizedElevationData;

        this.minElevation = minElevation;
        this.maxElevation = maxElevation;
    }

    [MinimumLevel(HintKind.NullChecks, false)]
    [MinimumLevel(HintKind.ArrayBoundsChecks, false)]
    internal override NativeBuffer GetElevationRange(out float minElevation, out float maxElevation)
    {
        minElevation = this.minElevation;
        maxElevation = this.maxElevation;

        var normalizedElevationData = new NativeBuffer(2 * this.normalizedElevationData.Length);

        unsafe
        {
            var pData = (ushort*)(void*)(IntPtr)normalizedElevationData;
            // Writing through a ushort pointer needs an even address, so an odd one throws before
            // anything is copied.
            if ((int)pData % sizeof(ushort) != 0)
            {
                throw new InvalidOperationException("Invalid alignment.");
            }

            var n = 0;
            // Output row k is source row Height() - 1 - k. With width 2, height 2 and samples a,
            // b, c, d, the buffer holds c, d, a, b.
            for (var yIndex = Height() - 1; yIndex >= 0; --yIndex)  // y runs from North To South, V runs from South to North
            {
                for (var xIndex = 0; xIndex < Width(); ++xIndex)
                {
                    // copy elevation data
                    var i = xIndex + yIndex * Width();
                    pData[n] = this.normalizedElevationData[i];
                    ++n;
                }
            }
        }
        return normalizedElevationData;
    }
}
