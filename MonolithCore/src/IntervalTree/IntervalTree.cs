using System;
using System.Collections.Generic;

namespace IntervalTree
{
    /// <summary>
    /// Stores values under intervals and finds every value whose interval overlaps a query
    /// interval. The entries are kept sorted by start in an implicit balanced tree where each node
    /// knows the largest end below it, so a query visits only the branches that can overlap. The
    /// tree is rebuilt on the first query after entries were added.
    /// </summary>
    public class IntervalTree<T, TypeValue> where T : IComparable<T>
    {
        List<KeyValuePair<Interval<T>, TypeValue>> entries = new List<KeyValuePair<Interval<T>, TypeValue>>();

        // sorted entries and, per node (the middle of a range), the largest end in that range
        KeyValuePair<Interval<T>, TypeValue>[] nodes = null;
        T[] maxEnd = null;

        object sync = new object();

        public void Add(T start, T end, TypeValue value)
        {
            lock (sync)
            {
                entries.Add(new KeyValuePair<Interval<T>, TypeValue>(new Interval<T>(start, end), value));
                nodes = null;
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                entries.Clear();
                nodes = null;
                maxEnd = null;
            }
        }

        /// <summary>
        /// Entries whose interval overlaps toFind (Interval.OverlapsWith: touching ends do not
        /// count), ordered by start. Null when the tree holds no entries.
        /// </summary>
        public IEnumerable<KeyValuePair<Interval<T>, TypeValue>> GetIntervalsOverlappingWith(Interval<T> toFind)
        {
            KeyValuePair<Interval<T>, TypeValue>[] n;
            T[] m;
            lock (sync)
            {
                if (entries.Count == 0)
                    return null;
                if (nodes == null)
                    Build();
                n = nodes;
                m = maxEnd;
            }
            List<KeyValuePair<Interval<T>, TypeValue>> result = new List<KeyValuePair<Interval<T>, TypeValue>>();
            Query(n, m, 0, n.Length, toFind, result);
            return result;
        }

        void Build()
        {
            KeyValuePair<Interval<T>, TypeValue>[] n = entries.ToArray();
            // stable order for equal starts: the order of adding
            int[] order = new int[n.Length];
            for (int i = 0; i < order.Length; i++)
                order[i] = i;
            Array.Sort(order, (a, b) =>
            {
                int c = n[a].Key.Start.CompareTo(n[b].Key.Start);
                return c != 0 ? c : a.CompareTo(b);
            });
            nodes = new KeyValuePair<Interval<T>, TypeValue>[n.Length];
            for (int i = 0; i < order.Length; i++)
                nodes[i] = n[order[i]];
            maxEnd = new T[n.Length];
            BuildMax(0, nodes.Length);
        }

        T BuildMax(int lo, int hi)
        {
            int mid = (lo + hi) / 2;
            T max = nodes[mid].Key.End;
            if (lo < mid)
            {
                T l = BuildMax(lo, mid);
                if (l.CompareTo(max) > 0)
                    max = l;
            }
            if (mid + 1 < hi)
            {
                T r = BuildMax(mid + 1, hi);
                if (r.CompareTo(max) > 0)
                    max = r;
            }
            maxEnd[mid] = max;
            return max;
        }

        static void Query(KeyValuePair<Interval<T>, TypeValue>[] n, T[] m, int lo, int hi, Interval<T> q, List<KeyValuePair<Interval<T>, TypeValue>> result)
        {
            if (lo >= hi)
                return;
            int mid = (lo + hi) / 2;
            // nothing in this range ends after the query starts
            if (m[mid].CompareTo(q.Start) <= 0)
                return;
            Query(n, m, lo, mid, q, result);
            // this entry and everything to its right start at or after the query's end
            if (n[mid].Key.Start.CompareTo(q.End) >= 0)
                return;
            if (n[mid].Key.OverlapsWith(q))
                result.Add(n[mid]);
            Query(n, m, mid + 1, hi, q, result);
        }
    }
}
