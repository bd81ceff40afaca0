/// <summary>
/// The source of the image behind a texture tile.
/// </summary>
internal abstract class TileImageSource
{
}
