/*
 * Holds a small 3D lattice of values and the draggable handles that edit it. MLGridVolume stores
 * the values in x-fastest order, spaces the nodes evenly between the corners P0 and P1, and
 * answers value queries in normalized coordinates through a resampler. Each lattice node gets an
 * MLGridControlPoint, which reads and writes its value through the volume and places itself at the
 * node's position. A control point toggles its value on right click and changes it with vertical
 * mouse movement while dragged. Changing the resolution resamples the old values onto the new
 * lattice, then renumbers, adds or removes control points to match.
 */
using System;
using System.Linq;
using System.Windows;

using CSerializer;
using RenderingGeneric;
using CGeometrica;
using MonolithLib;

namespace MonolithCore
{
    public class MLGridControlPoint : CPointGrip
    {
        protected int i;
        protected int j;
        protected int k;
        /// <summary>
        /// Held weakly, so the handle does not keep the volume alive. Value and OffsetLocal check
        /// IsAlive and return a neutral result if the volume is gone.
        /// </summary>
        protected WeakReference volumeRef;

        public MLGridControlPoint(MLGridVolume _volume, int _i, int _j, int _k)
            : base("gridp" ,_volume.RContext, 0)
        {
            IsDragable = true;
            volumeRef = new WeakReference(_volume);
            i = _i;
            j = _j;
            k = _k;
        }


        override public void Clear()
        {
            base.Clear();
        }

        
        public double Value
        {
            get
            {
                // If the volume has been collected, the value reads as 0 and writes are ignored.
                if (!volumeRef.IsAlive) return 0;
                return ((volumeRef.Target as MLGridVolume).GetValue(i, j, k));
            }
            set
            {
                if (!volumeRef.IsAlive) return;
                // Values are clamped to the range -1 to 1. For example, 1.4 is stored as 1 and -3
                // is stored as -1.
                if (value < -1)
                    (volumeRef.Target as MLGridVolume).SetValue(i, j, k, -1);
                else
                    if (value > 1)
                        (volumeRef.Target as MLGridVolume).SetValue(i, j, k, 1);
                    else
                        (volumeRef.Target as MLGridVolume).SetValue(i, j, k, value);
                NotifyPropertyChanged("Value");
            }
        }

        public string Tag
        {
            get
            {
                // The node indices joined by colons, for example "1:0:2".
                return "" + this.i + ":" + this.j + ":" + this.k;
            }
        }

        public int I
        {
            get
            {
                return this.i;
            }
            set
            {
                this.i = value;
                // The tag and the value both depend on the indices, so a renumbered handle reports
                // both as changed.
                NotifyPropertyChanged("Tag");
                NotifyPropertyChanged("Value");
            }
        }

        public int J
        {
            get
            {
                return this.j;
            }
            set
            {
                this.j = value;
                NotifyPropertyChanged("Tag");
                NotifyPropertyChanged("Value");
            }
        }

        public int K
        {
            get
            {
                return this.k;
            }
            set
            {
                this.k = value;
                NotifyPropertyChanged("Tag");
                NotifyPropertyChanged("Value");
            }
        }
        
        override public CVector OffsetLocal
        {
            get
            {
                // The position is derived from the node's indices on the volume. The position
                // setters do nothing, so a handle cannot be moved away from its node.
                if (!volumeRef.IsAlive) return CVector.Origin;
                return ((volumeRef.Target as MLGridVolume).IndexToPoint(i,j,k));
            }
            set { }
        }

        override public CVector OffsetGlobal
        {
            get
            {
                if (TParent == null) return OffsetLocal;
                // Converts the node position through the parent's full transform. Without a
                // parent, the local position is used as is.
                return TParent.TCompleteMatrix.TransformPoint(OffsetLocal);
            }
            set { }
        }


        override public double OffsetLocalX
        {
            get { return OffsetLocal.x; }
            set { }
        }

        override public double OffsetLocalY
        {
            get { return OffsetLocal.y; }
            set { }
        }

        override public double OffsetLocalZ
        {
            get { return OffsetLocal.z; }
            set { }
        }

        override public void RenderOverlay(MLOverlayManager v, RenderingContext rc)
        {
            if (IsVisible == false) return;
            
            
            base.RenderOverlay(v, rc);
                        
            // The value label is drawn only during a drag.
            if (!IsDragging) return;

            rc.Viewport.DrawTextWithBorder("value : " + Math.Round(Value, 2), OffsetGlobal, rc.CurrentCamera, null, 500000, null, -1, null);
        }


        override public bool MouseDown(SelectableMouse3dEvent e)
        {
            if (e.Button == ViewportMouseEventArgs.BUTTON.RIGHT)
            {
                // Right click toggles the value: exactly 0 becomes 1, and any other value, such as
                // 0.4 or -1, becomes 0.
                if (Value == 0)
                {
                    Value = 1;
                }
                else
                {
                    Value = 0;
                }
                return true;
            }
            else
            {
                return base.MouseDown(e);
            }
        }

        override public bool StartDragging(SelectableMouse3dEvent e, CDragInfo drag)
        {
            // Only a left-button drag starts here. The right button is handled by MouseDown.
            if (IsDragable == true && e.Button == ViewportMouseEventArgs.BUTTON.LEFT)
            {
                ScheduleRedraw();
                return true;
            }
            else
            {
                return false;
            }
        }

        override public void Drag(SelectableMouse3dEvent e, CDragInfo drag)
        {
            // Each drag step adds 0.01 per unit of vertical screen movement, so 50 units raise the
            // value by 0.5. The Value setter clamps the result.
            Value = Value + (drag.mouseScreenDif.y * 0.010);
        }

        override public void EndDragging(SelectableMouse3dEvent e, CDragInfo drag)
        {
            ScheduleRedraw();
        }


        bool disposed;

        protected override void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                // Drops the reference to the volume once the handle is disposed.
                volumeRef = null;
            }
            disposed = true;
            
            base.Dispose(disposing);
        }
    }

    public class MLGridVolume : CGizmoBase, CSerializer.ICFileSerializable
    {
        [CFileSerializableAttr]
        protected double[] values;

        [CFileSerializableAttr]
        protected int resolutionX;
        [CFileSerializableAttr]
        protected int resolutionY;
        [CFileSerializableAttr]
        protected int resolutionZ;

       [CFileSerializableAttr]
       private MLResampler resampler = new MLResampler();

       /// <summary>
       /// The corners of the lattice: node (0,0,0) sits at P0 and the last node sits at P1.
       /// </summary>
       public CVector P0;
       public CVector P1;

       /// <summary>
       /// DP is the extent P1 - P0, and DDP is the spacing between neighbouring nodes.
       /// </summary>
       public CVector DP;
       public CVector DDP;
       
        public MLGridVolume(RenderingContext rc, int rx, int ry, int rz)
            :base(rc, 2, false)
        {
            this.resampler.Kernel = new MLResampleKernelLinear();
            this.canDragManipulators = false;
            // The resolution is set first, while no values exist yet, so the new array starts as
            // zeros. The default bounds then run from the origin to (1,0,0).
            SetResolution(rx, ry, rz);
            SetDimensions(new CVector(0, 0, 0), new CVector(1, 0, 0));
            this.ManipulatorVisibility = true;
        }

        public double[] Values
        {
            get
            {
                return values;
            }
        }

        public int ResolutionX
        {
            get
            {
                return resolutionX;
            }
            set
            {
                if (resolutionX == value) return;
                // Values that are unchanged or outside 2 to 200 are ignored here, whereas
                // SetResolution clamps them.
                if (value < 2 || value > 200) return;
                SetResolution(value, resolutionY, resolutionZ);
            }
        }

        public int ResolutionY
        {
            get
            {
                return resolutionY;
            }
            set
            {
                if (resolutionY == value) return;
                if (value < 2 || value > 200) return;
                SetResolution(resolutionX, value, resolutionZ);
            }
        }

        public int ResolutionZ
        {
            get
            {
                return resolutionZ;
            }
            set
            {
                if (resolutionZ == value) return;
                if (value < 2 || value > 200) return;
                SetResolution(resolutionX, resolutionY, value);
            }
        }

        public int ResolutionYZ
        {
            get
            {
                return resolutionY * resolutionZ;
            }
        }
        
        public int RTotal
        {
            get
            {
                return resolutionX * resolutionY * resolutionZ;
            }
        }

        public void SetResolution(int rx, int ry, int rz)
        {
            // Each axis is clamped to 2 through 200, so there are at least two nodes per axis and
            // the resolution - 1 divisors stay non-zero.
            if (rx < 2) rx = 2;
            if (rx > 200) rx = 200;
            if (ry < 2) ry = 2;
            if (ry > 200) ry = 200;
            if (rz < 2) rz = 2;
            if (rz > 200) rz = 200;

            // An unchanged resolution keeps the existing values and handles.
            if (rx == resolutionX && ry == resolutionY && rz == resolutionZ) return;

            double[] newValues = new double[rx* ry * rz];
            if (values != null)
            {
                // Sampling points are in the old lattice's index space. Growing an axis from 3 to
                // 5 nodes samples old positions 0, 0.5, 1, 1.5 and 2, so the corner nodes keep
                // their values.
                CVector[] samplingPoints = new CVector[rx * ry * rz];
                MLResampler resampler = new MLResampler();
                // Resizing uses its own cubic resampler, leaving the volume's query resampler as
                // it was.
                resampler.Kernel = new MLResampleKernelCubic();

                int i = 0;                
                for (int k = 0; k < rz; k++)
                {
                    double nz = k / (double)(rz - 1) * (resolutionZ - 1);

                    for (int j = 0; j < ry; j++)
                    {
                        double ny = j / (double)(ry - 1) * (resolutionY - 1);
                        
                        for (int ii = 0; ii < rx; ii++)
                        {
                            double nx = ii / (double) (rx - 1) * (resolutionX - 1);
                            samplingPoints[i] = new CVector(nx, ny, nz);
                            i++;
                        }
                    }
                }

                resampler.ReSample(newValues, values, resolutionX, resolutionY, resolutionZ, samplingPoints);
            }

            // The resolution fields change before SetDimensions, so the spacing is recomputed for
            // the new node count. For example, P0.x = 0 and P1.x = 1 with 5 nodes gives a spacing
            // of 0.25.
            resolutionX = rx;
            resolutionY = ry;
            resolutionZ = rz;
            SetDimensions(P0, P1);
          
            // The new values are installed before UpdatePoints, because renumbering a handle
            // raises its Value change, which reads from this array.
            values = newValues;
            UpdatePoints();

            NotifyPropertyChanged("ResolutionX");
            NotifyPropertyChanged("ResolutionY");
            NotifyPropertyChanged("ResolutionZ");
            NotifyPropertyChanged("ResolutionYZ");
            NotifyValuesChanged();
            ScheduleRedraw();
        }
        
        public void SetDimensions(CVector p0, CVector p1)
        {
            P0 = p0;
            P1 = p1;
            DP = P1 - P0;
            DDP.x = DP.x / (double)(resolutionX - 1);
            DDP.y = DP.y / (double)(resolutionY - 1);
            DDP.z = DP.z / (double)(resolutionZ - 1);
            ScheduleRedraw();
        }
        
        public MLResampler Resampler
        {
            get
            {
                return resampler;
            }
        }

        protected void UpdatePoints()
        {
            if (RTotal <= 0)
            {
                ClearManipulators();
                return;
            }

            // Extra handles are removed from the front of the list, each cleared first, until no
            // more than RTotal remain. Going from 27 to 8 nodes removes 19 handles.
            while (RTotal < manipulators.Count)
            {
                CManipulator m = manipulators[0];
                m.Clear();
                RemoveManipulator(m);
            }
            
            int q = 0;
            for (int k = 0; k < resolutionZ; k++)
            {
                for (int j = 0; j < resolutionY; j++)
                {
                    for (int i = 0; i < resolutionX; i++)
                    {
                        // Surviving handles are renumbered in x-fastest order to match the values
                        // array. Only the missing handles are created.
                        if (q < manipulators.Count)
                        {
                            MLGridControlPoint p = manipulators[q] as MLGridControlPoint;
                            p.I = i;
                            p.J = j;
                            p.K = k;
                        }
                        else
                        {
                            AddManipulator(new MLGridControlPoint(this, i, j, k));
                        }
                        q++;
                    }
                }
            }
        }
        
        virtual public void Serialize(CSerializer.CRasterFileChunkGroup _parent)
        {
        }

        virtual public void DeSerialize(CSerializer.CRasterFileChunkGroup _parent)
        {
              // Rebuilds the handles to match the current resolution after loading.
              UpdatePoints();
        }

        public double GetValue(int i, int j, int k)
        {
            if (values == null) return 0;
            int indx = k * resolutionX * resolutionY + j * resolutionX + i;
            // An index past the end reads as 0, and SetValue below ignores it.
            if (indx >= values.Length) return 0;
            return values[indx];
        }

        public void SetValue(int i, int j, int k, double v)
        {
            if (values == null) return;
            int indx = k * resolutionX * resolutionY + j * resolutionX + i;
            if (indx >= values.Length) return;
            values[indx] = v;
            // Every write raises Values, which MLFilterGridEdit turns into a FilterUpdate.
            NotifyPropertyChanged("Values");
        }

        public void NotifyValuesChanged()
        {
            NotifyPropertyChanged("Values");
        }

        public CVector IndexToPoint(int _i, int _j, int _k)
        {
            // A node's position is P0 plus its index times the spacing, on each axis.
            return new CVector(P0.x + _i * DDP.x, P0.y + _j * DDP.y, P0.z + _k * DDP.z);
        }

        public double ValueAt(CVector p)
        {
            // Converts a world point to normalized coordinates, 0 at P0 and 1 at P1 on each axis.
            return ValueAtNCoords((p.x - P0.x) / DP.x, (p.y - P0.y) / DP.y, (p.z - P0.z) / DP.z);
        }

        public double ValueAtNCoords(double nx, double ny, double nz)
        {
            // Samples the whole lattice at normalized coordinates using the volume's own
            // resampler.
            return resampler.ReSampleNorm(values, resolutionX, resolutionY, resolutionZ, new CVector(nx, ny, nz));
        }
        
        public double ValueAtNCoords(CVector np)
        {
            return resampler.ReSampleNorm(values, resolutionX, resolutionY, resolutionZ, np);
        }
    }
}
