using System;
using System.Windows.Media;
using CSerializer;

namespace MonolithLib.CDE
{
    /// <summary>
    /// Base of the print patterns: a rule that decides, from a material density and a position in
    /// one pattern tile, whether a dot is set. The tile repeats through space with the raster size.
    /// </summary>
    public class PatternTypeBase : VObjectNotifySerializeBase
    {
        protected string name = "";
        protected string description = "";
        protected ImageSource wpfIcon = null;

        public PatternTypeBase()
        {
        }

        public PatternTypeBase(string _name)
        {
            name = _name;
        }

        [CFileSerializableAttr]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public virtual ImageSource WPFIcon
        {
            get { return wpfIcon; }
            set
            {
                wpfIcon = value;
                NotifyPropertyChanged("WPFIcon");
            }
        }

        public virtual string TypeName
        {
            get { return "pattern"; }
        }

        public virtual Guid GUID
        {
            get { return new Guid("{0D7A4E6B-5C21-4F93-8B1E-6A2F9C3D7E58}"); }
        }

        /// <summary>
        /// 1 sets a dot at the normalized tile position (nx, ny, nz), each in [0, 1), for density
        /// d; 0 leaves it empty. A pattern without a rule sets no dots.
        /// </summary>
        public virtual int GetPixelNorm(double nx, double ny, double nz, double d)
        {
            return 0;
        }

        /// <summary>
        /// The pattern at a world position: the tile is _sizeX by _sizeY by _sizeZ and repeats, so
        /// the position is reduced into one tile first (x = 2.5 with size 1 gives nx = 0.5,
        /// x = -0.25 gives 0.75).
        /// </summary>
        public int GetPixelAt(double x, double y, double z, double _sizeX, double _sizeY, double _sizeZ, double d)
        {
            double nx = x / _sizeX;
            double ny = y / _sizeY;
            double nz = z / _sizeZ;
            return GetPixelNorm(nx - Math.Floor(nx), ny - Math.Floor(ny), nz - Math.Floor(nz), d);
        }

        public override string ToString()
        {
            return name;
        }
    }
}
