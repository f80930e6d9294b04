/*
 * WPF control whose handlers edit the field generators of the MLGeometricFieldFilter in its
 * DataContext: menu items add a generator built from the bound geometry object, delete buttons
 * clear and remove their bound generator, and list selection activates a generator's geometry.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


using CGeometrica;
using Rhino;
using Rhino.Runtime;
using Rhino.DocObjects;
using Rhino.Collections;
using MonolithLib;
using MonolithCore;
namespace MonolithCore
	{
	/// <summary>
	/// Interaction logic for MLGeomFilterControl.xaml
	/// </summary>
	public partial class MLGeomFilterControl : UserControl
		{
		public MLGeomFilterControl()
			{
			InitializeComponent();
			}

		protected override void OnMouseDown(MouseButtonEventArgs e)
			{
			// Marking the event handled stops it bubbling to ancestor handlers registered without
			// handledEventsToo, while the base handler still runs.
			e.Handled = true;
			base.OnMouseDown(e);
			}

		private void MenuItem_Click(object sender, RoutedEventArgs e)
			{
			MLGeometricFieldFilter _mlgf = this.DataContext as MLGeometricFieldFilter;
			if (_mlgf == null) return;

			System.Windows.Controls.MenuItem _mi = sender as System.Windows.Controls.MenuItem;
			if (_mi == null) return;

			CGeometryObject _geom = _mi.DataContext as CGeometryObject;
			if (_geom == null) return;
			_mlgf.FieldCollection.AddGenerator(_geom.Create());
			}
		private void DeleteButton_Click(object sender, RoutedEventArgs e)
			{
			MLGeometricFieldFilter _mlgf = this.DataContext as MLGeometricFieldFilter;
			if (_mlgf == null) return;

			Button _btn = sender as Button;
			if (_btn == null) return;

			CFieldGenerator _fieldGen = _btn.DataContext as CFieldGenerator;
			if (_fieldGen == null) return;
			// Clear runs while the generator is still in the collection, before RemoveGenerator.
			_fieldGen.Clear();

			_mlgf.FieldCollection.RemoveGenerator(_fieldGen);
			}
		private void GeometryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
			{
			CFieldGenerator _fieldGen = this.GeometryList.SelectedItem as CFieldGenerator;
			// A cleared selection yields null here, so nothing is changed.
			if (_fieldGen == null) return;
			// IsActive is only ever set to true here, so geometries of previously selected items
			// stay active.
			_fieldGen.Geometry.IsActive = true;
			}
		}
	}
