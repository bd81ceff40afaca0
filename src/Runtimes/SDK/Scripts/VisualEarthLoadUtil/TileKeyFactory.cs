internal static class TileKeyFactory
{
    /// <summary>
    /// The key of the grid cell.
    /// </summary>
    public static TileKey FromKeyComponents(GridCell2 cell)
    {
        return new TileKey(GridIds.ToGridId(cell.GetLevel().GetLevelOfDetail(), cell.GetX(), cell.GetY()));
    }
}
