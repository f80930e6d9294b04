/*
 * Draws a TabControl by hand: the whole client area is filled with one configurable colour, then
 * each tab header is painted as a flat rectangle holding its page's text. The constructor turns on
 * user painting and double buffering, so OnPaint replaces the system drawing. Setting BGColor
 * invalidates the control, so the new colour shows on the next paint.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WinFormControlExtensions
{
    public class CTabPanel : TabControl
    {
        private System.ComponentModel.IContainer components = null;
        private Color backcolor = Color.White;
        public CTabPanel()
        {
            InitializeComponent();

            // UserPaint makes OnPaint draw every pixel. AllPaintingInWmPaint moves background
            // erasing into the paint pass, and ResizeRedraw repaints the whole control on each
            // resize.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }
        public Color BGColor
        {
            get
            {
                return backcolor;
            }
            set
            {
                backcolor = value;
                Invalidate();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            pevent.Graphics.FillRectangle(new SolidBrush(backcolor), this.ClientRectangle);
            base.OnPaintBackground(pevent);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The full client area is filled before the headers are drawn, so the strip around and
            // behind the tab headers shows BGColor.
            e.Graphics.FillRectangle(new SolidBrush(backcolor), this.ClientRectangle);
            DrawControl(e.Graphics);
        }

        private void DrawControl(Graphics g)
        {
            if (!Visible)
                return;

            for (int i = 0; i < TabCount; i++)
            {
                DrawTab(g, TabPages[i], i);
            }
        }

        private void DrawTab(Graphics g, TabPage tabPage, int nIndex)
        {
            Rectangle recBounds = this.GetTabRect(nIndex);
            RectangleF tabTextArea = (RectangleF)this.GetTabRect(nIndex);

            bool bSelected = (this.SelectedIndex == nIndex);

            Point cp = this.PointToClient(Cursor.Position);
            // Hover takes precedence over selection. The cursor is read at paint time, so a tab
            // under the pointer is GhostWhite even when selected; the selected tab otherwise uses
            // its page's BackColor, and every other tab is gray.
            if (recBounds.Contains(cp))
            {
                g.FillRectangle(new SolidBrush(Color.GhostWhite), recBounds);
            }
            else if (bSelected)
            {
                g.FillRectangle(new SolidBrush(tabPage.BackColor), recBounds);
            }
            else
            {
                g.FillRectangle(Brushes.Gray, recBounds);
            }
            // The text is laid out inside the header rectangle from its top-left corner in the
            // control's Font, without centring.
            g.DrawString(tabPage.Text, Font, Brushes.Black, tabTextArea);
        }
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
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }




}
