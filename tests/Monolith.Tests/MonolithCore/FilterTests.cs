/*
 * Covers the voxel filter pieces. Composition functions are tried alone and blended by a mask. The
 * per-channel bundle is checked as it follows layout changes and as it is saved. A box kernel
 * drives a blur and a minimum filter on a three-voxel row. An interval tree is asked for overlaps.
 * Tiny hand-made channels keep every expected value easy to work out by hand.
 */
using System.Collections.Generic;
using System.Linq;
using CSerializer;
using IntervalTree;
using MonolithCore;
using MonolithLib;
using Xunit;

namespace Monolith.Tests.MonolithCore
{
    public class FilterTests
    {
        [Fact]
        public void CompositionFunctionsComposeThroughTheMask()
        {
            VoxelCompositionFunction copy = new VoxelCompositionFunctionCopy();
            VoxelCompositionFunction add = new VoxelCompositionFunctionAdd();
            VoxelCompositionFunction off = new VoxelCompositionFunctionDisabled();

            // The argument order is source then destination: copy returns the source 0.25, add
            // returns 0.25 + 0.75, and disabled keeps the destination 0.75.
            Assert.Equal(0.25, copy.Apply(0.25, 0.75));
            Assert.Equal(1.0, add.Apply(0.25, 0.75));
            Assert.Equal(0.75, off.Apply(0.25, 0.75));
            // mask 0 keeps the destination, 0.5 goes half way to the result
            Assert.Equal(0.75, copy.Apply(0.25, 0.75, 0.0));
            // A mask m gives dst + m * (result - dst). Copy gives 0.75 + 0.5 * (0.25 - 0.75) =
            // 0.5, and add gives 0.75 + 0.5 * (1.0 - 0.75) = 0.875.
            Assert.Equal(0.5, copy.Apply(0.25, 0.75, 0.5));
            Assert.Equal(0.875, add.Apply(0.25, 0.75, 0.5));
            // Disabled's result is the destination itself, so even a full mask leaves 0.75.
            Assert.Equal(0.75, off.Apply(0.25, 0.75, 1.0));

            // whole channels: the disabled function leaves the destination as it is
            VoxelChannel src = new VoxelChannel(new double[] { 1, 1, 1, 1, 1, 1, 1, 1 }, 2, 2, 2);
            // Each 2 x 2 x 2 channel is a flat array of 8 values.
            VoxelChannel dst = new VoxelChannel(new double[] { 0, 1, 2, 3, 4, 5, 6, 7 }, 2, 2, 2);
            VoxelChannel msk = new VoxelChannel(new double[] { 1, 0, 1, 0, 1, 0, 1, 0 }, 2, 2, 2);
            off.Apply(src, dst, msk);
            Assert.Equal(new double[] { 0, 1, 2, 3, 4, 5, 6, 7 }, dst.Data);
            add.Apply(src, dst, msk);
            // Where the mask is 1 the voxel gains the source's 1 (0 to 1, 2 to 3, and so on);
            // where it is 0 the voxel is unchanged.
            Assert.Equal(new double[] { 1, 1, 3, 3, 5, 5, 7, 7 }, dst.Data);
        }

        [Fact]
        public void BundleFollowsTheLayoutAndIsSavedPerChannel()
        {
            CompositionFunctionsBundle b = new CompositionFunctionsBundle();
            int changes = 0;
            // changes counts PropertyChanged events, one for each layout change.
            b.PropertyChanged += (o, e) => changes++;

            b.ApplyImageLayout(VoxelImageLayout.SHAPE, new VoxelCompositionFunctionDisabled());
            // the shape channel keeps its function, the new channel gets the default
            b.ApplyImageLayout(VoxelImageLayout.SHAPE_MATERIALRATIO, new VoxelCompositionFunctionAdd());
            Assert.IsType<VoxelCompositionFunctionDisabled>(b.GetFunction(VoxelImageLayout.SHAPECHANNEL));
            Assert.IsType<VoxelCompositionFunctionAdd>(b.GetFunction(VoxelImageLayout.MATERIALRATIOCHANNEL));
            Assert.Null(b.GetFunction(VoxelImageLayout.MASKCHANNEL));
            // Each of the two different layouts raised one event.
            Assert.Equal(2, changes);
            b.ApplyImageLayout(VoxelImageLayout.SHAPE_MATERIALRATIO, new VoxelCompositionFunctionCopy());
            // Applying the same layout again raises no event.
            Assert.Equal(2, changes);

            // The bundle is saved to an in-memory chunk group; no file is involved.
            CRasterFileChunkGroup g = new CRasterFileChunkGroup("CompositionFs");
            CFileSerializableAttr.AutoSerialize(b, g);
            CompositionFunctionsBundle r = new CompositionFunctionsBundle();
            CFileSerializableAttr.AutoDeSerialize(r, g);
            Assert.IsType<VoxelCompositionFunctionDisabled>(r.GetFunction(VoxelImageLayout.SHAPECHANNEL));
            Assert.IsType<VoxelCompositionFunctionAdd>(r.GetFunction(VoxelImageLayout.MATERIALRATIOCHANNEL));
            // a loaded layer attached under one with no layout yet keeps what it read
            r.ApplyImageLayout(null, new VoxelCompositionFunctionCopy());
            Assert.IsType<VoxelCompositionFunctionDisabled>(r.GetFunction(VoxelImageLayout.SHAPECHANNEL));

            // channels the layout no longer has are dropped
            b.ApplyImageLayout(VoxelImageLayout.MASK, new VoxelCompositionFunctionCopy());
            Assert.Null(b.GetFunction(VoxelImageLayout.SHAPECHANNEL));
        }

        [Fact]
        public void BoxKernelOfTheBlurAveragesAndOfTheMinimumTakesTheLeast()
        {
            // 3x1x1 row, half-size 1 along x; borders repeat the edge voxel
            KernelMask k = new BoxKernelProvider().CreateKernel(1, 0, 0);
            VoxelChannel src = new VoxelChannel(new double[] { 0, 3, 6 }, 3, 1, 1);
            VoxelChannel dst = new VoxelChannel(3, 1, 1);

            src.ApplyKernel(k, dst, false);
            Assert.Equal(new double[] { 1, 3, 5 }, dst.Data.Select(v => System.Math.Round(v, 12)));
            src.MinFilter(dst, k, false);
            Assert.Equal(new double[] { 0, 0, 3 }, dst.Data);
        }

        [Fact]
        public void IntervalTreeFindsStrictOverlapsInStartOrder()
        {
            IntervalTree<double, string> t = new IntervalTree<double, string>();
            // An empty tree gives null, not an empty sequence.
            Assert.Null(t.GetIntervalsOverlappingWith(new Interval<double>(0, 1)));

            // The intervals go in out of start order, yet every result comes back sorted by start.
            t.Add(5, 6, "c");
            t.Add(1, 3, "b");
            t.Add(0, 2, "a");
            t.Add(10, 20, "d");

            // touching ends do not overlap: [0,2] ends at 2, [5,6] starts at 5
            Assert.Equal(new[] { "b" }, t.GetIntervalsOverlappingWith(new Interval<double>(2, 5)).Select(p => p.Value));
            // [1.5, 5.5] overlaps a, b and c, which come back in their start order 0, 1, 5.
            Assert.Equal(new[] { "a", "b", "c" }, t.GetIntervalsOverlappingWith(new Interval<double>(1.5, 5.5)).Select(p => p.Value));
            Assert.Equal(new[] { "d" }, t.GetIntervalsOverlappingWith(new Interval<double>(12, 13)).Select(p => p.Value));
            // c ends at 6 and d starts at 10, so they only touch the query. The result is empty,
            // not null, because the tree holds intervals.
            Assert.Empty(t.GetIntervalsOverlappingWith(new Interval<double>(6, 10)));

            // After Clear, queries give null again, as on a new tree.
            t.Clear();
            Assert.Null(t.GetIntervalsOverlappingWith(new Interval<double>(0, 100)));
        }
    }
}
