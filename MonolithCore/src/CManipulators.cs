/*
 * Defines 3D manipulator types and small helpers used during interactive editing. CManipulator
 * adds a name that raises change notifications to a visual with a transform. CPointGrip draws
 * itself as a textured point that stays faintly visible behind other geometry. EigenSystem3D wraps
 * a shared solver for symmetric 3x3 tensors and records whether the last solve succeeded. CSizeBox
 * holds two corners with property notifications. CDragInfo tracks mouse positions and a drag plane
 * during a drag, and LocalConstraintEventArgs carries a point that a handler may replace.
 */
using System;
using System.ComponentModel;
using CGeometrica;
using RenderingGeneric;
using SyneRia;
using System.Windows;


namespace MonolithCore
{
    public class CManipulator : CVisual3dBaseWithTransform
    {
        //============ Properties ============

        protected string name = "";
        /// <summary>
        /// Raises PropertyChanged for "Name" on every set, even when the value does not change.
        /// </summary>
        public String Name { get { return name; } set { name = value; NotifyPropertyChanged("Name"); } }

        public CManipulator(string name, RenderingContext rc, int pass = 0, bool hasTransform = false)
            : base(rc, pass, hasTransform)
        {
            Name = name;
        }
    }

    /// <summary>
    /// A point handle drawn at OffsetGlobal with the grip texture. Size is the point size passed to
    /// the drawer.
    /// </summary>
    public class CPointGrip : CManipulator
    {
        //============ Fields ==========

        private double size = 0.03;

        //============ Properties ============

        public double Size { get { return size; } set { size = value; ScheduleRedraw(); } }

        //============ Methods ===============

        public CPointGrip(string name, RenderingContext rc, int pass = 0) : base(name, rc, pass) { }

        public override void RenderForSelection(RenderingContext rc)
        {
            if (!IsVisible) return;
            rc.DisableTexture();

            // The selection pass draws the same point but sets no colour and leaves depth testing
            // as it is.
            RenderSelectionCore(rc);
        }

        public override void Render(RenderingContext rc)
        {
            if (!IsVisible)
                return;

            rc.DisableTexture();
            // Saved so the depth test state can be restored after the two passes below.
            bool oldDepthTest = rc.DepthTest;
            rc.UseShader(null);
            // The first pass ignores depth and draws at alpha 0.1, so any part of the grip hidden
            // by geometry still shows faintly. The second pass uses depth testing at full alpha
            // and draws the unhidden part solidly over it.
            rc.DepthTest = false;
            rc.Draw.Color(CurrentColor[0], CurrentColor[1], CurrentColor[2], 0.1);
            RenderCore(rc);
            rc.DepthTest = true;
            rc.Draw.Color(CurrentColor[0], CurrentColor[1], CurrentColor[2], 1);
            RenderCore(rc);
            rc.DepthTest = oldDepthTest;
        }

        public override void RenderCore(RenderingContext rc)
        {
            rc.Draw.PointSize(Size);
            rc.Draw.Point(OffsetGlobal, rc.GripTexture);
        }

        public override void RenderSelectionCore(RenderingContext rc)
        {
            rc.Draw.PointSize(Size);
            rc.Draw.Point(OffsetGlobal, rc.GripTexture);
        }
    }

    /// <summary>
    /// Eigen decomposition of a symmetric 3x3 tensor. UndefinedFlag is 0 before any solve and 1
    /// after a failed solve. It is 2 after a successful solve, and also, by default, when built
    /// from explicit vectors.
    /// </summary>
    public struct EigenSystem3D
    {
        public CVector Vector1;
        public CVector Vector2;
        public CVector Vector3;
        public double Value1;
        public double Value2;
        public double Value3;
        public byte UndefinedFlag;

        /// <summary>
        /// One solver shared by all instances. Its EigenValues and EigenVectors arrays are read
        /// right after each call.
        /// </summary>
        public static Daltevo.C_eigensystemRSym3x3D Evaluator = new Daltevo.C_eigensystemRSym3x3D();

        public EigenSystem3D(TensorSym3D tensor)
        {
            Vector1 = CVector.Xaxis;
            Vector2 = CVector.Yaxis;
            Vector3 = CVector.Zaxis;
            Value1 = 0;
            Value2 = 0;
            Value3 = 0;
            UndefinedFlag = 0;
            // If this solve fails, the axis vectors and zero values set above stay in place and
            // the flag becomes 1.
            Compute(tensor);
        }
        public EigenSystem3D(CVector e1, CVector e2, CVector e3, double v1,double v2,double v3, byte _UndefinedFlag=2)
        {
            Vector1 = e1;
            Vector2 = e2;
            Vector3 = e3;
            Value1 = v1;
            Value2 = v2;
            Value3 = v3;
            UndefinedFlag = _UndefinedFlag;
        }
        public bool Compute(double xx, double yy, double zz, double xy, double yz, double zx)
        { 
            if (Evaluator.CalculateEigenSystem(xx, yy, zz, xy, yz, zx))
            {
                Value1 = Evaluator.EigenValues[0];
                Value2 = Evaluator.EigenValues[1];
                Value3 = Evaluator.EigenValues[2];

                // EigenVectors is a flat array with three consecutive entries per vector: indices
                // 0-2 give the first vector, 3-5 the second and 6-8 the third.
                Vector1.Set(Evaluator.EigenVectors[0], Evaluator.EigenVectors[1], Evaluator.EigenVectors[2]);
                Vector2.Set(Evaluator.EigenVectors[3], Evaluator.EigenVectors[4], Evaluator.EigenVectors[5]);
                Vector3.Set(Evaluator.EigenVectors[6], Evaluator.EigenVectors[7], Evaluator.EigenVectors[8]);

                Vector1.Normalize();
                Vector2.Normalize();
                Vector3.Normalize();
                UndefinedFlag = 2;
                return true;
            }

            // On failure the values and vectors are left untouched, so they keep whatever they
            // held before.
            UndefinedFlag = 1;
            return false; 
        }
        public bool Compute(TensorSym3D tensor)
        {
            // The off-diagonal terms are passed in XY, YZ, ZX order to match the parameter list.
            return Compute(tensor.XX, tensor.YY, tensor.ZZ, tensor.XY, tensor.YZ, tensor.ZX);
        }
        public bool IsUndefined { get { return UndefinedFlag == 1; } }
        public bool IsFine { get { return UndefinedFlag == 2; } }
    }

    /// <summary>
    /// An axis-aligned box given by two corners, (0,0,0) and (1,1,1) by default. Nothing requires
    /// the first corner to be smaller than the second.
    /// </summary>
    public class CSizeBox : INotifyPropertyChanged
    {
        //============ Fields ==========

        private double mX0 = 0;
        private double mY0 = 0;
        private double mZ0 = 0;
        private double mX1 = 1;
        private double mY1 = 1;
        private double mZ1 = 1;

        //============ Methods ===============

        public void Set(CVector p0, CVector p1)
        {
            Set(p0.x, p0.y, p0.z, p1.x, p1.y, p1.z);
        }
        public void Set(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            // Each assignment goes through its property, so one call to Set raises six
            // PropertyChanged notifications, one per coordinate.
            X0 = x0;
            Y0 = y0;
            Z0 = z0;

            X1 = x1;
            Y1 = y1;
            Z1 = z1;
        }

        /// <summary>
        /// Builds a new vector from the stored coordinates on each read.
        /// </summary>
        public CVector P0 { get { return new CVector(mX0, mY0, mZ0); } }
        public CVector P1 { get { return new CVector(mX1, mY1, mZ1); } }

        public double X0 { get { return mX0; } set { mX0 = value; NotifyPropertyChanged("X0"); } }
        public double Y0 { get { return mY0; } set { mY0 = value; NotifyPropertyChanged("Y0"); } }
        public double Z0 { get { return mZ0; } set { mZ0 = value; NotifyPropertyChanged("Z0"); } }

        public double X1 { get { return mX1; } set { mX1 = value; NotifyPropertyChanged("X1"); } }
        public double Y1 { get { return mY1; } set { mY1 = value; NotifyPropertyChanged("Y1"); } }
        public double Z1 { get { return mZ1; } set { mZ1 = value; NotifyPropertyChanged("Z1"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class CDragInfo
    {
        public bool hasFixedDragPlane;
        public DragInfoValidationDelegate validator;
        public CVector mousedownGlobal = new CVector();
        public CVector mouseDifGlobal = new CVector();
        public CVector newGlobalPosition;
        public CVector validatedGlobalPosition;
        CVector2 _mousedownScreen = new CVector2();
        /// <summary>
        /// Setting the press position also sets the previous and current positions to it. Both
        /// screen differences therefore stay zero until mouseScreenNow moves.
        /// </summary>
        public CVector2 mousedownScreen { get { return _mousedownScreen; } set { _mousedownScreen = value; mouseScreenPrevious = value; mouseScreenNow = value; } }
        public CVector2 mouseScreenPrevious = new CVector2();
        public CVector2 mouseScreenNow = new CVector2();
        /// <summary>
        /// The total screen movement since the press. For example, a press at (100,50) and a
        /// current position of (130,40) give (30,-10).
        /// </summary>
        public CVector2 mouseScreenDifFromDown { get {
            return mouseScreenNow - _mousedownScreen;
        } }
        /// <summary>
        /// The movement since the previous sample only, unlike the total above.
        /// </summary>
        public CVector2 mouseScreenDif { get { return mouseScreenNow - mouseScreenPrevious; } }
        /// <summary>
        /// By default, the plane through the origin with a Z-axis normal.
        /// </summary>
        public CPlane dragPlane = new CPlane(CVector.Origin, CVector.Zaxis);
    }
    public class LocalConstraintEventArgs:EventArgs
    {
        public CVector localP;
        public CVector newP = new CVector();
        public bool Modified = false;
        /// <summary>
        /// newP starts as the given point and Modified starts as false, so a handler that changes
        /// nothing leaves the input point as the result.
        /// </summary>
        public LocalConstraintEventArgs(CVector _localP) { localP = _localP;newP = _localP; }
    }
}
