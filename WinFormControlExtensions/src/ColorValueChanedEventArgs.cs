/*
 * Immutable event data that copies a CColor's R, G, B, A and C values when it is constructed,
 * together with whether the change came from the mouse. The getters return those copied values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Runtime.Remoting;


namespace WinFormControlExtensions
 {
 public class ColorValueChanedEventArgs:EventArgs
  {
  private readonly double r;
  private readonly double g;
  private readonly double b;
  private readonly double a;
  private readonly Color c = Color.FromArgb(0, 0, 0, 0);
  private readonly bool mousetriggered = true;

  /// <summary>
  /// The values are read once here, so later changes to the CColor do not alter an event already
  /// raised.
  /// </summary>
  public ColorValueChanedEventArgs(CColor _ctr, bool _mtriggered)
   {
   r = _ctr.R;
   g = _ctr.G;
   b = _ctr.B;
   a = _ctr.A;
   c = _ctr.C;
   mousetriggered = _mtriggered;
   }

  public double R
   {
   get
    {
    return (r);
    }
   }

  public double G
   {
   get
    {
    return (g);
    }
   }

  public double B
   {
   get
    {
    return (b);
    }
   }

  public double A
   {
   get
    {
    return (a);
    }
   }

  public Color C
   {
   get
    {
    return (c);
    }
   }

  public bool Mousetriggered
   {
   get
    {
    return (mousetriggered);
    }
   }

  }
 }
