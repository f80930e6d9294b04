/*
 * Declares a WPF user control whose two-thumb range, bounds, minimum gap and label are dependency
 * properties, so markup, styles and bindings can set them. Each CLR property only forwards to
 * GetValue or SetValue, with no backing field. The numeric properties bind two-way by default, so
 * a binding without a Mode writes changes back to its source. No coercion is registered, so this
 * class does not clamp or order the values.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPFControlExtensions
{
    /// <summary>
    /// Interaction logic for RangeSliderWithText.xaml
    /// </summary>
    public partial class RangeSliderWithText : UserControl
    {
        /// <summary>
        /// The default of 0.5 lies inside the default 0..1 range and below Value1's default of 0.8,
        /// so an unbound control starts with a valid interval.
        /// </summary>
        public static readonly DependencyProperty Value0Property =
            DependencyProperty.Register("Value0", typeof(double), typeof(RangeSliderWithText),
            new FrameworkPropertyMetadata(0.5, FrameworkPropertyMetadataOptions.None) { BindsTwoWayByDefault = true });

        public static readonly DependencyProperty Value1Property =
            DependencyProperty.Register("Value1", typeof(double), typeof(RangeSliderWithText),
            new FrameworkPropertyMetadata(0.8, FrameworkPropertyMetadataOptions.None) { BindsTwoWayByDefault = true });

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(RangeSliderWithText),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None) { BindsTwoWayByDefault = true });

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(RangeSliderWithText),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.None) { BindsTwoWayByDefault = true });

        /// <summary>
        /// Registered without metadata, so it defaults to null and binds one-way unless a Mode is
        /// given; typed object so any content can be supplied.
        /// </summary>
        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register("LabelText", typeof(object), typeof(RangeSliderWithText));

        /// <summary>
        /// The default of 1e-5 is a tiny positive separation, and values outside the range are
        /// stored as given.
        /// </summary>
        public static readonly DependencyProperty MinimumGapProperty =
            DependencyProperty.Register("MinimumGap", typeof(double), typeof(RangeSliderWithText),
            new FrameworkPropertyMetadata(1e-5, FrameworkPropertyMetadataOptions.None) { BindsTwoWayByDefault = true });

        public RangeSliderWithText()
        {
            // Loads the companion XAML and assigns its named elements.
            InitializeComponent();
        }

        public double Value0
        {
            get { return (double)GetValue(Value0Property); }
            set { SetValue(Value0Property, value); }
        }
        public double Value1
        {
            get { return (double)GetValue(Value1Property); }
            set { SetValue(Value1Property, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public object LabelText
        {
            get { return GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public double MinimumGap
        {
            get { return (double)GetValue(MinimumGapProperty); }
            set { SetValue(MinimumGapProperty, value); }
        }
    }
}
