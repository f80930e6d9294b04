/*
 * Wraps a SharpDXElement as a generic rendering viewport, copying its actual size when constructed
 * and again after each completed resize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using CGeometrica;
using System.IO.Packaging;


namespace RenderingEngineDX
{
    public class DXViewport : RenderingGeneric.RenderingViewport
    {
        public SharpDXElement DXElement;

        public DXViewport(SharpDXElement control)
        {
            DXElement = control;

            this.ViewportWidth = DXElement.ActualWidth;
            this.ViewportHeight = DXElement.ActualHeight;

            // Size is re-read only when a resize completes, not during intermediate size changes.
            DXElement.ResizeCompleted += DXElement_ResizeCompleted;
        }

        void DXElement_ResizeCompleted(object sender, EventArgs e)
        {
            this.ViewportWidth = DXElement.ActualWidth;
            this.ViewportHeight = DXElement.ActualHeight;
            // OnSizeChanged runs after both dimensions are updated, so handlers see the new size.
            OnSizeChanged(this.ViewportWidth, this.ViewportHeight);
        }
    }
}
