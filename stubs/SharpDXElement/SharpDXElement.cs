// Stand-in for SharpDXElement, the WPF element that shows a Direct3D 11 back buffer (not served by
// any registry). MonolithDX's MainWindow.xaml names it in clr-namespace RenderingEngineDX, assembly
// RenderingEngineDX, so RenderingEngineDX compiles this file in. Showing the back buffer needs a
// Direct3D device and is not rebuilt here; the element lays out and reports its size like any other.
using System;
using System.Windows;
using SharpDX.Toolkit.Graphics;

namespace RenderingEngineDX
{
    /// <summary>
    /// The viewport element: tells its size to the renderer and shows the back buffer it is given.
    /// </summary>
    public class SharpDXElement : FrameworkElement
    {
        /// <summary>
        /// Raised when the element's size has changed, so the renderer can resize its back buffer.
        /// </summary>
        public event EventHandler ResizeCompleted;

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (ResizeCompleted != null)
                ResizeCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shares the renderer's back buffer with WPF; that needs the Direct3D device.
        /// </summary>
        public void SetBackbuffer(RenderTarget2D backBuffer)
        {
            throw new NotSupportedException("SharpDXElement stand-in: no Direct3D back buffer can be shown here (DirectX needs Windows).");
        }

        /// <summary>
        /// Marks the shown back buffer as changed. With no back buffer there is nothing to redraw.
        /// </summary>
        public void InvalidateRendering()
        {
        }
    }
}
