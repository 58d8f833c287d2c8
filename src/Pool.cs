using System;
using System.Collections.Generic;

/// <summary>
/// Plain stack pool. Pop hands out the last item pushed, or makes a new one with create when
/// empty; with no create it only hands out what was pushed. It keeps at most maxCount items.
/// </summary>
public class Pool<T>
{
    private readonly Stack<T> items = new Stack<T>();
    private readonly Func<T> create;
    private readonly int maxCount;

    public bool IsEmpty => items.Count == 0;

    public Pool(Func<T> create, int maxCount)
    {
        this.create = create;
        this.maxCount = maxCount;
    }

    /// <summary>
    /// Popping an empty pool with no create throws.
    /// </summary>
    public T Pop()
    {
        if (items.Count == 0 && create != null)
        {
            return create();
        }

        return items.Pop();
    }

    /// <summary>
    /// Returns false, keeping nothing, when the pool already holds maxCount items.
    /// </summary>
    public bool Push(T item)
    {
        if (items.Count >= maxCount)
        {
            return false;
        }

        items.Push(item);
        return true;
    }
}
