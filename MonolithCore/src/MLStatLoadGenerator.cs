/*
 * Spreads a load vector over the nodes of the statica system that a field selects. Apply weighs
 * each node by its field strength and keeps those at or above the selection threshold. It then
 * scales their strengths so they add up to one, which makes the whole vector the total load rather
 * than a load per node. Each property change raises notifications for the related component names
 * and calls OnGeneratorChanged, which marks the statica for a load update.
 */
using System.Collections.Generic;
using System.Linq;
using CGeometrica;
using CSerializer;
using SyneRia;
using RenderingGeneric;

namespace MonolithCore
{
    public class MLStatLoadGenerator : MLStatGenerator
    {
        /// <summary>
        /// The default load points down the negative Z axis with magnitude 1.
        /// </summary>
        [CFileSerializableAttr]
        protected CVector load = new CVector(0.0,0.0,-1.0);

        /// <summary>
        /// Initializes a new instance of the MLStatLoadGenerator class.
        /// </summary>
        /// <param name="_statica"></param>
        public MLStatLoadGenerator(MLStatica _statica):base(_statica)
        {
            statica.NeedLoadUpdate = true;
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
                statica.NeedLoadUpdate = true;
            }
        }

        protected override bool AppliedToNodes { get { return true; } }
        
        protected override bool AppliedToCubes { get { return false; } }
        

        public CVector Load
        {
            get { return load; }
            // Replacing the whole vector notifies every component name and every scaled name,
            // since any of them may change.
            set { load = value; NotifyPropertyChanged("Load"); NotifyPropertyChanged("LoadX"); NotifyPropertyChanged("LoadY"); NotifyPropertyChanged("LoadZ"); NotifyPropertyChanged("LoadXKN");NotifyPropertyChanged("LoadYKN");NotifyPropertyChanged("LoadZKN"); OnGeneratorChanged(); }
        }

        public double LoadX
        {
            get { return load.x; }
            set { if (load.x == value)return; load.x = value; NotifyPropertyChanged("Load"); NotifyPropertyChanged("LoadX");NotifyPropertyChanged("LoadXKN"); OnGeneratorChanged(); }
        }
        public double LoadY
        {
            get { return load.y; }
            set { if (load.y == value)return; load.y = value; NotifyPropertyChanged("Load"); NotifyPropertyChanged("LoadY");NotifyPropertyChanged("LoadYKN"); OnGeneratorChanged(); }
        }
        public double LoadZ
        {
            get { return load.z; }
            set { if (load.z == value)return; load.z = value; NotifyPropertyChanged("Load"); NotifyPropertyChanged("LoadZ");NotifyPropertyChanged("LoadZKN"); OnGeneratorChanged(); }
        }

        /// <summary>
        /// Scaled view of X: the getter multiplies by 0.001 and the setter by 1000, so setting 2
        /// stores 2000 in load.x.
        /// </summary>
        public double LoadXKN
        {
            get { return load.x * 0.001; }
            set { load.x = value * 1000.0; NotifyPropertyChanged("Load"); NotifyPropertyChanged("LoadXKN"); NotifyPropertyChanged("LoadX"); OnGeneratorChanged(); }
        }
        public double LoadYKN
        {
            get { return load.y * 0.001; }
            set { load.y = value * 1000.0; NotifyPropertyChanged("Load"); NotifyPropertyChanged("LoadYKN"); NotifyPropertyChanged("LoadY"); OnGeneratorChanged(); }
        }
        public double LoadZKN
        {
            get { return load.z * 0.001; }
            set { load.z = value * 1000.0; NotifyPropertyChanged("Load"); NotifyPropertyChanged("LoadZKN"); NotifyPropertyChanged("LoadZ"); OnGeneratorChanged(); }
        }

        /// <summary>
        /// Adds the load, scaled by the strength, to the specified node.
        /// </summary>
        /// <param name="n">The node.</param>
        /// <param name="strength">The strength.</param>
        public override void ApplyToNode(StatNode3D n,double strength)
        {
            // Adds to the node's existing load, so loads from several generators accumulate.
            n.AddLoad(load.x * strength, load.y * strength, load.z * strength);
        }

        /// <summary>
        /// Applies the specified stat.
        /// </summary>
        /// <param name="stat">The stat.</param>
        public override void Apply(MLStatica stat)
        {
            // First pass: sum the strengths of the nodes that reach the threshold.
            double sum = 0.0;
            double strength;
            foreach (KeyValuePair<int, StatNode3D> n in stat.StatSystem.Nodes)
            {
                strength = this.ApplicationStrengthAt(n.Value.CentrePoint * 39.37007874015748);
                if (strength >= this.selectionThreshold) sum += strength;
            }
            // Inverting once lets the second pass multiply. For example, strengths 1, 1 and 0.5
            // give a sum of 2.5 and shares of 0.4, 0.4 and 0.2, so a Z load of -1000 becomes -400,
            // -400 and -200. If no node reaches the threshold, sum stays zero and no load is
            // added.
            if (sum != 0.0) sum = 1.0/sum;
            foreach (KeyValuePair<int, StatNode3D> n in stat.StatSystem.Nodes)
            {
                // Strength is computed again rather than stored, so it must match the first pass
                // for the shares to add up to one.
                strength = this.ApplicationStrengthAt(n.Value.CentrePoint * 39.37007874015748);
                if (strength >= this.selectionThreshold) this.ApplyToNode(n.Value,strength*sum);
            }
        }           
    }
}
