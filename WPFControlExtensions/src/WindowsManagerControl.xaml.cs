/*
 * Code-behind for a user control whose only logic is loading its XAML layout.
 */
using System.Windows.Controls;

namespace WPFControlExtensions {
    /// <summary>
    /// WindowsManagerControl.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowsManagerControl : UserControl {
        public WindowsManagerControl() {
            InitializeComponent();
        }
    }
}
