using System;
using System.IO;
using MonolithCore;
using MonolithLib;
using Xunit;

namespace Monolith.Tests.MonolithCore
{
    /// <summary>
    /// The parts of the root's chain that load under Mono. MLRoot itself does not: its layers and
    /// viewer name WPF types (PresentationFramework), so its jobs are followed in code only.
    /// </summary>
    public class RootTests
    {
        /// <summary>
        /// Saving with resources copies a layer's file next to the project and keeps a path
        /// relative to the project folder, which the loader resolves from there.
        /// </summary>
        [Fact]
        public void GatherFile_CopiesIntoTheResourceFolder_AndReturnsAPathRelativeToTheProject()
        {
            string root = Path.Combine(Path.GetTempPath(), "mlgather" + Guid.NewGuid().ToString("N"));
            string res = Path.Combine(root, "p_resources");
            string src = Path.Combine(Path.GetTempPath(), "mlgather" + Guid.NewGuid().ToString("N") + ".vol");
            Directory.CreateDirectory(res);
            File.WriteAllBytes(src, new byte[] { 1, 2, 3 });
            try
            {
                string r = VoxelObject.GatherFile(root, res, src);

                Assert.False(Path.IsPathRooted(r));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(root, r)));
                // A file that is gone keeps the name it had.
                Assert.Equal("gone.vol", VoxelObject.GatherFile(root, res, "gone.vol"));
            }
            finally
            {
                File.Delete(src);
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// The atlas of the layer manager shows slice k of each channel; the image filters sample
        /// such images in normalized coordinates.
        /// </summary>
        [Fact]
        public void ChannelSection_TakesSliceK_AndSamplesBilinearly()
        {
            VoxelImage v = new VoxelImage(VoxelImageLayout.SHAPE);
            v.SetDimensions(2, 2, 3, 0, 0, 0, 1, 1, 1);
            for (int n = 0; n < 12; n++)
                v.Channels[0].Data[n] = n;

            MLImage2D im = new MLImage2D();
            im.FromChannelSection(v, 0, 2);

            Assert.Equal(new double[] { 8, 9, 10, 11 }, im.Data);
            Assert.Equal(8.0, im.GetPixelAtN(0, 0));
            Assert.Equal(9.5, im.GetPixelAtN(0.5, 0.5));
            // Slices past the top are clamped to the last one.
            im.FromChannelSection(v, 0, 7);
            Assert.Equal(11.0, im.GetPixelAtN(1, 1));
        }

        /// <summary>
        /// Layers and filters bring values into a range: clamped for an interval, remapped from
        /// the data range otherwise, per voxel the same as for the whole channel; inactive
        /// settings change nothing.
        /// </summary>
        [Fact]
        public void ValueRangeSettings_ClampOrRemap_OnlyWhenActive()
        {
            VoxelChannel c = new VoxelChannel(new double[] { -2, 0, 4, 6 }, 2, 2, 1);

            new ValueRangeSettings(-1, 1, ValueRangeSettings.VALUERANGETYPE.INTERVAL).Apply(c);
            Assert.Equal(new double[] { -2, 0, 4, 6 }, c.Data);

            ValueRangeSettings custom = new ValueRangeSettings(0, 1, ValueRangeSettings.VALUERANGETYPE.CUSTOM, true);
            double[] sampled = new double[4];
            for (int i = 0; i < 4; i++)
                sampled[i] = custom.ApplyToSample(c, i);
            Assert.Equal(new double[] { 0, 0.25, 0.75, 1 }, sampled);

            VoxelChannel s = new VoxelChannel(new double[] { -2, 0, 4, 6 }, 2, 2, 1);
            new ValueRangeSettings(-1, 1, ValueRangeSettings.VALUERANGETYPE.VALUERANGE_SYMMETRIC, true).Apply(s);
            Assert.Equal(new double[] { -2 / 6.0, 0, 4 / 6.0, 1 }, s.Data, new DoubleComparer());

            new ValueRangeSettings(-1, 1, ValueRangeSettings.VALUERANGETYPE.INTERVAL, true).Apply(c);
            Assert.Equal(new double[] { -1, 0, 1, 1 }, c.Data);
        }

        class DoubleComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-12; }
            public int GetHashCode(double d) { return 0; }
        }
    }
}
