/*
 * Binary heap in which the larger value under the comparer comes first.
 */
using System.Collections.Generic;

public class MaxHeap<T> : Heap<T> {
 
    public MaxHeap() : this(Comparer<T>.Default) { }
    public MaxHeap(Comparer<T> comparer) : base(comparer) { }
    public MaxHeap(IEnumerable<T> collection, Comparer<T> comparer) : base(collection, comparer) { }
    public MaxHeap(IEnumerable<T> collection) : base(collection) { }

    protected override bool Dominates(T x, T y) {
        // Ties count as dominating, so equal values need no swap.
        return Comparer.Compare(x, y) >= 0;
    }
}
