/*
 * Shows a borderless, topmost, transparent 200 by 400 window that hosts an MLLoader control and is
 * centred on the primary screen once loaded. ShowLoader creates and shows at most one instance at
 * a time, kept in the static TheLoader. DestoryLoader closes that instance and clears the field,
 * so a later ShowLoader builds a new window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.CodeDom;

namespace MonolithCore
{
    public class MLLoaderWindow : Window
    {
        /// <summary>
        /// Null means no loader is open; both static methods rely on this.
        /// </summary>
        static public MLLoaderWindow TheLoader;

        public MLLoaderWindow()
        {
            this.AllowsTransparency = true;
            this.WindowStyle = System.Windows.WindowStyle.None;
            // Alpha 0 gives a fully transparent background, which WPF only renders with
            // AllowsTransparency and WindowStyle None.
            this.Background = new SolidColorBrush(Color.FromArgb((byte)0, (byte)200, (byte)200, (byte)200));
            this.Background.Freeze();
            this.Topmost = true;
            this.ShowInTaskbar = false;
            this.ResizeMode = ResizeMode.NoResize;
            this.BorderThickness = new Thickness(0);

            MLLoader mLLoader = new MLLoader();
            this.Content = mLLoader;
            this.Loaded += MLLoaderWindow_Loaded;

            
        }

        void MLLoaderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            PresentationSource s = PresentationSource.FromVisual(this);
            Point scrdim = new Point(SystemParameters.FullPrimaryScreenWidth, SystemParameters.FullPrimaryScreenHeight);
            double scrx = scrdim.X * 0.5; double scry = scrdim.Y * 0.5;
            // The offsets are half the 200 by 400 size; a 1920 by 1080 area gives Left 860 and Top
            // 340.
            this.Left = scrx - 100;
            this.Top = scry - 200;
            this.Width = 200;
            this.Height = 400;
        }
        static public void ShowLoader()
        {
            // Calling this again while a loader is open does nothing.
            if (TheLoader == null)
            {
                TheLoader = new MLLoaderWindow();
                TheLoader.Show();
            }           
        }
        static public void DestoryLoader()
        {
            if (TheLoader != null)
            {
                TheLoader.Close();
                TheLoader = null;
            }
           
        }
    }
}
