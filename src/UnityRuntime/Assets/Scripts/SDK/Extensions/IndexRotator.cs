using System.Threading;

/// <summary>
/// Provides a rotating index shared across callers.
/// </summary>
internal static class IndexRotator
{
    /// <summary>
    /// Returns the next index in the sequence 0, 1, 2, 3, 0, ...
    /// </summary>
    /// <returns>The next index.</returns>
    public static int NextIndex()
    {
        // Interlocked keeps concurrent callers from getting the same count. Because seed starts at
        // -1, the first call yields 0.
        var value = Interlocked.Increment(ref seed);
        return value % 4;
    }

    private static int seed = -1;
}
