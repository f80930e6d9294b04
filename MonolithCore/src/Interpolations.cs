namespace MonolithCore
{
    public static class Interpolations
    {
        /// <summary>
        /// Catmull-Rom spline through p1 (t = 0) and p2 (t = 1), with p0 and p3 setting the
        /// tangents: p1 and p2 are met exactly, and equal points give a constant.
        /// </summary>
        public static double CatmullRomInterpolate(double p0, double p1, double p2, double p3, double t)
        {
            double t2 = t * t;
            double t3 = t2 * t;
            return 0.5 * ((2.0 * p1) +
                          (-p0 + p2) * t +
                          (2.0 * p0 - 5.0 * p1 + 4.0 * p2 - p3) * t2 +
                          (-p0 + 3.0 * p1 - 3.0 * p2 + p3) * t3);
        }
    }
}
