/*
 * Holds the section values of a beam cross-section (area, two second moments, a torsion constant)
 * along with a closed 2D outline made of edge segments. A caller builds it with a name and a
 * material and then calls one shape method. That method overwrites every numeric value, sets the
 * shape type and rebuilds Segments from an empty list. A later shape call replaces the earlier
 * shape entirely. Each segment has two endpoints in the plane z = 0 and an outward unit normal at
 * each end. ToString summarises the type, area and material.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using CGeometrica;
using Daltevo;

namespace SyneRia
{
    public class StatCrossSection
    {
        public int id;
        /// <summary>
        /// Only ToString reads this here, and ToString skips it when it is null.
        /// </summary>
        public StatMaterial Material;
        /// <summary>
        /// All four stay 0 until a shape method runs, and each shape method overwrites all four.
        /// </summary>
        public double Izz = 0, Iyy = 0, Jxx = 0, Area = 0;
        public double cy = 0, cz = 0, rr = 0;     
        /// <summary>
        /// Before any shape method runs, this holds the enum's default value.
        /// </summary>
        private CROSSSECTIONS CrossSectionType;
        /// <summary>
        /// Edges run counterclockwise, with each edge's end p1 equal to the next edge's start p0,
        /// so the list closes on itself.
        /// </summary>
        public List<S_segment> Segments = new List<S_segment>();
        public string Name = "";

        public StatCrossSection(string _name, StatMaterial _m) { Name = _name; Material = _m; }

        public override string ToString()
        {
            // This produces text such as "FECrossSection:[TYPE][Area=0.0036 m², Material=...]".
            // The material part is dropped when Material is null.
            string s = "FECrossSection:[" + CrossSectionType.ToString() + "]";
            s += "[";
            s += "Area=" + Area.ToString() + " m²";
            if (this.Material != null)
            {
                s += ", Material=" + this.Material.MaterialType.ToString();
            }
            s += "]";
            return s;
        }

        public CROSSSECTIONS CSType { get { return CrossSectionType; } }

        /// <summary>
		/// User defined cross-section. Outer siluette is not calculated.
		/// </summary>
		/// <param name="_Area"></param>
		/// <param name="_Iyy"></param>
		/// <param name="_Izz"></param>
		/// <param name="_Jxx"></param>
        public void Generic(double _Area, double _Iyy, double _Izz, double _Jxx)
        {
            // Absolute values keep the section values non-negative whatever sign the caller
            // passes.
            Area = Math.Abs(_Area);
            Iyy = Math.Abs(_Iyy);
            Izz = Math.Abs(_Izz);
            Jxx = Math.Abs(_Jxx);
            // This gives an outline for display only. For example, Area 0.04 gives sqrt 0.2, so rr
            // is 0.3 and the square spans -0.15 to 0.15 on both coordinates.
            rr = Math.Sqrt(Area) * 1.5;
            cy = rr; cz = rr;
            double a = rr;
            CrossSectionType = CROSSSECTIONS.GENERIC;
            Segments.Clear();
            S_segment seg = new S_segment();
            // For square outlines, both ends of an edge get the same face normal, so the normals
            // jump at the corners.
            seg.n0.Set(0, -1, 0);
            seg.p0.Set(-a * 0.5, -a * 0.5, 0);
            seg.n1.Set(0, -1, 0);
            seg.p1.Set(a * 0.5, -a * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(1, 0, 0);
            seg.p0.Set(a * 0.5, -a * 0.5, 0);
            seg.n1.Set(1, 0, 0);
            seg.p1.Set(a * 0.5, a * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(0, 1, 0);
            seg.p0.Set(a * 0.5, a * 0.5, 0);
            seg.n1.Set(0, 1, 0);
            seg.p1.Set(-a * 0.5, a * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(-1, 0, 0);
            seg.p0.Set(-a * 0.5, a * 0.5, 0);
            seg.n1.Set(-1, 0, 0);
            seg.p1.Set(-a * 0.5, -a * 0.5, 0);
            Segments.Add(seg);
        }

        /// <summary>
        /// Circular tube cross-section with inner radius r1 and outer radius r2
        /// </summary>
        /// <param name="_r1"></param>
        /// <param name="_r2"></param>
        public void CircHollow(double _r1, double _r2, int _segnum = 7)
        {
            rr = _r2;
            // For example, r1 = 0.05 and r2 = 0.1 give Area = π·0.0075 ≈ 0.02356, Iyy = Izz ≈
            // 7.36e-5 and Jxx ≈ 1.47e-4. Jxx is always twice Iyy.
            Area = Math.PI * (_r2*_r2 - _r1*_r1);
            Iyy = Math.PI * (_r2 * _r2 * _r2 * _r2 - _r1 * _r1 * _r1 * _r1) / 4.0;
            Izz = Iyy;
            Jxx = Math.PI * (_r2 * _r2 * _r2 * _r2 - _r1 * _r1 * _r1 * _r1) / 2.0;
            cy = _r2; cz = _r2;
            CrossSectionType = CROSSSECTIONS.CIRCLE_HOLLOW;
            Segments.Clear();
            int i;
            S_segment seg = new S_segment();
            // With the default 7, the outline is a heptagon with its vertices on radius _r2. The
            // inner radius never enters the outline. If _segnum is 0 or negative, the loop body
            // never runs and Segments stays empty.
            double dang = 2.0 * Math.PI / _segnum; 
            for (i = 0; i < _segnum; i++)
            {
                // The unit radial vector at each vertex serves as the normal, and scaling it by
                // the radius gives the point. Segment i ends at the angle where segment i+1
                // starts, so neighbours share both the point and the normal there.
                seg.n0.Set(Math.Cos(i*dang), Math.Sin(i*dang), 0);
                seg.p0 = seg.n0;
                seg.p0 = seg.p0 * _r2;
                seg.n1.Set(Math.Cos(i*dang+dang), Math.Sin(i*dang+dang), 0);
                seg.p1 = seg.n1;
                seg.p1 = seg.p1 * _r2;
                Segments.Add(seg);
            }
        }

        /// <summary>
        /// Solid cross-section with circle siluette
        /// </summary>
        /// <param name="_r"></param>
        public void CircSolid(double _r, int _segnum = 7)
        {
            rr = _r;
            // For example, _r = 0.1 gives Area ≈ 0.0314, Iyy = Izz ≈ 7.85e-5 and Jxx ≈ 1.57e-4.
            Area = Math.PI * _r * _r;
            Iyy = Math.PI * (_r * _r * _r * _r) / 4.0;
            Izz = Iyy;
            Jxx = Math.PI * (_r * _r * _r * _r) / 2.0;
            cy = _r; cz = _r;
            CrossSectionType = CROSSSECTIONS.CIRCLE_SOLID;
            Segments.Clear();
            int i;
            S_segment seg = new S_segment();
            // The outline is built the same way as in CircHollow, a _segnum-sided polygon with
            // radial normals.
            double dang = 2.0 * Math.PI / _segnum;
            for (i = 0; i < _segnum; i++)
            {
                seg.n0.Set(Math.Cos(i * dang), Math.Sin(i * dang), 0);
                seg.p0 = seg.n0;
                seg.p0 = seg.p0 * _r;
                seg.n1.Set(Math.Cos(i * dang + dang), Math.Sin(i * dang + dang), 0);
                seg.p1 = seg.n1;
                seg.p1 = seg.p1 * _r;
                Segments.Add(seg);
            }
        }

        
        public void SqrHollow(double _d, double _thickness)
        {
            // The inner side is _d minus the thickness on both walls. For example, _d = 0.1 and
            // _thickness = 0.01 give an inner side of 0.08, Area = 0.01 − 0.0064 = 0.0036, Iyy =
            // Izz = 4.92e-6 and Jxx = 0.08³·0.01 = 5.12e-6.
            double th2 = _thickness * 2;
            Area = _d * _d - (_d - th2) * (_d - th2);
            Iyy = (_d * _d * _d * _d - (_d - th2) * (_d - th2) * (_d - th2) * (_d - th2)) / 12.0;
            Izz = Iyy; Jxx = (_d - th2) * (_d - th2) * (_d - th2) * _thickness;
            cy = _d * 0.5; cz = _d * 0.5;
            rr = _d * 0.5;
            CrossSectionType = CROSSSECTIONS.SQUARE_HOLLOW;
            // Only the outer square goes into Segments. The wall thickness affects the section
            // values only.
            Segments.Clear();
            S_segment seg = new S_segment();
            seg.n0.Set(0, -1, 0);
            seg.p0.Set(-_d*0.5, -_d*0.5, 0);
            seg.n1.Set(0, -1, 0);
            seg.p1.Set(_d*0.5, -_d*0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(1, 0, 0);
            seg.p0.Set(_d * 0.5, -_d * 0.5, 0);
            seg.n1.Set(1, 0, 0);
            seg.p1.Set(_d * 0.5, _d * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(0, 1, 0);
            seg.p0.Set(_d * 0.5, _d * 0.5, 0);
            seg.n1.Set(0, 1, 0);
            seg.p1.Set(-_d * 0.5, _d * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(-1, 0, 0);
            seg.p0.Set(-_d * 0.5, _d * 0.5, 0);
            seg.n1.Set(-1, 0, 0);
            seg.p1.Set(-_d * 0.5, -_d * 0.5, 0);
            Segments.Add(seg);
        }

        public void SqrSolid(double _d)
        {
            Area = _d * _d;
            Iyy = _d * _d * _d * _d / 12.0;
            // Jxx scales with the fourth power of the side through a fixed factor. For example, _d
            // = 0.1 gives Jxx = 1.406e-5 and Iyy = Izz ≈ 8.33e-6.
            Izz = Iyy; Jxx = 0.1406 * _d * _d * _d * _d;
            cy = _d * 0.5; cz = _d * 0.5;
            rr = _d * 0.5;
            CrossSectionType = CROSSSECTIONS.SQUARE_SOLID;
            Segments.Clear();
            S_segment seg = new S_segment();
            seg.n0.Set(0, -1, 0);
            seg.p0.Set(-_d * 0.5, -_d * 0.5, 0);
            seg.n1.Set(0, -1, 0);
            seg.p1.Set(_d * 0.5, -_d * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(1, 0, 0);
            seg.p0.Set(_d * 0.5, -_d * 0.5, 0);
            seg.n1.Set(1, 0, 0);
            seg.p1.Set(_d * 0.5, _d * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(0, 1, 0);
            seg.p0.Set(_d * 0.5, _d * 0.5, 0);
            seg.n1.Set(0, 1, 0);
            seg.p1.Set(-_d * 0.5, _d * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(-1, 0, 0);
            seg.p0.Set(-_d * 0.5, _d * 0.5, 0);
            seg.n1.Set(-1, 0, 0);
            seg.p1.Set(-_d * 0.5, -_d * 0.5, 0);
            Segments.Add(seg);
        }


        public void RectangleSolid(double _dy, double _dz)
        {
            Area = _dy * _dz;
            // Iyy uses the cube of _dz and Izz the cube of _dy. For example, 0.2 by 0.1 gives Iyy
            // ≈ 1.67e-5 and Izz ≈ 6.67e-5.
            Iyy = _dy * (_dz * _dz * _dz) / 12.0;
            Izz = _dz * (_dy * _dy * _dy) / 12.0;
            double a, b;
            // The torsion formula needs a as the longer side and b as the shorter. Equal sides
            // take the else branch, which gives the same result.
            if (_dy > _dz)
            {
                a = _dy;
                b = _dz;
            }
            else
            {
                a = _dz;
                b = _dy;
            }
            // For example, 0.2 by 0.1 gives b/a = 0.5, so the bracket is 1/3 − 0.21·0.5·(1 −
            // 0.0052) ≈ 0.2289, and Jxx ≈ 0.0002·0.2289 ≈ 4.58e-5.
            Jxx = a * b * b * b * (1.0 / 3.0 - 0.21 * (b / a) * (1.0 - b * b * b * b / (12.0 * a * a * a * a)));
            cy = _dy * 0.5; cz = _dz * 0.5;
            // rr is half of _dy even when _dz is the larger side.
            rr = cy;
            CrossSectionType = CROSSSECTIONS.RECTANGLE_SOLID;
            Segments.Clear();
            S_segment seg = new S_segment();
            seg.n0.Set(0, -1, 0);
            seg.p0.Set(-_dy * 0.5, -_dz * 0.5, 0);
            seg.n1.Set(0, -1, 0);
            seg.p1.Set(_dy * 0.5, -_dz * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(1, 0, 0);
            seg.p0.Set(_dy * 0.5, -_dz * 0.5, 0);
            seg.n1.Set(1, 0, 0);
            seg.p1.Set(_dy * 0.5, _dz * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(0, 1, 0);
            seg.p0.Set(_dy * 0.5, _dz * 0.5, 0);
            seg.n1.Set(0, 1, 0);
            seg.p1.Set(-_dy * 0.5, _dz * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(-1, 0, 0);
            seg.p0.Set(-_dy * 0.5, _dz * 0.5, 0);
            seg.n1.Set(-1, 0, 0);
            seg.p1.Set(-_dy * 0.5, -_dz * 0.5, 0);
            Segments.Add(seg);
        }

        public void RectangleHollow(double _dy, double _dz, double _th)
        {
            // The inner opening is each outer size minus two walls. For example, 0.2 by 0.1 with
            // _th = 0.01 gives a 0.18 by 0.08 opening, Area = 0.02 − 0.0144 = 0.0056 and Jxx ≈
            // 2.09e-5.
            double dyy = _dy - _th * 2;
            double dzz = _dz - _th * 2;
            Area = _dy * _dz - dyy * dzz;
            Iyy = (_dy * (_dz * _dz * _dz) - dyy * (dzz * dzz * dzz)) / 12.0;
            Izz = (_dz * (_dy * _dy * _dy) - dzz * (dyy * dyy * dyy)) / 12.0;
            // This torsion formula treats the wall as a closed thin tube along the mid-line of the
            // wall, so it uses both the outer dimensions and _th.
            Jxx = 2.0 * _th * (_dy - _th) * (_dy - _th) * (_dz - _th) * (_dz - _th) / (_dy + _dz - 2.0 * _th);
            cy = _dy * 0.5; cz = _dz * 0.5;
            rr = cy;
            CrossSectionType = CROSSSECTIONS.RECTANGLE_HOLLOW;
            // As with the square tube, Segments holds only the outer rectangle.
            Segments.Clear();
            S_segment seg = new S_segment();
            seg.n0.Set(0, -1, 0);
            seg.p0.Set(-_dy * 0.5, -_dz * 0.5, 0);
            seg.n1.Set(0, -1, 0);
            seg.p1.Set(_dy * 0.5, -_dz * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(1, 0, 0);
            seg.p0.Set(_dy * 0.5, -_dz * 0.5, 0);
            seg.n1.Set(1, 0, 0);
            seg.p1.Set(_dy * 0.5, _dz * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(0, 1, 0);
            seg.p0.Set(_dy * 0.5, _dz * 0.5, 0);
            seg.n1.Set(0, 1, 0);
            seg.p1.Set(-_dy * 0.5, _dz * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(-1, 0, 0);
            seg.p0.Set(-_dy * 0.5, _dz * 0.5, 0);
            seg.n1.Set(-1, 0, 0);
            seg.p1.Set(-_dy * 0.5, -_dz * 0.5, 0);
            Segments.Add(seg);
        }

        


        /// <summary>
        /// Cross-section with I shape
        /// </summary>
        public void Ibeam(double _dlong, double _bshort, double _flangt, double _midplatet)
        {
            // Two flanges of width _bshort and thickness _flangt sit around a web of thickness
            // _midplatet that fills the depth left between them. For example, _dlong = 0.3,
            // _bshort = 0.15, _flangt = 0.01 and _midplatet = 0.006 give Area = 0.003 + 0.00168 =
            // 0.00468.
            Area = 2.0 * _bshort * _flangt + _midplatet * (_dlong - 2.0 * _flangt);
            Iyy = (_bshort * _dlong * _dlong* _dlong - (_bshort - _midplatet) * (_dlong - 2*_flangt) * (_dlong - 2 * _flangt) * (_dlong - 2 * _flangt)) / 12.0;
            Izz = (2*_flangt*_bshort*_bshort*_bshort -(_dlong - 2 * _flangt) * (_midplatet * _midplatet * _midplatet)) / 12.0;
            // This sums width times thickness cubed over three for the two flanges and the web.
            // With the example sizes, it gives Jxx = (3e-7 + 6.05e-8)/3 ≈ 1.20e-7.
            Jxx = (2*_flangt*_flangt*_flangt*_bshort + (_dlong-2*_flangt) * _midplatet * _midplatet * _midplatet) / 3.0;
            // cy follows the flange width and cz the depth. The outline below puts the width along
            // its first coordinate and the depth along its second.
            cy = _bshort * 0.5; cz = _dlong * 0.5;
            // rr is half the depth, which is the outline's larger extent whenever the depth
            // exceeds the flange width.
            rr = cz;
            CrossSectionType = CROSSSECTIONS.I_BEAM;
            Segments.Clear();
            S_segment seg = new S_segment();
            seg.n0.Set(0, -1, 0);
            seg.p0.Set(-_bshort * 0.5, -_dlong * 0.5, 0);
            seg.n1.Set(0, -1, 0);
            seg.p1.Set(_bshort * 0.5, -_dlong * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(1, 0, 0);
            seg.p0.Set(_bshort * 0.5, -_dlong  * 0.5, 0);
            seg.n1.Set(1, 0, 0);
            seg.p1.Set(_bshort * 0.5, -_dlong * 0.5 + _flangt, 0);
            Segments.Add(seg);
            // This edge is the top face of the bottom flange. It runs from the flange tip inward
            // to the web, so its outward normal points up, away from the steel.
            seg.n0.Set(0, 1, 0);
            seg.p0.Set(_bshort * 0.5, -_dlong * 0.5 + _flangt, 0);
            seg.n1.Set(0, 1, 0);
            seg.p1.Set(_midplatet * 0.5, -_dlong * 0.5 + _flangt, 0);
            Segments.Add(seg);
            seg.n0.Set(1, 0, 0);
            seg.p0.Set(_midplatet * 0.5, -_dlong * 0.5 + _flangt, 0);
            seg.n1.Set(1, 0, 0);
            seg.p1.Set(_midplatet * 0.5, _dlong * 0.5 - _flangt, 0);
            Segments.Add(seg);
            // This edge is the underside of the top flange. It runs outward from the web to the
            // tip, so its outward normal points down.
            seg.n0.Set(0, -1, 0);
            seg.p0.Set(_midplatet * 0.5, _dlong * 0.5 - _flangt, 0);
            seg.n1.Set(0, -1, 0);
            seg.p1.Set(_bshort * 0.5, _dlong * 0.5 - _flangt, 0);
            Segments.Add(seg);
            seg.n0.Set(1, 0, 0);
            seg.p0.Set(_bshort * 0.5, _dlong * 0.5 - _flangt, 0);
            seg.n1.Set(1, 0, 0);
            seg.p1.Set(_bshort * 0.5, _dlong * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(0, 1, 0);
            seg.p0.Set(_bshort * 0.5, _dlong * 0.5, 0);
            seg.n1.Set(0, 1, 0);
            seg.p1.Set(-_bshort * 0.5, _dlong * 0.5, 0);
            Segments.Add(seg);
            seg.n0.Set(-1, 0, 0);
            seg.p0.Set(-_bshort * 0.5, _dlong * 0.5, 0);
            seg.n1.Set(-1, 0, 0);
            seg.p1.Set(-_bshort * 0.5, _dlong * 0.5 - _flangt, 0);
            Segments.Add(seg);
            seg.n0.Set(0, -1, 0);
            seg.p0.Set(-_bshort * 0.5, _dlong * 0.5 - _flangt, 0);
            seg.n1.Set(0, -1, 0);
            seg.p1.Set(-_midplatet * 0.5, _dlong * 0.5 - _flangt, 0);
            Segments.Add(seg);
            seg.n0.Set(-1, 0, 0);
            seg.p0.Set(-_midplatet * 0.5, _dlong * 0.5 - _flangt, 0);
            seg.n1.Set(-1, 0, 0);
            seg.p1.Set(-_midplatet * 0.5, -_dlong * 0.5 + _flangt, 0);
            Segments.Add(seg);
            seg.n0.Set(0, 1, 0);
            seg.p0.Set(-_midplatet * 0.5, -_dlong * 0.5 + _flangt, 0);
            seg.n1.Set(0, 1, 0);
            seg.p1.Set(-_bshort * 0.5, -_dlong * 0.5 + _flangt, 0);
            Segments.Add(seg);
            seg.n0.Set(-1, 0, 0);
            seg.p0.Set(-_bshort * 0.5, -_dlong * 0.5 + _flangt, 0);
            seg.n1.Set(-1, 0, 0);
            seg.p1.Set(-_bshort * 0.5, -_dlong * 0.5, 0);
            Segments.Add(seg);
        }

        
    }


}
