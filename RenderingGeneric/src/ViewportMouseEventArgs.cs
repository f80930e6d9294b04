/*
 * Carries a mouse event's position in viewport and overlay coordinates, the pressed buttons and a
 * wheel amount.
 */
using System;
using CGeometrica;

namespace RenderingGeneric
{
    public class ViewportMouseEventArgs : EventArgs
    {
        /// <summary>
        /// Values are powers of two so buttons combine with |; the upper-case names are aliases
        /// with the same values.
        /// </summary>
        [FlagsAttribute]
        public enum BUTTON : int
        {
            None = 0,
            Left = 1,
            Right = 2, 
            Middle = 4,
            LEFT = Left,
            LEFT_BUTTON = Left,
            RIGHT = Right,
            MIDDLE = Middle,
        }
        public int WheelRoll = 0;
        public BUTTON Button;

        public CVector2 ViewportPoint;
        public CVector2 OverlayPoint;

        public ViewportMouseEventArgs(CVector2 viewportPoint, CVector2 overlayPoint, BUTTON button, int wheelRoll = 0)
        {
            Button = button;
            ViewportPoint = viewportPoint;
            OverlayPoint = overlayPoint;
            WheelRoll = wheelRoll;
        }
    }
}
