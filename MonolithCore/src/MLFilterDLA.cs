/*
 * Grows a diffusion-limited aggregate inside a copy of the source channel and composites the grown
 * copy into the destination. Voxels whose value is above Threshold form the aggregate. Each random
 * walker starts near the aggregate's current extent around the grid centre and wanders until it
 * touches the aggregate. It then adds Deposit where it stops and SideDeposit to that voxel's
 * in-bounds face neighbours. A seeded Random drives every direction and step, so a given Seed
 * repeats the same growth for the same input, and each property setter reruns the filter through
 * FilterUpdate.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using CSerializer;
using MonolithLib;
using WPFControlExtensions;
using CGeometrica;

namespace MonolithCore {
    public class MLFilterDLA : VoxelChannelFilter {
        public int mSeed;
        /// <summary>
        /// Number of walkers released per Apply; Apply also stops at 100000 whatever this holds.
        /// </summary>
        public int mSteps = 2000;
        /// <summary>
        /// Values strictly above this count as aggregate, both in the initial radius scan and in
        /// the sticking test.
        /// </summary>
        public double mThreshold = 0.87;
        /// <summary>
        /// Added to the voxel where a walker sticks.
        /// </summary>
        public double mDeposit = 0.79;
        /// <summary>
        /// Added to each in-bounds face neighbour of the sticking voxel, which thickens the growth.
        /// </summary>
        public double mSideDeposit = 0.08;

        public override bool AppearsInUI {
            get { return true; }
        }
        public override string TypeName {
            get { return "DLA"; }
        }
        public override Guid GUID {
            get {
                return new Guid("{AEF1D701-9BAB-4FC4-AA17-48212BA3CDA2}");
            }
        }
        public override string Description {
            get { return "Diffusion Limited Aggregation"; }
        }
        public override string CategoryName {
            get { return TOOLCATEGORIES.NOISE; }
        }
        /// <summary>
        /// The grown copy is added onto the destination unless another composition is chosen.
        /// </summary>
        public override VoxelCompositionFunction DefaultCompositionFunction {
            get {
                return new VoxelCompositionFunctionAdd();
            }
        }

        [CFileSerializableAttr]
        public int Seed {
            get { return mSeed; }
            set {
                mSeed = value;
                FilterUpdate();
                NotifyPropertyChanged("Seed");
            }
        }

        [CFileSerializableAttr]
        public int Steps {
            get { return mSteps; }
            set {
                mSteps = value;
                FilterUpdate();
                NotifyPropertyChanged("Steps");
            }
        }

        [CFileSerializableAttr]
        public double Threshold {
            get { return mThreshold; }
            set {
                mThreshold = value;
                FilterUpdate();
                NotifyPropertyChanged("Threshold");
            }
        }

        [CFileSerializableAttr]
        public double Deposit {
            get { return mDeposit; }
            set {
                mDeposit = value;
                FilterUpdate();
                NotifyPropertyChanged("Deposit");
            }
        }

        [CFileSerializableAttr]
        public double SideDeposit {
            get { return mSideDeposit; }
            set {
                mSideDeposit = value;
                FilterUpdate();
                NotifyPropertyChanged("SideDeposit");
            }
        }
        /// <summary>
        /// The sliders limit Threshold, Deposit and SideDeposit to 0..1 in the panel; the
        /// properties themselves accept any value.
        /// </summary>
        public override bool BuildUI(UICreationContext uiContext) {
            base.BuildUI(uiContext);
            uiContext.AddTextBoxEditableCommit(mSeed.ToString(), "Seed", "Seed", this, BindingMode.TwoWay, null);
            uiContext.AddTextBoxEditableCommit(mSeed.ToString(), "Steps", "Steps", this, BindingMode.TwoWay, null);
            uiContext.AddSliderWithText(Threshold, 0, 1, "Threshold", "Threshold", this, BindingMode.TwoWay, null);
            uiContext.AddSliderWithText(Deposit, 0, 1, "Deposit", "Deposit", this, BindingMode.TwoWay, null);
            uiContext.AddSliderWithText(SideDeposit, 0, 1, "SideDeposit", "SideDeposit", this, BindingMode.TwoWay, null);
            return true;
        }

        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f) {
            if (_dst == null || _src == null) {
                return;
            }

            double[] outputData = _dst.Data;
            double[] srcData = _src.Data;
            // A null composition function falls back to a plain copy.
            VoxelCompositionFunction compositionFunction = _f == null ? VoxelCompositionFunction.Copy : _f;

            // Growth reads and writes this private clone, so the source channel is left as it was
            // and each deposit affects later walkers.
            double[] distortedData = (double[])_src.Data.Clone();

            Random rnd = new Random(Seed);

            int width = _src.Rx;
            int height = _src.Ry;
            int depth = _src.Rz;
            // Data is laid out x fastest, then y, then z. On a 4x4x4 grid, voxel (1,2,3) sits at
            // 3*16 + 2*4 + 1 = 57.
            int slabPitch = width * height;
            // Per-walker step limit; a 64x32x16 grid allows 128 steps before the walker is
            // dropped.
            int maxSteps = Math.Max(Math.Max(width, height), depth) * 2;
            // Distance from the grid centre to the farthest aggregate voxel. It stays 0 when no
            // voxel passes Threshold.
            double maxRadius = 0;

            for (int k = 0; k < depth; k++) {
                for (int j = 0; j < height; j++) {
                    for (int i = 0; i < width; i++) {
                        int index = k * slabPitch + j * width + i;
                        if (distortedData[index] > Threshold) {
                            double xx = i - width * 0.5;
                            double yy = j - height * 0.5;
                            double zz = k - depth * 0.5;
                            maxRadius = Math.Max(maxRadius, Math.Sqrt(xx * xx + yy * yy + zz * zz));
                        }
                    }
                }
            }

            // Walker count is the smaller of Steps and 100000.
            for (int t = 0; t < Steps && t < 100000; t++) {
                // Each component of the random direction lies in -1..1. Normalize receives 1.1
                // times maxRadius, so the start lies just beyond the known aggregate.
                CVector dir = new CVector(2 * (rnd.NextDouble() - 0.5), 2 * (rnd.NextDouble() - 0.5), 2 * (rnd.NextDouble() - 0.5));
                dir.Normalize(maxRadius * 1.1);
                // Adding 0.5 before the int cast rounds positive positions to the nearest voxel.
                // Out-of-range values are clamped. For width 64 and dir.x = -40.3: 32 - 40.3 + 0.5
                // = -7.8, which casts to -7 and clamps to 0.
                int i = (int)(width / 2 + dir.x + 0.5);
                if (i < 0)
                    i = 0;
                else if (i >= width)
                    i = width - 1;
                int j = (int)(height / 2 + dir.y + 0.5);
                if (j < 0)
                    j = 0;
                else if (j >= height)
                    j = height - 1;
                int k = (int)(depth / 2 + dir.z + 0.5);
                if (k < 0)
                    k = 0;
                else if (k >= depth)
                    k = depth - 1;
                for (int m = 0; m < maxSteps; m++) {
                    int index = k * slabPitch + j * width + i;
                    // A walker that starts on or reaches an aggregate voxel is dropped without
                    // depositing.
                    if (distortedData[index] > Threshold) {
                        break;
                    }
                    // Each neighbour test is guarded by a boundary check, so edge voxels never
                    // read into the adjacent row or slab.
                    if (
                        i != 0 && distortedData[index - 1] > Threshold ||
                        i != width - 1 && distortedData[index + 1] > Threshold ||
                        j != 0 && distortedData[index - width] > Threshold ||
                        j != height - 1 && distortedData[index + width] > Threshold ||
                        k != 0 && distortedData[index - slabPitch] > Threshold ||
                        k != depth - 1 && distortedData[index + slabPitch] > Threshold) {
                        distortedData[index] += Deposit;
                        double xx = i - width * 0.5;
                        double yy = j - height * 0.5;
                        double zz = k - depth * 0.5;
                        // Growing the radius lets later walkers start outside the enlarged
                        // aggregate.
                        maxRadius = Math.Max(maxRadius, Math.Sqrt(xx * xx + yy * yy + zz * zz));
                        if (i != 0) distortedData[index - 1] += SideDeposit;
                        if (i != width - 1) distortedData[index + 1] += SideDeposit;
                        if (j != 0) distortedData[index - width] += SideDeposit;
                        if (j != height - 1) distortedData[index + width] += SideDeposit;
                        if (k != 0) distortedData[index - slabPitch] += SideDeposit;
                        if (k != depth - 1) distortedData[index + slabPitch] += SideDeposit;
                        break;
                    }
                    // Each axis moves -1, 0 or +1 on its own, so diagonal moves and standing still
                    // are both possible.
                    i += rnd.Next(3) - 1;
                    j += rnd.Next(3) - 1;
                    k += rnd.Next(3) - 1;
                    // Leaving one face wraps to the opposite face, which keeps every index inside
                    // the grid.
                    if (i < 0)
                        i = width - 1;
                    else if (i == width) i = 0;
                    if (j < 0)
                        j = height - 1;
                    else if (j == height) j = 0;
                    if (k < 0)
                        k = depth - 1;
                    else if (k == depth) k = 0;
                }
            }

            // The mask value is passed to the composition as a third argument per voxel.
            if (_mask != null) {
                double[] maskData = _mask.Data;
                for (int i = 0; i < _dst.RTotal; i++) {
                    outputData[i] = compositionFunction.Apply(distortedData[i], outputData[i], maskData[i]);
                }
            }
            else {
                for (int i = 0; i < _dst.RTotal; i++) {
                    outputData[i] = compositionFunction.Apply(distortedData[i], outputData[i]);
                }
            }

            // Listeners are told the destination changed only after every voxel is written.
            _dst.VoxelsChanged();
        }

        public override System.Windows.Media.Imaging.BitmapImage Icon {
            get { return WPFHelper.GetImageFromResource("Resources/tool_dla.png", "MonolithCore"); }
        }

    }
}
