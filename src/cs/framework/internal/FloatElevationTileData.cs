using System;

/// <summary>
/// Elevation grid over float samples in meters; the float[] form of <see cref="FloatElevationGrid"/>.
/// </summary>
internal class FloatElevationTileData : FloatElevationGrid
{
    internal FloatElevationTileData(int width, int height, float[] dataInMeters)
        : base(width, height, ToBytes(dataInMeters), 0)
    {
    }

    private static byte[] ToBytes(float[] values)
    {
        byte[] bytes = new byte[values.Length * sizeof(float)];
        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
        return bytes;
    }
}
