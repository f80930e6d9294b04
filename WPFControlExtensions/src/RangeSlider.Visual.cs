/*
 * Draws a one-pixel white line across the control's vertical middle before the base rendering,
 * using one frozen pen shared by every instance.
 */
using System.Windows.Media;
using System.Windows;

namespace WPFControlExtensions
{
    public partial class RangeSlider
    {
        private static Pen lpen = new Pen(Brushes.White, 1.0);
        static RangeSlider()
        {
            lpen.Freeze();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawLine(lpen, new Point(0, ActualHeight * 0.5), new Point(ActualWidth, ActualHeight * 0.5));
            base.OnRender(drawingContext);
        }
        
    }
}
