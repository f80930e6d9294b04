/*
 * Holds the elastic modulus, Poisson ratio and density of one material and converts them into a
 * StatMaterial for the statics system.
 */
using CSerializer;
using SyneRia;
using CGeometrica;
using MonolithLib;

namespace MonolithCore
{
    public class MLStatMaterial : VObjectNotifySerializeBase
    {
        [CFileSerializableAttr]
        protected double e = 0.0;
        [CFileSerializableAttr]
        protected double nu = 0.0;
        [CFileSerializableAttr]
        protected double density = 0.0;

        public virtual double E
        {
            get { return e; }
            set { e = value; NotifyPropertyChanged("E"); }
        }

        /// <summary>
        /// The same modulus in units scaled by 1e9: setting 4 stores 4e9 in e, and both E and EGPA
        /// are notified.
        /// </summary>
        public double EGPA
        {
            get { return e * 1e-9; }
            set { e = value * 1e9; NotifyPropertyChanged("E");NotifyPropertyChanged("EGPA"); }
        }

        public virtual double Nu
        {
            get { return nu; }
            set { nu = value; NotifyPropertyChanged("Nu");}
        }

        public virtual double Density
        {
            get { return density; }
            set { density = value; NotifyPropertyChanged("Density");}
        }

        public StatMaterial GetStatMaterial()
        {
            // Each call returns a new StatMaterial filled from the current values, so later edits
            // here do not reach one already handed out.
            StatMaterial ret = new StatMaterial("o");
            
            ret.Density = density;
            ret.Poisson = nu;
            ret.Em = e;
            return ret;
        }
    }
}
