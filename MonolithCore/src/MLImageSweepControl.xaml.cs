/*
 * Handles the buttons of an image-sweep editor by acting on the MLImageSweepFilter in DataContext.
 * Add appends an entry and selects it, Delete removes the clicked row's entry, and Load picks an
 * image file for that entry and asks the filter to update.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonolithCore
{
    /// <summary>
    /// Interaction logic for MLImageSweepControl.xaml
    /// </summary>
    public partial class MLImageSweepControl : UserControl
    {
        public MLImageSweepControl()
        {
            InitializeComponent();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            MLImageSweepFilter f = DataContext as MLImageSweepFilter;
            if (f == null) return;

            MLImageSweepEntry entry = f.AddImage();
            ImagesList.SelectedItem = entry;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            MLImageSweepFilter f = DataContext as MLImageSweepFilter;
            if (f == null) return;

            Button button = sender as Button;
            if (button == null) return;
            // The entry comes from the clicked button's own DataContext, not from the list
            // selection.
            MLImageSweepEntry image = button.DataContext as MLImageSweepEntry;
            if (image == null) return;

            f.RemoveImage(image);
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            MLImageSweepFilter f = DataContext as MLImageSweepFilter;
            if (f == null) return;

            Button button = sender as Button;
            if (button == null) return;
            MLImageSweepEntry image = button.DataContext as MLImageSweepEntry;
            if (image == null) return;


            var d = new Microsoft.Win32.OpenFileDialog();
            d.Filter = "Image files (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png";

            if (d.ShowDialog() == true)
            {
                // Setting FileName also loads the bitmap into the entry, so FilterUpdate runs
                // after the image is in place. Both happen only when the dialog is confirmed.
                image.FileName = d.FileName;

                f.FilterUpdate();
            }
        }

    }
}
