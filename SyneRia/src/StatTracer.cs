using System.Windows.Forms;

using CGeometrica;

namespace SyneRia
{
    /// \brief Las cuatro radiales de cada faceta de cuadrilateros (conos radiales) que recorren las caras de los elementos
    public struct StatTracerPoint
    {
        public CVector p;  // punto
        /// <summary>
        /// Only zero versus nonzero matters; any nonzero byte selects the even quad.
        /// </summary>
        public byte dir;   // dir == 0 es para recorrer el odd quad, mientras que dir != 0 es para recorrer el even quad.

        /// <summary>
        /// Struct copies share the quad reference, not a copy of it.
        /// </summary>
        public StatShellQuad q;
    }

    public struct S_segment
    {
        /// <summary>
        /// Each point carries its own vector n.
        /// </summary>
        public CVector p0, n0, p1, n1;
    }
} // namespace SyneRia
