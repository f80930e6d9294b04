using System.Collections.Generic;
using CGeometrica;
using CSerializer;
using SyneRia;
using RenderingGeneric;

namespace MonolithCore
{
    /// <summary>
    /// Base class for field regions that change the analysis model wherever the field strength
    /// reaches the selection threshold.
    /// </summary>
    public class MLStatGenerator : CFieldGenerator
    {
        protected MLStatica statica;
        [CFileSerializableAttr]
        protected double selectionThreshold = 0.8;

        /// <summary>
        /// Initializes a new instance of the MLStatGenerator class.
        /// </summary>
        /// <param name="_statica"></param>
        public MLStatGenerator(MLStatica _statica)
        {
            statica = _statica;
            // Set in the constructor, so every derived generator starts with this falloff.
            FalloffDistance = 0.01;
        }

        /// <summary>
        /// Gets the statica.
        /// </summary>
        /// <value>
        /// The statica.
        /// </value>
        public MLStatica Statica
        {
            get { return statica; }
        }

        public double SelectionThreshold
        {
            get { return selectionThreshold; }
            set { selectionThreshold = value; NotifyPropertyChanged("SelectionThreshold"); OnGeneratorChanged(); }
        }

        /// <summary>
        /// The actual strength applied to a point usually takes in account some other settings (not just ValueAt()), such as isFlatFalloff, selectionThreshold etc.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public virtual double ApplicationStrengthAt(CVector p)
        {
            return ValueAt(p);
        }

        protected virtual bool AppliedToNodes { get { return false; } }
        /// <summary>
        /// Subclasses switch these on to choose whether Apply visits cubes, nodes or both; with
        /// both off, Apply does nothing.
        /// </summary>
        protected virtual bool AppliedToCubes { get { return false; } }

        /// <summary>
        /// Applies the generator to the specified stat.
        /// </summary>
        /// <param name="stat">The stat.</param>
        public virtual void Apply(MLStatica stat)
        {
            double strength;
            if (AppliedToCubes)
            {
                foreach (KeyValuePair<int, StatCube> c in stat.StatSystem.Cubes)
                {
                    // Model positions are scaled by 39.37007874015748, which turns metres into
                    // inches, before the field is sampled, so the field works in inches.
                    strength = this.ApplicationStrengthAt(c.Value.CentrePoint * 39.37007874015748);
                    // A point is included when its strength is equal to or above the threshold.
                    if (strength >= this.selectionThreshold) this.ApplyToCube(c.Value, strength);
                }
            }
            if (AppliedToNodes)
            {
                foreach (KeyValuePair<int, StatNode3D> n in stat.StatSystem.Nodes)
                {
                    strength = this.ApplicationStrengthAt(n.Value.CentrePoint * 39.37007874015748);
                    if (strength >= this.selectionThreshold) this.ApplyToNode(n.Value, strength);
                }
            }
        }

        
        /// <summary>
        /// This method gets executed when Apply() is called,
        /// and applies its parameters to a cube.
        /// </summary>
        /// <param name="c">The cube.</param>
        public virtual void ApplyToCube(StatCube c, double strength)
        {
        }

        /// <summary>
        /// This method gets executed when Apply() is called,
        /// and applies its parameters to a node.
        /// </summary>
        /// <param name="n">The node.</param>
        public virtual void ApplyToNode(StatNode3D n,double strength)
        {
        }

    }
}
