using System;
using System.ComponentModel;

namespace MonolithCore
{
    /// <summary>
    /// Whether the paint tools and the layer filters may change one channel of a layer image.
    /// </summary>
    public class ChannelEditingOptions : INotifyPropertyChanged
    {
        private string name;
        private bool isEditable;

        public ChannelEditingOptions(string _name, bool _isEditable)
        {
            name = _name;
            isEditable = _isEditable;
        }

        /// <summary>
        /// The channel type the options belong to.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        public bool IsEditable
        {
            get { return isEditable; }
            set
            {
                if (isEditable == value)
                    return;
                isEditable = value;
                NotifyPropertyChanged("IsEditable");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
