/*
 * A bindable list whose mutating methods change the wrapped list in place and then call Notify.
 * Notify is needed because in-place edits never pass through the value setter's comparison.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BindableList<T> : Bindable<List<T>> {
    public BindableList()
    {
        rawValue = new List<T>();
    }

    public T this[int index]
    { get
        {
            return rawValue[index];
        }
        // Writes through without calling Notify, so listeners are not told when an element is
        // replaced.
        set
        {
            rawValue[index] = value;
        }
    }

    public void Add(T item)
    {
        rawValue.Add(item);
        Notify();
    }

    public bool Contains(T item)
    {
        return rawValue.Contains(item);
    }

    public int Count
    {
        get { return rawValue.Count; }
    }

    public int IndexOf(T item)
    {
        return rawValue.IndexOf(item);
    }

    public void Insert(int index, T item)
    {
        rawValue.Insert(index, item);
        Notify();
    }

    public int LastIndexOf(T item)
    {
        return rawValue.LastIndexOf(item);
    }

    /// <summary>
    /// Notify runs even when the item was absent and nothing was removed.
    /// </summary>
    public void Remove(T item)
    {
        rawValue.Remove(item);
        Notify();
    }

    public void RemoveAt(int index)
    {
        rawValue.RemoveAt(index);
        Notify();
    }

    public void Sort()
    {
        // Sorts with the default comparer for T.
        rawValue.Sort();
        Notify();
    }
}
