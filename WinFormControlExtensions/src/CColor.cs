/*
 * A WinForms user control edits a color as four normalized components (red, green, blue, alpha),
 * drawn as four bars next to a preview swatch. Pressing the left button on a bar sets that
 * component from the pointer position, and dragging keeps updating it. Every change goes through
 * JustChanged, which raises ValueChanged, passes the values to Extentions._SETPROP, recolors the
 * swatch and marks the layout dirty. Layout is lazy: setters raise NeedUpdate, which invalidates,
 * and OnPaint rebuilds the rectangles before drawing when that flag is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace WinFormControlExtensions
{
    public class CColor : UserControl, ICOListener
    {
        /// <summary>
        /// Backing delegate for ValueChanged; the accessors only change it through compare-exchange
        /// loops.
        /// </summary>
        private ColorValueChangedHandler valueChanged;

        [Category("Action"), Description("Fires when the vlaue is changed")]
        public event ColorValueChangedHandler ValueChanged
        {
            // Builds the combined list from a snapshot and stores it only if the field still holds
            // that snapshot; otherwise it retries with the newer value, so concurrent
            // subscriptions are not lost.
            add
            {
                ColorValueChangedHandler obj;
                ColorValueChangedHandler valuechangedHandler = valueChanged;
                do
                {
                    obj = valuechangedHandler;
                    ColorValueChangedHandler colorValueChangedHandler = (ColorValueChangedHandler)Delegate.Combine(obj, value);
                    valuechangedHandler = System.Threading.Interlocked.CompareExchange(ref valueChanged, colorValueChangedHandler, obj);
                }
                while ((object)valuechangedHandler != (object)obj);
            }
            // Same retry loop as add; Delegate.Remove yields null once the last handler is gone.
            remove
            {
                ColorValueChangedHandler obj;
                ColorValueChangedHandler valuechangedHandler = valueChanged;
                do
                {
                    obj = valuechangedHandler;
                    ColorValueChangedHandler colorValueChangedHandler = (ColorValueChangedHandler)Delegate.Remove(obj, value);
                    valuechangedHandler = System.Threading.Interlocked.CompareExchange(ref valueChanged, colorValueChangedHandler, obj);
                }
                while ((object)valuechangedHandler != (object)obj);
            }
        }

        /// <summary>
        /// Raises ValueChanged when at least one handler is subscribed; otherwise it does nothing.
        /// </summary>
        protected virtual void OnValuechanged(ColorValueChanedEventArgs e)
        {
            if (valueChanged != null)
            {
                valueChanged(this, e);
            }
        }

        /// <summary>
        /// Wires each component property to the named property of _object, in the order R, G, B, A.
        /// </summary>
        public void WireTo(object _object, string _pRed, string _pGreen, string _pBlue, string _pAlpha)
        {
            Extentions._WIREPROP(this, "R", _object, _pRed);
            Extentions._WIREPROP(this, "G", _object, _pGreen);
            Extentions._WIREPROP(this, "B", _object, _pBlue);
            Extentions._WIREPROP(this, "A", _object, _pAlpha);
        }

        /// <summary>
        /// Ignores the property name and raises ValueChanged with true as the second argument,
        /// where JustChanged passes the current Capture state.
        /// </summary>
        public void COValueChanged(string _PropertyName)
        {
            OnValuechanged(new ColorValueChanedEventArgs(this, true));
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            Invalidate();
        }

        /// <summary>
        /// A new size invalidates the bar geometry, so the next paint recomputes it.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            NeedUpdate = true;
        }

        /// <summary>
        /// Components in R, G, B, A order, nominally 0 to 1; each index matches the bar index in
        /// colorRects and colorRegionRects. Defaults to opaque black. Public setters store values
        /// unclamped.
        /// </summary>
        private double[] rgba = { 0, 0, 0, 1 };
        /// <summary>
        /// Index of the bar being dragged, or -1 when no drag is active.
        /// </summary>
        private int current = -1;
        private SolidBrush ColorBrush = new SolidBrush(System.Drawing.Color.Black);

        /// <summary>
        /// Starts true so the first paint computes the layout.
        /// </summary>
        private bool needUpdate = true;

        public CColor()
        {
            InitializeComponent();
            this.Font = new System.Drawing.Font("Courier New", 7);
            DoubleBuffered = true;
        }

        /// <summary>
        /// Scales to 0..255 rounding half up, then clamps; for example 0.5 gives 128, 1.2 gives 306
        /// and then 255, and -0.1 gives -25 and then 0.
        /// </summary>
        private int componentFromdouble(double d)
        {
            var i = (int)(d * 255 + 0.5);
            if (i < 0)
                i = 0;
            else if (i > 255)
                i = 255;
            return i;
        }

        /// <summary>
        /// The event fires first. On the initial mouse press, Capture is still false here because
        /// OnMouseDown sets it afterwards, while drag moves report true.
        /// </summary>
        private void JustChanged()
        {
            OnValuechanged(new ColorValueChanedEventArgs(this, Capture));
            var ri = componentFromdouble(rgba[0]);
            var gi = componentFromdouble(rgba[1]);
            var bi = componentFromdouble(rgba[2]);
            var ai = componentFromdouble(rgba[3]);
            // Passes the raw doubles, not the clamped 0..255 integers used for the brush.
            Extentions._SETPROP(this, "R", rgba[0]);
            Extentions._SETPROP(this, "G", rgba[1]);
            Extentions._SETPROP(this, "B", rgba[2]);
            Extentions._SETPROP(this, "A", rgba[3]);
            ColorBrush.Color = System.Drawing.Color.FromArgb(ai, ri, gi, bi);
            NeedUpdate = true;
            Invalidate();
        }

        /// <summary>
        /// Each component setter calls JustChanged, so setting all four components raises
        /// ValueChanged four times.
        /// </summary>
        public double R
        {
            get { return rgba[0]; }
            set { rgba[0] = value; JustChanged(); }
        }
        public double G
        {
            get { return rgba[1]; }
            set { rgba[1] = value; JustChanged(); }
        }
        public double B
        {
            get { return rgba[2]; }
            set { rgba[2] = value; JustChanged(); }
        }
        public double A
        {
            get { return rgba[3]; }
            set { rgba[3] = value; JustChanged(); }
        }

        /// <summary>
        /// Computed on each read from rgba, clamping every component through componentFromdouble.
        /// </summary>
        public System.Drawing.Color C
        {
            get
            {
                return System.Drawing.Color.FromArgb(componentFromdouble(A),
                    componentFromdouble(R), componentFromdouble(G), componentFromdouble(B));
            }
        }

        /// <summary>
        /// Only a true value invalidates; UpdateRectangles sets it to false when it finishes.
        /// </summary>
        public bool NeedUpdate
        {
            get { return needUpdate; }
            set
            {
                needUpdate = value;
                if (needUpdate) Invalidate();
            }
        }

        #region Control Rects

        /// <summary>
        /// Indices 0 to 3 are the drawn bars, scaled by their values; index 4 is the preview
        /// swatch.
        /// </summary>
        RectangleF[] colorRects = new RectangleF[5];
        RectangleF colorsUnionRect = new RectangleF();

        /// <summary>
        /// Rounds each field by adding 0.5 and truncating, so 10.6 becomes 11.
        /// </summary>
        Rectangle ConvertRectF(RectangleF rf)
        {
            return new Rectangle((int)(rf.X + 0.5f), (int)(rf.Y + 0.5f), (int)(rf.Width + 0.5f), (int)(rf.Height + 0.5f));
        }

        /// <summary>
        /// Full-size slot of each bar, captured before scaling by its value, so even a zero-valued
        /// bar is clickable; Component tests only indices 0 to 3.
        /// </summary>
        Rectangle[] colorRegionRects = new Rectangle[5];

        private bool isHorizontalBars = false;

        /// <summary>
        /// Insets the client area by the border and reserves a swatch strip on the longer side,
        /// sized from the full Width or Height. For example, a 100x40 control with border 2 and
        /// ratio 0.2 gives an inset of (2,2,96,36); sw is 20, so the bars get width 76 and the
        /// swatch sits at x 78.
        /// </summary>
        public void UpdateRectangles()
        {
            RectangleF mainRect = this.ClientRectangle;
            mainRect.Inflate(-colorBorderSize, -colorBorderSize);
            colorsUnionRect = mainRect; ;

            colorRects[4] = mainRect;
            if (Width > Height)
            {
                var sw = Width * colorSizeRatio;
                colorsUnionRect.Width -= sw;
                colorRects[4].Width = sw;
                colorRects[4].X += colorsUnionRect.Width;
            }
            else
            {
                var sh = Height * colorSizeRatio;
                colorsUnionRect.Height -= sh;
                colorRects[4].Height = sh;
                colorRects[4].Y += colorsUnionRect.Height;
            }
            colorRegionRects[4] = ConvertRectF(colorRects[4]);

            // Horizontal mode stacks four rows, each bar growing from the left edge, then trims
            // colorSpacing from its top and bottom.
            if (IsHorizontalBar)
            {
                var h = colorsUnionRect.Height / 4;
                for (int i = 0; i < 4; ++i)
                {
                    colorRects[i] = colorsUnionRect;
                    colorRects[i].Y += i * h;
                    colorRects[i].Height = h;
                    colorRegionRects[i] = ConvertRectF(colorRects[i]);
                    colorRects[i].Width = colorsUnionRect.Width * (float)rgba[i];
                    colorRects[i].Inflate(0, -colorSpacing);
                }
            }
            else
            {
                // Vertical mode uses four columns, each bar growing up from the bottom edge; with
                // a height of 36 and a value of 0.25, the bar is 9 high and starts 27 below the
                // top.
                var w = colorsUnionRect.Width / 4;
                for (int i = 0; i < 4; ++i)
                {
                    colorRects[i] = colorsUnionRect;
                    colorRects[i].X += i * w;
                    colorRects[i].Width = w;
                    colorRegionRects[i] = ConvertRectF(colorRects[i]);
                    colorRects[i].Height = colorsUnionRect.Height * (float)rgba[i];
                    colorRects[i].Y += colorsUnionRect.Height * (1 - (float)rgba[i]);
                    colorRects[i].Inflate(-colorSpacing, 0);
                }
            }

            NeedUpdate = false;
        }

        #endregion

        #region Reandering ColorBars

        /// <summary>
        /// Besides the layout, this also switches the axis used by Pixel2NValue.
        /// </summary>
        public bool IsHorizontalBar
        {
            get { return isHorizontalBars; }
            set
            {
                isHorizontalBars = value;
                NeedUpdate = true;
            }
        }

        float colorBorderSize = 2;
        public float ColorBorderSize
        {
            get { return colorBorderSize; }
            set { colorBorderSize = value; NeedUpdate = true; }
        }
        private float colorSpacing = 1;
        public float ColorSpacing
        {
            get { return colorSpacing; }
            set { colorSpacing = value; NeedUpdate = true; }
        }
        float colorSizeRatio = 0.2f;
        /// <summary>
        /// Fraction of the control's width or height given to the swatch, clamped to the range 0 to
        /// 0.8; for example 1.5 is stored as 0.8.
        /// </summary>
        public float ColorWidth
        {
            get { return colorSizeRatio; }
            set
            {
                colorSizeRatio = value;
                if (colorSizeRatio > 0.8f)
                    colorSizeRatio = 0.8f;
                else if (colorSizeRatio < 0)
                    colorSizeRatio = 0;
                NeedUpdate = true;
            }
        }
        #endregion

        /// <summary>
        /// Fixed drawing colors per bar; the last one is used for the alpha outline.
        /// </summary>
        static Color[] colors = {
              Color.FromArgb(255,200,100,50),
          Color.FromArgb(255,150,200,50),
          Color.FromArgb(255,50,150,200),
          Color.FromArgb(255,0,0,0)};
        static Brush[] colorBrushes = new Brush[4];
        static Pen[] colorPens = new Pen[4];

        /// <summary>
        /// Builds one brush and one pen per bar color, shared by all instances.
        /// </summary>
        static CColor()
        {
            for (int i = 0; i < 4; ++i)
            {
                colorBrushes[i] = new SolidBrush(colors[i]);
                colorPens[i] = new Pen(colors[i], 1);
            }
        }

        /// <summary>
        /// Uses the smaller side of each bar as the corner-size argument, draws alpha as an outline
        /// and the other bars filled, then fills the swatch last and resets smoothing.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (NeedUpdate)
                UpdateRectangles();
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            for (int i = 0; i < 4; i++)
                if (i == 3)//draw alpha bar as outline
                    UISettings.DrawRoundedRectangle(e.Graphics, colorRects[i], Math.Min(colorRects[i].Width, colorRects[i].Height),
                        colorPens[i]);
                else//draw rgb bar
                    UISettings.FillRoundedRectangle(e.Graphics, colorRects[i], Math.Min(colorRects[i].Width, colorRects[i].Height),
                        colorBrushes[i]);

            e.Graphics.FillRectangle(ColorBrush, colorRects[4]);
            e.Graphics.SmoothingMode = SmoothingMode.None;
        }

        /// <summary>
        /// Releasing any mouse button ends the drag.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            Capture = false;
            current = -1;
            Invalidate();
        }
        /// <summary>
        /// Updates only during a drag; a pointer outside the bar is clamped to 0 or 1 by
        /// Pixel2NValue.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (Capture && current >= 0)
            {
                rgba[current] = Pixel2NValue(e.X, e.Y, current);
                JustChanged();
            }
        }
        /// <summary>
        /// Sets the value immediately from the press position, then captures the mouse so later
        /// moves keep dragging the same bar.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                current = Component(e.X, e.Y);
                if (current >= 0)
                {
                    rgba[current] = Pixel2NValue(e.X, e.Y, current);
                    JustChanged();
                    Capture = true;
                }
            }
        }

        /// <summary>
        /// Maps the pointer against the shared bar area, so all bars use one scale. Horizontally,
        /// the left edge gives 0; vertically, the top gives 1. For example, Y 2, height 36 and y 11
        /// give 1 - 9/36 = 0.75.
        /// </summary>
        private double Pixel2NValue(double _x, double _y, int c)
        {
            double ans = 0;
            if (IsHorizontalBar)
                ans = (_x - colorsUnionRect.X) / colorsUnionRect.Width;
            else
                ans = 1 - (_y - colorsUnionRect.Y) / colorsUnionRect.Height;
            if (ans < 0)
                return 0;
            else if (ans > 1)
                return 1;
            return ans;
        }

        /// <summary>
        /// Returns the first bar slot that contains the point, or -1 when none does, including
        /// clicks on the swatch.
        /// </summary>
        private int Component(int x, int y)
        {
            for (int i = 0; i < 4; ++i)
                if (colorRegionRects[i].Contains(x, y))
                    return i;
            return -1;
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup with a default size of 41x42.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ctr_color";
            this.Size = new System.Drawing.Size(41, 42);
            this.ResumeLayout(false);
        }
    }
}
