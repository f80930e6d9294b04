using System.Collections.Specialized;
using CGeometrica;
using CSerializer;

namespace MonolithCore
{
    /// <summary>
    /// A collection of MLStatSupportGenerators
    /// </summary>
    public class MLStatSupportCollection : MLStatGeneratorCollection
    {
        

        /// <summary>
        /// Initializes a new instance of the MLStatSupportCollection class.
        /// </summary>
        /// <param name="_statica"></param>
        public MLStatSupportCollection(MLStatica _statica):base(_statica)
        {
            
        }

        /// <summary>
        /// Adding or removing supports makes the supports stale.
        /// </summary>
        protected override void generators_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (statica != null)
            {
                statica.NeedSupportUpdate = true;
            }
        }

        public override CFieldGenerator InstantiateGenerator()
        {
            return new MLStatSupportGenerator(statica);
        }
        
    }
}
