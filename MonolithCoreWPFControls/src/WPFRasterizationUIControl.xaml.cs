/*
 * Edits a pattern library for the rasterizer that this control reads from its DataContext, and
 * opens companion windows for previewing and slice packing. The DataContext is read as an MLRoot,
 * which supplies both the rasterizer and the selected pattern. Add, delete, load and save all act
 * on the static PatternType.Patterns collection. The preview window follows the IsPreviewVisible
 * dependency property, and the window's own close button sets that property back to false. Both
 * windows live in static fields, so all instances of this control share the same two windows,
 * which are built lazily the first time they are requested.
 */
using System.Collections.Generic;

using System.IO;

using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using Microsoft.Win32; // openfile and save file dialog

using MonolithCore;

using MonolithCoreWPFControls;

namespace MonolithCoreWPFControls
{
    /// <summary>
    /// Interaction logic for WPFRasterizationUIControl.xaml
    /// </summary>
	public partial class WPFRasterizationUIControl : UserControl
	{
        /// <summary>
        /// These stay null until the matching property getter first runs, so read them through
        /// RasterPreviewDialog and RasterSlicePackingControl, which create the windows.
        /// </summary>
        protected static CRasterPreviewDialog rasterPreviewDialog = null;
        protected static CRasterSlicePacker rasterSlicePackingControl = null;

        public WPFRasterizationUIControl()
        {
            this.InitializeComponent();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(WPFRasterizationUIControl_DataContextChanged);

            this.Loaded += new RoutedEventHandler(WPFRasterizationUIControl_Loaded);
        }

        private void WPFRasterizationUIControl_Loaded(object sender, RoutedEventArgs e)
        {
            bool inDesignMode = System.ComponentModel.DesignerProperties.GetIsInDesignMode(this);

            if (inDesignMode)
            {
                return;
            }
         
        }

        public CRasterPreviewDialog RasterPreviewDialog
        {
            get
            {
                if (rasterPreviewDialog == null)
                {
                    rasterPreviewDialog = new CRasterPreviewDialog();
                    // The owner is the topmost visual ancestor. If that ancestor is not a Window,
                    // or there is none, the as-cast leaves Owner null.
                    rasterPreviewDialog.Owner = GetTopLevelControl(this) as Window;
                    rasterPreviewDialog.TitleText = "Rasterization Preview";

                    // The lambda captures this instance. Closing the window therefore clears
                    // IsPreviewVisible here, and the property callback then calls HidePreview.
                    rasterPreviewDialog.OnCloseButtonPressed += o => { IsPreviewVisible = false; };
                }

                return rasterPreviewDialog;
            }
        }

        public CRasterSlicePacker RasterSlicePackingControl
        {
            get
            {
                if (rasterSlicePackingControl == null)
                {
                    rasterSlicePackingControl = new CRasterSlicePacker();
                    rasterSlicePackingControl.Owner = GetTopLevelControl(this) as Window;
                    rasterSlicePackingControl.ShowInTaskbar = true;
                    rasterSlicePackingControl.Title = "Slice Packing";
                    rasterSlicePackingControl.TitleText = "Slice Packing";


                    // The close button calls CHide on the window itself. This control keeps no
                    // visibility state for slice packing, so SlicePackingButton_Click can show the
                    // same window again.
                    rasterSlicePackingControl.OnCloseButtonPressed += o => { rasterSlicePackingControl.CHide(); return; };
                }

                return rasterSlicePackingControl;
            }
        }

        private void WPFRasterizationUIControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reading the property here builds the preview window on the first DataContext change,
            // so the preview has the current data even before it is shown.
            RasterPreviewDialog.DataContext = e.NewValue;
        }

        private void AddMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            if (menuItem == null)
                return;

            // The clicked item's DataContext must be the PatternType whose Create result gets
            // added. Items bound to anything else do nothing.
            PatternType patternType = menuItem.DataContext as PatternType;

            if (patternType == null)
                return;

            PatternType patternTypeNew = patternType.Create();

            patternTypeNew.Name = "New Pattern";
            PatternType.Patterns.Add(patternTypeNew);
        }

        public MLRasterizer Rasterizer
        {
            get
            {
                return VoxelsRoot != null ? VoxelsRoot.VoxelRaster : null;
            }
        }

        public MLRoot VoxelsRoot
        {
            get
            {
                return this.DataContext as MLRoot;
            }
        }
        

        /// <summary>
        /// Climbs VisualTreeHelper.GetParent until it returns null and keeps the last non-null
        /// ancestor. For control, Grid, Border, Window the result is the Window. A control with no
        /// parent gives null.
        /// </summary>
        protected DependencyObject GetTopLevelControl(DependencyObject control)
        {
            DependencyObject tmp = control;
            DependencyObject parent = null;
            while ((tmp = VisualTreeHelper.GetParent(tmp)) != null)
            {
                parent = tmp;
            }
            return parent;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // A non-null Rasterizer implies a non-null VoxelsRoot, so the VoxelsRoot reads below
            // cannot see null.
            if (Rasterizer == null)
                return;

            if (VoxelsRoot.SelectedPattern != null)
            {
                PatternType.Patterns.Remove(VoxelsRoot.SelectedPattern);
            }
        }

        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            PatternType.LoadPatternLibary();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            PatternType.SavePatternLibary();
        }

        private void GenerateButton_Click(object sender, RoutedEventArgs e)
        {
            if (Rasterizer == null)
                return;

            if (VoxelsRoot.SelectedPattern != null)
            {
                SaveFileDialog fileSaveDialog = new SaveFileDialog();

                // Set filter for file extension and default file extension 
                fileSaveDialog.Filter = "BMP Files(*.bmp)|*.bmp";

                // ShowDialog returns bool?. Only true means the user confirmed; both false and
                // null skip the export.
                bool? result = fileSaveDialog.ShowDialog();

                // Process save file dialog box results 
                if (result == true)
                {
                    // The dialog is shown before the export starts and is passed to
                    // LaunchRasterExport.
                    CRasterGenerateDialog generateDialog = new CRasterGenerateDialog();
                    generateDialog.CShow();

                    Rasterizer.LaunchRasterExport(fileSaveDialog.FileName, VoxelsRoot.SelectedPattern, generateDialog);
                }
            }
        }

        private void ListViewPatterns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Rasterizer == null)
                return;

            // Clearing happens before the null check, so deselecting leaves the grid empty instead
            // of keeping the previous pattern's editor.
            PatternPropertiesGrid.Children.Clear();

            if (VoxelsRoot.SelectedPattern != null)
            {
                UIElement control = VoxelsRoot.SelectedPattern.BuildUI(Rasterizer);

                if (control != null)
                {
                    Grid.SetRow(control, 0);
                    Grid.SetColumn(control, 0);
                    PatternPropertiesGrid.Children.Add(control);
                }
            }
        }

        protected void ShowPreview()
        {
            if (RasterPreviewDialog.IsVisible)
                return;

            // This is the control's top-right corner in screen pixels. The next line converts it
            // to device-independent units, which window positions use. At 150% scaling, 1500,300
            // becomes 1000,200.
            Point p = this.PointToScreen(new Point(this.ActualWidth, 0));
            p = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(p);
            RasterPreviewDialog.CShow(p.X, p.Y);
            // Owner is reassigned on each show so it follows the window currently hosting this
            // control.
            RasterPreviewDialog.Owner = GetTopLevelControl(this) as Window;
        }

        protected void HidePreview()
        {
            if (!RasterPreviewDialog.IsVisible)
                return;

            RasterPreviewDialog.CHide();
        }
        

        /// <summary>
        /// Defaults to false. WPF calls the callback only when the value actually changes, so
        /// setting the same value twice does not show or hide the window again.
        /// </summary>
        public static readonly DependencyProperty IsPreviewVisibleProperty =
            DependencyProperty.Register("IsPreviewVisible", typeof(bool), typeof(WPFRasterizationUIControl),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(IsPreviewVisibleChangedCallback)));



        public bool IsPreviewVisible
        {
            get { return (bool)GetValue(IsPreviewVisibleProperty); }
            set { SetValue(IsPreviewVisibleProperty, value); }
        }

        private static void IsPreviewVisibleChangedCallback(DependencyObject controlInstance, DependencyPropertyChangedEventArgs e)
        {
            WPFRasterizationUIControl control = controlInstance as WPFRasterizationUIControl;
            if (control == null) return;

            bool isPreviewVisible = (bool)e.NewValue;

            if (isPreviewVisible)
                control.ShowPreview();
            else
                control.HidePreview();
        }

        private void SlicePackingButton_Click(object sender, RoutedEventArgs e)
        {
            // The first click creates the shared window through the property getter.
            RasterSlicePackingControl.CShow();
        }
	}
}
