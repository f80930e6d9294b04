/*
 * Holds a scale, rotation and translation transform. Its source values are a quaternion, per-axis
 * scales and a translation, and it keeps derived caches: the rotation matrix, the composed matrix,
 * that matrix's inverse and the XYZ angles. Each setter stores its source value and then refreshes
 * the caches it affects, finishing with the inverse, so Matrix and MatrixInv stay consistent.
 * Assigning a whole matrix decomposes it back into the source values. Only the quaternion, scales
 * and translation are marked for serialization, and DeSerialize rebuilds the caches from them.
 */
using CSerializer;
using System;

namespace CGeometrica
{
    public class CRigidTransform : ICFileSerializable
    {
        #region campos básicos
        /// <summary>
        /// Caches derived from the serialized fields below. Matrix and MatrixInv return these
        /// objects themselves, so editing them directly bypasses the angles, scales and quaternion.
        /// </summary>
        private CMatrix mMatrix = new CMatrix();
        private CMatrix mRotationMatrix = new CMatrix();
        private CMatrix mMatrixInv = new CMatrix();
        private CVector mAngles = new CVector(0, 0, 0);

        /// <summary>
        /// Only these three fields are marked for serialization; the quaternion (1,0,0,0), unit
        /// scales and zero translation form the identity transform.
        /// </summary>
        [CFileSerializableAttr]
        private CQuaternion mQ = new CQuaternion(1, 0,0,0);
        [CFileSerializableAttr]
        private CVector mScales = new CVector(1, 1, 1);
        [CFileSerializableAttr]
        private CVector mTranslation = new CVector(0, 0, 0);
        #endregion

        #region Constructor
        /// <summary>
        /// Crea una transformación identidad
        /// </summary>
        public CRigidTransform()
        {
        }
        #endregion
        #region serialización
        public void Serialize(CRasterFileChunkGroup _parent)
        {
        }

        /// <summary>
        /// Passes the loaded translation and quaternion back through their setters to rebuild the
        /// unstored caches; the Q setter also applies the loaded mScales to the matrix.
        /// </summary>
        public void DeSerialize(CRasterFileChunkGroup _parent)
        {
            Translation = mTranslation;
            Q = mQ;
        }
        #endregion

        #region Clonado
        public CRigidTransform Clone()
        {
            CRigidTransform clone = new CRigidTransform();
            CloneTo(clone);
            return clone;
        }

        public void CloneTo(CRigidTransform clone)
        {
            // The matrices are cloned, so the copy's caches are separate objects from this
            // instance's.
            clone.mMatrix = this.mMatrix.Clone();
            clone.mAngles = this.mAngles;
            clone.mMatrixInv = this.mMatrixInv.Clone();
            clone.mQ = this.mQ;
            clone.mRotationMatrix = this.mRotationMatrix.Clone();
            clone.mScales = this.mScales;
            clone.mTranslation = this.mTranslation;

        }
        #endregion

        #region Propiedades básicas
        public CMatrix Matrix
        {
            get
            {
                return mMatrix;
            }
            set
            {
                // Decomposes value: the translation is read directly, and each scale is the length
                // of one axis column. The Cross calls rebuild v2 and then v1 from the other axes,
                // so the three axes become perpendicular and right-handed with v0's direction
                // kept, and any shear is dropped; Matrix can therefore read back different from
                // value. For example, columns (2,0,0), (0,3,0) and (0,0,4) give scales (2,3,4) and
                // the identity quaternion.
                mTranslation = value.Translation;
                CVector v0 = value.VX,v1 = value.VY, v2 = value.VZ;
                mScales.Set( v0.Length, v1.Length, v2.Length );
                v2.Cross(v0, v1);
                v1.Cross(v2, v0);
                v0.Normalize(); v1.Normalize(); v2.Normalize();
                mRotationMatrix.FromBaseVectors(v0, v1, v2, CVector.Origin);
                mQ.FromOrthoMatrix(mRotationMatrix);
                mAngles = mQ.AnglesXYZ;
                
                // Recomposes the stored matrix from the cleaned rotation, the scales and the
                // translation, then refreshes the inverse.
                mMatrix.SetRotationFromMatrix(mRotationMatrix);
                mMatrix.ScaleColumnsXYZ(mScales);
                mMatrix.SetTranslation( mTranslation );
                mMatrix.InverseTo( mMatrixInv );
            }
        }

        public CMatrix MatrixInv
        {
            get
            {
                return mMatrixInv;
            }
            set
            {
                // Inverts value and decomposes the result through Matrix, so the stored inverse is
                // recomputed from the cleaned matrix rather than copied.
                Matrix = value.Inverse();
            }
        }
        /// <summary>
        /// Angulos en radianes de rotación de la transformada alrededor de los ejes principales X,Y y Z
        /// </summary>
        public CVector Angles
        {
            get
            {
                return mAngles;
            }
            set
            {
                // The Q setter overwrites mAngles with AnglesXYZ of the new quaternion, which can
                // be a different but equivalent triple, so the last assignment restores the angles
                // as given. For example, an X angle of 2π gives q ≈ (−1,0,0,0), which would read
                // back as about 0.
                mAngles = value;
                CQuaternion q = new CQuaternion();
                q.FromAnglesXYZ(value);
                Q = q;
                mAngles = value;
            }
        }
        /// <summary>
        /// Angulo de rotación en radianes alrededor del eje X
        /// </summary>
        public double AngleXX
        {
            get
            {
                return mAngles.x;
            }
            set
            {
                // Changes one angle and routes through Angles so the quaternion and matrices
                // follow; AngleYY and AngleZZ work the same way.
                Angles = new CVector(value, mAngles.y, mAngles.z);
            }
        }
        /// <summary>
        /// Angulo de rotación en radianes alrededor del eje Y
        /// </summary>
        public double AngleYY
        {
            get
            {
                return mAngles.y;
            }
            set
            {
                Angles = new CVector(mAngles.x, value, mAngles.z);
            }
        }

        /// <summary>
        /// Angulo de rotación en radianes alrededor del eje Z
        /// </summary>
        public double AngleZZ
        {
            get
            {
                return mAngles.z;
            }
            set
            {
                Angles = new CVector(mAngles.x, mAngles.y, value);
            }
        }
        /// <summary>
        /// escala X
        /// </summary>
        public double ScaleX
        {
            get
            {
                return mScales.x;
            }
            set
            {
                // Routes through Scales so the matrices are recomputed; the other scale setters
                // and the translation setters do the same through their own vector properties.
                Scales = new CVector(value, mScales.y, mScales.z);
            }
        }
        /// <summary>
        /// escala Y
        /// </summary>
        public double ScaleY
        {
            get
            {
                return mScales.y;
            }
            set
            {
                Scales = new CVector(mScales.x, value, mScales.z);
            }
        }
        /// <summary>
        /// escala Z
        /// </summary>
        public double ScaleZ
        {
            get
            {
                return mScales.z;
            }
            set
            {
                Scales = new CVector(mScales.x, mScales.y, value);
            }
        }
        /// <summary>
        /// Translación en el eje X
        /// </summary>
        public double TranslationX
        {
            get
            {
                return mTranslation.x;
            }
            set
            {
                Translation = new CVector(value, mTranslation.y, mTranslation.z);
            }
        }
        /// <summary>
        /// Translación en el eje Y
        /// </summary>
        public double TranslationY
        {
            get
            {
                return mTranslation.y;
            }
            set
            {
                Translation = new CVector(mTranslation.x, value, mTranslation.z);
            }
        }
        /// <summary>
        /// Translación en el eje Z
        /// </summary>
        public double TranslationZ
        {
            get
            {
                return mTranslation.z;
            }
            set
            {
                Translation = new CVector(mTranslation.x, mTranslation.y, value);
            }
        }

        public double Q0
        {
            get
            {
                return mQ.q0;
            }
            set
            {
                // The Q setter renormalizes, so the other components shift too. Starting from the
                // identity, setting Q3 to 1 gives (1,0,0,1), which is stored as
                // (0.7071,0,0,0.7071), after which Q0 reads 0.7071.
                Q = new CQuaternion(value, mQ.q1, mQ.q2, mQ.q3);
            }
        }
        public double Q1
        {
            get
            {
                return mQ.q1;
            }
            set
            {
                Q = new CQuaternion(mQ.q0, value, mQ.q2, mQ.q3);
            }
        }

        public double Q2
        {
            get
            {
                return mQ.q2;
            }
            set
            {
                Q = new CQuaternion(mQ.q0, mQ.q1, value, mQ.q3);
            }
        }

        public double Q3
        {
            get
            {
                return mQ.q3;
            }
            set
            {
                Q = new CQuaternion(mQ.q0, mQ.q1, mQ.q2, value);
            }
        }
        #endregion
        /// <summary>
        /// Cuaterniones que definen la rotación de la transformada
        /// </summary>
        public CQuaternion Q 
        {
            get
            {
                return mQ;
            }
            set
            {
                mQ = value;
                // Rescales unless the squared length is exactly 1, so angles and matrices are
                // always derived from a unit quaternion.
                double ln = mQ.LengthSquared;
                if (ln != 1d)
                {
                    mQ.Scale(1.0 / Math.Sqrt(ln));
                }
                mAngles = mQ.AnglesXYZ;
                mQ.GetMatrix( mRotationMatrix );
                // Rebuilds the rotation part of the composed matrix and reapplies the current
                // scales before inverting; the translation is not assigned here.
                mMatrix.SetRotationFromMatrix(mRotationMatrix);
                mMatrix.ScaleColumnsXYZ(mScales);
                mMatrix.InverseTo(mMatrixInv);
            }
        }

        /// <summary>
        /// Escalas en los tres ejes X,Y y Z
        /// </summary>
        public CVector Scales 
        {
            get
            {
                return mScales;
            }
            set
            {
                mScales = value;
                // Starts again from the unscaled mRotationMatrix before applying the scales, so
                // the previous scales are not applied on top.
                mMatrix.SetRotationFromMatrix(mRotationMatrix);
                mMatrix.ScaleColumnsXYZ(mScales);
                mMatrix.InverseTo(mMatrixInv);
            }
        }
        /// <summary>
        /// Translación en X,Y y Z
        /// </summary>
        public CVector Translation
        {
            get
            {
                return mTranslation;
            }
            set
            {
                // Only the translation and the inverse change; the rotation, scales and angles
                // stay as they were.
                mTranslation = value;
                mMatrix.SetTranslation(value);
                mMatrix.InverseTo(mMatrixInv);
            }
        }
    }
}
