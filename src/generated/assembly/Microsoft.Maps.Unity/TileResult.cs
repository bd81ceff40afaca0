/// <summary>
/// A value loaded for a <see cref="TileCache2{K, V}"/>, with the load's context, key and size in bytes.
/// </summary>
internal sealed class TileResult<K, V>
{
    public TileResult(TileContext context, K key, V value, long size)
    {
        Value = value;
    }

    public V Value { get; }
}
