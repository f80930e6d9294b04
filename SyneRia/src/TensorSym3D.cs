using System;
using Daltevo;
using CGeometrica;


namespace SyneRia
{
    /// <summary>
    /// http://www.continuummechanics.org/cm/eigenexample.html
    /// http://www.efunda.com/math/EigenSystem/ex_show.cfm?n=3
    /// http://www.efunda.com/math/EigenSystem/JacobiMethod.cfm
    /// </summary>
    public class EigenSystem3D
    {
        /// <summary>
        /// Column i holds the principal direction that matches Values[i].
        /// </summary>
        public CVector[] Vector = new CVector[] { CVector.Xaxis, CVector.Yaxis, CVector.Zaxis };
        public double[] Values = new double[3];


        /// <summary>
        /// If the value has been modified since last evaluation
        /// Flag is reset to FALSE for eigensystem to be re-evaluated.
        /// </summary>
        public byte UndefinedFlag = 0;
        /// <summary>
        /// The flag has three states: 0 means not evaluated or stale, 1 means the last evaluation
        /// failed, and 2 means it is valid.
        /// </summary>
        public bool IsUndefined { get { return UndefinedFlag == 1; } }
        public bool IsFine { get { return UndefinedFlag == 2; } }

       
        public EigenSystem3D() { }


        /// <summary>
        /// Inspired by Gauss with columns being principal stress vectors.
        /// s1 (max principal stress) corresponds to the first column.
        /// </summary>
        public static C_eigensystemRSym3x3D Evaluator = new C_eigensystemRSym3x3D();

    }

    /// <summary>
    /// Symmetric 3×3 tensor that keeps six components and computes its eigensystem lazily, caching
    /// the result.
    /// </summary>
    public class TensorSym3D : IVectorField<TensorSym3D>
    {
        /// <summary>
        /// zx also stands for xz, and the other off-diagonal terms likewise, because the tensor is
        /// symmetric.
        /// </summary>
        private double xx, yy, zz, xy, yz, zx;

        private EigenSystem3D esys;

        /// <summary>
        /// Resets the flag to 0 so that the next Esys access re-evaluates. Before the first access
        /// there is no cache to reset.
        /// </summary>
        private void Undefine() { if (esys == null) return; esys.UndefinedFlag=0; }


        public double XX { get { return xx; } set { Undefine(); xx = value; } }
        public double YY { get { return yy; } set { Undefine(); yy = value; } }
        public double ZZ { get { return zz; } set { Undefine(); zz = value; } }
        public double XY { get { return xy; } set { Undefine(); xy = value; } }
        public double YZ { get { return yz; } set { Undefine(); yz = value; } }
        public double ZX { get { return zx; } set { Undefine(); zx = value; } }


        public double Trace { get { return xx + yy + zz; } }

        /// <summary>
        /// Reading it runs the eigen solver if the cache was reset since the last evaluation.
        /// </summary>
        public EigenSystem3D Esys { get { UpdateEigenSystem(); return esys; } }

        public void Add(TensorSym3D sm) { xx += sm.xx; yy += sm.yy; zz += sm.zz; xy += sm.xy; yz += sm.yz; zx += sm.zx; Undefine(); }
        public void Add(TensorSym3D sm,double m) { xx += sm.xx*m; yy += sm.yy*m; zz += sm.zz*m; xy += sm.xy*m; yz += sm.yz*m; zx += sm.zx*m; Undefine(); }

        public void Scale(double m) { xx *= m; yy *= m; zz *= m; xy *= m; yz *= m; zx *= m; Undefine(); }

        public void Zero() { xx = yy = zz = xy = yz = zx = 0; Undefine(); }

        /// <summary>
        /// Sets each component to the trilinear blend of the eight cell corners (x fastest, then y,
        /// then z), so a tensor field can be sampled like a vector field.
        /// </summary>
        public void TrilinearInterpolation(TensorSym3D v000, TensorSym3D v100, TensorSym3D v010, TensorSym3D v110,
            TensorSym3D v001, TensorSym3D v101, TensorSym3D v011, TensorSym3D v111, double fx, double fy, double fz)
        {
            double ox = 1 - fx, oy = 1 - fy, oz = 1 - fz;
            Zero();
            Add(v000, ox * oy * oz); Add(v100, fx * oy * oz); Add(v010, ox * fy * oz); Add(v110, fx * fy * oz);
            Add(v001, ox * oy * fz); Add(v101, fx * oy * fz); Add(v011, ox * fy * fz); Add(v111, fx * fy * fz);
        }
     
        /// <summary>
        /// Update the EigenSystem if it's undefined.
        /// </summary>
        /// <returns>False if eigensystem wasn't defined and failed to be evaluated. True if the EigenSystem was already active. True if EigenSystem was reevaluated successfully.
        ///</returns>
        private bool UpdateEigenSystem()
        {
            // Any nonzero flag, including 1 for a failed evaluation, is kept as is until a setter
            // or an arithmetic method resets it to 0.
            if (esys != null && esys.UndefinedFlag != 0) return true;
            if (esys == null) esys = new EigenSystem3D();

            // Arguments run diagonal first, then xy, yz, zx.
            if (EigenSystem3D.Evaluator.CalculateEigenSystem(xx, yy, zz, xy, yz, zx))
            {
                // Evaluation of EigenSystem was successful.
                //
                esys.Values[0] = EigenSystem3D.Evaluator.EigenValues[0];
                esys.Values[1] = EigenSystem3D.Evaluator.EigenValues[1];
                esys.Values[2] = EigenSystem3D.Evaluator.EigenValues[2];
                
                // The solver returns nine eigenvector components packed three per vector. The
                // vectors are updated in place with Set, so any holder of these CVector references
                // sees the new values.
                esys.Vector[0].Set(EigenSystem3D.Evaluator.EigenVectors[0], EigenSystem3D.Evaluator.EigenVectors[1], EigenSystem3D.Evaluator.EigenVectors[2]);
                esys.Vector[1].Set(EigenSystem3D.Evaluator.EigenVectors[3], EigenSystem3D.Evaluator.EigenVectors[4], EigenSystem3D.Evaluator.EigenVectors[5]);
                esys.Vector[2].Set(EigenSystem3D.Evaluator.EigenVectors[6], EigenSystem3D.Evaluator.EigenVectors[7], EigenSystem3D.Evaluator.EigenVectors[8]);
                // Unit length means the principal values can be applied directly along these
                // directions.
                esys.Vector[0].Normalize(); esys.Vector[1].Normalize(); esys.Vector[2].Normalize(); 
                 
                     

                esys.UndefinedFlag = 2;
                
                return true;
            }
            else
            {
                // Evaluation failed; typically due to bad data though there could be mathematical reasons 
                // (in which case global flag to use this tool is disabled).
                //
                esys.UndefinedFlag=1;
                // After a failure, Values and Vector keep their earlier contents, and the flag
                // stays 1 until the tensor changes.
                return false;
            }
        }

        /// <summary>
        /// Helper that populates your data container with your eigensystem. Use this for efficient transmission of data.
        /// 
        /// <remarks>You could use this for efficiency since it doesn't define a new system, just doesn't copies what's already existing.
        /// </remarks>
        /// </summary>
        public bool BuildEigenSystem(ref EigenSystem3D esys)
        {
            // Reading these properties triggers evaluation if it is needed.
            esys.Values[0] = this.EigenVal1;
            esys.Values[1] = this.EigenVal2;
            esys.Values[2] = this.EigenVal3;
            
            // Assigns references and does not copy. The target shares vector objects with this
            // tensor's cache, and those objects are later modified by Set.
            esys.Vector[0] = this.EigenVec1;
            esys.Vector[1] = this.EigenVec2;
            esys.Vector[2] = this.EigenVec3;

            // Copies the flag, so a failed evaluation is passed on as 1.
            esys.UndefinedFlag = this.Esys.UndefinedFlag;

            return true;



        }


        /// <summary>
        /// i must be 0 to 2.
        /// </summary>
        public double EigenVal(int i) { return Esys.Values[i]; }

        public CVector EigenVec(int i) { return Esys.Vector[i]; }



        public double EigenVal1 { get { return Esys.Values[0]; } }

        public double EigenVal2 { get { return Esys.Values[1]; } }

        public double EigenVal3 { get { return Esys.Values[2]; } }


        public CVector EigenVec1 { get { return Esys.Vector[0]; } }

        public CVector EigenVec2 { get { return Esys.Vector[1]; } }

        public CVector EigenVec3 { get { return Esys.Vector[2]; } }


        public TensorSym3D() : base() { }


    }
}
