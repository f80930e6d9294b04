/*
 * Connects the voxel root to its WPF user interface: it creates the overlay popup over the GL
 * viewport, opens the control window beside the main form, and wires the layer manager to the
 * window's graph panel.
 */
using System.Windows;
using MonolithCore;

namespace Monolith
{
	public class UIManagerGL: UIManager
	{
		public ViewControlsPopUp ViewControl;
		public MonoForm MainForm;
		public MLControlsWindow TheWindow;
		
		
		public UIManagerGL(VoxelDataRoot _VoxelsRoot,MonoForm _mainForm):base(_VoxelsRoot)
		{
			WPFResourceHelper.EnsureApplicationResources();
			
			// Set before ViewControlsPopUp is created, because the popup reads Voxels and Form
			// through this manager inside its constructor.
			VoxelsRoot = _VoxelsRoot;
			MainForm = _mainForm;
			ViewControl = new ViewControlsPopUp(this);

			TheWindow = new MLControlsWindow(_VoxelsRoot);
			TheWindow.Topmost = true;
			TheWindow.SetOwner(MainForm);
			MainForm.Left = 0;
			MainForm.Top = 100;
			// The form is moved to (0, 100) first, so with a form width of 850 the control window
			// opens at x 850, y 100, flush with its right edge.
			TheWindow.CShow((double)(MainForm.Left + MainForm.Width),MainForm.Top);
			
			
			// Needs TheWindow already built, since the layer manager is given the window's graph
			// panel.
			LayerUiManager = new MLLayerUIManager(VoxelsRoot.LayerMan,TheWindow.MainControls.GraphPanel.GraphPanel);
			TheWindow.MainControls.GraphPanel.DataContext = LayerUiManager;
		}
	}
}
