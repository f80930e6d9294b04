using System;

namespace MonolithCore
{
    /// <summary>
    /// Progress window driven by a worker thread (the raster export). The worker calls the setters
    /// from its own thread; the dialog raises StopRequested when the user asks to stop.
    /// </summary>
    public interface IProgressDialog
    {
        event EventHandler StopRequested;

        void Initialize(double _min, double _max);
        void SetProgress(double _p);
        void SetInfo(String s);
        void SetTitle(String s);
        void SetThreadData(Object _data);
        void CloseDialog();
        bool IsRunning { get; set; }
    }
}
