using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MonolithCore
{
    /// <summary>
    /// A named variable of an Evaluator, shared by every expression node that names it. Min and
    /// Max bound the value the UI lets the user drag it to. Clients are the objects using the
    /// variable; with none left it is an orphan and the evaluator drops it.
    /// </summary>
    public class EVVariableDef : INotifyPropertyChanged
    {
        protected string name = "";
        protected double value = 0.0;
        protected double min = 0.0;
        protected double max = 1.0;
        protected bool hasUI = false;
        protected List<object> clients = new List<object>();

        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged("Name"); }
        }

        public double Value
        {
            get { return value; }
            set { this.value = value; NotifyPropertyChanged("Value"); }
        }

        public double Min
        {
            get { return min; }
            set { min = value; NotifyPropertyChanged("Min"); }
        }

        public double Max
        {
            get { return max; }
            set { max = value; NotifyPropertyChanged("Max"); }
        }

        public bool HasUI
        {
            get { return hasUI; }
            set { hasUI = value; NotifyPropertyChanged("HasUI"); }
        }

        public void AddClient(object client)
        {
            if (!clients.Contains(client)) clients.Add(client);
        }

        public void RemoveClient(object client)
        {
            clients.Remove(client);
        }

        public bool IsOrphan
        {
            get { return clients.Count == 0; }
        }

        public override string ToString()
        {
            return name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
