/*
 * Code-behind for a resource dictionary whose buttons add and remove control points of the
 * CGeometryObjectNURBS bound to them. Each handler finds the curve through the clicked element's
 * DataContext and does nothing when it is not one.
 */
using System.Windows.Controls;
using System.Windows;

namespace MonolithCore
{
	public partial class MLGeometryObjectsDict : ResourceDictionary
	{
        public MLGeometryObjectsDict()
		{}

		#region Get Data Context helper

		/// <summary>
		/// Returns null when sender is not a FrameworkElement or its DataContext is not a T.
		/// </summary>
		private static T GetDataContext<T>(object sender) where T : class
		{
			FrameworkElement element = sender as FrameworkElement;

			if(element == null)
				return default(T);

			return element.DataContext as T;
		}

		#endregion

		#region Grip Add/Remove Event Handlers

		private void DeleteGripButton_Click(object sender, RoutedEventArgs e)
		{
			CGeometryObjectNURBS curve = GetDataContext<CGeometryObjectNURBS>(sender);

			if(curve == null) return;

			// Nothing is removed unless a manipulator is currently selected.
			if(curve.SelectedManipulator == null)
				return;

			curve.RemoveControlPoint(curve.SelectedManipulator);
		}

		private void AddGripButton_Click(object sender, RoutedEventArgs e)
		{
			CGeometryObjectNURBS curve = GetDataContext<CGeometryObjectNURBS>(sender);

			if(curve == null) return;

			curve.AddControlPoint();
		}

		#endregion
	}
}
