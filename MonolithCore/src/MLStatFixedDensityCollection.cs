using System.Collections.Specialized;
using CGeometrica;
using CSerializer;

namespace MonolithCore
{
    /// <summary>
    /// A collection of MLStatFixedDensityGenerators
    /// </summary>
    public class MLStatFixedDensityCollection : MLStatGeneratorCollection
    {
        

        /// <summary>
        /// Initializes a new instance of the MLStatFixedDensityCollection class.
        /// </summary>
        /// <param name="_statica"></param>
        public MLStatFixedDensityCollection(MLStatica _statica):base(_statica)
        {
            
        }

        /// <summary>
        /// Adding or removing fixed-density regions makes the densities stale.
        /// </summary>
        protected override void generators_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (statica != null)
            {
                statica.NeedDensityUpdate = true;
            }
        }

        public override CFieldGenerator InstantiateGenerator()
        {
            return new MLStatFixedDensityGenerator(statica);
        }
    
    }
}
