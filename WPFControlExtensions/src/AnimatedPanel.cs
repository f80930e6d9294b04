using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WPFControlExtensions
{
    /// <summary>
    /// Base for panels whose children glide to their new place: subclasses lay out with
    /// AnimatedArrange, which arranges the child at once and then animates a translation from
    /// where it was drawn before to zero. A child's first arrange is not animated.
    /// </summary>
    public abstract class AnimatedPanel : Panel
    {
        /// <summary>
        /// When set, the panel redraws itself on every frame of a move, for panels that draw
        /// something that follows their children.
        /// </summary>
        public bool AutoInvalidateVisual = false;

        private HashSet<UIElement> arranged = new HashSet<UIElement>();

        public AnimatedPanel()
        {
        }

        protected void AnimatedArrange(UIElement child, Rect finalRect)
        {
            TranslateTransform translate = child.RenderTransform as TranslateTransform;
            if (translate == null)
            {
                translate = new TranslateTransform();
                child.RenderTransform = translate;
            }

            // Where the child is drawn now, a running move included.
            Vector oldOffset = VisualTreeHelper.GetOffset(child);
            Point from = new Point(oldOffset.X + translate.X, oldOffset.Y + translate.Y);

            child.Arrange(finalRect);

            if (!arranged.Contains(child))
            {
                arranged.Add(child);
                return;
            }

            Vector newOffset = VisualTreeHelper.GetOffset(child);
            double dx = from.X - newOffset.X;
            double dy = from.Y - newOffset.Y;
            if (dx == 0 && dy == 0 && translate.X == 0 && translate.Y == 0)
            {
                return;
            }

            translate.BeginAnimation(TranslateTransform.XProperty, CreateMove(dx));
            translate.BeginAnimation(TranslateTransform.YProperty, CreateMove(dy));
        }

        private DoubleAnimation CreateMove(double from)
        {
            DoubleAnimation anim = new DoubleAnimation(from, 0.0, MoveDuration);
            if (AutoInvalidateVisual)
            {
                anim.CurrentTimeInvalidated += delegate(object sender, EventArgs e) { InvalidateVisual(); };
            }
            return anim;
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            // A removed child that comes back is placed again without a move.
            if (visualRemoved is UIElement)
            {
                arranged.Remove(visualRemoved as UIElement);
            }
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }

        protected static Duration MoveDuration = new Duration(TimeSpan.FromMilliseconds(200.0));
    }
}
