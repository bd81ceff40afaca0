using System;
using System.Collections.Generic;
using Xunit;

public class DecodeTests
{
    // Job 8: the cache drops the least recently used item when over size, and tells the handler.
    [Fact]
    public void ChunkMapEvictsBySizeAndReportsRemoved()
    {
        var map = new ChunkMap<int, string>();
        var removed = new List<int>();
        map.AddItemRemovedHandler((k, v) => removed.Add(k));
        long half = ChunkMap<int, string>.DefaultMaxSize / 2;
        map.AddNewEntryWithSize(0, "pinned", half, true);
        map.AddNewEntryWithSize(1, "a", half / 2, false);
        map.AddNewEntryWithSize(2, "b", half / 2, false);
        Assert.True(map.TryGetValue(1, out _)); // 1 is now more recent than 2
        map.AddNewEntryWithSize(3, "c", half / 2, false);
        Assert.Equal(new[] { 2 }, removed);
        Assert.True(map.ContainsKey(0) && map.ContainsKey(1) && map.ContainsKey(3));
        map.Remove(1);
        Assert.Equal(new[] { 2, 1 }, removed);
    }
}
