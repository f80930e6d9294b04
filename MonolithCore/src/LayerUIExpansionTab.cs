/*
 * Holds bindable content for a tab. The base class stores a button object and a header object. One
 * subclass adds a single UIElement and another adds an ObservableCollection of them. Every
 * property setter stores the new value and then raises PropertyChanged with that property's name,
 * so bound views refresh whenever a value is replaced.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;

namespace MonolithCore
{
    public class LayerUIExpansionTab : INotifyPropertyChanged
    {
        private object buttonContent;
        private object headerContent;

        /// <summary>
        /// Both values go through the setters. During construction no handler can be attached yet,
        /// so no change notification is raised here.
        /// </summary>
        public LayerUIExpansionTab(object _buttonContent, object _headerContent)
        {
            ButtonContent = _buttonContent;
            HeaderContent = _headerContent;
        }


        public object ButtonContent
        {
            get { return buttonContent; }
            set
            {
                buttonContent = value;
                NotifyPropertyChanged("ButtonContent");
            }
        }


        public object HeaderContent
        {
            get { return headerContent; }
            set
            {
                headerContent = value;
                NotifyPropertyChanged("HeaderContent");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            // Copying the event to a local before the null check keeps a handler that is removed
            // between the check and the call from causing a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }


    public class LayerUIExpansionTabSingleControl : LayerUIExpansionTab
    {
        private UIElement control;


        /// <summary>
        /// Control stays null until a caller assigns it.
        /// </summary>
        public LayerUIExpansionTabSingleControl(object _buttonContent, object _headerContent)
            : base(_buttonContent, _headerContent)
        { }


        public UIElement Control
        {
            get { return control; }
            set
            {
                control = value;
                NotifyPropertyChanged("Control");
            }
        }
    }


    public class LayerUIExpansionTabExpandable : LayerUIExpansionTab
    {
        /// <summary>
        /// Starts as an empty collection rather than null. Adding or removing items raises the
        /// collection's own change events, while the Controls setter notifies only when the whole
        /// collection is replaced.
        /// </summary>
        private ObservableCollection<UIElement> controls = new ObservableCollection<UIElement>();


        public LayerUIExpansionTabExpandable(object _buttonContent, object _headerContent)
            : base(_buttonContent, _headerContent)
        { }


        public ObservableCollection<UIElement> Controls
        {
            get { return controls; }
            set 
            {
                controls = value;
                NotifyPropertyChanged("Controls");
            }
        }
    }
}
