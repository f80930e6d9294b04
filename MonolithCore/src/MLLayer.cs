/*
 * Builds a tree of voxel layers in which each node may hold child layers and a mask. Each node
 * owns a set of per-channel composition functions and is linked to a shared layer manager. Apply
 * walks the tree: a layer applies its mask and then its children into a source image, renormalizes
 * that image, and composes it into the destination channel by channel. Changes to structure,
 * enabled state or composition settings call RequestRecompose, which forwards to the manager.
 * Layout, manager and depth are pushed down recursively whenever they are set on a parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using RenderingGeneric;
using MonolithLib;
using CSerializer;
using CGeometrica;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MonolithCore
{
	public class MLLayer : VoxelToolBase
	{
		/// <summary>
		/// Shared by every layer type, so default names keep rising across all subclasses. For
		/// example, the fourth layer created overall gets suffix 3, whatever its type.
		/// </summary>
		static int counter = 0;
		// the layout of the image at this stage
		[CFileSerializableAttr()]
		protected VoxelImageLayout mLayout = null;


		[CFileSerializableAttr()]
		protected MLLayerMask mask = null;

		public override Guid GUID   { get { return new Guid("{40E6B060-007D-4394-A04F-CC7EF467C5AD}");} }


		[CFileSerializableAttr()]
		protected double[] color = new double[] { 1, 0, 0, 1 };

		protected bool mIsEnabled = true;
		public String mLayerName = "Layer";
		protected MLLayerManager mLayerMan = null;
		CompositionFunctionsBundle compositionFs = new CompositionFunctionsBundle();
		[CFileSerializableAttr()]
		protected ValueRangeSettings dstImageRenormalizationSettings = 
			new ValueRangeSettings(-1, 1, ValueRangeSettings.VALUERANGETYPE.INTERVAL);

		protected MLLayer mParent = null;

		protected int mDepth = 0;

		ObservableCollection<MLLayer> mChildren = new ObservableCollection<MLLayer>();

		public MLLayer()
		{
			// TypeName is virtual, so a subclass's override supplies the name prefix even while
			// the base constructor runs.
			LayerName = TypeName + counter;
			counter++;
			CompositionFs.PropertyChanged+=new PropertyChangedEventHandler((o, e)=>{RequestRecompose();});
			// CanHaveMask is virtual, so a subclass that returns false never gets a mask, and Mask
			// stays null for it.
			if (CanHaveMask)
			{
				mask = new MLLayerMask();
				mask.Parent = this;
			}
			dstImageRenormalizationSettings.PropertyChanged+=new PropertyChangedEventHandler(dstImageRenormalizationSettings_PropertyChanged);
		}

		void dstImageRenormalizationSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RequestRecompose();
		}

		public virtual bool CanHaveMask
		{
			get
			{
				return true;
			}
		}

		public double[] Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
				NotifyPropertyChanged("Color");
			}
		}

		public virtual VoxelImageLayout Layout
		{
			get { return mLayout; }
			// Setting the layout rebuilds this layer's composition functions for the new channels
			// and then does the same for the whole subtree.
			set
			{
				mLayout = value;
				RebuildCompositionFs();
				foreach (MLLayer l in Children)
					l.Layout = value;
			}
		}

		public virtual MLLayerMask Mask
		{
			get { return mask; }
		}


		public virtual VoxelChannel MaskChannel
		{
			get
			{
				// A mask with no child layers yields no channel, which lets Apply fall back to the
				// source image's own mask channel.
				if (Mask == null || Mask.Children.Count == 0)
					return null;
				return Mask.MaskChannel;
			}
		}


		public virtual bool StreamData(MonolithWCF.VoxelImageRemoteData v)
		{
			bool b = false;

			// Every child is visited, and the result is true if at least one of them streamed.
			foreach (MLLayer l in Children)
			{
				if (l.StreamData(v))
					b = true;
			}
			return b;
		}

		public virtual MonolithWCF.VoxelImageRemoteData GetVoxelData(String name)
		{
			MonolithWCF.VoxelImageRemoteData r = null;

			foreach (MLLayer l in Children)
			{
				r = l.GetVoxelData(name);
				if (r != null)
					return r;
			}
			return null;
		}

		public override void GatherResources(string rootfolder, string folder)
		{
			foreach (MLLayer l in Children)
				l.GatherResources(rootfolder, folder);
			if (Mask != null)
				Mask.GatherResources(rootfolder, folder);
			base.GatherResources(rootfolder, folder);
		}


		protected virtual VoxelCompositionFunction DefaultCompositionFunction
		{
			get { return new VoxelCompositionFunctionAdd(); }
		}

		protected void RebuildCompositionFs()
		{
			CompositionFs.ApplyImageLayout(mLayout, DefaultCompositionFunction);
		}


		public override void Serialize(CRasterFileChunkGroup _parent)
		{
			base.Serialize(_parent);
			_parent.AddToken("Type", GetType().Name);
			if (Children == null || Children.Count == 0)
				return;
			CRasterFileChunkGroup gr = _parent.AddGroup("Children");
			foreach (MLLayer l in Children)
			{
				l.AutoSerialize(gr.AddGroup(l.GetType().Name));
			}
		}

		public override void DeSerialize(CRasterFileChunkGroup _parent)
		{
			base.DeSerialize(_parent);

			CRasterFileChunkGroup gr = _parent.GetGroup("Children");
			if (gr != null)
			{
				foreach (CRasterFileChunkGroup gchild in gr.Children.OfType<CRasterFileChunkGroup>())
				{
					// Each child group is instantiated from its stored "GUID" value. Groups that
					// produce no layer are skipped, and the rest are appended to keep the saved
					// order.
					MLLayer nl = Instantiate<MLLayer>(gchild.GetDataByName<String>("GUID"));
					if (nl != null)
					{
						nl.AutoDeSerialize(gchild);
						AddLayerAt(nl, Children.Count);
					}
				}
			}
		}

		public MLLayer Create()
		{
			return (MLLayer)Activator.CreateInstance(GetType());
		}

		public virtual void RequestRecompose()
		{
			if (LayerMan != null)
				LayerMan.ReCompose();
		}

		public override bool AppearsInUI
		{
			get { return false; }
		}


		public override string TypeName
		{
			get
			{
				return "Stack";
			}
		}

		public override string Description
		{
			get { return "this is a layer"; }
		}

		public override string CategoryName
		{
			get { return "a"; }
		}

		public override void Render(RenderingContext rc)
		{
			base.Render(rc);
			if (Children == null)
				return;
			foreach (MLLayer l in Children)
			{
				l.Render(rc);
			}
			if (mask != null)
				mask.Render(rc);
		}

		public override void RenderOverlay(MLOverlayManager v, RenderingContext rc)
		{
			base.RenderOverlay(v, rc);
			if (Children == null)
				return;
			foreach (MLLayer l in Children)
			{
				l.RenderOverlay(v, rc);
			}
			if (mask != null)
				mask.RenderOverlay(v, rc);
		}

		[CFileSerializableAttr()]
		public bool IsEnabled
		{
			get
			{
				return mIsEnabled;
			}
			set
			{
				if (mIsEnabled == value)
					return;
				mIsEnabled = value;
				RequestRecompose();
				NotifyPropertyChanged("IsEnabled");
			}
		}

		[CFileSerializableAttr()]
		public String LayerName
		{
			get
			{
				return mLayerName;
			}
			set
			{
				mLayerName = value;
				NotifyPropertyChanged("LayerName");
			}
		}

		public virtual MLLayerManager LayerMan
		{
			get { return mLayerMan; }
			set
			{
				if (mLayerMan == value)
					return;
				// Children and mask are moved first, then this layer is unregistered from the old
				// manager's AllLayers and registered with the new one, so each manager lists the
				// whole subtree.
				foreach (MLLayer l in Children)
				{
					l.LayerMan = value;
				}
				if (Mask != null)
					Mask.LayerMan = value;
				if (mLayerMan != null)
					mLayerMan.AllLayers.Remove(this);
				mLayerMan = value;
				if (mLayerMan != null)
					mLayerMan.AllLayers.Add(this);
				if (mLayerMan == null)
					if (IsEditing)
						IsEditing = false;
				NotifyPropertyChanged("LayerMan");
			}
		}

		public override void Clear()
		{
			if (Children != null)
			{
				// Each child is cleared and disposed before being unlinked, so the loop always
				// takes index 0 until the list is empty.
				while (Children.Count != 0)
				{
					MLLayer l = Children[0];
					l.Clear();
					l.Dispose();
					RemoveLayer(l);
				}
			}

			if(Mask != null)
				Mask.Clear();

			RequestRecompose();
			base.Clear();
		}

		public virtual int MaxChildren
		{
			get
			{
				return int.MaxValue;
			}
		}

		public virtual bool CanHaveChildren
		{
			get
			{
				return MaxChildren > 0;
			}
		}

		[CFileSerializableAttr()]
		public CompositionFunctionsBundle CompositionFs
		{
			get { return compositionFs; }
			set
			{
				compositionFs = value;
				NotifyPropertyChanged("CompositionFs");
			}
		}


		protected virtual VoxelImage GetSourceCompositingImage(VoxelImage _dst)
		{
			return _dst;
		}

		public virtual void Apply(VoxelImage _dst)
		{
			if (!IsEnabled)
				return;

			VoxelImage src = GetSourceCompositingImage(_dst);

			if (Mask != null)
				Mask.Apply(src);

			ApplyChildren(src);

			VoxelChannel msk = MaskChannel;
			// A multi-channel source with no layer mask uses its own MASKCHANNEL as the mask.
			if (msk == null && src != null && src.ChannelCount > 1)
				msk = src.GetChannel(VoxelImageLayout.MASKCHANNEL);

			Apply(src, _dst, msk);
		}


		protected virtual void Apply(VoxelImage _src, VoxelImage _dst, VoxelChannel _mask)
		{
			// The default source is the destination itself. In that case the children have already
			// written into _dst, so composing it onto itself is skipped.
			if(_src == _dst)
				return;
			for (int i = 0; i < Layout.Channels.Length; i++)
			{
				VoxelCompositionFunction f = CompositionFs.GetFunction(Layout.Channels[i]);
				VoxelChannel src = _src.GetChannel(Layout.Channels[i]);
				VoxelChannel dst = _dst.GetChannel(Layout.Channels[i]);

				// Channels missing from either image, or without a composition function, are left
				// untouched.
				if (src != null && dst != null && f != null)
				{
					f.Apply(src, dst, _mask);
				}
			}
		}

		protected virtual void ApplyChildren(VoxelImage _dst)
		{
			if (Children == null)
				return;
			// Children run from last to first, so the child at index 0 is applied last, over the
			// others. Renormalization then runs on the combined result.
			for (int i = Children.Count - 1; i >= 0; i--)
			{
				Children[i].Apply(_dst);
			}
			dstImageRenormalizationSettings.Apply(_dst);
		}

		public ValueRangeSettings DstImageRenormalizationSettings
		{
			get { return dstImageRenormalizationSettings; }
		}


		public virtual bool RemoveLayer(MLLayer _layer)
		{
			if (Children == null)
				return true;
			// The result of Remove is ignored, so true is returned and _layer is still unparented
			// and detached from the manager even if it was not a child.
			Children.Remove(_layer);
			_layer.Parent = null;
			_layer.LayerMan = null;
			RequestRecompose();
			return true;
		}

		public virtual bool IsAncestor(MLLayer _layer)
		{
			if (_layer == this)
				return true;
			if (Parent == null)
				return false;
			return Parent.IsAncestor(_layer);
		}

		public virtual bool AddLayerAt(MLLayer _layer, int _i = -1)
		{
			// Refusing this layer or any of its ancestors keeps the tree free of cycles.
			if (IsAncestor(_layer))
				return false;

			// The capacity check runs before the move branch, so a full parent also refuses to
			// reorder its own children.
			if (MaxChildren == 0 || (Children != null && Children.Count == MaxChildren))
				return false;

			if (_layer.Parent == this)
			{
				// just moving
				int oi = Children.IndexOf(_layer);
				int i = _i;
				if (i < 0)
					i = 0;

				// _i is a position counted before the old slot is removed, so targets past it
				// shift down by one. With [A, B, C], moving A to 2 gives Move(0, 1), which yields
				// [B, A, C]; a target of 3 gives [B, C, A].
				if (i > oi)
					i--;
				if (i == oi)
					return false;
				if (i >= Children.Count)
					i = Children.Count - 1;
				Children.Move(oi, i);
			}
			else
			{
				// Detaching from the old parent first clears the layer's manager, which the next
				// lines then set to this layer's layout, parent and manager. A negative or zero _i
				// inserts at the front, and an index past the end appends.
				if (_layer.Parent != null)
					_layer.Parent.RemoveLayer(_layer);

				_layer.Layout = Layout;
				_layer.Parent = this;
				_layer.LayerMan = LayerMan;
				if (_i <= 0)
				{
					Children.Insert(0, _layer);
				}
				else
					if (_i < Children.Count)
					{
						Children.Insert(_i, _layer);
					}
					else
					{
						Children.Add(_layer);
					}
			}
			RequestRecompose();
			return true;
		}

		public virtual MLLayer Parent
		{
			get { return mParent; }
			set
			{
				if (mParent == value)
					return;
				mParent = value;
				// Depth is recomputed from the new parent, and the Depth setter then cascades the
				// new value down to every descendant.
				TParent = value;
				NotifyPropertyChanged("Parent");
				if (mParent != null)
					Depth = mParent.Depth + 1;
				else
					Depth = 0;
			}
		}

		public virtual bool IsEditing
		{
			get
			{
				return (LayerMan != null && LayerMan.VoxelDataObject.EditingLayer == this);
			}
			set 
			{
				if (LayerMan == null)
					return;

				// Editing state lives in the manager's data object as a single EditingLayer.
				// Turning it on here takes the role from any other layer.
				if (LayerMan != null && value != IsEditing)
				{
					if (value)
						LayerMan.VoxelDataObject.EditingLayer = this;
					else
						LayerMan.VoxelDataObject.EditingLayer = null;
				}
				NotifyPropertyChanged("IsEditing");
			}
		}


		public int Depth
		{
			get { return mDepth; }
			set
			{
				if (mDepth == value)
					return;
				mDepth = value;

				foreach(MLLayer l in Children)
					l.Depth = mDepth + 1;

				NotifyPropertyChanged("Depth");
			}
		}

		public ObservableCollection<MLLayer> Children
		{
			get { return mChildren; }
			set
			{
				mChildren = value;
				NotifyPropertyChanged("Children");
			}
		}


		public virtual void BuildUI(MLLayerUIBuilder ui)
		{
		}

		public virtual void BuildContextMenu(ContextMenu _menu)
		{
			MenuItem mi = new MenuItem();
			mi.Header = "Duplicate";
			mi.Click += new RoutedEventHandler((o, e) =>
				{
					if (Parent != null)
					{
						Duplicate();
					}
				});
			_menu.Items.Add(mi);
		}


		/// <summary>
		/// A new instance of the same runtime type receives layout, enabled state, name and mask
		/// settings but not the children. It is inserted directly after this layer.
		/// </summary>
		public virtual MLLayer Duplicate()
		{
			MLLayer l = Create();
			CopyPropertiesTo(l);
			if (Parent != null)
			{
				int i = Parent.Children.IndexOf(this);
				Parent.AddLayerAt(l, i + 1);
				RequestRecompose();
			}
			return l;
		}

		public virtual void CopyPropertiesTo(MLLayer _other)
		{
			_other.Layout = Layout;
			_other.IsEnabled = IsEnabled;
			_other.LayerName = LayerName;
			if (Mask != null)
				Mask.CopyPropertiesTo(_other.Mask);
		}


		public virtual bool IsCloneAble
		{
			get
			{
				return false;
			}
		}

		public virtual MLLayer CreateClone()
		{
			return null;
		}

		public virtual MLLayer CreateAndAddClone()
		{
			if (!IsCloneAble)
				return null;
			MLLayer l = CreateClone();
			if (l == null)
				return null;
			if (Parent != null)
			{
				// The clone goes one index before this layer. With [A, B, C], cloning C gives [A,
				// clone, B, C]; at index 0 the -1 makes AddLayerAt insert at the front.
				Parent.AddLayerAt(l, Parent.Children.IndexOf(this) - 1);
			}
			return l;
		}

		public override BitmapImage Icon
		{
			get 
			{
				return null;
			}
		}


		bool disposed = false;
		/// <summary>
		/// The disposed flag makes repeated calls no-ops. Disposing drops the parent link and
		/// disposes every child and the mask.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed)
				return;
			if (disposing)
			{
				mParent = null;
				foreach (MLLayer l in Children)
				{
					l.Dispose();
				}
				Children.Clear();

				if (mask != null)
				{
					mask.Dispose();
				}

			}
			disposed = true;
			base.Dispose(disposing);
		}

	}
}
