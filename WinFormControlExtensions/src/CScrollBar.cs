/*
 * Draws a horizontal slider as a user control. The label sits in the top half, and the bottom half
 * is a bar darkened from the left edge up to the current value, with the number printed at the
 * bottom. Min, Max and Value keep mValue inside [Min, Max] and, when IsInteger is set, rounded,
 * and they repaint after each change. Mouse down, move while captured and mouse up drive
 * SetValueFromX, which maps the pointer's x to a value and raises ValueChanged. Setting Value in
 * code does not raise the event but does pass the value to _SETPROP.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;


namespace WinFormControlExtensions
{
    public partial class CScrollBar : System.Windows.Forms.UserControl,ICOListener
    {
        [Description("Fires when the vlaue is changed")]
        [Category("Action")]
        public event ValueChangedHandler ValueChanged;
        /// <summary>
        /// Raised by mouse-driven changes and by COValueChanged, each time with the value as stored
        /// after rounding and clamping.
        /// </summary>
        protected virtual void OnValuechanged(ValueChangedEventArgs e)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }
        public void WireTo(object _object, String _property)
        {
            this._WIREPROP("Value", _object, _property);
        }

        /// <summary>
        /// Whatever property name arrives, the event carries the current mValue.
        /// </summary>
        public void COValueChanged(String _PropertyName)
        {
            OnValuechanged(new ValueChangedEventArgs(mValue));
        }

        private String mLabelText = "Scroller";

        public String LabelText
        {
            get { return mLabelText; }
            set { mLabelText = value; }
        }
        /// <summary>
        /// Cached Max minus Min. Min, Max and IsInteger recompute it, and the pixel and normalized
        /// conversions multiply or divide by it.
        /// </summary>
        private double mIntervalLength = 1;// max - min
        private double mMin = 0;
        private double mMax = 1;
        private bool mIsInteger = false;
        private double mValue = 0;

        public CScrollBar()
        {
            InitializeComponent();
            mIntervalLength = mMax - mMin;
            Font = DefaultScrollerFont;

            DoubleBuffered = true;
        }



        static Font DefaultScrollerFont = new Font("Calibri", 6);
        protected override void OnMouseEnter(EventArgs e)
        {
            Invalidate();
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            Invalidate();
            base.OnMouseLeave(e);

        }
        protected override void OnSizeChanged(EventArgs e)
        {


            Invalidate();
            base.OnSizeChanged(e);
        }
        /// <summary>
        /// Paints in layers, so the order matters: background first, then the bottom half in
        /// ActiveButtonColor, then a translucent black overlay from the left edge to the value's
        /// pixel, and finally the marker line and both texts on top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {




            Brush b_bk = new SolidBrush(BackColor);
            e.Graphics.FillRectangle(b_bk, ClientRectangle);
            var r = ClientRectangle;


            r.Y = Height / 2;
            r.Height = Height - r.Top;

            Brush b_other = new SolidBrush(UISettings.ActiveButtonColor);
            e.Graphics.FillRectangle(b_other, r);

            // With Width 200, Min 0, Max 10 and Value 2.5, NormValue is 0.25 and the marker lands
            // at x 50.
            var x = (int)Math.Round(NValueToPixel(NormValue));
            r.Width = x;
            Brush b = new SolidBrush(Color.FromArgb(100, 0, 0, 0));
            e.Graphics.FillRectangle(b, r);

            Pen p = new Pen(Color.Black, 1);
            e.Graphics.DrawLine(p, new Point(x, r.Y), new Point(x, Height));
            r.Height -= 1;
            r.Width = ClientRectangle.Width - 1;

            RectangleF rf = new RectangleF(ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Width, ClientRectangle.Height / 2f);
            e.Graphics.DrawString(mLabelText, Font, new SolidBrush(Color.Black), rf);
            StringFormat sf = new StringFormat();

            // Far line alignment over the full client height puts the value text at the bottom,
            // while the label stays at the top of the upper half.
            sf.LineAlignment = StringAlignment.Far;
            rf = new RectangleF(ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Width, ClientRectangle.Height);
            if (mIsInteger)
                e.Graphics.DrawString(mValue.ToString("0"), Font, new SolidBrush(Color.Black), rf, sf);
            else
                e.Graphics.DrawString(mValue.ToString("0.000"), Font, new SolidBrush(Color.Black), rf, sf);


        }
        protected override void OnMouseUp(MouseEventArgs e)
        {

            Capture = false;
        }
        /// <summary>
        /// With Width 200, Min 0, Max 10 and x 50, the ratio is 0.25, which gives 2.5. In integer
        /// mode, Math.Round's default to-even rounding makes that 2. A captured pointer beyond
        /// either edge gives a ratio below 0 or above 1, which the Value setter clamps.
        /// </summary>
        protected void SetValueFromX(double x)
        {

            if (mIsInteger)
            {
                Value = Min + PixelToNValue(x) * (Max - Min);
            }
            else
            {
                NormValue = PixelToNValue(x);
            }
            OnValuechanged(new ValueChangedEventArgs(mValue));
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (Capture == true)
            {
                SetValueFromX(e.X);
            }
        }
        /// <summary>
        /// Only the left button starts a drag. Capture keeps move events arriving while the pointer
        /// is outside the control, until OnMouseUp releases it.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                SetValueFromX(e.X);
                Capture = true;
            }

        }

        /// <summary>
        /// Maps a pixel to the value range. For example, with Width 200, Min 0 and Max 10, x 100
        /// gives 5.
        /// </summary>
        double PixelToValue(double _x)
        {
            return PixelToNValue(_x) * mIntervalLength + mMin;
        }
        double PixelToNValue(double _x)
        {
            return _x / Width;
        }
        double ValueToPixel(double _v)
        {
            return NValueToPixel((_v - mMin) / mIntervalLength);
        }
        double NValueToPixel(double _nv)
        {
            return _nv * Width;
        }

        /// <summary>
        /// Min writes mValue directly when raising it, so that adjustment skips _SETPROP and
        /// ValueChanged. Max does the same when it lowers the value.
        /// </summary>
        public double Min { get { return mMin; } set { mMin = value; if (mIsInteger) mMin = Math.Round(mMin); mIntervalLength = mMax - mMin; if (mValue < mMin) mValue = mMin; Invalidate(); } }
        /// <summary>
        /// Turning integer mode on rounds both bounds and sends the value through the Value setter,
        /// which rounds, clamps and repaints.
        /// </summary>
        public bool IsInteger { get { return mIsInteger; } set { mIsInteger = value; if (mIsInteger) { mMin = Math.Round(mMin); mMax = Math.Round(mMax); mIntervalLength = mMax - mMin; Value = Math.Round(mValue); } else Invalidate(); } }
        public double Max { get { return mMax; } set { mMax = value; if (mIsInteger) mMax = Math.Round(mMax); mIntervalLength = mMax - mMin; if (mValue > mMax) mValue = mMax; Invalidate(); } }
        public double Value
        {
            get
            {
                return mValue;
            }
            // Rounds first and clamps second, so the stored value never lies outside [Min, Max].
            set
            {

                mValue = value;
                if (mIsInteger) mValue = Math.Round(mValue);
                if (mValue < mMin) mValue = mMin; else if (mValue > mMax) mValue = mMax;


                this._SETPROP("Value", mValue);

                Invalidate();
            }
        }
        /// <summary>
        /// Gives 0 at Min and 1 at Max. When Min equals Max the interval is 0, and the double
        /// division yields NaN or infinity.
        /// </summary>
        public double NormValue
        {
            get
            {
                return (mValue - mMin) / mIntervalLength;
            }
            set
            {

                Value = value * mIntervalLength + mMin;
            }
        }




    }
}
