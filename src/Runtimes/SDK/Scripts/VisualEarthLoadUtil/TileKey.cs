using System;

/// <summary>
/// Key of a cell of the lat/lon grid, holding a <see cref="GridIds"/> grid id.
/// </summary>
internal readonly struct TileKey : IEquatable<TileKey>
{
    /// <summary>
    /// The key of no cell (the parent of the root).
    /// </summary>
    public static readonly TileKey EmptyTile = new TileKey(0);

    public static readonly TileKey Invalid = new TileKey(-1);

    public TileKey(int gridId)
    {
        QuadTileId = gridId;
    }

    /// <summary>
    /// The grid id.
    /// </summary>
    public int QuadTileId { get; }

    public bool TryGetParent(out TileKey parent)
    {
        bool result = GridIds.TryGetParentGridId(QuadTileId, out int parentGridId);
        parent = new TileKey(parentGridId);
        return result;
    }

    /// <summary>
    /// Whether the cell contains the other one at a deeper level.
    /// </summary>
    public bool IsAncestorOf(TileKey other)
    {
        return GridIds.IsParentGridId(QuadTileId, other.QuadTileId);
    }

    public bool Equals(TileKey other)
    {
        return QuadTileId == other.QuadTileId;
    }

    public override bool Equals(object obj)
    {
        return obj is TileKey && Equals((TileKey)obj);
    }

    public override int GetHashCode()
    {
        return QuadTileId;
    }

    public static bool operator ==(TileKey left, TileKey right)
    {
        return left.QuadTileId == right.QuadTileId;
    }

    public static bool operator !=(TileKey left, TileKey right)
    {
        return left.QuadTileId != right.QuadTileId;
    }

    public override string ToString()
    {
        return GridIds.IsValidGridId(QuadTileId) ? GridIds.ToGridKey(QuadTileId) : QuadTileId.ToString();
    }
}
