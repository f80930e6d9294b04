/*
 * Shows a progress bar, a title label and an info line, plus a stop button whose look is animated
 * between two states whenever IsRunning is set. The constructor puts the rotation and brush
 * instances held in fields onto the button, StopShape and both rectangles. The IsRunning setter
 * can then animate those shared objects directly.
 */
namespace MonolithCoreWPFControls
{
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for WPFRasterizationProgress.xaml
    /// </summary>
    public partial class WPFRasterizationProgress : System.Windows.Controls.UserControl
    {
        private bool mIsRunning = false;
        private RotateTransform Rotation = new RotateTransform();
        private SolidColorBrush Brush1 = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
        private SolidColorBrush Brush2 = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        /// <summary>
        /// 2,000,000 ticks of 100 ns each is 0.2 seconds, the length of every state-change
        /// animation.
        /// </summary>
        Duration d = new Duration(TimeSpan.FromTicks(2000000));

        public WPFRasterizationProgress()
        {
            InitializeComponent();
            // Centering the transform origin makes the 45 degree turn rotate the button about its
            // middle rather than its top-left corner.
            this.StopButton.RenderTransform = Rotation;
            this.StopShape.Fill = Brush1;
            // Both rectangles share Brush2, so a single color animation recolors both of them
            // together.
            this.rectangle1.Fill = Brush2;
            this.rectangle2.Fill = Brush2;

            this.StopButton.RenderTransformOrigin = new Point(0.5, 0.5);
        }



        public double Progress
        {
            get
            {
                return this.ProgressBar.Value;
            }
            // The ProgressBar coerces any value outside its Minimum to Maximum range.
            set
            { this.ProgressBar.Value = value; }
        }

        public string TitleText
        {
            get
            {
                return this.OutPutLabel.Content.ToString();
            }
            set
            {
                this.OutPutLabel.Content = value;
            }
        }

        public string InfoText
        {
            get
            {
                return this.InfoBlock.Text;
            }
            set
            {
                this.InfoBlock.Text = value;
            }
        }


        public bool IsRunning
        {
            get
            {
                return this.mIsRunning;
            }

            set
            {
                // Setting the same value again restarts the animations toward the same targets.
                mIsRunning = value;
                if (mIsRunning)
                {
                    // Each animation sets only To, so it starts from the property's current
                    // animated value; toggling mid-animation continues from where the previous one
                    // had reached instead of jumping.
                    rectangle2.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation { To = 0, Duration = d });
                    Brush1.BeginAnimation(SolidColorBrush.ColorProperty, new ColorAnimation { To = Colors.Red, Duration = d });
                    Brush2.BeginAnimation(SolidColorBrush.ColorProperty, new ColorAnimation { To = Colors.White, Duration = d });
                    Rotation.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation { To = 00, Duration = d });
                }
                else
                {
                    rectangle2.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation { To = 1, Duration = d });
                    Brush1.BeginAnimation(SolidColorBrush.ColorProperty, new ColorAnimation { To = Colors.White, Duration = d });
                    Brush2.BeginAnimation(SolidColorBrush.ColorProperty, new ColorAnimation { To = Colors.Black, Duration = d });
                    Rotation.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation { To = 45, Duration = d });
                }
            }
        }
    }
}
