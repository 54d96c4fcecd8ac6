/*
 * Breadth-first search over a graph given as a neighbour delegate. ShortestRoute returns the route
 * with the fewest edges, or null if none exists. Traverse calls visit once for each reachable
 * value, together with the value it was reached from. Both use cameFrom as the visited set and the
 * parent map.
 */
using System;
using System.Collections.Generic;

public static class BFS {

    public static List<T> ShortestRoute<T>(T from, T to, Func<T, IEnumerable<T>> getNeighbours) where T : class {

        Queue<T> queue = new Queue<T>();
        Dictionary<T, T> cameFrom = new Dictionary<T, T>();

        queue.Enqueue(from);
        // The start maps to null, which ends the backward walk; a null from cannot be a Dictionary
        // key.
        cameFrom.Add(from, null);

        while (queue.Count > 0) {

            T cur = queue.Dequeue();

            if (cur == to) {
                // Construct the path
                List<T> path = new List<T>();
                T n = to;
                while(n != null) {
                    path.Add(n);
                    n = cameFrom[n];
                }

                path.Reverse();
                return path;

            }

            foreach (T o in getNeighbours(cur)) {
                // Nodes are marked when enqueued, not when dequeued, so each is queued once and
                // keeps the first parent found, which lies on a fewest-edge route.
                if (!cameFrom.ContainsKey(o)) {
                    cameFrom.Add(o, cur);
                    queue.Enqueue(o); 
                }
            }
        }

        return null;
    }

    public static void Traverse<T>(T from, Func<T, IEnumerable<T>> getNeighbours, Action<T, T> visit) where T : class
    {
        Queue<T> queue = new Queue<T>();
        Dictionary<T, T> cameFrom = new Dictionary<T, T>();

        queue.Enqueue(from);
        cameFrom.Add(from, null);

        while (queue.Count > 0)
        {

            T cur = queue.Dequeue();
            // The start is reported with a null parent.
            visit(cur, cameFrom[cur]);

            foreach (T o in getNeighbours(cur))
            {
                if (!cameFrom.ContainsKey(o))
                {
                    cameFrom.Add(o, cur);
                    queue.Enqueue(o);
                }
            }
        }
        
    }

}
