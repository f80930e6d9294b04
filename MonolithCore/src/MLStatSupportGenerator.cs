using System.Linq;
using CGeometrica;
using CSerializer;
using SyneRia;
using RenderingGeneric;

namespace MonolithCore
{
    /// <summary>
    /// Region that adds fixed degrees of freedom to the nodes it selects.
    /// </summary>
    public class MLStatSupportGenerator : MLStatGenerator
    {
        /// <summary>
        /// Each bit is one constrained degree of freedom; bits 1, 2 and 4 are X, Y and Z. The
        /// default 63 sets the low six bits.
        /// </summary>
        [CFileSerializableAttr]
        protected int supportMask = 63;

        /// <summary>
        /// Initializes a new instance of the MLStatSupportGenerator class.
        /// </summary>
        /// <param name="_statica"></param>
        public MLStatSupportGenerator(MLStatica _statica):base(_statica)
        {
            statica.NeedSupportUpdate = true;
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
                statica.NeedSupportUpdate = true;
            }
        }

        protected override bool AppliedToNodes { get { return true; } }
        protected override bool AppliedToCubes { get { return false; } }

        public int SupportMask
        {
            get { return supportMask; }
            set { if (supportMask == value) return; supportMask = value; NotifyPropertyChanged("SupportMask");  OnGeneratorChanged(); }
        }

        public bool SupportX
        {
            get { return ((supportMask & 1) != 0); }
            set { if (SupportX == value)return; if (value) supportMask |= 1; else supportMask &= (~1); NotifyPropertyChanged("SupportMask"); NotifyPropertyChanged("SupportX"); OnGeneratorChanged(); }
        }

        public bool SupportY
        {
            get { return ((supportMask & 2) != 0); }
            set { if (SupportY == value)return; if (value) supportMask |= 2; else supportMask &= (~2); NotifyPropertyChanged("SupportMask"); NotifyPropertyChanged("SupportY"); OnGeneratorChanged(); }
        }

        public bool SupportZ
        {
            get { return ((supportMask & 4) != 0); }
            set { if (SupportZ == value)return; if (value) supportMask |= 4; else supportMask &= (~4); NotifyPropertyChanged("SupportMask"); NotifyPropertyChanged("SupportZ"); OnGeneratorChanged(); }
        }

        
        /// <summary>
        /// Adds the support mask to the support type of the specified node.
        /// </summary>
        /// <param name="n">The node.</param>
        public override void ApplyToNode(StatNode3D n,double strength)
        {
            // Bits are OR'ed onto what the node already has, so overlapping supports add up and a
            // support is never removed here; strength is ignored.
            n.SupportType = (BOUNDARYCONDITIONS)(((int)n.SupportType) | supportMask);
        }
    }
}
