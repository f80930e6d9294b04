/*
 * Shows the loader window as soon as the application object is constructed, and passes the
 * command-line arguments to MLRoot.StartUpArguments at startup.
 */
using System.Windows;

using MonolithCore;
namespace MonolithDX
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
            :base()
        {
            MLLoaderWindow.ShowLoader();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MLRoot.StartUpArguments = e.Args;
        }
    }
}
