/*
 * Lets the user snap the camera of an attached MLRoot's viewer to one of six fixed orientations,
 * or recenter it, by pressing buttons. Assigning Voxels stores the root, makes it the DataContext
 * and raises PropertyChanged. Every button handler does nothing until a root is assigned;
 * otherwise it writes both camera angles, or calls CenterView, on Voxels.Viewer.
 */
namespace MonolithCoreWPFControls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using MonolithCore;

    /// <summary>
    /// Interaction logic for ViewControls.xaml
    /// </summary>
    public partial class ViewControls : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        private MLRoot mVoxels = null;

        public ViewControls()
        {
            InitializeComponent();

            // MouseDown is subscribed here in code, so the null check in the handler is what makes
            // a press before Voxels is set do nothing.
            this.CenterViewButton.MouseDown += new MouseButtonEventHandler(CenterViewButton_MouseDown);
        }
        private void CenterViewButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (mVoxels == null)
            {
                return;
            }

            Voxels.Viewer.CenterView();
        }
        public MLRoot Voxels
        {
            get
            {
                return mVoxels;
            }

            set
            {
                mVoxels = value;
                // Child elements inherit this value as their DataContext, so their bindings
                // re-evaluate against the new root; assigning null clears it.
                this.DataContext = mVoxels;
                // Raised after both the field and DataContext are updated, so listeners that read
                // Voxels see the new root.
                this.NotifyPropertyChanged("Voxels");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void LeftConrol_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Voxels == null)
                return;

            // The side views keep AngleZ at 0 and vary only AngleXY: left uses π, right 0, front
            // 3π/2 (about 4.712) and back π/2, so the four sit a quarter turn apart.
            Voxels.Viewer.Camera.AngleZ = 0.0;
            Voxels.Viewer.Camera.AngleXY = Math.PI;
        }

        private void Right_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Voxels == null)
                return;

            Voxels.Viewer.Camera.AngleZ = 0.0;
            Voxels.Viewer.Camera.AngleXY = 0.0;
        }

        private void FrontConrol_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Voxels == null)
                return;

            Voxels.Viewer.Camera.AngleZ = 0.0;
            Voxels.Viewer.Camera.AngleXY = (3.0 / 2.0) * Math.PI;
        }

        private void BackConrol_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Voxels == null)
                return;

            Voxels.Viewer.Camera.AngleZ = 0.0;
            Voxels.Viewer.Camera.AngleXY = (1.0 / 2.0) * Math.PI;
        }

        private void TopConrol_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Voxels == null)
                return;

            // The top and bottom views tilt AngleZ to +π/2 and -π/2 and pair it with an AngleXY of
            // -π/2 and π/2 respectively.
            Voxels.Viewer.Camera.AngleZ = (1.0 / 2.0) * Math.PI;
            Voxels.Viewer.Camera.AngleXY = -(1.0 / 2.0) * Math.PI;
        }

        private void BottomConrol_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Voxels == null)
                return;

            Voxels.Viewer.Camera.AngleZ = -(1.0 / 2.0) * Math.PI;
            Voxels.Viewer.Camera.AngleXY = (1.0 / 2.0) * Math.PI;
        }

    }
}
