/*
 * Turns a borderless form into a window with a narrow bar down its left edge that carries the
 * title and the minimize, maximize/restore and close buttons. OnLayout splits the client area into
 * that bar, the area for child controls and thin edge strips, then moves the three buttons onto
 * the bottom of the bar. DisplayRectangle hands the child area to the layout engine. WndProc
 * answers hit-test messages from the same rectangles, so Windows drags the window by the bar and
 * resizes it from the top, right and bottom edges. The rectangles are fields shared by both, so
 * hit testing is only as current as the last layout pass.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WinFormControlExtensions
{
    public partial class CForm : Form
    {

        /// <summary>
        /// Width of the left bar and also the height of each button slot in it; set it through
        /// NCBar so layout re-runs.
        /// </summary>
        int m_ncbar = 18; // the width of the side bar
        /// <summary>
        /// Thickness of the resize strips on the top, right and bottom edges; set it through
        /// NCBorder so layout re-runs.
        /// </summary>
        int m_ncborder = 2;  
    
        public CForm()
        {
            // This must run first, because it creates the three buttons that the handlers below
            // are attached to.
            InitializeComponent();

            this.AllowTransparency = false;
            
            buttonKill.Click += new EventHandler(buttonKill_MouseClick);
            buttonMin.Click  += new EventHandler(buttonMin_MouseClick);
            buttonmax.Click  += new EventHandler(buttonmax_MouseClick);
        }
        private void buttonKill_MouseClick(object sender, EventArgs e)
        {
            // When CloseButtonCloses is false, the click does nothing here.
            if(closeButtonCloses)
                this.Close();
        }

        private void buttonMin_MouseClick(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void buttonmax_MouseClick(object sender, EventArgs e)
        {
            // Toggles between maximized and normal, and swaps the button image to match the new
            // state.
            if (this.WindowState != FormWindowState.Maximized){
                this.WindowState = FormWindowState.Maximized;
                buttonmax.BackgroundImage = Properties.Resources.iconresskull;
            }
            else{
                this.WindowState = FormWindowState.Normal;
                buttonmax.BackgroundImage = Properties.Resources.iconmaxskull;
            }
        }

        const int WM_MOUSEMOVE    = 0x0200; 
        const int WM_NCHITTEST = 0x84;
        const int HTCLIENT     = 0x1;
        const int HTCAPTION    = 0x2;
        const int HTRIGHT      = 11;
        const int HTTOP        = 12;
        const int HTTOPRIGHT   = 14;
        const int HTBOTTOM     = 15;
        const int HTBOTTOMRIGHT= 17;

        // resulting client area of the form (excluding the side bar)
        Rectangle CRectangle;

        /// <summary>
        /// Child controls are laid out inside DRectangle instead of the full client area, so docked
        /// or anchored children stay clear of the bar and the edge strips.
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get
            {
                return DRectangle;
            }
        }

        // the displayable portion of the client
        Rectangle DRectangle;

        // the area of the non client bar
        Rectangle NCRectangle;

        Rectangle MinRectangle;
        Rectangle MaxRestoreRectangle;
        Rectangle CloseRectangle;
        Rectangle RTop;
        Rectangle RTopRight;
        Rectangle RRight;
        Rectangle RBottomRight;
        Rectangle RBottom;
        

        /// <summary>
        /// Worked example with the 306x291 client size, NCBar 18 and NCBorder 2. CRectangle is
        /// (18,0,288,291) and DRectangle is (18,2,286,287). The bar (0,0,18,291) gets min at y 237,
        /// max/restore at 255 and close at 273, each 18 high. RTop is (18,0,270,2), RTopRight
        /// (288,0,18,18), RRight (304,18,2,255), RBottomRight (288,273,18,18) and RBottom
        /// (18,289,270,2).
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            CRectangle = this.ClientRectangle;
            CRectangle.Width -= NCBar;
            CRectangle.X += NCBar;
            
            DRectangle = CRectangle;
            DRectangle.Width -= NCBorder;
            DRectangle.Height -= 2 * NCBorder;
            DRectangle.Y += NCBorder;
            
            NCRectangle = this.ClientRectangle;
            NCRectangle.Width = NCBar;
            
            MinRectangle = NCRectangle;
            MinRectangle.Height = NCBar;
            MinRectangle.Y += NCRectangle.Height - 3 * NCBar;
            
            MaxRestoreRectangle = NCRectangle;
            MaxRestoreRectangle.Height = NCBar;
            MaxRestoreRectangle.Y += NCRectangle.Height - 2 * NCBar;
            
            CloseRectangle = NCRectangle;
            CloseRectangle.Height = NCBar;
            CloseRectangle.Y += NCRectangle.Height - NCBar;
           
            RTop = CRectangle;
            RTop.Height = NCBorder;
            RTop.Width -= NCBar;
            
            RTopRight = CRectangle;
            RTopRight.X += CRectangle.Width - NCBar;
            RTopRight.Height = NCBar;
            RTopRight.Width = NCBar;
            
            RRight = CRectangle;
            RRight.Height -= 2 * NCBar;
            RRight.Width = NCBorder;
            RRight.X += CRectangle.Width - NCBorder;
            RRight.Y += NCBar;
            
            RBottomRight = CRectangle;
            RBottomRight.X += CRectangle.Width - NCBar;
            RBottomRight.Y += CRectangle.Height - NCBar;
            RBottomRight.Height = NCBar;
            RBottomRight.Width = NCBar;
            
            RBottom = CRectangle;
            RBottom.Height = NCBorder;
            RBottom.Width -= NCBar;
            RBottom.Y += CRectangle.Height - NCBorder;

            // The buttons are moved onto the computed slots, replacing their initial positions, so
            // they follow changes to NCBar and the form height.
            buttonKill.Location = CloseRectangle.Location;
            buttonKill.Size = CloseRectangle.Size;

            buttonMin.Location = MinRectangle.Location;
            buttonMin.Size = MinRectangle.Size;

            buttonmax.Location = MaxRestoreRectangle.Location;
            buttonmax.Size = MaxRestoreRectangle.Size;

            // Children are placed last, once DRectangle is current, because the layout engine
            // reads it through DisplayRectangle.
            base.LayoutEngine.Layout(this, levent);
        }

       

        public bool CloseButtonCloses
        {
            get
            {
               return closeButtonCloses;
            }

            set
            {
                closeButtonCloses = value;
            }
        }


        FormWindowState SButtonPreState;
        Point SButtonCursorLocation = new Point(0,0);


        protected override void OnClientSizeChanged(EventArgs e)
        {
            // Repaints only when the window state differs from the one seen last, such as on
            // maximize or restore, not on every size step.
            if (SButtonPreState != this.WindowState)
            {
                SButtonPreState = this.WindowState;
                this.Invalidate();
            }
        }

        public int NCBorder
        {
            get
            {
               return m_ncborder;
            }
            // Re-runs OnLayout so the strips and DisplayRectangle use the new value, then
            // repaints.
            set
            {
                m_ncborder = value;
                this.PerformLayout();
                this.Invalidate();
            }
        }

        public int NCBar
        {
            get
            {
                return m_ncbar;
            }
            set
            {
                m_ncbar = value;
                this.PerformLayout();
                this.Invalidate();
            }
        }
        /// <summary>
        /// Recomputes every rectangle once a user resize finishes, then repaints.
        /// </summary>
        protected override void OnResizeEnd(EventArgs e)
        {
            PerformLayout();
            this.Invalidate();
            base.OnResizeEnd(e);
        }

        protected override void OnShown(EventArgs e)
        {
            PerformLayout();
            base.OnShown(e);
        }

       
        protected override void WndProc(ref Message m)
        {

            Point pos;
            switch (m.Msg)
            {
                case WM_NCHITTEST:  // to handle non client area messages
                   
                    // LParam holds the cursor in screen coordinates, with x in the low 16 bits and
                    // y in the high 16. The Point(int) constructor splits it that way, and
                    // PointToClient maps it into the coordinates of the rectangles.
                    pos = FindForm().PointToClient(new Point(unchecked((int)m.LParam.ToInt64())));

                    
                    // Button slots are tested before the bar, so they report HTCLIENT and their
                    // clicks reach the buttons instead of starting a window drag.
                    if (MinRectangle.Contains(pos)){ m.Result = (IntPtr)HTCLIENT; break;}
                    if (MaxRestoreRectangle.Contains(pos)) { m.Result = (IntPtr)HTCLIENT; break;}
                    if (CloseRectangle.Contains(pos)) { m.Result = (IntPtr)HTCLIENT; break;}

                    // The rest of the bar reports HTCAPTION, so dragging it moves the window. The
                    // edge strips report resize codes, which give the matching cursor and
                    // drag-resize.
                    if (NCRectangle.Contains(pos)) { m.Result = (IntPtr)HTCAPTION; break;}
                    if (RTop.Contains(pos)) { m.Result = (IntPtr)HTTOP; break;}
                    if (RTopRight.Contains(pos)) { m.Result = (IntPtr)HTTOPRIGHT; break;}
                    if (RRight.Contains(pos)) { m.Result = (IntPtr)HTRIGHT; break;}
                    if (RBottomRight.Contains(pos)) { m.Result = (IntPtr)HTBOTTOMRIGHT; break;}
                    if (RBottom.Contains(pos)) { m.Result = (IntPtr)HTBOTTOM; break;}

                    // Anywhere else is ordinary client area; the base handler is not called for
                    // this message.
                    m.Result = (IntPtr)HTCLIENT;
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            
            base.OnPaintBackground(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Fills the whole client area, bar included, with BackColor, then draws Text in white,
            // running top to bottom from (0,5), which places it in the bar.
            e.Graphics.FillRectangle(new SolidBrush( BackColor), ClientRectangle);
            e.Graphics.DrawString(Text, Font, new SolidBrush(Color.White), new Point(0, 5), new StringFormat(StringFormatFlags.DirectionVertical));
            base.OnPaint(e);
        }

    }
}
