using System.Collections.Generic;
using CGeometrica;

namespace RenderingGeneric
{
    /// <summary>
    /// Keeps the selectables by selection pass, picks the one under the mouse once per frame and
    /// hands the viewport mouse events to it. The renderer draws the picking.
    /// </summary>
    public abstract class SelectionEngine
    {
        private RenderingContext context;

        /// <summary>
        /// Sorted by pass, so lower pass numbers are picked first.
        /// </summary>
        public SortedDictionary<int, SelectablePass> Selectables = new SortedDictionary<int, SelectablePass>();

        /// <summary>
        /// Mouse position of the last pick (z = depth 0..1 on a hit, else 0) and the 3D point of
        /// the last hit.
        /// </summary>
        public CVector Mouse2D = new CVector();
        public CVector Mouse3D = new CVector();

        /// <summary>
        /// 0 is kept for "no object", so the first ID given out is 1.
        /// </summary>
        private uint lastSelectionID = 0;

        private ISelectable mouseOver = null;
        private ISelectable mouseCapture = null;
        private ISelectable mouseDownTarget = null;

        public SelectionEngine(RenderingContext _context)
        {
            context = _context;
        }

        public RenderingContext Context
        {
            get { return context; }
        }

        /// <summary>
        /// Draws one selectable with its ID as colour.
        /// </summary>
        public abstract void RenderSelectable(ISelectable s);

        /// <summary>
        /// Returns the selectable of the given pass under (x, y), or null; on a hit Mouse3D holds
        /// the picked point.
        /// </summary>
        public abstract ISelectable Pick(int _selectionclass, double x, double y, double pickwidth, double pickheight, Viewer camera);

        public abstract SelectablePass CreateSelectablePass();

        /// <summary>
        /// Gives s a new ID and files it under _pass, creating the pass on first use.
        /// </summary>
        public virtual void MakeSelectable(ISelectable s, int _pass)
        {
            SelectablePass pass;
            if (!Selectables.TryGetValue(_pass, out pass))
            {
                pass = CreateSelectablePass();
                Selectables[_pass] = pass;
            }
            s.SelectionPass = _pass;
            s.SelectionID = ++lastSelectionID;
            pass.Add(s);
        }

        public virtual void UnregisterSelectable(ISelectable s)
        {
            SelectablePass pass;
            if (Selectables.TryGetValue(s.SelectionPass, out pass))
                pass.Remove(s);
            if (mouseOver == s) MouseOver = null;
            if (mouseCapture == s) mouseCapture = null;
            if (mouseDownTarget == s) mouseDownTarget = null;
        }

        /// <summary>
        /// The selectable under the mouse. A change tells the old one it was left and the new one
        /// it was entered.
        /// </summary>
        public ISelectable MouseOver
        {
            get { return mouseOver; }
            set
            {
                if (mouseOver == value) return;
                ISelectable old = mouseOver;
                mouseOver = value;
                if (old != null)
                {
                    old.IsMouseOver = false;
                    old.MouseLeave();
                }
                if (mouseOver != null)
                {
                    mouseOver.IsMouseOver = true;
                    mouseOver.MouseEnter();
                }
                context.ScheduleRedraw();
            }
        }

        /// <summary>
        /// While set, every mouse event goes to this selectable, whatever lies under the mouse.
        /// </summary>
        public ISelectable MouseCapture
        {
            get { return mouseCapture; }
            set { mouseCapture = value; }
        }

        /// <summary>
        /// Picks the passes in ascending order and keeps the first hit as MouseOver.
        /// </summary>
        public virtual void SUpdatePick(double x, double y, double pickwidth, double pickheight, Viewer camera)
        {
            Mouse2D = new CVector(x, y, 0);
            ISelectable hit = null;
            foreach (int pass in Selectables.Keys)
            {
                hit = Pick(pass, x, y, pickwidth, pickheight, camera);
                if (hit != null) break;
            }
            MouseOver = hit;
        }

        /// <summary>
        /// The event for a selectable: the camera's mouse follows the event point so its mouse
        /// ray is current, and the 3D point is the last picked one.
        /// </summary>
        protected SelectableMouse3dEvent MakeEvent(ViewportMouseEventArgs e, Viewer camera)
        {
            camera.Mouse2d.x = e.ViewportPoint.x;
            camera.Mouse2d.y = e.ViewportPoint.y;
            return new SelectableMouse3dEvent(e, camera, Mouse3D);
        }

        /// <summary>
        /// True when a selectable took the press.
        /// </summary>
        public virtual bool SMouseDown(ViewportMouseEventArgs e, Viewer camera)
        {
            ISelectable target = mouseCapture != null ? mouseCapture : mouseOver;
            mouseDownTarget = target;
            if (target == null) return false;
            return target.MouseDown(MakeEvent(e, camera));
        }

        /// <summary>
        /// True when a selectable took the move, so the camera must not move with it.
        /// </summary>
        public virtual bool SMouseMove(ViewportMouseEventArgs e, Viewer camera)
        {
            ISelectable target = mouseCapture != null ? mouseCapture : mouseOver;
            SelectableMouse3dEvent ev = MakeEvent(e, camera);
            if (target == null) return false;
            return target.MouseMove(ev);
        }

        /// <summary>
        /// A release over the selectable that took the press is also a click on it.
        /// </summary>
        public virtual void SMouseUp(ViewportMouseEventArgs e, Viewer camera)
        {
            ISelectable target = mouseCapture != null ? mouseCapture : mouseOver;
            ISelectable pressed = mouseDownTarget;
            mouseDownTarget = null;
            SelectableMouse3dEvent ev = MakeEvent(e, camera);
            if (target == null) return;
            target.MouseUp(ev);
            if (target == pressed)
                target.MouseClick(ev);
        }
    }
}
