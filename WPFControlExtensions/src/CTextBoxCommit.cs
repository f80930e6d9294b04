using System.Windows.Data;
using System.Windows.Input;

namespace WPFControlExtensions
{
    /// <summary>
    /// Text box whose bound Text is written back to its source when Enter is pressed, besides the
    /// usual write-back on losing focus.
    /// </summary>
    public class CTextBoxCommit : CTextBox
    {
        public CTextBoxCommit()
        {
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                BindingExpression binding = GetBindingExpression(TextProperty);
                if (binding != null)
                {
                    binding.UpdateSource();
                }
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }
    }
}
