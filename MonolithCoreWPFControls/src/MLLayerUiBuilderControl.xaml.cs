using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MonolithCore;
using WPFControlExtensions;

namespace MonolithCoreWPFControls
{
	/// <summary>
	/// One layer in the layer graph, for the MLLayerUIBuilder in DataContext: its header, the
	/// builder's three panels, its mask and its children. The header drags the layer.
	/// </summary>
	public partial class MLLayerUiBuilderControl : UserControl, IDropSource
	{
		public MLLayerUiBuilderControl()
		{
			InitializeComponent();
		}

		public MLLayerUIBuilder LayerUi
		{
			get
			{
				return this.DataContext as MLLayerUIBuilder;
			}
		}

		private void Header_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left || DropContent == null)
				return;
			CDragManager.StartDragging(this, e);
			e.Handled = true;
		}

		/// <summary>
		/// The layer fills the menu afresh each time it opens.
		/// </summary>
		private void Header_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			ContextMenu menu = (sender as FrameworkElement).ContextMenu;
			menu.Items.Clear();
			if (LayerUi == null || LayerUi.Layer == null)
			{
				e.Handled = true;
				return;
			}
			LayerUi.Layer.BuildContextMenu(menu);
		}

		#region IDropSource Members

		/// <summary>
		/// The layer, when it has a parent; a root layer is not dragged.
		/// </summary>
		public object DropContent
		{
			get
			{
				if (LayerUi == null || LayerUi.Layer == null || LayerUi.Layer.Parent == null)
					return null;
				return LayerUi.Layer;
			}
		}
		#endregion
	}
}
