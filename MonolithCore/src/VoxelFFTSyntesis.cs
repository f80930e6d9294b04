/*
 * Builds a smooth volume from a Gaussian spectrum alone. The spectrum's real part is set to a
 * Gaussian of normalized frequency, the inverse 3D FFT is taken, and the real result is rescaled
 * to 0..1. That result is then written into the destination through a composition function,
 * optionally mask-weighted. The source channel's values are not used; it only has to be non-null.
 * Value sets the Gaussian width in the same way as in the blur filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.ComponentModel;

using Rhino.Geometry;
using MonolithWCF;

using WPFControlExtensions;
using MonolithLib;
using CSerializer;



namespace MonolithCore
{
  public class VoxelFFTSyntesis : VoxelChannelFilter
  {
    public double mValue;

    Daltevo.FFT3D FFT = new Daltevo.FFT3D();
    List<double> R = new List<Double>();
    List<double> I = new List<Double>();

    public VoxelFFTSyntesis()
    {
    }

    /// <summary>
    /// The filter is kept out of the tool UI even though it builds its own controls.
    /// </summary>
    public override bool AppearsInUI { get { return false; } }

    public override System.Guid GUID
    {
      get { return new System.Guid("{4F9A5009-92B1-4FAC-BA97-436758E1E168}"); }
    }

    public override string TypeName { get { return "FFT synthesis"; } }

    public override string Description { get { return "Fourier synthesis"; } }

    public override string CategoryName
    {
      get { return TOOLCATEGORIES.GENERATE; }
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
      uiContext.AddSliderWithText(this.Value, 0, 0.3, "Radius", "Value");
      return true;
    }

    public override void Apply(MonolithLib.VoxelChannel _src, MonolithLib.VoxelChannel _dst, MonolithLib.VoxelChannel _mask, VoxelCompositionFunction _f)
    {
      if (_dst == null || _src == null)
        return;

      int index = 0;
      double[] dstData = _dst.Data;
      double[] srcData = _src.Data;

      R.Clear();
      I.Clear();

      index = 0;
      for (int z = 0; z < _dst.Rz; z++)
        for (int y = 0; y < _dst.Ry; y++)
          for (int x = 0; x < _dst.Rx; x++)
          {
            R.Add(0);
            I.Add(0);
            index++;
          }

      VoxelCompositionFunction f = (_f == null ? VoxelCompositionFunction.Copy : _f);
      
      //Apply the transfer function...
      double sigma = Value * _dst.Rx * 2;
      // These constants use the same index-to-frequency mapping as the blur filter, so index 0
      // maps to frequency 0 on even-sized axes.
      double hx = _dst.Rx * 0.5;
      double hy = _dst.Ry * 0.5;
      double hz = _dst.Rz * 0.5;
      double sx = 2.0 / _dst.Rx;
      double sy = 2.0 / _dst.Ry;
      double sz = 2.0 / _dst.Rz;
      int ox = _dst.Rx / 2;
      int oy = _dst.Ry / 2;
      int oz = _dst.Rz / 2;

      index = 0;
      for (int z = 0; z < _dst.Rz; z++)
      {
        double vz = (((z + oz) % _dst.Rz) - hz) * sz;
        for (int y = 0; y < _dst.Ry; y++)
        {
          double vy = (((y + oy) % _dst.Ry) - hy) * sy;
          for (int x = 0; x < _dst.Rx; x++)
          {
            double vx = (((x + ox) % _dst.Rx) - hx) * sx;

            var val = vx * vx + vy * vy + vz * vz;
            var weight = Math.Exp(-sigma * sigma * val);
            R[index] += weight;
            index++;
          }
        }
      }

      // After the backward transform, min and max are found over the real part, starting from
      // R[0].
      FFT.BackwardTransform(ref R, ref I, _dst.Rz, _dst.Ry, _dst.Rx);
      double mmin = R[0];
      double mmax = R[0];
      for(int i = 0; i < _dst.RTotal; i++)
      {
        mmax = Math.Max(mmax, R[i]);
        mmin = Math.Min(mmin, R[i]);
      }
      // The real part is rescaled to 0..1. For min -2 and max 6, mvalue becomes 1/8, so a sample
      // of 2 maps to 0.5. If every sample is equal, mvalue stays 0 and every voxel becomes 0.
      double mvalue = mmax - mmin;
      if (mvalue != 0) { mvalue = 1.0 / mvalue; }
      for (int i = 0; i < _dst.RTotal; i++)
      {
        R[i] = (R[i] - mmin) * mvalue;
      }

      // A null composition function became Copy above. With a mask, each voxel's mask value is
      // passed along to it.
      if (_mask != null)
      {
        double[] maskData = _mask.Data;
        for (int i = 0; i < _dst.RTotal; i++)
          dstData[i] = f.Apply(R[i], dstData[i], maskData[i]);
      }
      else
      {
        for (int i = 0; i < _dst.RTotal; i++)
          dstData[i] = f.Apply(R[i], dstData[i]);
      }

      _dst.VoxelsChanged();
    }



    public override BitmapImage Icon
    {
      get
      {
        return WPFHelper.GetImageFromResource("Resources/tool_gaussianblur.png", "MonolithCore");
      }
    }



  }
}
