using System.Windows.Controls;

namespace MonolithCoreWPFControls
{
	/// <summary>
	/// Content of the GL program's control window: the main control panel, the side bar and the
	/// layer graph, with the rasterization and curve panels beside the graph.
	/// </summary>
	public partial class MLOpenGLMainControls : UserControl
	{
		public MLOpenGLMainControls()
		{
			InitializeComponent();
		}
	}
}
