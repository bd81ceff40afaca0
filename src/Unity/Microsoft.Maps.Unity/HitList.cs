/*
 * Collects intersection records from a sweep or ray test, optionally filtered by a predicate over
 * the source of each hit. A stack of source keys is pushed and popped around each source, and the
 * key on top is stamped as the context of every hit accepted meanwhile. Hits stay in insertion
 * order until SortHits orders them by distance. The returnAll flag is only stored and reported
 * back through ReturnAll.
 */
using Microsoft.Geospatial.VectorMath;
using System;
using System.Collections;
using System.Collections.Generic;

internal sealed class HitList : IEnumerable<SweepIntersection>, IEnumerable
{
    private readonly bool returnAll;

    private readonly Predicate<IHitSource> filter;

    /// <summary>
    /// Top of a linked stack of keys, or null when nothing is pushed, in which case new hits get a
    /// null context.
    /// </summary>
    private SourceScope scope;

    private readonly List<SweepIntersection> hits = new List<SweepIntersection>(4);

    public bool ReturnAll()
    {
        return returnAll;
    }

    public int Count()
    {
        return hits.Count;
    }

    public SweepIntersection HitAt(int index)
    {
        return hits[index];
    }

    public HitList(bool returnAll)
    {
        this.returnAll = returnAll;
    }

    public HitList(Predicate<IHitSource> filter, bool returnAll)
    {
        this.filter = filter;
        this.returnAll = returnAll;
    }

    public void Clear()
    {
        hits.Clear();
    }

    /// <summary>
    /// A missing filter accepts every source, null included.
    /// </summary>
    public bool Accepts(IHitSource source)
    {
        if (filter != null)
        {
            return filter(source);
        }

        return true;
    }

    /// <summary>
    /// Returns the new record, or null when the filter rejects the source; records built here carry
    /// a plane, so their Plane() returns it.
    /// </summary>
    public SweepIntersection AddSweepHit(Vector3D point, double distance, Vector3D sweepPosition, Plane3D plane, int face, RayBoxHit result, IHitSource source)
    {
        SweepIntersection item;
        if (filter == null || filter(source))
        {
            item = new SweepIntersection(point, distance, sweepPosition, plane, face, result);
            item.SetContext((scope != null) ? scope.Key() : null);
            hits.Add(item);
        }
        else
        {
            item = null;
        }

        return item;
    }

    /// <summary>
    /// Same as AddSweepHit but without a plane, so Plane() on the returned record throws
    /// NotSupportedException.
    /// </summary>
    public SweepIntersection AddHit(Vector3D point, double distance, Vector3D sweepPosition, int face, RayBoxHit result, IHitSource source)
    {
        SweepIntersection item;
        if (filter == null || filter(source))
        {
            item = new SweepIntersection(point, distance, sweepPosition, face, result);
            item.SetContext((scope != null) ? scope.Key() : null);
            hits.Add(item);
        }
        else
        {
            item = null;
        }

        return item;
    }

    public bool TryAddHit(SweepIntersection intersection, IHitSource source)
    {
        if (intersection == null)
        {
            throw new ArgumentNullException("intersection");
        }

        // Unlike the Add methods, a null source bypasses the filter and the hit is always
        // accepted.
        if (filter == null || source == null || filter(source))
        {
            intersection.SetContext((scope != null) ? scope.Key() : null);
            hits.Add(intersection);
            return true;
        }

        return false;
    }

    public void SortHits()
    {
        // Relies on SweepIntersection.CompareTo, so the nearest hit ends up first.
        hits.Sort();
    }

    /// <summary>
    /// The returned token is the new scope node itself; pass it back to PopSourceKey to unwind.
    /// </summary>
    public object PushSourceKey(object key)
    {
        return scope = new SourceScope(key, scope);
    }

    /// <summary>
    /// Walks down from the top to the token and pops it together with everything pushed above it,
    /// so push A, push B, pop A leaves the stack empty. An empty stack throws ArgumentNullException
    /// and a token not on the stack throws ArgumentOutOfRangeException.
    /// </summary>
    public void PopSourceKey(object sourceKey)
    {
        SourceScope current = scope ?? throw new ArgumentNullException("sourceKey");
        // Compares by reference against the node returned from PushSourceKey, not against the key
        // object that was pushed.
        while (current != null && current != sourceKey)
        {
            current = current.Parent();
        }

        if (current == null)
        {
            throw new ArgumentOutOfRangeException("sourceKey");
        }

        scope = current.Parent();
    }

    /// <summary>
    /// Requires at least one pushed key; with an empty stack scope is null and the call throws.
    /// </summary>
    public object CurrentKey()
    {
        return scope.Key();
    }

    public IEnumerator<SweepIntersection> GetEnumerator()
    {
        return hits.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Immutable node of the key stack; nodes share their parents, so popping only moves the top
    /// reference.
    /// </summary>
    private class SourceScope
    {
        private readonly object key;

        private readonly SourceScope parent;

        public object Key()
        {
            return key;
        }

        public SourceScope Parent()
        {
            return parent;
        }

        public SourceScope(object key, SourceScope parent)
        {
            this.key = key;
            this.parent = parent;
        }
    }
}
