/*
 * Lets a borderless form still be dragged and resized. A strip NCBar pixels wide on the left acts
 * as the caption, and a band NCBorder pixels thick acts as the resize edges. WndProc answers the
 * hit-test query with the HT codes below, so Windows performs the move and resize itself. The
 * layout handler fills the rest of the form with ClientPanel and stacks the minimize, maximize and
 * close buttons at the bottom of the strip. Changing NCBar or NCBorder repaints the form and
 * reruns that layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinFormControlExtensions
{
    public partial class SimplerForm : Form
    {
        /// <summary>
        /// Hit-test codes that WndProc returns to tell Windows which part of the window lies under
        /// the pointer.
        /// </summary>
        private const int HTCLIENT = 1;
        private const int HTCAPTION = 2;
        private const int HTLEFT = 10;
        private const int HTRIGHT = 11;
        private const int HTTOP = 12;
        private const int HTTOPLEFT = 13;
        private const int HTTOPRIGHT = 14;
        private const int HTBOTTOM = 15;
        private const int HTBOTTOMLEFT = 16;
        private const int HTBOTTOMRIGHT = 17;

        protected bool IsRresizing;
        protected bool closeButtonCloses = true;
        private System.Windows.Forms.FormWindowState SButtonPreState;
        private System.Drawing.Point SButtonCursorLocation = new System.Drawing.Point(0, 0);
        private int m_ncbar = 18;
        private int m_ncborder = 2;
        public SimplerForm()
        {
            InitializeComponent();
            AllowTransparency = true;

            this.Layout += new LayoutEventHandler(SimplerForm_Layout);
        }

        /// <summary>
        /// At the designer size of 467 by 384, with NCBar 18 and NCBorder 2, the buttons land at y
        /// 328, 346 and 364, and the panel covers 447 by 380 starting at (18, 2). BringToFront
        /// keeps the buttons above the panel.
        /// </summary>
        void SimplerForm_Layout(object sender, LayoutEventArgs e)
        {
            buttonMin.Location = new System.Drawing.Point(1, Height-54-NCBorder);
            buttonmax.Location = new System.Drawing.Point(1, Height - 36-NCBorder);
            buttonKill.Location = new System.Drawing.Point(1, Height - 18-NCBorder);


            buttonMin.BringToFront();
            buttonmax.BringToFront();
            buttonKill.BringToFront();

            ClientPanel.Location = new Point(NCBar, NCBorder);
            ClientPanel.Size = new Size(Width - NCBar - NCBorder, Height - 2 * NCBorder);
        }

        public bool CloseButtonCloses { get { return closeButtonCloses; } set { closeButtonCloses = value; } }
        protected override void OnResizeBegin(EventArgs e)
        {
            IsRresizing = true;

        }
        /// <summary>
        /// Repaints only when the window state differs from the one last seen, such as after
        /// minimizing or maximizing.
        /// </summary>
        protected override void OnClientSizeChanged(EventArgs e)
        {
            if (SButtonPreState != WindowState)
            {
                SButtonPreState = WindowState;
                Invalidate();

            }
        }
        private void buttonKill_MouseClick(object sender, MouseEventArgs e)
        {
            if (closeButtonCloses)
                Close();
        }

        private void buttonMin_MouseClick(object sender, MouseEventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Toggles between maximized and normal and swaps the button image to match the new state.
        /// </summary>
        private void buttonmax_MouseClick(object sender, MouseEventArgs e)
        {
            if (WindowState != FormWindowState.Maximized)
            {
                WindowState = FormWindowState.Maximized;
                buttonmax.BackgroundImage = Properties.Resources.iconresskull;
            }
            else
            {
                WindowState = FormWindowState.Normal;
                buttonmax.BackgroundImage = Properties.Resources.iconmaxskull;
            }
        }

        public int NCBorder { get { return m_ncborder; } set { m_ncborder = value; this.Invalidate(); this.PerformLayout(); } }
        public int NCBar { get { return m_ncbar; } set { m_ncbar = value; this.Invalidate(); this.PerformLayout(); } }

        protected override void OnResizeEnd(EventArgs e)
        {
            IsRresizing = false;
            PerformLayout();
            Invalidate();
        }
        /// <summary>
        /// Lays out again once the form is shown, so the buttons and panel follow its final size.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            PerformLayout();
        }
        protected override void WndProc(ref Message m)
        {
            int mMsg = m.Msg;
            // The one message answered here never reaches base.WndProc; every other message goes
            // to it.
            if (mMsg == 0x84)
            {


                // LParam carries the pointer in screen coordinates packed into one int. Point(int)
                // takes x from the low 16 bits and y from the high 16 bits, and PointToClient
                // makes the point form-relative.
                Point p = FindForm().PointToClient(new Point(unchecked((int)m.LParam.ToInt64())));
                int x = p.X, y = p.Y;
                // Along the top and bottom bands, the corners reach NCBar pixels in from each
                // side. With Width 467, NCBar 18 and NCBorder 2: (10, 1) is top-left, (460, 1) is
                // top-right, (1, 100) is the left edge, (10, 100) is the caption and (200, 100) is
                // the client area.
                if (y <= NCBorder)
                {
                    if (x <= NCBar) m.Result = (IntPtr)HTTOPLEFT;
                    else if (x >= Width - NCBar) m.Result = (IntPtr)HTTOPRIGHT;
                    else m.Result = (IntPtr)HTTOP;
                }
                else if (y >= Height - NCBorder)
                {
                    if (x <= NCBar) m.Result = (IntPtr)HTBOTTOMLEFT;
                    else if (x >= Width - NCBar) m.Result = (IntPtr)HTBOTTOMRIGHT;
                    else m.Result = (IntPtr)HTBOTTOM;
                }
                else if (x <= NCBorder) m.Result = (IntPtr)HTLEFT;
                else if (x <= NCBar) m.Result = (IntPtr)HTCAPTION;
                else if (x >= Width - NCBorder) m.Result = (IntPtr)HTRIGHT;

                else m.Result = (IntPtr)HTCLIENT;
            }
            else base.WndProc(ref m);







        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }
        /// <summary>
        /// Draws Text rotated to run down the left strip, 5 pixels from the top, before the base
        /// paint runs.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawString(Text, Font, new SolidBrush(ForeColor), new Point(0, 5), new StringFormat(StringFormatFlags.DirectionVertical));
            base.OnPaint(e);
        }

    }
}
