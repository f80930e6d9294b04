using CGeometrica;

namespace SyneRia
{
    /// <summary>
    /// Results at one section point of a beam: t runs from 0 at Node0 to 1 at Node1, and (yL, zL)
    /// is the offset of the point in the section. The L-suffixed vectors are in the beam's local
    /// axes and are filled by StatBeam.GetInterpolatedAxisResultsAt and GetSectionPointResult.
    /// </summary>
    public class StatBeamResults
    {
        public double t;
        public double yL;
        public double zL;

        public CVector QloadL = CVector.Origin;     // distributed load
        public CVector AxisdeflL = CVector.Origin;  // deflection of the beam axis
        public CVector AxisrotL = CVector.Origin;   // rotation of the beam axis
        public CVector ForceL = CVector.Origin;     // axial force and shears
        public CVector MomentL = CVector.Origin;    // torsion and bending moments
        public CVector DeflL = CVector.Origin;      // deflection of the section point

        public double VirtualWork;
        public double Stress;                        // normal stress at the section point
    }
}
