using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CGeometrica;

namespace RenderingGeneric
{
    /// <summary>
    /// The surface a context draws on, in device units with y running up from the lower left
    /// corner, and the WPF overlay laid over it. The overlay canvas receives the mouse; its
    /// events come out here as viewport mouse events in viewport coordinates.
    /// </summary>
    public abstract class RenderingViewport
    {
        public double ViewportWidth;
        public double ViewportHeight;

        /// <summary>
        /// Published by the viewer after each frame: the 3D point and depth under the mouse.
        /// </summary>
        public CVector Mouse3D = new CVector();
        public double MouseViewportZ;

        /// <summary>
        /// Last mouse position on the overlay, in overlay units from the top left corner.
        /// </summary>
        public double MouseOverlayX;
        public double MouseOverlayY;

        public event EventHandler<ViewportMouseEventArgs> MouseDown;
        public event EventHandler<ViewportMouseEventArgs> MouseUp;
        public event EventHandler<ViewportMouseEventArgs> MouseMove;
        public event EventHandler<ViewportMouseEventArgs> MouseWheel;
        public event EventHandler SizeChanged;

        private MLOverlayManager viewOverlay;

        public RenderingViewport()
        {
        }

        /// <summary>
        /// Made on first use, so a viewport that is never shown with an overlay needs no WPF.
        /// </summary>
        public MLOverlayManager ViewOverlay
        {
            get
            {
                if (viewOverlay == null)
                {
                    viewOverlay = new MLOverlayManager();
                    viewOverlay.OverlayCanvas.MouseDown += OnMouseDownWPF;
                    viewOverlay.OverlayCanvas.MouseUp += OnMouseUpWPF;
                    viewOverlay.OverlayCanvas.MouseMove += OnMouseMoveWPF;
                    viewOverlay.OverlayCanvas.MouseWheel += OnMouseWheelWPF;
                }
                return viewOverlay;
            }
        }

        public double OverlayWidth { get { return ViewOverlay.OverlayCanvas.ActualWidth; } }
        public double OverlayHeight { get { return ViewOverlay.OverlayCanvas.ActualHeight; } }

        public double ScaleXFromDevice { get { return OverlayWidth / ViewportWidth; } }
        public double ScaleYFromDevice { get { return OverlayHeight / ViewportHeight; } }
        public double ScaleXtoDevice { get { return ViewportWidth / OverlayWidth; } }
        public double ScaleYtoDevice { get { return ViewportHeight / OverlayHeight; } }

        public virtual CVector2 ViewportToOvelray(CVector2 viewportPoint)
        {
            return new CVector2(viewportPoint.x * ScaleXFromDevice, OverlayHeight - (viewportPoint.y * ScaleYFromDevice));
        }

        public virtual CVector2 OverlayToViewport(CVector2 overlayPoint)
        {
            return new CVector2(overlayPoint.x * ScaleXtoDevice, ViewportHeight - (overlayPoint.y * ScaleYtoDevice));
        }

        protected virtual void OnSizeChanged(double w, double h)
        {
            if (SizeChanged != null)
                SizeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes text on the overlay at the screen position of the 3D point p seen by camera.
        /// </summary>
        public void DrawTextWithBorder(string text, CVector p, Viewer camera, Brush borderbrush = null, double maxwidth = 500000, Brush brush = null, double size = -1, Typeface font = null)
        {
            CVector s = new CVector();
            camera.Project(ref s, ref p);
            CVector2 o = ViewportToOvelray(new CVector2(s.x, s.y));
            ViewOverlay.DrawTextWithBorder(text, new Point(o.x, o.y), borderbrush, maxwidth, brush, size, font);
        }

        private ViewportMouseEventArgs MakeArgs(MouseEventArgs e, ViewportMouseEventArgs.BUTTON button, int wheelRoll)
        {
            Point p = e.GetPosition(ViewOverlay.OverlayCanvas);
            MouseOverlayX = p.X;
            MouseOverlayY = p.Y;
            CVector2 overlayPoint = new CVector2(p.X, p.Y);
            return new ViewportMouseEventArgs(OverlayToViewport(overlayPoint), overlayPoint, button, wheelRoll);
        }

        private static ViewportMouseEventArgs.BUTTON PressedButtons(MouseEventArgs e)
        {
            ViewportMouseEventArgs.BUTTON b = ViewportMouseEventArgs.BUTTON.None;
            if (e.LeftButton == MouseButtonState.Pressed) b |= ViewportMouseEventArgs.BUTTON.Left;
            if (e.RightButton == MouseButtonState.Pressed) b |= ViewportMouseEventArgs.BUTTON.Right;
            if (e.MiddleButton == MouseButtonState.Pressed) b |= ViewportMouseEventArgs.BUTTON.Middle;
            return b;
        }

        private static ViewportMouseEventArgs.BUTTON ChangedButton(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) return ViewportMouseEventArgs.BUTTON.Left;
            if (e.ChangedButton == MouseButton.Right) return ViewportMouseEventArgs.BUTTON.Right;
            if (e.ChangedButton == MouseButton.Middle) return ViewportMouseEventArgs.BUTTON.Middle;
            return ViewportMouseEventArgs.BUTTON.None;
        }

        /// <summary>
        /// A move carries every button held down; press and release carry the button that
        /// changed.
        /// </summary>
        public void OnMouseMoveWPF(object sender, MouseEventArgs e)
        {
            ViewportMouseEventArgs args = MakeArgs(e, PressedButtons(e), 0);
            if (MouseMove != null) MouseMove(this, args);
        }

        public void OnMouseDownWPF(object sender, MouseButtonEventArgs e)
        {
            ViewportMouseEventArgs args = MakeArgs(e, ChangedButton(e), 0);
            if (MouseDown != null) MouseDown(this, args);
        }

        public void OnMouseUpWPF(object sender, MouseButtonEventArgs e)
        {
            ViewportMouseEventArgs args = MakeArgs(e, ChangedButton(e), 0);
            if (MouseUp != null) MouseUp(this, args);
        }

        public void OnMouseWheelWPF(object sender, MouseWheelEventArgs e)
        {
            ViewportMouseEventArgs args = MakeArgs(e, PressedButtons(e), e.Delta);
            if (MouseWheel != null) MouseWheel(this, args);
        }
    }
}
