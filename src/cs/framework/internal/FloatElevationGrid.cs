using Microsoft.Geospatial.VectorMath;
using System;
using System.Numerics;
using System.IO;

using UnityEngine;

/// <summary>
/// Converts 32-bit float samples into 16-bit normalized samples and reports min and span.
/// </summary>
internal class FloatElevationGrid : ElevationGrid
{
    private readonly byte[] rawElevationData;
    private readonly int offset;
    private readonly int dataLengthInBytes;

    internal FloatElevationGrid(int width, int height, byte[] rawElevationData, int offset)
        : base(width, height)
    {
        // validate inputs
        if (rawElevationData == null)
        {
            throw new ArgumentNullException(nameof(rawElevationData));
        }

        // Four bytes per sample. A 256 x 256 grid spans 262,144 bytes from the offset.
        var arrayLength = width * height * sizeof(float);

        if (offset + arrayLength > rawElevationData.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(rawElevationData));
        }

        this.rawElevationData = rawElevationData;
        this.offset = offset;
        this.dataLengthInBytes = arrayLength;
    }

    [MinimumLevel(HintKind.NullChecks, false)]
    [MinimumLevel(HintKind.ArrayBoundsChecks, false)]
    internal override NativeBuffer GetElevationRange(out float minElevation, out float maxElevation)
    {
        var valueCount = Width() * Height();

        // The output holds two bytes per sample.
        var normalizedElevationData = new NativeBuffer(2 * valueCount);
        unsafe
        {
            var pDataU16 = (ushort*)(void*)(IntPtr)normalizedElevationData;

            if ((int)pDataU16 % sizeof(ushort) != 0)
            {
                throw new InvalidDataException("Invalid alignment.");
            }

            // Normalize elevation data: Find min- and max-elevation values
            minElevation = float.MaxValue;
            var highestElevation = float.MinValue;

            // find min and max elevation
            for (var i = 0; i < valueCount; ++i)
            {
                var elevation = BitConverter.ToSingle(this.rawElevationData, this.offset + (sizeof(float) * i));
                minElevation = Math.Min(minElevation, elevation);
                highestElevation = Math.Max(highestElevation, elevation);
            }

            var elevationRange = highestElevation - minElevation;
            // The max output receives the span, not the highest value. Samples from 100 to 350
            // give min 100 and max 250.
            maxElevation = elevationRange;
            var n = 0;
            // Rows are written last first, so the output runs south to north.
            for (var yIndex = Height() - 1; yIndex >= 0; --yIndex)  // y runs from North To South, V runs from South to North
            {
                for (var xIndex = 0; xIndex < Width(); ++xIndex)
                {
                    // normalize elevation data
                    var i = xIndex + yIndex * Width();
                    var elevation = BitConverter.ToSingle(this.rawElevationData, this.offset + (sizeof(float) * i));

                    // Clamp01 keeps the value in 0..1. Elevation 225 with min 100 and span 250
                    // gives 0.5, and 65535 * 0.5 truncates to 32767.
                    var normalized01 = Mathf.Clamp01((elevation - minElevation) / elevationRange);
                    var normalizedUShort = (ushort)((float)ushort.MaxValue * normalized01);

                    // copy elevation data
                    pDataU16[n] = normalizedUShort;
                    ++n;
                }
            }
        }
        return normalizedElevationData;
    }
}
