/*
 * Holds one CListBox entry's text, image and data, paints it into its Rect, and tracks selection
 * only through the parent's single SelectedItem, so at most one item is selected at a time.
 * ItemSelectedEventArgs carries such an item.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinFormControlExtensions
{
	public class ctr_listboxitem
	{
		public string Text = "";
		public string Description = "";
		public CListBox Parent;

		public Bitmap Image;
		public int Index;
		public object Data;

		public RectangleF Rect;

		public ctr_listboxitem(CListBox lbox, object _data, System.Drawing.Bitmap _image, string _text, string _description, int _index)
		{
			this.Data = _data;
			this.Image = _image;
			this.Text = _text;
			this.Description = _description;
			this.Index = _index;
			this.Parent = lbox;
		}

		public void Draw(Graphics g)
		{
			var r = Rect;

			// Keeps the highlight and text clear of the visible scroll bar.
			if (Parent.SBar.Visible)
			{
				r.Width -= Parent.SBar.Width;
			}

			if (IsSelected)
			{
				Color back = Parent.BackColor;
				// The average of R, G and B picks the contrast: a white background averages 255,
				// which is above 200, so it gets a translucent black highlight; darker backgrounds
				// get translucent white.
				int brightness = (back.R + back.G + back.B) / 3;
				if (brightness > 200)
				{
					g.FillRectangle(new SolidBrush(Color.FromArgb(120, 0, 0, 0)), r);
				}
				else
				{
					g.FillRectangle(new SolidBrush(Color.FromArgb(120, 255, 255, 255)), r);
				}
			}

			if (Image != null)
			{
				// The image is drawn as a Rect.Height square at the left edge, and the text starts
				// after it.
				g.DrawImage(Image, Rect.X, Rect.Y, Rect.Height, Rect.Height);

				r.X += Rect.Height;
				r.Width -= Rect.Height;
			}

			g.DrawString(Text, Parent.Font, new SolidBrush(Parent.ForeColor), r);

		}

		public bool IsSelected
		{
			get
			{
				return (Parent.SelectedItem == this);
			}
			set
			{
				// Writes SelectedItem only on a change; clearing touches it only when this item
				// holds the selection.
				if (value)
				{
					if (Parent.SelectedItem == this)
						return;
					Parent.SelectedItem = this;
				}
				else
				{
					if (Parent.SelectedItem != this)
						return;
					Parent.SelectedItem = null;
				}
			}
		}
	}

	public class ItemSelectedEventArgs : EventArgs
	{
		private readonly ctr_listboxitem item;
		public ItemSelectedEventArgs(ctr_listboxitem _item)
		{
			item = _item;
		}
		public ctr_listboxitem Item
		{
			get
			{
				return item;
			}
		}
	}
}
