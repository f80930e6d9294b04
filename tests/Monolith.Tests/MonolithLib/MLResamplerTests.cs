/*
 * Tests a resampler that maps one voxel channel onto another grid through a chosen kernel. Image
 * builds a cube of values that change only along x. CheckResample resamples it over the same unit
 * box with an identity matrix and compares interior voxels with an expected function of the source
 * index. The tests cover constant and ramp fields resampled up and down, periodic borders under a
 * half-voxel shift, and the kernel choice surviving serialization.
 */
using System;
using CGeometrica;
using CSerializer;
using MonolithLib;
using Xunit;

namespace Monolith.Tests.MonolithLib
{
    public class MLResamplerTests
    {
        const int SrcR = 16;

        /// <summary>
        /// Fills an r^3 SHAPE image over the unit box, taking n % r as the x index, so each plane
        /// of constant x holds one value.
        /// </summary>
        static VoxelImage Image(int r, Func<int, double> valueOfI)
        {
            VoxelImage vi = new VoxelImage(VoxelImageLayout.SHAPE);
            vi.SetDimensions(r, r, r, 0, 0, 0, 1, 1, 1);
            double[] d = vi.Channels[0].Data;
            for (int n = 0; n < d.Length; n++)
                d[n] = valueOfI(n % r);
            return vi;
        }

        /// <summary>
        /// Resamples the source field onto r^3 voxels over the same box and checks every voxel whose
        /// kernel taps all fall inside the source; expected is given in source index units.
        /// </summary>
        static void CheckResample(MLResampler rs, VoxelImage src, int r, Func<double, double> expected, double tol)
        {
            VoxelImage dst = new VoxelImage(VoxelImageLayout.SHAPE);
            dst.SetDimensions(r, r, r, 0, 0, 0, 1, 1, 1);
            rs.ReSample(dst.Channels[0], src.Channels[0], new CMatrix(), VoxelCompositionFunction.Copy, null);

            // Maps a destination index to a source index, taking the end voxels of both grids at
            // the box corners: r = 31 gives scale 0.5, so destination i = 10 sits at source index
            // 5.
            double scale = (SrcR - 1.0) / (r - 1.0);
            int checkedVoxels = 0;
            for (int k = 0; k < r; k++)
                for (int j = 0; j < r; j++)
                    for (int i = 0; i < r; i++)
                    {
                        double si = i * scale, sj = j * scale, sk = k * scale;
                        // Skips voxels within 3 source indices of either border, where a Lanczos3
                        // kernel of radius 3 would reach past the source; with SrcR = 16 only
                        // source indices 3 to 12 are kept.
                        if (Math.Min(si, Math.Min(sj, sk)) < 3 || Math.Max(si, Math.Max(sj, sk)) > SrcR - 4) continue;
                        // Only the x position feeds the expected value, because the field varies
                        // along x alone.
                        Assert.InRange(dst.Channels[0].D(i, j, k), expected(si) - tol, expected(si) + tol);
                        checkedVoxels++;
                    }
            // Makes sure the border skip left something to check: for r = 7 the scale is 2.5, so
            // only i = 2, 3 and 4 (source 5, 7.5 and 10) pass.
            Assert.True(checkedVoxels > 0);
        }

        [Fact]
        public void Lanczos3UpAndDownKeepsConstantAndRampFields()
        {
            MLResampler rs = new MLResampler();
            rs.Kernel = new MLResampleKernelLanczos3();
            Assert.Equal("Lanczos3", rs.Kernel.Name);

            VoxelImage constant = Image(SrcR, i => 0.5);
            // The constant field is checked with a 2% tolerance, once upsampled to 31 and once
            // downsampled to 7, before NormalizeKernel is set.
            CheckResample(rs, constant, 31, x => 0.5, 0.5 * 0.02);
            CheckResample(rs, constant, 7, x => 0.5, 0.5 * 0.02);

            // The ramp is checked only with NormalizeKernel on, and its tolerance is in source
            // index units.
            rs.NormalizeKernel = true;
            VoxelImage ramp = Image(SrcR, i => i);
            CheckResample(rs, ramp, 31, x => x, 0.03);
            CheckResample(rs, ramp, 7, x => x, 0.03);
        }

        [Fact]
        public void PeriodicBorderTakesItsTapsFromTheOtherSide()
        {
            MLResampler rs = new MLResampler();
            rs.Kernel = new MLResampleKernelLanczos3();
            rs.PeriodicBC = true;
            // one period over the box: the last plane repeats the first
            Func<double, double> wave = x => Math.Cos(2 * Math.PI * x / (SrcR - 1));
            VoxelImage src = Image(SrcR, i => wave(i));
            VoxelImage dst = new VoxelImage(VoxelImageLayout.SHAPE);
            dst.SetDimensions(SrcR, SrcR, SrcR, 0, 0, 0, 1, 1, 1);

            // half a voxel along x, so the taps of the border voxels fall outside the source
            rs.ReSample(dst.Channels[0], src.Channels[0], CMatrix.TranslateTransform(0.5 / (SrcR - 1), 0, 0), VoxelCompositionFunction.Copy, null);
            // Each voxel is expected to take the wave half a voxel further along. At i = 15 that
            // is 15.5, past the last plane, so the check holds only if taps beyond the border wrap
            // to the other side.
            for (int i = 0; i < SrcR; i++)
                Assert.InRange(dst.Channels[0].D(i, 0, 0), wave(i + 0.5) - 0.01, wave(i + 0.5) + 0.01);
        }

        [Fact]
        public void KernelComesBackFromFileByGuid()
        {
            MLResampler rs = new MLResampler();
            rs.Kernel = new MLResampleKernelBSpline3();
            rs.OutValue = 0.25;
            CRasterFileChunkGroup g = new CRasterFileChunkGroup("R");
            // Writes the resampler's attributed members into the chunk group "R", and
            // AutoDeSerialize then reads them into a fresh instance.
            CFileSerializableAttr.AutoSerialize(rs, g);

            MLResampler back = new MLResampler();
            CFileSerializableAttr.AutoDeSerialize(back, g);
            Assert.IsType<MLResampleKernelBSpline3>(back.Kernel);
            Assert.Equal(0.25, back.OutValue);
            // Kernels is a static list of the available kernels, and it includes a Lanczos3.
            Assert.Contains(MLResampler.Kernels, k => k is MLResampleKernelLanczos3);
        }
    }
}
