/*
 * Gives a 3D visual an optional rigid transform and a place in a parent–child tree of IRigidNode
 * objects. Each node with a transform stores a complete matrix, built from its parent's complete
 * matrix and its own transform, together with that matrix's inverse. TUpdateTranform rebuilds both
 * and passes the update down to every child whenever an offset, angle, scale, parent or transform
 * changes. Parent links are kept two-way: setting TParent calls the old parent's TRemoveTNode and
 * the new parent's TAddTNode, which keep the children list in step. Rendering pushes the complete
 * matrix, so RenderCore can draw in local coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenderingGeneric;
using CGeometrica;

namespace MonolithCore
{
    public class CVisual3dBaseWithTransform : CVisual3dBase, IRigidNode
    {
        /// <summary>
        /// Child nodes whose matrices are built from this node's complete matrix. The list only
        /// changes through TAddTNode and TRemoveTNode, which skip duplicates and null.
        /// </summary>
        protected List<IRigidNode> mNodes = new List<IRigidNode>();

        private IRigidNode mParent = null;

        /// <summary>
        /// Null means the node has no transform of its own and is placed by its parent's matrix, or
        /// by the stored matrix if it has no parent.
        /// </summary>
        private CRigidTransform mTTransform = null;


        /******VISIBLE3DTRANSFORMCHANGED***********/
        public class Visual3dTransformChangedEventArgs: EventArgs
        {
            /// <summary>
            /// The matrix passed in by TUpdateTranform, which is this node's complete matrix at the
            /// moment the event is raised.
            /// </summary>
            private readonly CMatrix m;

            public Visual3dTransformChangedEventArgs(CMatrix _m)
            {
                this.m = _m;
            }

            public CMatrix Matrix
            {
                get { return this.m; }
            }
        }

        public delegate void Visual3dTransformChangedHandler(CVisual3dBase sender, Visual3dTransformChangedEventArgs e);

        public event Visual3dTransformChangedHandler Visual3dTransformChanged;

        protected virtual void OnVisual3dTransformChanged(Visual3dTransformChangedEventArgs e)
        {
            // The null check skips the call when no handler is subscribed.
            if (Visual3dTransformChanged != null)
            {
                Visual3dTransformChanged(this, e);
            }
        }

        /******VISIBLE3DTRANSFORMCHANGED---END***********/


        public CVisual3dBaseWithTransform(RenderingContext rc, int selPass, bool hasTransform)
            : base(rc, selPass)
        {
            // Without a transform, every offset accessor falls through to the base class and the
            // angle and scale accessors return neutral values.
            if (hasTransform)
            {
                this.mTTransform = new CRigidTransform();
            }
        }

        /*************CONTENT***************/
        public override void Clear()
        {
            // The loop ends only because setting a child's TParent to null calls TRemoveTNode on
            // this node, which takes the child out of mNodes; index 0 is therefore a different
            // child on each pass.
            while (mNodes.Count != 0)
            {
                //clear every node & remove parent
                IRigidNode n = mNodes[0];
                n.TParent = null; //remove from mNodes set when removing tparent
                // Children that are visuals are cleared recursively. Other selectable children are
                // only unregistered from selection.
                if (n is CVisual3dBase)
                {
                    (n as CVisual3dBase).Clear();
                }
                else if (n is ISelectable)
                {
                    (n as ISelectable).UnregisterSelectable();
                }
            }

            base.Clear();

            this.ScheduleRedraw();
        }
        /***********OFFSET*******************/
        public override CVector OffsetGlobal
        {
            get
            {
                // A root's local offset is already global. For a child, the parent's complete
                // matrix maps the local point into world space. For example, a parent translated
                // by (5,0,0) and a local offset of (1,0,0) give (6,0,0).
                if (this.TParent == null) { return this.OffsetLocal; }
                else
                {
                    return (this.TParent.TCompleteMatrix.TransformPoint(this.OffsetLocal));
                }
            }
            set
            {
                if (this.TParent == null)
                {
                    this.OffsetLocal = value;
                }
                else
                {
                    // The inverse matrix carries a world position back into the parent's frame, so
                    // reading OffsetGlobal afterwards returns the value that was set, within
                    // rounding.
                    this.OffsetLocal = this.TParent.TCompleteMatrixInverse.TransformPoint(value);
                }
            }
        }

        public override CVector OffsetLocal
        {
            get
            {
                if (this.HasTransform)
                {
                    return (this.mTTransform.Translation);
                }
                else
                {
                    return (base.OffsetLocal);
                }
            }
            set
            {
                if (this.HasTransform)
                {
                    CVector oldval = this.mTTransform.Translation;
                    // ApplyConstraints may change the stored vector. The per-axis checks below
                    // compare the previous translation with the requested value, not with the
                    // constrained one.
                    this.mTTransform.Translation = this.ApplyConstraints(value);
                    this.NotifyPropertyChanged("OffsetLocal");
                    if (oldval.x != value.x) { this.NotifyPropertyChanged("OffsetLocalX"); }
                    if (oldval.y != value.y) { this.NotifyPropertyChanged("OffsetLocalY"); }
                    if (oldval.z != value.z) { this.NotifyPropertyChanged("OffsetLocalZ"); }
                    // The matrices must be rebuilt before the redraw so that this node and its
                    // children render at the new position.
                    this.TUpdateTranform();
                    this.ScheduleRedraw();
                }
                else
                {
                    base.OffsetLocal = value;
                }
            }
        }

        public override double OffsetLocalX
        {
            get
            {
                if (this.HasTransform)
                {
                    return (this.mTTransform.TranslationX);
                }
                else
                {
                    return (base.OffsetLocalX);
                }
            }
            set
            {
                if (this.HasTransform)
                {
                    // An unchanged value returns early, so no notifications, matrix rebuild or
                    // redraw happen.
                    if (value == this.mTTransform.TranslationX) { return; }
                    if (this.HasConstraints)
                    {
                        // With constraints, the whole vector goes through the OffsetLocal setter
                        // so that ApplyConstraints sees every axis. That setter also raises the
                        // notifications.
                        this.OffsetLocal = new CVector(value, this.mTTransform.TranslationY, this.mTTransform.TranslationZ);
                    }
                    else
                    {
                        this.mTTransform.TranslationX = value;
                        this.NotifyPropertyChanged("OffsetLocalX");
                        this.NotifyPropertyChanged("OffsetLocal");
                        this.TUpdateTranform();
                        this.ScheduleRedraw();
                    }
                }
                else
                {
                    base.OffsetLocalX = value;
                }
            }
        }

        public override double OffsetLocalY
        {
            get
            {
                if (this.HasTransform)
                {
                    return (this.mTTransform.TranslationY);
                }
                else
                {
                    return (base.OffsetLocalY);
                }
            }
            set
            {
                if (this.HasTransform)
                {
                    if (value == this.mTTransform.TranslationY) { return; }
                    if (this.HasConstraints)
                    {
                        // Same routing as OffsetLocalX: the constrained path rebuilds the full
                        // vector from the current X and Z.
                        this.OffsetLocal = new CVector(this.mTTransform.TranslationX, value, this.mTTransform.TranslationZ);
                    }
                    else
                    {
                        this.mTTransform.TranslationY = value;
                        this.NotifyPropertyChanged("OffsetLocalY");
                        this.NotifyPropertyChanged("OffsetLocal");
                        this.TUpdateTranform();
                        this.ScheduleRedraw();
                    }
                }
                else
                {
                    base.OffsetLocalY = value;
                }
            }
        }

        public override double OffsetLocalZ
        {
            get
            {
                if (this.HasTransform)
                {
                    return (this.mTTransform.TranslationZ);
                }
                else
                {
                    return (base.OffsetLocalZ);
                }
            }
            set
            {
                if (this.HasTransform)
                {
                    if (value == this.mTTransform.TranslationZ) { return; }
                    if (this.HasConstraints)
                    {
                        // Same routing as OffsetLocalX: the constrained path rebuilds the full
                        // vector from the current X and Y.
                        this.OffsetLocal = new CVector(this.mTTransform.TranslationX, this.mTTransform.TranslationY, value);
                    }
                    else
                    {
                        this.mTTransform.TranslationZ = value;
                        this.NotifyPropertyChanged("OffsetLocalZ");
                        this.NotifyPropertyChanged("OffsetLocal");
                        this.TUpdateTranform();
                        this.ScheduleRedraw();
                    }
                }
                else
                {
                    base.OffsetLocalZ = value;
                }
            }
        }

    
        /**************IRIGIDNODE*************/
        public virtual IRigidNode TParent
        {
            get
            {
                return (this.mParent);
            }

            set
            {
                if (this.mParent == value) { return; }

                //remove previous parent    
                IRigidNode oldparent = this.mParent;
                // mParent is set before the old and new parents are called. Their checks
                // (n.TParent == this in TRemoveTNode, n.TParent != this in TAddTNode) then find
                // the link already updated and do not call back into this setter, which would
                // otherwise recurse without end.
                mParent = value;
                if (oldparent != null) { oldparent.TRemoveTNode(this); }

                //add as node of parent
                if (this.mParent != null) { this.mParent.TAddTNode(this); }

                //update

                this.TUpdateTranform();
                // TUpdateTranform has just rebuilt the matrices against the new parent, or against
                // none, so this node and its children keep their local offsets but move in world
                // space.
                this.ScheduleRedraw();
            }
        }
        
        public virtual bool TAddTNode(IRigidNode n)
        {
            if (n == null) { return false; }

            // Contains stops a child from being listed twice when TAddTNode is reached again from
            // the child's TParent setter.
            if ((this.mNodes != null) && !(this.mNodes.Contains(n))) { this.mNodes.Add(n); }
            // Adding from the parent side also sets the child's parent. That call comes back here,
            // where the list check and this check both stop it.
            if (n.TParent != this) { n.TParent = this; }

            this.ScheduleRedraw();
            return true;
        }

        public virtual bool TRemoveTNode(IRigidNode n)
        {
            if (n == null) { return false; }

            if (this.mNodes != null) { this.mNodes.Remove(n); }
            // This mirrors TAddTNode: removing from the parent side clears the child's link, and
            // the child's setter calls back here, where nothing is left to do.
            if (n.TParent == this) { n.TParent = null; }

            this.ScheduleRedraw();
            return true;
        }

        public virtual CRigidTransform TTransform
        {
            get
            {
                return (this.mTTransform);
            }


            set
            {
                // A new transform object is taken as given; TUpdateTranform then rebuilds the
                // matrices from it, if it is not null, and updates the children.
                this.mTTransform = value;
                this.TUpdateTranform();
            }

        }

        public bool HasTransform
        {
            get
            {
                return (!(this.mTTransform == null));
            }
            set
            {
                if (this.HasTransform == value) { return;}
                // Toggling creates an identity-like new transform or discards it, then refreshes
                // the matrices and the children. A root without a transform is placed by identity.
                if (value) { this.mTTransform =new CRigidTransform(); }
                else { this.mTTransform = null; this.mTCompleteMatrix.Identity(); this.mTCompleteMatrixInverse.Identity(); }
                this.TUpdateTranform();
                this.ScheduleRedraw();
            }
        }

        /// <summary>
        /// Cached complete matrix and its inverse. They are only rewritten by TUpdateTranform while
        /// a transform exists and are reset to identity when HasTransform is turned off.
        /// </summary>
        private CMatrix mTCompleteMatrix = new CMatrix();
        private CMatrix mTCompleteMatrixInverse = new CMatrix();

        public virtual CMatrix TCompleteMatrix
        {
            get
            {
                // A node without its own transform passes the parent's matrix through. A root
                // without one returns the stored matrix, written by TUpdateTranform when
                // HasTransform is true and reset to identity when the transform is dropped.
                if (this.HasTransform) { return (this.mTCompleteMatrix); }
                else if (this.TParent == null) { return (this.mTCompleteMatrix); }
                else { return (this.TParent.TCompleteMatrix); }
            }

        }

        public virtual CMatrix TCompleteMatrixInverse
        {
            get
            {
                // Follows the same fallback as TCompleteMatrix, so a node and its inverse always
                // come from the same level of the tree.
                if (this.HasTransform) { return (this.mTCompleteMatrixInverse); }
                else if (this.TParent == null) { return (this.mTCompleteMatrixInverse); }
                else { return (this.TParent.TCompleteMatrixInverse); }
            }

        }

        public virtual void TUpdateTranform()
        {
            if (this.HasTransform)
            {
                if (this.TParent != null)
                {
                    // For a child, the parent's cached complete matrix is combined with the local
                    // transform matrix. For example, a parent translated by (1,0,0) and a child
                    // translated by (0,2,0) give a child complete matrix that translates by
                    // (1,2,0).
                    this.mTCompleteMatrix.Product(this.TParent.TCompleteMatrix, this.mTTransform.Matrix);
                }
                else
                {
                    this.mTCompleteMatrix.PasteFrom(this.mTTransform.Matrix);
                }
                // The inverse is refreshed in the same call, so OffsetGlobal's setter and children
                // always see a matching pair.
                this.mTCompleteMatrix.InverseTo(this.mTCompleteMatrixInverse);

                this.OnVisual3dTransformChanged(new Visual3dTransformChangedEventArgs(this.mTCompleteMatrix));
            }

            // Children are updated after this node's matrix is final, because they read it through
            // TCompleteMatrix. Nodes without a transform still pass the update on to their own
            // children.
            foreach (IRigidNode n in this.mNodes)
            {
                n.TUpdateTranform();
            }

        }
        /************RENDER****************/
        public override void Render(RenderingContext rc)
        {
            if (!(this.IsVisible)) { return; }

            // Texturing is turned off and the node's current color is set before RenderCore runs,
            // so subclasses draw untextured geometry in that color.
            rc.DisableTexture(0);
            rc.Draw.Color(this.CurrentColor);

            // Push and pop bracket RenderCore, so the model matrix is restored for whatever is
            // drawn next.
            rc.PushModelMatrix(this.TCompleteMatrix);
            this.RenderCore(rc);
            rc.PopModelMatrix();

        }

        /// <summary>
        /// Empty by default; subclasses draw their geometry here in local coordinates.
        /// </summary>
        public override void RenderCore(RenderingContext rc)
        {
        }


        /// <summary>
        /// Same matrix handling as Render, but the draw color is not set here.
        /// </summary>
        public override void RenderForSelection(RenderingContext rc)
        {
            if (!(this.IsVisible)) { return; }

            rc.DisableTexture(0);

            rc.PushModelMatrix(this.TCompleteMatrix);
            this.RenderCore(rc);
            rc.PopModelMatrix();
        }

        /***********TRANSFORM PROPERTIES*************/
        public double AngleXX
        {
            // Without a transform, the angle reads as 0 and writes are ignored. Unlike the offset
            // setters, the angle and scale setters do not call ScheduleRedraw.
            get { if (this.HasTransform) { return (this.mTTransform.AngleXX); } else { return(0); } }

            set
            {
                if ((this.HasTransform)&&(value != this.mTTransform.AngleXX))  {
                    this.mTTransform.AngleXX = value;
                    this.TUpdateTranform();
                    this.NotifyPropertyChanged("AngleXX");
                }
            }
        }

        public double AngleYY
        {
            get { if (this.HasTransform) { return (this.mTTransform.AngleYY); } else { return (0); } }

            set
            {
                if ((this.HasTransform) && (value != this.mTTransform.AngleYY))
                {
                    this.mTTransform.AngleYY = value;
                    this.TUpdateTranform();
                    this.NotifyPropertyChanged("AngleYY");
                }
            }
        }

        public double AngleZZ
        {
            get { if (this.HasTransform) { return (this.mTTransform.AngleZZ); } else { return (0); } }

            set
            {
                if ((this.HasTransform) && (value != this.mTTransform.AngleZZ))
                {
                    this.mTTransform.AngleZZ = value;
                    // Here the notification is raised before the matrices are rebuilt, while the
                    // other angle and scale setters rebuild first.
                    this.NotifyPropertyChanged("AngleZZ");
                    this.TUpdateTranform();
                }
            }
        }

        public double ScaleX
        {
            // Without a transform, the scale reads as 1, the neutral factor, and writes are
            // ignored.
            get { if (this.HasTransform) { return (this.mTTransform.ScaleX); } else { return (1); } }

            set
            {
                if ((this.HasTransform) && (value != this.mTTransform.ScaleX))
                {
                    this.mTTransform.ScaleX = value;
                    this.TUpdateTranform();
                    this.NotifyPropertyChanged("ScaleX");
                }
            }
        }

        public double ScaleY
        {
            get { if (this.HasTransform) { return (this.mTTransform.ScaleY); } else { return (1); } }

            set
            {
                if ((this.HasTransform) && (value != this.mTTransform.ScaleY))
                {
                    this.mTTransform.ScaleY = value;
                    this.TUpdateTranform();
                    this.NotifyPropertyChanged("ScaleY");
                }
            }
        }

        public double ScaleZ
        {
            get { if (this.HasTransform) { return (this.mTTransform.ScaleZ); } else { return (1); } }

            set
            {
                if ((this.HasTransform) && (value != this.mTTransform.ScaleZ))
                {
                    this.mTTransform.ScaleZ = value;
                    this.TUpdateTranform();
                    this.NotifyPropertyChanged("ScaleZ");
                }
            }
        }
        /*******************************************/
    }
}
