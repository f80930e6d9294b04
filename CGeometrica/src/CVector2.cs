using System;

namespace CGeometrica
{
    /// <summary>
    /// Vector de dos componentes (punto o dirección en el plano)
    /// </summary>
    public struct CVector2
    {
        /// <summary>
        /// componente X
        /// </summary>
        public double x;
        /// <summary>
        /// componente Y
        /// </summary>
        public double y;

        /// <summary>
        /// Crea un vector definiendo sus 2 componentes
        /// </summary>
        public CVector2(double _x, double _y)
        {
            x = _x;
            y = _y;
        }

        #region vectores constantes
        public static CVector2 Origin { get { return new CVector2(0, 0); } }
        public static CVector2 Xaxis { get { return new CVector2(1, 0); } }
        public static CVector2 Yaxis { get { return new CVector2(0, 1); } }
        #endregion

        #region Propiedades
        /// <summary>
        /// recupera y asigna un componente del vector acorde con el índice x=>0, y=>1
        /// </summary>
        public double this[int i]
        {
            get
            {
                return i == 0 ? x : y;
            }
            set
            {
                if (i == 0) x = value;
                else y = value;
            }
        }

        public double Length
        {
            get
            {
                return Math.Sqrt(x * x + y * y);
            }
        }

        public double LengthSquared
        {
            get
            {
                return x * x + y * y;
            }
        }
        #endregion

        #region funciones básicas de asignación
        public void Zero()
        {
            x = y = 0;
        }

        public void Set(double _x, double _y)
        {
            x = _x;
            y = _y;
        }

        /// <summary>
        /// asigna el vector perpendicular a v girado 90 grados en sentido antihorario
        /// </summary>
        public void NormalTo(CVector2 v)
        {
            double vx = v.x;
            x = -v.y;
            y = vx;
        }

        public void Add(CVector2 v)
        {
            x += v.x;
            y += v.y;
        }

        public void Add(CVector2 v, double scale)
        {
            x += v.x * scale;
            y += v.y * scale;
        }

        public void Subtract(CVector2 v)
        {
            x -= v.x;
            y -= v.y;
        }
        #endregion

        #region operadores
        /// <summary>
        /// cambia el signo de los componentes del vector
        /// </summary>
        public void Reverse() { x = -x; y = -y; }

        /// <summary>
        /// normaliza el vector y retorna su módulo anterior
        /// </summary>
        public double Normalize()
        {
            double l = this.Length;
            // A zero vector has no direction and is left unchanged.
            if (l == 0) return 0;
            double f = 1d / l;
            x *= f;
            y *= f;
            return l;
        }

        public double DistanceTo(CVector2 v)
        {
            return (this - v).Length;
        }

        public static CVector2 MidPoint(CVector2 p0, CVector2 p1)
        {
            return new CVector2((p0.x + p1.x) * 0.5, (p0.y + p1.y) * 0.5);
        }

        /// <summary>
        /// convierte a un punto del espacio con z = 0
        /// </summary>
        public static explicit operator CVector(CVector2 v)
        {
            return new CVector(v.x, v.y, 0);
        }

        public static CVector2 operator -(CVector2 v1, CVector2 v2)
        {
            return new CVector2(v1.x - v2.x, v1.y - v2.y);
        }

        /// <summary>
        /// producto escalar
        /// </summary>
        public static double operator *(CVector2 v1, CVector2 v2)
        {
            return v1.x * v2.x + v1.y * v2.y;
        }
        #endregion
    }
}
