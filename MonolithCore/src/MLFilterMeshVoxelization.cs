/*
 * Voxelizes an imported Rhino mesh into the filter's own grid and samples that grid into the
 * destination channel. The internal grid is fitted to the mesh bounds at the chosen resolution.
 * MeshChanged is the shared rebuild path: the resolution setter, import, clear and deserialization
 * all call it to resize the grid, voxelize again and trigger FilterUpdate. Apply samples the
 * grid's shape channel trilinearly at each destination voxel's point, scales it by FillValue and
 * composes the result. Render can draw the mesh as a faint overlay.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MonolithLib;
using CSerializer;
using CGeometrica;
using RenderingGeneric;
using Microsoft.Win32;
using WPFControlExtensions;

namespace MonolithCore
{
    public class MLFilterMeshVoxelization : VoxelChannelFilter
    {
        /// <summary>
        /// The mesh and its voxel grid are serialized together with the resolution and fill value.
        /// The voxelization itself is rebuilt after loading.
        /// </summary>
        [CFileSerializableAttr]
        protected MLVoxelizedMesh vMesh;
        [CFileSerializableAttr]
        protected int resolution;
        [CFileSerializableAttr]
        protected double fillValue = 1;
        public MLFilterMeshVoxelization()
        {
            vMesh = new MLVoxelizedMesh();
            // The resolution field starts at 0, so assigning 40 passes the setter's equality check
            // and runs MeshChanged once on the empty mesh.
            Resolution = 40;
        }

        public override void Clear()
        {
            vMesh.Clear();
            base.Clear();
        }
        public override void Render(RenderingContext rc)
        {
            base.Render(rc);
            if (!IsVisible) return;
            rc.PushModelMatrix(TCompleteMatrix);
            rc.DisableTexture();
            rc.Lighting = false;
            rc.Draw.Color(0, 0, 0, 0.1);
            // With depth writes and depth testing turned off, the translucent mesh draws over the
            // voxels. Only the depth mask is restored afterwards.
            rc.DepthMask = false;
            rc.DepthTest = false;
            VMesh.Mesh.Render(rc);
            rc.DepthMask = true;
            rc.PopModelMatrix();
        }
        
        public MLVoxelizedMesh VMesh{get{return vMesh;}}
        public int Resolution
        {
            get { return resolution; }
            set 
            {
                // Equal values, and values outside 2 to 1000, are ignored without a rebuild or a
                // change notification.
                if (resolution == value) return;
                if(value<2 || value>1000) return;
                resolution = value;
                MeshChanged();
                NotifyPropertyChanged("Resolution");
            }
        }
        public double FillValue
        {
            get { return fillValue; }
            set
            {
                fillValue = value;
                FilterUpdate();
                NotifyPropertyChanged("FillValue");
            }
        }
        public void MeshChanged()
        {
            // The grid is resized before voxelizing, so a new resolution or a new mesh always gets
            // a grid fitted to its bounds.
            vMesh.SetDimensionsToMeshBounds(resolution,1);
            vMesh.UpdateVoxelization();
            FilterUpdate();
        }
        public override VoxelCompositionFunction DefaultCompositionFunction { get { return new VoxelCompositionFunctionAdd(); } }
        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);
        }
        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);
            // Deserialization writes the fields directly and bypasses the Resolution setter, so
            // the voxelization is rebuilt here from the restored mesh and resolution.
            MeshChanged();
        }
        public override bool AppearsInUI { get { return true; } }
        public override Guid GUID { get { return new Guid("{2DAF9910-EAD1-45F3-B309-81C694EF2C72}"); } }
        public override string TypeName { get { return "Voxelized Mesh"; } }
        public override string Description { get { return "Creates a voxelized version of mesh geometry"; } }
        public override string CategoryName { get { return TOOLCATEGORIES.IMPORT; } }
        public override bool BuildUI(UICreationContext uiContext)
        {
            base.BuildUI(uiContext);
            Button ImportButton = uiContext.AddButton("import", "", null, BindingMode.TwoWay, null);
            ImportButton.Click += new RoutedEventHandler(ImportButton_Click);
            Button ClearButton = uiContext.AddButton("clear", "", null, BindingMode.TwoWay, null);
            ClearButton.Click += new RoutedEventHandler(ClearButton_Click);
            uiContext.AddTextBoxEditableCommit(resolution.ToString(), "resolution", "Resolution", null, BindingMode.TwoWay, null);
            // The slider limits FillValue to the range -1 to 1, although the property itself
            // accepts any value.
            uiContext.AddSliderWithText(FillValue, -1, 1, "Fill Value", "FillValue", null, BindingMode.TwoWay, null);
            uiContext.AddCheckBox(IsVisible, "visible mesh", "IsVisible", null, BindingMode.TwoWay, null);
            return true;
        }

        void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Rhino Files(*.3dm)|*.3dm";
			if(dialog.ShowDialog()==true){
                vMesh.LoadRhino(dialog.FileName);
                // The grid is rebuilt only when the dialog is confirmed. Cancelling leaves the
                // current mesh untouched.
                MeshChanged();
            }
            
        }
        void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            vMesh.Clear();
            MeshChanged();
        }


        public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
        {
            // _src is only checked for null here; the values come from the mesh's voxel grid
            // instead.
            if (_dst == null || _src == null) return;
            double[] data_dst = _dst.Data;
            VoxelChannel srcChannel = vMesh.Voxels.GetChannel(VoxelImageLayout.SHAPECHANNEL);
            VoxelCompositionFunction composite = _f == null ? VoxelCompositionFunction.Copy : _f;
            if (_mask != null)
            {
                double[] data_mask = _mask.Data;
                int i = 0;
                // The loops run x fastest, then y, then z. The running index i follows that order,
                // which matches the destination's flat data layout.
                for (int z = 0; z < _dst.Rz; z++)
                {
                    for (int y = 0; y < _dst.Ry; y++)
                    {
                        for (int x = 0; x < _dst.Rx; x++)
                        {
                            double data_srcAtI = 0;
                            // Destination voxels for which trilinear sampling reports failure keep
                            // their value. Otherwise, for example, a sample of 0.5 with FillValue
                            // 1 passes 0.5 to the composition function, which adds it by default.
                            if (srcChannel.GetDataAtPointTriL(_dst.GetPointAt(x, y, z), out data_srcAtI))
                                data_dst[i] = composite.Apply(data_srcAtI * fillValue, data_dst[i], data_mask[i]);
                            i++;
                        }
                    }
                }
            }
            else
            {
                int i = 0;
                for (int z = 0; z < _dst.Rz; z++)
                {
                    for (int y = 0; y < _dst.Ry; y++)
                    {
                        for (int x = 0; x < _dst.Rx; x++)
                        {
                            double data_srcAtI = 0;
                            if(srcChannel.GetDataAtPointTriL(_dst.GetPointAt(x,y,z), out data_srcAtI))
                                data_dst[i] = composite.Apply(data_srcAtI*fillValue, data_dst[i]);
                            i++;
                        }
                    }
                }
            }
            _dst.VoxelsChanged();
        }
        public override BitmapImage Icon
        {
            get
            {
                return WPFHelper.GetImageFromResource("Resources/meshVoxelization.png", "MonolithCore");
            }
        }
    }


}
