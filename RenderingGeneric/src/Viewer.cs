using System;
using CGeometrica;

namespace RenderingGeneric
{
    /// <summary>
    /// Perspective camera looking at Tpoint from Distance, at azimuth AngleXY and elevation AngleZ
    /// (radians), with z up. Screen coordinates run from the lower left corner over Width by
    /// Height; screen z is the depth 0..1 between the near and the far plane.
    /// </summary>
    public class Viewer
    {
        protected RenderingContext Context;

        private CVector tpoint = new CVector(0, 0, 0);
        private double angleXY = 0;
        private double angleZ = 0;
        private double distance = 10;
        private double fovDeg = 45;
        private double nearPlane = 0.1;
        private double farPlane = 1000;
        private double width = 1;
        private double height = 1;

        private CVector vpoint;
        private CVector vx;
        private CVector vy;
        private CVector vz;

        /// <summary>
        /// Rebuilt by Update: world to eye, eye to clip, and their product.
        /// </summary>
        public CMatrix ViewMatrix = new CMatrix();
        public CMatrix ProjectionMatrix = new CMatrix();
        public CMatrix PVMatrix = new CMatrix();

        /// <summary>
        /// Mouse position on screen (z = depth read under it), the 3D point there, and a matrix
        /// translating to that point; set by PickMouseZ.
        /// </summary>
        public CVector Mouse2d = new CVector();
        public CVector Mouse3d = new CVector();
        public CMatrix MouseMatrix = new CMatrix();
        public bool IsMouseOnBackground = true;

        private float[] depth = new float[1];

        public Viewer(RenderingContext rc)
        {
            Context = rc;
            Update();
        }

        // Every setter rebuilds the matrices through Update, which also asks for a redraw.
        public CVector Tpoint { get { return tpoint; } set { tpoint = value; Update(); } }
        public double AngleXY { get { return angleXY; } set { angleXY = value; Update(); } }
        public double AngleZ { get { return angleZ; } set { angleZ = value; Update(); } }
        public double Distance { get { return distance; } set { distance = value; Update(); } }
        public double FovDeg { get { return fovDeg; } set { fovDeg = value; Update(); } }
        public double NearPlane { get { return nearPlane; } set { nearPlane = value; Update(); } }
        public double FarPlane { get { return farPlane; } set { farPlane = value; Update(); } }
        public double Width { get { return width; } set { width = value; Update(); } }
        public double Height { get { return height; } set { height = value; Update(); } }

        /// <summary>
        /// Eye point, and the camera axes in world space: VX right, VY up, VZ from the target
        /// towards the eye (the camera looks along -VZ).
        /// </summary>
        public CVector Vpoint { get { return vpoint; } }
        public CVector VX { get { return vx; } }
        public CVector VY { get { return vy; } }
        public CVector VZ { get { return vz; } }

        public void Update()
        {
            double cxy = Math.Cos(angleXY), sxy = Math.Sin(angleXY);
            double cz = Math.Cos(angleZ), sz = Math.Sin(angleZ);
            // The axes come straight from the angles, so looking straight down (AngleZ = pi/2)
            // still gives a valid frame.
            vz = new CVector(cz * cxy, cz * sxy, sz);
            vx = new CVector(-sxy, cxy, 0);
            vy = new CVector(-sz * cxy, -sz * sxy, cz);
            vpoint = tpoint + vz * distance;

            // Column-major: the rows of the rotation are VX, VY and VZ.
            double[] v = ViewMatrix.M;
            v[0] = vx.x; v[4] = vx.y; v[8] = vx.z; v[12] = -(vx * vpoint);
            v[1] = vy.x; v[5] = vy.y; v[9] = vy.z; v[13] = -(vy * vpoint);
            v[2] = vz.x; v[6] = vz.y; v[10] = vz.z; v[14] = -(vz * vpoint);
            v[3] = 0; v[7] = 0; v[11] = 0; v[15] = 1;

            // Symmetric frustum with vertical field of view FovDeg, depth mapped to -1..1.
            double f = 1.0 / Math.Tan(fovDeg * Math.PI / 360.0);
            double[] p = ProjectionMatrix.M;
            for (int i = 0; i < 16; i++) p[i] = 0;
            p[0] = f * height / width;
            p[5] = f;
            p[10] = (farPlane + nearPlane) / (nearPlane - farPlane);
            p[11] = -1;
            p[14] = 2 * farPlane * nearPlane / (nearPlane - farPlane);

            PVMatrix.Product(ProjectionMatrix, ViewMatrix);
            // Not while a pass runs: MLViewer's main pass re-aims its light every frame, which
            // would otherwise ask for frames without end.
            if (Context != null && Context.CurrentPass == null) Context.ScheduleRedraw();
        }

        /// <summary>
        /// World point to screen point: x and y in pixels from the lower left, z the depth 0..1.
        /// </summary>
        public void Project(ref CVector screen, ref CVector world)
        {
            CVector d = world - vpoint;
            double ex = vx * d, ey = vy * d, ez = vz * d;
            double[] p = ProjectionMatrix.M;
            double w = -ez;
            screen.x = (p[0] * ex / w + 1) * 0.5 * width;
            screen.y = (p[5] * ey / w + 1) * 0.5 * height;
            screen.z = ((p[10] * ez + p[14]) / w + 1) * 0.5;
        }

        /// <summary>
        /// Screen point (x, y, depth 0..1) back to the world point, the inverse of Project.
        /// </summary>
        public void UnProject(ref CVector screen, ref CVector world)
        {
            double[] p = ProjectionMatrix.M;
            double nx = screen.x / width * 2 - 1;
            double ny = screen.y / height * 2 - 1;
            double nz = screen.z * 2 - 1;
            double ez = -p[14] / (nz + p[10]);
            double ex = nx * (-ez) / p[0];
            double ey = ny * (-ez) / p[5];
            world = vpoint + vx * ex + vy * ey + vz * ez;
        }

        /// <summary>
        /// Reads the depth under (x, y) from the frame just drawn and places Mouse3d there. A depth
        /// of 1 (the cleared far plane) means no geometry lies under the mouse.
        /// </summary>
        public void PickMouseZ(double x, double y)
        {
            Context.ReadDepth((int)x, (int)y, 1, 1, ref depth);
            Mouse2d = new CVector(x, y, depth[0]);
            IsMouseOnBackground = depth[0] >= 1.0;
            UnProject(ref Mouse2d, ref Mouse3d);
            MouseMatrix.Identity();
            MouseMatrix.SetTranslation(Mouse3d);
        }

        /// <summary>
        /// The line under the mouse from the near plane (P0) to the far plane (V1).
        /// </summary>
        public CLine MouseRay
        {
            get
            {
                CVector s0 = new CVector(Mouse2d.x, Mouse2d.y, 0);
                CVector s1 = new CVector(Mouse2d.x, Mouse2d.y, 1);
                CVector p0 = new CVector();
                CVector p1 = new CVector();
                UnProject(ref s0, ref p0);
                UnProject(ref s1, ref p1);
                return new CLine(p0, p1);
            }
        }
    }
}
