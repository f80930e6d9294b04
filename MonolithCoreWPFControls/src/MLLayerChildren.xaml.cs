/*
 * Handles drops onto the list of a layer's child layers when the DataContext is an
 * MLLayerUIBuilder. A dropped MLLayer is inserted as it is. A dropped MLUIToolPrecursor is first
 * turned into a layer by GetLayerInstance. Both are inserted at the index the drop event reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MonolithCore;
using MonolithLib;
using CGeometrica;

namespace MonolithCoreWPFControls
{
	/// <summary>
	/// Interaction logic for MLLayerChildren.xaml
	/// </summary>
	public partial class MLLayerChildren : UserControl
	{

		/// <summary>
		/// Static, so one list is shared by every instance, and AcceptedTypes returns that same
		/// list object.
		/// </summary>
		static List<Type> acceptedTypes = new List<Type>() {
			typeof(MLLayer),
			typeof(MLUIToolPrecursor)
		};
		public List<Type> AcceptedTypes { get { return acceptedTypes; } }

		public MLLayerChildren()
		{
			this.InitializeComponent();
		}


		private void CTabList_PackageDropped(object sender, RoutedEventArgs e)
		{
			WPFControlExtensions.PackageDroppedToListEventArgs ee = e as WPFControlExtensions.PackageDroppedToListEventArgs;
			if (ee == null || ee.DroppedPackage == null || ee.DroppedPackage.Content == null)
				return;
			// Lists nest with the layers, so the drop stops at the innermost list.
			e.Handled = true;

			// The event is already marked handled here, so a drop on a list without a builder
			// context is consumed and does nothing.
			if (this.DataContext == null || this.DataContext is MLLayerUIBuilder == false)
				return;

			if (ee.DroppedPackage.Content is MLLayer)
			{
				MLLayer l = (this.DataContext as MLLayerUIBuilder).Layer;
				MLLayer child = (ee.DroppedPackage.Content as MLLayer);
				if (l == null)
					return;
				l.AddLayerAt(child, ee.Index);
			}
			else if (ee.DroppedPackage.Content is MLUIToolPrecursor)
			{
				MLLayer l = (this.DataContext as MLLayerUIBuilder).Layer;
				if (l == null)
					return;
				// A null result from GetLayerInstance means the drop is ignored.
				MLLayer child = (ee.DroppedPackage.Content as MLUIToolPrecursor).GetLayerInstance();
				if (child == null)
					return;
				l.AddLayerAt(child, ee.Index);
			}
		}

	}
}
