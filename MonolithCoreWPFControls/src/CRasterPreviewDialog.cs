/*
 * Previews rasterizer output in a resizable dialog whose DataContext is expected to be a
 * MonolithCore.MLRoot; Rasterizer comes from that root's VoxelRaster, and both are null otherwise.
 * When the DataContext changes, the hosted preview control gets the same root, the preview is
 * regenerated, a scroll handler is attached and, if a rasterizer exists, seven root change events
 * are routed to a handler that regenerates while the dialog is visible. Rendering covers only the
 * part of the preview currently visible in the scroll view. UpdatePreview also sizes a placeholder
 * rectangle to the full preview, while UpdateImage, run on scroll, only replaces the image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WPFControlExtensions;
using System.Windows.Media.Imaging;

//
// CRasterPreviewDialog.cs:
// Manages the rasterizer preview dialog.
//

namespace MonolithCoreWPFControls
{
    public class CRasterPreviewDialog : CDialogResizable
    {
        public WPFRasterizationUIPreview Main = new WPFRasterizationUIPreview();
        public MonolithCore.MLRasterizer Rasterizer
        {
            get
            {
                if (VoxelsRoot != null)
                    return VoxelsRoot.VoxelRaster;

                return null;
            }
        }
        public MonolithCore.MLRoot VoxelsRoot
        {
            get
            {
                return DataContext as MonolithCore.MLRoot;
            }
        }
        /// <summary>
        /// Pixel buffer shared by both render methods; it is passed by ref, so the generator may
        /// replace it, and the field keeps whatever array comes back for the next call.
        /// </summary>
        private Byte[] mBitmap = new Byte[4];

        public CRasterPreviewDialog() : base()
        {
            Width  = 200;
            Height = 200;
            ClientContent = Main;

            DataContextChanged += delegate(object sender, DependencyPropertyChangedEventArgs e) 
            {
                Main.DataContext = VoxelsRoot;
                UpdatePreview();

                Main.ScrollView.ScrollChanged += delegate(object o, ScrollChangedEventArgs ev)
                {
                    UpdateImage();
                };

                // Without a rasterizer the root's change events are not subscribed, so only
                // scrolling triggers new renders.
                if (Rasterizer == null)
                    return;

                VoxelsRoot.OnDPIAltered += VoxelsRoot_OnChanged;
                VoxelsRoot.OnIsoValuesAltered += VoxelsRoot_OnChanged;
                VoxelsRoot.OnPatternAltered += VoxelsRoot_OnChanged;
                VoxelsRoot.OnRasterSizeAltered += VoxelsRoot_OnChanged;
                VoxelsRoot.OnSectionLevelAltered += VoxelsRoot_OnChanged;
                VoxelsRoot.OnVoxelsChanged += VoxelsRoot_OnChanged;
                VoxelsRoot.OnColorsAltered += VoxelsRoot_OnChanged;
            };
        }
        private void VoxelsRoot_OnChanged(MonolithLib.VoxelImage sender)
        {
            // A hidden dialog skips the work; CShow regenerates when it is shown again, so changes
            // made meanwhile still appear.
            if (IsVisible)
                UpdatePreview();
        }
        public double SectionZNorm
        {
            // Reads and writes go through the rasterizer's own root rather than VoxelsRoot; the
            // setter then raises SectionZNorm for bindings.
            get { return Rasterizer.VoxelsRoot.SectionZNorm; }
            set { Rasterizer.VoxelsRoot.SectionZNorm = value; NotifyPropertyChanged("SectionZNorm"); } 
        }

        public override void CShow(double _x = -1, double _y = -1)
        {
            base.CShow(_x, _y);
            UpdatePreview();
        }

        public void UpdatePreview()
        {
            if (Rasterizer == null)
                return;

            int fullrx = 0;
            int fullry = 0;
            // Full preview size, used only to size the placeholder rectangle below.
            Rasterizer.GetPreviewDimensions(ref fullrx, ref fullry);

            Int32 rx = 0;
            Int32 ry = 0;
            
            // Scroll offsets are truncated to whole pixels and used as the top-left corner of the
            // requested area.
            Int32 ox = (Int32)Main.ScrollView.HorizontalOffset;
            Int32 oy = (Int32)Main.ScrollView.VerticalOffset;
            Int32 w = (Int32)Main.Image.ActualWidth;
            Int32 h = (Int32)Main.Image.ActualHeight;
            // Before layout the image reports 0 in size; a 128 by 128 area is used instead, so the
            // first render still produces something.
            if (w == 0)
                w = 128;
            if (h == 0)
                h = 128;

            Int32 nox = ox;
            Int32 noy = oy;
            
            Rasterizer.GenerateRasterPreview(new Int32Rect(nox, noy, w, h), ref mBitmap, ref rx, ref ry);
            // If the generator returns a width or height of 0 or less, nothing is drawn and the
            // previous image stays.
            if ((rx <= 0) || (ry <= 0))
                return;
            
            BitmapSource bs = WPFHelper.CreateBGRA32Image(rx, ry, mBitmap, VoxelsRoot.DPIX, VoxelsRoot.DPIY);
            {
                Main.Dispatcher.BeginInvoke
                (
                    new Action
                        (
                            () =>
                            {
                                // Giving the placeholder the full preview size sets the scroll
                                // extent to the whole raster, while Image shows only the rendered
                                // viewport.
                                Main.DummyRectangle.Width = fullrx; Main.DummyRectangle.Height = fullry;
                                Main.Image.Source = bs;
                            }
                        )
                );
            }
        }
        /// <summary>
        /// Same viewport render as UpdatePreview, without querying the full size or resizing the
        /// placeholder, because scrolling does not change the extent.
        /// </summary>
        public void UpdateImage()
        {
            if (Rasterizer == null)
                return;

            Int32 rx = 0;
            Int32 ry = 0;
            
            Int32 ox = (Int32)Main.ScrollView.HorizontalOffset;
            Int32 oy = (Int32)Main.ScrollView.VerticalOffset;
            Int32 w = (Int32)Main.Image.ActualWidth;
            Int32 h = (Int32)Main.Image.ActualHeight;
            if (w == 0)
                w = 128;
            if (h == 0)
                h = 128;

            Int32 nox = ox;
            Int32 noy = oy;
            
            Rasterizer.GenerateRasterPreview(new Int32Rect(nox, noy, w, h), ref mBitmap, ref rx, ref ry);
            if ((rx <= 0) || (ry <= 0))
                return;
            
            BitmapSource bs = WPFHelper.CreateBGRA32Image(rx, ry, mBitmap, VoxelsRoot.DPIX, VoxelsRoot.DPIY);
            {
                Main.Image.Dispatcher.BeginInvoke
                    (
                        new Action
                            (
                                () =>
                                {
                                    Main.Image.Source = bs;
                                }
                            )
                    );
            }
        }
    }
}
