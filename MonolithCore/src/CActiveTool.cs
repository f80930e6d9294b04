using System;
using System.ComponentModel;
using CGeometrica;
using RenderingGeneric;

namespace MonolithCore
{
    /// <summary>
    /// Tool that takes the viewport's mouse before selection and camera do. One tool is current
    /// at a time; the viewer renders it and hands it each mouse event through the static calls,
    /// and a tool that returns true keeps the event for itself.
    /// </summary>
    public class CActiveTool : INotifyPropertyChanged
    {
        #region CURRENT TOOL

        private static CActiveTool current = null;

        /// <summary>
        /// Null when no tool is active; the viewer then works as usual.
        /// </summary>
        public static CActiveTool Current
        {
            get { return current; }
            set
            {
                if (current == value) return;
                if (current != null) current.Deactivate();
                current = value;
                RenderingContext.SScheduleRedraw();
            }
        }

        public static void RenderCurrent(RenderingContext rc)
        {
            if (current == null) return;
            current.Render(rc);
        }

        public static bool MouseDown(Viewer camera, ViewportMouseEventArgs e)
        {
            if (current == null) return false;
            return current.OnMouseDown(camera, e);
        }

        public static bool MouseMove(Viewer camera, ViewportMouseEventArgs e)
        {
            if (current == null) return false;
            return current.OnMouseMove(camera, e);
        }

        public static bool MouseUp(Viewer camera, ViewportMouseEventArgs e)
        {
            if (current == null) return false;
            return current.OnMouseUp(camera, e);
        }

        public static bool MouseWheel(Viewer camera, ViewportMouseEventArgs e)
        {
            if (current == null) return false;
            return current.OnMouseWheel(camera, e);
        }

        #endregion

        #region TOOL

        /// <summary>
        /// Called when another tool, or none, becomes current.
        /// </summary>
        protected virtual void Deactivate()
        {
        }

        public virtual void Render(RenderingContext rc)
        {
        }

        public virtual bool OnMouseDown(Viewer camera, ViewportMouseEventArgs e)
        {
            return false;
        }

        public virtual bool OnMouseMove(Viewer camera, ViewportMouseEventArgs e)
        {
            return false;
        }

        public virtual bool OnMouseUp(Viewer camera, ViewportMouseEventArgs e)
        {
            return false;
        }

        public virtual bool OnMouseWheel(Viewer camera, ViewportMouseEventArgs e)
        {
            return false;
        }

        #endregion

        #region INOTIFYPROPERTYCHANGED

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
