/*
 * Code-behind for a preview user control; its constructor only loads the layout defined in its
 * XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonolithCoreWPFControls
{
    /// <summary>
    /// Interaction logic for WPFRasterizationUIPreview.xaml
    /// </summary>
    public partial class WPFRasterizationUIPreview : UserControl
    {
        public WPFRasterizationUIPreview()
        {
            InitializeComponent();
        }
    }
}
