/*
 * Declares the handler type and event arguments that carry the chosen item when CListBox raises
 * ItemSelected after a mouse press.
 */
using System;

namespace WinFormControlExtensions
{
    public delegate void ItemSelectedHandler(object sender, ItemSelectedEventArgs e);

    public class ItemSelectedEventArgs : EventArgs
    {
        private ctr_listboxitem item;
        public ItemSelectedEventArgs(ctr_listboxitem _item)
        {
            item = _item;
        }

        public ctr_listboxitem SelectedItem { get { return item; } }
    }
}
