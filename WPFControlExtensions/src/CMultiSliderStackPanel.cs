/*
 * Stacks its children vertically in order of their StackLevel attached value, highest first. It
 * draws a dark track down the right edge, with a connecting line from each child's right-middle
 * point to the track at that child's level. Levels 0 to 1 map from the bottom of the track to the
 * top. A StackLevel change re-arranges the parent through the metadata and redraws it through
 * StackLevelChanged. Child placement goes through the base panel's AnimatedArrange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPFControlExtensions
{
    public class CMultiSliderStackPanel : AnimatedPanel
    {
        /// <summary>
        /// Minimum panel width used in measuring.
        /// </summary>
        private double sliderwidth = 100;
        /// <summary>
        /// Level range mapped onto the track. Levels outside 0 to 1 draw their lines beyond the
        /// track ends.
        /// </summary>
        private double maxz = 1, minz = 0;

        System.Windows.Media.Pen lpen = new Pen(Brushes.Black, 1);
        Brush brs = new SolidColorBrush(Color.FromArgb(100, 0, 0, 0));
        public CMultiSliderStackPanel():base()
        {
            AutoInvalidateVisual = true;
            lpen.Freeze();
            brs.Freeze();
        }
        /// <summary>
        /// Height is the sum of the children's heights, and width the largest child width but at
        /// least 100. Both are then raised to MinHeight and MinWidth.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double height = 0;
            double width  = sliderwidth;
            foreach (UIElement child in Children)
            {
                child.Measure(availableSize);
                height += child.DesiredSize.Height;                
                width = Math.Max(child.DesiredSize.Width, width);
            }
            height = Math.Max(height, MinHeight);
            width = Math.Max(width, MinWidth);
            base.MeasureOverride(availableSize);

            return new Size(width, height);
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            
            List<UIElement> ch = new List<UIElement>();
            double twidth = 0;
            {
                foreach (UIElement child in Children)
                {
                    ch.Add(child);
                    twidth = Math.Max(twidth, child.DesiredSize.Width);
                }
                // Sorts by StackLevel descending, so the child with the highest level is placed at
                // the top.
                ch.Sort((a, b) => GetStackLevel(b).CompareTo(GetStackLevel(a)));
            }
            double yc = 0;
            foreach (UIElement child in ch)
            {
                // Every child gets the widest child's width, so all right edges line up for the
                // connecting lines.
                AnimatedArrange(child, new Rect(0, yc, twidth, child.DesiredSize.Height));
                yc += child.DesiredSize.Height;
            }            
            return base.ArrangeOverride(finalSize); ;
        }
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            double swidth = 10;
            double toppadding = 5;
            double maxw = Math.Max(DesiredSize.Width, swidth);
            // Example: DesiredSize height 210 with 5 padding gives a track height of 200 starting
            // at y=5.
            double height = Math.Max(DesiredSize.Height - toppadding * 2, 0);
            double x0 = maxw - swidth;
            double y0 = toppadding;
            double indent = 10;
            dc.DrawRectangle(brs, null, new Rect(x0, y0, swidth, height));
            foreach (UIElement child in Children)
            {
                double stl = GetStackLevel(child);
                Point va = new Point(child.RenderSize.Width, child.RenderSize.Height * 0.5);
                // The child's right-middle point is moved into panel coordinates through screen
                // space, which needs both elements to be in a presentation source.
                va = child.PointToScreen(va);
                va = this.PointFromScreen(va);
                
                // Continuing the example, a level of 0.75 gives yn = 5 + 200 × 0.25 = 55.
                double yn = y0 + height * (1 - (stl - minz) / (maxz - minz));
                
                Point v = new Point(maxw, yn);
                
                // The connector has three segments: 10 units straight right from the child, a
                // slant to the track's left edge at the level height, then across the track.
                dc.DrawLine(lpen, va, new Point(va.X + indent, va.Y));
                dc.DrawLine(lpen, new Point(va.X + indent, va.Y), new Point(v.X - swidth, v.Y));
                dc.DrawLine(lpen, new Point(v.X - swidth, v.Y), v);
            }
        }
        public static readonly DependencyProperty StackLevelProperty =
            DependencyProperty.RegisterAttached("StackLevel",
            typeof(double),
            typeof(CMultiSliderStackPanel),
            new FrameworkPropertyMetadata(
            0.5, FrameworkPropertyMetadataOptions.AffectsParentArrange, StackLevelChanged));

        public static void SetStackLevel(UIElement element, double value)
        {
            element.SetValue(StackLevelProperty, value);
        }
        public static double GetStackLevel(UIElement element)
        {
            return (double)element.GetValue(StackLevelProperty);
        }

        /// <summary>
        /// Metadata already re-arranges the parent. This extra redraw is needed because OnRender
        /// draws the lines from the levels.
        /// </summary>
        private static void StackLevelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement item = o as UIElement;
            if (item != null)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(item);
                if (parent != null && parent is UIElement)
                {
                    (parent as UIElement).InvalidateVisual();
                }
            }
        }
    }
}
