/*
 * Implements a movable container that stacks its child controls in one column below a 10-pixel
 * black strip, with its top-right corner cut off by a diagonal. Adding a child, showing the panel
 * or resizing it re-runs the layout, and resizing also rebuilds the clipping region. Dragging with
 * the left mouse button moves the panel by the cursor's offset from where the button went down.
 * FitToControls sizes the height to the stacked children, using the same spacing as the layout.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace WinFormControlExtensions
{
    public class CFloatingPanel : ContainerControl
    {
        private System.ComponentModel.IContainer components = null;

        public CFloatingPanel()
        {
            InitializeComponent();
            BackColor = Color.FromArgb(255, 255, 255, 255);
            // Together with UserPaint this makes OnPaint the only painter, so no separate
            // background erase runs before it.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
        }
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            Rearrange();
        }
      
        /// <summary>
        /// Both are captured on mouse down: the cursor in screen coordinates and the panel's
        /// Location in its parent's coordinates.
        /// </summary>
        Point mdownpoint;
        Point location0;
 
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (Capture)
            {
                // New location is the starting location plus how far the cursor has moved on
                // screen. Example: down at screen (500,300) with location0 (100,50), cursor now at
                // (520,310), giving (120,60).
                Point c = PointToScreen(e.Location);
                c.X += location0.X - mdownpoint.X;
                c.Y += location0.Y - mdownpoint.Y;
                Location = c;
            
            }
        }
      
        protected override void OnMouseUp(MouseEventArgs e)
        {
            Capture = false;
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Positions are recorded for any button, but only the left button starts a drag
            // through Capture.
            mdownpoint = PointToScreen(e.Location);
            location0 = Location;
            if (e.Button == MouseButtons.Left)
            {
                Capture = true;
            }
        }
    
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle r = ClientRectangle;
            e.Graphics.FillRectangle(new SolidBrush(BackColor), r);
            // The 10-pixel strip painted here is the same band that Rearrange and FitToControls
            // leave clear at the top.
            r.Height = 10;
            e.Graphics.FillRectangle(new SolidBrush(Color.Black), r);
        }
        protected override void OnControlAdded(ControlEventArgs e)
        {
            Rearrange();
        }
        /// <summary>
        /// Each child is placed at x=1 with width Width-2, starting at y=10 and leaving a 1-pixel
        /// gap below each. Example: children 20 and 30 high land at y=10 and y=31.
        /// </summary>
        private void Rearrange()
        {
            int top = 10;
            for (int i = 0; i < Controls.Count; i++ )
            {
                Controls[i].Left = 1;
                Controls[i].Top = top;
                Controls[i].Width = Width - 2;
                top += Controls[i].Height + 1;
            }
        }
        public void FitToControls()
        {
            int h = 10;
            for (int i = 0; i < Controls.Count; i++)
            {
  
                h += Controls[i].Height + 1;
            }
            // The extra pixel adds a bottom margin. Example: children 20 and 30 high give
            // 10+21+31=62, so Height is 63.
            Height = h + 1;
        }
        /// <summary>
        /// Traces a closed polygon from (0,0) to (Width-10,0), then diagonally down to (Width,10),
        /// then around the other corners. The corner outside the diagonal falls outside the Region,
        /// so it is neither painted nor hit-tested.
        /// </summary>
        private void ResetRegion()
        {
            List<PointF> pts = new List<PointF>();
            List<byte> t = new List<byte>();
            pts.Add(new PointF(0, 0));
            t.Add((byte)(System.Drawing.Drawing2D.PathPointType.Start));
            pts.Add(new PointF(Width - 10, 0));
            t.Add((byte)(System.Drawing.Drawing2D.PathPointType.Line));
            pts.Add(new PointF(Width, 10));
            t.Add((byte)(System.Drawing.Drawing2D.PathPointType.Line));
            pts.Add(new PointF(Width, Height));
            t.Add((byte)(System.Drawing.Drawing2D.PathPointType.Line));
            pts.Add(new PointF(0, Height));
            t.Add((byte)(System.Drawing.Drawing2D.PathPointType.Line));
            pts.Add(new PointF(0, 0));
            t.Add((byte)(PathPointType.Line));
            GraphicsPath gp = new GraphicsPath(pts.ToArray(), t.ToArray(), FillMode.Alternate);
            Region = new Region(gp);
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ResetRegion();
            Rearrange();
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // floatingPanel
            // 
            this.Size = new System.Drawing.Size(278, 242);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
