/// <summary>
/// Where a tile of <see cref="TileLayerLoader2"/> stands: requested, its features in the map, or leaving the view.
/// </summary>
internal enum TileState
{
    NotLoaded,
    Loading,
    Loaded,
    Unloading
}
