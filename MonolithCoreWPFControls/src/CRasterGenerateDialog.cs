/*
 * Shows rasterization progress in a resizable dialog by hosting a WPFRasterizationProgress control
 * and implementing MonolithCore.IProgressDialog. Initialize, SetProgress, SetInfo, SetTitle and
 * the IsRunning setter do not touch the control directly; each queues its change with BeginInvoke
 * on the control's dispatcher, so a worker thread can call them without waiting. Calls queued this
 * way from one thread at the same priority run in order, so an Initialize followed by SetProgress
 * calls applies the range first. A mouse press on the stop button raises StopRequested for
 * subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WPFControlExtensions;
using System.Windows.Input;

//
// CRasterGenerateDialog.cs:
// Manages the rasterization progress dialog.
//

namespace MonolithCoreWPFControls
{
    public class CRasterGenerateDialog : CDialogResizable, MonolithCore.IProgressDialog
    {
        public WPFRasterizationProgress Main = new WPFRasterizationProgress();
        /// <summary>
        /// Filled only by SetThreadData; stays null when the object passed is not a
        /// VoxelRasterThreadData, because of the "as" cast.
        /// </summary>
        public MonolithCore.VoxelRasterThreadData ThreadData = null;
        public CRasterGenerateDialog() : base()
        {
            Width  = 150;
            Height = 200;
            ClientContent = Main;

            // Listens to MouseDown, not Click, so the request fires as soon as the button is
            // pressed.
            Main.StopButton.MouseDown += StopButton_MouseDown;
        }

        void StopButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnStopRequested(new EventArgs());
        }

        /// <summary>
        /// Backing delegate for StopRequested; null while nobody is subscribed.
        /// </summary>
        private EventHandler mStopRequested = null;
        public event EventHandler StopRequested
        {
            add
            {
                EventHandler d;
                EventHandler mnd;
                // Lock-free add: read the current delegate, build a new combined one, and store it
                // only if the field still holds what was read; otherwise another thread changed
                // it, so retry with the fresh value.
                do
                {
                    d = mStopRequested;
                    mnd = (EventHandler)Delegate.Combine(d, value);
                } while (System.Threading.Interlocked.CompareExchange(
                    ref mStopRequested, mnd, d) != d);
            }
            remove
            {
                EventHandler mnd;
                EventHandler d;
                // Same retry loop as add, using Delegate.Remove; removing a handler that was never
                // added leaves the list unchanged.
                do
                {
                    d = mStopRequested;
                    mnd = (EventHandler)Delegate.Remove(d, value);
                } while (System.Threading.Interlocked.CompareExchange(
                    ref mStopRequested, mnd, d) != d);
            }
        }

        /// <summary>
        /// Raises StopRequested synchronously on the calling thread, which is the UI thread when it
        /// comes from the button handler.
        /// </summary>
        protected virtual void OnStopRequested(EventArgs e)
        {
            if (mStopRequested != null)
                mStopRequested(this, e);
        }


        public virtual void Initialize(double _min, double _max)
        {
            // Progress is reset to 0 in the same queued action, so a new range never shows a value
            // left over from the previous run.
            Main.Dispatcher.BeginInvoke(new Action(() => { Main.ProgressBar.Minimum = _min; Main.ProgressBar.Maximum = _max; Main.Progress = 0.0; }));
        }
        public virtual void SetProgress(double _p)
        {
            Main.Dispatcher.BeginInvoke(new Action(() => { Main.Progress = _p; }));
        }
        public virtual void CloseDialog()
        {
            // Unlike the other members, this is not queued through the dispatcher; Close runs on
            // the caller's thread.
            Close();
        }
        public virtual void SetInfo(String s)
        {
            Main.Dispatcher.BeginInvoke(new Action(() => { Main.InfoText = s; }));
        }
        public virtual void SetTitle(String s)
        {
            Main.Dispatcher.BeginInvoke(new Action(() => { Main.TitleText = s; }));
        }
        public virtual void SetThreadData(Object _data)
        {
            ThreadData = _data as MonolithCore.VoxelRasterThreadData;
        }
        public virtual bool IsRunning
        {
            // The getter reads the control directly while the setter is queued, so a read just
            // after a set can still return the old value.
            get { return Main.IsRunning; }
            set { Main.Dispatcher.BeginInvoke(new Action(() => { Main.IsRunning = value; })); }
        }
    }
}
