/*
 * Displays a vertical bar whose height is NValue times the control's height, and lets the user set
 * NValue by clicking or dragging. A press records the value from the cursor's height, with the top
 * at 1 and the bottom at 0. It then captures the mouse so moves keep updating the value until
 * release. NValue binds two-way by default. BarColor, BarOutline and BarOutlineThickness pass
 * straight through to Part_Bar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WPFControlExtensions
{
    /// <summary>
    /// Interaction logic for CMiniBar.xaml
    /// </summary>
    public partial class CMiniBar : UserControl
    {
        public CMiniBar()
        {
            InitializeComponent();
            NValue = 0.5;
            // ActualHeight is still 0 during construction, so the bar starts at zero height until
            // OnRenderSizeChanged sets it.
            Part_Bar.Height = ActualHeight * NValue;
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // A radius of half the width gives the bar fully rounded ends.
            Part_Bar.CornerRadius = new CornerRadius(sizeInfo.NewSize.Width * 0.5);
            Part_Bar.Height = ActualHeight * NValue;
        }
        public double NValue
        {
            get { return (double)GetValue(NValueProperty); }
            set { SetValue(NValueProperty, value); }
        }
        public static readonly DependencyProperty NValueProperty =
            DependencyProperty.Register("NValue",
            typeof(double),
            typeof(CMiniBar),
            new FrameworkPropertyMetadata(0.5, OnNValueChanged) { BindsTwoWayByDefault = true });
        private static void OnNValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CMiniBar item = o as CMiniBar;
            if (item == null)
            {
                return;
            }
            // The height is recomputed on every NValue change. Values outside 0 to 1 are clamped
            // only when they come from the mouse.
            item.Part_Bar.Height = item.ActualHeight * item.NValue;
        }

        /// <summary>
        /// Plain properties forwarding to Part_Bar rather than dependency properties, so they
        /// cannot be binding targets.
        /// </summary>
        public Brush BarColor
        {
            set
            {
                Part_Bar.Background = value;
            }
            get { return Part_Bar.Background; }
        }
        public Brush BarOutline
        {
            set { Part_Bar.BorderBrush = value; }
            get { return Part_Bar.BorderBrush; }
        }
        public Thickness BarOutlineThickness
        {
            set { Part_Bar.BorderThickness = value; }
            get { return Part_Bar.BorderThickness; }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point p = e.GetPosition(this);
                // Example: ActualHeight 200 and a click at y=50 give n=0.25, so NValue is 0.75 and
                // the bar height is 150.
                double n = p.Y / ActualHeight;
                if (n < 0)
                {
                    n = 0;
                }
                else if (n > 1)
                {
                    n = 1;
                }
                NValue = 1 - n;
                // Capture keeps OnMouseMove updating the value while the button is held, even when
                // the cursor leaves the control.
                CaptureMouse();
                e.Handled = true;
            }

        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                e.Handled = true;
            }

        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                // Same mapping as OnMouseDown. Positions above or below the control clamp to 1 or
                // 0.
                Point p = e.GetPosition(this);
                double n = p.Y / ActualHeight;
                if (n < 0)
                {
                    n = 0;
                }
                else if (n > 1)
                {
                    n = 1;
                }
                NValue = 1 - n;
                e.Handled = true;
            }
        }
    }
}
