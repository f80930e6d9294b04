/*
 * Main WinForms window holding the OpenGL viewport. On load it builds the voxel root, which in
 * turn creates the WPF control windows, sets up the shader programs, and then drives drawing from
 * a 30 ms timer. Each tick calls Render, which draws the viewer between BeginRendering and
 * EndRendering and presents the frame. FormHasLoaded links the two: nothing is drawn until loading
 * has finished.
 */
using System;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;

using System.Windows;



using WinFormControlExtensions;

using MonolithCore;
using MonolithCoreWPFControls;
using GLGeometry;
using RenderingGeneric;

using MonolithLib;

namespace Monolith
{
	public partial class MonoForm : SimplerForm
	{
		public bool FormHasLoaded = false;
		public VoxelDataRoot Voxels;
		public MonolithCore.MLViewer Viewer;
		public GLRenderingContext GLContext;

		// GL control
		private OpenTK.GLControl glControl;

		private Timer RenderTimer = new Timer();
		
		
		public MonoForm() {
			InitializeComponent();
			Load += mainform_Load;

			FormClosing += mainform_FormClosing;
		}

		/// <summary>
		/// Exposed so VoxelDataRoot can build its GL rendering context on this control, and the
		/// overlay popup can track its screen position and size.
		/// </summary>
		public OpenTK.GLControl GLViewport
		{
			get { return glControl; }
		}



		private void mainform_Load(object sender, EventArgs e)
		{
						
			// Must run before VoxelDataRoot is constructed, because that constructor creates WPF
			// windows which need an Application and its merged styles.
			WPFResourceHelper.EnsureApplicationResources();
			
			Voxels = new VoxelDataRoot(VoxelImageLayout.SHAPE_MATERIALRATIO,this);

			Voxels.SetDimensions(41,2.1,2.1,2.1);
			
			GLContext = Voxels.Viewer.RenderingContext as GLRenderingContext;
			RenderingContext rc = Voxels.Viewer.RenderingContext;
			
			// Shaders are created only after the root exists, since the rendering context comes
			// from its viewer.
			Voxels.IsoSurface.Shader =  rc.CreateShader("isosurface");
			Voxels.IsoSurface.Shader.Initialize(Properties.Resources.isovs, Properties.Resources.isofs);
			
			// field shades
				 
			 Voxels.FieldTexture.VoxelShaders = new ShaderProgram[5];
			 // Both arrays use the same vertex source; index i in VoxelShadersSection holds the
			 // NoLight fragment variant matching index i in VoxelShaders, so the two arrays must
			 // stay the same length and order.
			 Voxels.FieldTexture.VoxelShadersSection = new ShaderProgram[5];
			
			 Voxels.FieldTexture.VoxelShaders[0] = rc.CreateShader("texture3d");
			 Voxels.FieldTexture.VoxelShaders[0].Initialize(Properties.Resources.cloudvs,Properties.Resources.cloudfs);
			
			 Voxels.FieldTexture.VoxelShaders[1] = rc.CreateShader("texture3dD");
			 Voxels.FieldTexture.VoxelShaders[1].Initialize(Properties.Resources.cloudvs,Properties.Resources.cloudfsD);
			
			 Voxels.FieldTexture.VoxelShaders[2] = rc.CreateShader("texture3dM");
			 Voxels.FieldTexture.VoxelShaders[2].Initialize(Properties.Resources.cloudvs,Properties.Resources.cloudfsM);
			
			 Voxels.FieldTexture.VoxelShaders[3] = rc.CreateShader("raster");
			 Voxels.FieldTexture.VoxelShaders[3].Initialize(Properties.Resources.cloudvs,Properties.Resources.cloudfsR);
			    
			 Voxels.FieldTexture.VoxelShaders[4] = rc.CreateShader("mask");
			 Voxels.FieldTexture.VoxelShaders[4].Initialize(Properties.Resources.cloudvs,Properties.Resources.cloudfsMask);
			  
			 Voxels.FieldTexture.VoxelShadersSection[0] = rc.CreateShader("texture3dNoLight");
			 Voxels.FieldTexture.VoxelShadersSection[0].Initialize(Properties.Resources.cloudvs,Properties.Resources.cloudfsNoLight);
			
			 Voxels.FieldTexture.VoxelShadersSection[1] = rc.CreateShader("texture3dNoLightD");
			 Voxels.FieldTexture.VoxelShadersSection[1].Initialize(Properties.Resources.cloudvs,Properties.Resources.cloudfsDNoLight);
			
			 Voxels.FieldTexture.VoxelShadersSection[2] = rc.CreateShader("texture3dNoLightM");
			 Voxels.FieldTexture.VoxelShadersSection[2].Initialize(Properties.Resources.cloudvs,Properties.Resources.cloudfsMNoLight);
			
			 Voxels.FieldTexture.VoxelShadersSection[3] = rc.CreateShader("texture3dNoLightRaster");
			 Voxels.FieldTexture.VoxelShadersSection[3].Initialize(Properties.Resources.cloudvs,Properties.Resources.cloudfsRNoLight);
			    
			 Voxels.FieldTexture.VoxelShadersSection[4] = rc.CreateShader("texture3dNoLightMask");
			 Voxels.FieldTexture.VoxelShadersSection[4].Initialize(Properties.Resources.cloudvs,Properties.Resources.cloudfsMaskNoLight);
			
							   
			// Called after every shader slot is filled, so post-initialization sees a complete
			// shader set.
			Voxels.PostInitialization();
	
			// A 30 ms interval gives at most about 33 render attempts per second; the WinForms
			// timer ticks on the UI thread, so Render never overlaps loading or itself.
			RenderTimer.Interval = 30;
			RenderTimer.Enabled = true;
			
			
			RenderTimer.Tick += RenderTimer_Tick;
			
			FormHasLoaded = true;
		}

		private void RenderTimer_Tick(object sender,EventArgs e)
		{
			Render();
		}

		private void mainform_FormClosing(object sender, FormClosingEventArgs e)
		{


		}

		private void Render()
		{
			// BeginRendering returning false skips the frame entirely, so EndRendering is only
			// reached after a successful begin.
			if (!FormHasLoaded || !GLContext.BeginRendering())
			{
				return; 
			}

	
			Voxels.Viewer.Render();
			
			// With a single buffer there is nothing to swap, so GL.Finish blocks until drawing
			// completes; otherwise the back buffer is presented.
			if(glControl.GraphicsMode.Buffers == 1)
		  		GL.Finish();
			else
				glControl.SwapBuffers();

			GLContext.EndRendering();
		}




		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

	
	}
}
