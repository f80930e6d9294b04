/*
 * Owner-draws a vertical list of items, each ItemHeight tall and stacked in the order they were
 * added. Once the items no longer fit, a narrow scroll bar docked on the right is shown. The
 * scroll bar's Y0 is the scroll offset: painting shifts drawing up by it and mouse hit tests add
 * it back, so both work in content coordinates. A mouse press on an item selects it and raises
 * ItemSelected, and the item under the pointer gets a translucent overlay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using C = System.ComponentModel;
using F = System.Windows.Forms;
using G = System.Drawing;

namespace WinFormControlExtensions
{
    public partial class CListBox : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Raised only by a mouse press on a different item; setting SelectedItem or calling
        /// SelectItem does not raise it.
        /// </summary>
        [C.Category("Action"), C.Description("Fires when item selection changed")]
        public event ItemSelectedHandler ItemSelected;
        // ---------------------------------------------
        private List<ctr_listboxitem> Items = new List<ctr_listboxitem>();
        int itemheight = 40;
        // ---------------------------------------------
        ctr_listboxitem selected;
        /// <summary>
        /// The item under the pointer, or null; it is drawn with the hover overlay.
        /// </summary>
        ctr_listboxitem mouseOverItem;
        // ---------------------------------------------
        public CSideScrollBar SBar;
        // ---------------------------------------------
        G.RectangleF ContainerRect = new G.RectangleF(0, 0, 10, 10);

        public CListBox()
        {
            // The scroll bar is created before InitializeComponent and starts hidden; with no
            // items, UpdateScrollbar keeps it hidden.
            SBar = new CSideScrollBar();
            SBar.Parent = this;
            SBar.Visible = false;
            SBar.Dock = F.DockStyle.Right;
            SBar.Width = 8;
            InitializeComponent();
            DoubleBuffered = true;
            UpdateScrollbar();
            SBar.Scrolled += new ScrolledHandler(SBar_Scrolled);
        }

        protected virtual void OnItemSelected(ItemSelectedEventArgs e)
        {
            if (ItemSelected != null) ItemSelected(this, e);
        }

        void SBar_Scrolled(object sender, ScrolledEventArgs e)
        {
            UpdateRects();
            Invalidate();
        }

        public int ItemHeight
        {
            get { return itemheight; }
            set
            {
                itemheight = value;
                UpdateRects();
                UpdateScrollbar();
                Invalidate();
            }
        }

        /// <summary>
        /// ContainerRect is the visible window in content coordinates, that is, the client
        /// rectangle moved down by the scroll offset. OnPaint uses it to skip items out of view.
        /// </summary>
        void UpdateRects()
        {
            ContainerRect = ClientRectangle;
            ContainerRect.Y = Y0;
        }

        public float Y0
        {
            get
            {
                if (SBar.Visible)
                    return SBar.Y0;
                return 0;
            }
        }

        void UpdateScrollbar()
        {

            // The bar is shown and reset to the top only when it goes from hidden to visible, so
            // the scroll position survives adding more items. For example, 3 items of 40 make 120,
            // which is more than a 115-high control, so the bar shows.
            if (ContentHeight > ClientRectangle.Height)
            {
                if (!SBar.Visible)
                {
                    SBar.Visible = true;
                    SBar.Y0 = 0;
                }
            }
            else
            {
                SBar.Visible = false;
                SBar.Y0 = 0;
                return;
            }
            SBar.ContainerHeight = this.Height;
            SBar.ContentHeight = ContentHeight;
        }

        public int ContentHeight
        {
            get { return itemheight * Items.Count; }
        }

        public ctr_listboxitem AddItem(object _data, Bitmap _image, string _text, string _description, int _index)
        {
            ctr_listboxitem item = new ctr_listboxitem(this, _data, _image, _text, _description, Items.Count - 1);
            // The rect is set before Add, so ContentHeight still uses the old count: the third
            // item lands at y 80 with height 40.
            item.Rect = new RectangleF(0, ContentHeight, Width, itemheight);
            Items.Add(item);
            UpdateScrollbar();
            UpdateRects();
            Invalidate();
            return item;
        }

        protected override void OnResize(EventArgs e)
        {
            UpdateRects();
            UpdateScrollbar();
            for (int i = 0; i < Items.Count; i++)
                Items[i].Rect.Width = Width;
            base.OnResize(e);

        }

        public ctr_listboxitem SelectedItem
        {
            get { return selected; }
            set
            {
                if (selected == value) return;
                selected = value;
                Invalidate();
            }
        }

        public void SelectItem(int index)
        {
            // An out-of-range index, including -1, clears the selection.
            if (index < 0 || index >= Items.Count)
            {
                SelectedItem = null;
                return;
            }
            SelectedItem = Items[index];
        }

        protected override void OnPaint(F.PaintEventArgs e)
        {

            // Shifts all drawing up by Y0, so item rects kept in content coordinates appear at
            // their scrolled position.
            e.Graphics.Transform = new G.Drawing2D.Matrix(1, 0, 0, 1, 0, -Y0);

            // Items are culled only while the bar is visible; otherwise every item fits and all
            // are drawn.
            for (int i = 0; i < Items.Count; i++)
                if (!SBar.Visible || ContainerRect.IntersectsWith(Items[i].Rect))
                    Items[i].Draw(e.Graphics);
            if (mouseOverItem != null)
            {
                // Picks an overlay that contrasts with the background. An average RGB above 200,
                // such as 240 for (240,240,240), gets a dark overlay; anything else gets a light
                // one.
                int lumens = (this.BackColor.R + this.BackColor.G + this.BackColor.B) / 3;
                if (lumens > 200)
                    e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(120, 0, 0, 0)), mouseOverItem.Rect);
                else
                    e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(120, 255, 255, 255)), mouseOverItem.Rect);
            }
            e.Graphics.ResetTransform();
        }

        ctr_listboxitem GetItemUnderMouse(float _x, float _y)
        {
            // Adds Y0 to turn the pointer position into content coordinates; the first item
            // containing it wins.
            G.PointF ptf = new PointF(_x, _y + Y0);
            for (int i = 0; i < Items.Count; i++)
                if (Items[i].Rect.Contains(ptf)) return Items[i];
            return null;
        }

        protected override void OnMouseDown(F.MouseEventArgs e)
        {
            ctr_listboxitem item = GetItemUnderMouse(e.X, e.Y);
            // Pressing empty space or the already selected item changes nothing.
            if (item != null && item != SelectedItem)
            {
                SelectedItem = item;
                OnItemSelected(new ItemSelectedEventArgs(SelectedItem));
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(F.MouseEventArgs e)
        {
            ctr_listboxitem item = GetItemUnderMouse(e.X, e.Y);
            // Invalidates only when the hovered item changes, not on every mouse move.
            if (item != mouseOverItem)
            {
                mouseOverItem = item;
                this.Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (mouseOverItem != null)
            {
                mouseOverItem = null;
                this.Invalidate();
            }
            base.OnMouseLeave(e);
        }
    }
}
