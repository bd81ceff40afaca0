/*
 * Keeps returned arrays of T0 in a list and hands them back out, holding the list's estimated byte
 * size under a budget. RentArray searches from the newest entry backward: first for an exact
 * length, or else for a length within 1.75 times the request, and then for any array that is long
 * enough. On a miss it allocates a new array, rounding non-exact requests up to a fixed bucket
 * size so that later requests can reuse it. Return and ReturnArrayWithSize append arrays and add
 * to currentBytes, and TrimTo drops the oldest entries once the budget is passed. The list doubles
 * as the lock for the list and for currentBytes, while isEnabled is read and written without it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

internal sealed class ArrayPool<T0>
{
    private const double GrowthFactor = 1.75;

    /// <summary>
    /// Estimated bytes per element, or -1 when no positive size was found; ByteSize counts -1 as 1
    /// byte, and RoundUpToBucket then leaves lengths unchanged.
    /// </summary>
    private short elementSize;

    /// <summary>
    /// Budget in bytes; any add or budget change that leaves currentBytes above it trims the pool.
    /// </summary>
    private long maxBytes;

    /// <summary>
    /// Ordered oldest first: returns append at the end, searches run from the end, and trimming
    /// removes from the front.
    /// </summary>
    private List<T0[]> pool = new List<T0[]>();

    /// <summary>
    /// Sum of ByteSize over every pooled array; each add and removal adjusts it inside the lock.
    /// </summary>
    private long currentBytes;

    /// <summary>
    /// When false, rents allocate fresh arrays and returns drop the array, so the pool neither
    /// grows nor shrinks.
    /// </summary>
    private bool isEnabled = true;

    internal const int MinBucketBytes = 82016;

    internal const int MaxBucketBytes = 52812552;

    /// <summary>
    /// Ascending byte sizes from MinBucketBytes to MaxBucketBytes, each about 1.32 times the one
    /// before; the order must stay sorted because RoundUpToBucket binary-searches it.
    /// </summary>
    internal static int[] BucketSizes = new int[]
    {
        82016,
        108648,
        143928,
        190664,
        252576,
        334592,
        443240,
        587168,
        777832,
        1030408,
        1365000,
        1808240,
        2395408,
        3173240,
        4203648,
        5568648,
        7376888,
        9772296,
        12945536,
        17149184,
        22717832,
        30094720,
        39867016,
        52812552
    };

    public ArrayPool(long maxSizeBytes)
    {
        this.maxBytes = maxSizeBytes;
        int size;
        // Value types use their marshaled size and reference types count as one pointer; the
        // result is narrowed before it is stored in the short field.
        if (IntrospectionExtensions.GetTypeInfo(typeof(T0)).IsValueType)
        {
            size = (byte)Marshal.SizeOf<T0>();
        }
        else
        {
            size = (byte)Marshal.SizeOf<IntPtr>();
        }
        // Only a size in this range is kept; anything else stores -1.
        if (size > 0 && size < 32767)
        {
            this.elementSize = (short)size;
            return;
        }
        this.elementSize = -1;
    }

    public int PooledCount()
    {
        return this.pool.Count;
    }

    public long CurrentBytes()
    {
        return this.currentBytes;
    }

    private void SetCurrentBytes(long value) => this.currentBytes = value;

    /// <summary>
    /// The length is widened to long before multiplying so large arrays don't overflow; 1000
    /// elements of 4 bytes give 4000.
    /// </summary>
    private long ByteSize(T0[] array) => (long)array.Length * Math.Max((int)this.elementSize, 1);

    public long MaxBytes()
    {
        return this.maxBytes;
    }

    public void SetMaxBytes(long value)
    {
        lock (this.pool)
        {
            this.maxBytes = value;
            // Lowering the budget takes effect immediately: pooled arrays are dropped oldest first
            // until the total fits.
            if (this.CurrentBytes() > this.maxBytes)
            {
                this.TrimTo(this.maxBytes);
            }
        }
    }

    public bool IsEnabled()
    {
        return this.isEnabled;
    }

    public void SetIsEnabled(bool value)
    {
        this.isEnabled = value;
    }

    public RentedArray<T0> Rent(int minLength, bool exactSize)
    {
        T0[] origin = this.RentArray(minLength, exactSize);
        return new RentedArray<T0>(this, origin, minLength);
    }

    /// <summary>
    /// Gets an array of at least minLength (exactly minLength when exactSize is set), taken from
    /// the pool when one fits; the caller owns it until it is passed back to Return.
    /// </summary>
    public T0[] RentArray(int minLength, bool exactSize)
    {
        T0[] matchingElement = null;
        // With pooling off, the array is exactly minLength and is never rounded up to a bucket.
        if (!this.IsEnabled())
        {
            return new T0[minLength];
        }
        lock (this.pool)
        {
            int maxIndex = -1;
            if (exactSize)
            {
                // Scanning from the end finds the most recently returned match first.
                for (int i = this.pool.Count - 1; i >= 0; i--)
                {
                    if (this.pool[i].Length == minLength)
                    {
                        matchingElement = this.pool[i];
                        maxIndex = i;
                        break;
                    }
                }
            }
            else
            {
                // With minLength 1000, this pass accepts lengths 1000 through 1750; an 1800-long
                // array is skipped here but can be taken by the fallback pass below.
                int maxLength = (int)((double)minLength * 1.75);
                for (int i = this.pool.Count - 1; i >= 0; i--)
                {
                    if (this.pool[i].Length >= minLength && this.pool[i].Length <= maxLength)
                    {
                        matchingElement = this.pool[i];
                        maxIndex = i;
                        break;
                    }
                }
                // Fallback pass: any array that is long enough, however much longer.
                if (matchingElement == null)
                {
                    for (int i = this.pool.Count - 1; i >= 0; i--)
                    {
                        if (this.pool[i].Length >= minLength)
                        {
                            matchingElement = this.pool[i];
                            maxIndex = i;
                            break;
                        }
                    }
                }
            }
            if (matchingElement != null)
            {
                // The byte count is reduced before the entry is removed, so currentBytes stays
                // equal to the total of what remains pooled.
                this.SetCurrentBytes(this.CurrentBytes() - this.ByteSize(matchingElement));
                this.pool.RemoveAt(maxIndex);
                return matchingElement;
            }
        }
        // Only non-exact requests are rounded up, because exact callers need the precise length.
        if (!exactSize)
        {
            minLength = this.RoundUpToBucket(minLength);
        }
        return new T0[minLength];
    }

    private int RoundUpToBucket(int baseNum)
    {
        // Returns a length whose byte size is the next bucket up, or baseNum unchanged when the
        // element size is unknown or the byte product would overflow an int.
        if (this.elementSize < 0 || baseNum > int.MaxValue / (int)this.elementSize)
        {
            return baseNum;
        }
        int aboveNum = baseNum;
        baseNum *= (int)this.elementSize;
        // Requests below the smallest bucket or above the largest keep their length.
        if (baseNum < 82016 || baseNum > 52812552)
        {
            return aboveNum;
        }
        // With 4-byte elements and 30000 elements, the byte size is 120000, which is not in the
        // table; ~index points at 143928, so the result is 143928 / 4 = 35982.
        int index = Array.BinarySearch<int>(ArrayPool<T0>.BucketSizes, baseNum);
        if (index >= 0)
        {
            return aboveNum;
        }
        // Integer division can leave the byte size slightly under the bucket when the bucket is
        // not a multiple of the element size.
        return ArrayPool<T0>.BucketSizes[~index] / (int)this.elementSize;
    }

    /// <summary>
    /// Pools only cacheTarget; origin only has to be non-null, otherwise nothing is pooled.
    /// </summary>
    public void ReturnArrayWithSize(T0[] origin, T0[] cacheTarget)
    {
        if (origin == null || cacheTarget == null || !this.IsEnabled())
        {
            return;
        }
        lock (this.pool)
        {
            // The array is added even if it alone passes the budget; for example, with maxBytes
            // 100 and an empty pool, a 150-byte array is added and then trimmed straight back out.
            this.SetCurrentBytes(this.CurrentBytes() + this.ByteSize(cacheTarget));
            this.pool.Add(cacheTarget);
            if (this.CurrentBytes() > this.maxBytes)
            {
                this.TrimTo(this.maxBytes);
            }
        }
    }

    /// <summary>
    /// Hands an array back for reuse; null is ignored, and while pooling is off the array is
    /// dropped.
    /// </summary>
    public void Return(T0[] cacheTarget)
    {
        if (cacheTarget == null || !this.IsEnabled())
        {
            return;
        }
        lock (this.pool)
        {
            this.SetCurrentBytes(this.CurrentBytes() + this.ByteSize(cacheTarget));
            this.pool.Add(cacheTarget);
            if (this.CurrentBytes() > this.maxBytes)
            {
                this.TrimTo(this.maxBytes);
            }
        }
    }

    /// <summary>
    /// Callers must hold the lock on pool; this counts the oldest entries that need to go, then
    /// removes them with a single RemoveRange.
    /// </summary>
    private void TrimTo(long maxSizeBytes)
    {
        int remainingCount = this.pool.Count;
        int removeCount = 0;
        while (this.CurrentBytes() > maxSizeBytes && remainingCount > 0)
        {
            // Entries are taken from index 0 upward, so the oldest returned arrays go first.
            this.SetCurrentBytes(this.CurrentBytes() - this.ByteSize(this.pool[removeCount]));
            remainingCount--;
            removeCount++;
        }
        this.pool.RemoveRange(0, removeCount);
    }

    public override string ToString()
    {
        // Shows the pooled array count against the byte budget, not the current byte total.
        return typeof(T0).Name + " " + this.PooledCount().ToString() + "/" + this.MaxBytes().ToString();
    }
}
