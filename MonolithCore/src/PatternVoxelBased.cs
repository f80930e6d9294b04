/*
 * A pattern backed by a voxel grid keeps its values in channel 0 of mVoxels and places material
 * wherever the sampled value is below the dither level. Data arrives through the constructors, the
 * serialized Voxels setter, FromVoxelData or the two UI buttons. Each path ends in UpdateIcon,
 * which draws the middle z-slice as a grey icon and refreshes Description. The UI buttons also
 * call PatternAltered on the target's VoxelsRoot so the rest of the rasterizer sees the change.
 */
using CGeometrica;
using CSerializer;
using MonolithLib;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WPFControlExtensions;
namespace MonolithCore
{
    /// <summary>
    /// Pattern based on precalculated result of unary operator applied on single binary voxel image (recalculated everytime settings change)
    /// places material where voxel values are bellow resulting dither level
    /// </summary>
    public class PatternVoxelBased : PatternType
    {
        protected VoxelImage mVoxels = new VoxelImage(VoxelImageLayout.SHAPE);

        /// <summary>
        /// Per instance, unlike the static icons of the other patterns, because each voxel pattern
        /// draws its icon from its own data.
        /// </summary>
        protected ImageSource mWPFIcon;

        #region initialisations

        public PatternVoxelBased()
        {
            // Gives a 2x2x2 grid so that Channel and UpdateIcon have data to work with from the
            // start.
            SetResolution(2, 2, 2);
            UpdateIcon();
        }

        public PatternVoxelBased(string name)
            : base(name)
        {
            SetResolution(2, 2, 2);
            UpdateIcon();
        }
        public PatternVoxelBased(string name,double[] _data,int rx,int ry,int rz)
            : base(name)
        {
            Channel.CopyFrom(_data, rx, ry, rz);
            UpdateIcon();
        }
        public PatternVoxelBased(string name, int rx, int ry, int rz)
            : base(name)
        {
            SetResolution(rx, ry, rz);
            UpdateIcon();
        }

        public PatternVoxelBased(string name,VoxelImage _data)
            : base(name)
        {
            FromVoxelData(_data, 0);
            UpdateIcon();
        }
        #endregion

        public override void UpdateIcon()
        {
            base.UpdateIcon();
            var v = Channel.Data;
            var b = new byte[Rx * Ry * 4];

            int n = 0;
            for (int y = 0; y < Ry; y++)
            {
                for (int x = 0; x < Rx; x++)
                {
                    // Samples the middle z-slice, with index x + y*Rx + (Rz/2)*Rxy. Rz = 2 uses
                    // slice 1 and Rz = 5 uses slice 2, by integer division. Adding 0.5 rounds
                    // values in [0, 1], so 0.5 becomes 128.
                    var vv = (byte)(v[x +y*Rx+ Rz / 2 * Rxy]*255+0.5);
                    b[n++] = vv;
                    b[n++] = vv;
                    b[n++] = vv;
                    b[n++] = 255;
                }
            }


            WPFIcon = WPFControlExtensions.WPFHelper.CreateBGRA32Image(Rx, Ry, b);
            Description = "voxel image:" + Rx + "x" + Ry + "x" + Rz;
        }


        public override Guid GUID
        {
            get
            {
                return new Guid("{57DC25C3-DE0A-4942-83CC-43D4058EDC53}");
            }
        }
        #region resolution
        /// <summary>
        /// Set voxel resolution of this sculpt - note that all voxel data will be lost
        /// </summary>
        public void SetResolution(int rx, int ry, int rz)
        {
            // Fixes the grid's bounds to 0..1 on each axis, matching the normalized coordinates
            // used by GetPixelNorm.
            Voxels.SetDimensions(rx, ry, rz, 0, 0, 0, 1, 1, 1);
        }
        #endregion

        public VoxelChannel Channel
        {
            get
            {
                return Voxels.Channels[0];
            }
        }

        [CFileSerializableAttr]
        public VoxelImage Voxels
        {
            get
            {
                return mVoxels;
            }
            set
            {
                // A null image, or one without channels, is ignored, and the current data is kept.
                if (value == null || value.ChannelCount == 0) return;
                FromVoxelData(value);
            }
        }


        public void FromVoxelData(VoxelImage _data, int _channel = 0)
        {
            if (_data == null) return;
            // Passing this pattern's own image skips the copy and only redraws the icon. Otherwise
            // the source's resolution is adopted while the current bounds are kept, and the chosen
            // source channel is copied into channel 0.
            if (_data != mVoxels)
            {
                mVoxels.SetDimensions(_data.Rx, _data.Ry, _data.Rz, mVoxels.X0, mVoxels.Y0, mVoxels.Z0, mVoxels.X1, mVoxels.Y1, mVoxels.Z1);
                _data.Channels[_channel].CopyTo(Channel, true);

            }

            UpdateIcon();
        }


        public int Rx
        {
            get
            {
                return Channel.Rx;
            }

        }

        public int Ry
        {
            get
            {
                return Channel.Ry;
            }

        }

        public int Rz
        {
            get
            {
                return Channel.Rz;
            }

        }


        public int Rxy
        {
            get
            {
                return Channel.Rxy;
            }

        }

        public int RTotal
        {
            get
            {
                return Channel.RTotal;
            }

        }

        public override int GetPixelNorm(double nx, double ny, double nz, double dither)
        {
            // Strict comparison: a value of 0.4 at dither 0.5 yields 1, while a value equal to the
            // dither yields 0.
            if (Channel.GetDataAtNormalizedCoordinates(nx, ny, nz) < dither) return 1;
            return 0;
        }

        public override string TypeName
        {
            get
            {
                return "Voxel pattern";
            }
        }


        public override System.Windows.Media.ImageSource WPFIcon
        {
            get
            {
                return mWPFIcon;
            }
            set
            {
                mWPFIcon = value;
                base.WPFIcon = value;
            }
        }

        public override bool CanCreate
        {
            get
            {
                return true;
            }
        }

        #region UI
        private CMultiStack UI;
        /// <summary>
        /// Build UI for this pattern type
        /// </summary>
        public override UIElement BuildUI(MLRasterizer _target)
        {
            // Built once and cached, so later calls return the same panel whose handlers still
            // refer to the _target from the first call.
            if (UI == null)
            {
                UI = new CMultiStack();
                UI.Orientation = System.Windows.Controls.Orientation.Horizontal;
                UI.AddButton("Load", new int[] { 1 }, 0).Click += delegate
                {
                    OpenFileDialog o = new OpenFileDialog();
                    o.Filter = "Vol Files(*.vol)|*.vol";
                    var result = o.ShowDialog();
                    if (result == true)
                    {
                        // Loads the .vol file, copies its channel 0 into this pattern, and renames
                        // the pattern to the file name before notifying the target.
                        var v = new VoxelImage(VoxelImageLayout.SHAPE_MATERIALRATIO);
                        v.LoadVolFile(o.FileName);
                        FromVoxelData(v);
                        Name = Path.GetFileName(o.FileName);
                        _target.VoxelsRoot.PatternAltered();
                    }
                };

                UI.AddButton("From Current", new int[] { 1 }, 0).Click += delegate
                    {
                        // Copies channel 0 of the target's current voxel image into this pattern,
                        // then notifies the target of the change.
                        FromVoxelData(_target.VoxelsRoot);
                        _target.VoxelsRoot.PatternAltered();
                    };
            }

            return UI;
        }

        #endregion

    }
}
