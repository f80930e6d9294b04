using System;
using System.Collections.Generic;
using CSerializer;

namespace MonolithLib
{
	/// <summary>
	/// A separable resampling kernel: Kernel(x) is the weight of a sample at distance x (in voxels),
	/// and is zero from Radius on. The base class is the "Default" kernel, plain linear
	/// interpolation. One instance of every kernel class in this assembly is kept in Prototypes,
	/// keyed by GUID, so a kernel can be listed in the UI and rebuilt from a file.
	/// </summary>
	public class MLResampleKernel : ICFileSerializable
	{
		public static Dictionary<Guid, MLResampleKernel> Prototypes = new Dictionary<Guid, MLResampleKernel>();

		static MLResampleKernel()
		{
			foreach (Type t in typeof(MLResampleKernel).Assembly.GetTypes())
			{
				if (t.IsAbstract || !typeof(MLResampleKernel).IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) == null)
					continue;
				MLResampleKernel k = (MLResampleKernel)Activator.CreateInstance(t);
				Prototypes[k.GUID] = k;
			}
		}

		/// <summary>
		/// A new kernel of the prototype's type for the GUID string, or null when no prototype has
		/// that GUID.
		/// </summary>
		public static T Instantiate<T>(string _guid) where T : MLResampleKernel
		{
			MLResampleKernel k;
			if (!Prototypes.TryGetValue(new Guid(_guid), out k)) return null;
			return k.Create<T>();
		}

		/// <summary>
		/// A new instance of this kernel's type, made by its parameterless constructor.
		/// </summary>
		public T Create<T>() where T : MLResampleKernel
		{
			return (T)Activator.CreateInstance(this.GetType());
		}

		public virtual double Radius { get { return 1; } set { } }

		public virtual string Name { get { return "Default"; } }
		public virtual Guid GUID { get { return new Guid("{6C1B7E53-2A4D-4F0B-9E61-3D8F5A2C7B10}"); } }

		/// <summary>
		/// The poles of the recursive prefilter that makes a smoothing kernel interpolate; null for
		/// kernels that interpolate as they are.
		/// </summary>
		public virtual double[] PreFilter { get { return null; } }

		public virtual double Kernel(double x)
		{
			x = Math.Abs(x);
			if (x < 1)
				return 1 - x;
			return 0;
		}

		public override string ToString()
		{
			return Name;
		}

		#region ICFileSerializable
		public virtual void Serialize(CRasterFileChunkGroup _parent)
		{
		}

		public virtual void DeSerialize(CRasterFileChunkGroup _parent)
		{
		}
		#endregion
	}

	//Linear: the base kernel's weights under a name of its own
	public class MLResampleKernelLinear : MLResampleKernel
	{
		public override string Name { get { return "Linear"; } }
		public override Guid GUID { get { return new Guid("{0E4F9C21-7B3A-4D55-8C2E-61A9D04B3F72}"); } }
	}

	//Cubic
	public class MLResampleKernelCubic : MLResampleKernel
	{
		public override double Radius { get { return 2; } set { } }

		public override string Name { get { return "Cubic"; } }
		public override Guid GUID { get { return new Guid("{A3D6E817-5C09-4B2F-A41D-9F7C26E05B83}"); } }

		public override double Kernel(double x)
		{
			x = Math.Abs(x);
			// Cubic convolution with a = -0.5 (Catmull-Rom): 1 at x = 0 and 0 at |x| = 1 and 2,
			// so samples pass through unchanged.
			if (x < 1)
			{
				return (1.5 * x - 2.5) * x * x + 1;
			}
			else if (x < 2)
			{
				return ((-0.5 * x + 2.5) * x - 4) * x + 2;
			}
			return 0;
		}
	}
}
