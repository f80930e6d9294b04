/*
 * Shows a single shared, borderless, transparent, topmost window that follows the cursor during a
 * drag, holding a DropVisual image of the dragged element. DropStart shows the window at the
 * element's screen position and records the cursor's offset from it. It then takes mouse capture
 * so CDragManager receives the moves. DropUpdate moves the window to keep that offset and passes
 * the current target to the visual. DropStop releases capture, clears the visual and hides the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media.Effects;

namespace WPFControlExtensions
{
    public class CDragPopWindow : Window
    {
        /// <summary>
        /// Private constructor plus this static field make Pop the only instance, created when the
        /// class is first used.
        /// </summary>
        public static CDragPopWindow Pop = new CDragPopWindow();
        public DropVisual               DropVisual = null;
        /// <summary>
        /// Window origin minus cursor position in device-independent units, set by DropStart and
        /// added to the cursor in DropUpdate.
        /// </summary>
        private Vector offset              = new Vector(0, 0);

        private CDragPopWindow()
        {
            AllowsTransparency = true;
            WindowStyle        = WindowStyle.None;
            // A fully transparent background, with AllowsTransparency, leaves only the DropVisual
            // visible.
            Background = new SolidColorBrush(Color.FromArgb(0, 200, 200, 200));
            Background.Freeze();
            Topmost = true;
            ShowInTaskbar = false;
            ResizeMode    = ResizeMode.NoResize;
            BorderThickness = new Thickness(0);
            // Not hit-testable, so CDragManager.FindWindowAtDPI skips this window when it looks
            // for the window under the cursor.
            IsHitTestVisible = false;
            // The window takes its size from DropVisual's measured size, which is the snapshot
            // size.
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowActivated = false;
            Visibility = Visibility.Collapsed;
            DropVisual = new DropVisual();
            Content = DropVisual;
        }

        /// <summary>
        /// Setting SourceElement takes the snapshot before Show, so the window opens at the
        /// snapshot's size.
        /// </summary>
        public static void DropStart(Point screenPointPixels, UIElement e)
        {
            if (e == null)  {
                return;
            }            
            Pop.DropVisual.SourceElement = e;
            Pop.Show();
            {
                var src = PresentationSource.FromVisual(Pop.DropVisual.SourceElement);
                var screenPointDPI = src.CompositionTarget.TransformFromDevice.Transform(screenPointPixels);
                var winCoordinatesAtMouseLocation = e.PointToScreen(new Point(0,0));
                winCoordinatesAtMouseLocation     = src.CompositionTarget.TransformFromDevice.Transform(winCoordinatesAtMouseLocation);
                // Example: element origin at (100,50) and cursor at (130,70) give offset
                // (-30,-20). A later cursor at (400,300) places the window at (370,280), so the
                // image stays under the same point of the cursor.
                Pop.offset          = winCoordinatesAtMouseLocation - screenPointDPI;
                Pop.Left            = winCoordinatesAtMouseLocation.X;
                Pop.Top             = winCoordinatesAtMouseLocation.Y;
                Pop.CaptureMouse();
            }
        }
        public static void DropUpdate(Point screenPointPixels, UIElement target)
        {
            
            if (!Pop.IsVisible) {
                return;
            }

            // Uses the source element's presentation source, so the scale factor is that of the
            // window the drag started in.
            var src      = PresentationSource.FromVisual(Pop.DropVisual.SourceElement);
            var screenPointDPI = src.CompositionTarget.TransformFromDevice.Transform(screenPointPixels);
            Pop.DropVisual.CurrentTarget = target;
            Pop.Left = screenPointDPI.X + Pop.offset.X;
            Pop.Top  = screenPointDPI.Y + Pop.offset.Y; 
        }
        public static void DropStop()
        {
            // Capture is released before the visibility check, so it is given up even if the
            // window is already hidden.
            Pop.ReleaseMouseCapture();
            if (!Pop.IsVisible)
            {
                return;
            }
            Pop.DropVisual.SourceElement = null;
            Pop.DropVisual.CurrentTarget = null;
            Pop.Hide();
        }        
    }
    /// <summary>
    /// Draws a blurred, 90% opaque copy of SourceElement inside a dashed outline. It sizes itself
    /// to that copy.
    /// </summary>
    public class DropVisual : UIElement
    {
        RenderTargetBitmap snapshot;
        BlurEffect BlurEffect = new BlurEffect();
        UIElement sourceElement;
        UIElement currentTarget;

        /// <summary>
        /// Snapshot width and height in device-independent units, capped at 512 each. They start at
        /// 1 so the element has a non-zero size before any snapshot.
        /// </summary>
        double w = 1, h = 1;


        static Pen pn;

        public DropVisual()
        {
            Effect = BlurEffect;
            BlurEffect.Radius = 8;
            Opacity = 0.9;
            IsHitTestVisible = false;
        }
        /// <summary>
        /// Reports the snapshot size, which the window's SizeToContent then takes on.
        /// </summary>
        protected override Size MeasureCore(Size availableSize)
        {
            return new Size(w, h);
        }
        

        public double BlurRadius
        {
            get { return BlurEffect.Radius; }
            set { BlurEffect.Radius = value; }
        }


        /// <summary>
        /// The image goes through a Rectangle filled with a VisualBrush. A default VisualBrush
        /// stretches to fill, so an element wider or taller than 512 is squeezed into the capped
        /// size rather than cropped. SourceElement is checked, not e, so clearing SourceElement
        /// keeps the last snapshot and size.
        /// </summary>
        public void TakeSnapshot(UIElement e)
        {
            if (SourceElement == null)
            {
                return;
            }
            w = Math.Min(e.RenderSize.Width,512);
            h = Math.Min(e.RenderSize.Height,512);
            VisualBrush vb = new VisualBrush(e);
            // One extra pixel each way keeps a fractional size from being truncated below the
            // drawn rectangle.
            snapshot = new RenderTargetBitmap((int)w + 1,(int)h + 1, 96, 96, PixelFormats.Pbgra32);            
            Rectangle r = new Rectangle();
            r.Fill = vb;
            r.Arrange(new Rect(0, 0, w, h));                        
            snapshot.Render(r);
        }

        public UIElement SourceElement
        {
            get { return sourceElement; }
            set {
                // The field is set first because TakeSnapshot checks SourceElement.
                sourceElement = value;
                TakeSnapshot(sourceElement);
                UpdateGraphic();                
            }
        }
       
        public UIElement CurrentTarget
        {
            get { return currentTarget; }
            set { 
                currentTarget = value;
                UpdateGraphic();
            }
        }

        /// <summary>
        /// Remeasure in case the snapshot size changed, and redraw.
        /// </summary>
        public void UpdateGraphic()
        {
            InvalidateMeasure();
            InvalidateVisual();
        }
        static DropVisual()
        {
            pn = new Pen(Brushes.Black, 0.5);
            // Dash pattern of 1 unit on and 4 off, relative to the 0.5 pen width.
            pn.DashStyle = new DashStyle(new double[]{1,4}, 0);
            pn.Freeze();
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawImage(snapshot, new Rect(0, 0, w, h));
            // The half-unit shift aligns the thin pen with pixel edges. Inflating by 3 leaves a
            // 3-unit gap, so the outline spans (-2.5,-2.5) with size w+6 by h+6.
            Rect r = new Rect(0.5, 0.5, w, h);
            r.Inflate(3, 3);

            drawingContext.DrawRectangle(null, pn, r);
        }
    }
}
