using System.Collections.Generic;

using Daltevo;

using CGeometrica;

namespace SyneRia
{
    /// <summary>
    /// The basis class for all solvers. Nodes hold position, displacement, load, reaction data about all loading conditionsevaluated.
    /// </summary>
    public class ReactionData
    {
        /// <summary>
        /// These lists hold the S_entry terms used to rebuild each reaction component. They are
        /// filled only for supported nodes.
        /// </summary>
        public LinkedList<S_entry> FxRow = new LinkedList<S_entry>();
        public LinkedList<S_entry> FyRow = new LinkedList<S_entry>();
        public LinkedList<S_entry> FzRow = new LinkedList<S_entry>();
        public LinkedList<S_entry> MxRow = new LinkedList<S_entry>();
        public LinkedList<S_entry> MyRow = new LinkedList<S_entry>();
        public LinkedList<S_entry> MzRow = new LinkedList<S_entry>();
        /// <summary>
        /// Stays the origin while reactions have not been computed.
        /// </summary>
        public CVector Force = CVector.Origin;
        public CVector Moment = CVector.Origin;
    }

    public class StatNode : StatNodeBasis, IPointObject
    {
        #region Static Entities
        #endregion
        #region Constructors
        #endregion
        #region Accessors

        /// <summary>
        /// Original position. Displacements are added to it and do not replace it.
        /// </summary>
        public CVector p = CVector.Origin;


        /// <summary>
        /// Nodal displacement.
        /// </summary>
        public CVector u = CVector.Origin;
        /// <summary>
        /// Reaction at this node.
        /// </summary>
        public CVector r = CVector.Origin;

        /// <summary>
        /// Dead-Load applied directly as force on node.
        /// </summary>
        public CVector DeadLoadForce = CVector.Origin;
        /// <summary>
        /// The dead load applied as a moment on node.
        /// </summary>
        public CVector DeadLoadMoment = CVector.Origin;

        /// <summary>
        /// Load applied by Gauss Elimination Force Only Solver.
        /// </summary>
        public CVector AppliedLoad = CVector.Origin;


        public CVector AppliedDisplacement = CVector.Origin;
        public CVector AppliedRotation = CVector.Origin;

        public BOUNDARYCONDITIONS SupportType;
        /// <summary>
        /// Null for unsupported nodes. The reaction properties then return zero vectors.
        /// </summary>
        public ReactionData Reactions = null;




        public double Temp = 0;
        public int TempCount = 0;

        public double Temp2 = 0;
        #endregion
        #region Methods
        public StatNode(CVector _p) { p = _p; }
        /// <summary>
        /// Additively apply force at this node.Use this instead of using the vector directly in case we need to manage this better in the future.
        /// </summary>
        /// <param name="_x"></param>
        /// <param name="_y"></param>
        /// <param name="_z"></param>
        public void AddLoad(double _x, double _y, double _z) { AppliedLoad.x += _x; AppliedLoad.y += _y; AppliedLoad.z += _z; }
        #endregion
        #region Properties
        public CVector ReactionForce { get { if (Reactions != null)return Reactions.Force;return CVector.Origin; } }
        /// <summary>
        /// Unsupported Nodes have always zero moment. This is to make sure everything goes in order.
        /// </summary>
        public CVector ReactionMoment { get { if (Reactions != null)return Reactions.Moment;return CVector.Origin; } }
        #endregion


        public override CVector CentrePoint { get { return p; } }

        /// <summary>
        /// du scales the displacement for display. For example, du=100 shows u magnified a hundred
        /// times, and du=0 returns the original position.
        /// </summary>
        public CVector DeflectedPoint(double du) { return new CVector(p.x + du * u.x, p.y + du * u.y, p.z + du * u.z); }
        public CVector thePoint { get { return p; } }
        /// <summary>
        /// Any index other than 0 or 1 returns z.
        /// </summary>
        public double XYZ(int i) { if (i == 0) return p.x; if (i == 1) return p.y; return p.z; }
    }
}
