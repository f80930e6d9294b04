/*
 * Lays tab headers out in wrapped rows, filling each row left to right until the next item would
 * exceed the width. Measuring reports the widest row and the sum of the row heights. Arranging
 * repeats the same row split but stacks the rows from the bottom edge upward. It stretches each
 * row to the full width by sharing the leftover space equally among the row's items and places
 * every item through AnimatedArrange.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System;
using System.Windows.Controls;

namespace WPFControlExtensions
{
	public class CTabItemPanel: AnimatedPanel
	{
		public CTabItemPanel()
		{
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			selectedItem = null;
			selindex = 0;

			// first measure children
			for (int i = 0; i < Children.Count; i++)
			{
				UIElement el = Children[i];
				el.Measure(availableSize);

				if (el is TabItem && (el as TabItem).IsSelected)
				{
					selectedItem = el as TabItem;
					selindex = i;
				}
			}

			// then calculate areas
			double totalheight = 0;
			double lineW = 0, lineH = 0;
			double contentwidth = 0;

			List<UIElement> line = new List<UIElement>();
			for (int i = 0; i < Children.Count; i++)
			{
				UIElement child = Children[i];

				// An item never starts a new row while the current row is empty, so an item wider
				// than the available width still gets a row of its own.
				if (line.Count > 0)
				{
					// scan if item doesn't fit the line
					if (lineW + child.DesiredSize.Width > availableSize.Width)
					{
						contentwidth = Math.Max(lineW, contentwidth);

						totalheight += lineH;
						line.Clear();

						lineW = 0;
						lineH = 0;
					}
				}

				line.Add(child);

				lineW += child.DesiredSize.Width;
				lineH = Math.Max(lineH, child.DesiredSize.Height);
			}

			if (line.Count != 0)
			{
				contentwidth = Math.Max(lineW, contentwidth);
				totalheight += lineH;
			}

			double calculatedH = totalheight;
			// Example: widths 60, 50 and 40 in 100 units give rows [60] and [50, 40]. The reported
			// width is 90 and the height is the two row heights summed.
			double calculatedW = Math.Min(contentwidth, availableSize.Width);

			base.MeasureOverride(availableSize);
			return new Size(calculatedW, calculatedH);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// The first row ends up at the bottom, because each finished row subtracts its height
			// from nexty before its items are placed.
			double nexty = finalSize.Height;
			double lineW = 0, lineH = 0;
			List<UIElement> line = new List<UIElement>();

			for (int i = 0; i < Children.Count; i++)
			{
				UIElement child = Children[i];

				if (line.Count > 0)
				{
					// scan if item doesn't fit the line
					if (lineW + child.DesiredSize.Width > finalSize.Width)
					{
						nexty -= lineH;

						// Example: a 100-wide row holding items of 50 and 40 gets d = 5, so the
						// items become 55 and 45 wide at x 0 and 55. A single item wider than the
						// row gets a negative d and is shrunk to exactly the row width.
						double d = (finalSize.Width - lineW) / line.Count;
						double x = 0;
						foreach (UIElement e in line)
						{
							Size sz = e.DesiredSize;
							double itemwidth = sz.Width + d;
							AnimatedArrange(e, new Rect(x, nexty, itemwidth, lineH));

							x += itemwidth;
						}
						line.Clear();

						lineW = 0;
						lineH = 0;
					}
				}

				line.Add(child);

				lineW += child.DesiredSize.Width;
				lineH = Math.Max(lineH, child.DesiredSize.Height);
			}

			if (line.Count != 0)
			{
				nexty -= lineH;

				double d = (finalSize.Width - lineW) / line.Count;
				double x = 0;
				foreach (UIElement e in line)
				{
					double itemwidth = e.DesiredSize.Width + d;
					AnimatedArrange(e, new Rect(x, nexty, itemwidth, lineH));

					x += itemwidth;
				}
			}

			return base.ArrangeOverride(finalSize);
		}

		private TabItem selectedItem = null;
		private int selindex = 0;
	}
}
