/*
 * Helps build WPF user interfaces from code: it loads images from assembly resources, turns raw
 * BGRA bytes or System.Drawing bitmaps into BitmapSource objects, sets up data bindings, and adds
 * labelled controls to panels. The Bitmap overload of CreateBGRA32Image handles 32bpp ARGB bitmaps
 * itself and sends every other pixel format through the raw-byte overload. Each Add method appends
 * its new control to the end of the panel's Children and returns that control, so the caller can
 * set it up further or bind it with BindObjects. Every member except AddSlider is static.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Drawing;

namespace WPFControlExtensions
{
    public class WPFHelper
    {
        /// <summary>
        /// Keyed by resource path only, and read by GetImageFromResource before it builds a pack
        /// URI.
        /// </summary>
        static private Dictionary<string, BitmapImage> ResourceImages = new Dictionary<string, BitmapImage>();

        /// <summary>This method returns an embedded resource as a BitmapImage</summary>
        /// <param name="_path">Path in the project to the file, e.g. "Resources/Images/Add.png"</param>
        /// <param name="_application">The name of the assembly to read from (the one running the code, when in doubt)</param>
        /// <remarks>This function expects the image to be added into Visual Studio as:
        /// 	Copy to Output Directory: (at this point the setting doesn't matter, but can be handy)
        /// 	Build Action: Resource
        /// </remarks>
        public static BitmapImage GetImageFromResource(string _path, string _application)
        {
            // cached?
            BitmapImage image;
            if (ResourceImages.TryGetValue(_path, out image) == true)
                return image;

            // load assm
            string name = Assembly.GetExecutingAssembly().FullName;
            name = _application;
            Uri uri = new Uri(@"pack://application:,,,/" + name + ";component/" + _path, UriKind.Absolute);

            // Any exception thrown while the BitmapImage is built from the URI ends in a null
            // return, so callers must check for null.
            try
            {
                BitmapImage img = new BitmapImage(uri);
                return img;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Creates a BitmapImage from raw BGRA data, with the transparency.</summary>
        /// <param name="_w">The width of the built image</param>
        /// <param name="_h">The height of the built image</param>
        /// <param name="_data">The bytes containing the Blue, Green, Red and Alpha bytes (and must have a minimum length to account for the width/height)</param>        /// <returns>A image created from the given raw data, can be null if something goes wrong</returns>
        public static BitmapSource CreateBGRA32Image(int _w, int _h, byte[] _data, double dpiX = 96.0, double dpiY = 96.0)
        {
            // A 10x5 image needs at least 10*5*4 = 200 bytes; extra bytes are allowed, and a zero
            // width or height also gives null.
            if (_w == 0 || _h == 0 || _data.Length < (_w * _h * 4))
                return null;

            PixelFormat pixelFormat = PixelFormats.Bgra32;
            // Bgra32 has 32 bits per pixel, so this is (32+7)/8 = 4, and the stride for a width of
            // 10 is 40 bytes.
            int bytesPerPixel = (pixelFormat.BitsPerPixel + 7) / 8;
            int stride = bytesPerPixel * _w;

            // The palette is null because Bgra32 is not an indexed format.
            return BitmapSource.Create(_w, _h, dpiX, dpiY, pixelFormat, null, _data, stride);
        }

        public static BitmapSource CreateBGRA32Image(Bitmap _bmp)
        {
            if (_bmp == null)
                return null;

            // GDI+ stores Format32bppArgb pixels in memory in B, G, R, A byte order, which matches
            // Bgra32, so the locked buffer can be passed on directly.
            if (_bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
            {
                System.Drawing.Imaging.BitmapData data;

                data = _bmp.LockBits(new System.Drawing.Rectangle(0, 0, _bmp.Width, _bmp.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                PixelFormat pixelFormat = PixelFormats.Bgra32;
                int bytesPerPixel = (pixelFormat.BitsPerPixel + 7) / 8;
                int stride = bytesPerPixel * _bmp.Width;

                // Uses the locked data's own Stride and a buffer size of Height*Stride.
                BitmapSource result = BitmapSource.Create(_bmp.Width, _bmp.Height, _bmp.HorizontalResolution, _bmp.VerticalResolution, pixelFormat, null, data.Scan0, data.Height * data.Stride, data.Stride);

                // The bits are unlocked only after Create has read from Scan0.
                _bmp.UnlockBits(data);

                return result;
            }

            // Other pixel formats are copied pixel by pixel into a tightly packed
            // 4-bytes-per-pixel buffer.
            byte[] imageData = new byte[_bmp.Width * _bmp.Height * 4];

            int index = 0;

            for (int y = 0; y < _bmp.Height; y++)
                for (int x = 0; x < _bmp.Width; x++)
                {
                    System.Drawing.Color col = _bmp.GetPixel(x, y);
                    // Bytes are written row by row, so pixel (x=2, y=1) of a 10-pixel-wide image
                    // starts at index (1*10+2)*4 = 48.
                    imageData[index++] = col.B;
                    imageData[index++] = col.G;
                    imageData[index++] = col.R;
                    imageData[index++] = col.A;
                }

            // The raw overload builds the image and keeps the bitmap's own DPI.
            return CreateBGRA32Image(_bmp.Width, _bmp.Height, imageData, _bmp.HorizontalResolution, _bmp.VerticalResolution);
        }

        /// <summary>
        /// Works with any DependencyObject through BindingOperations; the mode defaults to TwoWay,
        /// and a converter is set only when one is given.
        /// </summary>
        public static Binding BindObjects(
            object src,
            string srcProperty,
            DependencyObject dest,
            DependencyProperty dstProperty,
            BindingMode _mode = BindingMode.TwoWay,
            IValueConverter _converter = null)
        {
            Binding binding = new Binding(srcProperty);
            binding.Mode = _mode;
            binding.Source = src;
            if (_converter != null)
                binding.Converter = _converter;
            BindingOperations.SetBinding(dest, dstProperty, binding);

            // The binding is returned so the caller can keep a reference to it.
            return binding;
        }

        /// <summary>
        /// Overload resolution picks this one for FrameworkElement targets, since it is more
        /// specific, and it binds through the element's own SetBinding.
        /// </summary>
        public static Binding BindObjects(
            object src,
            string srcProperty,
            FrameworkElement dest,
            DependencyProperty dstProperty,
            BindingMode _mode = BindingMode.TwoWay,
            IValueConverter _converter = null)
        {
            Binding binding = new Binding(srcProperty);
            binding.Mode = _mode;
            binding.Source = src;
            if (_converter != null)
                binding.Converter = _converter;
            dest.SetBinding(dstProperty, binding);

            return binding;
        }

        /// <summary>
        /// The CheckBox is a FrameworkElement, so this uses the FrameworkElement overload: a
        /// two-way binding between the window's "CIsVisible" path and IsChecked.
        /// </summary>
        public static Binding BindWindowVisibility(System.Windows.Controls.CheckBox _check, CDialog _window)
        {
            return BindObjects(_window, "CIsVisible", _check, CheckBox.IsCheckedProperty);
        }

        public static Button AddButton(Panel _parent, string _name)
        {
            Button btn = new Button();
            _parent.Children.Add(btn);
            btn.Content = _name;
            return btn;
        }

        public static ComboBox AddComboBox(Panel _parent, string _name)
        {
            // Only an empty name skips the label; a null name still takes the labelled path, with
            // null label content.
            if (_name == "")
            {
                ComboBox combo_ = new ComboBox();
                _parent.Children.Add(combo_);
                return combo_;
            }

            System.Windows.Controls.Label lbl = new System.Windows.Controls.Label();
            lbl.Content = _name;
            ComboBox combo = new ComboBox();

            // use a grid
            Grid grid = new Grid();
            // Default ColumnDefinitions are star-sized, so the label and the combo box each get
            // half of the grid's width.
            ColumnDefinition gridCol1 = new ColumnDefinition();
            ColumnDefinition gridCol2 = new ColumnDefinition();
            RowDefinition gridRow1 = new RowDefinition();
            grid.ColumnDefinitions.Add(gridCol1);
            grid.ColumnDefinitions.Add(gridCol2);
            grid.RowDefinitions.Add(gridRow1);

            Grid.SetRow(lbl, 0);
            Grid.SetColumn(lbl, 0);

            Grid.SetRow(combo, 0);
            Grid.SetColumn(combo, 1);

            // parent
            grid.Children.Add(lbl);
            grid.Children.Add(combo);
            // The panel receives the grid, but the method returns the combo box inside it.
            _parent.Children.Add(grid);

            return combo;
        }

        public static CCheckBox AddCheckBox(Panel _parent, string _name)
        {
            CCheckBox check = new CCheckBox();
            check.Content = _name;
            _parent.Children.Add(check);
            return check;
        }

        public static System.Windows.Controls.Label AddLabel(Panel _parent, string _name)
        {
            System.Windows.Controls.Label lbl = new System.Windows.Controls.Label();
            _parent.Children.Add(lbl);
            lbl.Content = _name;
            return lbl;
        }

        /// <summary>
        /// Unlike the other helpers, this is an instance method, so it needs a WPFHelper instance
        /// or a subclass override.
        /// </summary>
        public virtual System.Windows.Controls.Slider AddSlider(Panel _parent, string _name, double _value, double _min, double _max)
        {
            System.Windows.Controls.Slider slider = new System.Windows.Controls.Slider();
            _parent.Children.Add(slider);
            slider.Value = _value;
            slider.Minimum = _min;
            slider.Maximum = _max;
            return slider;
        }

        public static SliderWithText AddSliderWithText(Panel _parent, string _name, double _value, double _min, double _max)
        {
            SliderWithText slider = new SliderWithText();
            _parent.Children.Add(slider);
            // The control gets a fixed height of 25 before its label and range are set.
            slider.Height = 25;
            slider.LabelText = _name;
            slider.Value = _value;
            slider.Minimum = _min;
            slider.Maximum = _max;
            return slider;
        }

        public static CTextBoxCommit AddTextBox(Panel _parent, string _value)
        {
            CTextBoxCommit text = new CTextBoxCommit();
            _parent.Children.Add(text);
            // _value is used as the box's starting text, not as a label.
            text.Text = _value;
            return text;
        }
    }
}
