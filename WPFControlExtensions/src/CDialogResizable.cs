/*
 * A dialog the user resizes with a grip; with manual sizing, the window keeps its set size instead
 * of following its content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Timers;

namespace WPFControlExtensions
{
    public class CDialogResizable : CDialog
    {
        public CDialogResizable()
        {
          
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
         
            
        }
    }
}
