using System.Linq;
using CGeometrica;
using CSerializer;
using SyneRia;
using RenderingGeneric;

namespace MonolithCore
{
    /// <summary>
    /// Region that pins the density of the cubes it selects to a set value.
    /// </summary>
    public class MLStatFixedDensityGenerator : MLStatGenerator
    {
        [CFileSerializableAttr]
        protected double density;

        /// <summary>
        /// Initializes a new instance of the MLStatFixedDensityGenerator class.
        /// </summary>
        /// <param name="_statica"></param>
        public MLStatFixedDensityGenerator(MLStatica _statica):base(_statica)
        {
            statica.NeedDensityUpdate = true;
        }

        /// <summary>
        /// This function gets called when some parameter of the generator gets changed,
        /// so that anything derived from this class can get an update notification.
        /// </summary>
        public override void OnGeneratorChanged()
        {
            base.OnGeneratorChanged();
            if (statica != null)
            {
                statica.NeedDensityUpdate = true;
            }
        }

        protected override bool AppliedToNodes { get { return false; } }
        protected override bool AppliedToCubes { get { return true; } }
        

        public double Density
        {
            get { return density; }
            set { if (density == value)return; density = value; NotifyPropertyChanged("Density"); OnGeneratorChanged(); }
        }


        /// <summary>
        /// Fixes the density of the specified cube.
        /// </summary>
        /// <param name="c">The cube.</param>
        public override void ApplyToCube(StatCube c,double strength)
        {
            // Strength is ignored and every selected cube gets the same value; where regions
            // overlap, the generator applied last decides.
            c.Density = density;
            c.IsDensityFixed = true;
        }
    }
}
