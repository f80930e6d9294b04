/*
 * Code-behind for a user control whose button, menu and mouse handlers pass user actions to an
 * MLSlicePacking object taken from the control's DataContext. Each handler reads SlicePacker and
 * returns without doing anything when the DataContext is not an MLSlicePacking. Otherwise it calls
 * one method on that object. Deleting a folder also needs an MLSliceInfo selected in FoldersList,
 * and a mouse press on an image needs an MLSliceInfo as the clicked element's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MonolithLib;

namespace MonolithCoreWPFControls
{
    /// <summary>
    /// Interaction logic for WPFSlicePacker.xaml
    /// </summary>
    public partial class WPFSlicePacker : UserControl
    {
        public MLSlicePacking SlicePacker
        {
            get
            {
                // The as cast gives null when the DataContext is unset or of any other type, so
                // each caller must check the result for null.
                return DataContext as MLSlicePacking;
            }
        }

        public WPFSlicePacker()
        {
            InitializeComponent();
        }

        private void DeleteFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // The packer is read into a local so the DataContext is evaluated once. Removal
            // happens only when both a packer and a selected MLSliceInfo exist.
            MLSlicePacking packer = SlicePacker;
            if (packer == null) return;
            MLSliceInfo info = FoldersList.SelectedItem as MLSliceInfo;
            if (info == null) return;

            packer.RemoveFolder(info);
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            if (SlicePacker == null) return;
            SlicePacker.Clear();
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            if (SlicePacker == null) return;
            SlicePacker.CollateAndExport();
        }

        private void FromMonolithRastersMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MLSlicePacking packer = SlicePacker;
            if (packer == null) return;
            packer.SelectConfigFile();
        }

        private void FromSingleImageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MLSlicePacking packer = SlicePacker;
            if (packer == null) return;
            packer.SelectSingleImage();
        }

        private void FromSliceFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MLSlicePacking packer = SlicePacker;
            if (packer == null) return;
            packer.SelectSliceInFolder();
        }

        private void FromMultipleImagesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MLSlicePacking packer = SlicePacker;
            if (packer == null) return;
            packer.AddImageStack();
        }

        private void ImageBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null) return;

            // The clicked element's DataContext is the item it shows, not the packer. Selection is
            // set through the item's own SlicePacker reference rather than this control's
            // DataContext, and nothing happens when that reference is null.
            MLSliceInfo info = element.DataContext as MLSliceInfo;
            if (info == null) return;

            if (info.SlicePacker != null)
            {
                info.SlicePacker.SelectedInfo = info;
            }
        }
    }
}
