/*
 * Packs folders of image slices side by side and exports each material as its own stack of layer
 * bitmaps, plus a settings file. The test writes three 8 by 4 PNG layers that mark two materials
 * by colour at column z. It adds the same folder twice through two of its files, checks the packed
 * bounds and the pixels of every exported layer, and then reloads the exported job from its
 * settings file. Everything sits under one temporary folder that is deleted at the end.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MonolithLib;
using Xunit;

namespace Monolith.Tests.MonolithLib
{
    public class MLSlicePackingTests
    {
        static bool On(Bitmap b, int i, int j)
        {
            // A pixel counts as set when its red channel is above 128.
            return b.GetPixel(i, j).R > 128;
        }

        static Bitmap Load(string fname)
        {
            // Reading the bytes first leaves no open handle on the file, which the
            // Directory.Delete in the finally needs.
            return new Bitmap(new MemoryStream(File.ReadAllBytes(fname)));
        }

        [Fact]
        public void FolderOfImagesIsPackedAndExportedLayerByLayer()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string src = Path.Combine(dir, "stack");
            Directory.CreateDirectory(src);
            try
            {
                // layer z: pixel (z, 0) is material 1 (red only), pixel (z, 1) material 2 (red and green)
                for (int z = 0; z < 3; z++)
                {
                    using (Bitmap b = new Bitmap(8, 4, PixelFormat.Format24bppRgb))
                    {
                        using (Graphics g = Graphics.FromImage(b)) g.Clear(Color.Black);
                        b.SetPixel(z, 0, Color.FromArgb(255, 0, 0));
                        b.SetPixel(z, 1, Color.FromArgb(255, 255, 0));
                        b.Save(Path.Combine(src, "s" + z + ".png"), ImageFormat.Png);
                    }
                }

                MLSlicePacking packer = new MLSlicePacking(100, 100, 100);
                // Both files lie in the same folder, so each call brings in the whole three-layer
                // stack (8 by 4 by 3), whichever file is named.
                MLSliceFromImageFolder f0 = packer.AddSliceFolderFromFile(Path.Combine(src, "s1.png"));
                MLSliceFromImageFolder f1 = packer.AddSliceFolderFromFile(Path.Combine(src, "s0.png"));
                Assert.Equal(new[] { 8, 4, 3 }, new[] { f0.ResolutionX, f0.ResolutionY, f0.ResolutionZ });
                // side by side with 0.05 in gaps: 0.05 + 0.08 + 0.05 + 0.08 + 0.05
                Assert.Equal(0.31, packer.BounsdWidth, 9);
                Assert.Equal(0.09, packer.BounsdHeight, 9);
                // The second folder starts after one gap, one width and another gap: 0.05 + 0.08 +
                // 0.05 = 0.18. Max is used because the test does not fix which folder goes first.
                Assert.Equal(0.18, Math.Max(f0.X0, f1.X0), 9);

                // the export names its folders with backslashes; under Mono without MONO_IOMAP they
                // become file names in the parent folder, so the job goes one folder down
                string outdir = Path.Combine(dir, "out");
                Directory.CreateDirectory(outdir);
                packer.CollateAndExport(Path.Combine(outdir, "my job.bmp"));
                // Each material gets a folder named by its letter and the job name, with the space
                // replaced by an underscore. Its layers are named by the letter and a four-digit
                // layer number.
                string pa = outdir + "\\a_my_job\\a";
                string pb = outdir + "\\b_my_job\\b";
                for (int z = 0; z < 3; z++)
                {
                    using (Bitmap a = Load(pa + "_" + z.ToString("0000") + ".bmp"))
                    using (Bitmap b = Load(pb + "_" + z.ToString("0000") + ".bmp"))
                    {
                        // 31 by 9 pixels matches the packed bounds of 0.31 by 0.09 at one pixel
                        // per 0.01.
                        Assert.Equal(31, a.Width);
                        Assert.Equal(9, a.Height);
                        // 5 and 18 are the left edges of the two folders in pixels, at 0.05 and
                        // 0.18. Source rows 0 and 1 land on rows 5 and 6.
                        foreach (int x0 in new[] { 5, 18 })
                        {
                            // Red alone (material 1) appears only in stack a, and red with green
                            // (material 2) only in stack b.
                            Assert.True(On(a, x0 + z, 5));
                            Assert.False(On(b, x0 + z, 5));
                            Assert.True(On(b, x0 + z, 6));
                            Assert.False(On(a, x0 + z, 6));
                            // A column belonging to another layer must be empty, so each output
                            // layer carries only its own slice.
                            Assert.False(On(a, x0 + (z + 1) % 3, 5));
                        }
                    }
                }

                // the settings file written beside the layers brings the packed job back as one
                MLSlicePacking again = new MLSlicePacking(100, 100, 100);
                MLSliceFolderInfo fi = again.AddFolderFromFile(outdir + "\\my_job.txt");
                Assert.NotNull(fi);
                // The reloaded job is the packed image, 31 by 9 by 3, not the 8 by 4 source.
                Assert.Equal(new[] { 31, 9, 3 }, new[] { fi.ResolutionX, fi.ResolutionY, fi.ResolutionZ });
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
