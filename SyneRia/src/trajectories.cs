using System.Windows.Forms;

using CGeometrica;

namespace SyneRia
{
    // Punto de concentracion de las lineas de tension.
    public struct StressLine2DPoint
    {
        /// <summary>
        /// ps travels with its point, so the value stays paired with p along the line.
        /// </summary>
        public double ps;
        public CVector2 p;
    } // StressLine2DPoint

    /// <summary>
    /// Same layout as StressLine2DPoint, with a 3D point.
    /// </summary>
    public struct StressLine3DPoint 
    {
        public double ps;
        public CVector p;   
    } // StressLine3DPoint

} // namespace SyneRia
