using System;

namespace CGeometrica
{
    /// <summary>
    /// Vector de cuatro componentes (coordenadas homogéneas o color RGBA)
    /// </summary>
    public struct CVector4
    {
        public double x;
        public double y;
        public double z;
        public double w;

        /// <summary>
        /// Crea un vector definiendo sus 4 componentes
        /// </summary>
        public CVector4(double _x, double _y, double _z, double _w)
        {
            x = _x;
            y = _y;
            z = _z;
            w = _w;
        }

        public void Set(double _x, double _y, double _z, double _w)
        {
            x = _x;
            y = _y;
            z = _z;
            w = _w;
        }
    }
}
