/*
 * Shows one MLLayerUiBuilderControl per MLLayerUIBuilder and stores it in the builder's CachedTab.
 * Switching the DataContext back to a builder reuses its control instead of building a new one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MonolithCore;

namespace MonolithCoreWPFControls
{
	public class MLLayerControlWrapper : ContentControl
	{
		public MLLayerControlWrapper()
		{
			this.DataContextChanged += new DependencyPropertyChangedEventHandler(MLLayerControlWrapper_DataContextChanged);
		}

		void MLLayerControlWrapper_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (LayerUi == null)
				return;

			if (LayerUi.CachedTab == null)
			{
				MLLayerUiBuilderControl tab = new MLLayerUiBuilderControl();
				tab.DataContext = LayerUi;
				LayerUi.CachedTab = tab;
				Content = tab;
			}
			else 
			{
				if (Content == LayerUi.CachedTab)
					return;

				// A WPF element can have only one parent. The cached control is therefore taken
				// out of its current ContentControl or Panel before being hosted here. Parents of
				// any other type are not handled.
				if (LayerUi.CachedTab.Parent != null)
				{
					if (LayerUi.CachedTab.Parent is ContentControl)
						(LayerUi.CachedTab.Parent as ContentControl).Content = null;
					else if (LayerUi.CachedTab.Parent is System.Windows.Controls.Panel)
						(LayerUi.CachedTab.Parent as System.Windows.Controls.Panel).Children.Remove(LayerUi.CachedTab);
				}

				Content =  LayerUi.CachedTab;
			
			}
		}

		public MLLayerUIBuilder LayerUi
		{
			get
			{
				return this.DataContext as MLLayerUIBuilder;
			}
		}

	}
}
