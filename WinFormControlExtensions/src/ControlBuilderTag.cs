/*
 * Holds the horizontal layout rule for one control added by ControlBuilder and reapplies it
 * whenever the control's parent lays out. ReLayout sets the left edge and width of the label and
 * the control from the parent's display rectangle. A Width of zero fills the available width, a
 * positive Width is fixed from the left, and a negative Width is aligned to the right edge. Top
 * positions are not changed here.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace WinFormControlExtensions
	{
	public class ControlBuilderTag
		{
		//Every control will have THIS object in its Tag property.
		//This object provides live layout functions for formatting and resizing controls.

		public Control ThisControl;
		public Label LabelControl = null;
		public bool SideLabel;    // False for top, True for side
		public int Width;
		public int Height = 20;

		public ControlBuilderTag(Control _ThisControl, Label _LabelControl, int _height, int _width, bool _sideLabel)
			{
			ThisControl = _ThisControl;
			LabelControl = _LabelControl;
			SideLabel = _sideLabel;
			Width = _width;
			Height = _height;
			// AddControl adds the control to its parent before creating the tag, so the Layout
			// subscription and first layout normally happen at once.
			if (ThisControl.Parent != null)
				{
					ThisControl.Parent.Layout +=
						new LayoutEventHandler(ReLayout);

					ReLayout(null, null);
				}
			ThisControl.Tag = this;
			}
		public virtual void ReLayout(Object Layer, LayoutEventArgs e)
			{
			int w;
			int indent;

			if (ThisControl.Parent == null)
				{
				return;
				}

			Rectangle r = ThisControl.Parent.DisplayRectangle;
			//Make sure that when the window has a scroll bar, it gets taken into account
			w = r.Width;
			// Using the display rectangle's X keeps children aligned with the parent's display
			// area rather than its outer edge.
			indent = ThisControl.Parent.DisplayRectangle.X;


			if (LabelControl != null)
				{
				LabelControl.Left = indent;
				if (SideLabel == true)
					{
					Graphics g = LabelControl.CreateGraphics();

					SizeF textSize = g.MeasureString(LabelControl.Text, LabelControl.Font);
					// The label width is the measured text plus 5 pixels; with a fixed Width it is
					// clamped to the space left, but never below 30; e.g. w 300, Width 200 and
					// text 130 give 100.
					int labelwidth = (int)(textSize.Width + 5.0f);
					if (Width > 0)
						{
						int available = w - Width;
						LabelControl.Width = Math.Max(Math.Min(available, labelwidth), 30);
						}
					else
						{
						// Without a fixed width a side label takes at most two thirds of the row;
						// e.g. w 300 caps it at 200.
						if (labelwidth > 2 * w / 3)
							{
							LabelControl.Width = 2 * w / 3;
							}
						else
							{
							LabelControl.Width = labelwidth;
							}
						}

					g.Dispose();
					}
				else
					{
					LabelControl.Width = w;
					}
				}

			if ((LabelControl == null) || (!SideLabel))
				{
				ThisControl.Left = 0;
				if (Width == 0)
					{
					ThisControl.Left = indent;
					ThisControl.Width = w;
					}
				else if (Width > 0)
					{
					ThisControl.Left = indent;
					ThisControl.Width = Width;
					}
				else
					{
					// With a negative Width the control is right-aligned; e.g. w 300 and Width -80
					// put it at indent plus 220, 80 wide.
					ThisControl.Left = indent + w + Width;
					ThisControl.Width = -Width;
					}
				return;
				}

			if (Width == 0)
				{
				ThisControl.Left = indent + LabelControl.Width;
				ThisControl.Width = w - LabelControl.Width;
				}
			else if (Width > 0)
				{
				ThisControl.Left = indent + LabelControl.Width;
				ThisControl.Width = Math.Min(w - LabelControl.Width, Width);
				}
			else
				{
				// Align right
				ThisControl.Width = Math.Min(w - LabelControl.Width, -Width);
				// A side label keeps its place, so the right-aligned control's width is capped at
				// what the label leaves.
				ThisControl.Left = indent + w - ThisControl.Width;
				}
			}
		}
	}
