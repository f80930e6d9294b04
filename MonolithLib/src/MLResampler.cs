/*
 * Resamples voxel data by separable convolution with a selectable MLResampleKernel. Setting Kernel
 * also sizes the per-axis tap count and the three shared weight buffers. Each ReSample overload
 * maps target points into source index space and starts its taps at ceil(coordinate - Radius). It
 * then fills one weight buffer per axis and sums the source samples times the product of the three
 * weights. Taps outside the source wrap around when PeriodicBC is set and read OutValue otherwise.
 * NormalizeKernel divides by the total weight, and Serialize/DeSerialize store the flags plus the
 * kernel, which is recreated from its GUID.
 */
using System;
using System.Collections.Generic;
using CGeometrica;
using CSerializer;

namespace MonolithLib
{
	public class MLResampler : VObjectNotifySerializeBase
	{
		/// <summary>
		/// Lists the registered kernel prototypes. Assigning one to Kernel stores what its Create
		/// call returns, not the prototype itself.
		/// </summary>
		static public IEnumerable<MLResampleKernel> Kernels { get { return MLResampleKernel.Prototypes.Values; } }

		protected MLResampleKernel kernel = new MLResampleKernel();
		public MLResampleKernel Kernel
		{
			get { return kernel; }
			set
			{
				if (value == null)
					return;
				kernel = value.Create<MLResampleKernel>();
				// One tap per integer node that can lie within Radius of a point: r = 2 gives 5
				// taps, r = 1.5 gives 4, and r = 3 gives 7, which grows the buffers past their
				// initial size of 5.
				KernelWidth = (int)Math.Floor(2 * kernel.Radius) + 1;
				NotifyPropertyChanged("Kernel");
			}
		}

		[CFileSerializableAttr]
		protected bool normalizeKernel = false;
		public bool NormalizeKernel
		{
			get { return normalizeKernel; }
			set
			{
				normalizeKernel = value;
				NotifyPropertyChanged("NormalizeKernel");
			}
		}

		/// <summary>
		/// Value for taps outside the source when PeriodicBC is false. The mask sampler uses 0
		/// there instead.
		/// </summary>
		[CFileSerializableAttr]
		protected double outValue = 0;
		public double OutValue
		{
			get { return outValue; }
			set
			{
				outValue = value;
				NotifyPropertyChanged("OutValue");
			}
		}

		[CFileSerializableAttr]
		protected bool periodicBC = false;
		public bool PeriodicBC
		{
			get { return periodicBC; }
			set
			{
				periodicBC = value;
				NotifyPropertyChanged("PeriodicBC");
			}
		}

		/// <summary>
		/// Starts at 5 to match the initial buffers. It is kept in step with the kernel only by the
		/// Kernel setter and DeSerialize.
		/// </summary>
		protected int kernelWidth = 5;
		protected int KernelWidth
		{
			get { return kernelWidth; }
			set
			{
				kernelWidth = value;
				// Buffers only grow, so after a wide kernel they stay longer than kernelWidth. The
				// loops read just the first kernelWidth entries.
				if(kernelWidth > KernelXBuf.Length)
				{
					KernelXBuf = new double[kernelWidth];
					KernelYBuf = new double[kernelWidth];
					KernelZBuf = new double[kernelWidth];
				}
			}
		}

		/// <summary>
		/// Per-axis weights for the current point, shared by all ReSample overloads. An instance
		/// must therefore run one ReSample at a time.
		/// </summary>
		double[] KernelXBuf = new double[5];
		double[] KernelYBuf = new double[5];
		double[] KernelZBuf = new double[5];


		/// <summary>
		/// Visits each dst voxel in x-fastest order, matching the k*Rx*Ry + j*Rx + i layout of
		/// Data, and maps its world point through m into src index space. mat must therefore map
		/// dst world coordinates to src world coordinates, because m then subtracts the src origin
		/// and divides by the src spacing.
		/// </summary>
		public virtual void ReSample(VoxelChannel dst, VoxelChannel src, CMatrix mat, VoxelCompositionFunction f, VoxelChannel _mask)
		{
			double SrcX0 = src.X0;
			double SrcY0 = src.Y0;
			double SrcZ0 = src.Z0;
			double SrcDDXinv = 1.0 / src.DDX;
			double SrcDDYinv = 1.0 / src.DDY;
			double SrcDDZinv = 1.0 / src.DDZ;

			double DstX0 = dst.X0;
			double DstY0 = dst.Y0;
			double DstZ0 = dst.Z0;
			double DstDDX = dst.DDX;
			double DstDDY = dst.DDY;
			double DstDDZ = dst.DDZ;
			//this matrix maps from dst voxel coordinates to src voxel coordinates
			CMatrix m = CMatrix.ScaleTransform(SrcDDXinv, SrcDDYinv, SrcDDZinv)
				* CMatrix.TranslateTransform(-SrcX0, -SrcY0, -SrcZ0) * mat;

			//радиус ядра интерполяции
			double r = Kernel.Radius;

				// Source strides: the flat index is k*SrcRXY + j*Rx + i.
				int SrcRXY = src.Rx * src.Ry;
				double[] Sdata = src.Data;
				double[] Ddata = dst.Data;
				CVector p = new CVector();
			#region outer function
				GetSampleDelegate outerf = null;
				// The sampler is chosen once per call, so the tap loops never test PeriodicBC.
				if (periodicBC)
				{
					// Taps that fall outside src wrap around to the opposite side of src.
					if (outerf == null) outerf = (int _i, int _j, int _k) => 
							Sdata[Wrap(_k, src.Rz) * SrcRXY + Wrap(_j, src.Ry) * src.Rx + Wrap(_i, src.Rx)];
				}
				else
				{
					// Out-of-range taps read outValue, so a nonzero OutValue blends the border
					// toward that constant.
					if (outerf == null) outerf = (int _i, int _j, int _k) =>
							(0 <= _i && _i < src.Rx && 0 <= _j && _j < src.Ry && 0 <= _k && _k < src.Rz)
							? Sdata[_k * SrcRXY + _j * src.Rx + _i] : outValue;
				}
			#endregion

			#region БЕЗ маски
			//interpolate summ case
			#region no normalize
			if (_mask == null)
			if (!normalizeKernel)
			{
				int di=0;
				for(int dk=0; dk < dst.Rz; ++dk)
				{
					p.z = DstZ0 + dk * DstDDZ;
					for(int dj=0; dj < dst.Ry; ++dj)
					{
						p.y = DstY0 + dj * DstDDY;
						for (int di_=0; di_ < dst.Rx; ++di_)
						{
							p.x = DstX0 + di_ * DstDDX;
							CVector pp = m.TransformPoint(p);

							// First tap is at ceil(pp.x - r). For pp.x = 2.3 and r = 2, fi = 1 and
							// taps 1..5 sit at distances 1.3, 0.3, -0.7, -1.7 and -2.7; the last
							// gives weight 0.
							int fi = (int)Math.Ceiling(pp.x - r);
							int fj = (int)Math.Ceiling(pp.y - r);
							int fk = (int)Math.Ceiling(pp.z - r);

							double sum = 0;

							// Separable weights: 3*kernelWidth kernel calls per voxel, reused
							// across the kernelWidth^3 taps below.
							for (int q = 0; q < kernelWidth; ++q)
							{
								KernelXBuf[q] = kernel.Kernel(pp.x - (fi + q));
								KernelYBuf[q] = kernel.Kernel(pp.y - (fj + q));
								KernelZBuf[q] = kernel.Kernel(pp.z - (fk + q));
							}

							for (int _k = 0; _k < kernelWidth; ++_k)
							{
								int k = fk + _k;
								for (int _j=0; _j < kernelWidth; ++_j)
								{
									int j = fj + _j;
									for (int _i = 0; _i < kernelWidth; ++_i)
									{
										int i = fi + _i;
										sum += outerf(i, j, k) * KernelXBuf[_i] * KernelYBuf[_j] * KernelZBuf[_k];
									}
								}
							}

							// f receives the current dst value too, so what dst held before the
							// call takes part in the result.
							Ddata[di] = f.Apply(sum, Ddata[di]);
							++di;
						}
					}
				}
			}
			//interpolate average case
			else
			{
				int di = 0;
				for (int dk = 0; dk < dst.Rz; ++dk)
				{
					p.z = DstZ0 + dk * DstDDZ;
					for (int dj = 0; dj < dst.Ry; ++dj)
					{
						p.y = DstY0 + dj * DstDDY;
						for (int di_ = 0; di_ < dst.Rx; ++di_)
						{
							p.x = DstX0 + di_ * DstDDX;
							CVector pp = m.TransformPoint(p);


							int fi = (int)Math.Ceiling(pp.x - r);
							int fj = (int)Math.Ceiling(pp.y - r);
							int fk = (int)Math.Ceiling(pp.z - r);

							double sum = 0, sumw = 0;

							for (int q = 0; q < kernelWidth; ++q)
							{
								KernelXBuf[q] = kernel.Kernel(pp.x - (fi + q));
								KernelYBuf[q] = kernel.Kernel(pp.y - (fj + q));
								KernelZBuf[q] = kernel.Kernel(pp.z - (fk + q));
							}
							double da;
							for (int _k = 0; _k < kernelWidth; ++_k)
							{
								int k = fk + _k;
								for (int _j = 0; _j < kernelWidth; ++_j)
								{
									int j = fj + _j;
									for (int _i = 0; _i < kernelWidth; ++_i)
									{
										int i = fi + _i;

										da = KernelXBuf[_i] * KernelYBuf[_j] * KernelZBuf[_k];
										sum += outerf(i, j, k) * da;
										sumw += da;
									}
								}
							}

							// Dividing by sumw makes the weights sum to 1, so a constant input
							// stays constant. If every weight is 0, the double division yields NaN
							// or infinity instead of throwing.
							Ddata[di] = f.Apply(sum / sumw, Ddata[di]);
							++di;
						}
					}
				}
			}
			#endregion
			#endregion
			
			#region С маской
			else
			{
				#region inner function
					// Reached only with a mask. Mdata is indexed with src strides, so the mask
					// must have src's dimensions; outside src it reads 0 unless PeriodicBC wraps.
					GetSampleDelegate innerf = null;
					double[] Mdata = _mask.Data;
					if (periodicBC)
					{
						// Outside src the mask is read with wrapped indices, like the samples.
						if (innerf == null) innerf = (int _i, int _j, int _k) =>
								Mdata[Wrap(_k, src.Rz) * SrcRXY + Wrap(_j, src.Ry) * src.Rx + Wrap(_i, src.Rx)];
					}
					else
					{
						if (innerf == null) innerf = (int _i, int _j, int _k) =>
								(0 <= _i && _i < src.Rx && 0 <= _j && _j < src.Ry && 0 <= _k && _k < src.Rz)
								? Mdata[_k * SrcRXY + _j * src.Rx + _i] : 0;
					}
				#endregion
				#region no normalize
				if (!normalizeKernel)
				{
					int di = 0;
					for (int dk = 0; dk < dst.Rz; ++dk)
					{
						p.z = DstZ0 + dk * DstDDZ;
						for (int dj = 0; dj < dst.Ry; ++dj)
						{
							p.y = DstY0 + dj * DstDDY;
							for (int di_ = 0; di_ < dst.Rx; ++di_)
							{
								p.x = DstX0 + di_ * DstDDX;
								CVector pp = m.TransformPoint(p);

								int fi = (int)Math.Ceiling(pp.x - r);
								int fj = (int)Math.Ceiling(pp.y - r);
								int fk = (int)Math.Ceiling(pp.z - r);

								double sum = 0, avg = 0;

								for (int q = 0; q < kernelWidth; ++q)
								{
									KernelXBuf[q] = kernel.Kernel(pp.x - (fi + q));
									KernelYBuf[q] = kernel.Kernel(pp.y - (fj + q));
									KernelZBuf[q] = kernel.Kernel(pp.z - (fk + q));
								}
								double da;
								for (int _k = 0; _k < kernelWidth; ++_k)
								{
									int k = fk + _k;
									for (int _j = 0; _j < kernelWidth; ++_j)
									{
										int j = fj + _j;
										for (int _i = 0; _i < kernelWidth; ++_i)
										{
											int i = fi + _i;

											da = KernelXBuf[_i] * KernelYBuf[_j] * KernelZBuf[_k];
											sum += outerf(i, j, k) * da;
											// avg is the mask interpolated with the same weights.
											// It is passed to f as a third argument next to the
											// sample sum.
											avg += innerf(i, j, k) * da;
										}
									}
								}

								Ddata[di] = f.Apply(sum, Ddata[di], avg);
								++di;
							}
						}
					}
				}
				//interpolate average case
				else
				{
					int di = 0;
					for (int dk = 0; dk < dst.Rz; ++dk)
					{
						p.z = DstZ0 + dk * DstDDZ;
						for (int dj = 0; dj < dst.Ry; ++dj)
						{
							p.y = DstY0 + dj * DstDDY;
							for (int di_ = 0; di_ < dst.Rx; ++di_)
							{
								p.x = DstX0 + di_ * DstDDX;
								CVector pp = m.TransformPoint(p);


								int fi = (int)Math.Ceiling(pp.x - r);
								int fj = (int)Math.Ceiling(pp.y - r);
								int fk = (int)Math.Ceiling(pp.z - r);

								double sum = 0, avg = 0, summ = 0;

								for (int q = 0; q < kernelWidth; ++q)
								{
									KernelXBuf[q] = kernel.Kernel(pp.x - (fi + q));
									KernelYBuf[q] = kernel.Kernel(pp.y - (fj + q));
									KernelZBuf[q] = kernel.Kernel(pp.z - (fk + q));
								}
								double da;
								for (int _k = 0; _k < kernelWidth; ++_k)
								{
									int k = fk + _k;
									for (int _j = 0; _j < kernelWidth; ++_j)
									{
										int j = fj + _j;
										for (int _i = 0; _i < kernelWidth; ++_i)
										{
											int i = fi + _i;
											da = KernelXBuf[_i] * KernelYBuf[_j] * KernelZBuf[_k];

											sum += outerf(i, j, k) * da;
											avg += innerf(i, j, k) * da;

											summ += da;
										}
									}
								}

								// The sample sum and the mask sum are both divided by the same
								// weight total, summ.
								Ddata[di] = f.Apply(sum / summ, Ddata[di], avg / summ);
								++di;
							}
						}
					}
				}
				#endregion
			}
			#endregion
			
		}

		/// <summary>
		/// Point-list variant: P holds positions already in src index space, one per Dest entry,
		/// and P needs at least Dest.Length entries. Results overwrite Dest; no composition
		/// function is applied.
		/// </summary>
		public virtual void ReSample(double[] Dest, double[] Src, int SrcRX, int SrcRY, int SrcRZ, CVector[] P)
		{
			//радиус ядра интерполяции
			double r = Kernel.Radius;

			int SrcRXY = SrcRX * SrcRY;


			#region outerf
				GetSampleDelegate outerf = null;
				if (periodicBC)
				{
					if(outerf == null) outerf = (int _i, int _j, int _k) =>
							Src[Wrap(_k, SrcRZ) * SrcRXY + Wrap(_j, SrcRY) * SrcRX + Wrap(_i, SrcRX)];
				}
				else
				{
					if (outerf == null) outerf = (int _i, int _j, int _k) => 
							(0 <= _i && _i < SrcRX && 0 <= _j && _j < SrcRY && 0 <= _k && _k < SrcRZ)
							? Src[_k * SrcRXY + _j * SrcRX + _i] : outValue;
				}
			#endregion



			#region no normalize
			//interpolate summ case
			if(!normalizeKernel)
			{
				for (int n = 0; n < Dest.Length; ++n)
				{
					int fi = (int)Math.Ceiling(P[n].x - r);
					int fj = (int)Math.Ceiling(P[n].y - r);
					int fk = (int)Math.Ceiling(P[n].z - r);

					double ddest = 0;

					for (int q = 0; q < kernelWidth; ++q)
					{
						KernelXBuf[q] = kernel.Kernel(P[n].x - (fi + q));
						KernelYBuf[q] = kernel.Kernel(P[n].y - (fj + q));
						KernelZBuf[q] = kernel.Kernel(P[n].z - (fk + q));
					}

					for (int _k = 0; _k < kernelWidth; ++_k)
					{
						int k = fk + _k;
						for (int _j = 0; _j < kernelWidth; ++_j)
						{
							int j = fj + _j;
							for (int _i = 0; _i < kernelWidth; ++_i)
							{
								int i = fi + _i;
								ddest += outerf(i, j, k) * KernelXBuf[_i] * KernelYBuf[_j] * KernelZBuf[_k];
							}
						}
					}

					Dest[n] = ddest;
				}
			}
			//interpolate average case
			else
			{
				for (int n = 0; n < Dest.Length; ++n)
				{
					int fi = (int)Math.Ceiling(P[n].x - r);
					int fj = (int)Math.Ceiling(P[n].y - r);
					int fk = (int)Math.Ceiling(P[n].z - r);

					double sum = 0, sumw = 0;

					for (int q = 0; q < kernelWidth; ++q)
					{
						KernelXBuf[q] = kernel.Kernel(P[n].x - (fi + q));
						KernelYBuf[q] = kernel.Kernel(P[n].y - (fj + q));
						KernelZBuf[q] = kernel.Kernel(P[n].z - (fk + q));
					}
					double da;
					for (int _k = 0; _k < kernelWidth; ++_k)
					{
						int k = fk + _k;
						for (int _j = 0; _j < kernelWidth; ++_j)
						{
							int j = fj + _j;
							for (int _i = 0; _i < kernelWidth; ++_i)
							{
								int i = fi + _i;

								da = KernelXBuf[_i] * KernelYBuf[_j] * KernelZBuf[_k];
								sum += outerf(i, j, k) * da;
								sumw += da;
							}
						}
					}

					Dest[n] = sum / sumw;
				}
			}
			#endregion
			
			
		}

		public virtual double ReSampleNorm(double[] Src, int SrcRX, int SrcRY, int SrcRZ, CVector np)
		{
			// Maps normalised coordinates, 0 to 1 across the grid, to indices: SrcRX = 5 and np.x
			// = 0.5 give x = 2. NormalizeKernel and PeriodicBC apply as in the single-point
			// ReSample.
			return ReSample(Src, SrcRX, SrcRY, SrcRZ, new CVector(np.x * (SrcRX - 1), np.y * (SrcRY - 1), np.z * (SrcRZ - 1)));
		}

		private delegate double GetSampleDelegate(int i, int j, int k);

		/// <summary>
		/// Wraps index i with a period of n - 1 cells, so the last plane repeats the first, as in
		/// VoxelChannel.GetDataAtPointTriLPeriodic.
		/// </summary>
		private static int Wrap(int i, int n)
		{
			// For n = 5 the period is 4, so i = -1 → 3, i = 4 → 0 and i = 5 → 1, and index 4 is
			// never read. Max keeps n ≤ 1 from giving a zero period and maps every i to 0.
			int period = Math.Max(n - 1, 1);
			int w = i % period;
			return w < 0 ? w + period : w;
		}

		/// <summary>
		/// Single-point form of the list overload: p is in src index space, and the weighted sum is
		/// returned, divided by the weight total when NormalizeKernel is set.
		/// </summary>
		public virtual double ReSample(double[] Src, int SrcRX, int SrcRY, int SrcRZ, CVector p)
		{
			//радиус ядра интерполяции
			double r = Kernel.Radius;

			int SrcRXY = SrcRX * SrcRY;


			#region outerf
				GetSampleDelegate outerf = null;
				if (periodicBC)
				{
					if (outerf == null) outerf = (int _i, int _j, int _k) =>
							Src[Wrap(_k, SrcRZ) * SrcRXY + Wrap(_j, SrcRY) * SrcRX + Wrap(_i, SrcRX)];
				}
				else
				{
					if (outerf == null) outerf = (int _i, int _j, int _k) =>
							(0 <= _i && _i < SrcRX && 0 <= _j && _j < SrcRY && 0 <= _k && _k < SrcRZ)
							? Src[_k * SrcRXY + _j * SrcRX + _i] : outValue;
				}
			#endregion

			#region no normalize
			if (!normalizeKernel)
			{
				int fi = (int)Math.Ceiling(p.x - r);
				int fj = (int)Math.Ceiling(p.y - r);
				int fk = (int)Math.Ceiling(p.z - r);

				double sum = 0;

				
				for (int q = 0; q < kernelWidth; ++q)
				{
					KernelXBuf[q] = kernel.Kernel(p.x - (fi + q));
					KernelYBuf[q] = kernel.Kernel(p.y - (fj + q));
					KernelZBuf[q] = kernel.Kernel(p.z - (fk + q));
				}

				for (int _k = 0; _k < kernelWidth; ++_k)
				{
					int k = fk + _k;
					for (int _j = 0; _j < kernelWidth; ++_j)
					{
						int j = fj + _j;
						for (int _i = 0; _i < kernelWidth; ++_i)
						{
							int i = fi + _i;
							sum += outerf(i, j, k) * KernelXBuf[_i] * KernelYBuf[_j] * KernelZBuf[_k];
						}
					}
				}

				return sum;
			}
			else
				#endregion
			#region normalize
			{
				int fi = (int)Math.Ceiling(p.x - r);
				int fj = (int)Math.Ceiling(p.y - r);
				int fk = (int)Math.Ceiling(p.z - r);

				double sum = 0, sumw = 0;

				for (int q = 0; q < kernelWidth; ++q)
				{
					KernelXBuf[q] = kernel.Kernel(p.x - (fi + q));
					KernelYBuf[q] = kernel.Kernel(p.y - (fj + q));
					KernelZBuf[q] = kernel.Kernel(p.z - (fk + q));
				}
				double da;
				for (int _k = 0; _k < kernelWidth; ++_k)
				{
					int k = fk + _k;
					for (int _j = 0; _j < kernelWidth; ++_j)
					{
						int j = fj + _j;
						for (int _i = 0; _i < kernelWidth; ++_i)
						{
							int i = fi + _i;

							da = KernelXBuf[_i] * KernelYBuf[_j] * KernelZBuf[_k];
							sum += outerf(i, j, k) * da;
							sumw += da;
						}
					}
				}

				return sum / sumw;
			}
			#endregion
		}
		
		public override void Serialize(CRasterFileChunkGroup _parent)
		{
			// The kernel is written as a "Kernel" group holding its GUID token and its own
			// serialisable fields. DeSerialize reads the GUID first to choose the class.
			base.Serialize(_parent);
			if (_parent == null) return;
			
			CRasterFileChunkGroup kernelcg= _parent.AddGroup("Kernel");
			kernelcg.AddToken("GUID", kernel.GUID.ToString());
			CFileSerializableAttr.AutoSerialize((ICFileSerializable)kernel, kernelcg);
		}

		public override void DeSerialize(CRasterFileChunkGroup _parent)
		{
			base.DeSerialize(_parent);
			if (_parent == null) return;

			CRasterFileChunkGroup kernelcg = _parent.GetGroup("Kernel");
			// If no kernel is instantiated from the stored GUID, the current kernel and width are
			// kept.
			var k = MLResampleKernel.Instantiate<MLResampleKernel>(kernelcg.GetDataByName<string>("GUID"));
			if (k != null)
			{
				// Assigns the field directly, bypassing the Kernel setter. KernelWidth is
				// therefore recomputed here with the same formula, and the change is notified by
				// hand.
				kernel = k;
				CFileSerializableAttr.AutoDeSerialize((ICFileSerializable)kernel, kernelcg);
				KernelWidth = (int)Math.Floor(2 * kernel.Radius) + 1;
				NotifyPropertyChanged("Kernel");
			}
		}

	}
}
