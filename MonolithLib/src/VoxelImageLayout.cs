using System;
using CSerializer;

namespace MonolithLib
{
    /// <summary>
    /// The named list of channel types a VoxelImage carries, in channel order. The static layouts
    /// are shared instances, so code can compare layouts by reference.
    /// </summary>
    public class VoxelImageLayout : ICFileSerializable
    {
        public const string SHAPECHANNEL = "Shape";
        public const string MATERIALRATIOCHANNEL = "MaterialRatio";
        public const string MASKCHANNEL = "Mask";
        public const string REDCHANNEL = "Red";
        public const string GREENCHANNEL = "Green";
        public const string BLUECHANNEL = "Blue";
        public const string ALPHACHANNEL = "Alpha";

        public static readonly VoxelImageLayout SHAPE = new VoxelImageLayout("Shape",
            new string[] { SHAPECHANNEL });
        // Shape comes first and the material ratio second; readers such as the rasterizer take
        // channel 0 as shape and channel 1 as material ratio.
        public static readonly VoxelImageLayout SHAPE_MATERIALRATIO = new VoxelImageLayout("Shape and Material Ratio",
            new string[] { SHAPECHANNEL, MATERIALRATIOCHANNEL });
        public static readonly VoxelImageLayout SHAPE_MATERIALRATIO_MASK = new VoxelImageLayout("Shape, Material Ratio and Mask",
            new string[] { SHAPECHANNEL, MATERIALRATIOCHANNEL, MASKCHANNEL });
        public static readonly VoxelImageLayout MASK = new VoxelImageLayout("Mask",
            new string[] { MASKCHANNEL });
        public static readonly VoxelImageLayout RGBA = new VoxelImageLayout("RGBA",
            new string[] { REDCHANNEL, GREENCHANNEL, BLUECHANNEL, ALPHACHANNEL });

        [CFileSerializableAttr]
        protected string name = "";
        [CFileSerializableAttr]
        protected string[] channels = new string[0];

        /// <summary>
        /// Used when a layout is read back from a file.
        /// </summary>
        public VoxelImageLayout()
        {
        }

        public VoxelImageLayout(string _name, string[] _channels)
        {
            name = _name;
            channels = _channels;
        }

        public string Name
        {
            get { return name; }
        }

        public string[] Channels
        {
            get { return channels; }
        }

        public override string ToString()
        {
            return name;
        }

        #region ICFileSerializable
        public virtual void Serialize(CRasterFileChunkGroup _parent)
        {
        }

        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
        }
        #endregion
    }
}
