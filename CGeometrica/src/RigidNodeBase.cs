using System;
using System.Collections.Generic;
using System.Linq;

namespace CGeometrica
{
    public class RigidNodeBase : IRigidNode
    {
        /// <summary>
        /// list of sub nodes
        /// </summary>
        private List<IRigidNode> mNodes = new List<IRigidNode>();
        /// <summary>
        /// store the parent node
        /// </summary>
        private IRigidNode mParent = null;
        /// <summary>
        /// store the local transform
        /// </summary>
        private CRigidTransform mTTransform = new CRigidTransform();
        /// <summary>
        /// store the complete extrinsic transform
        /// </summary>
        private CMatrix mTCompleteMatrix = new CMatrix();
        /// <summary>
        /// store the inverse matrix of the comple transform
        /// </summary>
        private CMatrix mTCompleteMatrixInverse = new CMatrix();

        /// <summary>
        /// store and retrive the parent transform node of the current node
        /// </summary>
        public virtual IRigidNode TParent
        {
            get
            {
                return mParent;
            }
            set
            {
                // The early return on the same parent also ends the mutual recursion with
                // TAddTNode and TRemoveTNode, which each set TParent back.
                if (mParent == value) return;
                IRigidNode xP = mParent;
                // The new parent is stored before the old one is told to remove this node;
                // otherwise TRemoveTNode would see this node still pointing at it and set TParent
                // to null.
                mParent = value;
                if (xP != null)
                {
                    xP.TRemoveTNode(this);
                }
                if (mParent != null)
                {
                    mParent.TAddTNode(this);
                }
                // This recomputes this node's matrices and then, through the loop in
                // TUpdateTranform, those of the whole subtree.
                TUpdateTranform();
            }
        }
        /// <summary>
        /// add a new transform node as subnode for this node
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public virtual bool TAddTNode(IRigidNode n)
        {
            if (n == null) return false;
            // The Contains check keeps a node from being listed twice when adding and setting the
            // parent trigger each other.
            if(mNodes != null && !mNodes.Contains( n )) mNodes.Add( n );
            if(n.TParent != this) n.TParent = this;
            return true;
        }
        /// <summary>
        /// remove a transform node from this node
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public virtual bool TRemoveTNode(IRigidNode n)
        {
            if (n == null) return false;
            if(mNodes != null) mNodes.Remove( n );
            if (n.TParent == this) n.TParent = null;
            return true;
        }
        /// <summary>
        /// store the transform and config
        /// </summary>
        public virtual CRigidTransform TTransform
        {
            get
            {
                return mTTransform;
            }
        }
        /// <summary>
        /// retrive the extrinsic matrix transform of this node
        /// </summary>
        public CMatrix TCompleteMatrix
        {
            get
            {
                return mTCompleteMatrix;
            }
        }
        /// <summary>
        /// retrive the inverse transformation matrix of this node
        /// </summary>
        public CMatrix TCompleteMatrixInverse
        {
            get
            {
                return mTCompleteMatrixInverse;
            }
        }
        /// <summary>
        /// update the transform and inverse transform when the relationships changes
        /// </summary>
        public virtual void TUpdateTranform()
        {
            if (mParent != null)
            {
                // Parent first: the complete matrix is parent complete * local, so a child's
                // matrix depends on its parent's being up to date.
                mTCompleteMatrix.Product(mParent.TCompleteMatrix, mTTransform.Matrix);
            }
            else
            {
                mTCompleteMatrix.PasteFrom(mTTransform.Matrix);
            }
            mTCompleteMatrix.InverseTo(mTCompleteMatrixInverse);
            // Children are updated after this node, in order from the root down; a cycle in the
            // tree would recurse without end.
            foreach (var n in mNodes) n.TUpdateTranform();

        }
    }
}
