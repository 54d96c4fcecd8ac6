/*
 * Binary heap in which the smaller value comes first; AStar uses it to rank nodes by f.
 */
using System.Collections.Generic;

public class MinHeap<T> : Heap<T> {
 
    public MinHeap() : this(Comparer<T>.Default) { }
    public MinHeap(Comparer<T> comparer) : base(comparer) { }
    public MinHeap(IEnumerable<T> collection) : base(collection) { }
    public MinHeap(IEnumerable<T> collection, Comparer<T> comparer) : base(collection, comparer) { }

    protected override bool Dominates(T x, T y) {
        // Ties count as dominating, so equal values need no swap.
        return Comparer.Compare(x, y) <= 0;
    }
}
