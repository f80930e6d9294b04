using System.Windows.Controls;

namespace WPFControlExtensions
{
    /// <summary>
    /// The library's text box; CTextBoxCommit builds on it.
    /// </summary>
    public class CTextBox : TextBox
    {
        public CTextBox()
        {
        }
    }
}
