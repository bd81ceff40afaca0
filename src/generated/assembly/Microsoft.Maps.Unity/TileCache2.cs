using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Caches values loaded by a delegate; concurrent requests for one key share one load, and a failed load is not kept.
/// </summary>
internal sealed class TileCache2<K, V> : IDisposable
{
    public delegate Task<TileResult<K, V>> TileLoader(TileContext context, K key, CancellationToken cancellationToken);

    private readonly TileLoader loader;
    private readonly TileContext context = new TileContext();
    private readonly Dictionary<K, Task<TileResult<K, V>>> entries = new Dictionary<K, Task<TileResult<K, V>>>();
    private string name;

    public TileCache2(TileLoader loader)
    {
        this.loader = loader;
    }

    /// <summary> Sets the name of the cache. </summary>
    public void SetName(string value)
    {
        name = value;
    }

    /// <summary> Gets the value of the key, loading it on a miss. </summary>
    public async Task<V> GetAsync(K key, CancellationToken cancellationToken)
    {
        Task<TileResult<K, V>> load;
        lock (entries)
        {
            if (!entries.TryGetValue(key, out load))
            {
                load = loader(context, key, CancellationToken.None);
                entries[key] = load;
            }
        }

        try
        {
            return (await load.ConfigureAwait(false)).Value;
        }
        catch
        {
            lock (entries)
            {
                if (entries.TryGetValue(key, out var current) && current == load)
                {
                    entries.Remove(key);
                }
            }

            throw;
        }
    }

    public void Dispose()
    {
        lock (entries)
        {
            entries.Clear();
        }
    }
}
