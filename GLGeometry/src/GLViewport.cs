/*
 * Keeps the viewport size equal to the GLControl's Width and Height, read at construction and
 * again on each SizeChanged event. Converts points between viewport and overlay coordinates by
 * scaling them and flipping the y axis.
 */
using System;
using System.Drawing.Imaging;

using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using CGeometrica;

using RenderingGeneric;

namespace GLGeometry {
    public class GLViewport : RenderingViewport {
        GLControl GLControl;

        public GLViewport(GLControl glcontrol) {
            GLControl = glcontrol;
            
            ViewportWidth = GLControl.Width;
            ViewportHeight = GLControl.Height;

            GLControl.SizeChanged += new EventHandler(GLControl_SizeChanged);
        }

        public override CVector2 ViewportToOvelray(CVector2 viewportPoint) {
            // Because y is flipped, a viewport y of 0 maps to OverlayHeight.
            return new CVector2(viewportPoint.x * ScaleXFromDevice, OverlayHeight-(viewportPoint.y * ScaleYFromDevice));
        }

        public override CVector2 OverlayToViewport(CVector2 overlayPoint) {
            return new CVector2(overlayPoint.x * ScaleXtoDevice, ViewportHeight - (overlayPoint.y * ScaleYtoDevice));
        }

        void GLControl_SizeChanged(object sender, EventArgs e) { 
            ViewportWidth = GLControl.Width;
            ViewportHeight = GLControl.Height;
        }

    }
}
