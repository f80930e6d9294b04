using CGeometrica;

namespace SyneRia
{
    /// \brief El segmento de contorno.
    public struct ContourSegment
    {
        /// <summary>
        /// Segment endpoints in 2D coordinates.
        /// </summary>
        public CVector2 p0;
        public CVector2 p1;
    } // segmento de contorno
} // namespace SyneRia
