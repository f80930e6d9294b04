/*
 * Resamples a voxel channel through a coordinate mapping. For each destination voxel, Apply fills
 * a VoxelPoint with its indices, world position and normalized position, asks the virtual Distort
 * for a normalized target, and samples the source there, using the periodic sampler when Periodic
 * is set. Samples go into a temporary channel and are then merged into the destination with the
 * composition function, optionally with a mask. With Supersample on, the temporary grid has twice
 * the resolution per axis, and each destination voxel takes the mean of its 2x2x2 block. Twist and
 * Inside Out override Distort, and DistortionFormula keeps a static list of named formula strings.
 */
using System;

using CGeometrica;
using CSerializer;
using MonolithLib;

using WPFControlExtensions;
using System.Windows.Media.Imaging;

namespace MonolithCore
{
    /// <summary>
    /// A single instance is reused for every voxel of a pass: Apply writes the indices, XYZ and UVW
    /// before each Distort call, and Distort sets UVWTarget for sampling. CVector is a value type
    /// here, so single components can be assigned in place.
    /// </summary>
    public class VoxelPoint
    {
        public int i;
        public int j;
        public int k;
        public CVector XYZ;                                 // Global coordinates
        public CVector UVW;                                 // Normalized coordinates of the voxel, unit cube
        public CVector UVWTarget;                           // Normalized coordinates to sample in the source, unit cube
    }

    /// <summary>
    /// Hidden from the UI, and its Distort is the identity, so on its own it just resamples the
    /// source onto the destination grid.
    /// </summary>
    public class VoxelFilterDistortion : VoxelChannelFilter
    {
        /// <summary>
        /// The field itself carries no serialization attribute; the Periodic property does.
        /// </summary>
        protected bool periodic = false;
        [CFileSerializableAttr]
        protected bool supersample = true;

        #region cabeza 
        public VoxelFilterDistortion() { }

        public override Guid GUID { get { return new Guid("{AB211A5E-AF2B-4C0E-8542-78BA41188DF1}"); } }
        public override bool AppearsInUI { get { return false; } }
        public override string TypeName { get { return "Distortion"; } }
        public override string Description { get { return "distortion filter"; } }
        public override string CategoryName { get { return TOOLCATEGORIES.DISTORT; } }
        public override VoxelCompositionFunction DefaultCompositionFunction { get { return new VoxelCompositionFunctionCopy(); } }
        #endregion
        #region parametros

        [CFileSerializableAttr]
        public bool Periodic
        {
            get { return periodic; }
            set
            {
                periodic = value;
                FilterUpdate();
                NotifyPropertyChanged("Periodic");
            }
        }
        #endregion

        public override bool BuildUI(UICreationContext uiContext)
        {
            base.BuildUI(uiContext);
            uiContext.AddCheckBox(Periodic, "Periodic", "Periodic", null, System.Windows.Data.BindingMode.TwoWay, null);
            uiContext.AddCheckBox(Supersample, "Supersample", "Supersample", null, System.Windows.Data.BindingMode.TwoWay, null);
            return true;
        }

        /// <summary>
        /// Overrides must set all three target components on every call, because the VoxelPoint
        /// keeps the previous voxel's values.
        /// </summary>
        public virtual void Distort(VoxelChannel _src, VoxelPoint _p)
        {
            _p.UVWTarget = _p.UVW;
        }

        
        public bool Supersample
        {
            get { return supersample; }
            set
            {
                supersample = value;
                NotifyPropertyChanged("Supersample");
                FilterUpdate();
            }
        }

        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            if (_dst == null || _src == null)
            {
                return;
            }
            double[] dstdata = _dst.Data;
            // A null composition function falls back to plain copy.
            VoxelCompositionFunction f = _f == null ? VoxelCompositionFunction.Copy : _f;

            if (supersample)
            {
                // Steps divide by 2R-1 so normalized coordinates span 0..1 inclusive over the 2R
                // supersamples; e.g. Rx=4 gives 8 samples at 0, 1/7, ... 1.
                double ddu = 1.0 / (_dst.Rz * 2 - 1);
                double ddv = 1.0 / (_dst.Ry * 2 - 1);
                double ddw = 1.0 / (_dst.Rx * 2 - 1);
                // World steps are half a destination voxel, starting at the grid origin.
                double sx = _dst.DDX * 0.5;
                double sy = _dst.DDY * 0.5;
                double sz = _dst.DDZ * 0.5;
                // Scratch grid at double resolution, filled x-fastest so idx follows its linear
                // layout.
                VoxelChannel _tempchannel = GetTempChannel(_dst.Rx * 2, _dst.Ry * 2, _dst.Rz * 2);
                double[] tdata = _tempchannel.Data;
                VoxelPoint voxel = new VoxelPoint();
                int idx = 0;
                for (voxel.k = 0; voxel.k < _tempchannel.Rz; voxel.k++)
                {
                    voxel.XYZ.z = _dst.Z0 + voxel.k * sz;
                    voxel.UVW.z = voxel.k * ddu;
                    for (voxel.j = 0; voxel.j < _tempchannel.Ry; voxel.j++)
                    {
                        voxel.XYZ.y = _dst.Y0 + voxel.j * sy;
                        voxel.UVW.y = voxel.j * ddv;
                        for (voxel.i = 0; voxel.i < _tempchannel.Rx; voxel.i++)
                        {
                            voxel.XYZ.x = _dst.X0 + voxel.i * sx;
                            voxel.UVW.x = voxel.i * ddw;
                            Distort(_src, voxel);

                            tdata[idx] = periodic ? _src.GetDataAtNormalizedCoordinatesPeriodic(voxel.UVWTarget.x, voxel.UVWTarget.y, voxel.UVWTarget.z) :
                                _src.GetDataAtNormalizedCoordinates(voxel.UVWTarget.x, voxel.UVWTarget.y, voxel.UVWTarget.z);
                            idx++;
                        }
                    }
                }

                if (_mask != null)
                {
                    double[] mdata = _mask.Data;

                    // jmp_x is one supersample row and jmp_z one supersample slice. The block for
                    // destination voxel (i,j,k) starts at supersample (2i,2j,2k), index
                    // 2*(k*jmp_z+j*jmp_x+i); e.g. a 2x2x2 destination gives a 4x4x4 grid with
                    // jmp_x=4 and jmp_z=16, so voxel (1,1,1) starts at 42.
                    int jmp_x = _tempchannel.Rx;
                    int jmp_y = _tempchannel.Ry;
                    int jmp_z = _tempchannel.Rxy;
                    int dstidx = 0;
                    int tempidx = 0;
                    for (int k = 0; k < _dst.Rz; k++)
                    {
                        for (int j = 0; j < _dst.Ry; j++)
                        {
                            for (int i = 0; i < _dst.Rx; i++)
                            {
                                tempidx = 2 * (k * jmp_z + j * jmp_x + i);
                                // Offsets +1, +jmp_x and +jmp_z step once in x, y and z across the
                                // block, and the mean of the eight is composed with the current
                                // destination value and the mask value at the same index.
                                dstdata[dstidx] = f.Apply((
                                    tdata[tempidx + 0] +
                                    tdata[tempidx + 1] +
                                    tdata[tempidx + jmp_x] +
                                    tdata[tempidx + jmp_x + 1] +
                                    tdata[tempidx + jmp_z] +
                                    tdata[tempidx + jmp_z + 1] +
                                    tdata[tempidx + jmp_x + jmp_z] +
                                    tdata[tempidx + jmp_x + 1 + jmp_z]) / 8.0, dstdata[dstidx], mdata[dstidx]);
                                dstidx++;
                            }
                        }
                    }

                }
                else
                {
                    // Same block averaging as the masked branch, with the two-argument composition
                    // call.
                    int jmp_x = _tempchannel.Rx;
                    int jmp_y = _tempchannel.Ry;
                    int jmp_z = _tempchannel.Rxy;
                    int dstidx = 0;
                    int tempidx = 0;
                    for (int k = 0; k < _dst.Rz; k++)
                    {
                        for (int j = 0; j < _dst.Ry; j++)
                        {
                            for (int i = 0; i < _dst.Rx; i++)
                            {
                                tempidx = 2 * (k * jmp_z + j * jmp_x + i);
                                dstdata[dstidx] = f.Apply((
                                    tdata[tempidx + 0] +
                                    tdata[tempidx + 1] +
                                    tdata[tempidx + jmp_x] +
                                    tdata[tempidx + jmp_x + 1] +
                                    tdata[tempidx + jmp_z] +
                                    tdata[tempidx + jmp_z + 1] +
                                    tdata[tempidx + jmp_x + jmp_z] +
                                    tdata[tempidx + jmp_x + 1 + jmp_z])/8.0, dstdata[dstidx]);
                                dstidx++;
                            }
                        }
                    }
                }

            }
 
            else
            {
                // Normalized coordinates run 0..1 inclusive across the grid, so the last voxel
                // samples at exactly 1.0. A resolution of 1 uses a step of 0, so that single voxel
                // samples at 0.
                double ddu = _dst.Rz > 1 ? 1.0 / (_dst.Rz - 1) : 0.0;
                double ddv = _dst.Ry > 1 ? 1.0 / (_dst.Ry - 1) : 0.0;
                double ddw = _dst.Rx > 1 ? 1.0 / (_dst.Rx - 1) : 0.0;
                // The scratch grid matches the destination here, so tdata and dstdata share
                // indices and the merge below runs element by element over RTotal.
                VoxelChannel _tempchannel = GetTempChannel(_dst);
                double[] tdata = _tempchannel.Data;
                VoxelPoint voxel = new VoxelPoint();
                int idx = 0;
                for (voxel.k = 0; voxel.k < _dst.Rz; voxel.k++)
                {
                    // World positions step a full voxel, starting at the grid origin.
                    voxel.XYZ.z = _dst.Z0 + voxel.k * _dst.DDZ;
                    voxel.UVW.z = voxel.k * ddu;
                    for (voxel.j = 0; voxel.j < _dst.Ry; voxel.j++)
                    {
                        voxel.XYZ.y = _dst.Y0 + voxel.j * _dst.DDY;
                        voxel.UVW.y = voxel.j * ddv;
                        for (voxel.i = 0; voxel.i < _dst.Rx; voxel.i++)
                        {
                            voxel.XYZ.x = _dst.X0 + voxel.i * _dst.DDX;
                            voxel.UVW.x = voxel.i * ddw;
                            Distort(_src, voxel);

                            tdata[idx] = periodic ? _src.GetDataAtNormalizedCoordinatesPeriodic(voxel.UVWTarget.x, voxel.UVWTarget.y, voxel.UVWTarget.z) :
                                _src.GetDataAtNormalizedCoordinates(voxel.UVWTarget.x, voxel.UVWTarget.y, voxel.UVWTarget.z);
                            idx++;
                        }
                    }
                }


                if (_mask != null)
                {
                    double[] mdata = _mask.Data;

                    for (int i = 0; i < _dst.RTotal; i++)
                    {
                        dstdata[i] = f.Apply(tdata[i], dstdata[i], mdata[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < _dst.RTotal; i++)
                    {
                        dstdata[i] = f.Apply(tdata[i], dstdata[i]);
                    }
                }
            }
            // Listeners are notified once after the whole destination is written.
            _dst.VoxelsChanged();
        }

        public override BitmapImage Icon
        {
            get { return WPFHelper.GetImageFromResource("Resources/tool_formuladistort.png", "MonolithCore"); }
        }

    }

    /// <summary>
    /// Rotates points about an axis through the source centre by an angle proportional to their
    /// local z in a frame built on that axis, then maps the result into the source's normalized
    /// bounds.
    /// </summary>
    public class VoxelFilterDistortionTwist : VoxelFilterDistortion
    {
        /// <summary>
        /// Twist rate in radians per unit of local z; the slider spans -25..25, and 0 gives no
        /// rotation.
        /// </summary>
        protected double strength;
        /// <summary>
        /// Spherical angles of the twist axis: angleXY is the azimuth in the XY plane (slider
        /// 0..2π) and angleZ the angle from +Z (slider 0..π).
        /// </summary>
        [CFileSerializableAttr]
        private double angleXY = 0;
        [CFileSerializableAttr]
        private double angleZ;

        #region head

        public override Guid GUID { get { return new Guid("{7C740889-4629-4BD5-B25F-4BF556E6EB33}"); } }
        public override bool AppearsInUI { get { return true; } }
        public override string TypeName { get { return "Twist"; } }
        public override string Description { get { return "Twist distortion filter"; } }
        #endregion
        #region parametros

        [CFileSerializableAttr]
        public double Strength
        {
            get { return strength; }
            set
            {
                strength = value;
                FilterUpdate();
                NotifyPropertyChanged("Strength");
            }
        }
        #endregion

        public override bool BuildUI(UICreationContext uiContext)
        {
            base.BuildUI(uiContext);
            uiContext.AddSliderWithText(strength, -25, 25, "Strength", "Strength", this, System.Windows.Data.BindingMode.TwoWay, null);
            uiContext.AddSliderWithText(AngleXY, 0, Math.PI * 2, "AngleXY", "AngleXY", this, System.Windows.Data.BindingMode.TwoWay, null);
            uiContext.AddSliderWithText(AngleZ, 0, Math.PI, "AngleZ", "AngleZ", this, System.Windows.Data.BindingMode.TwoWay, null);
            return true;
        }

        public double AngleXY
        {
            get { return angleXY; }
            set
            {
                angleXY = value;
                FilterUpdate();
                NotifyPropertyChanged("AngleXY");
            }
        }

        public double AngleZ
        {
            get { return angleZ; }
            set
            {
                angleZ = value;
                FilterUpdate();
                NotifyPropertyChanged("AngleZ");
            }
        }



        /// <summary>
        /// Rebuilt by UpdateMatrices at the start of each Apply and read by every Distort call of
        /// that pass.
        /// </summary>
        CMatrix matLocalToGlobal = new CMatrix();
        CMatrix matGlobalToLocal = new CMatrix();
        protected void UpdateMatrices(CVector center)
        {
            // The axis comes from the two angles; e.g. angleZ=0 gives (0,0,1) whatever angleXY is,
            // and angleXY=0 with angleZ=π/2 gives (1,0,0). A plane through center with that normal
            // supplies the local-to-global matrix, and its inverse maps back.
            CVector vx;
            vx.x = Math.Cos(angleXY) * Math.Sin(angleZ);
            vx.y = Math.Sin(angleXY) * Math.Sin(angleZ);
            vx.z = Math.Cos(angleZ);
            CPlane plane = new CPlane(center, vx);
            plane.GetMatrix(ref matLocalToGlobal);
            matLocalToGlobal.InverseTo(matGlobalToLocal);
        }

        public override void Distort(VoxelChannel _src, VoxelPoint _p)
        {
            CVector p = matGlobalToLocal.TransformPoint(_p.XYZ);
            // In the axis frame, local x and y are rotated by p.z*strength radians with z
            // unchanged, and the point then returns to world space.
            double sn = Math.Cos(p.z * strength);
            double cs = Math.Sin(p.z * strength);
            CVector q = new CVector(p.x * sn + p.y * cs,
                                 p.y * sn - p.x * cs,
                                 p.z);
            p = matLocalToGlobal.TransformPoint(q);
            // The world position becomes a unit-cube coordinate of the source bounds; e.g. X0=0,
            // X1=10 and x=5 give 0.5. Points twisted past the bounds give values outside 0..1,
            // passed to the sampler as they are.
            _p.UVWTarget.x = (p.x - _src.X0) / (_src.X1 - _src.X0);
            _p.UVWTarget.y = (p.y - _src.Y0) / (_src.Y1 - _src.Y0);
            _p.UVWTarget.z = (p.z - _src.Z0) / (_src.Z1 - _src.Z0);
        }

        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            // The matrices must be ready before base.Apply starts calling Distort; a null source
            // skips this, and base.Apply returns at once.
            if (_src != null)
            {
                UpdateMatrices(_src.Center);
            }
            base.Apply(_src, _dst, _mask, _f);
        }

        public override BitmapImage Icon
        {
            get { return WPFHelper.GetImageFromResource("Resources/ptool_twist.png", "MonolithCore"); }
        }

    }

    /// <summary>
    /// Reflects normalized positions through a sphere around the centre: a point at distance l
    /// samples from distance radius-l on the same line, so points on the sphere sample the centre.
    /// </summary>
    public class VoxelFilterDistortionInsideOut : VoxelFilterDistortion
    {
        /// <summary>
        /// Defaults put the centre mid-cube and the radius at half a face diagonal of the unit
        /// cube, √2/2 ≈ 0.707.
        /// </summary>
        protected double radius = Math.Sqrt(2) * 0.5;
        protected double centerX = 0.5;
        protected double centerY = 0.5;
        protected double centerZ = 0.5;

        public override Guid GUID { get { return new Guid("{63B41FEE-649F-4235-8C4E-5FF9BEBDDBFF}"); } }
        public override bool AppearsInUI { get { return true; } }
        public override string TypeName { get { return "Inside Out"; } }
        public override string Description { get { return "Inside Out distortion filter"; } }

        #region parametros

        [CFileSerializableAttr]
        public double Radius
        {
            get { return radius; }
            set
            {
                radius = value;
                FilterUpdate();
                NotifyPropertyChanged("Radius");
            }
        }

        [CFileSerializableAttr]
        public double CenterX
        {
            get { return centerX; }
            set
            {
                centerX = value;
                FilterUpdate();
                NotifyPropertyChanged("CenterX");
            }
        }

        [CFileSerializableAttr]
        public double CenterY
        {
            get { return centerY; }
            set
            {
                centerY = value;
                FilterUpdate();
                NotifyPropertyChanged("CenterY");
            }
        }

        [CFileSerializableAttr]
        public double CenterZ
        {
            get { return centerZ; }
            set
            {
                centerZ = value;
                FilterUpdate();
                NotifyPropertyChanged("CenterZ");
            }
        }
        #endregion

        public override bool BuildUI(UICreationContext uiContext)
        {
            base.BuildUI(uiContext);
            uiContext.AddSliderWithText(radius, -2.0, 2.0, "Radius", "Radius", this, System.Windows.Data.BindingMode.TwoWay, null);
            uiContext.AddSliderWithText(radius, -2.0, 2.0, "CenterX", "CenterX", this, System.Windows.Data.BindingMode.TwoWay, null);
            uiContext.AddSliderWithText(radius, -2.0, 2.0, "CenterY", "CenterY", this, System.Windows.Data.BindingMode.TwoWay, null);
            uiContext.AddSliderWithText(radius, -2.0, 2.0, "CenterZ", "CenterZ", this, System.Windows.Data.BindingMode.TwoWay, null);
            return true;
        }

        public override void Distort(VoxelChannel _src, VoxelPoint _p)
        {
            CVector p = new CVector(_p.UVW.x - centerX, _p.UVW.y - centerY, _p.UVW.z - centerZ);
            double l = p.Length;
            // The centre has no direction to scale, so it samples itself.
            if (l == 0)
            {
                _p.UVWTarget = _p.UVW;
                return;
            }
            // Scaling by (radius-l)/l makes the offset radius-l long, flipped to the opposite side
            // once l exceeds radius; e.g. UVW (1,0.5,0.5) with defaults has l=0.5, scale ≈0.414
            // and target x ≈0.707.
            p.Scale((radius - l) / l);
            _p.UVWTarget.x = centerX + p.x;
            _p.UVWTarget.y = centerY + p.y;
            _p.UVWTarget.z = centerZ + p.z;
        }

        public override BitmapImage Icon
        {
            get { return WPFHelper.GetImageFromResource("Resources/insideout.png", "MonolithCore"); }
        }
    }

    /// <summary>
    /// A named triple of formula strings for u, v and w plus a description; ToString returns Name
    /// so lists of formulas show it.
    /// </summary>
    public class DistortionFormula
    {
        public String Name = "null";
        public String FormulaU = "u";
        public String FormulaV = "v";
        public String FormulaW = "w";
        public String Description = "the null function";
        public static System.Collections.ObjectModel.ObservableCollection<DistortionFormula> Formulas;
        public DistortionFormula(string _name, string _formulaU, string _formulaV, string _formulaW, string _description)
        {
            Name = _name;
            FormulaU = _formulaU;
            FormulaV = _formulaV;
            FormulaW = _formulaW;
            Description = _description;
        }
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Fills Formulas with the Identity and Twist entries once, before the type is first used.
        /// </summary>
        static DistortionFormula()
        {
            Formulas = new System.Collections.ObjectModel.ObservableCollection<DistortionFormula>();
            Formulas.Add(new DistortionFormula("Identity", "u", "v", "w", "Identity"));
            Formulas.Add(new DistortionFormula("Twist", "u*cos(w*h:(1,0,20))+v*sin(w*h)", "-u*sin(w*h)+v*cos(w*h)", "w", "Twist"));
        }
    }
 
}
