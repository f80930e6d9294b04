/*
 * TextBlock subclass whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace WPFControlExtensions
{
    public partial class UITextBlockLabel : TextBlock
    {
        public UITextBlockLabel()
        {
            InitializeComponent();
        }
    }
}
