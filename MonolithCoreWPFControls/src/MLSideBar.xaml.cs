/*
 * Side-bar handlers that act on the MLRoot held in the control's DataContext: they clear meshes or
 * load them from a chosen .3dm file, add a comment at the root's centre, and save or load styles
 * through the shared MLMasterStyler. Each handler that needs the root returns quietly when the
 * DataContext is not an MLRoot. The swatch handlers move colours between the MLStyleColor selected
 * in UISelector and the global swatch list in CColorControl.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using MonolithCore;
using WPFControlExtensions;

namespace MonolithCoreWPFControls
{
    /// <summary>
    /// Interaction logic for MLSideBar.xaml
    /// </summary>
    public partial class MLSideBar : UserControl
    {
        

        public MLSideBar()
        {
            InitializeComponent();
        }

        private void ClearMeshesButton_Click(object sender, RoutedEventArgs e)
        {
            MLRoot Root = this.DataContext as MLRoot;

            if (Root == null)
                return;

            Root.Meshes.Clear();
            // PatternAltered is called after both clearing and importing, so each mesh change here
            // is followed by it.
            Root.PatternAltered();
        }

        private void ImportMeshesButton_Click(object sender, RoutedEventArgs e)
        {
            MLRoot Root = this.DataContext as MLRoot;

            if (Root == null)
                return;

            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "Rhino Files(*.3dm)|*.3dm";
            // ShowDialog returns a nullable bool, so comparing with true makes both a cancel
            // (false) and a null result skip the import.
            if (ofd.ShowDialog() == true)
            {
                Root.Meshes.LoadRhino(ofd.FileName);
                Root.PatternAltered();
            }
        }

        private void addCommentButton_Click(object sender, RoutedEventArgs e)
        {
            MLRoot Root = this.DataContext as MLRoot;

            if (Root == null)
                return;

                Root.Comments.AddComment(Root.Center, ":)");
        }

        private void SaveStyleButton_Click(object sender, RoutedEventArgs e)
        {
            MLMasterStyler.Styler.Save();
        }

        private void LoadStyleButton_Click(object sender, RoutedEventArgs e)
        {
            MLMasterStyler.Styler.Load();
        }

        /// <summary>
        /// A left press copies the swatch's red, green, blue and alpha into the selected style
        /// colour, and a right press removes the swatch from the global list. Other buttons do
        /// nothing. The sender must be a Rectangle bound to a CColorSwatch, and a style colour must
        /// be selected.
        /// </summary>
        private void swatchRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Shapes.Rectangle r = sender as System.Windows.Shapes.Rectangle;

            if (r == null)
                return;

            CColorSwatch cs = r.DataContext as CColorSwatch;
            if (cs == null)
                return;

            MLStyleColor clr = UISelector.SelectedItem as MLStyleColor;
            if (clr == null)
                return;

            if (e.ChangedButton == MouseButton.Left)
            {
                clr.Red = cs.Red;
                clr.Green = cs.Green;
                clr.Blue = cs.Blue;
                clr.Alpha = cs.Alpha;
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                CColorControl.GlobalColorSwatches.Remove(cs);
            }
        }

        private void StoreColorButton_Click(object sender, RoutedEventArgs e)
        {
            MLStyleColor clr = UISelector.SelectedItem as MLStyleColor;
            if (clr == null)
                return;
            // The new swatch takes the colour's current components, and an equal swatch already in
            // the list is not checked for.
            CColorControl.GlobalColorSwatches.Add(new CColorSwatch(clr.Red, clr.Green, clr.Blue, clr.Alpha));
        }
    }
}
