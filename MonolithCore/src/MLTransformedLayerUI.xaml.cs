/*
 * Code-behind for a control bound to a voxel layer with an affine transform: clicking a kernel
 * menu item sets that kernel on the layer's resampler, then requests recomposition.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using MonolithLib;

namespace MonolithCore
{
	public partial class MLTransformedLayerUI : UserControl
	{
		public MLTransformedLayerUI()
		{
			this.InitializeComponent();
		}

		private void ResampleKernelMenuItem_MouseDown(object sender, MouseButtonEventArgs e)
		{
			VoxelLayerWithAffineTransform vlay = this.DataContext as VoxelLayerWithAffineTransform;
			// Clicks are silently ignored unless the control, the clicked element and that
			// element's bound item all have the expected types.
			if (vlay == null) return;
			FrameworkElement fe = sender as FrameworkElement;
			if (fe == null) return;
			MLResampleKernel k = fe.DataContext as MLResampleKernel;
			if (k == null) return;
			vlay.ReSampler.Kernel = k;
			vlay.RequestRecompose();
		}
	}
}
