/*
 * Code-behind for a rendering settings panel that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonolithCoreWPFControls
{
    /// <summary>
    /// Interaction logic for RenderingSettings.xaml
    /// </summary>
    public partial class RenderingSettings : UserControl
    {
        public RenderingSettings()
        {
            InitializeComponent();
        }
    }
}
