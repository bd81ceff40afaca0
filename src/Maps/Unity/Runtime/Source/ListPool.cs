using System.Collections.Generic;

/// <summary>
/// Keeps returned objects for reuse.
/// </summary>
internal class ListPool<T> where T : class, new()
{
    private readonly Stack<T> items = new Stack<T>();

    public T Rent()
    {
        lock (items)
        {
            return items.Count > 0 ? items.Pop() : new T();
        }
    }

    public void Return(T item)
    {
        lock (items)
        {
            items.Push(item);
        }
    }
}

/// <summary>
/// Rents lists from a <see cref="ListPool{T}"/> and gives them back emptied.
/// </summary>
internal class ListPoolRef<T> where T : class, System.Collections.IList, new()
{
    private readonly ListPool<T> pool;

    public ListPoolRef(ListPool<T> pool)
    {
        this.pool = pool;
    }

    public T Rent() => pool.Rent();

    public void Return(T list)
    {
        if (list != null)
        {
            list.Clear();
            pool.Return(list);
        }
    }
}
