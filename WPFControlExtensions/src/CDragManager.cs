/*
 * Runs a drag-and-drop session whose shared state is the static DropPackage in Packet.
 * StartDragging builds the package, shows the floating CDragPopWindow over the dragged element and
 * listens to its mouse events. Each mouse move updates the package's coordinates and finds the
 * topmost window under the cursor. It then hit-tests that window for the first IDropTarget whose
 * StartPreviewDrop accepts the package, and tells a previous, different target to StopPreviewDrop.
 * On mouse up, StopDragging delivers the package to the current target, clears Packet, detaches
 * the handlers and hides the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Input;
namespace WPFControlExtensions
{
    public class CDragManager : DependencyObject
    {
        /// <summary>
        /// Null whenever no drag is running, so Pop_MouseMove ignores mouse moves that arrive after
        /// StopDragging.
        /// </summary>
        static DropPackage Packet;

        [DllImport("User32")]
        extern static IntPtr GetTopWindow(IntPtr hWnd);
        [DllImport("User32")]
        extern static IntPtr GetWindow(IntPtr hWnd, UInt32 wCmd);

        /// <summary>
        /// Win32 GetWindow command for the window below the given one in z-order.
        /// </summary>
        private const UInt32 GW_HWNDNEXT = 2;


        /// <summary>
        /// Returns true if o is an instance of any listed type or a subtype of one, checked in list
        /// order. Null o, or an empty list, gives false.
        /// </summary>
        public static bool IsObjectOfType(object o, IEnumerable<Type> types)
        {
            if (o == null)
            {
                return false;
            }
            Type dt = o.GetType();            
            foreach (Type revtype in types)
            {
                if (revtype.IsAssignableFrom(dt))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The point must be in device-independent units, because it is compared with Left, Top and
        /// ActualWidth/ActualHeight, which WPF reports in those units.
        /// </summary>
        public static Window FindWindowAtDPI(Point screenPointDPI)
        {
            // The filter keeps only windows that are shown, hit-testable and attached to a
            // presentation source. The hit-test rule excludes CDragPopWindow, which sits under the
            // cursor during a drag. The source rule lets SortWindowsTopToBottom cast each source
            // to HwndSource.
            IEnumerable<Window> all = Application.Current.Windows.OfType<Window>()
                .Where(wi => (wi.IsVisible == true) && (wi.IsHitTestVisible == true) && (PresentationSource.FromVisual(wi) != null));
            
            // Because the sequence comes topmost first, FirstOrDefault picks the frontmost window
            // whose rectangle contains the point. It gives null if none does.
            var wbrt = SortWindowsTopToBottom(all).Where(win=>new Rect(win.Left,win.Top,win.ActualWidth,win.ActualHeight).Contains(screenPointDPI));

            return wbrt.FirstOrDefault();
        }

        /// <summary>
        /// Yields the given windows in Win32 z-order, front to back. Windows the z-order walk never
        /// reaches are left out. The walk is lazy and runs only as far as the caller enumerates.
        /// </summary>
        public static IEnumerable<Window> SortWindowsTopToBottom(IEnumerable<Window> unsorted)
        {
            // Keyed by native window handle, so each handle met during the z-order walk can be
            // matched to its WPF Window.
            var byHandle = unsorted.ToDictionary(win => ((System.Windows.Interop.HwndSource)PresentationSource.FromVisual(win)).Handle);

            // Starts at the topmost top-level window on the desktop and steps down the z-order
            // until GetWindow returns a null handle.
            for (IntPtr hWnd = GetTopWindow(IntPtr.Zero); hWnd != IntPtr.Zero; hWnd = GetWindow(hWnd, GW_HWNDNEXT))
            {
                if (byHandle.ContainsKey(hWnd))
                    yield return byHandle[hWnd];
            }
        }
        /// <summary>
        /// Returns the element itself if it is a T. Otherwise it returns the nearest visual
        /// ancestor that is a T, or null if none is found.
        /// </summary>
        public static T FindAncestor<T> (DependencyObject dependencyObject) where T: class
        {
            var dot    =  dependencyObject;
            
            // Only the starting element's visibility is checked. A hidden element yields null even
            // if it or a parent implements T.
            if ((dot is UIElement) && !(dot as UIElement).IsVisible)
            {
                return null;
            }

            if (dot is T)
            {
                return dot as T;
            }
            do
            {
                dot = VisualTreeHelper.GetParent(dot);
            }
            while (dot != null && !(dot is T));

            return dot as T;
        }
        public static Window FindWindowUnderMouseDPI(Point screenPointDPI)
        {            
            Window w = FindWindowAtDPI(screenPointDPI);            
            return w;
        }
        /// <summary>
        /// Finds the first target to accept the DropPackage and returns it, null if none is found
        /// </summary>
        static IDropTarget PreviewDrop(Visual _root, DropPackage _packet)
        {
            if (_packet == null)
            {
                return null;
            }

            {
                // When no root is given, the window under the cursor becomes the root. That lookup
                // uses the DPI coordinates, while the hit test below converts the pixel
                // coordinates with PointFromScreen.
                var root = _root == null ? FindWindowUnderMouseDPI(_packet.ScreenCoordinatesDPI) : _root;
                if (root == null)
                {
                    return null;
                }
                IDropTarget target = null;
                // WPF reports hits front to back. The first IDropTarget ancestor that accepts the
                // package ends the search, and a target that declines is skipped. A declining
                // target may be asked again if a deeper visual also lies under it.
                VisualTreeHelper.HitTest(root, null, result =>
                {
                    var AsTarget = FindAncestor<IDropTarget>(result.VisualHit);
                    if (AsTarget == null)
                    {
                        return HitTestResultBehavior.Continue;
                    }

                    if (AsTarget.StartPreviewDrop(_packet))
                    {
                        target = AsTarget;
                        return HitTestResultBehavior.Stop;
                    }

                    return HitTestResultBehavior.Continue;
                }, new PointHitTestParameters(root.PointFromScreen(_packet.ScreenCoordinatesPixels)));
                return target;
            }


        }

        /// <summary>
        /// Previews the package against the window under the cursor (or the given root) and drops
        /// it on the accepting target. Returns false if no target accepts.
        /// </summary>
        static bool DropSomething(Visual _root, DropPackage _packet)
        {             
            IDropTarget target = PreviewDrop(_root, _packet);
            if (target != null)
            {
                return target.SomethingDropped(_packet); 
            }
            return false;
        }

        /// <summary>
        /// Calls StopDragging first, so a drag already in progress is delivered to its current
        /// target and its handlers are detached. This happens before the new one starts and before
        /// the null check.
        /// </summary>
        public static void StartDragging(UIElement el, MouseEventArgs e)
        {
            StopDragging();
            if (el == null)
            {
                return;
            }
            Packet = new DropPackage(el);
            // The cursor position is turned into screen pixels, which DropStart expects.
            var   Point      = el.PointToScreen(e.GetPosition(el));
            CDragPopWindow.DropStart(Point, el);
            // Pop holds the mouse capture after DropStart, so these handlers receive every move
            // and release during the drag, wherever the cursor goes.
            CDragPopWindow.Pop.MouseMove += new MouseEventHandler(Pop_MouseMove);
            CDragPopWindow.Pop.MouseUp += new MouseButtonEventHandler(Pop_MouseUp);
        }

        static void Pop_MouseUp(object sender, MouseButtonEventArgs e)
        {
            StopDragging();
        }

        /// <summary>
        /// A previous target that differs from the new one is told to stop previewing before the
        /// package switches. A target that stays the same gets StartPreviewDrop again on each move,
        /// because PreviewDrop asks it every time.
        /// </summary>
        static void Pop_MouseMove(object sender, MouseEventArgs e)
        {
            if (Packet != null)
            {
                Packet.MouseEvent = e;
                Packet.ScreenCoordinatesPixels = CDragPopWindow.Pop.PointToScreen(e.GetPosition(CDragPopWindow.Pop));
                {
                    var src = PresentationSource.FromVisual(CDragPopWindow.Pop);
                    // TransformFromDevice scales pixels down by the display scale. At 150%
                    // scaling, pixel point (300,150) becomes (200,100) in device-independent
                    // units.
                    Packet.ScreenCoordinatesDPI = src.CompositionTarget.TransformFromDevice.Transform(Packet.ScreenCoordinatesPixels);       
                }
                var ndroptarget = PreviewDrop(null, Packet);
                if ((ndroptarget != Packet.DropTarget) && Packet.DropTarget != null)
                {
                    Packet.DropTarget.StopPreviewDrop(Packet);
                }
                Packet.DropTarget = ndroptarget;
                CDragPopWindow.DropUpdate(Packet.ScreenCoordinatesPixels, Packet.DropTarget as UIElement);
            }
        }

        /// <summary>
        /// Delivery comes before StopPreviewDrop, so a target sees the drop while its preview state
        /// is still active.
        /// </summary>
        public static void StopDragging()
        {
            if (Packet != null && Packet.DropTarget != null)
            {
                Packet.DropTarget.SomethingDropped(Packet);
                Packet.DropTarget.StopPreviewDrop(Packet);
            }
            Packet = null;
            // Removing a new delegate for the same static method still detaches the one added in
            // StartDragging, because delegates for the same static method compare equal.
            CDragPopWindow.Pop.MouseMove -= new MouseEventHandler(Pop_MouseMove);
            CDragPopWindow.Pop.MouseUp -= new MouseButtonEventHandler(Pop_MouseUp);
            CDragPopWindow.DropStop();
        }
    }
}
