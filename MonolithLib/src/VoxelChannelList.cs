using System;
using System.Collections.Generic;

namespace MonolithLib
{
    /// <summary>
    /// The channels of a VoxelImage, found by their channel type.
    /// </summary>
    public class VoxelChannelList : List<VoxelChannel>
    {
        /// <summary>
        /// The first channel of the given type, or null.
        /// </summary>
        public VoxelChannel FindByType(string _channelType)
        {
            foreach (VoxelChannel c in this)
            {
                if (c.ChannelType == _channelType)
                    return c;
            }
            return null;
        }

        /// <summary>
        /// One slot per channel of the layout, holding the channel of that type, or null where this
        /// list has none. Each channel is placed at most once; the channels left unplaced are added
        /// to _extra in list order.
        /// </summary>
        public List<VoxelChannel> GetMatches(VoxelImageLayout _layout, List<VoxelChannel> _extra)
        {
            List<VoxelChannel> matches = new List<VoxelChannel>();
            List<VoxelChannel> unused = new List<VoxelChannel>(this);
            for (int i = 0; i < _layout.Channels.Length; i++)
            {
                VoxelChannel found = null;
                foreach (VoxelChannel c in unused)
                {
                    if (c.ChannelType == _layout.Channels[i])
                    {
                        found = c;
                        break;
                    }
                }
                if (found != null)
                    unused.Remove(found);
                matches.Add(found);
            }
            if (_extra != null)
                _extra.AddRange(unused);
            return matches;
        }
    }
}
