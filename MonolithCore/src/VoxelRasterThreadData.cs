/*
 * Holds the state of one rasterizing run and reports its progress. The constructor clones the
 * rasterizer's root voxels, copies the root's iso values, raster sizes and DPI, and opens curve
 * and mesh slicers when the root has that content. A caller sets Dialog, calls Start with the
 * number of Z steps, then calls Step for each slice until it returns false. A stop request from
 * the dialog, or a call to Stop, sets StopFlag, which ends the loop at the next Step.
 */
using System;
using MonolithLib;
using System.ComponentModel;


namespace MonolithCore
{
    public class VoxelRasterThreadData : INotifyPropertyChanged
    {
        private IProgressDialog mDialog = null;

        public MLMeshSlicing MeshSlicer = null;
        public MLCurvesSlicing CurveSlicer = null;
        public MLRasterizer Rasterizer = null;


        public VoxelImage Voxels = null;
        public double IsoValue1;
        public double IsoValue2;
        public double RasterSizeX;
        public double RasterSizeY;
        public double RasterSizeZ;
        public string FileName;
        /// <summary>
        /// Shared by Stop, the dialog's stop handler and Step; once it is true, Step returns false.
        /// </summary>
        public bool StopFlag = false;
        public PatternType Pattern;

        public double DPIX;
        public double DPIY;
        public double DPIZ;

        public DateTime StartTime = DateTime.Now;
        public int ZSteps;


        public VoxelRasterThreadData(
            string _filename, 
            MLRasterizer _rasterizer,
            PatternType _pattern)
        {
            Rasterizer = _rasterizer;
            Voxels = _rasterizer.VoxelsRoot.Clone();

            IsoValue1 = RootImage.IsoValue1;
            IsoValue2 = RootImage.IsoValue2;
            RasterSizeX = RootImage.RasterSizeX;
            RasterSizeY = RootImage.RasterSizeY;
            RasterSizeZ = RootImage.RasterSizeZ;
            FileName = _filename;
            Pattern = _pattern;
            DPIX = RootImage.DPIX;
            DPIY = RootImage.DPIY;
            DPIZ = RootImage.DPIZ;


            // A slicer stays null when the root has no curves or no mesh, so users of these fields
            // must check for null.
            if (RootImage.Curves.Curves.Count > 0)
                CurveSlicer = RootImage.Curves.BeginSlicing();

            if (RootImage.Meshes.HasMesh)
                MeshSlicer = RootImage.Meshes.BeginSlicing();
        }

        public MLRoot RootImage
        {
            get
            {
                return Rasterizer.VoxelsRoot;
            }
        }

        public IProgressDialog Dialog
        {
            get
            {
                return mDialog;
            }
            set
            {
                // Setting a dialog subscribes the stop handler, so Dialog should be set before
                // Start for the dialog to be initialized and able to cancel.
                mDialog = value;
                if (mDialog != null)
                    mDialog.StopRequested += new EventHandler(
                        mDialog_OnStop);
            }
        }

        void mDialog_OnStop(object sender, EventArgs e)
        {
            // The first stop request only sets the flag and marks the dialog not running; a second
            // request while the flag is set closes the dialog.
            if (StopFlag == true)
                mDialog.CloseDialog();             
            StopFlag = true;
            if (Dialog != null)
                Dialog.IsRunning = false;            
        }

        public bool Step(int _step)
        {
            if (StopFlag == true)
                return false;


            // Steps count from 0 to ZSteps-1, so the fraction reaches 1 on the last step; with
            // ZSteps 11, step 5 gives 0.5.
            double _pct = (double)((double)_step / (double)(ZSteps-1));

            DateTime _end = DateTime.Now;
            TimeSpan _elapse = _end.Subtract(StartTime);

            // Extrapolates linearly: 10 s elapsed at step 5 of 20 gives 40 s total and 30 s
            // remaining.
            double _totalguessseconds = _elapse.TotalSeconds * ZSteps/ _step;
            double _remainingguessseconds = _totalguessseconds - _elapse.TotalSeconds;
            // The remaining seconds become whole milliseconds for the TimeSpan.
            TimeSpan _remain = new TimeSpan(0, 0, 0, 0, 
                (int)(_remainingguessseconds * 1000));

            if (Dialog != null)
            {                
                Dialog.SetInfo("Time Left: \n" + _remain.ToString() 
                    + "\n Completion: \n"
                    + Math.Round(_pct * 100,2).ToString() + "%");
                Dialog.SetProgress(_pct);
            }

            

            return true;
        }

        public void Start( int _zsteps)
        {
            // ZSteps must be set here before Step uses it, and StartTime is reset so the time
            // estimate counts from now.
            ZSteps = _zsteps;
            if (Dialog != null)
            {
                Dialog.Initialize(0.0,1.0);
                Dialog.SetProgress(0);
                Dialog.SetInfo("");
                Dialog.SetTitle(FileName);
                Dialog.IsRunning = true;
                      
            }
            StartTime = DateTime.Now;
        }

        public void Stop()
        {
            StopFlag = true;
            if (Dialog != null)
                Dialog.IsRunning = false;
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Raises PropertyChanged with the given name when any handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this,
                    new PropertyChangedEventArgs(propertyName));
        }

    }
}
