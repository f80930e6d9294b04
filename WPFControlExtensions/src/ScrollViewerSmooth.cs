/*
 * Adds a VOffset dependency property whose change callback scrolls the viewer there, so the offset
 * can be animated or bound, which the read-only VerticalOffset cannot.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPFControlExtensions
{
    /// <summary>
    /// Scroll viewer whose vertical offset is a dependency property (VOffset), so a scroll can be
    /// animated.
    /// </summary>
    public class ScrollViewerSmooth : ScrollViewer
    {
        public static readonly DependencyProperty VOffsetProperty =
            DependencyProperty.Register("VOffset", typeof(double), typeof(ScrollViewerSmooth),
            new FrameworkPropertyMetadata(0.0, OnVOffsetChanged));

        public double VOffset
        {
            get { return (double)GetValue(VOffsetProperty); }
            set { SetValue(VOffsetProperty, value); }
        }

        private static void OnVOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewerSmooth viewer = o as ScrollViewerSmooth;
            if (viewer == null)
            {
                return;
            }
            // The offset is only pushed one way: scrolling by wheel or scroll bar does not update
            // VOffset, so it can differ from VerticalOffset.
            viewer.ScrollToVerticalOffset((double)e.NewValue);
        }
    }
}
