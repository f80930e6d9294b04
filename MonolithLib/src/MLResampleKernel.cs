/*
 * Defines interpolation kernels. Each is a subclass of MLResampleKernel that gives a 1D weight
 * Kernel(x) for the signed distance x between a sample point and a grid node, a support Radius, a
 * display Name and a fixed GUID. MLResampler builds 3D weights as products of these 1D values over
 * floor(2*Radius)+1 nodes per axis. Every kernel returns 0 for |x| beyond its radius, and most
 * fold x to |x| first. Three of them also expose a one-element PreFilter array.
 */
using System;
namespace MonolithLib
{
	//Cosine Kernel
	public class MLResampleKernelCosine : MLResampleKernel
	{
		/// <summary>
		/// The setter discards its value, so the radius is fixed by the class, as in every kernel
		/// here.
		/// </summary>
		public override double Radius { get { return 1; } set { } }
		public override double Kernel(double x)
		{
			x = Math.Abs(x);
			if(x < 1)
			{
				// Raised cosine: weight 1 at x = 0, 0.5 at |x| = 0.5, and falling smoothly to 0
				// with zero slope at |x| = 1.
				x = Math.Cos(x * Math.PI)*0.5 + 0.5;
				return x;
			}
			return 0;
		}

		public override string Name { get { return "Cosine"; } }
		/// <summary>
		/// A new Guid is parsed on each read, but always from the same literal, so
		/// MLResampler.DeSerialize can recreate this class from the stored string.
		/// </summary>
		public override Guid GUID { get { return new Guid("{94DFA0A2-3B6A-4E20-8AC5-2295D1F0FD2D}"); } }
	}

	//Lanczos2
	public class MLResampleKernelLanczos2 : MLResampleKernel
	{
		/// <summary>
		/// Dividing by (pi^2/2)*x^2 makes Kernel equal sinc(x)*sinc(x/2), where sinc(t) = sin(pi
		/// t)/(pi t).
		/// </summary>
		const double PIhalf = Math.PI / 2;
		const double PISQhalf = Math.PI * Math.PI / 2;


		public override double Radius { get { return 2; } set { } }

		public override string Name { get { return "Lanczos2"; } }
		public override Guid GUID { get { return new Guid("{50B098F5-7B80-4B29-900A-2B265B5312B3}"); } }


		public override double Kernel(double x)
		{
			if (-2 < x && x < 2)
			{
				// x = 0 is handled apart because the formula would give 0/0 there; its limit is 1.
				// At other integers sin(pi x) is 0, so every other grid node gets weight 0.
				if(x != 0)
					return Math.Sin(Math.PI * x) * Math.Sin(PIhalf * x) / (PISQhalf * x * x);
				return 1;
			}
			return 0;
		}
	}

	//Lanczos3
	public class MLResampleKernelLanczos3 : MLResampleKernel
	{
		const double PId3 = Math.PI / 3;
		const double PISQd3 = Math.PI * Math.PI / 3;


		public override double Radius { get { return 3; } set { } }

		public override string Name { get { return "Lanczos3"; } }
		public override Guid GUID { get { return new Guid("{1A58D42F-0840-4324-AD55-72442C6C522E}"); } }


		/// <summary>
		/// Same form as Lanczos2 with a = 3: sinc(x)*sinc(x/3). The expression is even, so no |x|
		/// fold is needed, and x = 0 returns the limit 1.
		/// </summary>
		public override double Kernel(double x)
		{
			if (-3 < x && x < 3)
			{
				if (x != 0)
					return Math.Sin(Math.PI * x) * Math.Sin(PId3 * x) / (PISQd3 * x * x);
				return 1;
			}
			return 0;
		}
	}

	//BSpline2
	public class MLResampleKernelBSpline2 : MLResampleKernel
	{
		/// <summary>
		/// Returned by PreFilter itself. The array is static, so every BSpline2 instance shares it.
		/// </summary>
		static double[] BSpline2Prefilter = { -0.1715728752538099 };
		public override double Radius { get { return 1.5; } set { } }

		public override string Name { get { return "BSpline2"; } }
		public override Guid GUID { get { return new Guid("{19FD8F62-28DB-4B58-9090-7C68C3F0FFE9}"); } }

		public override double[] PreFilter { get { return BSpline2Prefilter; } }


		public override double Kernel(double x)
		{
			x = Math.Abs(x);
			// Quadratic B-spline: at |x| = 0.5 both pieces give 0.5, so the curve is continuous.
			// Offsets 0 and ±1 weigh 0.75 and 0.125, summing to 1.
			if(x <= 0.5)
			{
				return 3.0/4-x*x;
			}
			else if(x < 1.5)
			{
				x = 1.5 - x;
				return x*x/2;
			}
			return 0;
		}
	}

	//Schaum2
	public class MLResampleKernelSchaum2 : MLResampleKernel
	{
		public override double Radius { get { return 1.5; } set { } }

		public override string Name { get { return "Schaum2"; } }
		public override Guid GUID { get { return new Guid("{E7ED1F4E-2FF9-4392-AABA-6EB6B5CA3D5F}"); } }

		public override double Kernel(double x)
		{
			x = Math.Abs(x);
			// Gives 1 at 0 and (1-3)*1/2+1 = 0 at |x| = 1, and is negative between 1 and 1.5. The
			// exact points 0.5 and 1.5 return their own constants instead of either formula.
			if (x < 0.5)
			{

				return 1 - x * x;
			}
			else if (x == 0.5)
			{
				return 0.5625;
			}
			else if (x < 1.5)
			{
				return (x - 3.0) * x / 2 + 1;
			}
			else if (x == 1.5)
			{
				return -0.0625;
			}
			return 0;
		}
	}

	//Schaum3
	public class MLResampleKernelSchaum3 : MLResampleKernel
	{
		public override double Radius { get { return 2; } set { } }

		public override string Name { get { return "Schaum3"; } }
		public override Guid GUID { get { return new Guid("{01B23723-EA03-46BB-AAE3-DEE1F7C3EFB4}"); } }

		public override double Kernel(double x)
		{
			x = Math.Abs(x);
			// Cubic pieces give 1 at 0 and 0 at both 1 and 2; for example ((-2+6)*2-11)*2/6+1 =
			// -1+1 = 0.
			if (x <= 1)
			{
				return ((x-2)*x-1)*x/2 + 1;
			}
			else if (x < 2)
			{
				return ((-x+6)*x-11)*x/6+1;
			}
			return 0;
		}
	}

	//BSpline3
	public class MLResampleKernelBSpline3 : MLResampleKernel
	{
		static double[] BSpline3Prefilter = { -0.2679491924311227 };
		public override double Radius { get { return 2; } set { } }

		public override string Name { get { return "BSpline3"; } }
		public override Guid GUID { get { return new Guid("{E3BEFC22-8A7B-4412-A431-BFBEDDF8B40D}"); } }

		public override double[] PreFilter { get { return BSpline3Prefilter; } }


		public override double Kernel(double x)
		{
			x = Math.Abs(x);
			// Cubic B-spline: 2/3 at 0 and 1/6 at |x| = 1 from either piece, so integer offsets
			// sum to 2/3 + 2/6 = 1.
			if (x < 1)
			{
				return (x/2-1)*x*x+4.0f/6.0f;
			}
			else if (x < 2)
			{
				x = 2 - x;
				return x*x*x/6;
			}
			return 0;
		}
	}

	//OMoms3
	public class MLResampleKernelOMoms3 : MLResampleKernel
	{
		static double[] OMoms3Prefilter = { -0.3441311542550502 };
		public override double Radius { get { return 2; } set { } }

		public override string Name { get { return "OMoms3"; } }
		public override Guid GUID { get { return new Guid("{C7A2454F-3549-4C78-9EB1-ED1B4D64EC35}"); } }

		public override double[] PreFilter { get { return OMoms3Prefilter; } }


		public override double Kernel(double x)
		{
			x = Math.Abs(x);
			// Weight is 26/42 at 0, and both pieces give 8/42 at |x| = 1, so integer offsets sum
			// to 26/42 + 2*8/42 = 1. The second piece reaches 0 at 2.
			if (x < 1)
			{
				return ((x / 2 - 1) * x +  1.0/14.0) *x + 26.0/42.0;
			}
			else if (x < 2)
			{
				return ((-x / 6 + 1) * x - 85.0 / 42.0) * x + 58.0/42.0;
			}
			return 0;
		}
	}

	//Bubbly
	public class MLResampleKernelBubbly : MLResampleKernel
	{
		public override double Radius { get { return 1; } set { } }
		public override double Kernel(double x)
		{
			x = Math.Abs(x);
			if (x < 1)
			{
				// Quarter cosine period: 1 at 0, about 0.707 at 0.5, and 0 at 1. Unlike Cosine,
				// its slope at |x| = 1 is not zero.
				return Math.Cos(x*Math.PI/2);
			}
			return 0;
		}

		public override string Name { get { return "Bubbly"; } }
		public override Guid GUID { get { return new Guid("{206583B8-39D7-4033-9666-8BF5FEFBFF48}"); } }
	}
	//Bubbly2
	public class MLResampleKernelBubbly2 : MLResampleKernel
	{
		public override double Radius { get { return 1; } set { } }
		public override double Kernel(double x)
		{
			x = Math.Abs(x);
			if (x < 1)
			{
				// Semicircle profile: 1 at 0, about 0.866 at 0.5, and 0 at 1. The x < 1 test keeps
				// the square root argument positive.
				return Math.Sqrt(1 - x*x);
			}
			return 0;
		}
		public override string Name { get { return "Bubbly2"; } }
		public override Guid GUID { get { return new Guid("{ADF9DF40-9395-49A4-877D-764DF8BEC7F9}"); } }
	}
}
