using System;
using CGeometrica;
using CSerializer;
using RenderingGeneric;

namespace MonolithCore
{
    /// <summary>
    /// Wire box between two corners that carries its own rigid transform. Dragging it moves the
    /// translation of that transform; the corners are given in the transformed frame and only
    /// set by SetDimensions.
    /// </summary>
    public class C3dControlBoxSized : CVisual3dBaseWithTransform, ICFileSerializable
    {
        [CFileSerializableAttr]
        private CVector p0 = new CVector(0, 0, 0);
        [CFileSerializableAttr]
        private CVector p1 = new CVector(1, 1, 1);

        public C3dControlBoxSized(RenderingContext rc, int selPass)
            : base(rc, selPass, true)
        {
        }

        /// <summary>
        /// Saved with the box, so a loaded layer keeps its placement.
        /// </summary>
        [CFileSerializableAttr]
        public override CRigidTransform TTransform
        {
            get
            {
                return base.TTransform;
            }
            set
            {
                base.TTransform = value;
            }
        }

        public void SetDimensions(CVector _p0, CVector _p1)
        {
            p0 = _p0;
            p1 = _p1;
            ScheduleRedraw();
        }

        /// <summary>
        /// Copies corners and transform; the other box keeps its own parent.
        /// </summary>
        public void CloneTo(C3dControlBoxSized _other)
        {
            _other.SetDimensions(p0, p1);
            TTransform.CloneTo(_other.TTransform);
            _other.TUpdateTranform();
        }

        public override void RenderCore(RenderingContext rc)
        {
            rc.Draw.BeginLines();
            rc.Draw.Vertex(p0.x, p0.y, p0.z);
            rc.Draw.Vertex(p1.x, p0.y, p0.z);

            rc.Draw.Vertex(p1.x, p0.y, p0.z);
            rc.Draw.Vertex(p1.x, p1.y, p0.z);

            rc.Draw.Vertex(p1.x, p1.y, p0.z);
            rc.Draw.Vertex(p0.x, p1.y, p0.z);

            rc.Draw.Vertex(p0.x, p1.y, p0.z);
            rc.Draw.Vertex(p0.x, p0.y, p0.z);

            rc.Draw.Vertex(p0.x, p0.y, p1.z);
            rc.Draw.Vertex(p1.x, p0.y, p1.z);

            rc.Draw.Vertex(p1.x, p0.y, p1.z);
            rc.Draw.Vertex(p1.x, p1.y, p1.z);

            rc.Draw.Vertex(p1.x, p1.y, p1.z);
            rc.Draw.Vertex(p0.x, p1.y, p1.z);

            rc.Draw.Vertex(p0.x, p1.y, p1.z);
            rc.Draw.Vertex(p0.x, p0.y, p1.z);

            rc.Draw.Vertex(p0.x, p0.y, p0.z);
            rc.Draw.Vertex(p0.x, p0.y, p1.z);

            rc.Draw.Vertex(p1.x, p0.y, p0.z);
            rc.Draw.Vertex(p1.x, p0.y, p1.z);

            rc.Draw.Vertex(p1.x, p1.y, p0.z);
            rc.Draw.Vertex(p1.x, p1.y, p1.z);

            rc.Draw.Vertex(p0.x, p1.y, p0.z);
            rc.Draw.Vertex(p0.x, p1.y, p1.z);
            rc.Draw.End();
        }

        #region ICFileSerializable

        public virtual void Serialize(CRasterFileChunkGroup _parent)
        {
        }

        /// <summary>
        /// The transform has been read in place by now; its matrices are pushed down to the box
        /// and its children.
        /// </summary>
        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
            TUpdateTranform();
            ScheduleRedraw();
        }

        #endregion
    }
}
