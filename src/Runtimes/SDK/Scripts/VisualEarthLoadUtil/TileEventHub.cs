/// <summary>
/// The handlers called when a <see cref="ChunkMap{K, V}"/> drops an item.
/// </summary>
internal sealed class TileEventHub<K, V>
{
    public delegate void TileEventHandler(K key, V value);

    private TileEventHandler handlers;

    public void AddHandler(TileEventHandler handler)
    {
        lock (this)
        {
            handlers += handler;
        }
    }

    public void Raise(K key, V value)
    {
        handlers?.Invoke(key, value);
    }
}
