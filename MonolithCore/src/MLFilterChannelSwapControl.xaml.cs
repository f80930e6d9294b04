using System.Windows.Controls;

namespace MonolithCore
{
    /// <summary>
    /// Interaction logic for MLFilterChannelSwapControl.xaml: one row per destination channel of
    /// the remap filter (the DataContext), with a choice of its source channel.
    /// </summary>
    public partial class MLFilterChannelSwapControl : UserControl
    {
        public MLFilterChannelSwapControl()
        {
            InitializeComponent();
        }
    }
}
