using System;
using Microsoft.Geospatial;

/// <summary>
/// An elevation tile of 16-bit samples spread linearly between a minimum and a maximum elevation, row by row from the north.
/// </summary>
internal sealed class NormalizedElevationTile : TileGrid
{
    private readonly float min;
    private readonly float max;
    private readonly ushort[] samples;

    public NormalizedElevationTile(TileId tileId, int width, int height, float min, float max, ushort[] samples) : base(tileId, width, height)
    {
        this.min = min;
        this.max = max;
        this.samples = samples;
    }

    private float ToMeters(ushort sample)
    {
        return min + (max - min) * sample / ushort.MaxValue;
    }

    public override float GetValue(int row, int col)
    {
        CheckRowCol(row, col);
        return ToMeters(samples[row * Width() + col]);
    }

    public override void SetValue(int row, int col, float value)
    {
        CheckRowCol(row, col);
        float normalized = max > min ? (value - min) / (max - min) : 0f;
        samples[row * Width() + col] = (ushort)Math.Round(Math.Max(0f, Math.Min(1f, normalized)) * ushort.MaxValue);
    }

    public override float[] GetSamples()
    {
        return Array.ConvertAll(samples, ToMeters);
    }

    public override bool TryGetValue(out float constantValue)
    {
        constantValue = samples.Length > 0 ? ToMeters(samples[0]) : min;
        return Array.TrueForAll(samples, s => s == samples[0]);
    }
}
