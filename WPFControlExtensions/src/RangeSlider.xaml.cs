/*
 * Positions the slider's three thumbs and turns mouse drags into value changes. Values map
 * linearly onto the control width minus both thumb widths. Thumb0's left margin is X0 minus its
 * width, Thumb1's is X1, and ThumbMiddle spans both thumbs. A press captures the mouse and sets
 * moving to 0 for the lower end, 1 for the upper end or 2 for the middle band. Moves then assign
 * Value0 and Value1 through their clamping setters until release resets moving to -1.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPFControlExtensions
{
    /// <summary>
    /// RangeSlider.xaml 的互動邏輯
    /// </summary>
    public partial class RangeSlider : UserControl
    {
        private int moving = -1;
        /// <summary>
        /// Snapshot taken on a band press (range width, press x, Value0 at press); each move
        /// offsets from it instead of accumulating deltas.
        /// </summary>
        private double dv;
        private double xdown;
        private double v0down;
        public RangeSlider()
        {
            InitializeComponent();
            this.SizeChanged += RangeSlider_SizeChanged;
        }

        private void RangeSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Thumb margins depend on ActualWidth, so they are recomputed whenever the size
            // changes.
            UpdateX0();
            UpdateX1();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            UpdateX0();
            UpdateX1();
            return base.MeasureOverride(constraint);
        }


        private void UpdateX0()
        {
            Thumb0.Margin = new Thickness(X0 - Thumb0.ActualWidth, 0, 0, 0);
            ThumbMiddle.Margin = Thumb0.Margin;
            // Width X1 - X0 plus both thumb widths lets the middle element cover both thumbs and
            // the gap between them.
            ThumbMiddle.Width = X1 - X0 + Thumb0.ActualWidth + Thumb1.ActualWidth;
        }
        private void UpdateX1()
        {
            Thumb1.Margin = new Thickness(X1, 0, 0, 0);
            ThumbMiddle.Width = X1 - X0 + Thumb0.ActualWidth + Thumb1.ActualWidth;
        }

        #region View Mapping
        public double X0
        {
            get { return Value0ToX(Value0); }
        }
        public double X1
        {
            get { return Value1ToX(Value1); }
        }

        private double XtoValue0(double x)
        {
            return Minimum + (Maximum - Minimum) * (x - Thumb0.ActualWidth) / (ActualWidth - Thumb0.ActualWidth - Thumb1.ActualWidth);
        }
        /// <summary>
        /// Example: ActualWidth 220, thumbs 10 wide, Minimum 0, Maximum 1 give a 200 px track, so v
        /// 0.5 maps to 10 + 200 * 0.5 = 110, and XtoValue0(110) returns 0.5.
        /// </summary>
        private double Value0ToX(double v)
        {
            return Thumb0.ActualWidth + (ActualWidth - Thumb0.ActualWidth - Thumb1.ActualWidth) * (v - Minimum) / (Maximum - Minimum);
        }
        private double XtoValue1(double x)
        {
            return Minimum + (Maximum - Minimum) * (x - Thumb0.ActualWidth) / (ActualWidth - Thumb0.ActualWidth - Thumb1.ActualWidth);
        }
        private double Value1ToX(double v)
        {
            return Thumb0.ActualWidth + (ActualWidth - Thumb0.ActualWidth - Thumb1.ActualWidth) * (v - Minimum) / (Maximum - Minimum);
        }
        #endregion View Mapping

        #region Event Handling
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            this.CaptureMouse();
            var x = e.GetPosition(this).X;
            // A press at or left of X0 jumps the lower end to the pointer, and one at or right of
            // X1 jumps the upper end. A press between them starts a band drag without changing
            // either value.
            if (x <= X0)
            {
                moving = 0;
                Value0 = XtoValue0(x);
            }
            else if (x >= X1)
            {
                moving = 1;
                Value1 = XtoValue1(x);
            }
            else
            {
                moving = 2;
                dv = Value1 - Value0;
                xdown = x;
                v0down = Value0;

            }
            e.Handled = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            this.ReleaseMouseCapture();
            moving = -1;
            e.Handled = true;
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                var x = e.GetPosition(this).X;
                if (moving == 0)
                {
                    Value0 = XtoValue0(x);
                }
                else if (moving == 1)
                {
                    Value1 = XtoValue1(x);
                }
                else if (moving == 2)
                {
                    var dx = x - xdown;
                    // The pointer offset is scaled by range per track pixel and added to the
                    // press-time Value0, then held at Minimum.
                    var v0 = v0down + (Maximum - Minimum) * dx / (ActualWidth - Thumb0.ActualWidth - Thumb1.ActualWidth);
                    if (v0 < Minimum)
                    {
                        v0 = Minimum;
                    }
                    var v1 = v0 + dv;
                    // If the upper end would pass Maximum, it is pinned there and v0 is shifted
                    // back to keep width dv. Example: range 0–1, track 200, v0down 0.2, dv 0.3, dx
                    // 200 gives v0 1.2 and v1 1.5, which become 0.7 and 1.
                    if (v1 > Maximum)
                    {
                        v1 = Maximum;
                        v0 = v1 - dv;
                    }
                    // The end on the side of the movement is set first, so neither value callback
                    // clamps the new value against the other end's old value.
                    if (v1 > Value1)
                    {
                        Value1 = v1;
                        Value0 = v0;
                    }
                    else
                    {
                        Value0 = v0;
                        Value1 = v1;
                    }
                }

                e.Handled = true;
            }
            else
            {
                base.OnMouseMove(e);
            }
        }
        #endregion Event Handling
    }
}
