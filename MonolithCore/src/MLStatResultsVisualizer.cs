/*
 * Turns MLStatica solver results into something visible, either by recoloring voxel images or by
 * drawing solver nodes as sprites. The base class keeps shared static shaders, created on the
 * first PushShader call; its Render pushes the shader, draws the volume sprite with the complete
 * matrix, then pops it. Each subclass adds one prototype of itself to the shared collection from
 * its static constructor, which runs only when that subclass is first used. Update overrides write
 * each voxel's color into ColorImage and a scalar into ColorImage2's alpha, then flag both images
 * as changed. The deflection variant instead overrides Render to draw displaced nodes.
 */
using CGeometrica;
namespace MonolithCore
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using RenderingGeneric;
    using MonolithLib;

    public class MLStatResultsVisualizer : VoxelObject
    {

		/// <summary>
		/// Gets one prototype per subclass from that subclass's static constructor, so a subclass
		/// appears here only after its type has first been used.
		/// </summary>
		public static ObservableCollection<MLStatResultsVisualizer> SVisualizerPrototypes = new ObservableCollection<MLStatResultsVisualizer>();

		/// <summary>
		/// Static, so every visualizer instance shares one compiled program, built from embedded
		/// resources by the first PushShader call.
		/// </summary>
		protected static ShaderProgram statShader;
		protected static ShaderProgram statShaderLight;

        public override Guid GUID
        {
            get
            {
                return new Guid("{749F3CEC-8A05-45EB-946F-45FC6C758799}");
            }
        }
        public override string TypeName
        {
            get
            {
                return "Statica Visualizer";
            }
        }
        public override bool HasUI
        {
            get
            {
                return false;
            }
        }
        public override string Description
        {
            get
            {
                return "Statica Visualizer";
            }
        }

		/// <summary>
		/// Returns null until PushShader has run once; overriding it does not change what
		/// PushShader pushes, since that reads the field directly.
		/// </summary>
		public virtual ShaderProgram StatShader
		{
			get
			{
				return statShader;
			}
		}

		public virtual ShaderProgram StatShaderLight
		{
			get
			{
				return statShaderLight;
			}
		}

        public override bool AppearsInUI
        {
            get
            {
                return false;
            }
        }

		public virtual void PushShader(MLStatica statica, RenderingContext rc)
		{
			// Only statShader is tested, but both programs are created together here, so
			// statShaderLight is null exactly when statShader is.
			if(statShader == null)
			{
				statShader = rc.CreateShader("statica", MonolithCore.Properties.Resources.stat, MonolithCore.Properties.Resources.stat_vs, MonolithCore.Properties.Resources.stat_fs);
				statShaderLight = rc.CreateShader("staticaLight", MonolithCore.Properties.Resources.statlight, MonolithCore.Properties.Resources.statlight_vs, MonolithCore.Properties.Resources.statlight_fs);
			}
			rc.PushShader(statShader);
		}

		/// <summary>
		/// Must follow a matching PushShader on the same context, or the context's shader stack
		/// gets out of balance.
		/// </summary>
		public virtual void PopShader(MLStatica statica, RenderingContext rc)
		{
			rc.PopShader();
		}

		/// <summary>
		/// Draws with the pushed shader in force; the shader is popped only after the volume sprite
		/// has been drawn.
		/// </summary>
		public virtual void Render(MLStatica statica, RenderingContext rc)
		{
			PushShader(statica, rc);

			statica.VolumeSprite.Render(rc, statica.TCompleteMatrix);

			PopShader(statica, rc);
		}

		/// <summary>
		/// The base class writes nothing, so ColorImage and ColorImage2 keep whatever was last
		/// written to them.
		/// </summary>
		public virtual void Update(MLStatica statica)
		{
		}
    }

	public class MLStatResultsVisualizerDensity : MLStatResultsVisualizer
	{
		static MLStatResultsVisualizerDensity()
		{
			SVisualizerPrototypes.Add(new MLStatResultsVisualizerDensity());
		}

        public override Guid GUID
        {
            get
            {
                return new Guid("{65566AB4-6121-4924-A971-CA6930384786}");
            }
        }
        public override string TypeName
        {
            get
            {
                return "Density";
            }
        }
        public override bool HasUI
        {
            get
            {
                return true;
            }
        }
        public override string Description
        {
            get
            {
                return "Density Visualizer";
            }
        }
        public override bool AppearsInUI
        {
            get
            {
                return true;
            }
        }

		public override void Update(MLStatica statica)
		{
			// The loop runs over ColorImage's red channel length, so every other array read or
			// written here must have at least that many entries.
			double[] ar = statica.ColorImage.GetChannel(VoxelImageLayout.REDCHANNEL).Data;
			double[] ag = statica.ColorImage.GetChannel(VoxelImageLayout.GREENCHANNEL).Data;
			double[] ab = statica.ColorImage.GetChannel(VoxelImageLayout.BLUECHANNEL).Data;
			double[] aa = statica.ColorImage.GetChannel(VoxelImageLayout.ALPHACHANNEL).Data;
			double[] br = statica.ColorImage2.GetChannel(VoxelImageLayout.REDCHANNEL).Data;
			double[] bg = statica.ColorImage2.GetChannel(VoxelImageLayout.GREENCHANNEL).Data;
			double[] bb = statica.ColorImage2.GetChannel(VoxelImageLayout.BLUECHANNEL).Data;
			double[] ba = statica.ColorImage2.GetChannel(VoxelImageLayout.ALPHACHANNEL).Data;

			double[] data = statica.ResultsImage.GetChannel(MLStatica.DENSITYCHANNEL).Data;

			for(int i = 0; i < ar.Length; i++)
			{
				// The raw density goes to the color maps without normalization, so the maps
				// receive the density values as they are.
				double v  = data[i];
				ar[i] = statica.RedMap.ValueAt(v);
				ag[i] = statica.GreenMap.ValueAt(v);
				ab[i] = statica.BlueMap.ValueAt(v);
				aa[i] = statica.AlphaMap.ValueAt(v);

				// ColorImage2 carries density in its alpha channel for every visualizer in this
				// file that writes colors.
				ba[i] = v;
			}

			// Marks both images as changed after all writes, so their consumers pick up the new
			// voxels.
			statica.ColorImage.VoxelsChanged();
			statica.ColorImage2.VoxelsChanged();
		}

	}

	public class MLStatResultsVisualizerVonMisesStress : MLStatResultsVisualizer
	{
		static MLStatResultsVisualizerVonMisesStress()
		{
			SVisualizerPrototypes.Add(new MLStatResultsVisualizerVonMisesStress());
		}

		public override Guid GUID
		{
			get
			{
				return new Guid("{D24CD882-F959-4CC6-9C47-672CE6802D84}");
			}
		}
		public override string TypeName
		{
			get
			{
				return "VonMises Stress";
			}
		}
		public override bool HasUI
		{
			get
			{
				return true;
			}
		}
		public override string Description
		{
			get
			{
				return "VonMises Stress";
			}
		}
		public override bool AppearsInUI
		{
			get
			{
				return true;
			}
		}

		public override void Update(MLStatica statica)
		{
			double[] ar = statica.ColorImage.GetChannel(VoxelImageLayout.REDCHANNEL).Data;
			double[] ag = statica.ColorImage.GetChannel(VoxelImageLayout.GREENCHANNEL).Data;
			double[] ab = statica.ColorImage.GetChannel(VoxelImageLayout.BLUECHANNEL).Data;
			double[] aa = statica.ColorImage.GetChannel(VoxelImageLayout.ALPHACHANNEL).Data;
			double[] br = statica.ColorImage2.GetChannel(VoxelImageLayout.REDCHANNEL).Data;
			double[] bg = statica.ColorImage2.GetChannel(VoxelImageLayout.GREENCHANNEL).Data;
			double[] bb = statica.ColorImage2.GetChannel(VoxelImageLayout.BLUECHANNEL).Data;
			double[] ba = statica.ColorImage2.GetChannel(VoxelImageLayout.ALPHACHANNEL).Data;

			double[] vmdata = statica.ResultsImage.GetChannel(MLStatica.VONMISESCHANNEL).Data;
			double[] densitydata = statica.ResultsImage.GetChannel(MLStatica.DENSITYCHANNEL).Data;

			// Holds the reciprocal of the stress range, or 0 if Max equals Min, which maps every
			// voxel to 0. Example: Min 10, Max 50 gives r = 1/40, so a voxel at 30 becomes 0.5.
			double r = statica.MaxStress - statica.MinStress;
			if(r != 0)
				r = 1.0 / r;

			for (int i = 0; i < ar.Length; i++)
			{
				// Stresses outside MinStress..MaxStress give values below 0 or above 1, which are
				// passed to the maps unchanged.
				double v = (vmdata[i] - statica.MinStress) * r;
				ar[i] = statica.RedMap.ValueAt(v);
				ag[i] = statica.GreenMap.ValueAt(v);
				ab[i] = statica.BlueMap.ValueAt(v);
				aa[i] = statica.AlphaMap.ValueAt(v);

				ba[i] = densitydata[i];
			}

			statica.ColorImage.VoxelsChanged();
			statica.ColorImage2.VoxelsChanged();
		}
	}

	public class MLStatResultsVisualizerPrincipalStress : MLStatResultsVisualizer
	{
		static MLStatResultsVisualizerPrincipalStress()
		{
			SVisualizerPrototypes.Add(new MLStatResultsVisualizerPrincipalStress());
		}

		public override Guid GUID
		{
			get
			{
				return new Guid("{4E518D61-2C78-4987-B55C-10A13AFA9994}");
			}
		}
		public override string TypeName
		{
			get
			{
				return "Principal Stresses";
			}
		}
		public override bool HasUI
		{
			get
			{
				return true;
			}
		}
		public override string Description
		{
			get
			{
				return "Principal Stresses";
			}
		}
		public override bool AppearsInUI
		{
			get
			{
				return true;
			}
		}

		public override void Update(MLStatica statica)
		{
			double[] ar = statica.ColorImage.GetChannel(VoxelImageLayout.REDCHANNEL).Data;
			double[] ag = statica.ColorImage.GetChannel(VoxelImageLayout.GREENCHANNEL).Data;
			double[] ab = statica.ColorImage.GetChannel(VoxelImageLayout.BLUECHANNEL).Data;
			double[] aa = statica.ColorImage.GetChannel(VoxelImageLayout.ALPHACHANNEL).Data;
			double[] br = statica.ColorImage2.GetChannel(VoxelImageLayout.REDCHANNEL).Data;
			double[] bg = statica.ColorImage2.GetChannel(VoxelImageLayout.GREENCHANNEL).Data;
			double[] bb = statica.ColorImage2.GetChannel(VoxelImageLayout.BLUECHANNEL).Data;
			double[] ba = statica.ColorImage2.GetChannel(VoxelImageLayout.ALPHACHANNEL).Data;

			double[] data1 = statica.ResultsImage.GetChannel(MLStatica.PSTRESS1CHANNEL).Data;
			double[] data2 = statica.ResultsImage.GetChannel(MLStatica.PSTRESS2CHANNEL).Data;
			double[] data3 = statica.ResultsImage.GetChannel(MLStatica.PSTRESS3CHANNEL).Data;
			double[] vmdata = statica.ResultsImage.GetChannel(MLStatica.VONMISESCHANNEL).Data;
			double[] densitydata = statica.ResultsImage.GetChannel(MLStatica.DENSITYCHANNEL).Data;

			double r1 = statica.MaxStress - statica.MinStress;
			if (r1 != 0)
				r1 = 1.0 / r1;

			// Dividing the sum of the three principal stresses by 3·MaxStress gives their mean
			// relative to MaxStress. If MaxStress is 0, r2 stays 0 and every voxel comes out gray
			// (0.5).
			double r2 = 0;
			if (statica.MaxStress != 0)
				r2 = 1 / (statica.MaxStress * 3);

			double _v;
			double _vmd;
			double _md;

			for (int i = 0; i < ar.Length; i++)
			{
				// Example: MaxStress 100 and principal stresses 60, 30, -30 give a sum of 60 and
				// r2 = 1/300, so _v = 0.2, red 0.3, and green and blue 0.7.
				_v = (data1[i] + data2[i] + data3[i])* r2;
				_vmd = vmdata[i];
				_md = statica.MinStress;
				// A positive mean stress shifts toward cyan and a negative one toward red. Nothing
				// is clamped, so once |_v| is above 0.5 the channels leave 0..1.
				ar[i] = 0.5 - _v;
				ag[i] = 0.5 + _v;
				ab[i] = 0.5 + _v;
				// Opacity follows the von Mises stress, normalized in the same way as in the von
				// Mises visualizer.
				aa[i] = statica.AlphaMap.ValueAt((vmdata[i] - statica.MinStress) * r1);

				ba[i] = densitydata[i];
			}

			// Both images are flagged, since ColorImage2 alpha is also written in the loop.
			statica.ColorImage.VoxelsChanged();
			statica.ColorImage2.VoxelsChanged();
		}
	}

	public class MLStatResultsVisualizerDeflection : MLStatResultsVisualizer
	{
		/// <summary>
		/// User-set scale on node displacement; it starts at 0, so nodes are drawn at rest until it
		/// is changed.
		/// </summary>
		protected double deflection;

		static MLStatResultsVisualizerDeflection()
		{
			SVisualizerPrototypes.Add(new MLStatResultsVisualizerDeflection());
		}

        public override Guid GUID
        {
            get
            {
                return new Guid("{74D40F95-F527-4F42-9CF8-E6509028844B}");
            }
        }
        public override string TypeName
        {
            get
            {
                return "Deflection";
            }
        }
        public override bool HasUI
        {
            get
            {
                return true;
            }
        }
        public override string Description
        {
            get
            {
                return "Deflection";
            }
        }
        public override bool AppearsInUI
        {
            get
            {
                return true;
            }
        }

		public double Deflection
		{
			get
			{
				return deflection;
			}
			// Render reads this value on every frame, so the setter only has to schedule a redraw.
			set
			{
				deflection = value;
				NotifyPropertyChanged("Deflection");
				RenderingContext.SScheduleRedraw();
			}
		}

		public double DotSize
		{
			get
			{
				return dotSize;
			}
			set
			{
				dotSize = value;
				NotifyPropertyChanged("DotSize");
				RenderingContext.SScheduleRedraw();
			}
		}

		/// <summary>
		/// Empty because nothing is precomputed into images here; Render reads the node data
		/// directly.
		/// </summary>
		public override void Update(MLStatica statica)
		{
		}

		public override void Render(MLStatica statica, RenderingContext rc)
		{
			// The user's dot size is measured in solver element sizes.
			double dotSize = this.dotSize * statica.StatSystem.ElementSize;
			double deflection2 = statica.StatSystem.MaxDeflection;
			if (deflection2 != 0)
			{
				// Scaled so that when Deflection is 1, the largest displacement spans 0.4 of DP's
				// length. Example: DP length 100, MaxDeflection 0.5 gives 80, so a node displaced
				// by 0.5 moves 40. A MaxDeflection of 0 leaves the factor at 0.
				deflection2 = this.deflection * statica.InputImage.DP.Length * 0.4 / deflection2;
			}

			// Depth testing is turned off so nodes are drawn over the volume; the saved state is
			// restored at the end.
			bool dt = rc.DepthTest;
			rc.DepthTest = false;

			CVector4 color = new CVector4(1, 1, 1, 1);
			rc.PushModelMatrix(statica.TCompleteMatrix);
			rc.Draw.BeginSprites(dotSize, rc.BlurPointTexture);
			foreach(var kvp in statica.StatSystem.Nodes)
			{
				// Uses the volume sprite's iso window, so only nodes whose density lies within
				// IsoValue1..IsoValue2 are drawn.
				if (kvp.Value.Density < statica.VolumeSprite.IsoValue1 || kvp.Value.Density > statica.VolumeSprite.IsoValue2)
					continue;
				// Dots are black; their opacity is the node density times the sprite's
				// Transparency.
				color.x = color.y = color.z = 0;
				color.w = kvp.Value.Density * statica.VolumeSprite.Transparency;
				// Only the rest position p is multiplied by the constant; the displacement u is
				// scaled only by deflection2.
				rc.Draw.SpriteInstance(kvp.Value.p * (1000 / 25.4) + kvp.Value.u * deflection2, color);
			}
			// Closes the sprite batch and the model matrix pushed above, in reverse order.
			rc.Draw.EndSprite();
			rc.PopModelMatrix();

			rc.DepthTest = dt;
		}

		/// <summary>
		/// Default of 2 element sizes, applied in Render.
		/// </summary>
		protected double dotSize = 2;
	}
}
