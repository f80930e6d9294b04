using System.Windows.Forms;
using System.Windows.Controls;


namespace WinFormControlExtensions
{
}
