/*
 * Slides newly selected tab content in from the right. On each selection change it gives the
 * template's selected-content host a fresh horizontal offset and animates it to zero.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Media;
using System;

namespace WPFControlExtensions
{
	public class CSlidingTabControl: TabControl
	{
		public CSlidingTabControl()
		{
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);

			// Before a template is applied there is no host to animate, so only the base selection
			// handling runs.
			if (Template == null)
				return;

			// get the child presenter
			FrameworkElement presenter = Template.FindName("PART_SelectedContentHost", this) as FrameworkElement;
			if (presenter == null)
				return;

			// track the new presenter
			TranslateTransform transform = new TranslateTransform();
			presenter.RenderTransform = transform;

			// prepare a swipe and do it
			DoubleAnimation anim = new DoubleAnimation(ActualWidth, 0.0, new Duration(TimeSpan.FromSeconds(0.2)));
			transform.BeginAnimation(TranslateTransform.XProperty, anim);
		}
	}
}
