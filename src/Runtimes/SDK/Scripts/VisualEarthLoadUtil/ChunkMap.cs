using System;
using System.Collections.Generic;

/// <summary>
/// A thread-safe cache bounded by the total size of its items; the least recently used items are dropped first.
/// </summary>
internal sealed class ChunkMap<K, V> : IDisposable
{
    public const long DefaultMaxSize = 100L * 1024 * 1024;

    private sealed class Entry
    {
        public K Key;
        public V Value;
        public long Size;
        public bool Pinned;
    }

    private readonly object sync = new object();
    private readonly Dictionary<K, LinkedListNode<Entry>> entries = new Dictionary<K, LinkedListNode<Entry>>();
    private readonly LinkedList<Entry> recency = new LinkedList<Entry>();
    private readonly TileEventHub<K, V> itemRemoved = new TileEventHub<K, V>();
    private long maxSize => Microsoft.Maps.Unity.CacheManager.QueryCacheSize;
    private long currentSize;
    private string name;

    public void SetName(string value)
    {
        name = value;
    }

    public void AddItemRemovedHandler(TileEventHub<K, V>.TileEventHandler handler)
    {
        itemRemoved.AddHandler(handler);
    }

    public bool TryGetValue(K key, out V value)
    {
        lock (sync)
        {
            if (entries.TryGetValue(key, out LinkedListNode<Entry> node))
            {
                recency.Remove(node);
                recency.AddFirst(node);
                value = node.Value.Value;
                return true;
            }
        }
        value = default(V);
        return false;
    }

    public bool ContainsKey(K key)
    {
        lock (sync)
        {
            return entries.ContainsKey(key);
        }
    }

    /// <summary>Adds or replaces an item of the given size; pinned items are never dropped for size.</summary>
    public void AddNewEntryWithSize(K key, V value, long size, bool pinned)
    {
        List<Entry> removed = new List<Entry>();
        lock (sync)
        {
            if (entries.TryGetValue(key, out LinkedListNode<Entry> old))
            {
                Unlink(old);
                removed.Add(old.Value);
            }
            LinkedListNode<Entry> node = recency.AddFirst(new Entry { Key = key, Value = value, Size = size, Pinned = pinned });
            entries[key] = node;
            currentSize += size;
            LinkedListNode<Entry> candidate = recency.Last;
            while (currentSize > maxSize && candidate != null)
            {
                LinkedListNode<Entry> previous = candidate.Previous;
                if (!candidate.Value.Pinned && candidate != node)
                {
                    Unlink(candidate);
                    removed.Add(candidate.Value);
                }
                candidate = previous;
            }
        }
        Notify(removed);
    }

    public bool Remove(K key)
    {
        Entry entry;
        lock (sync)
        {
            if (!entries.TryGetValue(key, out LinkedListNode<Entry> node))
            {
                return false;
            }
            Unlink(node);
            entry = node.Value;
        }
        itemRemoved.Raise(entry.Key, entry.Value);
        return true;
    }

    public void Clear()
    {
        List<Entry> removed;
        lock (sync)
        {
            removed = new List<Entry>(recency);
            entries.Clear();
            recency.Clear();
            currentSize = 0;
        }
        Notify(removed);
    }

    public K[] GetKeys()
    {
        lock (sync)
        {
            K[] keys = new K[entries.Count];
            entries.Keys.CopyTo(keys, 0);
            return keys;
        }
    }

    public V[] GetValues()
    {
        lock (sync)
        {
            V[] values = new V[recency.Count];
            int index = 0;
            foreach (Entry entry in recency)
            {
                values[index++] = entry.Value;
            }
            return values;
        }
    }

    public void Dispose()
    {
        Clear();
    }

    public override string ToString()
    {
        return name;
    }

    private void Unlink(LinkedListNode<Entry> node)
    {
        entries.Remove(node.Value.Key);
        recency.Remove(node);
        currentSize -= node.Value.Size;
    }

    private void Notify(List<Entry> removed)
    {
        foreach (Entry entry in removed)
        {
            itemRemoved.Raise(entry.Key, entry.Value);
        }
    }
}
