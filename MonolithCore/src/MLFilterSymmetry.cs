/*
 * Makes a voxel channel mirror-symmetric about the centre planes of all three axes. Apply walks
 * only the first half of each axis, rounded up. For each cell it gathers that cell and its seven
 * mirror images, averages their source values and passes the mean to the composition function for
 * all eight destination cells, adding the mask value when a mask is given. The destination is then
 * clamped and its change signalled.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using MonolithLib;
using WPFControlExtensions;

namespace MonolithCore
{
	internal class MLFilterSymmetry : VoxelChannelFilter
	{
		public MLFilterSymmetry()
		{}

		#region CLSceneObject Overrides

		public override Guid GUID
		{ get { return new Guid("{4E7073F7-3945-4A99-B1CC-A2C5BDB626DA}"); } }

		public override bool AppearsInUI
		{ get { return true; } }

		public override string TypeName
		{ get { return "Symmetry"; } }

		public override string Description
		{ get { return "symmetrizes object"; } }

		public override string CategoryName
		{ get { return TOOLCATEGORIES.DISTORT; } }

		public override bool HasUI
		{ get { return false; } }

		public override VoxelCompositionFunction DefaultCompositionFunction
		{ get { return new VoxelCompositionFunctionCopy(); } }

		public override bool BuildUI(UICreationContext uiContext)
		{ return base.BuildUI(uiContext); }

		#endregion

		public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
		{
			if (_dst == null || _src == null) return;

			double[] dstData = _dst.Data;
			double[] srcData = _src.Data;

			// A null function falls back to the shared Copy instance.
			VoxelCompositionFunction compositionFunction = _f == null ? VoxelCompositionFunction.Copy : _f;

			// Allocated once and overwritten for every cell. Indices come from _dst's sizes but
			// also index srcData and maskData, so all channels must share _dst's dimensions.
			int[] parIndices = new int[8];

			if(_mask != null)
			{
				double[] maskData = _mask.Data;

				// The bound n / 2 + n % 2 covers the lower half plus the middle slice when n is
				// odd. For example, n = 5 gives 0..2 and n = 4 gives 0..1, so every cell is
				// reached through at least one group of eight.
				for(int i = 0; i < _dst.Rz / 2 + _dst.Rz % 2; i++)
					for(int j = 0; j < _dst.Ry / 2 + _dst.Ry % 2; j++)
						for(int k = 0; k < _dst.Rx / 2 + _dst.Rx % 2; k++)
						{
							// Layout is x fastest, then y, then z, with Rxy as the slice stride.
							// Entries 1 to 3 mirror one axis, 4 to 6 two axes and 7 all three. On
							// the middle slice of an odd axis, e.g. k = 2 with Rx = 5, Rx - 1 - k
							// equals k, so entries coincide and that cell counts more than once in
							// the mean of eight.
							parIndices[0] = i * _dst.Rxy + j * _dst.Rx + k;
							parIndices[1] = (_dst.Rz - 1 - i) * _dst.Rxy  + j * _dst.Rx + k;
							parIndices[2] = i * _dst.Rxy + (_dst.Ry - 1 - j) * _dst.Rx + k;
							parIndices[3] = i * _dst.Rxy + j * _dst.Rx + (_dst.Rx - 1 - k);
							parIndices[4] = (_dst.Rz - 1 - i) * _dst.Rxy + (_dst.Ry - 1 - j) * _dst.Rx + k;
							parIndices[5] = (_dst.Rz - 1 - i) * _dst.Rxy + j * _dst.Rx + (_dst.Rx - 1 - k);
							parIndices[6] = i * _dst.Rxy + (_dst.Ry - 1 - j) * _dst.Rx + (_dst.Rx - 1 - k);
							parIndices[7] = (_dst.Rz - 1 - i) * _dst.Rxy + (_dst.Ry - 1 - j) * _dst.Rx + (_dst.Rx - 1 - k);

							// Holds the mean of the eight source reads.
							double avgSrcValue = 0;

							for(int l = 0; l < 8; l++)
								avgSrcValue += srcData[parIndices[l]];
							avgSrcValue /= 8;

							for(int l = 0; l < 8; l++)
								dstData[parIndices[l]] = compositionFunction.Apply(avgSrcValue, dstData[parIndices[l]], maskData[parIndices[l]]);
						}
			}
			else
			{
				// Same traversal without a mask, using the two-argument Apply.
				for(int i = 0; i < _dst.Rz / 2 + _dst.Rz % 2; i++)
					for(int j = 0; j < _dst.Ry / 2 + _dst.Ry % 2; j++)
						for(int k = 0; k < _dst.Rx / 2 + _dst.Rx % 2; k++)
						{
							parIndices[0] = i * _dst.Rxy + j * _dst.Rx + k;
							parIndices[1] = (_dst.Rz - 1 - i) * _dst.Rxy + j * _dst.Rx + k;
							parIndices[2] = i * _dst.Rxy + (_dst.Ry - 1 - j) * _dst.Rx + k;
							parIndices[3] = i * _dst.Rxy + j * _dst.Rx + (_dst.Rx - 1 - k);
							parIndices[4] = (_dst.Rz - 1 - i) * _dst.Rxy + (_dst.Ry - 1 - j) * _dst.Rx + k;
							parIndices[5] = (_dst.Rz - 1 - i) * _dst.Rxy + j * _dst.Rx + (_dst.Rx - 1 - k);
							parIndices[6] = i * _dst.Rxy + (_dst.Ry - 1 - j) * _dst.Rx + (_dst.Rx - 1 - k);
							parIndices[7] = (_dst.Rz - 1 - i) * _dst.Rxy + (_dst.Ry - 1 - j) * _dst.Rx + (_dst.Rx - 1 - k);

							double avgSrcValue = 0;

							for(int l = 0; l < 8; l++)
								avgSrcValue += srcData[parIndices[l]];
							avgSrcValue /= 8;

							for(int l = 0; l < 8; l++)
								dstData[parIndices[l]] = compositionFunction.Apply(avgSrcValue, dstData[parIndices[l]]);			
						}
			}

			// Clamps to [-1, 1] because the composed values can exceed that range.
			_dst.CapValues(-1, 1);
			// Raised after clamping so observers see the final values.
			_dst.VoxelsChanged();
		}

		public override BitmapImage Icon
		{ get{ return WPFHelper.GetImageFromResource("Resources/tool_symmetry.png", "MonolithCore"); } }

	}
}
