/*
 * Solves the eigenproblem of a general 2×2 matrix in closed form from its trace and discriminant.
 */
using System;

namespace SyneRia
{
    /// <summary>
    ///  Placeholder for future math needs.
    /// </summary>
    public class StatMath
    {

        public static double eigenSystem2(double a11, double a12, double a21, double a22,
            out double v1x, out double v1y, out double  v2x, out double v2y, out double l1, out double l2)
        {
            // Discriminant of the characteristic polynomial; if it is not positive, every output
            // is zeroed and d itself is returned.
            double d = (a11 - a22) * (a11 - a22) + 4 * a12 * a21;
            if (d <= 0) { l1 = 0; l2 = 0; v1x = 0; v1y = 0; v2x = 0; v2y = 0; return d; }

            d = Math.Sqrt(d);

            // For a11=a22=2 and a12=a21=1, d=2, l1=1, l2=3, v1=(-2,2) and v2=(2,2); the vectors
            // are not normalised.
            l1 = (a11 + a22 - d) *0.5;
            l2 = (a11 + a22 + d) * 0.5;

            v1x = a11 - a22 - d;
            v1y = (double)(2 * a21);
            v2x = a11 - a22 + d;
            v2y = (double)(2 * a21);
            
            return d;
        }
    }
}
