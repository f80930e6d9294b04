/*
 * Code-behind for a WPF user control whose menu items, each bound to a resample kernel, switch the
 * kernel of the edited filter grid's resampler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MonolithLib;

namespace MonolithCore
{
    public partial class MLFilterGridEditControl : System.Windows.Controls.UserControl
    {
        public MLFilterGridEditControl()
        {
            InitializeComponent();
        }

        private void ResampleKernelMenuItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any step whose cast fails ends the handler without changing anything.
            MLFilterGridEdit mfge = this.DataContext as MLFilterGridEdit;
            if (mfge == null)
            {
                return;
            }

            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null)
            {
                return;
            }

            MLResampleKernel kernel = fe.DataContext as MLResampleKernel;
            if (kernel == null)
            {
                return;
            }

            mfge.Grid.Resampler.Kernel = kernel;
            // Runs after the kernel is assigned, so the update sees the new kernel.
            mfge.FilterUpdate();
        }
    }
}
