/*
 * Implements a vertical scroll bar over content measured in arbitrary units. ContentHeight is the
 * total length, ContainerHeight the visible length and Y0 the offset of the visible top. Each
 * setter clamps the offset and recomputes the grip's pixel span. A click above or below the grip
 * pages by one container height. Dragging the grip keeps the grabbed point under the cursor, and
 * both actions raise Scrolled with the new Y0.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WinFormControlExtensions
{
    public class CSideScrollBar : UserControl
    {
        [Description("Fires when scrollbar is scrolled")]
        [Category("Action")]
        public event ScrolledHandler Scrolled;
        /// <summary>
        /// y0 and the two heights are in content units. gripy0 and gripy1 are the grip's top and
        /// bottom in pixels, and mingrip is the smallest grip length in pixels.
        /// </summary>
        private float y0, contentHeight, containerHeight, gripy0, gripy1=1, mingrip=10;
        private float mousecontenty, mousecontainery;
        private System.ComponentModel.IContainer components = null;
        public CSideScrollBar()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
        }
        protected virtual void OnScrolled(ScrolledEventArgs e)
        {
            ScrolledHandler scrolled;
            // Copying to a local first means a handler removed after the null check is still
            // called safely rather than throwing.
            scrolled = Scrolled;
            if (scrolled != null)
            {
                scrolled(this, e);
            }
        }


        private void UpdateMetrics()
        {
            // When all content fits, or either height is unset, the grip fills the bar and the
            // offset returns to 0.
            if (containerHeight >= contentHeight || containerHeight == 0 || contentHeight == 0)
            {
                y0 = 0;
                gripy0 = 1;
                gripy1 = Height;
            }
            else
            {
                // Clamps y0 so the view stays within the content, checking the far end first so
                // that 0 wins if both apply.
                if (y0 + containerHeight > contentHeight)
                    y0 = contentHeight - containerHeight;
                if (y0 < 0)
                    y0 = 0;
                gripy0 = y0 / contentHeight * Height;
                // Maps content units to pixels by Height/contentHeight. Example: Height 100,
                // content 1000, container 200, y0 300 gives a grip from 30 to 50. With a container
                // of 50 the length would be 5, so it is raised to 10.
                gripy1 = gripy0 + containerHeight / contentHeight * Height;
                if (gripy1 - gripy0 < mingrip)
                    gripy1 = gripy0 + mingrip;
                Invalidate();
            }
        }
        public float Y0
        {
            set
            {
                y0 = value;
                UpdateMetrics();
            }
            get
            {
                return y0;
            }
        }
        public float ContentHeight
        {
            set
            {
                contentHeight = value;
                UpdateMetrics();
            }
            get
            {
                return contentHeight;
            }
        }
        public float ContainerHeight
        {
            set
            {
                containerHeight = value;
                UpdateMetrics();
            }
            get
            {
                return containerHeight;
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            using (SolidBrush
                clrBack = new SolidBrush(BackColor),
                clrFore = new SolidBrush(ForeColor)
               )
            {

                e.Graphics.FillRectangle(clrBack, ClientRectangle);
                // The minimum grip length can push gripy1 past the bottom. In that case the grip
                // is drawn with the same length, flush with the bottom. Example: 95 to 105 on a
                // 100-pixel bar is drawn from 90 to 100.
                if (gripy1 > Height)
                {
                    float h = gripy1 - gripy0;
                    e.Graphics.FillRectangle(clrFore, (float)1, (float)(Height - h), (float)(Width - 2), h);
                    
                }
                else
                {
                    e.Graphics.FillRectangle(clrFore, (float)1, gripy0, (float)(Width - 2), gripy1 - gripy0);
                }
            }
        }
        /// <summary>
        /// Converts a pixel position on the bar to a content position, as if the bar were a scale
        /// of the whole content.
        /// </summary>
        float ContentY(float mouseY)
        {
            if (contentHeight <= 0)
                return 0;
            return mouseY / Height * contentHeight;
        }
        /// <summary>
        /// Returns how far into the visible window the pointed content position lies, or 0 when
        /// there is nothing to scroll.
        /// </summary>
        float ContainerY(float mouseY)
        {
            if (containerHeight <= 0 || contentHeight <= 0 || contentHeight <= containerHeight)

                return 0;
            return ContentY(mouseY) - y0;
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Y <= gripy1 && e.Y >= gripy0)
            {
                Capture = true;
                mousecontenty = ContentY(e.Y);
                mousecontainery = ContainerY(e.Y);
                Invalidate();
            }
            else
            {
                if (e.Y < gripy0)
                {
                    // Paging goes through the Y0 setter, so paging past either end clamps to it.
                    Y0 -= containerHeight;
                    Invalidate();
                    OnScrolled(new ScrolledEventArgs(Y0));
                }
                else
                {
                    if (e.Y > gripy1)
                    {
                        Y0 += containerHeight;
                        Invalidate();
                        OnScrolled(new ScrolledEventArgs(Y0));
                    }
                }
            }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            Capture = false;
            Invalidate();
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!Capture)
                return;
            // Subtracting the grab offset keeps the grabbed point under the cursor. Example:
            // Height 100, content 1000, y0 300, grab at 40 gives an offset of 400-300=100. Moving
            // to 60 gives 600-100=500, so the grip top moves from 30 to 50, tracking the cursor's
            // 20-pixel move.
            Y0 = ContentY(e.Y)-mousecontainery;
            Invalidate();
            OnScrolled(new ScrolledEventArgs(Y0));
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
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }
}
