using Microsoft.Geospatial;

/// <summary>
/// The encoded image (PNG or JPEG) served for an imagery tile.
/// </summary>
internal readonly struct ImageResult
{
    public ImageResult(TileId tileId, byte[] imageData)
    {
        ImageData = imageData;
    }

    public byte[] ImageData { get; }
}
