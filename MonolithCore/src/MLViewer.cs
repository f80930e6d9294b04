/*
 * Wires a voxel data object into a rendering context and drives an interactive 3D view of it. The
 * constructor builds a bounding box and a textured base slab, then registers them with the voxel
 * object in a chain of passes: a light depth pass, a shadow pass, a camera depth pass, an edge
 * pass and a main pass. Each run of the main pass resizes the box and slab and moves the light
 * from the current data extents. Render runs all passes, then draws the gizmo, active tool, mouse
 * marker, axis lines and overlay. Mouse handlers offer each event to the active tool first, then
 * to the selection engine or the camera, and every change sets the redraw flag that the context
 * holds.
 */
using System;
using System.Collections.Generic;
using CGeometrica;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using RenderingGeneric;
using System.Windows.Controls;
using System.Drawing;

namespace MonolithCore
{
	/// <summary>
	/// Raises PropertyChanged for its toggles, settings and referenced objects so bound controls
	/// can follow them.
	/// </summary>
	public class MLViewer : INotifyPropertyChanged
	{
        /// <summary>
        /// Its Equation is copied into RenderingContext.ClipPlane once in the constructor and again
        /// on every later "Equation" change.
        /// </summary>
        protected ClipPlaneGizmo clipPlaneGizmo;
        public ClipPlaneGizmo ClipPlaneGizmo
        {
            get { return clipPlaneGizmo; }
        }

        /// <summary>
        /// Flat textured slab under the data, resized every main pass to 5% of the data height.
        /// </summary>
        private RenderingModel boxBase;
        /// <summary>
        /// Box around the data with front faces culled, so only its back faces are drawn behind the
        /// voxels.
        /// </summary>
        private RenderingModel boxmodel;
		private RenderingContext renderingContext;
        // Referenced Objects
        public MLRoot voxelDataObject;

        /// <summary>
        /// Copy of Mouse2d taken at the last press that the active tool did not consume.
        /// </summary>
        public CVector2 MouseDown2d;
        /// <summary>
        /// Last viewport mouse position, updated on every move (even moves the tool consumes) and
        /// used by Render for picking.
        /// </summary>
        public CVector2 Mouse2d;
        /// <summary>
        /// Movement since the previous move event; drives panning, orbiting and dolly.
        /// </summary>
        public CVector2 MouseDifference2d;
        /// <summary>
        /// Shadow and edge pass parameters; the two "Apply" sets hold the colour used when the main
        /// pass composites each effect.
        /// </summary>
        private UniformSettings mShadowSettings = new UniformSettings();
        private UniformSettings mEdgeSettings = new UniformSettings();
        private UniformSettings ShadowApplySettings = new UniformSettings();
        private UniformSettings EdgeApplySettings = new UniformSettings();
        /// <summary>
        /// Each switch is handed to both passes of its effect and to the main pass's apply step, so
        /// ShadowsEnabled or EdgesEnabled turns them on or off together.
        /// </summary>
        private RenderingSwitch ShadowSwitch = new RenderingSwitch();
        private RenderingSwitch EdgeSwitch = new RenderingSwitch();

		public MLViewer(
         MLRoot _voxelDataObject,
         RenderingContext rc)
		{
			// The context must be set first: the VoxelDataObject setter's ScheduleRedraw,
			// Viewport, Camera and BOXMesh all read through it.
			RenderingContext = rc;
			VoxelDataObject	= _voxelDataObject;
            // Setup gizmo
            clipPlaneGizmo = new ClipPlaneGizmo(rc, 2);
            clipPlaneGizmo.PropertyChanged += clipPlaneGizmo_PropertyChanged;
            // The gizmo is shown only when the context uses a clip plane.
            clipPlaneGizmo.IsVisible = rc.UseClipPlane;

            VoxelDataObject.Viewer = this;
            // Initial sync, because the handler only reacts to later changes.
            RenderingContext.ClipPlane = clipPlaneGizmo.Equation;

            // Associate mouse events with handlers
            Viewport.MouseDown += Viewport_MouseDown;
            Viewport.MouseUp += Viewport_MouseUp;
            Viewport.MouseMove += Viewport_MouseMove;
            Viewport.MouseWheel += Viewport_MouseWheel;

            // Box, slab and data go into models; only the data goes into lightmodels, so only the
            // voxels are drawn into the light depth map.
            List<IRenderable> models = new List<IRenderable>();
            List<IRenderable> lightmodels = new List<IRenderable>();

            boxmodel = new RenderingModel(RenderingContext.BOXMesh);
            boxmodel.Material = RenderingContext.AddMaterial("Box",
                                                             RenderingContext.Shaders["default"],
                                                             UniformSettings.Make("uColor", new float[] { 1f, 1f, 1f, 1f }));
            
            boxmodel.CullFront = true;
            boxmodel.IsVisible = true;
            models.Add(boxmodel);

            boxBase = new RenderingModel(RenderingContext.BOXMesh);
            boxBase.Material = RenderingContext.AddMaterial("BoxBase",
                                                             RenderingContext.Shaders["default"],
                                                             UniformSettings.Make("uColor", new float[] { 1f, 1f, 1f, 1f }));
            // The base texture is loaded from Resources/base.jpg in MonolithCore and set at index
            // 0.
            boxBase.Material.SetTexture(RenderingContext.CreateTexture2D("base","Resources/base.jpg","MonolithCore"),0);
            boxBase.CullFront = false;
            boxBase.IsVisible = true;
            models.Add(boxBase);

            models.Add(VoxelDataObject);
            lightmodels.Add(VoxelDataObject);
            // Starts the camera at three data diagonals away, e.g. a diagonal of 10 gives distance
            // 30.
            Camera.Distance = VoxelDataObject.DP.Length * 3;
            Camera.AngleXY = 0.5;
            Camera.AngleZ = 0.5;
            
            // These light settings are only a starting point; the per-frame step at the end of the
            // main pass overwrites them.
            SpotLight light = new SpotLight(RenderingContext);
            light.Viewer.AngleXY = 0.5;
            light.Viewer.AngleZ = 0.5;
            light.Viewer.Distance = 5.0;
            light.Viewer.NearPlane = 0.05;
            light.Viewer.FarPlane = 15d;
            light.Viewer.FovDeg = 60d;
            light.Viewer.Update();
            
            // Renders lightmodels from the light into a 1024x1024 target; the shadow pass below
            // reads this depth map.
            var lightdepthpass = RenderingContext.AddDepthNormalMapPass("LightDepthMap",
                                                                         ShadowSwitch,
                                                                         lightmodels,
                                                                         light.Viewer,
                                                                         RenderingContext.CreateFBO(1024, 1024, 1,true,true));

            // Written through the property getter into mShadowSettings before that instance is
            // handed to the shadow pass.
            ShadowSettings.Set("uBias", 0.0001f);
            ShadowSettings.Set("uSpread", new CVector2(30, 8000));
            ShadowSettings.Set("uReduction", 0.7);

            // Dark grey colour used when the main pass applies the shadows.
            ShadowApplySettings.Set("uColor", new float[]{0.1f,0.1f,0.1f,1});

            // Renders all models from the camera against the light depth map into a 512x512 target
            // with the soft shadow shader.
            RenderingContext.EnableShadowPass("shadows",
                                               ShadowSwitch,
                                              models,
                                              Camera,
                                              light,
                                              lightdepthpass,
                                              RenderingContext.CreateFBO(512, 512),
                                              RenderingContext.ShadowSoftShader,
                                              ShadowSettings);

            EdgeSettings.Set("uWidth", 1.0);
            EdgeSettings.Set("uDepthFactor", 500.0);
            EdgeSettings.Set("uNormalFactor", 1.0);
            EdgeApplySettings.Set("uColor",new float[]{0,0,0,1});
            // Camera depth and normal map at 2048x2048, the input for the edge pass.
            var camdepthpass = RenderingContext.AddDepthNormalMapPass("CameraDepthMap",
                                              EdgeSwitch,
                                             models,
                                             Camera,
                                             RenderingContext.CreateFBO(2048, 2048, 1,true,true));
            RenderingContext.EnableEdgePass("edges",
                                             EdgeSwitch,
                                            models,
                                             Camera,
                                             camdepthpass,
                                             RenderingContext.CreateFBO(2048, 2048),
                                             "", EdgeSettings);

            // Main pass

            var mainpass = RenderingContext.AddRenderingPass("Main")
                .Camera(Camera)
                .Light(light)
                .Execute((p) =>
                    {
                        // The clear colour is read from the current style each frame, so a style
                        // change only needs a redraw.
                        renderingContext.SetClearColor(
                            Styler.CurrentStyle.ViewportBG.Red,
                            Styler.CurrentStyle.ViewportBG.Green,
                            Styler.CurrentStyle.ViewportBG.Blue,
                            Styler.CurrentStyle.ViewportBG.Alpha);
                        return RenderingStep.PASSCODES.OK;
                    }
                )
                .Clear()
                .EnableDepthTest()
                .RenderModels(models);

            // Composites the shadow result over the main image with the dark grey apply colour.
            mainpass.ApplyShadows("shadows", ShadowSwitch, ShadowApplySettings);

            // Edges are multiplied in with black, so they show as dark lines; RenderCycle and the
            // placement step then run in that order.
            mainpass.ApplyEdges("edges", EdgeSwitch, RenderingPass.COMPOSITINGMETHODS.MULTIPLY, EdgeApplySettings)
                    .Execute(RenderCycle)
                    .Execute((p) =>
             {
                 // Scales the box to 1.10 times DP and moves it 0.05 times DP below P0; for DP
                 // (10,20,30) that is scale (11,22,33) and offset P0 minus (0.5,1,1.5).
                 boxmodel.Matrix.MakeScale(VoxelDataObject.DP * (1.10));
                 boxmodel.Matrix.SetTranslation(VoxelDataObject.P0 - VoxelDataObject.DP * 0.05);

                 // The slab keeps the box's X and Y size but is only 5% of DP.z thick, and sits a
                 // further 0.025 DP.z lower; for DP.z 30 it is 1.5 thick and drops 0.75 more.
                 boxBase.Matrix.MakeScale(
                     VoxelDataObject.DP.x * 1.10,
                     VoxelDataObject.DP.y * 1.10,
                     VoxelDataObject.DP.z * 0.05);
                 boxBase.Matrix.SetTranslation(
                     VoxelDataObject.P0 - VoxelDataObject.DP * 0.05 - CVector.Zaxis * VoxelDataObject.DP.z * 0.025);

                 // The light aims at the data centre and follows the camera at fixed angle
                 // offsets. Distance is one diagonal, near plane 0.001 diagonal and far plane 10
                 // diagonals, so a diagonal of 20 gives 20, 0.02 and 200.
                 light.Viewer.Tpoint = VoxelDataObject.Center;
                 light.Viewer.AngleXY = Camera.AngleXY-0.8;
                 light.Viewer.AngleZ = Camera.AngleZ+0.1;
                 light.Viewer.FovDeg = 80;
                 light.Viewer.Distance = VoxelDataObject.DP.Length * 1d;
                 light.Viewer.FarPlane = VoxelDataObject.DP.Length * 10d;
                 light.Viewer.NearPlane = VoxelDataObject.DP.Length * 0.001d;
                 // Copying the camera size keeps the light's aspect in step with the viewport.
                 light.Viewer.Width = Camera.Width;
                 light.Viewer.Height = Camera.Height;
                 light.Viewer.Update();
                 return RenderingStep.PASSCODES.OK;
             })
                    .Activate();

            // A background colour change in the style schedules a redraw through the handler
            // below.
            Styler.CurrentStyle.ViewportBG.PropertyChanged +=
                ViewportBG_PropertyChanged;
		}

        void ViewportBG_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the "Color" property triggers a redraw; other background properties are
            // ignored.
            if (e.PropertyName == "Color")
            {
                ScheduleRedraw();
            }
        }

        void clipPlaneGizmo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Equation")
            {
                RenderingContext.ClipPlane = clipPlaneGizmo.Equation;

            }
        }

		/// <summary>
		/// The flag lives on the rendering context, so every setter and mouse handler here shares
		/// it with the context.
		/// </summary>
		public bool NeedRedraw
		{
			get
			{
				return renderingContext.NeedRedraw;
			}
			set
			{
				renderingContext.NeedRedraw = value;
			}
		}

		public void ScheduleRedraw()
		{
			NeedRedraw = true;
		}

        //---------------------------------
        public bool IsBoxVisible
        {
        	get { return boxmodel.IsVisible; }
        	set {
			         // boxmodel's visibility is the stored value; the slab is always set to match
			         // it, and an unchanged value does nothing.
			         if (boxmodel.IsVisible != value)
			         {
                         ScheduleRedraw();
                         boxBase.IsVisible = value;
				         boxmodel.IsVisible = value;
				         NotifyPropertyChanged("IsBoxVisible");
			         }
        		}
        }
        //-------------------------------
		public UniformSettings ShadowSettings
		{
			get { return mShadowSettings; }
			set
			{
				// Compared by reference: calling Set on the current instance neither notifies nor
				// schedules a redraw.
				if (mShadowSettings != value)
				{
					mShadowSettings = value;
					NotifyPropertyChanged("ShadowSettings");
					ScheduleRedraw();
				}
			}
		}

        public UniformSettings EdgeSettings
		{
			get { return mEdgeSettings; }
			set
			{
				if (mEdgeSettings != value)
				{
					mEdgeSettings = value;
					NotifyPropertyChanged("EdgeSettings");
					ScheduleRedraw();
				}
			}
		}
        // --------------------------------
		public bool ShadowsEnabled
		{
			// Reads the switch directly, so it reflects the state of every pass sharing that
			// switch.
			get { return ShadowSwitch.IsActive; }
			set
			{
				if (ShadowSwitch.IsActive != value)
				{
					ShadowSwitch.IsActive = value;
					NotifyPropertyChanged("ShadowsEnabled");
					ScheduleRedraw();
				}
			}
		}
        // ------------------------------------
		public bool EdgesEnabled
		{
			get { return EdgeSwitch.IsActive; }
			set
			{
				if (EdgeSwitch.IsActive != value)
				{
					EdgeSwitch.IsActive = value;
					NotifyPropertyChanged("EdgesEnabled");
					ScheduleRedraw();
				}
			}
		}

        public void CenterView()
        {
            // Frames the data at 1.5 diagonals without touching the field of view, unlike
            // Recenter.
            Camera.Tpoint = VoxelDataObject.Center;
            Camera.Distance = VoxelDataObject.DP.Length * 1.5;
        }

        public void Render()
        {
	          MLRoot root = VoxelDataObject;
	          // The data object is updated before the passes run, so they draw its current state.
	          root.PreRenderUpdate();

            RenderingContext.RunRenderingPasses();
            
            // special rendering steps
            clipPlaneGizmo.Render(RenderingContext);
            
            // Texture and render state are reset after the passes and gizmo so the active tool
            // draws without leftover pass state.
            RenderingContext.DisableTexture();
            RenderingContext.ResetStates();

            CActiveTool.RenderCurrent(RenderingContext);

            RenderingContext.UseShader(null);
            // Depth test stays on but depth writes are off while the marker and axis lines are
            // drawn; writes are turned back on before picking.
            RenderingContext.DepthTest = true;
            RenderingContext.DepthMask = false;

            // A 0.1-sized wire cube marks the 3D point under the mouse, drawn only when the mouse
            // is over geometry.
            if (!Camera.IsMouseOnBackground)
            {
            	RenderingContext.Draw.PointSize(10.0);
            	RenderingContext.Draw.Color(0.0,0.0,0.0,1.0);
            	RenderingContext.PushModelMatrix(Camera.MouseMatrix);
            	RenderingContext.Draw.WireCubeCentered(new CVector(0,0,0),0.1);
                RenderingContext.PopModelMatrix();
            }

            // origin is now in actual data Origin
            RenderingContext.Draw.Color(0.0,0.0,0.0,1.0);
            // Axis lines start at the data centre on the floor plane Z0: black along X for length
            // DX, light blue along Y for length DY.
            RenderingContext.Draw.Line(new CVector(root.CenterX,root.CenterY,root.Z0),
                                       new CVector(root.CenterX+root.DX,root.CenterY,root.Z0));

            RenderingContext.Draw.Color(0.6, 0.8, 1.0, 1);
            RenderingContext.Draw.Line(new CVector(root.CenterX, root.CenterY, root.Z0),
                                       new CVector(root.CenterX, root.CenterY + root.DY, root.Z0));

            RenderingContext.DepthMask = true;

            Camera.PickMouseZ(Mouse2d.x, Mouse2d.y); //<- this calculated the mouse TargetPoint
            // Picks selectable objects within a 20x20 window around the last mouse position.
            RenderingContext.SelectionEngine.SUpdatePick(Mouse2d.x, Mouse2d.y,20,20,Camera);
            // Passes the camera's picked mouse point and depth to the viewport.
            Viewport.Mouse3D = Camera.Mouse3d;
            Viewport.MouseViewportZ = Camera.Mouse2d.z;

            // The overlay is drawn last, on top of everything else.
            RenderOverlay();
        }

        public virtual void RenderOverlay()
        {
            // Begin and end bracket the data object's own overlay drawing.
            Viewport.ViewOverlay.BeginRendering();
            VoxelDataObject.RenderOverlay(Viewport.ViewOverlay,renderingContext);
            Viewport.ViewOverlay.EndRendering();
        }

		//------------------ RenderCycle
		public RenderingStep.PASSCODES RenderCycle(RenderingPass _pass)
		{
		    // Does nothing but report OK; it runs in the main pass after the edges are applied.
		    return RenderingStep.PASSCODES.OK;
		}

		// ----------- Properties --------------
		public RenderingContext RenderingContext
		{
			get {
				return renderingContext;
			}
			set {
				// The redraw is scheduled on the new context, since ScheduleRedraw reads the field
				// just assigned.
				if ( renderingContext != value )
				{
					renderingContext = value;
					NotifyPropertyChanged("RenderingContext");
					ScheduleRedraw();
				}
			}
		}

		public MLRoot VoxelDataObject
		{
			get
			{
				return voxelDataObject;
			}
			set
			{
				if ( voxelDataObject != value)
				{
					voxelDataObject = value;
					NotifyPropertyChanged("VoxelDataObject");
					ScheduleRedraw();
				}
			}
		}

        /// <summary>
        /// Both follow whichever context is current, so replacing RenderingContext also changes the
        /// viewport and camera used here.
        /// </summary>
        public RenderingViewport Viewport { get { return RenderingContext.Viewport; } }
        public Viewer Camera { get { return RenderingContext.ViewportCamera; } }

        public void Recenter()
        {
            Camera.Tpoint = VoxelDataObject.Center;
            CVector dists = VoxelDataObject.DP;
            // Frames the data at 1.2 diagonals with a narrow 22 degree field of view.
            Camera.Distance = dists.Length * 1.20;
            Camera.FovDeg = 22;
        }
        //--------------------
        public double X0 { get { return VoxelDataObject.X0; } }
        public double Y0 { get { return VoxelDataObject.Y0; } }
        public double Z0 { get { return VoxelDataObject.Z0; } }
        public double X1 { get { return VoxelDataObject.X1; } }
        public double Y1 { get { return VoxelDataObject.Y1; } }
        public double Z1 { get { return VoxelDataObject.Z1; } }
        public CVector P0 { get { return new CVector(X0, Y0, Z0); } }
        public CVector P1 { get { return new CVector(X1, Y1, Z1); } }                

        public double Dx { get { return VoxelDataObject.DX;} }
        public double Dy { get { return VoxelDataObject.DY;} }
        public double Dz { get { return VoxelDataObject.DZ;} }

        /// <summary>
        /// Built from DX, DY and DZ rather than from DP.
        /// </summary>
        public CVector Diagonal { get { return new CVector(Dx, Dy, Dz); } }
        //-------------------

        public MLMasterStyler Styler { get { return MLMasterStyler.Styler; } }
        //-------------------
        // Events
        void Viewport_MouseWheel(object sender, ViewportMouseEventArgs e)
        {
            // A redraw is scheduled even when the tool consumes the wheel event.
            ScheduleRedraw();
            if (CActiveTool.MouseWheel(Camera, e))
            {
                return;
            }

			// Zoom is proportional to the current distance, e.g. a roll of 120 multiplies it by
			// 1.12. It is clamped at 0.001 so it never reaches zero or goes negative.
			Camera.Distance += Camera.Distance * e.WheelRoll * 0.001;
            if (Camera.Distance < 0.001)
                Camera.Distance = 0.001;
        }
        void Viewport_MouseMove(object sender, ViewportMouseEventArgs e)
        {
            ScheduleRedraw();

            // The difference is taken before the tool check, so Mouse2d and MouseDifference2d stay
            // current even for consumed moves.
            CVector2 pDiff = Mouse2d;

            Mouse2d = new CVector2(e.ViewportPoint.x, e.ViewportPoint.y);
            MouseDifference2d = Mouse2d - pDiff;

            if (CActiveTool.MouseMove(Camera, e))
            {
                return;
            }

            // If the selection engine takes the move or the mouse is captured, the camera does not
            // move.
            if (RenderingContext.SelectionEngine.SMouseMove(e, Camera)) { return; }
            if (Mouse.Captured != null) return;

            if (e.Button == ViewportMouseEventArgs.BUTTON.LEFT)
            {
                // Pans opposite to the drag, scaled by the eye's distance to the data centre; 100
                // pixels at distance 50 shifts the target by 10 units.
                Camera.Tpoint -= (Camera.VX*MouseDifference2d.x*0.002 +
                       Camera.VY*MouseDifference2d.y*0.002) *
                       Camera.Vpoint.DistanceTo(VoxelDataObject.Center);
            }
            if (e.Button == ViewportMouseEventArgs.BUTTON.RIGHT)
            {
                // Orbits by 0.01 per pixel, so a 100-pixel drag changes the angle by 1.
                Camera.AngleXY -= MouseDifference2d.x * 0.01;
                Camera.AngleZ -= MouseDifference2d.y * 0.01;
            }
            if (e.Button == ViewportMouseEventArgs.BUTTON.MIDDLE)
            {
                // Dolly scales the distance by 1 plus 0.01 per pixel; dragging up 50 pixels halves
                // it, with the same 0.001 floor as the wheel.
                double nd = Camera.Distance * (1 + MouseDifference2d.y * 0.01);
                if (nd < 0.001)
                    nd = 0.001;
                Camera.Distance = nd;
            }
        }

        void Viewport_MouseUp(object sender, ViewportMouseEventArgs e)
        {
            ScheduleRedraw();
            if (CActiveTool.MouseUp(Camera, e))
            {
                return;
            }

            RenderingContext.SelectionEngine.SMouseUp(e, Camera);
        }

        void Viewport_MouseDown(object sender, ViewportMouseEventArgs e)
        {
            ScheduleRedraw();
            // MouseDown2d is recorded only for presses the active tool does not consume.
            if (CActiveTool.MouseDown(Camera, e))
            {
                return;
            }

            MouseDown2d = Mouse2d;
            RenderingContext.SelectionEngine.SMouseDown(e, Camera);
        }
		
		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(String propertyName)
		{
			if (null != PropertyChanged)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }
}
