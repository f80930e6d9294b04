/*
 * Edits one Color through four channel sliders and a preview strip, kept in step with the
 * ColorValue dependency property both ways. A change to ColorValue, from code or a binding,
 * reaches OnColorValueChanged, which copies its channels into the sliders and repaints the
 * preview. A slider move reaches Channel_ValueChanged, which rebuilds the colour from all four
 * sliders and writes it to ColorValue. The mShowingColor flag breaks the loop between the two
 * while the sliders are being set. CColorSwatch is a separate immutable holder of four doubles,
 * and the static GlobalColorSwatches list collects them.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace WPFControlExtensions
{
    /// <summary>
    /// A stored colour with channels from 0 to 1.
    /// </summary>
    public class CColorSwatch
    {
        readonly double red, green, blue, alpha;

        public CColorSwatch(double _red, double _green, double _blue, double _alpha)
        {
            red = _red;
            green = _green;
            blue = _blue;
            alpha = _alpha;
        }

        public double Red { get { return red; } }
        public double Green { get { return green; } }
        public double Blue { get { return blue; } }
        public double Alpha { get { return alpha; } }
    }

    /// <summary>
    /// Colour editor: a preview over one slider per channel (0 to 255). ColorValue is the bindable
    /// colour; moving a slider writes the colour computed from all four sliders back to it.
    /// </summary>
    public class CColorControl : UserControl
    {
        /// <summary>
        /// Swatches shared by every view in the program.
        /// </summary>
        public static ObservableCollection<CColorSwatch> GlobalColorSwatches = new ObservableCollection<CColorSwatch>();

        /// <summary>
        /// Defaults to white and binds two-way by default, so a slider move reaches the bound
        /// source without the binding asking for it.
        /// </summary>
        public static readonly DependencyProperty ColorValueProperty =
            DependencyProperty.Register("ColorValue", typeof(Color), typeof(CColorControl),
            new FrameworkPropertyMetadata(Colors.White, OnColorValueChanged) { BindsTwoWayByDefault = true });

        private Border Preview = new Border();
        private Slider RedSlider, GreenSlider, BlueSlider, AlphaSlider;
        // Set while ColorValue is copied into the sliders, so they do not write it back.
        private bool mShowingColor = false;

        public CColorControl()
        {
            StackPanel panel = new StackPanel();
            Preview.Height = 16;
            Preview.Margin = new Thickness(2);
            Preview.BorderBrush = Brushes.Black;
            Preview.BorderThickness = new Thickness(1);
            panel.Children.Add(Preview);
            RedSlider = AddChannel(panel, "R");
            GreenSlider = AddChannel(panel, "G");
            BlueSlider = AddChannel(panel, "B");
            AlphaSlider = AddChannel(panel, "A");
            Content = panel;

            // The default value raises no change callback, so the sliders and preview are set here
            // by hand; without this they would start at 0 and the preview would have no
            // background.
            ShowColor(ColorValue);
        }

        private Slider AddChannel(Panel _parent, string _name)
        {
            DockPanel row = new DockPanel();
            TextBlock label = new TextBlock();
            label.Text = _name;
            label.Width = 14;
            label.VerticalAlignment = VerticalAlignment.Center;
            DockPanel.SetDock(label, Dock.Left);
            Slider slider = new Slider();
            slider.Minimum = 0;
            slider.Maximum = 255;
            slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Channel_ValueChanged);
            row.Children.Add(label);
            row.Children.Add(slider);
            _parent.Children.Add(row);
            return slider;
        }

        void Channel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ShowColor moves the four sliders one at a time; writing back after the first would
            // build a colour from one new channel and three old ones and overwrite the value being
            // shown.
            if (mShowingColor)
            {
                return;
            }
            // When the colour differs, this runs OnColorValueChanged, which snaps the sliders to
            // whole values (100.3 becomes 100) with mShowingColor set, so nothing is written back
            // again.
            ColorValue = ComputedColor;
        }

        private void ShowColor(Color _c)
        {
            mShowingColor = true;
            RedSlider.Value = _c.R;
            GreenSlider.Value = _c.G;
            BlueSlider.Value = _c.B;
            AlphaSlider.Value = _c.A;
            mShowingColor = false;
            Preview.Background = new SolidColorBrush(_c);
        }

        private static void OnColorValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CColorControl control = o as CColorControl;
            if (control == null)
            {
                return;
            }
            control.ShowColor((Color)e.NewValue);
        }

        public Color ColorValue
        {
            get { return (Color)GetValue(ColorValueProperty); }
            set { SetValue(ColorValueProperty, value); }
        }

        /// <summary>
        /// The colour the channel sliders make up; setting it sets ColorValue, which moves the
        /// sliders.
        /// </summary>
        public Color ComputedColor
        {
            get
            {
                // Adding 0.5 before the byte cast truncates rounds to the nearest value: 127.6
                // gives 128 and 127.4 gives 127; the 0 to 255 slider range keeps the sum below
                // 256.
                return Color.FromArgb((byte)(AlphaSlider.Value + 0.5), (byte)(RedSlider.Value + 0.5),
                    (byte)(GreenSlider.Value + 0.5), (byte)(BlueSlider.Value + 0.5));
            }
            set { ColorValue = value; }
        }
    }
}
