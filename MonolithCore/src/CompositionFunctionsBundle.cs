using System;
using System.Collections.Generic;
using CSerializer;

namespace MonolithLib
{
    /// <summary>
    /// The composition function of each channel of a layer, keyed by channel name. A file stores
    /// each channel with the class name of its function.
    /// </summary>
    public class CompositionFunctionsBundle : VObjectNotifySerializeBase
    {
        Dictionary<string, VoxelCompositionFunction> functions = new Dictionary<string, VoxelCompositionFunction>();

        /// <summary>
        /// Null for a channel the bundle has no function for.
        /// </summary>
        public VoxelCompositionFunction GetFunction(string _channel)
        {
            VoxelCompositionFunction f;
            if (_channel == null || !functions.TryGetValue(_channel, out f))
                return null;
            return f;
        }

        /// <summary>
        /// Channels of the layout that already have a function keep it, new channels get
        /// _default, and channels the layout no longer has are dropped. A null layout (a layer
        /// attached under one that has none yet, as on loading) leaves the bundle as it is.
        /// </summary>
        public void ApplyImageLayout(VoxelImageLayout _layout, VoxelCompositionFunction _default)
        {
            if (_layout == null)
                return;
            Dictionary<string, VoxelCompositionFunction> nf = new Dictionary<string, VoxelCompositionFunction>();
            foreach (string c in _layout.Channels)
            {
                VoxelCompositionFunction f;
                if (!functions.TryGetValue(c, out f))
                    f = _default;
                nf[c] = f;
            }

            bool changed = nf.Count != functions.Count;
            foreach (KeyValuePair<string, VoxelCompositionFunction> p in nf)
            {
                VoxelCompositionFunction f;
                if (!functions.TryGetValue(p.Key, out f) || f != p.Value)
                    changed = true;
            }
            functions = nf;
            if (changed)
                NotifyPropertyChanged("Functions");
        }

        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);
            foreach (KeyValuePair<string, VoxelCompositionFunction> p in functions)
            {
                if (p.Value != null)
                    _parent.AddToken(p.Key, p.Value.GetType().FullName);
            }
        }

        /// <summary>
        /// A stored class name that no loaded assembly defines leaves that channel as it is.
        /// </summary>
        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);
            bool changed = false;
            foreach (CRasterFileChunk c in _parent.Children)
            {
                string typeName = c.GetData() as string;
                if (typeName == null)
                    continue;
                Type t = typeof(VoxelCompositionFunction).Assembly.GetType(typeName);
                if (t == null)
                    t = typeof(CompositionFunctionsBundle).Assembly.GetType(typeName);
                if (t == null || !typeof(VoxelCompositionFunction).IsAssignableFrom(t))
                    continue;
                functions[c.Name] = (VoxelCompositionFunction)Activator.CreateInstance(t);
                changed = true;
            }
            if (changed)
                NotifyPropertyChanged("Functions");
        }
    }
}
