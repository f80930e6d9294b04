/*
 * A curve vertex that pairs a 3D point P with a scalar parameter T.
 */
using CGeometrica;

namespace MonolithCore
{
  public struct MLCurveVertex
  {
    public CVector P;
    public double T;

    public MLCurveVertex(double x, double y, double z, double t)
    {
      P = new CVector(x,y,z);
      T = t;
    }
  }
}
