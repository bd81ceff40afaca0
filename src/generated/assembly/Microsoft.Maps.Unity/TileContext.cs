/// <summary>
/// The cache a <see cref="TileCache2{K, V}"/> load runs for; loaders pass it back in their result.
/// </summary>
internal sealed class TileContext
{
}
