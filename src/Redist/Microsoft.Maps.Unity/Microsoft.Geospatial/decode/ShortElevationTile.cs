using System;
using Microsoft.Geospatial;

/// <summary>
/// An elevation tile of 16-bit signed samples in meters, stored row by row from the north.
/// </summary>
internal sealed class ShortElevationTile : TileGrid
{
    private readonly short[] samples;

    public ShortElevationTile(TileId tileId, short[] samples, int width, int height) : base(tileId, width, height)
    {
        this.samples = samples;
    }

    public override float GetValue(int row, int col)
    {
        CheckRowCol(row, col);
        return samples[row * Width() + col];
    }

    public override void SetValue(int row, int col, float value)
    {
        CheckRowCol(row, col);
        samples[row * Width() + col] = (short)Math.Round(value);
    }

    public override float[] GetSamples()
    {
        return Array.ConvertAll(samples, s => (float)s);
    }

    public override bool TryGetValue(out float constantValue)
    {
        constantValue = samples.Length > 0 ? samples[0] : 0f;
        return Array.TrueForAll(samples, s => s == samples[0]);
    }
}
