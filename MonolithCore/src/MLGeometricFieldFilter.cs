/*
 * Writes values from a collection of geometric fields into a voxel channel. Apply evaluates the
 * collection at each destination cell's position and composes that value with the cell's current
 * content, by default through VoxelCompositionFunctionAdd, optionally with the mask. Unlike the
 * symmetry filters, the result is not clamped. Changes to the collection rerun the filter, and
 * Clear and Dispose detach that listener before emptying the collection.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using CSerializer;
using MonolithLib;
using RenderingGeneric;
using CGeometrica;
using WPFControlExtensions;


namespace MonolithCore
{
	public class MLGeometricFieldFilter : VoxelChannelFilter
	{
		/// <summary>
		/// Guards Dispose so a second call does nothing.
		/// </summary>
		private bool disposed;

		[CFileSerializableAttr]
		CFieldCollection fieldCollection = new CFieldCollection();

		public MLGeometricFieldFilter()
		{
			FieldCollection.TParent = this;

			// Any property change of the collection triggers FilterUpdate, with no filtering by
			// property name.
			FieldCollection.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(FieldCollection_PropertyChanged);
		}

		void FieldCollection_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			FilterUpdate();
		}
				
		#region CLSceneObject Overrides

		public override void Clear()
		{
			// Removing a freshly created delegate works because delegates compare equal by target
			// and method. Detaching first keeps notifications raised while the collection empties
			// from reaching FilterUpdate. Afterwards the filter no longer reacts to field changes.
			FieldCollection.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(FieldCollection_PropertyChanged);

			FieldCollection.Clear();

			base.Clear();
		}

		public override void Render(RenderingContext rc)
		{
			base.Render(rc);

			FieldCollection.Render(rc);
		}

		public CFieldCollection FieldCollection
		{ get { return fieldCollection; } }

		public override VoxelCompositionFunction DefaultCompositionFunction
		{ get { return new VoxelCompositionFunctionAdd(); } }
				
		public override void Serialize(CRasterFileChunkGroup _parent)
		{
			base.Serialize(_parent);
		}

		public override void DeSerialize(CRasterFileChunkGroup _parent)
		{
			base.DeSerialize(_parent);
		}

		public override Boolean AppearsInUI
		{ get { return true; } }

		public override Guid GUID
		{ get { return (new Guid("{9E3F3383-2650-4BC5-87DD-840D54F6D145}")); } }

		public override string TypeName
		{ get { return "Geometric Fields"; } }

		public override string Description
		{ get { return "filter that uses geometric object to define gradient fields"; } }

		public override string CategoryName
		{ get { return TOOLCATEGORIES.FREEFORM; } }

		public override Boolean BuildUI(UICreationContext uiContext)
		{
			base.BuildUI(uiContext);

			// The control gets this filter as DataContext, so it binds against this filter's
			// members.
			MLGeomFilterControl control = new MLGeomFilterControl();

			control.DataContext = this;

			uiContext.AddControl(control, false);

			return (true);
		}

        #endregion

        #region Exec

		public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
		{
			if (_dst == null || _src == null) return;

			Double[] dstData = _dst.Data;
			Double[] srcData = _src.Data;

			VoxelCompositionFunction compositionFunction = _f == null ? VoxelCompositionFunction.Copy : _f;

			if(_mask != null)
			{
				Double[] maskData = _mask.Data;

				int arrIndex = 0;

				// arrIndex follows the x-fastest loop order, so it indexes dstData and maskData in
				// step; field values are sampled at destination positions.
				for(int i = 0; i < _dst.Rz; i++)
					for(int j = 0; j < _dst.Ry; j++)
						for(int k = 0; k < _dst.Rx; k++)
						{
							dstData[arrIndex] = compositionFunction.Apply(fieldCollection.ValueAt(_dst.GetPointAt(k, j, i)), dstData[arrIndex], maskData[arrIndex]);

							arrIndex++;
						}
			}
			else
			{
				int arrIndex = 0;

				for(int i = 0; i < _dst.Rz; i++)
					for(int j = 0; j < _dst.Ry; j++)
						for(int k = 0; k < _dst.Rx; k++)
						{
							dstData[arrIndex] = compositionFunction.Apply(fieldCollection.ValueAt(_dst.GetPointAt(k, j, i)), dstData[arrIndex]);

							arrIndex++;
						}
			}

			_dst.VoxelsChanged();
		}

		#endregion

		public override BitmapImage Icon
		{ get{ return WPFHelper.GetImageFromResource("Resources/tool_geometryfield.png", "MonolithCore"); } }

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			// disposing is true for an explicit Dispose. In that case Clear detaches the listener
			// before the collection itself is disposed, and base.Dispose runs once, after the flag
			// is set.
			if(disposed) return;

			if(disposing)
			{
				Clear();
				fieldCollection.Dispose();
			}

			disposed = true;

			base.Dispose(disposing);
		}

		#endregion
	}
}
