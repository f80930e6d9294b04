/*
 * A mouse-pickable object registers itself with the rendering context's SelectionEngine under a
 * selection pass when built with a non-null context. Subclasses draw themselves in
 * RenderForSelection and override the mouse handlers. Mouse-over and capture state is read from
 * and written to the shared SelectionEngine, compared by reference. Dispose unregisters the object
 * from that engine.
 */
using System;

namespace RenderingGeneric {

    //
    // Summary:
    //     Something that can be selected by mouse. Use it to make highlight, which is
    //     more usefull
    public abstract class Selectable : ISelectable, IDisposable {
       
        /// <summary>
        /// With a null context nothing is registered and SelectionEngine stays null. In that case
        /// UnregisterSelectable and Dispose do nothing.
        /// </summary>
        public Selectable(RenderingContext rc, int _selectionPass) {
            if (rc != null) {
                selectionEngine = rc.SelectionEngine;
                // The engine is given the pass number directly. The SelectionPass property is not
                // set here and keeps int.MinValue unless assigned.
                selectionEngine.MakeSelectable(this, _selectionPass);
            }
        }

        /// <summary>
        /// called for regular  rendering - should not occlude any other objects
        /// </summary>
        public abstract void RenderForSelection(RenderingContext rc);

        private SelectionEngine selectionEngine = null;

        public SelectionEngine SelectionEngine {
            get { return selectionEngine; }
        }

        public void UnregisterSelectable() {
            if (this.SelectionEngine != null) {
                this.SelectionEngine.UnregisterSelectable(this);
            }
        }

        /// <summary>
        /// Starts at int.MinValue, so an object whose pass is never assigned sorts before every
        /// assigned pass.
        /// </summary>
        private int mSelectionPass = int.MinValue;

        /// <summary>
        /// pass id for easy sorting. lower pass numbers come first
        /// </summary>
        public int SelectionPass {
            get {
                return mSelectionPass;
            }
            set {
                mSelectionPass = value;
            }
        }

        private uint mSelectionID = 0;

        /// <summary>
        /// number ID of this object as visible in selection rendering pass. null poitner is 0
        /// </summary>
        public uint SelectionID {
            get {
                return mSelectionID;
            }
            set {
                mSelectionID = value;
            }
        }

        private bool mIsSelectable = true;

        /// <summary>
        /// object can be made visible to selection process
        /// </summary>
        public virtual bool IsSelectable {
            get {
                return mIsSelectable;
            }
            set {
                mIsSelectable = value;
            }
        }

        private bool mIsMouseOver = false;

        public virtual bool IsMouseOver {
            get {
                return mIsMouseOver;
            }
            set {
                mIsMouseOver = value;
            }
        }

        /// <summary>
        /// True only while the engine's MouseOver is this same instance. This is separate from the
        /// IsMouseOver flag, which is stored locally.
        /// </summary>
        public virtual bool IsUnderMouse {
            get {
                return SelectionEngine.MouseOver == this;
            }
        }

        public virtual bool IsCapturingMouse {

            get {
                return SelectionEngine.MouseCapture == this;
            }
            // Setting true takes capture even if another object holds it. Setting false clears
            // capture only if this object is the holder, so releasing never steals capture from
            // someone else.
            set {
                if (value) {
                    SelectionEngine.MouseCapture = this;
                } else {
                    if (SelectionEngine.MouseCapture == this) {
                        SelectionEngine.MouseCapture = null;
                    }
                }
            }
        }

        /// <summary>
        /// The base handler returns false and does nothing else.
        /// </summary>
        public virtual bool MouseMove(SelectableMouse3dEvent e) {
            return false;
        }

        public virtual void MouseEnter() {
        }

        public virtual void MouseLeave() {

        }

        public virtual bool MouseDown(SelectableMouse3dEvent e) {
            return false;
        }

        public virtual void MouseUp(SelectableMouse3dEvent e) {

        }

        public virtual void MouseClick(SelectableMouse3dEvent e) {

        }

        private bool disposed;

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated Dispose calls unregister only once.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    UnregisterSelectable();
                }
                disposed = true;
            }
        }
    }
}
