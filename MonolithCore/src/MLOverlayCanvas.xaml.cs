/*
 * Handles mouse input on the overlay markers of image comments. Every handler takes the
 * MLImageComment from the sender's DataContext and returns early if there is none. Two kinds of
 * drag share this canvas. Dragging a comment's dot moves its 3D position to the viewport's picked
 * point. Dragging its text title bar moves the text box, either as a normalized pinned position or
 * as an offset from the comment's anchor. A drag starts on a left press, which captures the mouse
 * and records the comment; moves act only while that field is set, and release clears it and
 * releases capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MonolithCore
{
    /// <summary>
    /// Interaction logic for MLOverlayCanvas.xaml
    /// </summary>
    public partial class MLOverlayCanvas : Canvas
    {
        public MLOverlayCanvas()
        {
            InitializeComponent();
        }

        

        private void PinButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement) == null) return;
            if ((sender as FrameworkElement).DataContext as MLImageComment == null) return;
            MLImageComment c = (sender as FrameworkElement).DataContext as MLImageComment;
            // Pinning decides how a later title bar drag stores the box position, as handled in
            // textTitleBar_MouseMove.
            c.IsPinned = !c.IsPinned;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement) == null) return;
            if ((sender as FrameworkElement).DataContext as MLImageComment == null) return;
            MLImageComment c = (sender as FrameworkElement).DataContext as MLImageComment;
            // A comment that is not attached to a collection has nothing to be removed from, so
            // the click is ignored.
            if (c.Collection == null) return;
            c.Collection.RemoveComment(c);
        }
        
        private MLImageComment draggingDot = null;

        private void Ellipse_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as FrameworkElement) == null) return;
            if ((sender as FrameworkElement).DataContext as MLImageComment == null) return;
            MLImageComment c = (sender as FrameworkElement).DataContext as MLImageComment;

            // A left press starts a dot drag, and capturing the mouse keeps move and up events
            // coming to this element even when the pointer leaves the dot. A right press toggles
            // the comment's text box instead.
            if(e.ChangedButton == MouseButton.Left)
            {
                (sender as FrameworkElement).CaptureMouse();
                draggingDot = c;
                e.Handled = true;
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                c.IsTextOpen = !c.IsTextOpen;
                e.Handled = true;
            }
        }

        private void Ellipse_MouseMove(object sender, MouseEventArgs e)
        {
            if ((sender as FrameworkElement) == null) return;
            if ((sender as FrameworkElement).DataContext as MLImageComment == null) return;
            MLImageComment c = (sender as FrameworkElement).DataContext as MLImageComment;
	    // The viewport gets the event first so that its Mouse3D matches the current pointer. The
	    // position follows only while the camera reports the pointer over something other than
	    // background, so the dot stays put while the pointer is over empty background.
	    if (draggingDot != null && !draggingDot.Collection.VoxelRoot.RenderingContext.ViewportCamera.IsMouseOnBackground)
            {
                draggingDot.Viewport.OnMouseMoveWPF(sender, e);
                draggingDot.Position3D = draggingDot.Viewport.Mouse3D;
                e.Handled = true;
            }
        }

        private void Ellipse_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if ((sender as FrameworkElement) == null) return;
            if ((sender as FrameworkElement).DataContext as MLImageComment == null) return;
            MLImageComment c = (sender as FrameworkElement).DataContext as MLImageComment;

            if (draggingDot != null)
            {
                draggingDot = null;
                (sender as FrameworkElement).ReleaseMouseCapture();
                e.Handled = true;
            }
        }
        private void textTitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as FrameworkElement) == null) return;
            if ((sender as FrameworkElement).DataContext as MLImageComment == null) return;
            MLImageComment c = (sender as FrameworkElement).DataContext as MLImageComment;
            if(e.ChangedButton == MouseButton.Left)
            {
                // The grab point inside the title bar is kept so that the box does not jump to put
                // its corner under the pointer.
                Point p = e.GetPosition(sender as FrameworkElement);
                offsetx = p.X;
                offsety = p.Y;
                (sender as FrameworkElement).CaptureMouse();
                draggingText = c;
                e.Handled = true;
            }
        }

        private void textTitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if ((sender as FrameworkElement) == null) return;
            if ((sender as FrameworkElement).DataContext as MLImageComment == null) return;
            MLImageComment c = (sender as FrameworkElement).DataContext as MLImageComment;
            
            if(draggingText != null)
            {
                draggingText.Viewport.OnMouseMoveWPF(sender, e);
                RenderingGeneric.RenderingViewport view = draggingText.Viewport;
                // Pinned boxes store their position as a fraction of the overlay size:
                // MouseOverlayX 300, offsetx 20 and OverlayWidth 1000 give 0.28. Unpinned boxes
                // store the distance from the comment's anchor: with PositionX 200 the same drag
                // gives OffsetX 80.
                if (draggingText.IsPinned)
                {
                    draggingText.PinPositionXNorm = (view.MouseOverlayX-offsetx) / view.OverlayWidth;
                    draggingText.PinPositionYNorm = (view.MouseOverlayY - offsety) / view.OverlayHeight;
                }
                else
                {
                    draggingText.OffsetX = view.MouseOverlayX - offsetx - draggingText.PositionX;
                    draggingText.OffsetY = view.MouseOverlayY-offsety - draggingText.PositionY;
                }
                

                
                e.Handled = true;
            }

        }


        private void textTitleBar_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if ((sender as FrameworkElement) == null) return;
            if ((sender as FrameworkElement).DataContext as MLImageComment == null) return;
            MLImageComment c = (sender as FrameworkElement).DataContext as MLImageComment;

            if (draggingText != null)
            {
                draggingText = null;
                (sender as FrameworkElement).ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The comment whose text box is being dragged, or null when there is none. It is kept
        /// apart from draggingDot so that each kind of drag's move and up handlers react only to
        /// their own kind.
        /// </summary>
        private MLImageComment draggingText = null;

        /// <summary>
        /// Pointer position inside the title bar at the start of a text drag, subtracted on every
        /// move.
        /// </summary>
        private double offsetx = 0;
        private double offsety = 0;



    }
}
