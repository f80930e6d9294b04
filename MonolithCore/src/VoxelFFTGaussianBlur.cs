/*
 * Smooths a voxel channel by multiplying its 3D Fourier spectrum by a Gaussian and transforming
 * back. The Periodic setting picks the path. With Periodic set, the volume is transformed as is,
 * so the blur wraps across opposite faces. Otherwise the volume is first placed in a zero-filled
 * buffer padded by 10 voxels per side, and only the unpadded region is read back. Both paths write
 * the real part of the result into the destination through a composition function, optionally
 * weighted by a mask, and then signal that the voxels changed.
 */
using System;
using System.Collections.Generic;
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
  public class VoxelFFTGaussianBlur : VoxelChannelFilter
  {
    public double mValue;
    public bool mPeriodic;

    Daltevo.FFT3D FFT = new Daltevo.FFT3D();
    List<double> R = new List<Double>();
    List<double> I = new List<Double>();

    public VoxelFFTGaussianBlur()
    {
    }

    public override bool AppearsInUI { get { return true; } }

    public override System.Guid GUID
    {
      get { return new System.Guid("{D0EE48F4-053F-4E15-B517-3DFCB8AD08B6}"); }
    }

    public override string TypeName { get { return "Gaussian Blur"; } }

    public override string Description { get { return "Gaussian blur smoothing"; } }

    public override string CategoryName
    {
      get { return TOOLCATEGORIES.FILTER; }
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
      // Every change to Value or Periodic calls FilterUpdate and raises the change notification
      // named after the property, so the UI bindings and the filter result stay current.
      set
      {
        mValue = value;
        FilterUpdate();
        NotifyPropertyChanged("Value");
      }
    }

    [CFileSerializableAttr]
    public bool Periodic
    {
      get { return mPeriodic; }
      set
      {
        mPeriodic = value;
        FilterUpdate();
        NotifyPropertyChanged("Periodic");
      }
    }

    

    public override bool BuildUI(UICreationContext uiContext)
    {
      base.BuildUI(uiContext);
      // The radius slider is limited to 0 to 0.3. At 0 every spectral weight is exp(0) = 1, so the
      // spectrum passes through unchanged.
      uiContext.AddSliderWithText(this.Value, 0, 0.3, "Radius", "Value");
      uiContext.AddCheckBox(this.Periodic, "Periodic", "Periodic");
      return true;
    }

    public override void Apply(MonolithLib.VoxelChannel _src, MonolithLib.VoxelChannel _dst, MonolithLib.VoxelChannel _mask, VoxelCompositionFunction _f)
    {
      if (_dst == null || _src == null)
        return;

      int index = 0;
      double[] dstData = _dst.Data;
      double[] srcData = _src.Data;

      if (Periodic)
      {
        R.Clear();
        I.Clear();

        index = 0;
        for (int z = 0; z < _dst.Rz; z++)
          for (int y = 0; y < _dst.Ry; y++)
            for (int x = 0; x < _dst.Rx; x++)
            {
              R.Add(srcData[z * _dst.Rxy + y * _dst.Rx + x]);
              I.Add(0);
              index++;
            }

        // A null composition function falls back to Copy.
        VoxelCompositionFunction f = (_f == null ? VoxelCompositionFunction.Copy : _f);

        FFT.ForwardTransform(ref R, ref I, _dst.Rz, _dst.Ry, _dst.Rx);

        //Apply the transfer function...
        double sigma = Value * _dst.Rx * 2;
        // These constants map each FFT index to a normalized frequency. For Rx = 8: ox = 4, hx =
        // 4, sx = 0.25, so x = 0 gives 0, x = 4 gives -1 and x = 7 gives -0.25. For an odd size
        // such as Rx = 5, x = 0 gives (2 - 2.5) × 0.4 = -0.2 rather than 0.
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

              double val = vx * vx + vy * vy + vz * vz;
              // Each weight is a Gaussian in squared normalized frequency. Both real and imaginary
              // parts are scaled by it, so phase is kept. For example, Value 0.1 with Rx 64 gives
              // sigma 12.8, and at vx = 0.1 the weight is exp(-163.84 × 0.01) ≈ 0.19.
              double weight = Math.Exp(-sigma * sigma * val);
              R[index] *= weight;
              I[index] *= weight;
              index++;
            }
          }
        }

        FFT.BackwardTransform(ref R, ref I, _dst.Rz, _dst.Ry, _dst.Rx);

        // Only the real part R is read after the backward transform. With a mask, each voxel's
        // mask value is passed to the composition function alongside the new and old values.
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
      }
      else
      {
        // BK is the zero padding added to each side of every axis. It keeps the blur from wrapping
        // around, so voxels near a face mix with zeros. For Rx = 64, the padded width is 84.
        int BK = 10;

        //Pad the data array by 10 int each side. Need to create the padded clipboard the correct size.
        //Then transfer time domain data to the data array.
        int bXRes = _dst.Rx + BK * 2;
        int bYRes = _dst.Ry + BK * 2;
        int bZRes = _dst.Rz + BK * 2;

        int bXRes_bYRes = bXRes * bYRes;
        int bXRes_bYRes_bZRes = bXRes * bYRes * bZRes;

        int bXDom = _src.Rx;
        int bXYDom = _src.Rxy;

        R.Clear();
        I.Clear();
        
        // The whole padded buffer starts at zero, so only the interior copied below is non-zero
        // before the transform.
        for (int i = 0; i < bXRes_bYRes_bZRes; i++)
        {
          R.Add(0);
          I.Add(0);
        }

        index = 0;
        for (int z = 0; z < _dst.Rz; z++)
          for (int y = 0; y < _dst.Ry; y++)
            for (int x = 0; x < _dst.Rx; x++)
            {
              // Each source voxel (x, y, z) goes to the padded position shifted by BK on every
              // axis. The read-back loops below use the same formula to find it again.
              index = (z + BK) * bXRes_bYRes + (y + BK) * bXRes + BK + x;
              R[index] = srcData[x + y * bXDom + z * bXYDom];
            }

        VoxelCompositionFunction f = (_f == null ? VoxelCompositionFunction.Copy : _f);

        FFT.ForwardTransform(ref R, ref I, bZRes, bYRes, bXRes);

        //Apply the transfer function...
        double SIGMA = Value * _dst.Rx * 2;

        // The frequency grid is built on the padded dimensions, while SIGMA still comes from the
        // unpadded Rx.
        double HX = bXRes * 0.5;
        double HY = bYRes * 0.5;
        double HZ = bZRes * 0.5;
        double SX = 2.0 / bXRes;
        double SY = 2.0 / bYRes;
        double SZ = 2.0 / bZRes;
        int OX = bXRes / 2;
        int OY = bYRes / 2;
        int OZ = bZRes / 2;

        index = 0;
        for (int z = 0; z < bZRes; z++)
        {
          double VZ = (((z + OZ) % bZRes) - HZ) * SZ;
          for (int y = 0; y < bYRes; y++)
          {
            double VY = (((y + OY) % bYRes) - HY) * SY;
            for (int x = 0; x < bXRes; x++)
            {
              double VX = (((x + OX) % bXRes) - HX) * SX;

              var val = VX * VX + VY * VY + VZ * VZ;
              var weight = Math.Exp(-SIGMA * SIGMA * val);
              R[index] *= weight;
              I[index] *= weight;
              index++;
            }
          }
        }

        FFT.BackwardTransform(ref R, ref I, bZRes, bYRes, bXRes);

        if(_mask != null)
        {
          double[] maskData = _mask.Data;
          index = 0;
          int index_dst = 0;
          for (int z = 0; z < _dst.Rz; z++)
            for (int y = 0; y < _dst.Ry; y++)
              for (int x = 0; x < _dst.Rx; x++) {
                // Only the interior of the padded result is read. index_dst walks the destination
                // linearly in the same z-y-x order.
                index = (z + BK) * bXRes_bYRes + (y + BK) * bXRes + BK + x;
                dstData[index_dst] = f.Apply(R[index], dstData[index_dst], maskData[index_dst]);
                index_dst++;
              }
        } else
        {
          index = 0;
          int index_dst = 0;
          for (int z = 0; z < _dst.Rz; z++)
            for (int y = 0; y < _dst.Ry; y++)
              for (int x = 0; x < _dst.Rx; x++){
                index = (z + BK) * bXRes_bYRes + (y + BK) * bXRes + BK + x;
                dstData[index_dst] = f.Apply(R[index], dstData[index_dst]);
                index_dst++;
              }
        }
        
      }

      // Both paths end here, so the change notification fires once after the destination has been
      // written.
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
