/*
 * Wraps a single slider in a WPF user control and exposes its value, bounds and label as
 * dependency properties that forward to GetValue and SetValue. It also gives direct access to the
 * inner Slider. The numeric properties default to a 0..1 range starting at 0.5 and bind two-way by
 * default.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPFControlExtensions
{
    /// <summary>
    /// Interaction logic for SliderWithText.xaml
    /// </summary>
    public partial class SliderWithText : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(SliderWithText),
            new FrameworkPropertyMetadata(0.5, FrameworkPropertyMetadataOptions.None) { BindsTwoWayByDefault = true });


        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(SliderWithText),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None) { BindsTwoWayByDefault = true });

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(SliderWithText),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.None) { BindsTwoWayByDefault = true });

        /// <summary>
        /// Has no metadata, so it is null by default and binds one-way unless the binding states a
        /// Mode.
        /// </summary>
        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register("LabelText", typeof(object), typeof(SliderWithText));

        public SliderWithText()
        {
            // Parses the XAML and assigns its named fields, including slider, so the Slider
            // property returns null until this runs.
            InitializeComponent();
        }

        /// <summary>
        /// Returns the inner Slider instance itself, so callers can change its other settings or
        /// handle its events directly.
        /// </summary>
        public Slider Slider
        {
            get { return slider; }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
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

    }
}
