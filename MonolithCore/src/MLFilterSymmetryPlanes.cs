/*
 * Mirrors a voxel channel across a plane the user places in the scene. For every destination cell,
 * Apply takes the cell's source position and finds its signed distance to the plane along the
 * plane normal. It reflects the point to the other side and samples the source there by trilinear
 * interpolation. Single-sided mode keeps cells on or behind the plane and replaces those in front
 * with the mirrored sample, while double-sided mode adds own and mirrored value everywhere. Plane
 * geometry changes and the DoubleSided setter both rerun the filter through FilterUpdate, and
 * Render draws the plane when the filter is visible.
 */
using System;
using CGeometrica;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using CSerializer;
using MonolithLib;
using System.ComponentModel;
using RenderingGeneric;
using WPFControlExtensions;

namespace MonolithCore
{
	internal class MLFilterSymmetryPlanes : VoxelChannelFilter
	{
		/// <summary>
		/// Serialized flag choosing between the summing branch and the one-sided branch of Apply.
		/// </summary>
		[CFileSerializableAttr]
		bool doubleSided = false;

		/// <summary>
		/// Serialized plane whose origin and normal drive the reflection; Render also draws it.
		/// </summary>
		[CFileSerializableAttr]
		CGeometryObjectPlane3P plane = new CGeometryObjectPlane3P();

		public MLFilterSymmetryPlanes()
		{
			// Geometry edits of the plane rerun the filter through plane_PropertyChanged.
			plane.PropertyChanged += new PropertyChangedEventHandler(plane_PropertyChanged);

			plane.TParent = this;
		}

		private void plane_PropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			// Only the GeometryChanged notification counts; any other property change of the plane
			// leaves the filter alone.
			if(e.PropertyName != "GeometryChanged") return;

			FilterUpdate();
		}

		#region CLSceneObject Overrides

		public override Guid GUID
		{ get { return new Guid("{0BE8E7B7-A211-4287-870D-BC63772DB3C2}"); } }

		public override bool AppearsInUI
		{ get { return true; } }

		public override string TypeName
		{ get { return "Symmetry Planes"; } }

		public override string Description
		{ get { return "symmetrizes object along user defined planes"; } }

		public override string CategoryName
		{ get { return TOOLCATEGORIES.DISTORT; } }

		public override bool HasUI
		{ get { return true; } }

		public override VoxelCompositionFunction DefaultCompositionFunction
		{ get { return new VoxelCompositionFunctionCopy(); } }

		public override bool BuildUI(UICreationContext uiContext)
		{
			base.BuildUI(uiContext);

			// Both check boxes bind by property name in two-way mode, so toggling DoubleSided goes
			// through its setter and reruns the filter.
			uiContext.AddCheckBox(IsVisible, "IsVisible", "IsVisible", null, BindingMode.TwoWay, null);

			uiContext.AddCheckBox(DoubleSided, "DoubleSided", "DoubleSided", null, BindingMode.TwoWay, null);

			return true;
		}

		public bool DoubleSided
		{
			get
			{
				return doubleSided;
			}
			set
			{
				// Setting always notifies and reruns the filter, even when the value is unchanged.
				doubleSided = value;
				NotifyPropertyChanged("DoubleSided");

				FilterUpdate();
			}
		}
		
		public CGeometryObjectPlane3P Plane
		{ get { return plane; } }

		#endregion

		public override void Apply(VoxelChannel _src, VoxelChannel _dst, VoxelChannel _mask, VoxelCompositionFunction _f)
		{
			if (_dst == null || _src == null) return;

			// Each run of Apply makes the plane visible and selectable again.
			plane.IsVisible = true;
			plane.IsSelectable = true;

			double[] dstData = _dst.Data;
			double[] srcData = _src.Data;

			VoxelCompositionFunction compositionFunction = _f == null ? VoxelCompositionFunction.Copy : _f;

			if(doubleSided)
			{
				if(_mask != null)
				{
					double[] maskData = _mask.Data;

					int arrIndex = 0;

					// arrIndex advances x fastest, then y, then z, matching the loop order, so one
					// index addresses srcData, dstData and maskData. All channels must share
					// _dst's layout, while positions come from _src.
					for(int i = 0; i < _dst.Rz; i++)
						for(int j = 0; j < _dst.Ry; j++)
							for(int k = 0; k < _dst.Rx; k++)
							{
								CVector p = _src.GetPointAt(k, j, i);

								CVector intrPoint = p - plane.Plane.Origin;

                                CVector planeNormal = plane.Plane.Normal;

								// Signed distance d = (p - origin) · n, positive on the side the
								// normal points to. p - 2dn is the reflection: origin (0,0,0),
								// normal (0,0,1) and p = (1,2,3) give d = 3 and p' = (1,2,-3). The
								// result is an exact mirror only for a unit-length normal.
								double distToPlane = intrPoint * planeNormal;

								p -= planeNormal * (distToPlane * 2);

								double transfValue = 0;

								_src.GetDataAtPointTriL(p, out transfValue);

								// Own plus mirrored value is composed, so the input can reach
								// twice the source range before the clamp at the end of this
								// branch.
								dstData[arrIndex] = compositionFunction.Apply(srcData[arrIndex] + transfValue, dstData[arrIndex], maskData[arrIndex]);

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
								CVector p = _src.GetPointAt(k, j, i);

								CVector intrPoint = p - plane.Plane.Origin;

                                CVector planeNormal = plane.Plane.Normal;

                                double distToPlane = intrPoint * planeNormal;

                                p -= planeNormal * (distToPlane * 2);

								double transfValue = 0;

								_src.GetDataAtPointTriL(p, out transfValue);

								dstData[arrIndex] = compositionFunction.Apply(srcData[arrIndex] + transfValue, dstData[arrIndex]);

								arrIndex++;
							}
				}

				_dst.CapValues(-1, 1);
			}
			else
			{
				if(_mask != null)
				{
					double[] maskData = _mask.Data;

					int arrIndex = 0;

					for(int i = 0; i < _dst.Rz; i++)
						for(int j = 0; j < _dst.Ry; j++)
							for(int k = 0; k < _dst.Rx; k++)
							{
								CVector p = _src.GetPointAt(k, j, i);

								CVector intrPoint = p - plane.Plane.Origin;

                                CVector planeNormal = plane.Plane.Normal;

                                double distToPlane = intrPoint * planeNormal;

								// Cells with d <= 0, including those on the plane, keep their own
								// source value. Cells in front of the plane take the value
								// mirrored from behind it, so the back half is copied onto the
								// front.
								if(distToPlane <= 0)
								{
									dstData[arrIndex] = compositionFunction.Apply(srcData[arrIndex], dstData[arrIndex], maskData[arrIndex]);
								}
								else
								{
									p -= planeNormal * (distToPlane * 2);

									double transfValue = 0;

									_src.GetDataAtPointTriL(p, out transfValue);

									dstData[arrIndex] = compositionFunction.Apply(transfValue, dstData[arrIndex], maskData[arrIndex]);
								}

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
								CVector p = _src.GetPointAt(k, j, i);

								CVector intrPoint = p - plane.Plane.Origin;

                                CVector planeNormal = plane.Plane.Normal;

                                double distToPlane = intrPoint * planeNormal;

								if(distToPlane <= 0)
								{
									dstData[arrIndex] = compositionFunction.Apply(srcData[arrIndex], dstData[arrIndex]);
								}
								else
								{
									p -= planeNormal * (distToPlane * 2);

									double transfValue = 0;

									_src.GetDataAtPointTriL(p, out transfValue);

									dstData[arrIndex] = compositionFunction.Apply(transfValue, dstData[arrIndex]);
								}

								arrIndex++;
							}
				}

				// Clamped like the double-sided branch; VoxelsChanged then runs once for either
				// mode.
				_dst.CapValues(-1, 1);
			}

			_dst.VoxelsChanged();
		}

		public override void Render(RenderingContext rc)
		{
			// When hidden, neither the base rendering nor the plane is drawn.
			if(!IsVisible) return;

			base.Render(rc);

			plane.Render(rc);
		}

		public override BitmapImage Icon
		{ get{ return WPFHelper.GetImageFromResource("Resources/tool_symmetryplane.png", "MonolithCore"); } }

	}
}
