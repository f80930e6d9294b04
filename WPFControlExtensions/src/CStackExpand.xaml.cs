/*
 * Hosts a vertical stack of expandable panels and keeps a matching list of their headers. Clicking
 * a header's text scrolls the view to that panel and expands it. AddPanel puts each panel into the
 * stack and its header into the list together, so both stay in the same order. The click handler
 * finds the panel by comparing its header, as a string, with the clicked text.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Input;

namespace WPFControlExtensions
{
	/// <summary>
	/// Interaction logic for CStackExpand.xaml
	/// </summary>
	public partial class CStackExpand: UserControl
	{
		/// <summary>
		/// Grows by one header per AddPanel call, in the same order as the panels in the stack.
		/// </summary>
		public ObservableCollection<object> PanelHeaders
		{
			get
			{
				return mPanelHeaders;
			}
		}

		public CStackExpand()
		{
			InitializeComponent();
		}

		public CExpandControl AddPanel(FrameworkElement e, object header)
		{
			CExpandControl expand = new CExpandControl();
			expand.ClientContent = e;
			expand.HeaderContent = header;

			StackPanel.Children.Add(expand);

			mPanelHeaders.Add(header);

			return expand;
		}

		private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Border border = sender as Border;
			if (border == null)
				return;

			TextBlock textBlock = border.Child as TextBlock;
			if (textBlock == null)
				return;

			// Stops at the first panel whose header matches, so with duplicate header texts only
			// the earliest panel is reached.
			foreach (CExpandControl expand in StackPanel.Children)
			{
				if ((string)expand.HeaderContent == textBlock.Text)
				{
					// The top edge of the panel within the stack, used as the target vertical
					// scroll offset.
					Point pt = expand.TranslatePoint(new Point(0, 0), StackPanel);
					// 1000 * 10 * 200 ticks of 100 ns each is 0.2 s.
					ScrollView.BeginAnimation(ScrollViewerSmooth.VOffsetProperty, new DoubleAnimation(pt.Y, new Duration(new TimeSpan((long)(1000 * 10 * 200)))));
					expand.Expanded = true;
					break;
				}
			}
		}

		ObservableCollection<object> mPanelHeaders = new ObservableCollection<object>();
	}
}
