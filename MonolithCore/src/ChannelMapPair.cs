using System.ComponentModel;

namespace MonolithCore
{
    /// <summary>
    /// One entry of a channel remap: the destination channel Dst is filled from the source
    /// channel Src. Changing Src raises PropertyChanged, which the owning filter turns into a
    /// filter update.
    /// </summary>
    public class ChannelMapPair : INotifyPropertyChanged
    {
        string src;
        string dst;
        MLFilterChannelSwap filter;

        public ChannelMapPair(string _src, string _dst, MLFilterChannelSwap _filter)
        {
            src = _src;
            dst = _dst;
            filter = _filter;
        }

        public string Src
        {
            get { return src; }
            set
            {
                if (src == value)
                    return;
                src = value;
                NotifyPropertyChanged("Src");
            }
        }

        public string Dst
        {
            get { return dst; }
        }

        /// <summary>
        /// The filter the pair belongs to; its SrcChannels are the choices for Src.
        /// </summary>
        public MLFilterChannelSwap Filter
        {
            get { return filter; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
