/*
 * Holds one named channel value with its editing options and keeps a gray color preview in step
 * with it. It raises PropertyChanged for each affected property so bound views refresh. Setting
 * Value recomputes ColorSample, which in turn updates the ColorBrush in place and announces both.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace MonolithCore
{
    public class ChannelValue : INotifyPropertyChanged
    {
        private string name = "";
        double v;
        System.Windows.Media.Color colorSample = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
        /// <summary>
        /// The brush object is created once and only its Color changes afterwards, so bindings to
        /// ColorBrush keep the same instance.
        /// </summary>
        System.Windows.Media.SolidColorBrush colorBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 0));

        ChannelEditingOptions editingOptions;

        public ChannelValue(string _name, double _value, ChannelEditingOptions opt)
        {
            Name = _name;
            Value = _value;
            EditingOptions = opt;
        }

        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged("Name"); }
        }

        public double Value
        {
            get { return v; }
            set
            {
                v = value;
                // Maps the value to a gray level by scaling by 255 and rounding: 0.5 gives 128,
                // 1.2 gives 306 which clamps to 255, and -0.1 gives -25 which clamps to 0.
                int k = (int)(v*255+0.5);
                if (k < 0) { k = 0; }
                else if (k > 255) { k = 255; }

                ColorSample = System.Windows.Media.Color.FromArgb(255, (byte)k, (byte)k, (byte)k);
                NotifyPropertyChanged("Value"); }
        }

        public System.Windows.Media.Color ColorSample 
        {
            get { return colorSample; }
            set { colorSample = value; colorBrush.Color = value; NotifyPropertyChanged("ColorBrush"); NotifyPropertyChanged("ColorSample"); }
        }

        public System.Windows.Media.SolidColorBrush ColorBrush
        {
            get { return colorBrush; }
        }

        public ChannelEditingOptions EditingOptions 
        {
            get { return editingOptions; }
            set { editingOptions = value; NotifyPropertyChanged("EditingOptions"); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
