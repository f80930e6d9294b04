/*
 * Shows the main WPF control panel in a resizable dialog with no close button, sized 800 by 550,
 * binding both the dialog and its MLOpenGLMainControls to the same root object.
 */
using System.Windows;

using MonolithCore;
using MonolithCoreWPFControls;

namespace Monolith
{
	public class MLControlsWindow: WPFControlExtensions.CDialogResizable
	{
		public MLOpenGLMainControls MainControls;

		public MLControlsWindow(MLRoot _VoxelsRoot)
		{
			this.Width = 800.0f;
			this.Height = 550.0f; 
			this.IsCloseButtonVisible = false;
			this.SizeToContent = SizeToContent.Manual;
			
			this.TitleText = "Monolith";
			this.DataContext = _VoxelsRoot;
			
			MainControls = new MLOpenGLMainControls();
			MainControls.DataContext = _VoxelsRoot;
			
			this.ClientContent = MainControls;
		}
	}
}
