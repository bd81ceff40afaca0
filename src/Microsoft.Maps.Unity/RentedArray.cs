/*
 * Holds an array rented from an ArrayPool together with the length that was asked for. Dispose
 * returns the array to the pool once; after that, pool and buffer are null and IsReturned is true.
 * The finalizer calls Release with false, so a wrapper that is never disposed never returns its
 * array.
 */
using System;

internal sealed class RentedArray<T0> : IDisposable
{
    private readonly int requestedLength;

    private T0[] buffer;

    private ArrayPool<T0> pool;

    public int RequestedLength() => this.requestedLength;

    /// <summary>
    /// Can be longer than RequestedLength when the pool reused a larger array or rounded up to a
    /// bucket; null after Dispose.
    /// </summary>
    public T0[] Buffer() => this.buffer;

    internal RentedArray(ArrayPool<T0> cache, T0[] original, int minLength)
    {
        this.pool = cache;
        this.buffer = original;
        this.requestedLength = minLength;
    }

    ~RentedArray()
    {
        this.Release(false);
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
        this.Release(true);
    }

    private void Release(bool isDispose)
    {
        // Clearing pool makes a second Dispose a no-op, so the array can't be pooled twice through
        // this wrapper.
        if (isDispose && this.pool != null)
        {
            this.pool.Return(this.buffer);
            this.pool = null;
            this.buffer = null;
        }
    }

    public bool IsReturned()
    {
        return this.pool == null;
    }
}
