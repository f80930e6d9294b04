/*
 * Stores a quaternion as a scalar part q0 and a vector part q1..q3 in a mutable struct. Most
 * arithmetic writes its result into the struct it is called on, so calling a method on a copy (for
 * example one returned by another object's property) changes only that copy. It converts to and
 * from axis-angle form, XYZ angles and 4x4 rotation matrices, and it rotates vectors. Matrix
 * building divides by the squared length, and matrix reading normalizes at the end, so both
 * tolerate non-unit input. The static constructor registers a binary writer and reader that store
 * the four components as doubles in the order q0..q3.
 */
using CSerializer;
using System;
using System.IO;

namespace CGeometrica
{
    /// <summary>
    /// Cuaternion
    /// </summary>
    public struct CQuaternion
    {
        /// <summary>
        /// define la parte escalar de la cuaternión v=q0+(q1,q2,q3)
        /// </summary>
        [CFileSerializableAttr]
        public double q0;
        /// <summary>
        /// define la parte vectorial de la cuaternión v=(q1,q2,q3); q=q0+(q1,q2,q3)
        /// </summary>
        [CFileSerializableAttr]
        public double q1;
        /// <summary>
        /// define la parte vectorial de la cuaternión v=(q1,q2,q3); q=q0+(q1,q2,q3)
        /// </summary>
        [CFileSerializableAttr]
        public double q2;
        /// <summary>
        /// define la parte vectorial de la cuaternión v=(q1,q2,q3); q=q0+(q1,q2,q3)
        /// </summary>
        [CFileSerializableAttr]
        public double q3;

        static private CRasterFileChunkType.DWrite sWriter;
        static private CRasterFileChunkType.DRead sReader;

        /// <summary>
        /// constructor estático para asignar la función serializadora a este tipo
        /// </summary>
        static CQuaternion()
        {
            // Registers this type with CRasterFileChunkType, together with a writer that stores
            // q0, q1, q2, q3 as four consecutive doubles and a reader that reads them back in the
            // same order. The two delegates must keep that order in step, or stored values load
            // into the wrong components.
            new CRasterFileChunkType(typeof(CQuaternion), (byte)(16), delegate(BinaryWriter b, object o)
            {
                // The object passed in must be a boxed CQuaternion; any other type makes this
                // unboxing cast throw InvalidCastException.
                CQuaternion q = (CQuaternion) o;
                b.Write(q.q0); b.Write(q.q1); b.Write(q.q2); b.Write(q.q3);
            }, delegate(BinaryReader r)
            {
                // C# evaluates constructor arguments left to right, so the four ReadDouble calls
                // fill q0, q1, q2, q3 in stream order.
                return (object)new CQuaternion(r.ReadDouble(), r.ReadDouble(), r.ReadDouble(), r.ReadDouble());
            });
        }

        /// <summary>
        /// Crea una cuaternión definiendo sus 4 componentes
        /// </summary>
        /// <param name="_q0"></param>
        /// <param name="_q1"></param>
        /// <param name="_q2"></param>
        /// <param name="_q3"></param>
        public CQuaternion(double _q0, double _q1, double _q2, double _q3)
        {
            q0 = _q0;
            q1 = _q1;
            q2 = _q2;
            q3 = _q3;
        }

        /// <summary>
        /// Define la cuaternión a partir de su parte escalar y vectorial
        /// </summary>
        /// <param name="_q0"></param>
        /// <param name="_r"></param>
        public CQuaternion(double _q0, CVector _r)
        {
            q0 = _q0;
            q1 = _r.x;
            q2 = _r.y;
            q3 = _r.z;
        }
        #region Propiedades

        /// <summary>
        /// Vector part returned as a new CVector built from q1..q3, so changing the returned vector
        /// does not touch this quaternion; write it back through the setter, which leaves q0 as it
        /// is.
        /// </summary>
        public CVector r
        {
            get
            {
                return new CVector(q1, q2, q3);
            }
            set
            {
                q1 = value.x;
                q2 = value.y;
                q3 = value.z;
            }
        }

        /// <summary>
        /// recupera y asigna un componente de la cuaternión acorde con el índice q0=>0, q1=>1, q2=>2, q3=>3
        /// </summary>
        /// <param name="i">0..3</param>
        /// <returns></returns>
        public double this[int i]
        {
            get
            {
                // Indices 0, 1 and 2 select q0, q1 and q2; every other value, including negatives
                // and numbers above 3, falls to q3 without an exception.
                switch (i)
                {
                    case 0:
                        return q0;

                    case 1:
                        return q1;

                    case 2:
                        return q2;

                    default:
                        return q3;
                }
            }
            set
            {
                // Same mapping as the getter: any index other than 0, 1 or 2 writes q3.
                if (i == 0)
                {
                    q0 = value;
                }
                else if (i == 1)
                {
                    q1 = value;
                }
                else if (i == 2)
                {
                    q2 = value;
                }
                else
                {
                    q3 = value;
                }
            }
        }

        public double Length
        {
            get
            {
                return Math.Sqrt(this.q0 * this.q0 + this.q1 * this.q1 + this.q2 * this.q2 + this.q3 * this.q3);
            }
            set
            {
                // The setter multiplies every component by value/length, so the direction is kept.
                // For example, (0,3,4,0) has length 5, and setting 10 gives a factor of 2 and the
                // result (0,6,8,0). A zero quaternion has no direction and is left as it is; a
                // negative value also flips every sign.
                double ln = Math.Sqrt(this.q0 * this.q0 + this.q1 * this.q1 + this.q2 * this.q2 + this.q3 * this.q3);
                if (ln == 0) return;
                ln = value / ln;
                q0 *= ln;
                q1 *= ln;
                q2 *= ln;
                q3 *= ln;
            }
        }

        /// <summary>
        /// Squared norm without the square root; GetMatrix and Reciprocal divide by it.
        /// </summary>
        public double LengthSquared
        {
            get
            {
                return this.q0 * this.q0 + this.q1 * this.q1 + this.q2 * this.q2 + this.q3 * this.q3;
            }
        }
        #endregion

        #region funciones básicas de asignación

        public void Zero()
        {
            q0 = q1 = q2 = q3 = 0;
        }

        public void Set(double _q0, double _q1, double _q2, double _q3)
        {
            q0 = _q0;
            q1 = _q1;
            q2 = _q2;
            q3 = _q3;
        }

        /// <summary>
        /// Overwrites this quaternion with v multiplied by scale.
        /// </summary>
        public void Set(CQuaternion v, double scale)
        {
            this.q0 = v.q0 * scale; this.q1 = v.q1 * scale; this.q2 = v.q2 * scale; this.q3 = v.q3 * scale;
        }

        public void Set(CQuaternion v)
        {
            q0 = v.q0;
            q1 = v.q1;
            q2 = v.q2;
            q3 = v.q3;
        }
        public void Add(CQuaternion v)
        {
            q0 += v.q0;
            q1 += v.q1;
            q2 += v.q2;
            q3 += v.q3;
        }

        public void Add(double _q0, double _q1, double _q2, double _q3)
        {
            q0 += _q0;
            q1 += _q1;
            q2 += _q2;
            q3 += _q3;
        }

        /// <summary>
        /// Adds v times scale to each component of this quaternion.
        /// </summary>
        public void Add(CQuaternion v, double scale)
        {
            q0 += v.q0 * scale;
            q1 += v.q1 * scale;
            q2 += v.q2 * scale;
            q3 += v.q3 * scale;
        }

        public void Sum(CQuaternion v1, CQuaternion v2)
        {
            q0 = v1.q0 + v2.q0;
            q1 = v1.q1 + v2.q1;
            q2 = v1.q2 + v2.q2;
            q3 = v1.q3 + v2.q3;
        }

        /// <summary>
        /// Writes the weighted sum v1·m1 + v2·m2. The arguments arrive as struct copies, so this
        /// quaternion may also be passed as v1 or v2.
        /// </summary>
        public void Sum(CQuaternion v1, double m1, CQuaternion v2, double m2)
        {
            q0 = v1.q0 * m1 + v2.q0 * m2;
            q1 = v1.q1 * m1 + v2.q1 * m2;
            q2 = v1.q2 * m1 + v2.q2 * m2;
            q3 = v1.q3 * m1 + v2.q3 * m2;
        }

        public void Sum(CQuaternion v1, CQuaternion v2, double m2)
        {
            q0 = v1.q0 + v2.q0 * m2;
            q1 = v1.q1 + v2.q1 * m2;
            q2 = v1.q2 + v2.q2 * m2;
            q3 = v1.q3 + v2.q3 * m2;
        }

        /// <summary>
        /// Writes v1 − v2 and ignores the current value, unlike Subtract, which subtracts from it.
        /// </summary>
        public void Difference(CQuaternion v1, CQuaternion v2)
        {
            q0 = v1.q0 - v2.q0;
            q1 = v1.q1 - v2.q1;
            q2 = v1.q2 - v2.q2;
            q3 = v1.q3 - v2.q3;
        }
        public void Subtract(CQuaternion v)
        {
            q0 -= v.q0;
            q1 -= v.q1;
            q2 -= v.q2;
            q3 -= v.q3;
        }


        /// <summary>
        /// Conjugate
        /// </summary>
        public CQuaternion Conjugate
        {
            get
            {
                // Negates only the vector part. For a unit quaternion this is the inverse
                // rotation, and in general q times Conjugate equals (LengthSquared,0,0,0).
                return new CQuaternion(this.q0, -this.q1, -this.q2, -this.q3);
            }
        }
        #endregion

        #region métodos de adquisición y asignación de componentes rotacionales

        public void FromRotationAxis(CVector _axis, double _angle) //Euler axis and angle
        {
            // Builds the unit quaternion (cos(a/2), axis·sin(a/2)) from a normalized axis. For
            // example, axis (0,0,5) with angle π/2 gives q0 = q3 ≈ 0.7071 and q1 = q2 = 0.
            this.q0 = Math.Cos(_angle * 0.5);
            double s = Math.Sin(_angle * 0.5);
            _axis.Normalize();
            this.q1 = _axis.x * s;
            this.q2 = _axis.y * s;
            this.q3 = _axis.z * s;
        }

        public void RotationX(double _angle)
        {
            // Special case of FromRotationAxis for the unit X axis, so no normalization is needed;
            // RotationY and RotationZ follow the same pattern on q2 and q3.
            this.q0 = Math.Cos(_angle * 0.5);
            this.q1 = Math.Sin(_angle * 0.5);
            this.q2 = 0;
            this.q3 = 0;
        }

        public void RotationY(double _angle)
        {
            this.q0 = Math.Cos(_angle * 0.5);
            this.q1 = 0;
            this.q2 = Math.Sin(_angle * 0.5);
            this.q3 = 0;
        }

        public void RotationZ(double _angle)
        {
            this.q0 = Math.Cos(_angle * 0.5);
            this.q1 = 0;
            this.q2 = 0;
            this.q3 = Math.Sin(_angle * 0.5);
        }

        /// <summary>
        /// Vector eje de rotación de la cuaternión normalizado
        /// </summary>
        public CVector AxisN
        {
            get
            {
                // Divides the vector part by sin(angle/2), which is its length for a unit
                // quaternion, then normalizes anyway so that a non-unit quaternion also yields a
                // unit axis. At angle 0 the division is skipped.
                double a = AngleN;
                CVector r = this.r;
                if (a != 0)
                {
                    r.Scale(1 / Math.Sin(0.5 * a));
                }
                r.Normalize();
                return r;
            }
            set
            {
                // Keeps the current angle and replaces the axis. AngleN is read before
                // FromRotationAxis overwrites the fields, and the result is rebuilt at unit length
                // whatever the previous length was.
                FromRotationAxis(value, AngleN);
            }
        }

        /// <summary>
        /// modulo de rotación de la cuaternión
        /// </summary>
        public double AngleN
        {
            get
            {
                // The result lies in [0, 2π] because |r| is never negative. For example,
                // (0.7071,0,0,0.7071) gives 2·atan2(0.7071, 0.7071) = π/2, while (−1,0,0,0) gives
                // 2π, the same rotation as the identity.
                return 2d * Math.Atan2(r.Length, q0);
            }
            set
            {
                // Keeps the current axis and replaces the angle, rebuilding a unit quaternion.
                FromRotationAxis(AxisN, value);
            }
        }


        /// <summary>
        /// recupera la matriz ortogonal que define la rotación asociada a la cuaternión
        /// </summary>
        public CMatrix OrthoMatrix
        {
            get
            {
                // Each read allocates a new CMatrix, so the caller owns it; the setter ignores
                // null.
                CMatrix Result = new CMatrix();
                GetMatrix(Result);
                return Result;
            }
            set
            {
                if (value == null) return;
                FromOrthoMatrix(value);
            }
        }

        public CVector AnglesXYZ
        {
            get
            {
                // q is a struct copy, so normalizing it leaves this quaternion unchanged. A zero
                // quaternion stays zero and yields atan2(0,1), asin(0) and atan2(0,1), that is,
                // angles (0,0,0).
                CQuaternion q = this;
                q.Normalize();
                double rx = Math.Atan2(2d * (q.q0 * q.q1 + q.q2 * q.q3), 1 - 2 * (q.q1 * q.q1 + q.q2 * q.q2));
                // The Y angle comes from Math.Asin and so stays within [−π/2, π/2]; the X and Z
                // angles come from Atan2 and lie in [−π, π].
                double ry = Math.Asin(2d * (q.q0 * q.q2 - q.q3 * q.q1));
                double rz = Math.Atan2(2d * (q.q0 * q.q3 + q.q1 * q.q2), 1 - 2 * (q.q2 * q.q2 + q.q3 * q.q3));
                return new CVector(rx, ry, rz);
            }
            set
            {
                FromAnglesXYZ(value);
            }
        }

        public void FromAnglesXYZ(CVector _angles)
        {
            FromAnglesXYZ(_angles.x, _angles.y, _angles.z);
        }

        public void FromAnglesXYZ(double ax, double ay, double az)
        {
            // Combines the half-angle cosines and sines of the three axis rotations, the reverse
            // of AnglesXYZ for angles inside its ranges. For example, ax = ay = 0 and az = π/2
            // give cx = cy = 1, sx = sy = 0 and cz = sz ≈ 0.7071, so q = (0.7071,0,0,0.7071), the
            // same as RotationZ(π/2).
            double cz = Math.Cos(az * 0.5);
            double sz = Math.Sin(az * 0.5);
            double cy = Math.Cos(ay * 0.5);
            double sy = Math.Sin(ay * 0.5);
            double cx = Math.Cos(ax * 0.5);
            double sx = Math.Sin(ax * 0.5);

            q0 = (cx * cy * cz) + (sx * sy * sz);
            q1 = (sx * cy * cz) - (cx * sy * sz);
            q2 = (cx * sy * cz) + (sx * cy * sz);
            q3 = (cx * cy * sz) - (sx * sy * cz);
        }
        #endregion

        public void GetMatrix(CMatrix _m)
        {
            // Every product is divided by the squared length, so any nonzero multiple of a
            // quaternion gives the same rotation matrix; a zero quaternion gives the identity.
            double l = this.LengthSquared;
            if (l == 0)
            {
                _m.Identity();
                return;
            }
            l = 1d / l;

            double qx2 = this.q1 * this.q1 * l, qxy = this.q1 * this.q2 * l, qxz = this.q1 * this.q3 * l, qxw = this.q1 * this.q0 * l;
            double qy2 = this.q2 * this.q2 * l, qyz = this.q2 * this.q3 * l, qyw = this.q2 * this.q0 * l;
            double qz2 = this.q3 * this.q3 * l, qzw = this.q3 * this.q0 * l;

            // M[0..2], M[4..6] and M[8..10] receive the images of the X, Y and Z axes. For
            // example, RotationZ(π/2) has qz2 = qzw = 0.5, which gives M[0] = 0 and M[1] = 1 (X
            // maps to Y), M[4] = −1, M[5] = 0 and M[10] = 1.
            _m.M[0] = 1 - 2 * (qy2 + qz2);
            _m.M[4] = 2 * (qxy - qzw);
            _m.M[8] = 2 * (qxz + qyw);

            _m.M[1] = 2 * (qxy + qzw);
            _m.M[5] = 1-2 * (qx2 + qz2);
            _m.M[9] = 2 * (qyz - qxw);

            _m.M[2] = 2 * (qxz - qyw);
            _m.M[6] = 2 * (qyz + qxw);
            _m.M[10] = 1-2 * (qx2 + qy2);
            // Zeroes every remaining entry except M[15], which becomes 1, so no part of the
            // earlier content of _m survives.
            _m.M[3] = _m.M[7] = _m.M[11] = _m.M[12] = _m.M[13] = _m.M[14] = 0;
            _m.M[15] = 1d;
        }

        #region Adquisición y asignación a partir de una matriz ortogonal
        public void FromOrthoMatrix(CMatrix _m)
        {
            // Picks one of four formulas: a trace above the small threshold computes q0 from the
            // square root, and otherwise the comparison of the diagonal entries M[0], M[5] and
            // M[10] picks q1, q2 or q3. That component is s/4, and the other three are
            // off-diagonal sums or differences divided by s, so s is not divided near zero. It
            // reads the same entries that GetMatrix writes.
            double trace = _m.Trace;
            double s=0 ;

            // we protect the division by s by ensuring that s>=1
            if (trace > 0.0000001) // |w| > 1/2, may as well choose w > 1/2
            {
                s = Math.Sqrt(trace) * 2;
                q1 = (_m.M[6] - _m.M[9]) / s;  // 1/(4w)
                q2 = (_m.M[8] - _m.M[2]) / s;
                q3 = (_m.M[1] - _m.M[4]) / s;
                q0 = 0.25 * s;
            }
            else if (Math.Abs(_m.M[0]) > Math.Abs(_m.M[5]) && Math.Abs(_m.M[0]) > Math.Abs(_m.M[10]))
            {// |x| > 1/2 or |y| > 1/2 or |z| > 1/2
                s = Math.Sqrt(1 + _m.M[0] - _m.M[5] - _m.M[10]) * 2;
	            q1 = 0.25 * s;
	            q2 = (_m.M[4] + _m.M[1]) / s;
	            q3 = (_m.M[2] + _m.M[8]) / s;
	            q0 = (_m.M[6] - _m.M[9]) / s;
            }
            else if (Math.Abs(_m.M[5]) > Math.Abs(_m.M[10]))
            {
                s = Math.Sqrt(1 + _m.M[5] - _m.M[0] - _m.M[10]) * 2;
	            q1 = (_m.M[4] + _m.M[1]) / s;
	            // 0.25f is a float literal widened to double; 0.25 is exact in float, so it equals
	            // the 0.25 used in the other branches.
	            q2 = 0.25f * s;
	            q3 = (_m.M[9] + _m.M[6]) / s;
	            q0 = (_m.M[8] - _m.M[2]) / s;
            }
            else
            {
                s = Math.Sqrt( 1 + _m.M[10] - _m.M[0] - _m.M[5]) * 2;
	            q1 = (_m.M[2] + _m.M[8]) / s;
	            q2 = (_m.M[9] + _m.M[6]) / s;
	            q3 = 0.25f * s;
	            q0 = (_m.M[1] - _m.M[4]) / s;
            }

            // The final Normalize absorbs rounding and matrices that are not exactly orthonormal,
            // giving unit length unless every component came out zero.
            Normalize();
        }
        #endregion

        #region operadores
        /// <summary>
        /// Multiplicación de cuaterniones
        /// </summary>
        /// <param name="_c0"></param>
        /// <param name="_c1"></param>
        /// <returns></returns>
        public void Product(CQuaternion _c0, CQuaternion _c1)
        {
            // Hamilton product _c0·_c1, so the order of the operands matters. Both operands are
            // struct copies, so this quaternion may be one of them, as in q.Product(q, p). Used
            // with TransformVector, a·b rotates by b first and then by a.
            this.q0 = (_c0.q0 * _c1.q0 - _c0.q1 * _c1.q1 - _c0.q2 * _c1.q2 - _c0.q3 * _c1.q3);
            this.q1 = (_c0.q1 * _c1.q0 + _c0.q0 * _c1.q1 - _c0.q3 * _c1.q2 + _c0.q2 * _c1.q3);
            this.q2 = (_c0.q2 * _c1.q0 + _c0.q3 * _c1.q1 + _c0.q0 * _c1.q2 - _c0.q1 * _c1.q3);
            this.q3 = (_c0.q3 * _c1.q0 - _c0.q2 * _c1.q1 + _c0.q1 * _c1.q2 + _c0.q0 * _c1.q3);

        }
        /// <summary>
        /// Multiplicación de cuaterniones
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static CQuaternion operator *(CQuaternion v1, CQuaternion v2)
        {
            // Starts from the all-zero default struct; Product overwrites all four fields.
            CQuaternion result = new CQuaternion();
            result.Product(v1, v2);
            return result;
        }

        /// <summary>
        /// Scales all four components; the next operator takes the scalar on the left instead.
        /// </summary>
        public static CQuaternion operator *(CQuaternion v, double m)
        {
            return new CQuaternion(v.q0 * m, v.q1 * m, v.q2 * m, v.q3 * m);
        }

        public static CQuaternion operator *(double m, CQuaternion v)
        {
            return new CQuaternion(v.q0 * m, v.q1 * m, v.q2 * m, v.q3 * m);
        }

        public static CQuaternion operator +(CQuaternion v1, CQuaternion v2)
        {
            return new CQuaternion(v1.q0 + v2.q0, v1.q1 + v2.q1, v1.q2 + v2.q2, v1.q3 + v2.q3);
        }

        public static CQuaternion operator -(CQuaternion v1, CQuaternion v2)
        {
            return new CQuaternion(v1.q0 - v2.q0, v1.q1 - v2.q1, v1.q2 - v2.q2, v1.q3 - v2.q3);
        }

        /// <summary>
        /// Escala los componentes de la cuaternión
        /// </summary>
        /// <param name="scalefactor"></param>
        public void Scale(double scalefactor) { q0 *= scalefactor; q1 *= scalefactor; q2 *= scalefactor; q3 *= scalefactor; }

        /// <summary>
        /// cambia el signo de los componentes de la cuaternión
        /// </summary>
        public void Reverse() { q0 = -q0; q1 = -q1; q2 = -q2; q3 = -q3; }
        /// <summary>
        /// Writes −v; for a unit quaternion, −v describes the same rotation as v.
        /// </summary>
        public void ReverseOf(CQuaternion v) { q0 = -v.q0; q1 = -v.q1; q2 = -v.q2; q3 = -v.q3; }

        /// <summary>
        /// normaliza la cuaternión
        /// </summary>
        /// <returns></returns>
        public double Normalize()
        {
            // Returns the length before normalizing; a zero quaternion is left unchanged and 0 is
            // returned.
            double l = this.Length;
            if (l == 0) return 0;
            double f = 1d / l;
            q0 *= f;
            q1 *= f;
            q2 *= f;
            q3 *= f;

            return l;
        }

        /// <summary>
        /// normaliza la cueternión y la escala según el parámetro
        /// </summary>
        /// <param name="scale"></param>
        public double Normalize(double scale)
        {
            // Like Normalize, but the resulting length is scale; returns the previous length, or
            // returns 0 and changes nothing for a zero quaternion.
            double l = this.Length;
            if (l == 0) return 0;
            double f = scale / l;
            this.q0 *= f;
            this.q1 *= f;
            this.q2 *= f;
            this.q3 *= f;

            return l;
        }

        /// <summary>
        /// resta la cueternión actual y retorna el modulo
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public double DistanceTo(CQuaternion v)
        {
            // Euclidean distance in four dimensions. q and −q describe the same rotation, yet two
            // unit quaternions of that kind are 2 apart.
            return (this - v).Length;
        }

        /// <summary>
        /// Compara con la cuaterninón actual
        /// </summary>
        /// <param name="v"></param>
        /// <param name="tol"></param>
        /// <returns></returns>
        public bool IsEqual(CQuaternion v, double tol = 1e-4)
        {
            // Each component must differ by strictly less than tol (default 1e-4); q and −q are
            // not treated as equal.
            return
                Math.Abs(this.q0 - v.q0) < tol &&
                Math.Abs(this.q1 - v.q1) < tol &&
                Math.Abs(this.q2 - v.q2) < tol &&
                Math.Abs(this.q3 - v.q3) < tol;
        }

        /// <summary>
        /// calcula el reciproco del cuaternin actual    
        /// </summary>
        /// <returns></returns>
        public CQuaternion Reciprocal()
        {
            // Conjugate divided by the squared length, so q times Reciprocal() is (1,0,0,0), and
            // for a unit quaternion it equals Conjugate. A zero quaternion gives NaN components,
            // because 1/0 is infinity and 0 times infinity is NaN.
            return Conjugate * (1 / LengthSquared);
        }
        #endregion

        public CVector TransformVector(CVector v)
        {
            // Uses v + 2q0(r×v) + 2r×(r×v), which equals q·v·q* for a unit quaternion; a non-unit
            // quaternion does not give a pure rotation. For example, RotationZ(π/2) with v =
            // (1,0,0) gives t = (0,0.7071,0) and r×(t+q0v) = (−0.5,0.5,0), so the result is
            // (0,1,0).
            CVector t = CVector.CrossProduct(r, v);
            return v + 2.0 * CVector.CrossProduct(r, t + this.q0 * v);
        }

        public static implicit operator string(CQuaternion v)
        {
            // Produces the same text as ToString; each double is formatted with the current
            // culture.
            return "[" + v.q0.ToString() + "," + v.q1.ToString() + "," + v.q2.ToString() + "," + v.q3.ToString() + "]";
        }
        public override string ToString()
        {
            return "[" + this.q0.ToString() + "," + this.q1.ToString() + "," + this.q2.ToString() + "," + this.q3.ToString() + "]";
        }
        public string ToString(int _round)
        {
            // Rounds each component to _round decimals first; Math.Round throws
            // ArgumentOutOfRangeException when _round is below 0 or above 15.
            return "[" + Math.Round(this.q0, _round).ToString() + "," + Math.Round(this.q1, _round).ToString() + "," + Math.Round(this.q2,_round).ToString() + "," + Math.Round(this.q3,_round).ToString() + "]";
        }
    }
}
