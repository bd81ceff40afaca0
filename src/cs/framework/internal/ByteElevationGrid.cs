/*
 * Holds a width-by-height grid of 16-bit normalized elevation samples stored as raw bytes inside a
 * larger array, starting at a given offset, together with the minimum and maximum elevation they
 * scale between. GetElevationRange reports that range through its out parameters and copies the
 * sample bytes into a new native buffer with the row order reversed, so rows that run north to
 * south in the source come out south to north.
 */
using Microsoft.Geospatial.VectorMath;
using System;
using UnityEngine;

internal class ByteElevationGrid : ElevationGrid
{
    private readonly byte[] rawNormalizedElevationData;
    private readonly int offset;
    private readonly int dataLengthInBytes;
    private readonly float minElevation;
    private readonly float maxElevation;

    internal ByteElevationGrid(int width, int height, float minElevation, float maxElevation, byte[] rawNormalizedElevationData, int offset)
        : base(width, height)
    {
        // validate inputs
        if (rawNormalizedElevationData == null)
        {
            throw new ArgumentNullException(nameof(rawNormalizedElevationData));
        }

        // Each sample takes two bytes, so a 256 x 256 grid needs 131072 bytes starting at offset.
        var arrayLength = width * height * sizeof(ushort);

        // The constructor rejects an offset that leaves fewer than arrayLength bytes after it. The
        // array is kept by reference.
        if (offset + arrayLength > rawNormalizedElevationData.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(offset));
        }

        this.minElevation = minElevation;
        this.maxElevation = maxElevation;
        this.rawNormalizedElevationData = rawNormalizedElevationData;
        this.offset = offset;
        this.dataLengthInBytes = arrayLength;
    }

    [MinimumLevel(HintKind.NullChecks, false)]
    [MinimumLevel(HintKind.ArrayBoundsChecks, false)]
    internal override NativeBuffer GetElevationRange(out float minElevation, out float maxElevation)
    {
        minElevation = this.minElevation;
        maxElevation = this.maxElevation;

        var normalizedElevationData = new NativeBuffer(this.dataLengthInBytes);

        unsafe
        {
            var pData = (byte*)(void*)(IntPtr)normalizedElevationData;

            // Source row yIndex starts at offset + yIndex * rowSizeInBytes. Because yIndex walks
            // downward, the last source row is written first; with height 3 the output holds rows
            // 2, 1, 0.
            var rowSizeInBytes = Width() * sizeof(ushort);
            var n = 0;
            for (var yIndex = Height() - 1; yIndex >= 0; --yIndex)  // y runs from North To South, V runs from South to North
            {
                for (var xIndex = 0; xIndex < rowSizeInBytes; ++xIndex)
                {
                    pData[n] = this.rawNormalizedElevationData[xIndex + yIndex * rowSizeInBytes + this.offset];
                    ++n;
                }
            }
        }
        return normalizedElevationData;
    }
}
