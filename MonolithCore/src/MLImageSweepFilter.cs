/*
 * Builds a voxel volume from a stack of 2D images, each placed at its own normalized depth Z.
 * Apply sorts a working copy of the images by Z. For each destination slice it picks the
 * neighbouring images from that copy and samples them at the voxel's normalized x and y. It blends
 * the samples linearly or with Catmull-Rom, then composes the result into the destination channel.
 * Adding, removing or editing any entry calls FilterUpdate, and serialization writes one "image"
 * group per entry under "Images".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using MonolithLib;
using CSerializer;
using CGeometrica;
using WPFControlExtensions;
using RenderingGeneric;

namespace MonolithCore
{
	public class MLImageSweepFilter : VoxelChannelFilter
	{
		public enum IMAGEINTERPOLATION { LINEAR, CUBIC, CUBICEQUALINTERVAL };

		protected IMAGEINTERPOLATION interpolation = IMAGEINTERPOLATION.CUBIC;

		[CFileSerializableAttr()]
		public int Interpolation
		{
			get { return (int)interpolation; }
			// The int is cast straight to the enum, so serialized values map by enum position.
			set { interpolation = (IMAGEINTERPOLATION)value; NotifyPropertyChanged("Interpolation"); }
		}

		protected ObservableCollection<MLImageSweepEntry> images =
			new ObservableCollection<MLImageSweepEntry>();


		public override Guid GUID
		{
			get { return new Guid("{BD687A84-E593-4C53-A77C-E26AC661CD67}"); }
		}

		public override bool AppearsInUI
		{
			get
			{
				return true;
			}
		}

		public override string TypeName
		{
			get
			{
				return "Image Sweep";
			}
		}

		public override string Description
		{
			get
			{
				return "create volume from a series of images";
			}
		}

		public override string CategoryName
		{
			get
			{
				return TOOLCATEGORIES.FROMIMAGES;
			}
		}

		public override VoxelCompositionFunction DefaultCompositionFunction
		{
			get { return new VoxelCompositionFunctionAdd(); }
		}

		public override void GatherResources(String rootfolder, String folder)
		{
			foreach(MLImageSweepEntry im in Images)
				im.GatherResources(rootfolder, folder);
			base.GatherResources(rootfolder, folder);
		}

		public ObservableCollection<MLImageSweepEntry> Images
		{
			get { return images; }
		}

		public MLImageSweepEntry AddImage()
		{
			return AddImage(0.5);
		}

		public MLImageSweepEntry AddImage(double z)
		{
			MLImageSweepEntry im = new MLImageSweepEntry();
			im.Z = z;
			AddImage(im);
			return im;
		}

		public MLImageSweepEntry AddImage(String fname, double z)
		{
			MLImageSweepEntry im = new MLImageSweepEntry();
			im.Z = z;
			im.FileName = fname;
			AddImage(im);
			return im;
		}

		/// <summary>
		/// Null and already present entries are ignored. Otherwise the entry is added and its
		/// property changes are hooked, so later edits to the entry also call FilterUpdate.
		/// </summary>
		public void AddImage(MLImageSweepEntry img)
		{
			if (img == null)
				return;
			if (Images.Contains(img))
				return;
			Images.Add(img);

			FilterUpdate();
		img.PropertyChanged+=new System.ComponentModel.PropertyChangedEventHandler(img_PropertyChanged);

		}

		void img_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			FilterUpdate();
		}

		public void RemoveImage(MLImageSweepEntry img)
		{
			if (img == null)
				return;
			if (!Images.Contains(img))
				return;

			Images.Remove(img);

			// A freshly built handler for the same target and method compares equal under delegate
			// equality, so this unsubscribes the handler that AddImage attached.
			img.PropertyChanged-=new System.ComponentModel.PropertyChangedEventHandler(img_PropertyChanged);

			FilterUpdate();
		}

		public override void Clear()
		{
			// Going through RemoveImage detaches each entry's handler, and it calls FilterUpdate
			// once per removed image.
			while (images.Count != 0)
			{
				RemoveImage(images[0]);
			}
			base.Clear();
		}

		public override void Serialize(CRasterFileChunkGroup _parent)
		{
			base.Serialize(_parent);

			CRasterFileChunkGroup gr = _parent.AddGroup("Images");
			foreach (MLImageSweepEntry l in Images)
			{
				l.AutoSerialize(gr.AddGroup("image"));
			}
		}

		public override void DeSerialize(CRasterFileChunkGroup _parent)
		{
			base.DeSerialize(_parent);

			CRasterFileChunkGroup gr = _parent.GetGroup("Images");
			if (gr == null)
				return;
			// Each child group becomes a new entry added through AddImage, so it is hooked for
			// updates. The entries are appended to any images already present.
			foreach (CRasterFileChunkGroup gchild in gr.Children.OfType<CRasterFileChunkGroup>())
			{
				MLImageSweepEntry im = new MLImageSweepEntry();
				im.AutoDeSerialize(gchild);
				AddImage(im);
			}
		}


		public override bool BuildUI(UICreationContext uiContext)
		{
			base.BuildUI(uiContext);
			MLImageSweepControl ct = new MLImageSweepControl();
			ct.DataContext = this;
			uiContext.AddControl(ct, false);
			return true;
		}
		public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
		{
			if (_dst == null || _src == null)
				return;

			// Returning early here guarantees that GetImages below has at least one image, so it
			// always returns true and l advances once per voxel.
			if (images.Count == 0)
				return;

			double[] dst = _dst.Data;
			double[] src = _src.Data;
			double[] msk = (_mask == null) ? null : _mask.Data;

			VoxelCompositionFunction f = (_f == null) ? VoxelCompositionFunction.Copy : _f;

			// Each spacing maps the first index to 0 and the last to 1, so x and y also run from 0
			// to 1 across the destination.
			double xperimage = _dst.Rz > 1 ? 1.0 / (_dst.Rz - 1.0) : 0.0;
			double ddx = _dst.Rx > 1 ? 1.0 / (_dst.Rx - 1.0) : 0.0;
			double ddy = _dst.Ry > 1 ? 1.0 / (_dst.Ry - 1.0) : 0.0;

			double x = 0, y = 0, z = 0;
			double tm = 0, d = 0, m0 = 0, m1 = 0, m2 = 0, m3 = 0, mask = 1.0;

			MLImageSweepEntry im0, im1, im2, im3;

			// get working images
			List<MLImageSweepEntry> im = new List<MLImageSweepEntry>(images.Count);
			foreach (MLImageSweepEntry ime in images)
				im.Add(ime);

			// sort them by Z
			im.Sort((MLImageSweepEntry a, MLImageSweepEntry b) =>
			{
				return a.Z.CompareTo(b.Z);
			});


			// Each slice k sits at normalized depth k/(Rz-1), so with Rz = 5 the slices fall at 0,
			// 0.25, 0.5, 0.75 and 1.0; Rz of 1 gives a zero step, so its one slice sits at 0.
			for (int k = 0, l = 0; k < _dst.Rz; k++)
			{
				z = k * xperimage;
				d = 0;

				if(GetImages(z, out im0, out im1, out im2, out im3, out d, im))
				{
					// loop pixels
					for (int j = 0; j < _dst.Ry; j++)
					{
						y = j * ddy;
						// l is the flat voxel index in x-fastest, then y, then z order. It is
						// never reset, so it must advance in step with the three nested loops.
						for (int i = 0; i < _dst.Rx; i++, l++)
						{
							x = i * ddx;

								m0 = im0.Image.GetPixelAtN(x, y);
								m1 = im1.Image.GetPixelAtN(x, y);
								m2 = im2.Image.GetPixelAtN(x, y);
								m3 = im3.Image.GetPixelAtN(x, y);


							// interpolate
							if (interpolation == IMAGEINTERPOLATION.LINEAR)
								tm = m1 + (m2 - m1) * d;
							else
								tm = Interpolations.CatmullRomInterpolate(m0, m1, m2, m3, d);

								mask = ((msk == null) ?
									1 : msk[l]);

								// The interpolated sample is composed with the existing
								// destination value, weighted by the mask value, which defaults to
								// 1 without a mask.
								dst[l] = f.Apply(tm, dst[l], mask);

						}
					}
				}
			}

			_dst.VoxelsChanged();
		}

		public bool GetImages(double zn, out MLImageSweepEntry m1, out MLImageSweepEntry m2, out double dz, List<MLImageSweepEntry> img)
		{
			m1 = null;
			m2 = null;
			dz = 0;
			if (img.Count == 0)
				return false;

			if (img.Count == 1)
			{
				m1 = img[0];
				m2 = img[0];
				dz = 0;
				return true;
			}

			int i = 0;

			// i becomes the first image whose Z is strictly above zn, or Count if none is. An
			// image with Z equal to zn therefore ends up as m1 with dz = 0.
			for (i = 0; i < img.Count; i++)
			{
				if (img[i].Z > zn)
					break;
			}

			m1 = img[Math.Max(i - 1, 0)];
			m2 = img[Math.Min(i, img.Count - 1)];
			double d = m2.Z - m1.Z;
			if (d == 0)
				dz = 0.5;
			else
				dz = (zn - m1.Z) / d;

			return true;
		}

		/// <summary>
		/// Works like the two-image version and also returns the outer neighbours, clamped to the
		/// list ends. Example with Z = {0, 0.5, 1} and zn = 0.25: i = 1, so m0 and m1 are img[0],
		/// m2 is img[1], m3 is img[2], and dz = 0.25 / 0.5 = 0.5. Below the first Z or at or above
		/// the last, m1 and m2 are the same end image, so d is 0 and dz is set to 0.5.
		/// </summary>
		public bool GetImages(double zn, out MLImageSweepEntry m0, out MLImageSweepEntry m1, out MLImageSweepEntry m2, out MLImageSweepEntry m3, out double dz, List<MLImageSweepEntry> img)
		{
			m0 = null;
			m1 = null;
			m2 = null;
			m3 = null;
			dz = 0;
			if (img.Count == 0)
				return false;

			if (img.Count == 1)
			{
				m0 = img[0];
				m1 = img[0];
				m2 = img[0];
				m3 = img[0]; 
				dz = 0;
				return true;
			}

			int i = 0;

			for (i = 0; i < img.Count; i++)
			{
				if (img[i].Z > zn)
					break;
			}

			m0 = img[Math.Max(i - 2, 0)];
			m1 = img[Math.Max(i - 1, 0)];
			m2 = img[Math.Min(i, img.Count - 1)];
			m3 = img[Math.Min(i + 1, img.Count - 1)];
			double d = m2.Z - m1.Z;
			if (d == 0)
				dz = 0.5;
			else
				dz = (zn - m1.Z) / d;

			return true;
		}

		public override BitmapImage Icon
		{
			get { return WPFHelper.GetImageFromResource("Resources/tool_imagesweep.png", "MonolithCore"); }
		}
	}
}
