using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace MonolithLib
{
    /// <summary>
    /// One print job placed on the bed by MLSlicePacking. Its size comes from its pixel and layer
    /// counts at the packer's DPI (bed units are inches); X0 and Y0 are its place on the bed, set
    /// by MLSlicePacking.ReArrange. Apply draws its layer z into the packed layer.
    /// </summary>
    public abstract class MLSliceInfo : VObjectNotifySerializeBase
    {
        protected MLSlicePacking slicePacker;
        protected string name = "";
        protected int resolutionX;
        protected int resolutionY;
        protected int resolutionZ;
        protected double x0;
        protected double y0;
        protected bool isSelected;

        public MLSliceInfo(MLSlicePacking _packer)
        {
            slicePacker = _packer;
        }

        public MLSlicePacking SlicePacker { get { return slicePacker; } }

        public string Name { get { return name; } }

        public int ResolutionX { get { return resolutionX; } }
        public int ResolutionY { get { return resolutionY; } }
        public int ResolutionZ { get { return resolutionZ; } }

        public double Width { get { return resolutionX / slicePacker.DPIX; } }
        public double Height { get { return resolutionY / slicePacker.DPIY; } }
        public double Depth { get { return resolutionZ / slicePacker.DPIZ; } }

        public double X0
        {
            get { return x0; }
            set
            {
                x0 = value;
                NotifyPropertyChanged("X0");
            }
        }

        public double Y0
        {
            get { return y0; }
            set
            {
                y0 = value;
                NotifyPropertyChanged("Y0");
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Draws layer _z of this job into _h at the job's place; layers past ResolutionZ draw
        /// nothing.
        /// </summary>
        public abstract void Apply(ML1BPPDualMaterialHelper _h, int _z);

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// The picture is read through a stream, so the file is not held open and paths are
        /// resolved as by the other file calls.
        /// </summary>
        protected static Bitmap LoadBitmap(string _fileName)
        {
            return new Bitmap(new MemoryStream(File.ReadAllBytes(_fileName)));
        }

        /// <summary>
        /// The pixels of the picture as 32 bit BGRA, row after row.
        /// </summary>
        protected static byte[] ReadPixels(Bitmap _b)
        {
            byte[] px = new byte[_b.Width * _b.Height * 4];
            BitmapData bd = _b.LockBits(new Rectangle(0, 0, _b.Width, _b.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int j = 0; j < _b.Height; j++)
                Marshal.Copy(bd.Scan0 + j * bd.Stride, px, j * _b.Width * 4, _b.Width * 4);
            _b.UnlockBits(bd);
            return px;
        }

        /// <summary>
        /// Draws a picture the way VoxelImage reads pictures: red is the shape and green the
        /// material ratio. A pixel with red of at least half is printed, with material 1 where
        /// green is below half and material 2 elsewhere.
        /// </summary>
        protected void ApplyImage(ML1BPPDualMaterialHelper _h, Bitmap _b)
        {
            ApplyPixels(_h, _b, (px, n) => px[n + 2] < 128 ? 0 : px[n + 1] < 128 ? 1 : 2);
        }

        /// <summary>
        /// Draws one material's layer picture: every bright pixel places that material.
        /// </summary>
        protected void ApplyMaterial(ML1BPPDualMaterialHelper _h, Bitmap _b, int _material)
        {
            ApplyPixels(_h, _b, (px, n) => px[n] + px[n + 1] + px[n + 2] < 3 * 128 ? 0 : _material);
        }

        /// <summary>
        /// Draws the picture at the job's place; _materialAt gives for the BGRA pixel at index n
        /// the material it places, 1 or 2, or 0 for none.
        /// </summary>
        protected void ApplyPixels(ML1BPPDualMaterialHelper _h, Bitmap _b, Func<byte[], int, int> _materialAt)
        {
            byte[] px = ReadPixels(_b);
            int i0 = (int)(x0 * slicePacker.DPIX);
            int j0 = (int)(y0 * slicePacker.DPIY);
            for (int j = 0; j < _b.Height && j0 + j < _h.Height; j++)
            {
                for (int i = 0; i < _b.Width && i0 + i < _h.Width; i++)
                {
                    int material = _materialAt(px, (j * _b.Width + i) * 4);
                    if (material == 1) _h.SetPixel1(i0 + i, j0 + j);
                    else if (material == 2) _h.SetPixel2(i0 + i, j0 + j);
                }
            }
        }
    }

    /// <summary>
    /// A job rasterized earlier: the settings file written beside the a_ and b_ layer folders names
    /// the two materials' layer pictures as a pattern with xxxx for the layer number. Only layers
    /// whose files exist are taken.
    /// </summary>
    public class MLSliceFolderInfo : MLSliceInfo
    {
        protected List<string> fileNamesA = new List<string>();
        protected List<string> fileNamesB = new List<string>();

        public MLSliceFolderInfo(MLSlicePacking _packer, string _configfilename)
            : base(_packer)
        {
            name = Path.GetFileNameWithoutExtension(_configfilename);
            int slices = 0;
            string patternA = null;
            string patternB = null;
            foreach (string line in File.ReadAllLines(_configfilename))
            {
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim().TrimEnd(';').Trim();
                if (key == "Number of slices") int.TryParse(value, out slices);
                else if (key == "Material1") patternA = value;
                else if (key == "Material2") patternB = value;
            }
            if (patternA == null || patternB == null) return;

            for (int z = 0; z < slices; z++)
            {
                string fa = patternA.Replace("xxxx", z.ToString("0000"));
                string fb = patternB.Replace("xxxx", z.ToString("0000"));
                if (File.Exists(fa)) fileNamesA.Add(fa);
                if (File.Exists(fb)) fileNamesB.Add(fb);
            }
            if (fileNamesA.Count == 0) return;

            using (Bitmap b = LoadBitmap(fileNamesA[0]))
            {
                resolutionX = b.Width;
                resolutionY = b.Height;
            }
            resolutionZ = fileNamesA.Count;
        }

        public List<string> FileNamesA { get { return fileNamesA; } }
        public List<string> FileNamesB { get { return fileNamesB; } }

        public override void Apply(ML1BPPDualMaterialHelper _h, int _z)
        {
            if (_z < fileNamesA.Count)
            {
                using (Bitmap b = LoadBitmap(fileNamesA[_z]))
                    ApplyMaterial(_h, b, 1);
            }
            if (_z < fileNamesB.Count)
            {
                using (Bitmap b = LoadBitmap(fileNamesB[_z]))
                    ApplyMaterial(_h, b, 2);
            }
        }
    }

    /// <summary>
    /// A stack of layer pictures: every picture in the folder of the chosen one with the same
    /// extension, one layer each in name order. The first picture sets the size.
    /// </summary>
    public class MLSliceFromImageFolder : MLSliceInfo
    {
        protected List<string> fileNames = new List<string>();

        public MLSliceFromImageFolder(MLSlicePacking _packer, string _oneimage)
            : base(_packer)
        {
            string dirname = Path.GetDirectoryName(_oneimage);
            name = Path.GetFileName(dirname);
            string ext = Path.GetExtension(_oneimage).ToLowerInvariant();
            foreach (string f in Directory.GetFiles(dirname))
            {
                if (Path.GetExtension(f).ToLowerInvariant() == ext)
                    fileNames.Add(f);
            }
            fileNames.Sort();
            if (fileNames.Count == 0) return;

            using (Bitmap b = LoadBitmap(fileNames[0]))
            {
                resolutionX = b.Width;
                resolutionY = b.Height;
            }
            resolutionZ = fileNames.Count;
        }

        public override void Apply(ML1BPPDualMaterialHelper _h, int _z)
        {
            if (_z >= fileNames.Count) return;
            using (Bitmap b = LoadBitmap(fileNames[_z]))
                ApplyImage(_h, b);
        }
    }

    /// <summary>
    /// A single picture printed as one layer. A picture that cannot be read leaves the resolution
    /// at zero.
    /// </summary>
    public class MLSliceFromSingleImage : MLSliceInfo
    {
        protected string fileName;

        public MLSliceFromSingleImage(MLSlicePacking _packer, string _filename)
            : base(_packer)
        {
            fileName = _filename;
            name = Path.GetFileNameWithoutExtension(_filename);
            try
            {
                using (Bitmap b = LoadBitmap(_filename))
                {
                    resolutionX = b.Width;
                    resolutionY = b.Height;
                }
                resolutionZ = 1;
            }
            catch (ArgumentException)
            {
            }
            catch (IOException)
            {
            }
        }

        public override void Apply(ML1BPPDualMaterialHelper _h, int _z)
        {
            if (_z >= resolutionZ) return;
            using (Bitmap b = LoadBitmap(fileName))
                ApplyImage(_h, b);
        }
    }

    /// <summary>
    /// An image stack that starts empty; it takes no room on the bed and draws no layer until it
    /// holds pictures.
    /// </summary>
    public class MLSliceFromSparseStack : MLSliceInfo
    {
        public MLSliceFromSparseStack(MLSlicePacking _packer)
            : base(_packer)
        {
            name = "Image Stack";
        }

        public override void Apply(ML1BPPDualMaterialHelper _h, int _z)
        {
        }
    }
}
