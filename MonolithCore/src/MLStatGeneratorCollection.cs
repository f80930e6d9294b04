using System.Linq;
using System.Collections.Specialized;
using CGeometrica;
using CSerializer;
using RenderingGeneric;

namespace MonolithCore
{
    /// <summary>
    /// A collection of MLStatGenerators
    /// </summary>
    public class MLStatGeneratorCollection : CFieldCollection
    {
        protected MLStatica statica;

        /// <summary>
        /// Initializes a new instance of the MLStatGeneratorCollection class.
        /// </summary>
        /// <param name="_statica"></param>
        public MLStatGeneratorCollection(MLStatica _statica)
        {
            statica = _statica;
            generators.CollectionChanged += new NotifyCollectionChangedEventHandler(generators_CollectionChanged);
        }

        /// <summary>
        /// Does nothing here; derived collections override it to mark their part of the model
        /// stale.
        /// </summary>
        protected virtual void generators_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            
        }

        public MLStatica Statica
        {
            get { return statica; }
        }

        /// <summary>
        /// Apply the generators to the statica system.
        /// </summary>
        /// <param name="stat"></param>
        public virtual void Apply(MLStatica stat)
        {
            // Generators run in collection order, and items that are not MLStatGenerator are
            // skipped.
            foreach (MLStatGenerator v in generators.OfType<MLStatGenerator>())
	        {
                v.Apply(stat);
	        }
        }


    
    }
}
