using System.Windows;
using System.Windows.Interop;

namespace MonolithCore.Utilities
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Makes a Windows Forms form the owner of a WPF window, so the window stays above the
        /// form and is minimized and closed with it.
        /// </summary>
        public static void SetOwner(this Window _window, System.Windows.Forms.Form _owner)
        {
            WindowInteropHelper helper = new WindowInteropHelper(_window);
            helper.Owner = _owner.Handle;
        }
    }
}
