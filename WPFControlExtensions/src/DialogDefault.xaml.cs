/*
 * Hosts caller-supplied content and an optional overlay in the same cell of its root grid, and
 * turns clicks on its OK and Cancel buttons into OkPressed and CancelPressed events. The
 * constructor wires the buttons after InitializeComponent, because the named buttons exist only
 * once the markup is loaded. Both element setters take the previous element out of RootGrid before
 * adding the new one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WPFControlExtensions
{
	public partial class DialogDefault : UserControl
	{
		private UIElement mClientContent;
		private UIElement mOverlay;

		public delegate void OkHandler(object sender);

		public delegate void CancelHandler(object sender);

		public DialogDefault()
		{
			this.InitializeComponent();
			OkButton.Click += new RoutedEventHandler(OkButton_Click);
			CancelButton.Click += new RoutedEventHandler(CancelButton_Click);
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			OnCancelPressed();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			OnOKPressed();
		}

		public UIElement ClientContent
		{
			get { return mClientContent; }
			set
			{
				// Assigning the same element again returns early, so it is not removed and
				// re-added.
				if (mClientContent == value)
					return;

				if (mClientContent != null)
				{
					RootGrid.Children.Remove(mClientContent);
				}
				mClientContent = value;
				if (mClientContent != null)
				{
					Grid.SetRow(mClientContent, 0);
					Grid.SetColumn(mClientContent, 0);
					RootGrid.Children.Add(mClientContent);
				}
			}
		}

		public UIElement Overlay
		{
			get { return mOverlay; }
			set
			{
				if (mOverlay == value)
					return;

				if (mOverlay != null)
				{
					RootGrid.Children.Remove(mOverlay);
				}
				mOverlay = value;
				if (mOverlay != null)
				{
					// Same cell as ClientContent; with no ZIndex set, whichever element was added
					// to RootGrid last draws on top, so setting ClientContent after Overlay puts
					// the content above the overlay.
					Grid.SetRow(mOverlay, 0);
					Grid.SetColumn(mOverlay, 0);
					RootGrid.Children.Add(mOverlay);
				}
			}
		}

		public event OkHandler OkPressed;

		protected virtual void OnOKPressed()
		{
			// Handlers receive only the sender; with no subscribers the click does nothing.
			if (null != OkPressed)
				OkPressed(this);
		}

		public event CancelHandler CancelPressed;

		protected virtual void OnCancelPressed()
		{
			if (null != CancelPressed)
				CancelPressed(this);
		}
	}
}
