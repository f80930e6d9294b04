using System;
using System.Collections.Generic;
using System.ComponentModel;
using CGeometrica;
using RenderingGeneric;

namespace MonolithCore
{
    /// <summary>
    /// 3D handle that owns a set of manipulators (grips). The manipulators are child nodes, so
    /// their local offsets live in the gizmo's frame; every change of one of them is handed to
    /// OnManipulatorChanged. Dragging the gizmo itself moves all manipulators together when
    /// canDragManipulators is set, otherwise it moves the gizmo's own offset.
    /// </summary>
    public class CGizmoBase : CVisual3dBaseWithTransform
    {
        #region FIELDS

        protected List<CManipulator> manipulators = new List<CManipulator>();
        protected bool canDragManipulators = true;
        /// <summary>
        /// True while a drag of the gizmo moves all manipulators one after the other.
        /// </summary>
        protected bool draggingManipulators = false;
        private bool manipulatorVisibility = true;
        private CManipulator selectedManipulator = null;
        private bool isActive = false;
        private CVector lastDragGlobal = new CVector();

        /// <summary>
        /// Only one gizmo is active at a time; activating one deactivates the previous.
        /// </summary>
        private static CGizmoBase activeGizmo = null;

        #endregion

        public CGizmoBase(RenderingContext rc, int selPass, bool hasTransform)
            : base(rc, selPass, hasTransform)
        {
        }

        #region MANIPULATORS

        /// <summary>
        /// Creates a point grip at the local position p. The position is set before the grip is
        /// hooked up, so OnManipulatorChanged is not called while the gizmo is still adding its
        /// grips.
        /// </summary>
        public CPointGrip AddGrip(CVector p, string name, int pass)
        {
            CPointGrip grip = new CPointGrip(name, RContext, pass);
            grip.OffsetLocal = p;
            AddManipulator(grip);
            return grip;
        }

        public CManipulator AddManipulator(CManipulator m)
        {
            if (m == null) return null;
            if (manipulators.Contains(m)) return m;

            m.TParent = this;
            m.IsVisible = IsVisible && manipulatorVisibility;
            m.PropertyChanged += new PropertyChangedEventHandler(manipulator_PropertyChanged);
            m.MouseDownEvent += manipulator_MouseDownEvent;
            manipulators.Add(m);

            ScheduleRedraw();
            return m;
        }

        /// <summary>
        /// Detaches the manipulator and takes it out of selection.
        /// </summary>
        public void RemoveManipulator(CManipulator m)
        {
            if (m == null) return;
            if (!manipulators.Contains(m)) return;

            m.PropertyChanged -= new PropertyChangedEventHandler(manipulator_PropertyChanged);
            m.MouseDownEvent -= manipulator_MouseDownEvent;
            manipulators.Remove(m);
            m.TParent = null;
            m.UnregisterSelectable();

            if (selectedManipulator == m) SelectedManipulator = null;

            ScheduleRedraw();
        }

        public void ClearManipulators()
        {
            while (manipulators.Count != 0)
            {
                CManipulator m = manipulators[0];
                m.Clear();
                RemoveManipulator(m);
            }
        }

        void manipulator_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnManipulatorChanged(sender as CManipulator, e);
        }

        void manipulator_MouseDownEvent(CVisual3dBase sender, SelectableMouse3dEvent e)
        {
            SelectedManipulator = sender as CManipulator;
        }

        /// <summary>
        /// Called for every property change of one of the manipulators. Does nothing here.
        /// </summary>
        public virtual void OnManipulatorChanged(CManipulator grip, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The manipulator pressed last, null when none or when it was removed.
        /// </summary>
        public CManipulator SelectedManipulator
        {
            get { return selectedManipulator; }
            set
            {
                selectedManipulator = value;
                NotifyPropertyChanged("SelectedManipulator");
            }
        }

        /// <summary>
        /// Manipulators show only while both this and the gizmo itself are visible.
        /// </summary>
        public bool ManipulatorVisibility
        {
            get { return manipulatorVisibility; }
            set
            {
                manipulatorVisibility = value;
                UpdateManipulatorVisibility();
                NotifyPropertyChanged("ManipulatorVisibility");
            }
        }

        protected void UpdateManipulatorVisibility()
        {
            foreach (CManipulator m in manipulators)
            {
                m.IsVisible = IsVisible && manipulatorVisibility;
            }
        }

        #endregion

        #region VISIBILITY AND ACTIVATION

        public override bool IsVisible
        {
            get
            {
                return base.IsVisible;
            }
            set
            {
                base.IsVisible = value;
                UpdateManipulatorVisibility();
            }
        }

        public override bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive == value) return;
                isActive = value;
                if (isActive)
                {
                    if (activeGizmo != null && activeGizmo != this) activeGizmo.IsActive = false;
                    activeGizmo = this;
                }
                else if (activeGizmo == this)
                {
                    activeGizmo = null;
                }
                NotifyPropertyChanged("IsActive");
                ScheduleRedraw();
            }
        }

        #endregion

        #region DRAGGING

        public override bool StartDragging(SelectableMouse3dEvent e, CDragInfo drag)
        {
            bool started = base.StartDragging(e, drag);
            lastDragGlobal = drag.mousedownGlobal;
            return started;
        }

        /// <summary>
        /// With canDragManipulators every manipulator is shifted by the movement of the mouse on
        /// the drag plane since the last move; the gizmo's own offset stays.
        /// </summary>
        public override void Drag(SelectableMouse3dEvent e, CDragInfo drag)
        {
            if (!canDragManipulators)
            {
                base.Drag(e, drag);
                return;
            }

            CVector hit = new CVector();
            if (!e.Camera.MouseRay.Intersect(drag.dragPlane, ref hit)) return;

            CVector delta = hit - lastDragGlobal;
            lastDragGlobal = hit;

            draggingManipulators = true;
            foreach (CManipulator m in manipulators)
            {
                m.OffsetGlobal = m.OffsetGlobal + delta;
            }
            draggingManipulators = false;

            ScheduleRedraw();
        }

        #endregion

        #region RENDERING

        public override void Render(RenderingContext rc)
        {
            base.Render(rc);

            if (!IsVisible || !manipulatorVisibility) return;

            foreach (CManipulator m in manipulators)
            {
                m.Render(rc);
            }
        }

        public override void RenderOverlay(MLOverlayManager v, RenderingContext rc)
        {
            base.RenderOverlay(v, rc);

            foreach (CManipulator m in manipulators)
            {
                m.RenderOverlay(v, rc);
            }
        }

        #endregion

        #region LIFECYCLE

        public override void Clear()
        {
            ClearManipulators();
            base.Clear();
        }

        private bool disposed = false;
        protected override void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                ClearManipulators();
                if (activeGizmo == this) activeGizmo = null;
            }

            disposed = true;
            base.Dispose(disposing);
        }

        #endregion
    }
}
