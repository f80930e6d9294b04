/*
 * Copies channels of a voxel image into other channels, following an editable map from each
 * destination channel name to a source channel name. Setting SrcLayout refills the list of source
 * channel names and repairs pairs whose source has gone. Setting DstLayout then rebuilds the map
 * with one pair per destination channel and keeps pairs that already exist. Apply sets both
 * layouts from the images it receives, source first, because the destination setter reads the
 * source list. Every pair in the map is subscribed to ccp_PropertyChanged, and Serialize and
 * DeSerialize write and read the two collections by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;

using CGeometrica;
using CSerializer;
using MonolithLib;

using WPFControlExtensions;
using System.Windows.Media.Imaging;

namespace MonolithCore
{
    public class MLFilterChannelSwap : VoxelFilter
    {
        /// <summary>
        /// Both layouts are marked for attribute-driven serialization, while the two collections
        /// below are written explicitly in Serialize.
        /// </summary>
        [CFileSerializableAttr]
        protected VoxelImageLayout srcLayout = null;
        [CFileSerializableAttr]
        protected VoxelImageLayout dstLayout = null;

        /// <summary>
        /// Names of the source layout's channels in layout order; SrcLayout keeps it in step, and
        /// DstLayout reads it when choosing a source for a new pair.
        /// </summary>
        ObservableCollection<string> srcChannels = new ObservableCollection<string>();
        /// <summary>
        /// Holds one pair per destination channel; the instance is never replaced, only cleared and
        /// refilled, so anything bound to ChannelMap keeps watching the same object.
        /// </summary>
        ObservableCollection<ChannelMapPair> channelMap = new ObservableCollection<ChannelMapPair>();

        public MLFilterChannelSwap()
        {
            // Setting the source first fills srcChannels, so the destination setter finds every
            // channel by name and builds an identity map with each channel taken from itself.
            SrcLayout = VoxelImageLayout.SHAPE_MATERIALRATIO;
            DstLayout = VoxelImageLayout.SHAPE_MATERIALRATIO;
        }

        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);

            // Source names are stored as tokens keyed by their index, so DeSerialize can read them
            // back in order.
            CRasterFileChunkGroup srcc = _parent.AddGroup("SrcChannels");
            for (int i = 0; i < srcChannels.Count; i++)
            {
                srcc.AddToken(i.ToString(), srcChannels[i]);
            }
            // Each pair becomes one token whose name is the destination channel and whose data is
            // the source channel.
            CRasterFileChunkGroup maps = _parent.AddGroup("ChannelMap");
            foreach (ChannelMapPair cmp in channelMap)
            {
                maps.AddToken(cmp.Dst, cmp.Src);
            }
        }

        public override VoxelCompositionFunction DefaultCompositionFunction { get { return new VoxelCompositionFunctionCopy(); } }

        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);
            // Both collections are rebuilt directly from the stored groups rather than through the
            // layout setters, so no repair of missing sources happens on load.
            srcChannels.Clear();
            CRasterFileChunkGroup srcc = _parent.GetGroup("SrcChannels");
            {
                for (int i = 0; i < srcc.Children.Count; i++)
                {
                    srcChannels.Add(srcc.Children[i].GetData<string>());
                }
            }

            // ClearMap unsubscribes the old pairs before dropping them, so they stop triggering
            // FilterUpdate.
            ClearMap();

            CRasterFileChunkGroup maps = _parent.GetGroup("ChannelMap");
            // Token name is read as the destination and token data as the source, mirroring what
            // Serialize wrote.
            for (int i = 0; i < maps.Children.Count; i++)
            {
                // Pairs loaded here are subscribed to ccp_PropertyChanged, like the ones
                // built in DstLayout, so editing them triggers FilterUpdate.
                ChannelMapPair cmp = new ChannelMapPair(maps.Children[i].GetData<string>(), maps.Children[i].Name, this);
                cmp.PropertyChanged += ccp_PropertyChanged;
                channelMap.Add(cmp);
            }
        }

        public override Guid GUID { get { return new Guid("{C736E1D6-06A8-4A80-B05F-F2BE2F77A9F7}"); } }
        public override bool AppearsInUI { get { return true; } }
        public override string TypeName { get { return "Channel Remap"; } }
        public override string Description { get { return "Remap channels"; } }
        public override string CategoryName { get { return TOOLCATEGORIES.CHANNELTRANSFORM; } }
        public override bool HasUI { get { return true; } }

        public VoxelImageLayout SrcLayout { get { return srcLayout; }
            set { 
                // Null or the same layout again changes nothing, so repeated calls from Apply with
                // an unchanged image leave the list and map as they are.
                if (srcLayout == value || value == null)
                {
                    return;
                }
                srcLayout = value;

                srcChannels.Clear();
                for (int i = 0; i < srcLayout.Channels.Length; i++)
                {
                    srcChannels.Add(srcLayout.Channels[i]);
                }
                
                // forzar que el src del mapping sea válido
                for (int i = 0; i < channelMap.Count; i++)
                {
                    ChannelMapPair cm = channelMap[i];
                    if (!srcChannels.Contains(cm.Src))
                    {
                        // A pair whose source has vanished first takes the channel with its own
                        // destination name, then the source at the pair's position clamped to the
                        // last one; e.g. pair 3 with two source channels takes srcChannels[1]. The
                        // clamp needs at least one source channel.
                        if (srcChannels.Contains(cm.Dst))
                        {
                            cm.Src = cm.Dst;
                        }
                        else
                        {
                            cm.Src = srcChannels[Math.Min(i, srcChannels.Count - 1)];
                        }
                    }
                }

                NotifyPropertyChanged("SrcLayout");
            } 
        }
        public VoxelImageLayout DstLayout 
        { 
            get { return dstLayout; }
            set { 
                if (dstLayout == value || value == null)
                {
                    return;
                }
                dstLayout = value;
                
                // generar mapa y aún más importante no sobreescribir
                List<ChannelMapPair> mapcopy = new List<ChannelMapPair>();
                for (int i = 0; i < dstLayout.Channels.Length; i++)
                {
                    // Existing pairs are looked up by destination name so the user's choices
                    // survive a layout change; only missing pairs are created.
                    ChannelMapPair cm = GetChannelPair(dstLayout.Channels[i]);
                    if (cm == null)
                    {
                        // A new pair takes the same-named source when there is one, otherwise the
                        // source at its position clamped to the last; e.g. sources A,B and
                        // destinations A,C,D give A<-A, C<-B and D<-B, since min(2,1)=1.
                        if (srcChannels.Contains(dstLayout.Channels[i]))
                        {
                            cm = new ChannelMapPair(dstLayout.Channels[i], dstLayout.Channels[i], this);
                        }
                        else
                        {
                            cm = new ChannelMapPair(srcChannels[Math.Min(i, srcChannels.Count - 1)], dstLayout.Channels[i], this);
                        }
                        cm.PropertyChanged += ccp_PropertyChanged;
                    }
                    else
                    {
                        // Kept pairs get the same source repair as in SrcLayout.
                        if (!srcChannels.Contains(cm.Src))
                        {
                            if (srcChannels.Contains(cm.Dst))
                            {
                                cm.Src = cm.Dst;
                            }
                            else
                            {
                                cm.Src = srcChannels[Math.Min(i, srcChannels.Count - 1)];
                            }
                        }
                    }
                    mapcopy.Add(cm);
                }
                // Pairs left out of the new map are unsubscribed so edits to them no longer
                // refresh this filter.
                for (int i = 0; i < channelMap.Count; i++)
                {
                    if (!mapcopy.Contains(channelMap[i]))
                    {
                        channelMap[i].PropertyChanged -= ccp_PropertyChanged;
                    }
                }
                // Rebuilding from mapcopy also reorders the map to follow the destination layout's
                // channel order.
                channelMap.Clear();
                for (int i = 0; i < mapcopy.Count; i++)
                {
                    channelMap.Add(mapcopy[i]);
                }

                NotifyPropertyChanged("DstLayout");
            }
        }

        /// <summary>
        /// Any change to any pair, such as a new source chosen in the UI, refreshes the filter.
        /// </summary>
        void ccp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FilterUpdate();
        }

        private void ClearMap()
        {
            foreach (ChannelMapPair m in channelMap)
            {
                m.PropertyChanged -= ccp_PropertyChanged;
            }
            channelMap.Clear();
        }

        /// <summary>
        /// Linear search returning the first pair with this destination name, or null when none
        /// matches.
        /// </summary>
        ChannelMapPair GetChannelPair(string dst)
        {
            foreach (ChannelMapPair cmp in channelMap)
            {
                if (cmp.Dst == dst)
                {
                    return cmp;
                }
            }
            return null;
        }

        public ObservableCollection<String> SrcChannels { get { return srcChannels; } }
        public ObservableCollection<ChannelMapPair> ChannelMap { get { return channelMap; } }

        public override bool BuildUI(UICreationContext uiContext)
        {
            base.BuildUI(uiContext);
            MLFilterChannelSwapControl ccc = new MLFilterChannelSwapControl();
            // The control's bindings resolve against this filter's public properties.
            ccc.DataContext = this;
            uiContext.AddControl(ccc, false);
            return true;
        }
        
        public override void Apply(VoxelImage _src, VoxelImage _dst, VoxelChannel _mask, CompositionFunctionsBundle _cfun)
        {
            if (_dst == null || _src == null)
            {
                return;
            }

            // Layouts are taken from the images on every call, source before destination, because
            // DstLayout reads the srcChannels that SrcLayout builds.
            SrcLayout = _src.Layout;
            DstLayout = _dst.Layout;

            // When source and destination are one image, reads come from a clone so an earlier
            // copy cannot feed a later one; swapping R and G in place would otherwise copy R into
            // G and then that new G back into R, leaving both equal to R.
            if (_src == _dst)
            {
                VoxelImage _image = _src.Clone();
                for (int i = 0; i < channelMap.Count; i++)
                {
                    VoxelChannel csrc = _image.GetChannel(channelMap[i].Src);
                    VoxelChannel cdst = _dst.GetChannel(channelMap[i].Dst);
                    // Pairs naming a channel the image lacks are skipped.
                    if (csrc != null && cdst != null)
                    {
                        csrc.CopyTo(cdst, false);
                    }
                }
            }
            else
            {
                for (int i = 0; i < channelMap.Count; i++)
                {
                    VoxelChannel csrc = _src.GetChannel(channelMap[i].Src);
                    VoxelChannel cdst = _dst.GetChannel(channelMap[i].Dst);
                    if (csrc != null && cdst != null)
                    {
                        csrc.CopyTo(cdst, false);
                    }
                }
            }

            // Called once after all copies, even when no pair matched.
            _dst.VoxelsChanged();
        }

        public override BitmapImage Icon
        {
            get { return WPFHelper.GetImageFromResource("Resources/channelSwap.png", "MonolithCore"); }
        }

    }
}
