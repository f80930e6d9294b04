using System;
using System.Collections.Generic;
using System.Linq;

using CSerializer;
using MonolithLib;

using System.Windows.Controls;
using WPFControlExtensions;

namespace MonolithCore
{
	/// <summary>
	/// Fills a channel by sampling three images over normalized box coordinates u, v, w in 0..1: XY
	/// at (u, v), YZ at (v, w), ZX at (w, u). The chosen method combines the samples per voxel, and
	/// the composition function merges the result into the destination under the mask.
	/// </summary>
	public class MLFilterFromImageBox : VoxelChannelFilter
	{

		public override Guid GUID { get { return new System.Guid("{89409343-1518-4358-8CFC-F2652FBEB82F}"); } }

        public override bool AppearsInUI { get { return true; } }

		public override string TypeName { get { return "From Image"; } }

		public override string Description { get { return "Create a field from 3 images extruded along the sides of a box"; } }

        public override string CategoryName { get { return TOOLCATEGORIES.FROMIMAGES; } }

		public override VoxelCompositionFunction DefaultCompositionFunction { get { return new VoxelCompositionFunctionAdd(); } }

        /// <summary>
        /// Stored in files as its int value, so the numbers must stay fixed. NUM is the count of
        /// methods, not a method.
        /// </summary>
        public enum VOXELIZATIONMETHOD
        {
            MULTIPLY = 0,
            ADD = 1,
            MIN = 2,
            MAX = 3,
            NUM = 4,
        }

        /// <summary>
        /// The serialized form, with no range check. A stored value outside 0..3 matches no branch
        /// in Apply, which then changes no voxel.
        /// </summary>
        [CFileSerializableAttr]
        public int VoxelizationMethodInt
        {
            get { return (int)VoxelizationMethod; }
            set { VoxelizationMethod = (VOXELIZATIONMETHOD) value; }
        }

        private VOXELIZATIONMETHOD mVoxelizationMethod = VOXELIZATIONMETHOD.ADD;
        public VOXELIZATIONMETHOD VoxelizationMethod
        {
            get { return mVoxelizationMethod; }
            // Assigning the current method again raises nothing and skips the update.
            set { if (mVoxelizationMethod != value)
                {
                    mVoxelizationMethod = value;
                    NotifyPropertyChanged("VoxelizationMethod");
                    FilterUpdate();
                }
            }
        }

        /// <summary>
        /// The paths go into the backing fields, so the images are not reloaded and no filter
        /// update runs.
        /// </summary>
        override public void GatherResources(string rootfolder, string folder)
        {
            mFileNameXY = VoxelObject.GatherFile(rootfolder, folder, FileNameXY);
            mFileNameYZ = VoxelObject.GatherFile(rootfolder, folder, FileNameYZ);
            mFileNameZX = VoxelObject.GatherFile(rootfolder, folder, FileNameZX);
            base.GatherResources(rootfolder, folder);
        }

        /// <summary>
        /// An empty name marks that face unused in Apply, whatever its Use flag says.
        /// </summary>
        private string mFileNameXY = "", mFileNameYZ = "", mFileNameZX = "";

		[CFileSerializableAttr]
		public string FileNameXY {
			get { return mFileNameXY; }
			// The bitmap is loaded before notifying, so the update runs on the new pixels. Every
			// assignment reloads the file.
			set { 
				mFileNameXY = value;
				mImageXY.FromBitmap(mFileNameXY);
				NotifyPropertyChanged("FileNameXY");
				FilterUpdate();
			}
		}
        private MLImage2D mImageXY = new MLImage2D();
		/// <summary>
		/// Replacing the image leaves FileNameXY as it was. Apply checks the name, so an image set
		/// without a name is never sampled.
		/// </summary>
		public MLImage2D ImageXY {
			get { return mImageXY; }
			set {
				mImageXY = value;
				NotifyPropertyChanged("ImageXY");
				FilterUpdate();
			}
		}

		[CFileSerializableAttr]
		public string FileNameYZ {
			get { return mFileNameYZ; }
			set { 
				mFileNameYZ = value;
				mImageYZ.FromBitmap(mFileNameYZ);
				NotifyPropertyChanged("FileNameYZ");
				FilterUpdate();
			}
		}
		private MLImage2D mImageYZ = new MLImage2D();
		public MLImage2D ImageYZ {
			get { return mImageYZ; }
			set {
				mImageYZ = value;
				NotifyPropertyChanged("ImageYZ");
				FilterUpdate();
			}
		}

		[CFileSerializableAttr]
		public string FileNameZX {
			get { return mFileNameZX; }
			set { 
				mFileNameZX = value;
				mImageZX.FromBitmap(mFileNameZX);
				NotifyPropertyChanged("FileNameZX");
				FilterUpdate();
			}
		}
		private MLImage2D mImageZX = new MLImage2D();
		public MLImage2D ImageZX {
			get { return mImageZX; }
			set {
				mImageZX = value;
				NotifyPropertyChanged("ImageZX");
				FilterUpdate();
			}
		}

        bool mUseXY = true;

        [CFileSerializableAttr]
        public bool UseXY
        {
            get { return mUseXY; }
            // Notifies and updates on every assignment, even when the value is unchanged.
            set { mUseXY = value; NotifyPropertyChanged("UseXY"); FilterUpdate(); }
        }

        bool mUseYZ = true;

        [CFileSerializableAttr]
        public bool UseYZ
        {
            get { return mUseYZ; }
            set { mUseYZ = value; NotifyPropertyChanged("UseYZ"); FilterUpdate(); }
        }

        bool mUseZX = true;

        [CFileSerializableAttr]
        public bool UseZX
        {
            get { return mUseZX; }
            set { mUseZX = value; NotifyPropertyChanged("UseZX"); FilterUpdate(); }
        }

        public override bool BuildUI(UICreationContext uiContext)
        {
            base.BuildUI(uiContext);

            ImageLoadTab tabXY = new MonolithCore.ImageLoadTab("XY:...");
            uiContext.AddControl(tabXY, false);
            tabXY.FileNameButton.Click += (@_o, _e) => { 
                var d = new Microsoft.Win32.OpenFileDialog();
                d.Filter = "Image files (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png";
                bool? result = d.ShowDialog();
                if (result == true)
                {
                    // The property loads the image before the thumbnail below is built from it.
                    FileNameXY = d.FileName;
                    tabXY.FileNameButton.Content = "XY:" + System.IO.Path.GetFileName(FileNameXY);
                    tabXY.ImageThumb.Source = ImageXY.BuildWPFImage();
                }
            };
            WPFHelper.BindObjects(this, "UseXY", tabXY.CheckBox, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, System.Windows.Data.BindingMode.TwoWay, null);

            ImageLoadTab tabYZ = new MonolithCore.ImageLoadTab("YZ:...");
            uiContext.AddControl(tabYZ, false);
            tabYZ.FileNameButton.Click += (@_o, _e) => { 
                var d = new Microsoft.Win32.OpenFileDialog();
                d.Filter = "Image files (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png";
                bool? result = d.ShowDialog();
                if (result == true)
                {
                    FileNameYZ = d.FileName;
                    tabYZ.FileNameButton.Content = "YZ:" + System.IO.Path.GetFileName(FileNameYZ);
                    tabYZ.ImageThumb.Source = ImageYZ.BuildWPFImage();
                }
            };
            WPFHelper.BindObjects(this, "UseYZ", tabYZ.CheckBox, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, System.Windows.Data.BindingMode.TwoWay, null);

            ImageLoadTab tabZX = new MonolithCore.ImageLoadTab("ZX:...");
            uiContext.AddControl(tabZX, false);
            tabZX.FileNameButton.Click += (@_o, _e) => { 
                var d = new Microsoft.Win32.OpenFileDialog();
                d.Filter = "Image files (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png";
                bool? result = d.ShowDialog();
                if (result == true)
                {
                    FileNameZX = d.FileName;
                    tabZX.FileNameButton.Content = "ZX:" + System.IO.Path.GetFileName(FileNameZX);
                    tabZX.ImageThumb.Source = ImageZX.BuildWPFImage();
                }
            };
            WPFHelper.BindObjects(this, "UseZX", tabZX.CheckBox, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, System.Windows.Data.BindingMode.TwoWay, null);

            var vmlist = new System.Collections.Generic.List<object>();
            // The loop stops before NUM, so the count is never offered as a method.
            for (int i = 0; i < (int)(VOXELIZATIONMETHOD.NUM); ++i) vmlist.Add((VOXELIZATIONMETHOD)(i));
            uiContext.AddComboBox(VoxelizationMethod, vmlist, "", "VoxelizationMethod");
            return true;
        }

        override public void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
		{
			if (_dst == null || _src == null) return;
			double[] dst = _dst.Data;
			double[] mask = _mask == null ? null : _mask.Data;
			// A null composition function falls back to a plain copy.
			VoxelCompositionFunction fnc = _f == null ? VoxelCompositionFunction.Copy : _f;

			// The steps put the first and last voxel on 0 and 1. Rx = 5 gives du = 0.25, so x = 4
			// samples u = 1.0. An axis one voxel wide samples only 0.
			double du = _dst.Rx > 1 ? 1.0 / (_dst.Rx - 1.0) : 0.0;
			double dv = _dst.Ry > 1 ? 1.0 / (_dst.Ry - 1.0) : 0.0;
			double dw = _dst.Rz > 1 ? 1.0 / (_dst.Rz - 1.0) : 0.0;
			double u = 0.0, v = 0.0, w = 0.0;
            double dstX = 0.0, dstY = 0.0, dstZ = 0.0;

            double m = 1.0;
            double fieldVal = 0.0;

            // ADD averages the faces in use, and unused faces add 0. Two faces at 0.4 and 0.8 give
            // 0.6. With no face in use the weight clamps to 1 and the field is 0.
            if (mVoxelizationMethod == VOXELIZATIONMETHOD.ADD)
            {

                double weight = 3.0;
                if (!mUseXY || mFileNameXY == "") --weight;
                if (!mUseYZ || mFileNameYZ == "") --weight;
                if (!mUseZX || mFileNameZX == "") --weight;
                if (weight < 1.0) weight = 1.0;
                weight = 1.0 / weight;

                // The index runs x fastest, then y, then z, so dst and the mask must hold Rx*Ry*Rz
                // values in that order.
                int index = 0;
                for (int z = 0; z < _dst.Rz; ++z)
                {
                    w = z * dw;
                    for (int y = 0; y < _dst.Ry; ++y)
                    {
                        v = y * dv;
                        for (int x = 0; x < _dst.Rx; ++x)
                        {
                            u = x * du;

                            dstX = (mUseXY && (mFileNameXY != "")) ? mImageXY.GetPixelAtN(u, v) : 0.0;
                            dstY = (mUseYZ && (mFileNameYZ != "")) ? mImageYZ.GetPixelAtN(v, w) : 0.0;
                            dstZ = (mUseZX && (mFileNameZX != "")) ? mImageZX.GetPixelAtN(w, u) : 0.0;

                            // Without a mask every voxel gets full weight 1.
                            m = (mask == null ? 1.0 : mask[index]);
                            fieldVal = (dstX + dstZ + dstY) * weight;

                            // Apply the CompositionMethod with the mask.
                            dst[index] = fnc.Apply(fieldVal, dst[index], m);

                            ++index;
                        }
                    }
                }
            }
            else if (mVoxelizationMethod == VOXELIZATIONMETHOD.MULTIPLY)
            {
                int index = 0;
                for (int z = 0; z < _dst.Rz; ++z)
                {
                    w = z * dw;
                    for (int y = 0; y < _dst.Ry; ++y)
                    {
                        v = y * dv;
                        for (int x = 0; x < _dst.Rx; ++x)
                        {
                            u = x * du;

                            // Unused faces give 1, which leaves the product unchanged. With no
                            // face in use the field is 1 everywhere.
                            dstX = (mUseXY && (mFileNameXY != "")) ? mImageXY.GetPixelAtN(u, v) : 1.0;
                            dstY = (mUseYZ && (mFileNameYZ != "")) ? mImageYZ.GetPixelAtN(v, w) : 1.0;
                            dstZ = (mUseZX && (mFileNameZX != "")) ? mImageZX.GetPixelAtN(w, u) : 1.0;

                            m = (mask == null ? 1.0 : mask[index]);
                            fieldVal = dstX * dstZ * dstY;

                            // Apply the CompositionMethod with the mask.
                            dst[index] = fnc.Apply(fieldVal, dst[index], m);

                            ++index;
                        }
                    }
                }
            }
            else if (mVoxelizationMethod == VOXELIZATIONMETHOD.MIN)
            {
                int index = 0;
                for (int z = 0; z < _dst.Rz; ++z)
                {
                    w = z * dw;
                    for (int y = 0; y < _dst.Ry; ++y)
                    {
                        v = y * dv;
                        for (int x = 0; x < _dst.Rx; ++x)
                        {
                            u = x * du;

                            // Unused faces give 1 here too, so with no face in use the field is 1
                            // everywhere.
                            dstX = (mUseXY && (mFileNameXY != "")) ? mImageXY.GetPixelAtN(u, v) : 1.0;
                            dstY = (mUseYZ && (mFileNameYZ != "")) ? mImageYZ.GetPixelAtN(v, w) : 1.0;
                            dstZ = (mUseZX && (mFileNameZX != "")) ? mImageZX.GetPixelAtN(w, u) : 1.0;

                            m = (mask == null ? 1.0 : mask[index]);
                            fieldVal = Math.Min(dstX, Math.Min(dstY, dstZ));

                            // Apply the CompositionMethod with the mask.
                            dst[index] = fnc.Apply(fieldVal, dst[index], m);

                            ++index;
                        }
                    }
                }
            }
            else if (mVoxelizationMethod == VOXELIZATIONMETHOD.MAX)
            {
                int index = 0;
                for (int z = 0; z < _dst.Rz; ++z)
                {
                    w = z * dw;
                    for (int y = 0; y < _dst.Ry; ++y)
                    {
                        v = y * dv;
                        for (int x = 0; x < _dst.Rx; ++x)
                        {
                            u = x * du;

                            // Unused faces give 0, so with no face in use the field is 0
                            // everywhere.
                            dstX = (mUseXY && (mFileNameXY != "")) ? mImageXY.GetPixelAtN(u, v) : 0.0;
                            dstY = (mUseYZ && (mFileNameYZ != "")) ? mImageYZ.GetPixelAtN(v, w) : 0.0;
                            dstZ = (mUseZX && (mFileNameZX != "")) ? mImageZX.GetPixelAtN(w, u) : 0.0;

                            m = (mask == null ? 1.0 : mask[index]);
                            fieldVal = Math.Max(dstX, Math.Max(dstY, dstZ));

                            // Apply the CompositionMethod with the mask.
                            dst[index] = fnc.Apply(fieldVal, dst[index], m);

                            ++index;
                        }
                    }
                }
            }
            // Raised for every method, including a stored value that matched no branch.
            _dst.VoxelsChanged();
		}

        public override System.Windows.Media.Imaging.BitmapImage Icon
        {
			get { return WPFHelper.GetImageFromResource("Resources/tool_imagecube.png", "MonolithCore"); }
        }

	}

}
