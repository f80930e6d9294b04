/*
 * Holds per-node state for a planar analysis: position, displacements, loads, support kind,
 * optional reaction data and a stress tensor created on demand. The accessors return zero values
 * until the backing objects exist.
 */
using System;
using System.Collections.Generic;

using CGeometrica;
using Daltevo;

namespace SyneRia
{
    /// <summary>
    /// The basis class for all solvers. Nodes hold position, displacement, load, reaction data about all loading conditionsevaluated.
    /// </summary>
    public class ReactionData2D
    {
        public LinkedList<S_entry> FxRow = new LinkedList<S_entry>();
        public LinkedList<S_entry> FyRow = new LinkedList<S_entry>();
        public CVector2 Force = CVector2.Origin;
    }

    public class StatNode2D : StatNodeBasis
    {
        public CVector2 p = CVector2.Origin;
        public double Density = 0;
        public CVector2 u = CVector2.Origin;
        public CVector2 u2 = CVector2.Origin;
        public CVector2 AppliedDisplacement = CVector2.Origin;
        public CVector2 DeadLoad = CVector2.Origin;
        public CVector2 AppliedLoad = CVector2.Origin;

        private TensorSym m_stress = null;

        /// <summary>
        /// Creates the tensor the first time it is read and returns that same instance afterwards.
        /// </summary>
        public TensorSym Stress
        {
            get { 
                if (m_stress == null) m_stress = new TensorSym(); return m_stress; }
        }

        /// <summary>
        /// Plane-stress von Mises value, returning 0 without allocating the tensor if Stress was
        /// never read. For example, xx=100 gives 100, and pure shear xy=10 gives √300 ≈ 17.3.
        /// </summary>
        public double VonMisesStress { get {  if (m_stress == null) return 0; 
        TensorSym m=Stress;  
        
        double xx=m.XX, yy=m.YY, xy=m.XY; return Math.Sqrt( xx*xx+yy*yy-xx*yy+3*xy*xy); } }

        public BOUNDARYCONDITIONS SupportType;
        public ReactionData2D Reactions = null;



        public double Temp = 0;

        public StatNode2D(CVector2 _p) { p = _p; }





        public override CVector CentrePoint { get { return (CVector)p; } }




        /// <summary>
        /// Additively apply force at this node.
        /// </summary>
        /// <param name="_x"></param>
        /// <param name="_y"></param>
        public void AddLoad(double _x, double _y) { AppliedLoad.x += _x; AppliedLoad.y += _y; }

        /// <summary>
        /// Returns the origin when Reactions is null.
        /// </summary>
        public CVector2 ReactionForce { get { if (Reactions != null)return Reactions.Force;return CVector2.Origin; } }



        /// <summary>
        /// Offsets p by u scaled by du: p=(1,0), u=(0.01,0) and du=100 give (2,0).
        /// </summary>
        public CVector2 DeflectedPoint(double du) { return new CVector2(p.x + du * u.x, p.y + du * u.y); }



    }
}
