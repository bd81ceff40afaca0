using System;
using Microsoft.Geospatial;

/// <summary>
/// An elevation tile of float samples in meters, stored row by row from the north.
/// </summary>
internal sealed class FloatElevationTile : TileGrid
{
    private readonly float[] samples;

    public FloatElevationTile(TileId tileId, int width, int height, float[] samples) : base(tileId, width, height)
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
        samples[row * Width() + col] = value;
    }

    public override float[] GetSamples()
    {
        return samples;
    }

    public override bool TryGetValue(out float constantValue)
    {
        constantValue = samples.Length > 0 ? samples[0] : 0f;
        return Array.TrueForAll(samples, s => s == samples[0]);
    }
}
