/// <summary>
/// A texture tile given as encoded image bytes (PNG or JPEG).
/// </summary>
internal class RawTileData : TileImageSource
{
    public byte[] Bytes { get; set; }
}
