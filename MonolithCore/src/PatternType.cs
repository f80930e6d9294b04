/*
 * Patterns turn a normalized position (nx, ny, nz) and a level d into a 0 or 1 through
 * GetPixelNorm, and each subclass supplies its own rule, icon, type name and GUID. The static
 * PatternType constructor fills the prototype collections through InstanceHelpers, then builds the
 * built-in Patterns list and marks each entry as fixed. Saving writes only the non-fixed patterns,
 * each in a group named after its runtime class. Loading looks that name up in PrototypesD, builds
 * a fresh instance with Create, deserializes into it and appends it to Patterns. Each subclass
 * builds its 40x40 BGRA icon once, in its static constructor, and shares it across instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

using CSerializer;
using CGeometrica;
using System.IO;
using System.Collections.ObjectModel;
using MonolithLib.CDE;
using MonolithLib;
using MonolithCore.Properties;
using WPFControlExtensions;

using Microsoft.Win32;

namespace MonolithCore
{
    /// <summary>
    /// Pattern image. Each of this pattern type will be linked to single vox material type single-to-single basis
    /// </summary>
    public class PatternType : PatternTypeBase
    {
        /// <summary>
        /// Set to true only for the built-in entries in the static constructor; SavePatternLibary
        /// skips those, so a library file holds only the patterns added later.
        /// </summary>
        public bool IsFixedPattern = false;
        public static ObservableCollection<PatternType> Prototypes = new ObservableCollection<PatternType>();
        /// <summary>
        /// LoadPatternLibary looks up each saved group name, which is the saved pattern's runtime
        /// class name, in this dictionary; a group with no matching key is skipped without error.
        /// </summary>
        public static Dictionary<string, PatternType> PrototypesD = new Dictionary<string, PatternType>();
        /// <summary>
        /// Live list of patterns: the built-ins come first and loaded patterns are appended, and
        /// the observable collection lets bound controls see the additions.
        /// </summary>
        public static ObservableCollection<PatternType> Patterns = new ObservableCollection<PatternType>();
        public PatternType() : base()
        {

        }

        public PatternType(string name)
            : base(name)
        {
        }

        static PatternType()
        {
            InstanceHelpers.GetInstances(Prototypes);
            InstanceHelpers.GetInstances(PrototypesD);

            Patterns.Add(new PatternRandomDithering("Random Dithering"));
            Patterns.Add(new PatternThreshold("Threshold"));
            Patterns.Add(new PatternFrequencyModulation("Frequency Modulation"));
            Patterns.Add(new PatternBitmapBased("Radial", Resources.disk,BITMAPVOXELIZATIONMETHOD.HEIGHTPIXELTHRESHOLD));
            Patterns.Add(new PatternBitmapBased("Horizontal Gradient", Resources.grad, BITMAPVOXELIZATIONMETHOD.HEIGHTPIXELTHRESHOLD));

            // Marks every entry present at this point as fixed; patterns added afterwards keep
            // false and are therefore included when saving.
            for (var i = 0; i < Patterns.Count; i++)
            {
                Patterns[i].IsFixedPattern = true;
            }

        }

        public static void SavePatternLibary()
        {

            var o = new SaveFileDialog();
            o.DefaultExt = ".lithlib";
            o.Filter = "Monolith Pattern Library Files(*.lithlib)|*.lithlib";

            bool? dialogOK = o.ShowDialog();

            // ShowDialog returns false or null on cancel, in which case nothing is written.
            if (dialogOK == true)
            {
                SavePatternLibary(o.FileName);
            }

        }

        public static void LoadPatternLibary()
        {
            var o = new OpenFileDialog();
            o.DefaultExt = ".lithlib";
            o.Filter = "Monolith Pattern Library Files(*.lithlib)|*.lithlib";

            bool? dialogOK = o.ShowDialog();

            if (dialogOK == true)
            {
                LoadPatternLibary(o.FileName);
            }
        }

        /// <summary>
        /// Writes a Header group, then one subgroup per non-fixed pattern, and also writes an XML
        /// copy beside the file, so saving "a.lithlib" also produces "a.lithlib.xml".
        /// </summary>
        public static void SavePatternLibary(string _filename)
        {

            var f = new CRasterFile();

            f.BeginGroup("Header");
            f.AddToken("Version", 1.0);
            f.AddToken("FileType", "lithlib");
            f.EndGroup();


            var rp = f.Root.AddGroup("Patterns");
            foreach (var p in Patterns)
            {
                if (!p.IsFixedPattern)
                    p.AutoSerialize(rp.AddGroup(p.GetType().Name));
            }

            f.Write(_filename);
            f.WriteXML(_filename + ".xml");

        }

        /// <summary>
        /// Appends the loaded patterns to Patterns without removing or checking existing ones, so
        /// loading the same file twice adds each pattern twice.
        /// </summary>
        public static void LoadPatternLibary(string _filename)
        {

            var f = new CRasterFile();
            f.Read(_filename);

            var h = ((CRasterFileChunk)f.Root).GetDataByPath<double>("Header.Version");

            var rp = f.Root.GetGroup("Patterns");
            foreach (var p in rp.Children.OfType<CRasterFileChunkGroup>())
            {
                PatternType pp = null;
                if (PrototypesD.TryGetValue(p.Name, out pp))
                {
                    // Create returns a new instance of the prototype's class, so the prototype
                    // object itself is never modified by deserialization.
                    pp = pp.Create();
                    pp.AutoDeSerialize(p);
                    Patterns.Add(pp);
                }
            }
        }

        /// <summary>
        /// Refreshes the icon after the base class restores the stored values, so the icon matches
        /// the loaded data, such as a voxel pattern's image.
        /// </summary>
        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);
            UpdateIcon();
        }

        /// <summary>
        /// Uses the runtime type, so every subclass that can be loaded needs a public parameterless
        /// constructor; Activator.CreateInstance throws if there is none.
        /// </summary>
        public PatternType Create()
        {
            var type = GetType();
            var np = Activator.CreateInstance(type) as PatternType;
            return np;
        }

        /// <summary>
        /// Does nothing here; PatternVoxelBased overrides it to redraw its icon from the voxel
        /// data.
        /// </summary>
        public virtual void UpdateIcon()
        {

        }

        public override string TypeName
        {
            get
            {
                return "generic";
            }
        }

        public virtual bool CanCreate
        {
            get
            {
                return false;
            }
        }

        public override Guid GUID
        {
            get
            {
                return new Guid("{5C12A0A9-39E0-442A-975A-8BE2E5EB508C}");
            }
        }

        /// <summary>
        /// Default panel showing only the pattern name; subclasses override this, and several
        /// return null or their own panel instead.
        /// </summary>
        public virtual UIElement BuildUI(MLRasterizer _target)
        {
            var msd = new CMultiStack();
            msd.AddLabel(Name);
            return msd;
        }
    }


    /// <summary>
    /// randomly dithered
    /// </summary>
    public class PatternRandomDithering : PatternType
    {

        /// <summary>
        /// Static, so the setter on any instance replaces the icon for every PatternRandomDithering
        /// instance.
        /// </summary>
        static private ImageSource mWPFIcon;

        static PatternRandomDithering()
        {
            int rx = 40;
            int ry = 40;

            var b = new byte[rx * ry * 4];


            int n = 0;
            var r = new Random();
            for (int y = 0; y < ry; y++)
            {
                for (int x = 0; x < rx; x++)
                {
                    // r.Next(40) is uniform over 0..39, so a pixel in column x is white with
                    // probability (39 - x) / 40. For example, x = 0 is white 39 times in 40 and x
                    // = 39 is never white, which gives a noisy left-to-right fade. The Random is
                    // unseeded, so the icon differs on each run.
                    if (x < r.Next(rx))
                    {
                        b[n++] = 255;
                        b[n++] = 255;
                        b[n++] = 255;
                        b[n++] = 255;
                    }
                    else
                    {
                        b[n++] = 0;
                        b[n++] = 0;
                        b[n++] = 0;
                        b[n++] = 255;
                    }
                }
            }


            mWPFIcon = WPFControlExtensions.WPFHelper.CreateBGRA32Image(rx, ry, b);

        }

        public override Guid GUID
        {
            get
            {
                return new Guid("{ADD4D951-8DC0-43DC-99EB-101138F6E579}");
            }
        }

        public PatternRandomDithering()
        {
            Description = "random dithering";
        }

        public PatternRandomDithering(string name)
            : base(name)
        {
            Description = "random dithering";
        }


        public override int GetPixelNorm(double nx, double ny, double nz, double d)
        {
            // NextDouble lies in [0, 1), so the method returns 1 with probability about d: d = 0.3
            // yields 1 roughly 30% of the time, and d of 1 or more always yields 1. The position
            // arguments play no part.
            if (ThreadSafeRandom.NextDouble() > d) return 0;
            return 1;
        }

        public override string TypeName
        {
            get
            {
                return "Random Dithering";
            }
        }

        public override ImageSource WPFIcon
        {
            get
            {
                return mWPFIcon;
            }
            set
            {
                mWPFIcon = value;
                base.WPFIcon = value;
            }
        }

        /// <summary>
        /// Null means this pattern has no settings panel, unlike the base, which would return a
        /// name label.
        /// </summary>
        public override UIElement BuildUI(MLRasterizer _target)
        {
            return null;
        }
    }



    /// <summary>
    /// randomly dithered
    /// </summary>
    public class PatternErrorDiffusionDithering : PatternType
    {

        static private ImageSource mWPFIcon;

        /// <summary>
        /// Builds the same random left-to-right fade icon as PatternRandomDithering.
        /// </summary>
        static PatternErrorDiffusionDithering()
        {
            int rx = 40;
            int ry = 40;

            var b = new byte[rx * ry * 4];


            int n = 0;
            var r = new Random();
            for (int y = 0; y < ry; y++)
            {
                for (int x = 0; x < rx; x++)
                {
                    if (x < r.Next(rx))
                    {
                        b[n++] = 255;
                        b[n++] = 255;
                        b[n++] = 255;
                        b[n++] = 255;
                    }
                    else
                    {
                        b[n++] = 0;
                        b[n++] = 0;
                        b[n++] = 0;
                        b[n++] = 255;
                    }
                }
            }


            mWPFIcon = WPFControlExtensions.WPFHelper.CreateBGRA32Image(rx, ry, b);

        }

        public override Guid GUID
        {
            get
            {
                return new Guid("{AC423BA0-83CC-4766-9ED3-3A4091A0D335}");
            }
        }

        public PatternErrorDiffusionDithering()
        {
            Description = "Error diffusion dithering";
        }

        public PatternErrorDiffusionDithering(string name)
            : base(name)
        {
            Description = "Error diffusion dithering";
        }


        /// <summary>
        /// Each call makes an independent random draw against d, carrying no state between calls;
        /// the rule is identical to PatternRandomDithering.GetPixelNorm.
        /// </summary>
        public override int GetPixelNorm(double nx, double ny, double nz, double d)
        {
            if (ThreadSafeRandom.NextDouble() > d) return 0;
            return 1;
        }

        public override string TypeName
        {
            get
            {
                return "Error Diffusion";
            }
        }

        public override ImageSource WPFIcon
        {
            get
            {
                return mWPFIcon;
            }
            set
            {
                mWPFIcon = value;
                base.WPFIcon = value;
            }
        }

        public override UIElement BuildUI(MLRasterizer _target)
        {
            return null;
        }
    }



    /// <summary>
    /// frequency modulation
    /// </summary>
    public class PatternFrequencyModulation : PatternType
    {

        private CMultiStack UI;
        static private ImageSource mWPFIcon;

        static PatternFrequencyModulation()
        {
            int rx = 40;
            int ry = 40;

            var b = new byte[rx * ry * 4];


            int n = 0;
            for (int y = 0; y < ry; y++)
            {
                for (int x = 0; x < rx; x++)
                {
                    // Pixel indices act as radians, and (1 + sin x sin y) * 127 ranges over 0..254
                    // before truncation. For example, at x = y = 1 the product is about 0.708,
                    // which gives about 216.9 and truncates to 216.
                    b[n++] = (byte)((1.0+Math.Sin(x) * Math.Sin(y))*127.0);
                    b[n++] = (byte)((1.0 + Math.Sin(x) * Math.Sin(y)) * 127.0);
                    b[n++] = (byte)((1.0 + Math.Sin(x) * Math.Sin(y)) * 127.0);
                    b[n++] = 255;
                }
            }


            mWPFIcon = WPFControlExtensions.WPFHelper.CreateBGRA32Image(rx, ry, b);

        }


        /// <summary>
        /// The default of 20π per axis matches the FreqX/FreqY/FreqZ properties that wrap these
        /// fields.
        /// </summary>
        protected double freqX=Math.PI*20.0;
        protected double freqY=Math.PI*20.0;
        protected double freqZ=Math.PI*20.0;

        public PatternFrequencyModulation()
        {
            Description = "frequency modulation pattern";
        }

        public PatternFrequencyModulation(string name)
            : base(name)
        {
            Description = "frequency modulation pattern";
        }

        public override Guid GUID
        {
            get
            {
                return new Guid("{B9137415-3CD4-40FF-A101-88D9DBE4440D}");
            }
        }



        public override int GetPixelNorm(double nx, double ny, double nz, double d)
        {
            // The level d scales every spatial frequency, and the product of the three sines is
            // compared with 0.5 in absolute value. For example, with d = 0.5, n = 0.05 on each
            // axis and freq = 20π, each argument is π/2, the product is 1 and the result is 1.
            // With d = 0, every sine is 0 and the result is 0.
            if (Math.Abs(Math.Sin(d * freqX * nx) * Math.Sin(d * freqY * ny) * Math.Sin(d * freqZ * nz)) > 0.5) return 1;
            return 0;
        }

        public override string TypeName
        {
            get
            {
                return "frequency modulation";
            }
        }
        #region parameters
        /// <summary>
        /// The setters raise property change notifications so bound controls update, and the
        /// attribute marks these values for the file serializer.
        /// </summary>
        [CFileSerializableAttr]
        public double FreqX
        {
            get
            {
                return freqX;
            }
            set
            {
                freqX = value;
                NotifyPropertyChanged("FreqX");
            }
        }

        [CFileSerializableAttr]
        public double FreqY
        {
            get
            {
                return freqY;
            }
            set
            {
                freqY = value;
                NotifyPropertyChanged("FreqY");

            }
        }
        [CFileSerializableAttr]
        public double FreqZ
        {
            get
            {
                return freqZ;
            }
            set
            {
                freqZ = value;
                NotifyPropertyChanged("FreqZ");

            }
        }
        #endregion
        #region ui
        public override UIElement BuildUI(MLRasterizer _target)
        {
            return UI;
        }

        public override ImageSource WPFIcon
        {
            get
            {
                return mWPFIcon;
            }
            set
            {
                mWPFIcon = value;
                base.WPFIcon = value;
            }
        }
        #endregion
    }




    /// <summary>
    /// Threshold pattern - applies the threshold rule, nothing else
    /// </summary>
    public class PatternThreshold : PatternType
    {

        private CMultiStack UI;
        static private ImageSource mWPFIcon;

        static PatternThreshold()
        {
            int rx = 40;
            int ry = 40;

            var b = new byte[rx * ry * 4];


            int n = 0;
            for (int y = 0; y < ry; y++)
            {
                for (int x = 0; x < rx; x++)
                {
                    // Pixels strictly above the diagonal (x > y) are black, and those on or below
                    // it are white.
                    if (x > y)
                    {
                        b[n++] = 0;
                        b[n++] = 0;
                        b[n++] = 0;
                        b[n++] = 255;
                    }
                    else
                    {
                        b[n++] = 255;
                        b[n++] = 255;
                        b[n++] = 255;
                        b[n++] = 255;
                    }

                }
            }


            mWPFIcon = WPFControlExtensions.WPFHelper.CreateBGRA32Image(rx, ry, b);

        }



        public PatternThreshold()
        {
            Description = "Threshold pattern";
        }

        public PatternThreshold(string name)
            : base(name)
        {
            Description = "Threshold pattern";
        }

        public override Guid GUID
        {
            get
            {
                return new Guid("{52F9CBED-97F0-4119-88CA-D6BAF1D5BE27}");
            }
        }



        public override int GetPixelNorm(double nx, double ny, double nz, double d)
        {
            // Ignores position entirely; d exactly 0.5 gives 0, and anything above gives 1.
            if (d > 0.5) return 1;
            return 0;
        }

        public override string TypeName
        {
            get
            {
                return "Threshold";
            }
        }

        public override UIElement BuildUI(MLRasterizer _target)
        {
            return UI;
        }

        public override ImageSource WPFIcon
        {
            get
            {
                return mWPFIcon;
            }
            set
            {
                mWPFIcon = value;
                base.WPFIcon = value;
            }
        }
    }
}
