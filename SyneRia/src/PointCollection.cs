using System;
using System.Collections.Generic;
using CGeometrica;

namespace SyneRia
{
    /// <summary>
    /// List of point objects with a nearest-point search. The search is a plain scan over all
    /// items comparing squared distances.
    /// </summary>
    public class PointCollection<T> : List<T> where T : class, IPointObject
    {
        /// <summary>
        /// Item whose point is closest to _p, or null when the collection is empty. On equal
        /// distances the earlier item wins.
        /// </summary>
        public T FindNearestNeighbor(CVector _p)
        {
            T best = null;
            double bestd = double.MaxValue;
            foreach (T item in this)
            {
                double d = item.thePoint.DistanceToSqr(_p);
                if (d < bestd)
                {
                    bestd = d;
                    best = item;
                }
            }
            return best;
        }
    }
}
