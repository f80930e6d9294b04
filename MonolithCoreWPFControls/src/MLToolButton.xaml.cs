/*
 * A tool button that tells a click from a drag. A press captures the mouse and records where it
 * happened. Moving more than 5 units with the left button down releases capture and starts a drag
 * through CDragManager, with this control as the drop source. A release that still has capture
 * counts as a click: it asks the bound MLUIToolPrecursor for a layer instance and adds that layer
 * to the root through the UI manager's layer manager. DropContent returns the same precursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFControlExtensions;

namespace MonolithCoreWPFControls
{
    /// <summary>
    /// Interaction logic for MLToolButton.xaml
    /// </summary>
    public partial class MLToolButton : UserControl, IDropSource
    {
        public MLToolButton()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Position of the last press, relative to this control, and the origin for the drag
        /// threshold.
        /// </summary>
        Point mousedownp = new Point();
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            mousedownp = e.GetPosition(this);
            this.CaptureMouse();
            e.Handled = true;
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed)
            {
                Point p = e.GetPosition(this);
                // Example: a move from (0,0) to (3,4) has length 5, which is not greater than 5,
                // so no drag starts; a move to (4,4) has length of about 5.66 and starts one.
                if ((p - mousedownp).Length > 5)
                {
                    // Capture is released before dragging, so a later OnMouseUp finds no capture
                    // and the drag does not also add a layer.
                    this.ReleaseMouseCapture();
                    CDragManager.StartDragging(this, e);
                }
                e.Handled = true;
            }
            else
                base.OnMouseMove(e);
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
                if (this.DataContext != null && this.DataContext is MonolithCore.MLUIToolPrecursor)
                {
                    MonolithCore.MLUIToolPrecursor l = this.DataContext as MonolithCore.MLUIToolPrecursor;
                    MonolithCore.MLLayer ApplicationLayer = l.GetLayerInstance();
                    // The new layer is passed to AddLayerAt with -1 as the position argument.
                    l.UiManager.LayMan.Root.AddLayerAt(ApplicationLayer, -1);
                }
                e.Handled = true;
            }
            base.OnMouseUp(e);
        }
        #region IDropSource Members

        public object DropContent
        {
            get
            {
                
                // Returns null whenever the DataContext is not an MLUIToolPrecursor.
                if (this.DataContext != null &&( this.DataContext is MonolithCore.MLUIToolPrecursor))
                {
                    return this.DataContext as MonolithCore.MLUIToolPrecursor;
                }
                return null;
            }
        }
        #endregion
    }
}
