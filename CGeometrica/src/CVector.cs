using CSerializer;
using System;
using System.IO;

namespace CGeometrica
{
    /// <summary>
    /// Vector de tres componentes (punto o dirección en el espacio)
    /// </summary>
    public struct CVector : IVectorField<CVector>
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
        /// componente Z
        /// </summary>
        public double z;

        /// <summary>
        /// constructor estático para asignar la función serializadora a este tipo
        /// </summary>
        static CVector()
        {
            // Registers the binary codec for this type once, when the type is first used; 14 is
            // the type code stored in the files, the first one free after the built-in types.
            new CRasterFileChunkType(typeof(CVector), (byte)(14), delegate(BinaryWriter b, object o)
            {
                CVector v = (CVector)o;
                b.Write(v.x); b.Write(v.y); b.Write(v.z);
            }, delegate(BinaryReader r)
            {
                // The three reads fill x, y, z in the order they were written.
                return (object)new CVector(r.ReadDouble(), r.ReadDouble(), r.ReadDouble());
            });
        }

        /// <summary>
        /// Crea un vector definiendo sus 3 componentes
        /// </summary>
        public CVector(double _x, double _y, double _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        #region vectores constantes
        public static CVector Origin { get { return new CVector(0, 0, 0); } }
        public static CVector Xaxis { get { return new CVector(1, 0, 0); } }
        public static CVector Yaxis { get { return new CVector(0, 1, 0); } }
        public static CVector Zaxis { get { return new CVector(0, 0, 1); } }
        #endregion

        #region Propiedades
        /// <summary>
        /// recupera y asigna un componente del vector acorde con el índice x=>0, y=>1, z=>2
        /// </summary>
        public double this[int i]
        {
            get
            {
                switch (i)
                {
                    case 0:
                        return x;
                    case 1:
                        return y;
                    default:
                        return z;
                }
            }
            set
            {
                if (i == 0)
                {
                    x = value;
                }
                else if (i == 1)
                {
                    y = value;
                }
                else
                {
                    z = value;
                }
            }
        }

        public double Length
        {
            get
            {
                return Math.Sqrt(x * x + y * y + z * z);
            }
        }

        public double LengthSquared
        {
            get
            {
                return x * x + y * y + z * z;
            }
        }

        /// <summary>
        /// copia normalizada del vector; el vector actual no cambia
        /// </summary>
        public CVector Normalized
        {
            get
            {
                CVector v = this;
                v.Normalize();
                return v;
            }
        }

        /// <summary>
        /// componentes X e Y
        /// </summary>
        public CVector2 XY
        {
            get
            {
                return new CVector2(x, y);
            }
        }
        #endregion

        #region funciones básicas de asignación
        public void Zero()
        {
            x = y = z = 0;
        }

        public void Set(double _x, double _y, double _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        /// <summary>
        /// asigna el vector unitario del eje X
        /// </summary>
        public void eX()
        {
            x = 1;
            y = z = 0;
        }

        public void Set(CVector v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public void Add(CVector v)
        {
            x += v.x;
            y += v.y;
            z += v.z;
        }

        public void Add(double _x, double _y, double _z)
        {
            x += _x;
            y += _y;
            z += _z;
        }

        public void Add(CVector v, double scale)
        {
            x += v.x * scale;
            y += v.y * scale;
            z += v.z * scale;
        }

        public void Sum(CVector v1, CVector v2)
        {
            x = v1.x + v2.x;
            y = v1.y + v2.y;
            z = v1.z + v2.z;
        }

        /// <summary>
        /// asigna la combinación v1*s1 + v2*s2
        /// </summary>
        public void Sum(CVector v1, double s1, CVector v2, double s2)
        {
            x = v1.x * s1 + v2.x * s2;
            y = v1.y * s1 + v2.y * s2;
            z = v1.z * s1 + v2.z * s2;
        }

        public void Difference(CVector v1, CVector v2)
        {
            x = v1.x - v2.x;
            y = v1.y - v2.y;
            z = v1.z - v2.z;
        }

        /// <summary>
        /// asigna el punto medio entre v1 y v2
        /// </summary>
        public void Mid(CVector v1, CVector v2)
        {
            x = (v1.x + v2.x) * 0.5;
            y = (v1.y + v2.y) * 0.5;
            z = (v1.z + v2.z) * 0.5;
        }

        /// <summary>
        /// asigna el producto vectorial v1 x v2
        /// </summary>
        public void Cross(CVector v1, CVector v2)
        {
            x = v1.y * v2.z - v1.z * v2.y;
            y = v1.z * v2.x - v1.x * v2.z;
            z = v1.x * v2.y - v1.y * v2.x;
        }

        /// <summary>
        /// conserva el mínimo de cada componente
        /// </summary>
        public void FindMin(CVector v)
        {
            if (v.x < x) x = v.x;
            if (v.y < y) y = v.y;
            if (v.z < z) z = v.z;
        }

        /// <summary>
        /// conserva el máximo de cada componente
        /// </summary>
        public void FindMax(CVector v)
        {
            if (v.x > x) x = v.x;
            if (v.y > y) y = v.y;
            if (v.z > z) z = v.z;
        }
        #endregion

        #region operadores
        /// <summary>
        /// Escala los componentes del vector
        /// </summary>
        public void Scale(double scalefactor) { x *= scalefactor; y *= scalefactor; z *= scalefactor; }

        /// <summary>
        /// cambia el signo de los componentes del vector
        /// </summary>
        public void Reverse() { x = -x; y = -y; z = -z; }
        public void ReverseOf(CVector v) { x = -v.x; y = -v.y; z = -v.z; }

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
            z *= f;
            return l;
        }

        /// <summary>
        /// escala el vector al módulo _length y retorna su módulo anterior
        /// </summary>
        public double Normalize(double _length)
        {
            double l = this.Length;
            // A zero vector has no direction and is left unchanged.
            if (l == 0) return 0;
            double f = _length / l;
            x *= f;
            y *= f;
            z *= f;
            return l;
        }

        /// <summary>
        /// producto escalar
        /// </summary>
        public double Dot(CVector v)
        {
            return x * v.x + y * v.y + z * v.z;
        }

        /// <summary>
        /// asigna la interpolación trilineal de los 8 vértices de una celda, dados con x variando más
        /// rápido, después y, después z; fx, fy, fz son las coordenadas 0..1 dentro de la celda
        /// </summary>
        public void TrilinearInterpolation(CVector v000, CVector v100, CVector v010, CVector v110,
            CVector v001, CVector v101, CVector v011, CVector v111, double fx, double fy, double fz)
        {
            double gx = 1 - fx, gy = 1 - fy, gz = 1 - fz;
            double w000 = gx * gy * gz, w100 = fx * gy * gz, w010 = gx * fy * gz, w110 = fx * fy * gz;
            double w001 = gx * gy * fz, w101 = fx * gy * fz, w011 = gx * fy * fz, w111 = fx * fy * fz;
            x = v000.x * w000 + v100.x * w100 + v010.x * w010 + v110.x * w110 + v001.x * w001 + v101.x * w101 + v011.x * w011 + v111.x * w111;
            y = v000.y * w000 + v100.y * w100 + v010.y * w010 + v110.y * w110 + v001.y * w001 + v101.y * w101 + v011.y * w011 + v111.y * w111;
            z = v000.z * w000 + v100.z * w100 + v010.z * w010 + v110.z * w110 + v001.z * w001 + v101.z * w101 + v011.z * w011 + v111.z * w111;
        }

        public double DistanceTo(CVector v)
        {
            return (this - v).Length;
        }

        public double DistanceToSqr(CVector v)
        {
            return (this - v).LengthSquared;
        }

        public static CVector CrossProduct(CVector v1, CVector v2)
        {
            CVector r = new CVector();
            r.Cross(v1, v2);
            return r;
        }

        /// <summary>
        /// área del triángulo p0,p1,p2: la mitad del módulo del producto vectorial de dos lados
        /// </summary>
        public static double TriangleArea(CVector p0, CVector p1, CVector p2)
        {
            return 0.5 * CrossProduct(p1 - p0, p2 - p0).Length;
        }

        public static CVector MidPoint(CVector p0, CVector p1)
        {
            return new CVector((p0.x + p1.x) * 0.5, (p0.y + p1.y) * 0.5, (p0.z + p1.z) * 0.5);
        }

        public static CVector Centroid(CVector p0, CVector p1, CVector p2)
        {
            return new CVector((p0.x + p1.x + p2.x) / 3d, (p0.y + p1.y + p2.y) / 3d, (p0.z + p1.z + p2.z) / 3d);
        }

        public static CVector operator +(CVector v1, CVector v2)
        {
            return new CVector(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);
        }

        public static CVector operator -(CVector v1, CVector v2)
        {
            return new CVector(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z);
        }

        /// <summary>
        /// producto escalar
        /// </summary>
        public static double operator *(CVector v1, CVector v2)
        {
            return v1.x * v2.x + v1.y * v2.y + v1.z * v2.z;
        }

        public static CVector operator *(CVector v, double m)
        {
            return new CVector(v.x * m, v.y * m, v.z * m);
        }

        public static CVector operator *(double m, CVector v)
        {
            return new CVector(v.x * m, v.y * m, v.z * m);
        }
        #endregion

        public override string ToString()
        {
            return "[" + this.x.ToString() + "," + this.y.ToString() + "," + this.z.ToString() + "]";
        }
    }
}
