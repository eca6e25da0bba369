using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// List of cloneable items with copy on write: items handed out by ToArray are marked shared, and
/// any later read through the indexer, enumeration or CopyTo first replaces them with a clone, so
/// the caller's array and the list no longer share objects.
/// </summary>
internal sealed class CloneableList<T>
    : IList<T>
    where T : ICloneable
{
    private List<Slot> data;
    public CloneableList()
    {
        this.data = new List<Slot>();
    }

    public CloneableList(IEnumerable<T> sequence)
    {
        this.data = new List<Slot>(sequence.Select(x => new Slot() { Item = x, isShared = false }));
    }

    // Whenever we need to hand out a copy, we mark
    // the return wrapper as aliased so that any future
    // mutation on that copy will clone the element.

    public T this[int index]
    {
        get
        {
            // Slot is a class, so updating w changes the stored entry and the clone is kept for
            // later reads.
            Slot w = data[index];
            if (w.isShared)
            {
                w.Item = (T)w.Item.Clone();
                w.isShared = false;
            }
            return w.Item;
        }
        // A newly set value counts as unshared even if the caller still holds it.
        set { data[index] = new Slot() { Item = value, isShared = false }; }
    }

    public int Count
    {
        // Enumerable.Count uses the List's Count property, so this does not enumerate.
        get { return data.Count(); }
    }

    public bool IsReadOnly
    {
        get { return false; }
    }

    public void Add(T value)
    {
        // Adding the value to the list does not make
        // the object reachable from the outside world,
        // and therefore does not alias it.  The first
        // mutation is safe.
        data.Add(new Slot() { Item = value, isShared = false });
    }

    public void AddRange(IEnumerable<T> value)
    {
        // Adding the value to the list does not make
        // the object reachable from the outside world,
        // and therefore does not alias it.  The first
        // mutation is safe.
        data.AddRange(value.Select(x => new Slot() { Item = x, isShared = false }));
    }

    public void Clear()
    {
        data.Clear();
    }

    public bool Contains(T value)
    {
        // Contains and IndexOf compare the stored objects with Equals and never clone. A null item
        // throws NullReferenceException.
        return data.Any(p => p.Item.Equals(value));
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        foreach (Slot w in data)
        {
            if (w.isShared)
            {
                w.Item = (T)w.Item.Clone();
                w.isShared = false;
            }
            array[arrayIndex++] = w.Item;
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        // Cloning happens lazily while the enumerator advances, so a partial enumeration leaves
        // the remaining shared items uncloned.
        return data.Select(p =>
        {
            if (p.isShared)
            {
                p.Item = (T)p.Item.Clone();
                p.isShared = false;
            }

            return p.Item;
        }).GetEnumerator();
    }

    public int IndexOf(T value)
    {
        return data.FindIndex(p => p.Item.Equals(value));
    }

    public void Insert(int index, T value)
    {
        // Inserting the value into the list does not make
        // the object reachable from the outside world,
        // and therefore does not alias it.  The first
        // mutation is safe.
        data.Insert(index, new Slot() { Item = value, isShared = false });
    }

    /// <summary>
    /// Removes only the first equal item.
    /// </summary>
    public bool Remove(T value)
    {
        int index = IndexOf(value);

        if (index >= 0)
            data.RemoveAt(index);

        return index >= 0;
    }

    public void RemoveAt(int index)
    {
        data.RemoveAt(index);
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return data.Select(p =>
        {
            if (p.isShared)
            {
                p.Item = (T)p.Item.Clone();
                p.isShared = false;
            }

            return p.Item;
        }).GetEnumerator();
    }

    public T[] ToArray()
    {
        T[] array = new T[this.Count];
        int index = 0;

        // Returns the stored objects themselves, not copies; the shared flag defers the copying to
        // the next read from the list.
        foreach (Slot w in data)
        {
            // Whenever we return an object to the
            // outside world, mark all the wrappers
            // that hold that object as aliased.
            w.isShared = true;
            array[index++] = w.Item;
        }

        return array;
    }

    private sealed class Slot
    {
        public T Item;
        public bool isShared;
    }
}
