/*
 * Holds the state of one drag: the source, the content to deliver, the latest mouse event, the
 * cursor position in both screen pixels and device-independent units, and the target now
 * previewing. PackageDroppedEventArgs carries a package in a routed event.
 */
using System.Windows;
using System.Windows.Input;

namespace WPFControlExtensions
{
    public class DropPackage
    {
        public DropPackage(object source)
        {
            this.Source = source;
            // An IDropSource supplies its own DropContent. Any other source, or null, is delivered
            // as itself.
            if (source != null && source is IDropSource)
            {
                this.Content = (source as IDropSource).DropContent;
            }
            else
            {
                this.Content = source;
            }
        }
        public DropPackage(object source, object content)
        {
            this.Source = source;
            this.Content = content;
        }

        public MouseEventArgs MouseEvent;
        /// <summary>
        /// Pixels serve PointFromScreen during hit testing, and the device-independent copy is
        /// compared with window bounds.
        /// </summary>
        public Point          ScreenCoordinatesPixels;
        public Point          ScreenCoordinatesDPI;
        public object         Source;
        public object         Content;
        public IDropTarget    DropTarget;

    }
    public class PackageDroppedEventArgs : RoutedEventArgs
    {
        internal PackageDroppedEventArgs(RoutedEvent e, object source, DropPackage _droppedPackage)
            : base(e, source)
        {
            droppedPackage = _droppedPackage;
        }
        public DropPackage DroppedPackage { get { return droppedPackage; } }
        private DropPackage droppedPackage;

    }
}
