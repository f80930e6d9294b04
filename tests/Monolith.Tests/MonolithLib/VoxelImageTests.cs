/*
 * Tests of VoxelImage and VoxelChannel. A layout decides which typed channels exist, SetDimensions
 * sets the grid resolution and bounding box, and voxels are read and written by grid index (i, j,
 * k), per channel or through the image. Further tests cover deep cloning, point-to-index lookup at
 * the box corners, resampling, softening, histograms and a vol-file round trip.
 */
using System;
using System.IO;
using CGeometrica;
using MonolithLib;
using Xunit;

namespace Monolith.Tests.MonolithLib
{
    public class VoxelImageTests
    {
        /// <summary>
        /// A 4 by 3 by 2 grid over the box (-1, 0, 0) to (2, 4, 1). Each of the 24 voxels gets a
        /// distinct value in both channels, so any misplaced voxel shows.
        /// </summary>
        static VoxelImage MakeImage()
        {
            VoxelImage vi = new VoxelImage(VoxelImageLayout.SHAPE_MATERIALRATIO);
            vi.SetDimensions(4, 3, 2, -1, 0, 0, 2, 4, 1);
            for (int n = 0; n < vi.Channels[0].RTotal; n++)
            {
                vi.Channels[0].Data[n] = n * 0.01;
                vi.Channels[1].Data[n] = 1 - n * 0.02;
            }
            return vi;
        }

        [Fact]
        public void LayoutCreatesChannelsAndVoxelsReadBackWhereTheyWereSet()
        {
            VoxelImage vi = new VoxelImage(VoxelImageLayout.SHAPE_MATERIALRATIO);
            // Four points over 0 to 3 in x, three over 0 to 2 in y and two over 0 to 1 in z give a
            // spacing of 1, so grid point (1, 2, 1) also sits at coordinates (1, 2, 1).
            vi.SetDimensions(4, 3, 2, 0, 0, 0, 3, 2, 1);

            Assert.Equal(2, vi.ChannelCount);
            VoxelChannel mat = vi.GetChannel(VoxelImageLayout.MATERIALRATIOCHANNEL);
            Assert.Same(vi.Channels[1], mat);
            // 4 * 3 * 2 = 24 voxels.
            Assert.Equal(24, mat.Data.Length);

            // D with a fourth argument writes the voxel; with three it reads it back.
            mat.D(1, 2, 1, 0.7);
            Assert.Equal(0.7, mat.Data[vi.IndexAt(1, 2, 1)]);
            // The image-level D takes the channel index first.
            Assert.Equal(0.7, vi.D(1, 1, 2, 1));
            Assert.Equal(0.0, vi.D(0, 1, 2, 1));

            // the voxel sits on grid point (1, 2, 1) of the box
            CVoxelData vx = new CVoxelData(vi.ChannelCount);
            vx.x = 1; vx.y = 2; vx.z = 1;
            Assert.True(vi.GetDataAtPoint(ref vx));
            Assert.Equal(0.7, vx.v[1], 12);

            // a new layout keeps the channel of a type it still has, with its voxels
            vi.Layout = VoxelImageLayout.SHAPE_MATERIALRATIO_MASK;
            Assert.Equal(3, vi.ChannelCount);
            Assert.Same(mat, vi.GetChannel(VoxelImageLayout.MATERIALRATIOCHANNEL));
            Assert.Equal(0.7, vi.GetChannel(VoxelImageLayout.MATERIALRATIOCHANNEL).D(1, 2, 1));
            Assert.Equal(24, vi.GetChannel(VoxelImageLayout.MASKCHANNEL).Data.Length);
        }

        [Fact]
        public void CopyAndBoundingBoxAgree()
        {
            VoxelImage vi = MakeImage();
            VoxelImage copy = vi.Clone();

            Assert.Equal(vi.BBox.Min.x, copy.BBox.Min.x);
            Assert.Equal(vi.BBox.Max.y, copy.BBox.Max.y);
            Assert.Equal(vi.Channels[1].Data, copy.Channels[1].Data);
            // Equal values but distinct arrays, so the clone owns its voxels.
            Assert.NotSame(vi.Channels[1].Data, copy.Channels[1].Data);

            // the box corners are the first and last voxel; a point past the box is outside
            Index3 idx = new Index3();
            Assert.True(copy.GetIndexAt(copy.BBox.Min, ref idx));
            // Indices are non-negative here, so a sum of 0 means (0, 0, 0).
            Assert.Equal(0, idx.i + idx.j + idx.k);
            Assert.True(copy.GetIndexAt(copy.BBox.Max, ref idx));
            Assert.Equal(new[] { 3, 2, 1 }, new[] { idx.i, idx.j, idx.k });
            // DDX is (2 - (-1)) / (4 - 1) = 1, so this point lies one voxel past the box in x.
            Assert.False(copy.GetIndexAt(copy.BBox.Max + new CVector(copy.DDX, 0, 0), ref idx));

            // a channel copied from a flat array takes its resolution
            VoxelChannel c = new VoxelChannel(VoxelImageLayout.SHAPECHANNEL);
            // The channel takes its 4 by 3 by 2 resolution from the arguments, so D reads the same
            // index as the source.
            c.CopyFrom(vi.Channels[0].Data, vi.Rx, vi.Ry, vi.Rz);
            Assert.Equal(vi.Channels[0].D(3, 2, 1), c.D(3, 2, 1));
        }

        [Fact]
        public void ResampledRampKeepsItsValuesInPlace()
        {
            // a ramp over 5 voxels resampled onto 9 over the same box: voxel i lies at source index i / 2
            VoxelImage vi = new VoxelImage(VoxelImageLayout.SHAPE);
            // Five points over 0 to 1 give a spacing of 0.25. Nine points give 0.125, so new voxel
            // i lies at source index i / 2. For example, i = 3 falls between source values 1 and 2
            // and should read 1.5.
            vi.SetDimensions(5, 5, 5, 0, 0, 0, 1, 1, 1);
            VoxelChannelVectorField field = new VoxelChannelVectorField(5, 5, 5);
            for (int n = 0; n < vi.Channels[0].RTotal; n++)
            {
                // n % 5 equals the x index, so values ramp along x.
                vi.Channels[0].Data[n] = n % 5;
                field.Data[n] = new CVector(n % 5, 0, 0);
            }

            vi.Resample(9, 9, 9);
            VoxelChannelVectorField fine = new VoxelChannelVectorField(9, 9, 9);
            field.CopyResampledTo(fine, false);
            for (int i = 0; i < 9; i++)
            {
                Assert.Equal(i * 0.5, vi.Channels[0].D(i, 4, 8), 9);
                Assert.Equal(i * 0.5, fine.D(i, 4, 8).x, 9);
            }
        }

        [Fact]
        public void SoftenAveragesEachVoxelWithItsUnsoftenedNeighbours()
        {
            // a column of three voxels along z; the middle one takes 7 from the voxel below it
            VoxelChannel c = new VoxelChannel(new double[] { 7, 0, 0 }, 1, 1, 3);
            c.Soften();

            // The top voxel stays 0 because its only neighbour was 0 before softening; had the
            // softened middle value been used, it would have gained part of that 1.
            Assert.Equal(6, c.Data[0], 9);
            Assert.Equal(1, c.Data[1], 9);
            Assert.Equal(0, c.Data[2], 9);
        }

        [Fact]
        public void HistogramSpansTheValuesOfTheChannel()
        {
            VoxelChannel c = new VoxelChannel(VoxelImageLayout.SHAPECHANNEL);
            c.CopyFrom(new double[] { 0, 1, 2, 3, 4, 5, 6, 7 }, 2, 2, 2);
            VoxelHistogram h = new VoxelHistogram();
            // Eight values 0 to 7 in 4 bins put two values in each bin, and each bin reads 0.25, a
            // share of the voxels.
            h.Build(c, 4);

            Assert.Equal(0, h.HMin);
            Assert.Equal(7, h.HMax);
            Assert.Equal(new[] { 0.25, 0.25, 0.25, 0.25 }, h.Values);
        }

        [Fact]
        public void VolFileGivesTheSameImageBack()
        {
            VoxelImage vi = MakeImage();
            // The colour, repeat count and box are set so the vol round trip also checks these
            // properties, not only the channel data.
            vi.SetColor1(0.1, 0.2, 0.3, 0.4);
            vi.RepeatX = 2;
            string fname = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".vol");
            try
            {
                vi.SaveVolFile(fname);
                // The image starts with a one-channel layout; loading must replace it with the
                // file's two channels.
                VoxelImage back = new VoxelImage(VoxelImageLayout.SHAPE);
                back.LoadVolFile(fname);

                Assert.Equal(vi.Layout.Channels, back.Layout.Channels);
                Assert.Equal(new[] { 4, 3, 2 }, new[] { back.Rx, back.Ry, back.Rz });
                Assert.Equal(-1, back.X0);
                Assert.Equal(4, back.Y1);
                Assert.Equal(vi.DDX, back.DDX);
                Assert.Equal(2, back.RepeatX);
                Assert.Equal(0.3, back.Blue1);
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal(vi.Channels[i].ChannelType, back.Channels[i].ChannelType);
                    Assert.Equal(vi.Channels[i].Data, back.Channels[i].Data);
                    Assert.Equal(vi.Channels[i].D(2, 1, 1), back.Channels[i].D(2, 1, 1));
                }
            }
            finally
            {
                File.Delete(fname);
            }
        }
    }
}
