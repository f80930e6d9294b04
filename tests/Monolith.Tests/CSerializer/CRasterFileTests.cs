/*
 * Round-trip tests for CRasterFile. Each test builds a tree of named tokens and groups, writes it
 * to a temp file (plain or compressed), reads it into a fresh instance, and checks names, child
 * order and typed values through name and dotted-path lookups. The finally block deletes the temp
 * file even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CSerializer;
using Xunit;

namespace Monolith.Tests.CSerializer
{
    public class CRasterFileTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GroupsAndTokensComeBackFromFile(bool compressed)
        {
            // A Guid-based name keeps parallel test runs from sharing a file.
            string fname = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".crf");
            CRasterFile f = new CRasterFile();
            f.AddToken("Version", 3);
            // Tokens added after BeginGroup go into the open group until EndGroup. Channel must be
            // closed before Visible is added, or Visible would sit in Image.Channel instead of
            // Image.
            f.BeginGroup("Image");
            f.AddToken("Name", "voxels");
            // The assertion below expects the null entry to read back as an empty string.
            f.AddToken("Tags", new[] { "shape", null });
            f.AddToken("Size", new double[,] { { 1.5, 2.5 }, { 3.5, 4.5 }, { 5.5, 6.5 } });
            f.BeginGroup("Channel");
            f.AddToken("Data", new byte[] { 1, 2, 250 });
            f.EndGroup();
            f.AddToken("Visible", true);
            f.EndGroup();
            // This is added on Root directly, after both EndGroup calls have returned to root
            // level, so it lands between Image and Last.
            f.Root.AddGroup("Empty");
            f.AddToken("Last", 7L);
            try
            {
                if (compressed) f.WriteCompressed(fname); else f.Write(fname);
                CRasterFile g = new CRasterFile();
                if (compressed) g.ReadCompressed(fname); else g.Read(fname);

                CRasterFileChunkGroup r = g.Root;
                // Only root-level entries appear here, in insertion order; the nested tokens are
                // reached through their paths.
                Assert.Equal(new[] { "Version", "Image", "Empty", "Last" }, r.Children.ConvertAll(c => c.Name));
                Assert.Equal(3, r.GetDataByName<int>("Version"));
                // A path names groups separated by dots and ends in the token name.
                Assert.Equal("voxels", r.GetDataByPath<string>("Image.Name"));
                Assert.Equal(new[] { "shape", "" }, r.GetDataByPath<string[]>("Image.Tags"));
                Assert.Equal(new double[,] { { 1.5, 2.5 }, { 3.5, 4.5 }, { 5.5, 6.5 } }, r.GetDataByPath<double[,]>("Image.Size"));
                Assert.Equal(new byte[] { 1, 2, 250 }, r.GetDataByPath<byte[]>("Image.Channel.Data"));
                Assert.True(r.GetDataByPath<bool>("Image.Visible"));
                Assert.Empty(r.GetGroup("Empty").Children);
                Assert.Equal(7L, r.GetDataByName<long>("Last"));
            }
            finally
            {
                File.Delete(fname);
            }
        }

        [Fact]
        public void FourDimensionalArray_ComesBackFromFile_AndSoDoesTheTokenAfterIt()
        {
            string fname = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".crf");
            // The shape is [2, 1, 2, 3], 12 values in all, including a dimension of length 1.
            int[,,,] a = { { { { 1, 2, 3 }, { 4, 5, 6 } } }, { { { 7, 8, 9 }, { 10, 11, 12 } } } };
            CRasterFile f = new CRasterFile();
            f.AddToken("Grid", a);
            // Last is read after the array, so it comes back only if reading the array consumes
            // exactly the bytes written for it.
            f.AddToken("Last", 7L);
            try
            {
                f.Write(fname);
                CRasterFile g = new CRasterFile();
                g.Read(fname);

                Assert.Equal(a, g.Root.GetDataByName<int[,,,]>("Grid"));
                Assert.Equal(7L, g.Root.GetDataByName<long>("Last"));
            }
            finally
            {
                File.Delete(fname);
            }
        }
    }
}
