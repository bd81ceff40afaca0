using System;
using System.Threading;

/// <summary>
/// Tells whether code runs on Unity's main thread: the thread that first used this class (the one loading the scene).
/// </summary>
internal static class UnityTaskFactory
{
    private static readonly int mainThreadId = Thread.CurrentThread.ManagedThreadId;

    public static bool IsOnMainThread()
    {
        return Thread.CurrentThread.ManagedThreadId == mainThreadId;
    }

    public static void AssertOnMainThread()
    {
        if (!IsOnMainThread())
        {
            throw new InvalidOperationException("This method must be called on the main thread.");
        }
    }
}
