/*
 * ResizeOptionsDialog holds a box from (X0,Y0,Z0) to (X1,Y1,Z1) and a resolution per axis, raising
 * PropertyChanged for each change. Unless FreeRes is set, changing a bound or XRes recomputes YRes
 * and ZRes from the box's proportions. Two OK/Cancel popups host it: one for the voxel grid of an
 * MLRoot taken from the DataContext, and one for a VoxelLayerBaked passed to its constructor. Each
 * popup copies the current values into the dialog when CShow is called. On OK, each one validates
 * the values and applies them to its target.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using MonolithLib;
using MonolithCore;
using WPFControlExtensions;

namespace MonolithCoreWPFControls
{
    /// <summary>
    /// Interaction logic for ResizeOptionsDialog.xaml
    /// </summary>
    public partial class ResizeOptionsDialog : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// By default the box spans 0 to 1 on each axis with 8 cells per axis, and FreeRes is off.
        /// </summary>
        double mX0, mY0, mZ0;
        double mX1 = 1.0, mY1 = 1.0, mZ1 = 1.0;
        int mXRes = 8, mYRes = 8, mZRes = 8;

        bool mFreeRes = false;
        public ResizeOptionsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every bound setter notifies first and then, with FreeRes off, rescales YRes and ZRes
        /// from the new box.
        /// </summary>
        public double X0 { get { return mX0; } set { mX0 = value; NotifyPropertyChanged("X0"); if( !FreeRes) this.UpdateYZ(); } }
        public double Y0 { get { return mY0; } set { mY0 = value; NotifyPropertyChanged("Y0"); if( !FreeRes) this.UpdateYZ(); } }
        public double Z0 { get { return mZ0; } set { mZ0 = value; NotifyPropertyChanged("Z0"); if( !FreeRes) this.UpdateYZ(); } }

        public double X1 { get { return mX1; } set { mX1 = value; NotifyPropertyChanged("X1"); if( !FreeRes) this.UpdateYZ(); } }
        public double Y1 { get { return mY1; } set { mY1 = value; NotifyPropertyChanged("Y1"); if( !FreeRes) this.UpdateYZ(); } }
        public double Z1 { get { return mZ1; } set { mZ1 = value; NotifyPropertyChanged("Z1"); if( !FreeRes) this.UpdateYZ(); } }

        public int XRes { get { return mXRes; } set { mXRes = value; NotifyPropertyChanged("XRes"); if( !FreeRes) this.UpdateYZ(); } }
        /// <summary>
        /// The YRes and ZRes setters do not call UpdateYZ, so the recomputation, which assigns
        /// through these setters, does not call itself again.
        /// </summary>
        public int YRes { get { return mYRes; } set { mYRes = value; NotifyPropertyChanged("YRes"); } }
        public int ZRes { get { return mZRes; } set { mZRes = value; NotifyPropertyChanged("ZRes"); } }

        /// <summary>
        /// Turning FreeRes off recomputes YRes and ZRes at once; turning it on leaves them as they
        /// are.
        /// </summary>
        public bool FreeRes { get { return mFreeRes; } set { mFreeRes = value; NotifyPropertyChanged("FreeRes"); if ( !FreeRes) this.UpdateYZ(); } }
        /// <summary>
        /// Scales XRes by the Y and Z extents relative to the X extent and rounds half up. Example:
        /// XRes 8 with X from 0 to 1, Y from 0 to 2 and Z from 0 to 0.5 gives YRes (int)(0.5+16)=16
        /// and ZRes (int)(0.5+4)=4.
        /// </summary>
        void UpdateYZ()
        {
            YRes = (int)(0.5 + ((double)mXRes) * ( Y1- Y0)/(X1-X0));
            ZRes = (int)(0.5 + ((double)mXRes) * ( Z1-Z0) / (X1-X0));
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }



    public class CResizeVoxelsWindow : CDialogPopupOkCancel
    {
        public ResizeOptionsDialog Main = new ResizeOptionsDialog();

        public CResizeVoxelsWindow()
            : base()
        {
            this.Width = 400;
            this.Height = 200;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Height;
            ClientContent = Main;
            this.BorderGrid.BorderSize = new Thickness(20);
            this.TitleText = "Resize Options";
        }
        void UpdateFields()
        {
            // Bounds and XRes are assigned first, and each assignment may trigger UpdateYZ; YRes
            // and ZRes come last, so they end up with the source's stored values rather than
            // recomputed ones.
            Main.X0 = VoxelsRoot.X0;
            Main.Y0 = VoxelsRoot.Y0;
            Main.Z0 = VoxelsRoot.Z0;
            Main.X1 = VoxelsRoot.X1;
            Main.Y1 = VoxelsRoot.Y1;
            Main.Z1 = VoxelsRoot.Z1;
            Main.XRes = VoxelsRoot.Rx;
            Main.YRes = VoxelsRoot.Ry;
            Main.ZRes = VoxelsRoot.Rz;
        }
        public override void CShow()
        {
            this.UpdateFields();
            base.CShow();
        }
        public override void OnOk()
        {
            if (VoxelsRoot == null)
                return;
            // Bounds must increase strictly on every axis, and each resolution must lie between 2
            // and 399. If any check fails, nothing is applied and base.OnOk still runs.
            if (Main.X1 > Main.X0 && Main.Y1 > Main.Y0 && Main.Z1 > Main.Z0 &&
                Main.XRes > 1 && Main.XRes < 400 &&
                Main.YRes > 1 && Main.YRes < 400 &&
                Main.ZRes > 1 && Main.ZRes < 400 &&
                VoxelsRoot != null)
            {
                VoxelsRoot.SetDimensions(Main.XRes,Main.YRes,Main.ZRes,Main.X0,Main.Y0,Main.Z0,Main.X1,Main.Y1,Main.Z1);
                // After the new dimensions are set, the root's viewer is re-centred on them.
                VoxelsRoot.Viewer.CenterView();
            }
            base.OnOk();
        }
        public override void OnCancel()
        {
            base.OnCancel();
        }

        /// <summary>
        /// Read from the DataContext on every access; it is null when the DataContext is not an
        /// MLRoot.
        /// </summary>
        public MLRoot VoxelsRoot { get { return this.DataContext as MLRoot; } }
    }

    public class CResizeBakedLayerWindow : CDialogPopupOkCancel
    {
        public ResizeOptionsDialog Main = new ResizeOptionsDialog();

        VoxelLayerBaked layer = null;
        public CResizeBakedLayerWindow(VoxelLayerBaked _layer)
            : base()
        {
            this.Width = 400;
            this.Height = 200;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Height;
            layer = _layer;
            ClientContent = Main;
            this.BorderGrid.BorderSize = new Thickness(20);
            // The title reads _layer.LayerName, so the layer passed in must not be null.
            this.TitleText = "Resize " + _layer.LayerName + " Options";
        }
        void UpdateFields()
        {
            if (layer == null)
                return;
            Main.X0 = layer.Image.X0;
            Main.Y0 = layer.Image.Y0;
            Main.Z0 = layer.Image.Z0;
            Main.X1 = layer.Image.X1;
            Main.Y1 = layer.Image.Y1;
            Main.Z1 = layer.Image.Z1;
            Main.XRes = layer.Image.Rx;
            Main.YRes = layer.Image.Ry;
            Main.ZRes = layer.Image.Rz;
        }
        public override void CShow()
        {
            this.UpdateFields();
            base.CShow();
        }
        public override void OnOk()
        {
            if (Main.X1 > Main.X0 && Main.Y1 > Main.Y0 && Main.Z1 > Main.Z0 &&
                Main.XRes > 1 && Main.XRes < 400 &&
                Main.YRes > 1 && Main.YRes < 400 &&
                Main.ZRes > 1 && Main.ZRes < 400 &&
                layer != null)
            {
                // Uses the same range checks as the voxel window. The bounds are applied as two
                // CVector corners, and the resolution is then set in a separate call.
                this.Layer.SetDimensions(new CGeometrica.CVector(Main.X0, Main.Y0, Main.Z0), new CGeometrica.CVector(Main.X1, Main.Y1, Main.Z1));
                this.Layer.SetResolution(Main.XRes, Main.YRes, Main.ZRes);
            }
            base.OnOk();
        }
        public override void OnCancel()
        {
            base.OnCancel();
        }

        /// <summary>
        /// Assigning a layer reloads the dialog fields from it at once.
        /// </summary>
        public MonolithCore.VoxelLayerBaked Layer { get { return layer; } set { layer = value; UpdateFields(); } }
    }
}
