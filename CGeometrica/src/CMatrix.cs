using System;

namespace CGeometrica
{
    /// <summary>
    /// Matriz 4x4 de transformación homogénea
    /// </summary>
    public class CMatrix
    {
        /// <summary>
        /// componentes de la matriz por columnas: el elemento (fila, columna) está en columna*4 + fila,
        /// así M[12], M[13], M[14] guardan la translación
        /// </summary>
        public double[] M = new double[16];

        /// <summary>
        /// Crea una matriz identidad
        /// </summary>
        public CMatrix()
        {
            Identity();
        }

        #region funciones básicas de asignación
        public void Identity()
        {
            for (int i = 0; i < 16; i++) M[i] = 0;
            M[0] = M[5] = M[10] = M[15] = 1d;
        }

        public CMatrix Clone()
        {
            CMatrix m = new CMatrix();
            m.PasteFrom(this);
            return m;
        }

        public void PasteFrom(CMatrix _m)
        {
            Array.Copy(_m.M, M, 16);
        }

        /// <summary>
        /// suma de la diagonal, incluido M[15]
        /// </summary>
        public double Trace
        {
            get
            {
                return M[0] + M[5] + M[10] + M[15];
            }
        }

        /// <summary>
        /// asigna la diagonal sin tocar los demás elementos
        /// </summary>
        public void SetDiagonal(double _d0, double _d1, double _d2, double _d3)
        {
            M[0] = _d0;
            M[5] = _d1;
            M[10] = _d2;
            M[15] = _d3;
        }

        /// <summary>
        /// convierte la matriz en una escala pura
        /// </summary>
        public void MakeScale(double _sx, double _sy, double _sz)
        {
            Identity();
            M[0] = _sx;
            M[5] = _sy;
            M[10] = _sz;
        }

        public void MakeScale(CVector _s)
        {
            MakeScale(_s.x, _s.y, _s.z);
        }

        /// <summary>
        /// matriz de selección: lleva el rectángulo de _w x _h pixels centrado en (_x, _y) de una
        /// vista de _vw x _vh pixels a todo el rango de recorte -1..1
        /// </summary>
        public void MakePickMatrix(double _x, double _y, double _w, double _h, double _vw, double _vh)
        {
            Identity();
            M[0] = _vw / _w;
            M[5] = _vh / _h;
            M[12] = (_vw - 2d * _x) / _w;
            M[13] = (_vh - 2d * _y) / _h;
        }
        #endregion

        #region translación y ejes
        public CVector Translation
        {
            get
            {
                return new CVector(M[12], M[13], M[14]);
            }
        }

        public void SetTranslation(CVector _t)
        {
            SetTranslation(_t.x, _t.y, _t.z);
        }

        public void SetTranslation(double _x, double _y, double _z)
        {
            M[12] = _x;
            M[13] = _y;
            M[14] = _z;
        }

        /// <summary>
        /// primera columna: imagen del eje X
        /// </summary>
        public CVector VX
        {
            get
            {
                return new CVector(M[0], M[1], M[2]);
            }
        }

        /// <summary>
        /// segunda columna: imagen del eje Y
        /// </summary>
        public CVector VY
        {
            get
            {
                return new CVector(M[4], M[5], M[6]);
            }
        }

        /// <summary>
        /// tercera columna: imagen del eje Z
        /// </summary>
        public CVector VZ
        {
            get
            {
                return new CVector(M[8], M[9], M[10]);
            }
        }

        /// <summary>
        /// define la matriz a partir de los tres ejes (columnas) y el origen (translación)
        /// </summary>
        public void FromBaseVectors(CVector _vx, CVector _vy, CVector _vz, CVector _origin)
        {
            M[0] = _vx.x; M[1] = _vx.y; M[2] = _vx.z; M[3] = 0;
            M[4] = _vy.x; M[5] = _vy.y; M[6] = _vy.z; M[7] = 0;
            M[8] = _vz.x; M[9] = _vz.y; M[10] = _vz.z; M[11] = 0;
            M[12] = _origin.x; M[13] = _origin.y; M[14] = _origin.z; M[15] = 1d;
        }

        /// <summary>
        /// copia la parte 3x3 de rotación de otra matriz; la translación se conserva
        /// </summary>
        public void SetRotationFromMatrix(CMatrix _m)
        {
            M[0] = _m.M[0]; M[1] = _m.M[1]; M[2] = _m.M[2];
            M[4] = _m.M[4]; M[5] = _m.M[5]; M[6] = _m.M[6];
            M[8] = _m.M[8]; M[9] = _m.M[9]; M[10] = _m.M[10];
        }

        /// <summary>
        /// escala las columnas X, Y y Z por las componentes del vector
        /// </summary>
        public void ScaleColumnsXYZ(CVector _s)
        {
            M[0] *= _s.x; M[1] *= _s.x; M[2] *= _s.x;
            M[4] *= _s.y; M[5] *= _s.y; M[6] *= _s.y;
            M[8] *= _s.z; M[9] *= _s.z; M[10] *= _s.z;
        }
        #endregion

        #region transformación de puntos y vectores
        /// <summary>
        /// transforma un punto: rotación, escala y translación
        /// </summary>
        public CVector TransformPoint(CVector _p)
        {
            return TransformPoint(_p.x, _p.y, _p.z);
        }

        public CVector TransformPoint(double _x, double _y, double _z)
        {
            return new CVector(
                M[0] * _x + M[4] * _y + M[8] * _z + M[12],
                M[1] * _x + M[5] * _y + M[9] * _z + M[13],
                M[2] * _x + M[6] * _y + M[10] * _z + M[14]);
        }

        /// <summary>
        /// transforma un vector: sólo la parte 3x3, sin translación
        /// </summary>
        public CVector TransformVector(CVector _v)
        {
            return new CVector(
                M[0] * _v.x + M[4] * _v.y + M[8] * _v.z,
                M[1] * _v.x + M[5] * _v.y + M[9] * _v.z,
                M[2] * _v.x + M[6] * _v.y + M[10] * _v.z);
        }
        #endregion

        #region productos
        /// <summary>
        /// _r = _a * _b; aplicar _r a un punto aplica primero _b y después _a. _r puede ser _a o _b.
        /// </summary>
        public static void Multiply4x4(CMatrix _a, CMatrix _b, CMatrix _r)
        {
            double[] a = _a.M, b = _b.M;
            double[] r = new double[16];
            for (int c = 0; c < 4; c++)
            {
                for (int l = 0; l < 4; l++)
                {
                    r[c * 4 + l] = a[l] * b[c * 4] + a[4 + l] * b[c * 4 + 1] + a[8 + l] * b[c * 4 + 2] + a[12 + l] * b[c * 4 + 3];
                }
            }
            Array.Copy(r, _r.M, 16);
        }

        /// <summary>
        /// asigna el producto _a * _b
        /// </summary>
        public void Product(CMatrix _a, CMatrix _b)
        {
            Multiply4x4(_a, _b, this);
        }

        public static CMatrix operator *(CMatrix _a, CMatrix _b)
        {
            CMatrix r = new CMatrix();
            Multiply4x4(_a, _b, r);
            return r;
        }

        public static CMatrix ScaleTransform(double _s)
        {
            return ScaleTransform(_s, _s, _s);
        }

        public static CMatrix ScaleTransform(double _sx, double _sy, double _sz)
        {
            CMatrix m = new CMatrix();
            m.MakeScale(_sx, _sy, _sz);
            return m;
        }

        public static CMatrix TranslateTransform(double _x, double _y, double _z)
        {
            CMatrix m = new CMatrix();
            m.SetTranslation(_x, _y, _z);
            return m;
        }

        /// <summary>
        /// escala y después traslada: p' = p*_s + t
        /// </summary>
        public static CMatrix ScaleTranslateTransform(double _s, double _x, double _y, double _z)
        {
            return ScaleTranslateTransform(_s, _s, _s, _x, _y, _z);
        }

        public static CMatrix ScaleTranslateTransform(double _sx, double _sy, double _sz, double _x, double _y, double _z)
        {
            CMatrix m = new CMatrix();
            m.MakeScale(_sx, _sy, _sz);
            m.SetTranslation(_x, _y, _z);
            return m;
        }
        #endregion

        #region inversa
        public CMatrix Inverse()
        {
            CMatrix r = new CMatrix();
            InverseTo(r);
            return r;
        }

        /// <summary>
        /// escribe la inversa en _r por cofactores; una matriz singular da la identidad
        /// </summary>
        public void InverseTo(CMatrix _r)
        {
            double[] m = M;
            double[] inv = new double[16];

            inv[0] = m[5] * m[10] * m[15] - m[5] * m[11] * m[14] - m[9] * m[6] * m[15] + m[9] * m[7] * m[14] + m[13] * m[6] * m[11] - m[13] * m[7] * m[10];
            inv[4] = -m[4] * m[10] * m[15] + m[4] * m[11] * m[14] + m[8] * m[6] * m[15] - m[8] * m[7] * m[14] - m[12] * m[6] * m[11] + m[12] * m[7] * m[10];
            inv[8] = m[4] * m[9] * m[15] - m[4] * m[11] * m[13] - m[8] * m[5] * m[15] + m[8] * m[7] * m[13] + m[12] * m[5] * m[11] - m[12] * m[7] * m[9];
            inv[12] = -m[4] * m[9] * m[14] + m[4] * m[10] * m[13] + m[8] * m[5] * m[14] - m[8] * m[6] * m[13] - m[12] * m[5] * m[10] + m[12] * m[6] * m[9];
            inv[1] = -m[1] * m[10] * m[15] + m[1] * m[11] * m[14] + m[9] * m[2] * m[15] - m[9] * m[3] * m[14] - m[13] * m[2] * m[11] + m[13] * m[3] * m[10];
            inv[5] = m[0] * m[10] * m[15] - m[0] * m[11] * m[14] - m[8] * m[2] * m[15] + m[8] * m[3] * m[14] + m[12] * m[2] * m[11] - m[12] * m[3] * m[10];
            inv[9] = -m[0] * m[9] * m[15] + m[0] * m[11] * m[13] + m[8] * m[1] * m[15] - m[8] * m[3] * m[13] - m[12] * m[1] * m[11] + m[12] * m[3] * m[9];
            inv[13] = m[0] * m[9] * m[14] - m[0] * m[10] * m[13] - m[8] * m[1] * m[14] + m[8] * m[2] * m[13] + m[12] * m[1] * m[10] - m[12] * m[2] * m[9];
            inv[2] = m[1] * m[6] * m[15] - m[1] * m[7] * m[14] - m[5] * m[2] * m[15] + m[5] * m[3] * m[14] + m[13] * m[2] * m[7] - m[13] * m[3] * m[6];
            inv[6] = -m[0] * m[6] * m[15] + m[0] * m[7] * m[14] + m[4] * m[2] * m[15] - m[4] * m[3] * m[14] - m[12] * m[2] * m[7] + m[12] * m[3] * m[6];
            inv[10] = m[0] * m[5] * m[15] - m[0] * m[7] * m[13] - m[4] * m[1] * m[15] + m[4] * m[3] * m[13] + m[12] * m[1] * m[7] - m[12] * m[3] * m[5];
            inv[14] = -m[0] * m[5] * m[14] + m[0] * m[6] * m[13] + m[4] * m[1] * m[14] - m[4] * m[2] * m[13] - m[12] * m[1] * m[6] + m[12] * m[2] * m[5];
            inv[3] = -m[1] * m[6] * m[11] + m[1] * m[7] * m[10] + m[5] * m[2] * m[11] - m[5] * m[3] * m[10] - m[9] * m[2] * m[7] + m[9] * m[3] * m[6];
            inv[7] = m[0] * m[6] * m[11] - m[0] * m[7] * m[10] - m[4] * m[2] * m[11] + m[4] * m[3] * m[10] + m[8] * m[2] * m[7] - m[8] * m[3] * m[6];
            inv[11] = -m[0] * m[5] * m[11] + m[0] * m[7] * m[9] + m[4] * m[1] * m[11] - m[4] * m[3] * m[9] - m[8] * m[1] * m[7] + m[8] * m[3] * m[5];
            inv[15] = m[0] * m[5] * m[10] - m[0] * m[6] * m[9] - m[4] * m[1] * m[10] + m[4] * m[2] * m[9] + m[8] * m[1] * m[6] - m[8] * m[2] * m[5];

            double det = m[0] * inv[0] + m[1] * inv[4] + m[2] * inv[8] + m[3] * inv[12];
            if (det == 0)
            {
                // A singular matrix (for example a zero scale) has no inverse.
                _r.Identity();
                return;
            }
            det = 1d / det;
            for (int i = 0; i < 16; i++) _r.M[i] = inv[i] * det;
        }
        #endregion
    }
}
