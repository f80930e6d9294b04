using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MonolithCore;
using WPFControlExtensions;

namespace MonolithCoreWPFControls
{
	/// <summary>
	/// The layer graph for the MLLayerUIManager in DataContext: tool bar, layer tree, selection
	/// layers and trash. The manager is built on GraphPanel, where the layers' pop buttons show
	/// their panels.
	/// </summary>
	public partial class MLLayerGraphDX : UserControl
	{
		static List<Type> trashAcceptedTypes = new List<Type>() {
			typeof(MLLayer)
		};
		public List<Type> TrashAcceptedTypes { get { return trashAcceptedTypes; } }

		public MLLayerGraphDX()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A layer dropped on the trash list leaves its parent and is listed at the drop index.
		/// </summary>
		private void TrashList_PackageDropped(object sender, RoutedEventArgs e)
		{
			PackageDroppedToListEventArgs ee = e as PackageDroppedToListEventArgs;
			if (ee == null || ee.DroppedPackage == null)
				return;

			MLLayerUIManager uiMan = this.DataContext as MLLayerUIManager;
			MLLayer layer = ee.DroppedPackage.Content as MLLayer;
			if (uiMan == null || layer == null)
				return;

			uiMan.MoveLayerToTrash(layer, ee.Index);
		}
	}
}
