using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maps.Unity;

/// <summary>
/// List of <seealso cref="TileLayerHandler"/> objects. This will run updates and downloads on each layer
/// that requires it.
/// </summary>
internal class TileSourceList<T0, T1> : List<T0>, IEquatable<TileSourceList<T0, T1>> where T0 : TileLayerHandler where T1 : TileLayer
{
    private TileLayerList<T1> layers;

    public TileLayerList<T1> Layers()
    {
        return layers;
    }

    /// <summary>
    /// Flushes the queues. This must be called from the main thread.
    /// </summary>
    public void FlushAll()
    {
        foreach (T0 layer in this)
        {
            layer?.FlushQueue();
        }
    }

    /// <summary>
    /// Refreshes every layer in order.
    /// </summary>
    public async Task RefreshAllAsync(CancellationToken cancellationToken)
    {
        foreach (T0 layer in this)
        {
            // Cancellation is checked only between layers, never during a refresh.
            cancellationToken.ThrowIfCancellationRequested();

            if (layer != null)
            {
                // Layers refresh one at a time, and ConfigureAwait(false) lets later steps resume
                // off the main thread.
                await layer.RefreshAsync().ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Checks to see if any tiles are available to update. Call <see cref="FlushAll"/> soon afterwards if true.
    /// </summary>
    public bool ApplyAll()
    {
        // Creates the layers
        bool flushQueue = false;

        foreach (T0 layer in this)
        {
            // Every layer's queue is processed even after one returns true.
            if (layer != null && layer.ProcessQueue())
            {
                flushQueue = true;
            }
        }

        return flushQueue;
    }

    /// <summary>
    /// Checks to see if any layer has any pending tiles.
    /// </summary>
    public bool HasPending()
    {
        foreach (T0 layer in this)
        {
            if (layer != null && layer.HasPending())
            {
                return true;
            }
        }

        return false;
    }

    public bool Equals(TileSourceList<T0, T1> other)
    {
        if (other is null)
        {
            return false;
        }

        if (other.Count != Count)
        {
            return false;
        }

        for (int index = 0; index < other.Count; index++)
        {
            // Items match only by reference and position, so the same layers in another order are
            // unequal. Layers is not compared.
            if (ReferenceEquals(other[index], this[index]) == false)
            {
                return false;
            }
        }

        return true;
    }

    public override bool Equals(object obj)
    {
        return obj is TileSourceList<T0, T1> other && Equals(other);
    }

    public override int GetHashCode()
    {
        int hash = 374361195;

        // 0 is added if the item is null.
        foreach (T0 layer in this)
        {
            // Summing makes the hash independent of order, which stays consistent with Equals
            // because equal lists hold the same objects. Overflow wraps in the default unchecked
            // context.
            hash += layer?.GetHashCode() ?? 0;
        }

        return hash;
    }

    public static bool operator ==(TileSourceList<T0, T1> a, TileSourceList<T0, T1> b)
    {
        // Two nulls compare equal.
        return a is null ? b is null : a.Equals(b);
    }

    public static bool operator !=(TileSourceList<T0, T1> a, TileSourceList<T0, T1> b)
    {
        return !(a == b);
    }
}
