using System;
using System.Collections.Generic;

/// <summary>
/// Binary heap over a list. Subclasses decide the order through Dominates: the item that
/// dominates every other one sits on top and is the one ExtractDominating returns.
/// </summary>
public abstract class Heap<T> {

    private readonly List<T> items = new List<T>();

    protected Comparer<T> Comparer { get; private set; }

    protected Heap(Comparer<T> comparer) {
        Comparer = comparer ?? Comparer<T>.Default;
    }

    protected Heap(IEnumerable<T> collection) : this(collection, Comparer<T>.Default) { }

    protected Heap(IEnumerable<T> collection, Comparer<T> comparer) : this(comparer) {
        if (collection == null) throw new ArgumentNullException("collection");
        items.AddRange(collection);
        UpdateNodes();
    }

    /// <summary>
    /// True when x belongs above y.
    /// </summary>
    protected abstract bool Dominates(T x, T y);

    public int Count {
        get { return items.Count; }
    }

    public void Add(T item) {
        items.Add(item);
        SiftUp(items.Count - 1);
    }

    /// <summary>
    /// Removes and returns the top item. Throws InvalidOperationException when the heap is empty.
    /// </summary>
    public T ExtractDominating() {
        if (items.Count == 0) throw new InvalidOperationException("Heap is empty.");
        T top = items[0];
        int last = items.Count - 1;
        items[0] = items[last];
        items.RemoveAt(last);
        if (items.Count > 0) SiftDown(0);
        return top;
    }

    /// <summary>
    /// Rebuilds the heap order from scratch, for when keys of queued items changed in place.
    /// </summary>
    public void UpdateNodes() {
        for (int i = items.Count / 2 - 1; i >= 0; i--) {
            SiftDown(i);
        }
    }

    private void SiftUp(int i) {
        while (i > 0) {
            int parent = (i - 1) / 2;
            if (Dominates(items[parent], items[i])) break;
            Swap(i, parent);
            i = parent;
        }
    }

    private void SiftDown(int i) {
        int count = items.Count;
        while (true) {
            int left = 2 * i + 1;
            if (left >= count) break;
            int best = left;
            int right = left + 1;
            if (right < count && !Dominates(items[left], items[right])) best = right;
            if (Dominates(items[i], items[best])) break;
            Swap(i, best);
            i = best;
        }
    }

    private void Swap(int a, int b) {
        T tmp = items[a];
        items[a] = items[b];
        items[b] = tmp;
    }
}
