/*
 * Builds a WPF canvas holding two drawing layers at z-index -1000 and 1000, so other children with
 * indices between them sit between the layers, and exposes the layers' drawing contexts for
 * immediate drawing such as viewport text. Callers open both layers with BeginRendering, draw
 * through OverContext, UnderContext or the text helpers, then call EndRendering to close both and
 * clear the contexts. The text helpers open rendering themselves when needed but never close it,
 * so an EndRendering call must follow them.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using CGeometrica;
using System.Windows.Controls;
using CSerializer;
using System.Windows.Media.Animation;

namespace RenderingGeneric
{
    public class MLOverlayManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Both contexts are null while rendering is closed and are set and cleared together.
        /// </summary>
        DrawingContext overContext  = null;
        DrawingContext underContext = null;

        public double DefaultViewportFontSize = 16;
        public Typeface DefaultViewportFont = new Typeface("Calibri");
        public Brush DefaultViewportFontBrush = Brushes.Black;
        public Brush DefaultViewportBorderBrush = new SolidColorBrush(Color.FromArgb(100,255,255,255));



        protected Canvas overlayCanvas;
        protected MLVisualLayer underlay;
        protected MLVisualLayer overlay;
        public MLOverlayManager()
        {
            overlayCanvas = new Canvas();

            underlay = new MLVisualLayer();
            underlay.IsHitTestVisible = false;
            overlayCanvas.Children.Add(underlay);

            Canvas.SetZIndex(underlay, -1000);
            Canvas.SetLeft(underlay, 0);
            Canvas.SetTop(underlay, 0);


            // An alpha of 1 is nearly invisible but non-null, so the canvas registers hits over
            // its whole area rather than only on its children.
            overlayCanvas.Background = new SolidColorBrush(Color.FromArgb(1, 0,0,0));
            overlayCanvas.Background.Freeze();
            overlayCanvas.ClipToBounds = true;
            overlayCanvas.Opacity = 1;
            overlayCanvas.IsHitTestVisible = true;

            overlay = new MLVisualLayer();
            // Both layers ignore hit testing, so pointer input reaches the canvas and the children
            // between the layers.
            overlay.IsHitTestVisible = false;
            overlayCanvas.Children.Add(overlay);

            Canvas.SetZIndex(overlay, 1000);
            Canvas.SetLeft(overlay, 0);
            Canvas.SetTop(overlay, 0);

            overlayCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            overlayCanvas.VerticalAlignment = VerticalAlignment.Stretch;


            overlay.HorizontalAlignment = HorizontalAlignment.Stretch;
            overlay.VerticalAlignment = VerticalAlignment.Stretch;

            underlay.HorizontalAlignment = HorizontalAlignment.Stretch;
            underlay.VerticalAlignment = VerticalAlignment.Stretch;
        }

        public DrawingContext OverContext { get { return overContext; } }
        public DrawingContext UnderContext { get { return underContext; } }
        /// <summary>
        /// Only the over context is tested, since BeginRendering and EndRendering always set and
        /// clear both contexts together.
        /// </summary>
        public bool IsOpen { get { return overContext != null; } }

        public void BeginRendering()
        {
            // A repeated call while open keeps the current contexts, so drawing already done
            // through them is not started over.
            if (IsOpen) return;
            underContext = underlay.BeginRendering();
            overContext = overlay.BeginRendering();
        }

        public void EndRendering()
        {
            underlay.EndRendering();
            overlay.EndRendering();
            // Clearing both contexts makes IsOpen false, so the next BeginRendering or text call
            // opens fresh contexts.
            underContext = overContext = null;
        }

        public Canvas OverlayCanvas { get { return overlayCanvas; } }
        public MLVisualLayer Underlay{ get { return underlay; }         }
        public MLVisualLayer Overlay { get { return overlay; } }

        /// <summary>
        /// A negative size selects the default font size, while zero is passed on unchanged; null
        /// font or brush select the defaults. The large default maxwidth means text practically
        /// never wraps. Text goes to the over layer.
        /// </summary>
        public void DrawText(string text, Point p, double maxwidth = 500000, Brush brush = null, double size = -1, Typeface font = null)
        {
            BeginRendering();
            double size_ = size;
            if (size_ < 0)
                size_ = DefaultViewportFontSize;

            Typeface font_ = font;
            if (font_ == null)
                font_ = DefaultViewportFont;

            Brush brush_ = brush;
            if (brush_ == null)
                brush_ = DefaultViewportFontBrush;

            FormattedText F = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, font_, size_, brush_);
            F.MaxTextWidth = maxwidth;
            overContext.DrawText(F, p);

        }
        /// <summary>
        /// Draws the text on a filled backing rectangle on the over layer, with the same defaults
        /// as DrawText plus a default semi-transparent white fill.
        /// </summary>
        public void DrawTextWithBorder(string text, Point p, Brush borderbrush = null, double maxwidth = 500000, Brush brush = null, double size = -1, Typeface font = null)
        {
            BeginRendering();
            double size_ = size;
            if (size_ < 0)
                size_ = DefaultViewportFontSize;

            Typeface font_ = font;
            if (font_ == null)
                font_ = DefaultViewportFont;

            Brush brush_ = brush;
            if (brush_ == null)
                brush_ = DefaultViewportFontBrush;

            Brush borderbrush_ = borderbrush;
            if(borderbrush == null)
                borderbrush_ = DefaultViewportBorderBrush;


            FormattedText F = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, font_, size_, brush_);
            F.MaxTextWidth = maxwidth;
            // The backing box is the measured text size grown by 2 on every side: text 100 by 18
            // at (10,20) gives a rectangle at (8,18) sized 104 by 22.
            Rect r = new Rect(p.X, p.Y, F.Width, F.Height);
            r.Inflate(2, 2);
            // The rectangle is drawn first so the text lands on top of it.
            overContext.DrawRectangle(borderbrush_, null,r);
            overContext.DrawText(F, p);

        }




        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when any handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
