using System;

namespace CSerializer
{
    /// <summary>
    /// An object that writes itself into a chunk group and reads itself back. AutoSerialize calls
    /// Serialize before the tagged members are written; AutoDeSerialize calls DeSerialize after
    /// they have been restored.
    /// </summary>
    public interface ICFileSerializable
    {
        void Serialize(CRasterFileChunkGroup _parent);
        void DeSerialize(CRasterFileChunkGroup _parent);
    }
}
