/*
 * Holds a 3D scalar volume as a list of VoxelChannel arrays that share one grid resolution (mRx,
 * mRy, mRz) and one box from (X0,Y0,Z0) to (X1,Y1,Z1). Every SetDimensions overload ends in
 * Resized, which pushes the resolution to each channel and rebuilds the extents DX..DZ and sample
 * spacings DDX..DDZ that indexing, sampling and point lookups depend on. The Layout setter
 * reorders, retypes or creates channels so the list lines up with the layout's channel names, and
 * Serialize, DeSerialize and SetBoundaryToZero rely on that alignment. Volumes can be filled from
 * bitmaps, slice folders or compressed vol files, sampled by trilinear interpolation, and turned
 * into marching-cubes meshes. Data edits raise OnVoxelsChanged, and property edits raise
 * PropertyChanged.
 */
using System;
using System.Collections.Generic;
using CGeometrica;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using CSerializer;
using System.ComponentModel;

namespace MonolithLib
{
    public class VoxelImage : ICFileSerializable, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Channel list, kept aligned with Layout.Channels by the Layout setter; Dispose sets it to
        /// null.
        /// </summary>
        public VoxelChannelList channels = new VoxelChannelList();

        private VoxelImageLayout mLayout;

        /// <summary>
        /// Derived values rebuilt by Resized and not serialized: DX..DZ are the box extents,
        /// DDX..DDZ the distance between adjacent samples, i.e. extent/(resolution-1). They stay at
        /// 1 until the first Resized call.
        /// </summary>
        public double DX=1, DY=1, DZ=1, DDX=1, DDY=1, DDZ=1;
        [CFileSerializableAttr]
        public double X0;
        [CFileSerializableAttr]
        public double Y0;
        [CFileSerializableAttr]
        public double Z0;
        [CFileSerializableAttr]
        public double X1;
        [CFileSerializableAttr]
        public double Y1;
        [CFileSerializableAttr]
        public double Z1;

        /// <summary>
        /// RGBA components in the order red, green, blue, alpha, each meant to be in 0..1;
        /// getComponent clamps them when building a Color.
        /// </summary>
        [CFileSerializableAttr]
        protected double[] mColor1  = { 0.9, 0.95, 1, 0.3 };
        [CFileSerializableAttr]
        protected double[] mColor2  = { 1, 0.2, 0.4, 1 };

        protected double mRepeatX = 1;
        protected double mRepeatY = 1;
        protected double mRepeatZ = 1;

        /// <summary>
        /// Grid resolution per axis. Only SetDimensions writes it, and the convenience overloads
        /// clamp it to 2..500.
        /// </summary>
        [CFileSerializableAttr]
        public int mRx = 2;
        [CFileSerializableAttr]
        public int mRy = 2;
        [CFileSerializableAttr]
        public int mRz = 2;

        /// <summary>
        /// The constructor does not call Resized, so the spacings keep their initial value of 1
        /// until SetDimensions or DeSerialize runs. No handlers can be attached yet, so
        /// VoxelsChanged does nothing here.
        /// </summary>
        public VoxelImage(VoxelImageLayout _layout)
        {
            Layout = _layout;
            VoxelsChanged();
        }

        /// <summary>
        /// Fixed type identifier, returned fresh on every call.
        /// </summary>
        public virtual Guid GUID { get { return new Guid("{F8EC2DB8-102E-4C52-B7B2-E89AE396A3F4}"); } }
        
        [CFileSerializableAttr(ShouldCreateNew=true)]
        public VoxelImageLayout Layout
        {
            get { return mLayout; }
            set
            {
                // Assigning null or the same layout object is ignored, so the channel list is not
                // rebuilt.
                if (value == null || value == mLayout) return;
                mLayout = value;
                List<VoxelChannel> extralist = new List<VoxelChannel>();
                // The match list is indexed in step with the layout's channel names and holds null
                // where no existing channel fits; leftover channels are collected in extralist.
                List<VoxelChannel> compatiblelist = Channels.GetMatches(mLayout,extralist);
                for (int i=0;i<mLayout.Channels.Length;i++)
                {
                    // For each unmatched slot, the first leftover channel is reused and retyped to
                    // the layout's name. Only when no leftovers remain is a fresh channel created.
                    // Leftovers still unused at the end are dropped from the list.
                    if (compatiblelist[i] == null)
                    {
                        if (extralist.Count != 0)
                        {
                            compatiblelist[i] = extralist[0];
                            extralist[0].ChannelType = mLayout.Channels[i];
                            extralist.RemoveAt(0);
                        }
                        else
                            compatiblelist[i] = CreateCompatibleChannel(mLayout.Channels[i]);
                    }
                }

                // The list is replaced in layout order, so Channels[i] has type Layout.Channels[i]
                // from here on.
                Channels.Clear();
                Channels.AddRange(compatiblelist);

                VoxelsChanged();
                NotifyPropertyChanged("Layout");
                NotifyPropertyChanged("ChannelCount");
            }
        }

        /// <summary>
        /// Returns a channel bound to this image and tagged with the given type name.
        /// </summary>
        protected VoxelChannel CreateCompatibleChannel(string ctype)
        {
            return new VoxelChannel(this) { ChannelType = ctype };
        }
        
        public int ChannelCount
        {
            get
            {
                // Dispose sets the list to null, so this null check makes ChannelCount return 0
                // afterwards instead of throwing.
                if (Channels == null) return 0;
                return Channels.Count;
            }
        }

        /// <summary>
        /// Returns the existing channel of that type if there is one. Otherwise it appends a new
        /// channel, which sits outside the layout order.
        /// </summary>
        public VoxelChannel AddChannel(string _channelType)
        {
            VoxelChannel cit = GetChannel(_channelType);
            if (cit == null)
            {
                cit = new VoxelChannel(this);
                Channels.Add(cit);
                cit.ChannelType = _channelType;
            }
            return cit;
        }

        public VoxelChannel GetChannel(string _channelType)
        {
            return Channels.FindByType(_channelType);
        }

        public VoxelChannelList Channels
        {
            get { return channels; }
        }

        /// <summary>
        /// Both box corners, and the extent and spacing vectors, are built as new CVector values on
        /// every access.
        /// </summary>
        public CVector P0 { get { return new CVector(X0, Y0, Z0); } }
        public CVector P1 { get { return new CVector(X1, Y1, Z1); } }
        public CVector DP { get { return new CVector(DX, DY, DZ); } }
        public CVector DDP { get { return new CVector(DDX, DDY, DDZ); } }

        #region COLORS
        /// <summary>
        /// Maps 0..1 to a byte, rounding half up and clamping. For example, 0.3 gives 76.5+0.5,
        /// truncated to 77, and -0.2 gives 0.
        /// </summary>
        protected int getComponent(double d)
        {
            int i = (int)(d * 255.0 + 0.5);
            if (i < 0) return 0;
            if (i > 255) return 255;
            return i;
        }

        public Color Color1 {
            get
            {
                return Color.FromArgb(getComponent(Alpha1), getComponent(Red1), getComponent(Green1), getComponent(Blue1));
            }
        }

        public Color Color2{
            get { return Color.FromArgb(getComponent(Alpha2), getComponent(Red2), getComponent(Green2), getComponent(Blue2)); }
        }


        /// <summary>
        /// Each channel setter writes one array slot and raises PropertyChanged with its own name;
        /// SetColor1 and SetColor2 write the same arrays without notifying.
        /// </summary>
        public virtual double Red1
        {
            get { return mColor1[0]; }
            set
            {
                mColor1[0] = value;
                NotifyPropertyChanged("Red1");
            }
        }

        public virtual double Green1
        {
            get { return mColor1[1]; }
            set
            {
                mColor1[1] = value;
                NotifyPropertyChanged("Green1");
            }
        }

        public virtual double Blue1
        {
            get { return mColor1[2]; }
            set
            {
                mColor1[2] = value;
                NotifyPropertyChanged("Blue1");
            }
        }

        public virtual double Alpha1
        {
            get { return mColor1[3]; }
            set
            {
                mColor1[3] = value;
                NotifyPropertyChanged("Alpha1");
            }
        }

        public virtual double Red2
        {
            get { return mColor2[0]; }
            set
            {
                mColor2[0] = value;
                NotifyPropertyChanged("Red2");
            }
        }

        public virtual double Green2
        {
            get { return mColor2[1]; }
            set
            {
                mColor2[1] = value;
                NotifyPropertyChanged("Green2");
            }
        }

        public virtual double Blue2
        {
            get { return mColor2[2]; }
            set
            {
                mColor2[2] = value;
                NotifyPropertyChanged("Blue2");
            }
        }

        public virtual double Alpha2
        {
            get { return mColor2[3]; }
            set
            {
                mColor2[3] = value;
                NotifyPropertyChanged("Alpha2");
            }
        }
        #endregion

        [CFileSerializableAttr]
        public virtual double RepeatX
        {
            get { return mRepeatX; }
            set
            {
                // Values below 1 are ignored without error, so a repeat factor never drops below
                // 1. The repeat setters raise no notification.
                if (value < 1) return;
                mRepeatX = value;
            }
        }

        [CFileSerializableAttr]
        public virtual double RepeatY
        {
            get { return mRepeatY; }
            set
            {
                if (value < 1) return;
                mRepeatY = value;
            }
        }

        [CFileSerializableAttr]
        public virtual double RepeatZ
        {
            get { return mRepeatZ; }
            set
            {
                if (value < 1) return;
                mRepeatZ = value;
            }
        }

        /// <summary>
        /// Raises OnVoxelsChanged, if anyone is subscribed, after data or geometry edits.
        /// </summary>
        public virtual void VoxelsChanged()
        {
            if (mVoxelsChanged == null) return;
            mVoxelsChanged(this);
        }

        public event VoxelsChangedHandler OnVoxelsChanged
        {
            add { mVoxelsChanged += value; }
            remove { mVoxelsChanged -= value; }
        }

        /// <summary>
        /// The clone is taken before SetDimensions, so it keeps the old resolution and data. Each
        /// channel of this image, now resized, is then refilled by resampling from the clone's
        /// matching channel.
        /// </summary>
        public virtual void Resample(int rx, int ry, int rz)
        {
            VoxelImage vi = Clone();
            SetDimensions(rx, ry, rz, X0, Y0, Z0, X1, Y1, Z1);
            for (int i = 0; i < ChannelCount; i++)
                vi.Channels[i].CopyResampledTo(Channels[i], false);
        }

        /// <summary>
        /// Changes only the box and calls Resized; the resolution stays as it is and
        /// OnVoxelsChanged is not raised.
        /// </summary>
        public virtual void SetDimensions(CVector p0, CVector p1)
        {
            X0 = p0.x;
            Y0 = p0.y;
            Z0 = p0.z;
            X1 = p1.x;
            Y1 = p1.y;
            Z1 = p1.z;
            Resized();
        }

        public virtual void SetDimensions(double _x0, double _y0, double _z0, double _x1, double _y1, double _z1)
        {
            X0 = _x0;
            Y0 = _y0;
            Z0 = _z0;
            X1 = _x1;
            Y1 = _y1;
            Z1 = _z1;
            Resized();
        }

        /// <summary>
        /// The new image gets the same layout object, so its channel list has the same types and
        /// order before CloneTo copies the rest.
        /// </summary>
        public virtual VoxelImage Clone()
        {
            VoxelImage vi = new VoxelImage(Layout);
            CloneTo(vi);
            return vi;
        }

        public void CloneTo(VoxelImage vd)
        {
            // CloneTo copies layout, resolution, box, repeat factors and colors. It then copies
            // channel data pairwise, up to the smaller channel count.
            vd.Layout = Layout;
            vd.SetDimensions(Rx, Ry, Rz, X0, Y0, Z0, X1, Y1, Z1);
            vd.RepeatX = RepeatX;
            vd.RepeatY = RepeatY;
            vd.RepeatZ = RepeatZ;

            vd.SetColor1(mColor1[0], mColor1[1], mColor1[2], mColor1[3]);
            vd.SetColor2(mColor2[0], mColor2[1], mColor2[2], mColor2[3]);

            for (int i = 0; i < ChannelCount && i < vd.ChannelCount; i++)
            {
                Channels[i].CopyTo(vd.Channels[i], true);
            }
        }

        //ONLY FOR VOLUMES OF THE SAME RESOLUTION
        public void CloneSingleChannelTo(VoxelImage vd, string _channel)
        {
            // Copies only between grids of equal resolution; a mismatch or a missing channel on
            // either side returns without copying.
            if (Rx != vd.Rx || Ry != vd.Ry || Rz != vd.Rz) return;
            VoxelChannel vc0 = GetChannel(_channel);
            VoxelChannel vc1 = vd.GetChannel(_channel);
            if (vc0 == null || vc1 == null) return;
            vc0.CopyTo(vc1, true);
        }

        /// <summary>
        /// Unlike the one-name overload, this one passes false as the copy flag, since the source
        /// and target channel types can differ.
        /// </summary>
        public void CloneSingleChannelTo(VoxelImage vd, string _srcchannel, string _dstchannel)
        {
            if (Rx != vd.Rx || Ry != vd.Ry || Rz != vd.Rz) return;
            VoxelChannel vc0 = GetChannel(_srcchannel);
            VoxelChannel vc1 = vd.GetChannel(_dstchannel);
            if (vc0 == null || vc1 == null) return;
            vc0.CopyTo(vc1, false);
        }

        /// <summary>
        /// Requires equal resolution; the target's layout is set to this one's before the data of
        /// each channel is copied.
        /// </summary>
        public void CloneChannelsTo(VoxelImage vd)
        {
            if (Rx != vd.Rx || Ry != vd.Ry || Rz != vd.Rz) return;
            vd.Layout = Layout;
            for (int i = 0; i < ChannelCount && i < vd.ChannelCount; i++)
            {
                Channels[i].CopyTo(vd.Channels[i], true);
            }
        }

        /// <summary>
        /// Zeroes every channel but raises no VoxelsChanged.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < ChannelCount; i++)
                Channels[i].Fill(0);
        }

        public double CenterX { get { return (X0 + X1) * 0.5; } }
        public double CenterY { get { return (Y0 + Y1) * 0.5; } }
        public double CenterZ { get { return (Z0 + Z1) * 0.5; } }
        /// <summary>
        /// Midpoint of the box. For example, X0=-1 and X1=3 give CenterX=1.
        /// </summary>
        public CVector Center { get { return (P0 + P1) * 0.5; } }

        public void SetColor1(double _r, double _g, double _b, double _a)
        {
            mColor1[0] = _r;
            mColor1[1] = _g;
            mColor1[2] = _b;
            mColor1[3] = _a;
        }

        public void SetColor2(double _r, double _g, double _b, double _a)
        {
            mColor2[0] = _r;
            mColor2[1] = _g;
            mColor2[2] = _b;
            mColor2[3] = _a;
        }

        public int Rx { get { return mRx; } }
        public int Ry { get { return mRy; } }
        public int Rz { get { return mRz; } }
        /// <summary>
        /// Axis 0, 1 and 2 return the x, y and z resolution; any other value returns 0.
        /// </summary>
        public int Resolution(int i)
        {
            if (i == 0) return mRx;
            if (i == 1) return mRy;
            if (i == 2) return mRz;
            return 0;
        }

        /// <summary>
        /// Fills Channels[0] from the red value and Channels[1] from the green value of the bitmap,
        /// then normalizes each channel and notifies. It expects at least two channels to exist.
        /// </summary>
        public void CreateFromImage(string filename, BITMAPVOXELIZATIONMETHOD vMethod, double _dx, double _dy, double _dz)
        {
            Bitmap img = new Bitmap(filename);
            if (img == null || img.Width == 0) return;

            Bitmap resampled;
            if (vMethod == BITMAPVOXELIZATIONMETHOD.ADD || vMethod==BITMAPVOXELIZATIONMETHOD.MULTIPLY)
            {
                // ADD and MULTIPLY first stretch the image to a d-by-d square, with d the larger
                // side; for example, 300x200 becomes 300x300. The grid becomes d³ over a box from
                // the origin to (_dx,_dy,_dz).
                int d = Math.Max(img.Width, img.Height);
                resampled = new Bitmap(d, d, PixelFormat.Format24bppRgb);
                
                using (Graphics g = Graphics.FromImage(resampled))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;   
                    g.DrawImage(img, 0,0, d, d);
                }

                SetDimensions(d, d, d,
                    0, 0, 0, _dx, _dy, _dz);

                int index = 0;
                for (int i = 0; i < Rz; i++)
                {
                    for (int j = 0; j < Ry; j++)
                    {
                        for (int k = 0; k < Rx; k++)
                        {
                            // Each voxel combines three lookups in the same square image, one per
                            // axis pair: (x,y), (y,z) and (x,z). This builds a solid from one
                            // picture used as three orthogonal projections.
                            Color xl = resampled.GetPixel(k, j);
                            Color yl = resampled.GetPixel(j, i);
                            Color zl = resampled.GetPixel(k, i);

                            if (vMethod == BITMAPVOXELIZATIONMETHOD.ADD)
                            {
                                // Raw byte values are combined before normalization. ADD reaches
                                // at most 765, and MULTIPLY reaches at most 255³ = 16581375.
                                Channels[0].Data[index] = xl.R + yl.R + zl.R;
                                Channels[1].Data[index] = xl.G + yl.G + zl.G;
                            }
                            else if (vMethod == BITMAPVOXELIZATIONMETHOD.MULTIPLY)
                            {
                                Channels[0].Data[index] = xl.R * yl.R * zl.R;
                                Channels[1].Data[index] = xl.G * yl.G * zl.G;
                            }

                            index++;
                        }
                    }
                }
            }
            else if (vMethod == BITMAPVOXELIZATIONMETHOD.EXTRUDEXY)
            {
                // The extrude modes keep the image size and repeat each pixel over two layers
                // along the third axis. For example, a 64x32 image gives 64x32x2 for EXTRUDEXY.
                resampled = new Bitmap(img);

                SetDimensions(resampled.Width, resampled.Height, 2,
                    0,0,0,
                    _dx, _dy, _dz);

                int index = 0;
                for (int i = 0; i < Rz; i++)
                {
                    for (int j = 0; j < Ry; j++)
                    {
                        for (int k = 0; k < Rx; k++)
                        {
                            Channels[0].Data[index] = resampled.GetPixel(k, j).R;
                            Channels[1].Data[index] = resampled.GetPixel(k, j).G;
                            index++;
                        }
                    }
                }
            }
            else if (vMethod == BITMAPVOXELIZATIONMETHOD.EXTRUDEYZ)
            {
                resampled = new Bitmap(img);

                SetDimensions(2, resampled.Width, resampled.Height,
                    0, 0, 0,
                    _dx, _dy, _dz);

                int index = 0;
                for (int i = 0; i < Rz; i++)
                {
                    for (int j = 0; j < Ry; j++)
                    {
                        for (int k = 0; k < Rx; k++)
                        {
                            // EXTRUDEYZ maps pixel x to grid y and pixel y to grid z, so every x
                            // layer holds the same pixel.
                            Channels[0].Data[index] = resampled.GetPixel(j, i).R;
                            Channels[1].Data[index] = resampled.GetPixel(j, i).G;
                            index++;
                        }
                    }
                }
            }
            else if (vMethod == BITMAPVOXELIZATIONMETHOD.EXTRUDEZX)
            {
                resampled = new Bitmap(img);

                SetDimensions(resampled.Width, 2, resampled.Height,
                    0, 0, 0,
                    _dx, _dy, _dz);

                int index = 0;
                for (int i = 0; i < Rz; i++)
                {
                    for (int j = 0; j < Ry; j++)
                    {
                        for (int k = 0; k < Rx; k++)
                        {
                            // EXTRUDEZX maps pixel x to grid x and pixel y to grid z, so both y
                            // layers are identical.
                            Channels[0].Data[index] = resampled.GetPixel(k, i).R;
                            Channels[1].Data[index] = resampled.GetPixel(k, i).G;
                            index++;
                        }
                    }
                }
            }

            NormalizeValues(false);
            VoxelsChanged();
        }


        /// <summary>
        /// Writes a "Channels" group with one subgroup per layout channel name. Channels[i] is
        /// paired with Layout.Channels[i], so the list must follow layout order.
        /// </summary>
        public virtual void Serialize(CRasterFileChunkGroup _parent)
        {
            if (_parent == null) return;
            _parent.BeginGroup("Channels", true);
            for (int i=0;i<Layout.Channels.Length;i++)
                CFileSerializableAttr.AutoSerialize(Channels[i],_parent.AddGroup(Layout.Channels[i]));
            _parent.EndGroup();
        }

        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
            if (_parent == null) return;
           
            // Resized runs first, so the channels are sized from the current resolution and box
            // before their data is read back into them.
            Resized();
            CRasterFileChunkGroup channels= _parent.GetGroup("Channels");
            if (channels != null)
            {
                // Each layout channel is read from the subgroup of the same name. Without a
                // "Channels" group, the channels keep what Resized left in them.
                for (int i = 0; i < Layout.Channels.Length; i++)
                     CFileSerializableAttr.AutoDeSerialize(Channels[i], channels.GetGroup(Layout.Channels[i]));
            }
            VoxelsChanged();

        }

        /// <summary>
        /// The file holds a "Header" group with Version and FileType tokens and an "Image" group
        /// with this object's attributed members, and it is written compressed.
        /// </summary>
        public void SaveVolFile(string filename)
        {
            CRasterFile file = new CRasterFile();
            file.BeginGroup("Header", true);
            file.AddToken("Version", 1.0);
            file.AddToken("FileType", "vol");
            file.EndGroup();

            CFileSerializableAttr.AutoSerialize(this, file.Root.AddGroup("Image"));

            file.WriteCompressed(filename);
        }

        public void LoadVolFile(string filename)
        {
            CRasterFile file = new CRasterFile();
            file.ReadCompressed(filename);
            

            // The header version is read, but the rest of the loading does not branch on it.
            double version = file.Root.GetDataByPath<double>("Header.Version");

            CFileSerializableAttr.AutoDeSerialize(this, file.Root.GetGroup("Image"));
        }

        /// <summary>
        /// Every file in the folder of fname is used as one z slice, in name-sorted order. The
        /// first file fixes the x and y resolution.
        /// </summary>
        public void LoadSliceSet(string fname)
        {
            string dirname = Path.GetDirectoryName(fname);
            string[] fnames = Directory.GetFiles(dirname);
            if (fnames == null || fnames.Length < 1) return;

            List<string> mylist = new List<string>();
            mylist.AddRange(fnames);
            mylist.Sort();

            int resz = mylist.Count;

            Bitmap img = (Bitmap)Bitmap.FromFile(mylist[0]);
            if (img == null) return;

            int resx = img.Width;
            int resy = img.Height;
            // The box is centered on the origin, with x running from -1 to 1 and y and z scaled by
            // aspect ratio. For example, 50 slices of 200x100 give a y range of ±0.5 and a z range
            // of ±0.25.
            double dx = 1, dy = dx * resy / resx, dz = dx * resz / resx;

            Layout = VoxelImageLayout.SHAPE_MATERIALRATIO;

            SetDimensions(resx, resy, resz, -dx, -dy, -dz, dx, dy, dz);

            // Both channels are zeroed first, so slices that fail to load or have a different size
            // stay empty.
            Channels[0].Fill(0);
            Channels[1].Fill(0);

            int Rxy = Rx * Ry;

            for (int k = 0; k < Rz; k++)
            {
                using (Bitmap img1 = (Bitmap)Bitmap.FromFile(mylist[k]))
                {
                    if (img1 == null) continue;
                    if (img1.Width != resx || img1.Height != resy) continue;

                    for (int j = 0; j < Ry; j++)
                    {
                        for (int i = 0; i < Rx; i++)
                        {
                            // Voxel values are red/255, in 0..1, and the same value is written to
                            // both channels.
                            int index = k * Rxy + j * resx + i;

                            double val = img1.GetPixel(i, j).R / 255.0;
                            Channels[0].Data[index] = val;
                            Channels[1].Data[index] = val;
                        }
                    }
                }
            }

            VoxelsChanged();
        }


        public void SetBoundaryToZero()
        {
            // Iterates over the layout's channel count, so any extra channels appended by
            // AddChannel are skipped.
            for (int i = 0; i < Layout.Channels.Length; i++)
                Channels[i].SetBoundaryToZero();
        }

        /// <summary>
        /// Grid point i lies at X0 + i*DDX, so i=0 is at X0 and i=Rx-1 is at X1. For example,
        /// X0=-1, X1=1 and Rx=5 put i=2 at 0.
        /// </summary>
        public CVector GetPointAt(int i, int j, int k)
        {
            return new CVector(X0 + DDX * i, Y0 + DDY * j, Z0 + DDZ * k);
        }

        /// <summary>
        /// x varies fastest, then y, then z. For example, with Rx=4 and Ry=3, (1,2,1) maps to
        /// 12+8+1=21.
        /// </summary>
        public int IndexAt(int i, int j, int k)
        {
            return k * mRx * mRy + j * mRx + i;
        }

        /// <summary>
        /// Builds a closed shell between two iso levels. The IsoValue1 surface's normals are
        /// flipped before the IsoValue2 surface is appended, so the flip affects only the first.
        /// The rim between the two surfaces is then closed with caps from the first marching-cubes
        /// pass.
        /// </summary>
        public CMesh GetIsoMesh(double IsoValue1, double IsoValue2, string shapeChannel, string gradientChannel)
        {
            CMesh msh = new CMesh();

            double[] vol = null;
            double[] gradientvol = null;
            if (GetChannel(shapeChannel) != null)
                vol = GetChannel(shapeChannel).Data;
            if (GetChannel(gradientChannel) != null)
                gradientvol = GetChannel(gradientChannel).Data;
            // A missing shape channel yields an empty mesh. A missing gradient channel just passes
            // null gradient data.
            if (vol == null) return msh;

            CMarchingCubes mc = CMarchingCubes.MakeContourSurface(Rx, Ry, Rz,
                P0, P1,
            IsoValue1, true, msh, vol, gradientvol);

            msh.FlipNormals();
            CMarchingCubes.MakeContourSurface(Rx, Ry, Rz,
                P0, P1,
                IsoValue2, true, msh, vol, gradientvol, true);
            mc.CreateCaps(IsoValue1, IsoValue2, msh, vol, gradientvol);

            msh.ComputeNormals();

            return msh;
        }

        public CMesh GetIsoMesh(double IsoValue, string shapeChannel, string gradientChannel)
        {
            CMesh msh = new CMesh();

            double[] vol = null;
            double[] gradientvol = null;
            if (GetChannel(shapeChannel) != null)
                vol = GetChannel(shapeChannel).Data;
            if (GetChannel(gradientChannel) != null)
                gradientvol = GetChannel(gradientChannel).Data;
            if (vol == null) return msh;

            CMarchingCubes mc = CMarchingCubes.MakeContourSurface(Rx, Ry, Rz,
                P0, P1,
            IsoValue, true, msh, vol, gradientvol);

            msh.ComputeNormals();
            return msh;
        }

        /// <summary>
        /// Builds one shell per pair of neighbouring levels, so n levels give at most n-1 meshes.
        /// For example, {0.2,0.4,0.6} gives [0.2,0.4] and [0.4,0.6]. Shells with no vertices are
        /// left out.
        /// </summary>
        public List<CMesh> GetOnionMeshes(double[] iso,string shapeChannel, string gradientChannel)
        {
            List<CMesh> meshlist = new List<CMesh>();
            for (int i = 0; i < iso.Length - 1; i++)
            {
                CMesh m = GetIsoMesh(iso[i], iso[i + 1], shapeChannel,gradientChannel);
                if (m != null && m.V.Count>0)
                    meshlist.Add(m);
            }
            return meshlist;
        }

        /// <summary>
        /// The shell between iso1 and iso2 is cut at each material ratio level in giso. Each cut
        /// also yields a cap: the material ratio iso-surface at that level, trimmed at iso1 and
        /// then at iso2.
        /// </summary>
        public List<CMesh> GetMultiSliceMeshes(double iso1, double iso2, double[] giso, string shapeChannel, string gradientChannel)
        {
            CMesh msh = GetIsoMesh(iso1, iso2, shapeChannel, gradientChannel);

            List<CMesh> meshlist = new List<CMesh>();

            CMesh M = new CMesh();
            CMesh M0 = msh;
            CMesh P = null;

            double iso = 0.0;

            for (int i = 0; i < giso.Length; i++)
            {
                iso = giso[i];
                // M receives the piece cut off at this level, and M0 keeps the rest for the next
                // level.
                M0.SplitAtContour(iso, ref M, ref M0);
                CMesh mm = GetIsoMesh(iso, VoxelImageLayout.MATERIALRATIOCHANNEL, VoxelImageLayout.SHAPECHANNEL);
                CMesh mm0=null;
                CMesh mm1 = null;
                mm.SplitAtContour(iso1, ref mm0, ref mm1);
                mm1.SplitAtContour(iso2, ref mm0, ref mm1);

                // A part is emitted only from the second level on. It joins the piece between two
                // levels with the previous level's cap (normals flipped) and this level's cap, so
                // n levels give n-1 parts.
                if (i>0)
                {
                    M.AddMesh(P);
                    M.AddMesh(mm0);
                    meshlist.Add(M);
                }
                
                P = mm0;
                if (P != null)
                    P.FlipNormals();
            }
            return meshlist;
            
        }

        /// <summary>
        /// The solid from _iso1 to _iso2 cut into the parts between _count material ratio levels
        /// spread evenly from 0 to 1. GetMultiSliceMeshes keeps what lies below its last level and
        /// below its iso2, so both are passed a little above: ratio 1 lands in the last part, and
        /// shape values equal to _iso2 stay solid.
        /// </summary>
        public List<CMesh> GetSliceMeshes(double _iso1, double _iso2, int _count)
        {
            const double above = 1e-9;
            // For example, _count=3 gives levels 0, 0.5 and 1+1e-9. _count=1 gives the single
            // level 0, which yields no parts, and _count=0 yields an empty list.
            double[] levels = new double[_count];
            for (int i = 0; i < _count; i++)
                levels[i] = _count > 1 ? i / (double)(_count - 1) : 0.0;
            if (_count > 1)
                levels[_count - 1] += above;
            return GetMultiSliceMeshes(_iso1, _iso2 + above, levels, VoxelImageLayout.SHAPECHANNEL, VoxelImageLayout.MATERIALRATIOCHANNEL);
        }

        public void SaveSTLFile(string fname, double IsoValue1, double IsoValue2, string shapeChannel)
        {
            // Passes an empty gradient channel name, so no gradient data is used unless a channel
            // has that type.
            CMesh msh = GetIsoMesh(IsoValue1, IsoValue2, shapeChannel,"");
            msh.ExportSTL(fname);
        }

        /// <summary>
        /// The channel objects trade places, but each slot keeps its old type name, so only the
        /// data moves. For example, slot 0 named "A" ends up holding the former slot 1 data, still
        /// named "A".
        /// </summary>
        public void Swap(int _channel0, int _channel1)
        {
            // Out-of-range indices or equal indices leave the channels unchanged and raise no
            // event.
            if (_channel0 < 0 || _channel0 >= ChannelCount ||
                _channel1 < 0 || _channel1 >= ChannelCount ||
                _channel0 == _channel1) return;

            VoxelChannel cit = Channels[_channel0];
            string n0 = Channels[_channel0].ChannelType;
            string n1 = Channels[_channel1].ChannelType;
            Channels[_channel0] = Channels[_channel1];
            Channels[_channel1] = cit;
            Channels[_channel0].ChannelType = n0;
            Channels[_channel1].ChannelType = n1;
            VoxelsChanged();
        }

        /// <summary>
        /// These four methods apply one operation to every channel and then raise OnVoxelsChanged
        /// once.
        /// </summary>
        public void ApplyNormalization(NormalizationParams _params)
        {
             for (int i = 0; i < ChannelCount; i++)
                 Channels[i].ApplyNormalization(_params);
            VoxelsChanged();
        }

        public void NormalizeValues(bool _symmetric)
        {
            for (int i = 0; i < ChannelCount; i++)
                Channels[i].NormalizeValues(_symmetric);
            VoxelsChanged();
        }

        public void ReMapValues(bool _symmetric, double _targetMin=0.0, double _targetMax=1.0)
        {
            for (int i = 0; i < ChannelCount; i++)
                Channels[i].ReMapValues(_symmetric, _targetMin, _targetMax);
            VoxelsChanged();
        }

        public void CapValues(double _min = 0, double _max = 1)
        {
            for (int i = 0; i < ChannelCount; i++)
                Channels[i].CapValues(_min, _max);
            VoxelsChanged();
        }

        public void SetDimensions(int rx, CBBox box)
        {
            SetDimensions(rx, box.Min.x, box.Min.y, box.Min.z, box.Max.x, box.Max.y, box.Max.z);
        }

        public void SetDimensions(int rx, int ry, int rz, CBBox box)
        {
            SetDimensions(rx, ry, rz, box.Min.x, box.Min.y, box.Min.z, box.Max.x, box.Max.y, box.Max.z);
        }

        /// <summary>
        /// Resolution in x is clamped to 2..500. y and z follow the box's aspect ratio, rounded and
        /// clamped the same way. For example, rx=100 with extents 2, 1 and 0.5 gives ry=50 and
        /// rz=25.
        /// </summary>
        public void SetDimensions(int rx, double _x0, double _y0, double _z0, double _x1, double _y1, double _z1)
        {
            if (rx < 2) rx = 2;
            if (rx > 500) rx = 500;

            int ry = (int)Math.Abs(rx * (_y1 - _y0) / (_x1 - _x0) + 0.5);
            if (ry < 2) ry = 2;
            if (ry > 500) ry = 500;

            int rz = (int)Math.Abs(rx * (_z1 - _z0) / (_x1 - _x0) + 0.5);
            if (rz < 2) rz = 2;
            if (rz > 500) rz = 500;

            SetDimensions(rx, ry, rz, _x0, _y0, _z0, _x1, _y1, _z1);
        }

        /// <summary>
        /// Same rule as above, with a box of size (_dx,_dy,_dz) centered on the origin.
        /// </summary>
        public void SetDimensions(int rx, double _dx, double _dy, double _dz)
        {
            if (rx < 2) rx = 2;
            if (rx > 500) rx = 500;

            int ry = (int)Math.Abs(rx * _dy / _dx + 0.5);
            if (ry < 2) ry = 2;
            if (ry > 500) ry = 500;

            int rz = (int)Math.Abs(rx * _dz / _dx + 0.5);
            if (rz < 2) rz = 2;
            if (rz > 500) rz = 500;

            SetDimensions(rx, ry, rz, -_dx * 0.5, -_dy * 0.5, -_dz * 0.5, _dx * 0.5, _dy * 0.5, _dz * 0.5);
        }

        /// <summary>
        /// This overload does no clamping; a resolution of 1 makes the spacing in Resized a
        /// division by zero. It sets the box, then Resized resizes the channels and raises
        /// OnResized, and finally OnVoxelsChanged fires.
        /// </summary>
        public virtual void SetDimensions(int rx, int ry, int rz, double _x0, double _y0, double _z0, double _x1, double _y1, double _z1)
        {
            if (rx != Rx || ry!=Ry || rz!=Rz)
            {
                mRx = rx;
                mRy = ry;
                mRz = rz;
            }

            X0=_x0;
            Y0 = _y0;
            Z0 =_z0;
            X1 = _x1;
            Y1 =_y1;
            Z1 =_z1;

            Resized();
            VoxelsChanged();
        }

        public virtual void MatchDimensions(VoxelImage source)
        {
            SetDimensions(source.Rx,source.Ry,source.Rz, source.X0, source.Y0, source.Z0, source.X1, source.Y1, source.Z1);
        }

        public CBBox BBox { get { return new CBBox(P0, P1); } }

        public bool GetIndexAt(CVector _p, ref Index3 idx)
        {
            return GetIndexAt(_p.x, _p.y, _p.z, ref idx);
        }

        /// <summary>
        /// Truncation toward zero picks the lower grid point. Coordinates up to one spacing below
        /// the box start also land on index 0, because the cast rounds small negatives to 0.
        /// </summary>
        public bool GetIndexAt(double xx, double yy, double zz, ref Index3 idx)
        {
            double x = xx;
            double y = yy;
            double z = zz;

            double di = (x - X0) / DDX;
            double dj = (y - Y0) / DDY;
            double dk = (z - Z0) / DDZ;

            idx.i = (int)di;
            idx.j = (int)dj;
            idx.k = (int)dk;

            if (idx.i < 0 || idx.i >= Rx ||
             idx.j < 0 || idx.j >= Ry ||
             idx.k < 0 || idx.k >= Rz)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a Gaussian bump val*exp(-spread*r²), with r measured from each sample at
        /// (index+0.5)*spacing, and clamps every result to 0..1. The index uses the channel's own
        /// row sizes while the loops follow the image resolution.
        /// </summary>
        public void AddDensityAtPointG(int _channel,double x, double y,double z, double spread, double val)
        {
            // The bitwise | evaluates both tests; an invalid channel index returns without
            // changes.
            if (_channel < 0 | _channel >= ChannelCount) return;
            CVector P=new CVector(x,y,z);
            CVector p=new CVector();
            CVector dp=new CVector();
            double[] d = Channels[_channel].Data;
            int rx = Channels[_channel].Rx;
            int rxy = Channels[_channel].Rxy;
            for (int k = 0; k < Rz; k++)
            {
                p.z = Z0 + (k + 0.5) * DDZ;
                for (int j = 0; j < Ry; j++)
                {
                    p.y = Y0 + (j + 0.5) * DDY;
                    for (int i = 0; i < Rx; i++)
                    {
                        p.x = X0 + (i + 0.5) * DDX;
                        dp = p - P;
                        double w = val*Math.Exp(-spread * dp.LengthSquared);
                        int index = k * rxy + j * rx + i;
                        d[index] += w;
                        if (d[index] > 1)
                            d[index] = 1;
                        else if (d[index] < 0)
                            d[index] = 0;
                    }
                }
            }
            VoxelsChanged();
        }

        /// <summary>
        /// These accessors forward to the channel at that index with no bounds check.
        /// </summary>
        public double D(int _channel, int _i, int _j, int _k)
        {
            return Channels[_channel].D(_i, _j, _k);
        }

        public void D(int _channel, int _i, int _j, int _k, double _v)
        {
            Channels[_channel].D(_i, _j, _k, _v);
        }

        public double Dadd(int _channel, int _i, int _j, int _k, double _v)
        {
            return Channels[_channel].Dadd(_i, _j, _k, _v);
        }

        public double Dmul(int _channel, int _i, int _j, int _k, double _v)
        {
            return Channels[_channel].Dmul(_i, _j, _k, _v);
        }

        public double Dmin(int _channel, int _i, int _j, int _k, double _v)
        {
            return Channels[_channel].Dmin(_i, _j, _k, _v);
        }

        //input: needs x,y,z
        //output : fills the rest
        public bool GetDataAtPoint(ref CVoxelData vx)
        {
            // Trilinear interpolation: the position is turned into fractional grid coordinates,
            // then split into an integer cell and a fraction.
            vx.di = (vx.x - X0) / DDX;
            vx.dj = (vx.y - Y0) / DDY;
            vx.dk = (vx.z - Z0) / DDZ;

            vx.i = (int)vx.di;
            vx.j = (int)vx.dj;
            vx.k = (int)vx.dk;

            if (vx.i < 0 || vx.i >= Rx ||
             vx.j < 0 || vx.j >= Ry ||
             vx.k < 0 || vx.k >= Rz)
            {
                return false;
            }

            // A point on the last sample is moved to the last cell with fraction 1, so the +1
            // neighbour stays in range. For example, Rx=5, X0=0 and DDX=0.25 give x=1.0 → i=3,
            // di=1, the value at index 4, while x=0.6 → i=2, di=0.4.
            if (vx.i >= Rx - 1)
            {
                vx.i = Rx - 2;
                vx.di = 1;
            }
            else
                vx.di = vx.di - (double)vx.i;

            if (vx.j >= Ry - 1)
            {
                vx.j = Ry - 2;
                vx.dj = 1;
            }
            else
                vx.dj = vx.dj - (double)vx.j;

            if (vx.k >= Rz - 1)
            {
                vx.k = Rz - 2;
                vx.dk = 1;
            }
            else
                vx.dk = vx.dk - (double)vx.k;

            double ovdi = 1.0 - vx.di;
            double ovdj = 1.0 - vx.dj;
            double ovdk = 1.0 - vx.dk;

            // Each channel is blended along x, then y, then z. vx.v must have at least
            // ChannelCount slots.
            for (int l = 0; l < ChannelCount; l++)
            {
                VoxelChannel cit = Channels[l];
                

                double vv00 = cit.D(vx.i + 0, vx.j + 0, vx.k + 0) * ovdi + cit.D(vx.i + 1, vx.j + 0, vx.k + 0) * vx.di;
                double vv10 = cit.D(vx.i + 0, vx.j + 1, vx.k + 0) * ovdi + cit.D(vx.i + 1, vx.j + 1, vx.k + 0) * vx.di;
                double vv01 = cit.D(vx.i + 0, vx.j + 0, vx.k + 1) * ovdi + cit.D(vx.i + 1, vx.j + 0, vx.k + 1) * vx.di;
                double vv11 = cit.D(vx.i + 0, vx.j + 1, vx.k + 1) * ovdi + cit.D(vx.i + 1, vx.j + 1, vx.k + 1) * vx.di;
                vv00 = vv00 * ovdj + vv10 * vx.dj;
                vv01 = vv01 * ovdj + vv11 * vx.dj;
                vx.v[l] = vv00 * ovdk + vv01 * vx.dk;
            }

            return true;
        }

        //input: needs x,y,z
        //output : fills the rest
        public bool GetDataAtPointCyclical(ref CVoxelData vx)
        {
            // Wraps each coordinate into [X0, X0+DX) with a floor-based modulo. For example, X0=0
            // and DX=2 give 5.5 → 1.5 and -0.5 → 1.5.
            vx.x = X0 + (vx.x - X0 - Math.Floor((vx.x - X0) / (DX)) * (DX));
            vx.y = Y0 + (vx.y - Y0 - Math.Floor((vx.y - Y0) / (DY)) * (DY));
            vx.z = Z0 + (vx.z - Z0 - Math.Floor((vx.z - Z0) / (DZ)) * (DZ));
            return GetDataAtPoint(ref vx);
        }

        #region DRAWING_FUNCTIONS
        public void GenerateImages(double z, ref Bitmap b1, ref Bitmap b2, double IsoValue)
        {

        }
        #endregion

        public event ResizedHandler OnResized
        {
            add { mResized += value; }
            remove { mResized -= value; }
        }
        public delegate void VoxelsChangedHandler(VoxelImage sender);
        public delegate void ResizedHandler(VoxelImage sender);
        private VoxelsChangedHandler mVoxelsChanged;
        private ResizedHandler mResized;

        /// <summary>
        /// Every channel gets the current resolution. DX..DZ become the extents and DDX..DDZ the
        /// spacings; for example, X0=-1, X1=1 and mRx=5 give DX=2 and DDX=0.5. OnResized fires
        /// last, so handlers see the updated values.
        /// </summary>
        public virtual void Resized()
        {
            for (int i = 0; i < ChannelCount; i++)
                Channels[i].SetResolution(mRx, mRy, mRz);

            DX = X1 - X0;
            DY = Y1 - Y0;
            DZ = Z1 - Z0;
            DDX = DX / (double)(mRx - 1);
            DDY = DY / (double)(mRy - 1);
            DDZ = DZ / (double)(mRz - 1);

            if (mResized == null) return;
            mResized(this);
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { mPropertyChanged += value; }
            remove { mPropertyChanged -= value; }
        }
        private PropertyChangedEventHandler mPropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (mPropertyChanged != null)
                mPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IDisposable Member
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); // this is called so the GC does not release resources again later
        }

        private bool disposed;
        /// <summary>
        /// A repeated call does nothing. An explicit Dispose disposes every channel and nulls the
        /// list, after which ChannelCount reads 0 and other channel access fails.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    foreach (VoxelChannel item in channels)
                        item.Dispose();
                    channels = null;
                }
                this.disposed = true;
            }
        }        
        #endregion
    }
}
