using System.Windows;
using System.Windows.Controls;

namespace MonolithCore
{
    /// <summary>
    /// Interaction logic for MLLoader.xaml
    /// </summary>
    public partial class MLLoader : UserControl
    {
        /// <summary>
        /// Builds the control from its markup, which declares no content.
        /// </summary>
        public MLLoader()
        {
            InitializeComponent();
        }
    }
}
