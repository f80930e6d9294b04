using System.Collections.Specialized;
using CGeometrica;
using CSerializer;

namespace MonolithCore
{
    /// <summary>
    /// A collection of MLStatLoadGenerators
    /// </summary>
    public class MLStatLoadCollection : MLStatGeneratorCollection
    {
        /// <summary>
        /// Initializes a new instance of the MLStatLoadCollection class.
        /// </summary>
        /// <param name="_statica"></param>
        public MLStatLoadCollection(MLStatica _statica):base(_statica)
        {
        }

        /// <summary>
        /// Adding or removing load regions makes the loads stale.
        /// </summary>
        protected override void generators_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (statica != null)
            {
                statica.NeedLoadUpdate = true;
            }
        }

        public override CFieldGenerator InstantiateGenerator()
        {
            return new MLStatLoadGenerator(statica);
        }
    
    }
}
