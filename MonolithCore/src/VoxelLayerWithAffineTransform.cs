/*
 * Base for layers placed in the scene by an interactive sized box. The box owns the rigid
 * transform, and every matrix this layer exposes is read straight from it. Moving the box updates
 * the transform and requests a recompose. Apply fills the destination by mapping each destination
 * voxel's world point through the inverse matrix into source space and sampling there, trilinearly
 * and optionally periodically. The sample is combined with the existing value by each channel's
 * composition function, optionally weighted by a mask. Kernels other than "Default" are handed to
 * MLResampler.
 */
using System;
using System.Threading.Tasks;

using System.Windows.Controls;

using CSerializer;
using CGeometrica;

using MonolithLib;
using RenderingGeneric;
using WPFControlExtensions;

namespace MonolithCore
{
    public class VoxelLayerWithAffineTransform : MLLayer
    {
        #region attributes
        [CFileSerializableAttr]
        public C3dControlBoxSized box ;
        
        /// <summary>
        /// Mirrored into reSampler.PeriodicBC by the setter and again at the start of Apply, so a
        /// value set directly on the field still takes effect at the next composite.
        /// </summary>
        [CFileSerializableAttr]
        public bool repeatPattern = false;

        [CFileSerializableAttr]
        protected MLResampler reSampler = new MLResampler();
        #endregion

        #region construction
        public VoxelLayerWithAffineTransform() : base()
        {
            box = new C3dControlBoxSized(RenderingContext.TheContext,0) ;
            // Fills MatrixInv from Matrix so the pair is consistent before the box is ever moved.
            Matrix.InverseTo(MatrixInv);
            Box.IsVisible = false;
            Box.Visual3dTransformChanged += new CVisual3dBaseWithTransform.Visual3dTransformChangedHandler(Box_Visual3dTransformChanged);
            
        }
        /// <summary>
        /// Refreshes the transform before recomposing so the composite uses the new matrices.
        /// </summary>
        void Box_Visual3dTransformChanged(CVisual3dBase sender, CVisual3dBaseWithTransform.Visual3dTransformChangedEventArgs e)
        {
            TUpdateTranform();
            RequestRecompose();
        }
        /// <summary>
        /// Removing a new delegate instance works because delegates with the same target and method
        /// compare equal. The box is then hidden and unregistered before the base clears.
        /// </summary>
        public override void Clear()
        {
            Box.Visual3dTransformChanged -= new CVisual3dBaseWithTransform.Visual3dTransformChangedHandler(Box_Visual3dTransformChanged);
            Box.IsVisible = false;
            Box.UnregisterSelectable();
            base.Clear();
        }
        #endregion
        #region properties
        public override System.Guid GUID
        {
            get
            {
                return new System.Guid("{504DA1F9-FEBF-40CD-95D7-9B50E2345D86}") ;
            }
        }
        public override MLLayer Parent 
        { 
            get
            {
                return base.Parent;
            }
            set
            {
                // Box.TParent is kept in step with the layer tree on every parent change.
                base.Parent = value;
                Box.TParent = value;
            }
        }
        public override CRigidTransform TTransform
        {
            get
            {
                return Box.TTransform;
            }
        }
        public override CMatrix TCompleteMatrix
        {
            get
            {
                return Box.TCompleteMatrix ;
            }
        }
        public override CMatrix TCompleteMatrixInverse
        {
            get
            {
                return Box.TCompleteMatrixInverse ;
            }
        }
        protected CMatrix Matrix
        {
            get
            {
                return Box.TTransform.Matrix ;
            }
        }
        protected CMatrix MatrixInv
        {
            get
            {
                return Box.TTransform.MatrixInv ;
            }
        }
        public C3dControlBoxSized Box
        {
            get { return box; }
        }
        public bool RepeatPattern
        {
            get 
            { 
                return repeatPattern; 
            }
            set
            {
                repeatPattern = value;
                reSampler.PeriodicBC = value;
                RequestRecompose();
                NotifyPropertyChanged("RepeatPattern");
            }
        }
        #endregion
        #region methods
        /// <summary>
        /// Copies the box state into the other layer's box.
        /// </summary>
        public override void CopyPropertiesTo(MLLayer _other)
        {
            base.CopyPropertiesTo(_other);
            VoxelLayerWithAffineTransform vother = _other as VoxelLayerWithAffineTransform;
            this.Box.CloneTo(vother.Box);
        }
        public override void Render(RenderingContext rc)
        {
            base.Render(rc);
            Box.Render(rc);
        }
        public override bool AppearsInUI 
        {
            get { return false; }
        }
        /// <summary>
        /// Pushes a pop-up panel behind a transform icon, adds a transform control bound to this
        /// layer through DataContext, then pops back to the previous panel.
        /// </summary>
        public override void BuildUI(MLLayerUIBuilder ui)
        {
            base.BuildUI(ui);
            UICreationContext uc = ui.PopLauncherPanel;
            var image = WPFControlExtensions.WPFHelper.GetImageFromResource("Resources/transform.png", "MonolithCoreWPFControls");
            Image img = new Image() {Source = image};
            var r = uc.PushPopButtonPanel(img,new StackPanel(),false);
            r.MaxWidth = 120;

            MLTransformedLayerUI tui = new MLTransformedLayerUI();
            tui.DataContext = this;
            uc.AddControl(tui, false);
            ui.PopLauncherPanel.PopPanel();
        }
        public MLResampler ReSampler
        {
            get
            {
                return reSampler;
            }
        }
        // we have to override the apply function since before stacking we need to setup the box
        protected override void Apply(VoxelImage _src, VoxelImage _dst,VoxelChannel _mask)
        {
            reSampler.PeriodicBC = repeatPattern;

            // The box is fitted to the source bounds before sampling, so its outline shows the
            // source extent.
            box.SetDimensions(_src.P0,_src.P1);

            // Only channels in the destination layout are visited. A channel missing from either
            // image, or one whose composition function is disabled, is skipped.
            foreach (string nam in _dst.Layout.Channels)
            {
                VoxelChannel s = _src.GetChannel(nam);
                VoxelChannel d = _dst.GetChannel(nam);
                VoxelCompositionFunction f = CompositionFs.GetFunction(nam);
                if (s != null && d != null && (!(f is VoxelCompositionFunctionDisabled)))
                {
                    // The default kernel runs inline trilinear loops in four variants, periodic or
                    // not, with or without a mask.
                    if (reSampler.Kernel.Name == "Default")
                    {
                        if(RepeatPattern)
                        {
                            if (_mask != null)
                            {
                                Parallel.For(0, d.RTotal, delegate(int n)
                                {
                                    // Splits the flat index n = i + j*Rx + k*Rxy. For example,
                                    // with Rx=4 and Rxy=16, n=37 gives n%16=5, so i=1, j=1 and
                                    // k=2, and 1+4+32=37.
                                    int i = (n % d.Rxy) % d.Rx;
                                    // The destination voxel's world point goes through the inverse
                                    // matrix into the untransformed source space.
                                    CVector p = MatrixInv.TransformPoint(_dst.GetPointAt(i, /* j */ (n % d.Rxy) / d.Rx, 
                                    // k 
                                    n / d.Rxy
                                    ));
                                    double res = 0;
                                    double msk = 0;
                                    // The mask is sampled at the same source-space point, so it
                                    // moves with the layer. The voxel is written only when both
                                    // samples succeed; otherwise it keeps its value.
                                    if (s.GetDataAtPointTriLPeriodic(p, out res) && _mask.GetDataAtPointTriLPeriodic(p, out msk))
                                    {
                                        // Each iteration writes only index n, so the parallel
                                        // iterations never touch the same element.
                                        d.Data[n] = f.Apply(res, d.Data[n], msk);
                                    }
                                });
                            }
                            else
                            {
                                Parallel.For(0,d.RTotal, delegate(int n)
                                    {
                                        int i = (n % d.Rxy) % d.Rx;
                                        CVector p = MatrixInv.TransformPoint(_dst.GetPointAt(i, /* j =  */ (n % d.Rxy) / d.Rx,
                                        // k =  
                                        n / d.Rxy
                                        ));
                                        double res = 0;
                                        if(s.GetDataAtPointTriLPeriodic(p,out res))
                                        {
                                            d.Data[n] = f.Apply(res,d.Data[n]);
                                        }
                                    });
                            } 
                        }
                        else
                        {
                            if (_mask != null)
                            {
                                Parallel.For(0, d.RTotal, delegate(int n)
                                {
                                    int i = (n % d.Rxy) % d.Rx;
                                    CVector p = MatrixInv.TransformPoint(_dst.GetPointAt(i, /* j = */ (n % d.Rxy) / d.Rx ,
                                    // k =
                                    n / d.Rxy
                                    ));
                                    double res = 0;
                                    double msk = 0;
                                    // Non-periodic sampling. Voxels whose sample fails are left
                                    // unchanged.
                                    if (s.GetDataAtPointTriL(p, out res) && _mask.GetDataAtPointTriL(p, out msk))
                                    {
                                        d.Data[n] = f.Apply(res, d.Data[n], msk);
                                    }
                                });
                            }
                            else
                            {
                                Parallel.For(0, d.RTotal, delegate(int n)
                                {
                                    int i = (n % d.Rxy) % d.Rx;
                                    CVector p = MatrixInv.TransformPoint(_dst.GetPointAt(i, /*j =*/ (n % d.Rxy) / d.Rx ,
                                    // k =  
                                    n / d.Rxy
                                    ));
                                    double res = 0;
                                    if (s.GetDataAtPointTriL(p, out res))
                                    {
                                        d.Data[n] = f.Apply(res, d.Data[n]);
                                    }
                                });
                            } 
                        }
                    }
                    else
                    {
                        // Any other kernel gets the same destination, source, inverse matrix,
                        // composition function and mask.
                        reSampler.ReSample(d,s,MatrixInv,f,_mask);
                    }
                }
            }
        }
        #endregion 
    }
}
