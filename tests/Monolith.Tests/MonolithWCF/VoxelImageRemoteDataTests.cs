/*
 * Moves a voxel image through VoxelImageRemoteData twice: once applied directly, and once after a
 * DataContractSerializer round trip into a target whose channels are in the other order. Each copy
 * is compared for resolution, bounds and every channel's data.
 */
using System.IO;
using System.Runtime.Serialization;
using MonolithLib;
using MonolithWCF;
using Xunit;

namespace Monolith.Tests.MonolithWCF
{
    public class VoxelImageRemoteDataTests
    {
        static void AssertSameImage(VoxelImage a, VoxelImage b)
        {
            Assert.Equal(new[] { a.Rx, a.Ry, a.Rz }, new[] { b.Rx, b.Ry, b.Rz });
            Assert.Equal(new[] { a.X0, a.Y0, a.Z0, a.X1, a.Y1, a.Z1 }, new[] { b.X0, b.Y0, b.Z0, b.X1, b.Y1, b.Z1 });
            for (int i = 0; i < a.ChannelCount; i++)
                Assert.Equal(a.Channels[i].Data, b.GetChannel(a.Channels[i].ChannelType).Data);
        }

        [Fact]
        public void ImageGoesAcrossDirectlyAndThroughDataContract()
        {
            VoxelImage src = new VoxelImage(VoxelImageLayout.SHAPE_MATERIALRATIO);
            // Unequal resolutions and bounds on the three axes make any swap of axes or bounds
            // fail the comparison.
            src.SetDimensions(3, 4, 2, -1, -2, 0, 1, 2, 0.5);
            for (int n = 0; n < src.Channels[0].RTotal; n++)
            {
                // Every voxel gets a distinct value, and the two channels differ in sign, so a
                // mixed-up channel or voxel order shows.
                src.Channels[0].Data[n] = n * 0.1;
                src.Channels[1].Data[n] = -n;
            }

            VoxelImageRemoteData data = new VoxelImageRemoteData();
            data.FromImage("Layer", src);

            VoxelImage direct = new VoxelImage(VoxelImageLayout.SHAPE_MATERIALRATIO);
            data.ApplyTo(direct);
            AssertSameImage(src, direct);

            DataContractSerializer dcs = new DataContractSerializer(typeof(VoxelImageRemoteData));
            MemoryStream ms = new MemoryStream();
            dcs.WriteObject(ms, data);
            // Rewinds the stream, since ReadObject reads from the current position.
            ms.Position = 0;
            VoxelImageRemoteData back = (VoxelImageRemoteData)dcs.ReadObject(ms);
            Assert.Equal("Layer", back.TargetLayerName);

            // a target with the channels in another order still gets each by its name
            VoxelImage target = new VoxelImage(new VoxelImageLayout("swapped",
                new[] { VoxelImageLayout.MATERIALRATIOCHANNEL, VoxelImageLayout.SHAPECHANNEL }));
            back.ApplyTo(target);
            AssertSameImage(src, target);
        }
    }
}
