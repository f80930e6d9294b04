/*
 * Base class for 3D scene objects that joins a parent/child transform tree with visibility and
 * rendering hooks. A node may hold a local rigid transform; if it does, its complete matrix is the
 * parent's complete matrix times the local one, cached together with its inverse. A node without a
 * transform reuses its nearest transformed ancestor's matrices. Parent and child links are kept
 * two-way, because the TParent setter and TAddTNode/TRemoveTNode call each other, and equality
 * checks stop the recursion. TUpdateTranform must run after any change to a parent or transform so
 * that the cached matrices below it stay current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CGeometrica;
using CSerializer;

using RenderingGeneric;

using System.Windows;
using System.Xml.Serialization;

namespace MonolithLib
{
    public class VObject3dBase : VObjectNotifySerializeBase, CGeometrica.IRigidNode, RenderingGeneric.IRenderable, RenderingGeneric.IOverlayGraphic
    {
        #region Transform Tree
        //plain transform tree.

        protected List<CGeometrica.IRigidNode> mNodes = new List<IRigidNode>();

        CGeometrica.IRigidNode mParent;
        CGeometrica.CRigidTransform mTTransform;
        CGeometrica.CMatrix mTCompleteMatrix = new CMatrix();
        CGeometrica.CMatrix mTCompleteMatrixInverse = new CMatrix();

        /// <summary>
        /// mParent is assigned before the old parent is told to remove and the new one to add, so
        /// when those calls set TParent back on this node they find the value already equal and
        /// return.
        /// </summary>
        public virtual CGeometrica.IRigidNode TParent
        {
            get { return this.mParent; }
            set
            {
                if (mParent == value)
                    return;
                CGeometrica.IRigidNode op = mParent;
                mParent = value;

                if (op != null)
                    op.TRemoveTNode(this);

                if (mParent != null)
                    mParent.TAddTNode(this);

                this.TUpdateTranform();
            }
        }
        /// <summary>
        /// Duplicate children are not added again; after Dispose mNodes is null and the list step
        /// is skipped, but the child's parent is still set.
        /// </summary>
        public virtual bool TAddTNode(CGeometrica.IRigidNode n)
        {
            if (n == null) return false;
            if (mNodes != null)
            {
                if (!mNodes.Contains(n))
                    mNodes.Add(n);
            }
            if (n.TParent != this)
                n.TParent = this;
            return true;
        }
        public virtual bool TRemoveTNode(CGeometrica.IRigidNode n)
        {
            if (n == null) return false;
            if (mNodes != null)
                mNodes.Remove(n);
            if (n.TParent == this)
                n.TParent = null;
            return true;
        }

        /// <summary>
        /// Local transform
        /// </summary>
        public virtual CGeometrica.CRigidTransform TTransform
        {
            get { return mTTransform; }
            set { mTTransform = value;  this.TUpdateTranform(); }
        }
        /// <summary>
        /// Turning the transform on starts from a new CRigidTransform; turning it off leaves a root
        /// at identity. The complete matrices and the children are then updated.
        /// </summary>
        public bool HasTransform
        {
            get { return mTTransform != null; }
            set
            {
                if (HasTransform == value)
                    return;
                if (value == true)
                {
                    mTTransform = new CGeometrica.CRigidTransform();
                }
                else
                {
                    mTTransform = null;
                    mTCompleteMatrix.Identity();
                    mTCompleteMatrixInverse.Identity();
                }
                this.TUpdateTranform();
            }
        }
        /// <summary>
        /// Without its own transform a node walks up the tree until it finds a transformed ancestor
        /// or the root, whose cached matrix it returns.
        /// </summary>
        public virtual CGeometrica.CMatrix TCompleteMatrix
        {
            get {
                if (HasTransform || this.TParent == null) return mTCompleteMatrix;
                else return TParent.TCompleteMatrix;
            }
        }
        public virtual CGeometrica.CMatrix TCompleteMatrixInverse
        {
            get
            {
                if (HasTransform || this.TParent == null) return mTCompleteMatrixInverse;
                else return TParent.TCompleteMatrixInverse;
            }
        }
        /// <summary>
        /// Recomputes only when this node has a transform, then always recurses, so every
        /// descendant is updated after its parent's complete matrix is already current.
        /// </summary>
        public virtual void TUpdateTranform()
        {
            if (HasTransform)
            {
                if (this.TParent != null)
                    this.mTCompleteMatrix.Product(TParent.TCompleteMatrix, mTTransform.Matrix);
                else mTCompleteMatrix.PasteFrom(mTTransform.Matrix);
				mTCompleteMatrix.InverseTo(mTCompleteMatrixInverse);
            }
            
            foreach (CGeometrica.IRigidNode n in mNodes)
            {
                n.TUpdateTranform();
            }
        }

         #endregion
        #region IRenderable
        /// <summary>
        /// Hidden objects return at once; subclasses add the actual drawing.
        /// </summary>
        public virtual void Render(RenderingContext rc)
        {
            if (!this.IsVisible) return;
        }
        private bool isRenderVisible = true;
        [CSerializer.CFileSerializableAttr]
        public virtual bool IsVisible
        {
            get { return isRenderVisible; }
            // Every assignment notifies and schedules a redraw, even when the value is unchanged.
            set {
                isRenderVisible = value;
                this.NotifyPropertyChanged("IsVisible");
                RenderingContext.SScheduleRedraw();
            }
        }
        #endregion
        #region IOverlayGraphic
        public virtual void RenderOverlay(MLOverlayManager v, RenderingContext rc)
        {
      
        }
        #endregion
        #region IDisposable Members
        private bool disposed = false;

        /// <summary>
        /// Detaches from the parent, then drops references to the transform, children and
        /// parent. A second call still reaches base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.mParent != null)
                        this.mParent.TRemoveTNode(this);
                    this.mTTransform = null;
                    this.mNodes = null;
                    this.mParent = null;
                }
            }
            // The flag is set even when disposing is false, so a later Dispose(true) no longer
            // detaches from the parent.
            disposed = true;
            base.Dispose(disposing);
        }
        #endregion
    }
}
