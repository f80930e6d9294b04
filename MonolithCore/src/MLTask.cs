/*
 * Tracks named units of work for display. Each task holds timing data, an estimated duration, a
 * progress value and a message log, and raises PropertyChanged so bound views update. Every task
 * joins the static Tasks collection when constructed and stays there until Destroy is called.
 * Start and End bracket a run, and End stores the measured duration as the new estimate, so a
 * reused task predicts from its previous run. EstimatedProgress and EstimatedSecondsRemaining are
 * computed on each read from the start time and the estimate, while Working is true.
 */
using System;
using System.Collections.Generic;
using MonolithLib;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MonolithCore
{
    public class MLTask : INotifyPropertyChanged
    {
        #region MData
        /// <summary>
        /// Shared by all tasks. Being an ObservableCollection, it raises change events when tasks
        /// are added or removed.
        /// </summary>
        public static ObservableCollection<MLTask> Tasks = new ObservableCollection<MLTask>();

        public DateTime startTime = DateTime.Now;
        public DateTime endTime = DateTime.Now;
        public TimeSpan lastInterval = new TimeSpan(0);

        protected double estTime = 1.0;

        public double EstTime { get { return estTime; } set { estTime = value; NotifyPropertyChanged("EstTime"); } }


        protected string name = "";
        public string Name { get { return name; } set { name = value; this.NotifyPropertyChanged("Name"); } }

        protected double progress = 0;
        public double Progress { get { return progress; } set { progress = value; NotifyPropertyChanged("Progress"); } }

        protected string message = "";
        protected ObservableCollection<string> messages = new ObservableCollection<string>();

        /// <summary>
        /// Each assignment also appends to Messages, so repeated identical messages are all kept.
        /// </summary>
        public string Message {
            get { return message; }
            set {
                message = value;
                messages.Add(message);
                NotifyPropertyChanged("Message");
            }
        }

        protected bool working = false;
        public bool Working { get { return working; } set { working = value; NotifyPropertyChanged("Working"); } }

        public ObservableCollection<string> Messages { get { return messages; } }



        #endregion

        public MLTask(string _name, double _estTime)
        {
            name = _name;
            estTime = _estTime;
            MLTask.Tasks.Add(this);
        }

        #region MRecording

        public void Start()
        {
            startTime = DateTime.Now;
            Working = true;
        }

        public double LastIntervalSeconds { get { return lastInterval.TotalSeconds; } }


        public void End()
        {
            endTime = DateTime.Now;
            // The measured run becomes the estimate for the next run. LastIntervalSeconds is
            // announced by hand because it has no setter of its own.
            lastInterval = endTime - startTime;
            EstTime = LastIntervalSeconds;
            NotifyPropertyChanged("LastIntervalSeconds");

            Working = false;
        }

        public void Destroy()
        {
            Working = false;
            MLTask.Tasks.Remove(this);
        }

        #endregion

        #region MProgress

        /// <summary>
        /// Reports 0 when not working, not the length of the last run.
        /// </summary>
        public double SecondsRunning {
            get {
                if (!working)
                {
                    return 0;
                }
            
                return (DateTime.Now - startTime).TotalSeconds;
            }
        }


        public double EstimatedProgress
        {
            get
            {
                if (!working)
                {
                    return 100.0; //DONE!
                }

                // this will be a relation that describes how close we are to the end
                // a [0 1] value essentially
                double aq = (1.0 - (estTime - SecondsRunning) / estTime);

                double er = 100.0 * aq;

                if (er<0) return 0;
                if (er > 100) return 100;
                return er;
            }
        }

        public double EstimatedSecondsRemaining {
            get {
                if (!working)
                {
                    return 0.0; //DONE!
                }
                // Not clamped, so it turns negative once the run lasts longer than the estimate.
                return estTime - SecondsRunning;
            }
        }
        #endregion

        #region MNotifications

        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        
    }
}
