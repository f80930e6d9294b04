/*
 * Holds a 2D eigen-decomposition, two values with local and global vectors, flagged undefined
 * until filled.
 */
using CGeometrica;

namespace SyneRia
{
    public class EigenSystem2D
    {
        public CVector2[] VectorLocal = new CVector2[2];
        public CVector[] VectorGlobal = new CVector[2];
        public double[] Values = new double[2];
        public bool IsUndefined = true;

        public EigenSystem2D() { }
    }
}
