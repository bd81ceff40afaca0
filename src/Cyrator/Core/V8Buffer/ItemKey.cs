/// <summary>
/// The grid chunk found for a tile: the tile key of the chunk and its index (data version).
/// </summary>
internal struct ItemKey
{
    private readonly TileKey key;
    private readonly int index;
    private readonly bool hasKey;

    public ItemKey(TileKey key, int index)
    {
        this.key = key;
        this.index = index;
        hasKey = true;
    }

    public int GetIndex()
    {
        return index;
    }

    public TileKey GetKey()
    {
        return hasKey ? key : TileKey.Invalid;
    }
}
