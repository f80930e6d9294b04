/*
 * Shows a content panel that may be taller than the control and scrolls it vertically with a side
 * bar. The content panel sets its own height to its lowest child's bottom. The outer control's
 * layout compares that height with its own and shows or hides a 10-pixel bar at the right edge.
 * When the bar reports a scroll, the content is moved up by the reported offset.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace WinFormControlExtensions
    {
    // <<File>> CTR_ScrollablePanel.cs

    // This is the draggable scroll panel that we use when there much information inside
    // The normal container control can't do this.

    /// <summary>
    /// Control that shows a subset of its content by using a sliding window that has
    /// an optional scroll bar.
    /// </summary>
    public class CScrollablePanel : Control
        {
        /// <summary>
        /// The content panel. Child controls go here, and its Top is the scroll position, which is
        /// zero or negative.
        /// </summary>
        public ScrollPanell TheScroll;

        bool autoScrollV;
        CSideScrollBar scrollBarV;
        bool scrollV;

        public CScrollablePanel()
            {
            TheScroll = new ScrollPanell();
            InitializeComponent();

            AutoScrollV = true;
            TheScroll.Parent = this;
            TheScroll.Width = Width;
            TheScroll.Height = Height;
            TheScroll.AutoSize = true;
            }

        public bool AutoScrollV
            {
            get { return autoScrollV; }
            set
                {
                autoScrollV = value;
                PerformLayout();
                }
            }

        public bool ScrollV
            {
            get { return scrollV; }
            set
                {
                // Unchanged values return early. Since scrollV starts false, DisableScrollV can
                // only run after EnableScrollV has created the bar.
                if (scrollV == value)
                    return;

                scrollV = value;

                if (scrollV) EnableScrollV();
                else DisableScrollV();
                }
            }

        void EnableScrollV()
            {
            // The bar is created once and reused by later enables.
            if (scrollBarV == null)
                {
                scrollBarV = new CSideScrollBar();
                // The bar is placed inside this control, so Left and Top are set in this
                // control's coordinates.
                scrollBarV.Parent = this;
                scrollBarV.Scrolled += scrollBarV_Scrolled;
                scrollBarV.BackColor = BackColor;
                scrollBarV.ForeColor = Color.White;
                }

            scrollBarV.Show();
            // Enabling resets the view to the top of the content and sets the bar's offset to
            // zero.
            TheScroll.Top = 0;
            scrollBarV.Y0 = 0;
            TheScroll.Width = Width - 10;

            scrollBarV.BringToFront();
            scrollBarV.Top = 0;
            scrollBarV.Left = Width - 10;
            scrollBarV.Width = 10;
            scrollBarV.Height = Height;

            scrollBarV.ContainerHeight = Height;
            scrollBarV.ContentHeight = TheScroll.Height;
            }

        void DisableScrollV()
            {
            scrollBarV.Hide();
            TheScroll.Top = 0;
            TheScroll.Width = Width;
            }

        void scrollBarV_Scrolled(object sender, ScrolledEventArgs e)
            {
            // Content moves opposite to the offset: a Y0 of 120 puts the panel's Top at -120,
            // showing its rows from 120 down; any fraction is truncated.
            TheScroll.Top = -(int)e.Y0;
            }


        protected override void OnLayout(LayoutEventArgs e)
            {
            SuspendLayout();
            if (AutoScrollV)
                {
                // The bar is needed only when the content is strictly taller: a 271-pixel control
                // with 400 pixels of content gets the bar, while 271 pixels of content does not.
                if (Height < TheScroll.Height)
                    {
                    if (!ScrollV)
                        ScrollV = true;
                    TheScroll.Width = Width - 10;
                    scrollBarV.Left = Width - 10;
                    scrollBarV.Height = Height;
                    scrollBarV.ContainerHeight = Height;
                    scrollBarV.ContentHeight = TheScroll.Height;
                    // The bar may have clamped its offset to the new heights.
                    TheScroll.Top = -(int)scrollBarV.Y0;
                    }
                else
                    {
                    // Content that fits turns the bar off, which also resets Top to zero and
                    // restores full width.
                    ScrollV = false;
                    }
                }

            ResumeLayout();

            // Width is applied again after ResumeLayout, so the content width matches the bar's
            // state even when AutoScrollV is false.
            if (ScrollV)
                TheScroll.Width = Width - 10;
            else
                TheScroll.Width = Width;

            base.OnLayout(e);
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
            this.SuspendLayout();
            // 
            // ctr_scrollable
            // 
            this.Name = "ctr_scrollable";
            this.Size = new System.Drawing.Size(208, 271);
            this.ResumeLayout(false);

            }

        private System.ComponentModel.IContainer components = null;

        #endregion
        }



    /// <summary>
    /// Content panel for ScrollablePanel.
    /// </summary>
    public class ScrollPanell : ContainerControl
        {
        public ScrollPanell()
            {
            DoubleBuffered = true;
            }

        /// <summary>
        /// Built-in auto-scrolling stays off and writes are ignored, so scrolling is left to
        /// CScrollablePanel.
        /// </summary>
        public override bool AutoScroll
            {
            get { return false; }
            set { }
            }

        /// <summary>
        /// Writes are ignored, so the AutoSize assignment in CScrollablePanel's constructor has no
        /// effect; the height comes from OnLayout below.
        /// </summary>
        public override bool AutoSize
            {
            get { return false; }
            set { }
            }

        protected override void OnControlAdded(ControlEventArgs e)
            {
            base.OnControlAdded(e);
            }

        protected override void OnLayout(LayoutEventArgs e)
            {
            int top = int.MaxValue;
            int bottom = int.MinValue;
            // Every child is stretched to the panel's width, and the panel's height becomes the
            // largest child Bottom; for example, children ending at 80 and 230 give a height of
            // 230.
            for (int i = 0; i < Controls.Count; ++i)
                {
                Controls[i].Width = Width;
                top = Math.Min(Controls[i].Top, top);
                bottom = Math.Max(Controls[i].Bottom, bottom);
                }

            Height = bottom;
            base.OnLayout(e);
            }
        }

    /// <summary>
    /// Carries the bar's vertical offset as a float, which the receiver truncates to whole pixels.
    /// </summary>
    public class ScrolledEventArgs : EventArgs
        {
        readonly float y0;

        public ScrolledEventArgs(float _y0)
            {
            y0 = _y0;
            }

        public float Y0
            {
            get { return y0; }
            }
        }
    }
