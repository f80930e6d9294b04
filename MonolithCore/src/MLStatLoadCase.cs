using CGeometrica;
using CSerializer;
using MonolithLib;
using RenderingGeneric;

namespace MonolithCore
{
    /// <summary>
    /// Named set of loads and supports together with a self-weight factor.
    /// </summary>
    public class MLStatLoadCase : VObject3dBase
    {
        protected MLStatica statica;

        [CFileSerializableAttr]
        protected MLStatLoadCollection loads;
        [CFileSerializableAttr]
        protected MLStatSupportCollection supports;
        [CFileSerializableAttr]
        protected double selfWeightMultiplier;
        [CFileSerializableAttr]
        protected string name = "load case";

        /// <summary>
        /// Initializes a new instance of the MLStatLoadCase class.
        /// </summary>
        /// <param name="_statica"></param>
        public MLStatLoadCase(MLStatica _statica)
        {
            statica = _statica;
            // Both collections are parented to the case, so they are built and attached here, in
            // the constructor.
            loads = new MLStatLoadCollection(statica);
            loads.TParent = this;
            supports = new MLStatSupportCollection(statica);
            supports.TParent = this;
        }

        /// <summary>
        /// Provides access to the parent statica object.
        /// </summary>
        /// <value>
        /// The statica.
        /// </value>
        public MLStatica Statica
        {
            get { return statica; }
        }

        /// <summary>
        /// Gets the loads.
        /// </summary>
        /// <value>
        /// The loads.
        /// </value>
        public MLStatLoadCollection Loads
        {
            get { return loads; }
        }
        /// <summary>
        /// Gets the supports.
        /// </summary>
        /// <value>
        /// The supports.
        /// </value>
        public MLStatSupportCollection Supports
        {
            get { return supports; }
        }

        public double SelfWeightMultiplier
        {
            get { return selfWeightMultiplier; }
            // Self-weight feeds the load set, so changing it marks the loads stale.
            set { if (selfWeightMultiplier == value)return;selfWeightMultiplier = value; NotifyPropertyChanged("SelfWeightMultiplier"); statica.NeedLoadUpdate = true; }
        }

        public string Name
        {
            get { return name; }
            set { if (name == value)return;name = value; NotifyPropertyChanged("Name"); }
        }


        /// <summary>
        /// Applies the loads belonging to this load case to the statica structure
        /// </summary>
        /// <param name="stat"></param>
        public virtual void ApplyLoads(MLStatica stat)
        {
            stat.StatSystem.DeadLoadFactor = selfWeightMultiplier; 

            loads.Apply(stat);
        }
        
        /// <summary>
        /// Applies the supports belonging to this load case to the statica structure
        /// </summary>
        /// <param name="stat"></param>
        public virtual void ApplySupports(MLStatica stat)
        {
            supports.Apply(stat);
        }

        public override void Render(RenderingContext rc)
        {
 	        // A hidden case draws neither its loads nor its supports.
 	        if (!IsVisible) return;
            loads.Render(rc);
            supports.Render(rc);
        }

        public override void RenderOverlay(MLOverlayManager v, RenderingContext rc)
        {
            if (!IsVisible) return;
            loads.RenderOverlay(v, rc);
            supports.RenderOverlay(v, rc);
        }
    }
}
