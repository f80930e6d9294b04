/*
 * A trashed-layer entry that starts a drag through CDragManager on any mouse press, offering its
 * MLLayer DataContext as drop content, or null when the DataContext is anything else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFControlExtensions;

namespace MonolithCoreWPFControls
{
    /// <summary>
    /// Interaction logic for MLTrashedLayer.xaml
    /// </summary>
    public partial class MLTrashedLayer : UserControl, IDropSource
    {
        public MLTrashedLayer()
        {
            InitializeComponent();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // The drag starts at once, with no movement threshold and no check of which button was
            // pressed; the event is marked handled before the base handler runs.
            CDragManager.StartDragging(this, e);
            e.Handled = true;
            base.OnMouseDown(e);
        }

        #region IDropSource Members

        public object DropContent
        {
            get
            {
                if (this.DataContext != null && (this.DataContext is MonolithCore.MLLayer))
                {
                    return this.DataContext as MonolithCore.MLLayer;
                }
                return null;
            }
        }
        #endregion
    }
}
