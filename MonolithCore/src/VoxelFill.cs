/*
 * Writes the single number Value into every voxel of the destination channel. Each voxel goes
 * through a composition function, which defaults to Copy, and is weighted by the mask when one is
 * given. After writing, it signals that the voxels changed. The source channel is not read; Apply
 * only returns early when either channel is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.ComponentModel;

using Rhino.Geometry;
using MonolithWCF;

using WPFControlExtensions;
using MonolithLib;
using CSerializer;

namespace MonolithCore
{
  public class VoxelFill : VoxelChannelFilter
  {
    public double mValue;


    public override bool AppearsInUI { get { return true; } }

    public override System.String TypeName { get { return "Fill"; } }

    public override string Description { get { return "Solid Fill"; } }

    public override System.Guid GUID
    {
      get { return new System.Guid("{44248512-A6C6-46D9-A69A-59ED8DD85104}"); }
    }

    public override System.String CategoryName
    {
      get { return TOOLCATEGORIES.CHANNELTRANSFORM; }
    }

    public override MonolithLib.VoxelCompositionFunction DefaultCompositionFunction
    {
      get
      {
        return new MonolithLib.VoxelCompositionFunctionCopy();
      }
    }


    [CFileSerializableAttr]
    public double Value
    {
      get { return mValue; }
      set
      {
        mValue = value;
        FilterUpdate();
        NotifyPropertyChanged("Value");
      }
    }



    public override bool BuildUI(UICreationContext uiContext)
    {
      base.BuildUI(uiContext);
      // The fill slider runs from 0 to 1, while the property itself accepts any double.
      uiContext.AddSliderWithText(this.Value, 0, 1, "Fill Value", "Value");
      return true;
    }

    public override void Apply(MonolithLib.VoxelChannel _src, MonolithLib.VoxelChannel _dst, MonolithLib.VoxelChannel _mask, VoxelCompositionFunction _f)
    {
      if (_dst == null || _src == null)
        return;

      double[] dstData = _dst.Data;

      // When no composition function is given, Copy is used, which overwrites each voxel with
      // Value.
      VoxelCompositionFunction f = (_f == null ? VoxelCompositionFunction.Copy : _f);

      // Both loops cover all RTotal voxels. The masked loop also reads maskData at the same index,
      // so the mask must have at least that many entries.
      if (_mask != null)
      {
        double[] maskData = _mask.Data;
        for (int i = 0; i < _dst.RTotal; i++)
          dstData[i] = f.Apply(Value, dstData[i], maskData[i]);
      }
      else
      {
        for (int i = 0; i < _dst.RTotal; i++)
          dstData[i] = f.Apply(Value, dstData[i]);
      }
      
      // The change notification fires once, after all voxels are written.
      _dst.VoxelsChanged();
    }


    public override BitmapImage Icon
    {
      get
      {
        return WPFHelper.GetImageFromResource("Resources/tool_fill.png", "MonolithCore");
      }
    }





  }
}
