/*
 * Finds a least-cost route between two values with A*, with neighbours, edge cost and estimate
 * passed in as delegates. Each value gets one Node with its best cost g, ranking f and
 * predecessor. A min-heap on f picks the next node, a closed set blocks re-expansion, and the
 * route is rebuilt from the goal backwards.
 */
using System;
using System.Collections.Generic;

public static class AStar<T> where T : class {

    private class Node : IComparable<Node> {

        public T value;
        public Node cameFrom;

        public float f = float.PositiveInfinity;
        public float g = float.PositiveInfinity;

        public Node(T value) {
            this.value = value;
        }

        public int CompareTo(Node other) {
            return f.CompareTo(other.f);
        }
    }

    public static List<T> ShortestRoute(T from, T to, Func<T, IEnumerable<T>> getNeighbours, 
        Func<T, T, float> distance, Func<T, T, float> heuristic) {

        var nodes = new Dictionary<T, Node>();
        var closed = new HashSet<T>();
        var open = new MinHeap<Node>();

        Node start = new Node(from);
        start.g = 0;
        start.f = heuristic(from, to);
        open.Add(start);
        nodes.Add(from, start);

        while (open.Count > 0) {

            Node current = open.ExtractDominating();

            // == compares references here because T is only constrained to class; when from and to
            // are the same object, the result is a one-element path.
            if (current.value == to) {
                List<T> path = new List<T>();
                path.Add(current.value);
                while (current.cameFrom != null) {
                    current = current.cameFrom;
                    path.Add(current.value);
                }

                path.Reverse();
                return path;
            }

            closed.Add(current.value);

            foreach (T n in getNeighbours(current.value)) {

                if (closed.Contains(n)) continue;

                // Example: current.g 3 plus edge cost 2 gives g 5; a known node with g 6 is
                // re-pointed to current, while one with g 5 is kept.
                float g = current.g + distance(current.value, n);
                Node node;

                if (!nodes.TryGetValue(n, out node)) {
                    node = new Node(n);
                    nodes.Add(n, node);
                    // A new node enters the heap before its g and f are set below; UpdateNodes
                    // runs once, after the whole neighbour loop.
                    open.Add(node);
                }
                else {

                    if (g >= node.g) {
                        continue; // not a better path
                    }
                }

                node.cameFrom = current;
                node.g = g;
                node.f = node.g + heuristic(n, to);

            }

            open.UpdateNodes();

        }

        return null;

    }
}
