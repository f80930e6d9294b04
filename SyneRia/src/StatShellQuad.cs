/*
 * Builds and evaluates a flat four-node shell element with six freedoms per node; a triangle is
 * made by placing the same node in the last two slots. Calc sets the local axes, area and centre
 * from the node positions. BuildStiffnessMatrix then writes a 24 by 24 global stiffness. It forms
 * membrane, bending and reduced-integration transverse shear parts in local axes and rotates their
 * sum as Tᵀ·k·T. After the nodes carry displacements and rotations, RecoverForces turns them into
 * centre-point stresses, moments per unit width, transverse shears and a mean normal displacement,
 * and the result properties fetch these on demand. All work matrices are static and shared by
 * every instance, so two elements must not build or recover at the same time.
 */
using System;
using System.Windows.Forms;
using CGeometrica;

namespace SyneRia
{
    public class StatShellQuad : StatElementBasis
    {
        private static double[] dsp = new double[24],
        kdsp = new double[24];	// work arrays

        /// <summary>
        /// Shared 24 by 24 buffer that CalculateVirtualWork fills through BuildStiffnessMatrix; it
        /// only ever holds the last element built.
        /// </summary>
        private static double[,] QuadMatrix = new double[24, 24];

        /// <summary>
        /// Per-node scratch for RecoverForces: local node positions, local translations and local
        /// rotations.
        /// </summary>
        private static CVector[] Tp = new CVector[4],
        Tdu = new CVector[4],
        Tdr = new CVector[4];

        public double Temp;
        public double Temp2;

        // Static known stuff
        //
        private static double s_sqrt3i = 1.0 / Math.Sqrt(3.0);
        /// <summary>
        /// Positions, in the 24-entry vector of six freedoms per node (three translations then
        /// three rotations), of each node's two in-plane translations; k1 rows and columns map onto
        /// these in order.
        /// </summary>
        private static int[] nlm1 = { 0, 1, 6, 7, 12, 13, 18, 19 };
        /// <summary>
        /// Positions of each node's normal translation and its first two rotations, the 12 slots of
        /// k2; the third rotation, at 5, 11, 17 and 23, is in neither list.
        /// </summary>
        private static int[] nlm2 = { 2, 3, 4, 8, 9, 10, 14, 15, 16, 20, 21, 22 };

        /// <summary>
        /// Two by two Gauss points at ±1/√3, each with weight one, ordered (-,-), (+,-), (-,+),
        /// (+,+) in s and t.
        /// </summary>
        private static double[] s_spt = { -s_sqrt3i, s_sqrt3i, -s_sqrt3i, s_sqrt3i },
          s_tpt = { -s_sqrt3i, -s_sqrt3i, s_sqrt3i, s_sqrt3i };

        /// <summary>
        /// Shape values and their s and t derivatives at the four Gauss points, then the membrane
        /// block k1, the bending-plus-shear block k2, the assembled local matrix kk, the block
        /// rotation Tm, the product kk·Tm and the 3 by 3 axis matrix.
        /// </summary>
        private static double[,] s_npt = new double[4, 4],
           s_dnspt = new double[4, 4],
           s_dntpt = new double[4, 4],
           k1 = new double[8, 8],
           k2 = new double[12, 12],
           kk = new double[24, 24],
           Tm = new double[24, 24],
           kkT = new double[24, 24],
           TTkkT = new double[24, 24],
           mv = new double[3, 3];

        /// <summary>
        /// Fills the shape tables once with bilinear functions for nodes at (-1,-1), (1,-1), (1,1),
        /// (-1,1) in (s,t). Example: at the first point s = t = -0.577, N0 = 0.25·1.577·1.577 ≈
        /// 0.622.
        /// </summary>
        static StatShellQuad()
        {
            for (int i = 0; i < 4; i++)
            {
                double u = s_spt[i];
                double v = s_tpt[i];
                s_npt[i, 0] = 0.25 * (1.0 - u) * (1.0 - v);
                s_npt[i, 1] = 0.25 * (1.0 + u) * (1.0 - v);
                s_npt[i, 2] = 0.25 * (1.0 + u) * (1.0 + v);
                s_npt[i, 3] = 0.25 * (1.0 - u) * (1.0 + v);

                s_dnspt[i, 0] = 0.25 * (v - 1.0);
                s_dnspt[i, 1] = 0.25 * (1.0 - v);
                s_dnspt[i, 2] = 0.25 * (1.0 + v);
                s_dnspt[i, 3] = 0.25 * (-1.0 - v);

                s_dntpt[i, 0] = 0.25 * (u - 1.0);
                s_dntpt[i, 1] = 0.25 * (-1.0 - u);
                s_dntpt[i, 2] = 0.25 * (1.0 + u);
                s_dntpt[i, 3] = 0.25 * (1.0 - u);
            }

            // Tm and kk are zeroed only here. Later builds write just the 3 by 3 diagonal blocks
            // of Tm and the nlm1, nlm2 and drilling-diagonal entries of kk, so every other entry
            // stays zero for all instances.
            for (int i = 0; i < 24; i++)
                for (int j = 0; j < 24; j++)
                {
                    Tm[i, j] = 0.0;
                    kk[i, j] = 0.0;
                }
        }


        /// <summary>
        /// Only records the owning system; Node, Material and Thickness are set afterwards, and
        /// Calc must run before Csys holds usable axes.
        /// </summary>
        public StatShellQuad(StatSystem _feSystem)
        {
            FEsystem = _feSystem;
        }

        public StatSystem FEsystem;

        // Type of Node is a standard flat quad
        //
        public StatNode[] Node = new StatNode[4];
        //
        public StatMaterial Material;
        /// <summary>
        /// Local axes with Ez along the element normal, set by Calc from nodes 0, 1 and 2.
        /// </summary>
        public CCoordSystem Csys = new CCoordSystem();

        //
        // Operational variables
        //
        public CVector Centre = CVector.Origin;
        /// <summary>
        /// While true, each result getter reruns RecoverForces first; RecoverForces sets it false,
        /// so it must be set true again whenever node displacements change.
        /// </summary>
        public bool NewResultsAvailable = true;

        private double th;
        private double area;
        private double ww;
        private double tzx;
        private double tzy;
        //
        private double vmisesmax;
        //
        private TensorSym stress = new TensorSym();
        private TensorSym moment = new TensorSym();

        // Applied loads
        //
        public CVector AppliedAreaLoad = CVector.Origin;

        /// <summary>
        /// Scales the thickness used for stiffness and stress recovery, but not the thickness used
        /// by Weight.
        /// </summary>
        public double StiffnessMultiplier = 1.0;

        //_____

        public double Thickness
        {
            get { return th; }
            set { th = value; }
        }
        public double Area
        {
            get { return area; }
        }

        public void AddAreaLoad(CVector al)
        {
            AppliedAreaLoad.Add(al);
        }
        public void AddAreaLoad(double _x, double _y, double _z)
        {
            AppliedAreaLoad.Add(_x, _y, _z);
        }
        /// <summary>
        /// Adds nl along the local normal Ez, so Calc must already have set Csys.
        /// </summary>
        public void AddAreaNormalLoad(double nl)
        {
            AppliedAreaLoad.Add(Csys.Ez, nl);
        }
        public override CVector CentrePoint
        {
            get { return Centre; }
        }

        //_____

        public double NormalDisplacement
        {
            get
            {
                // Recovery runs lazily on the first read after new results are flagged.
                if (NewResultsAvailable)
                    RecoverForces();
                return ww;
            }
        }
        public double ShearStressTZX
        {
            get
            {
                if (NewResultsAvailable)
                    RecoverForces();
                return tzx;
            }
        }
        public double ShearStressTZY
        {
            get
            {
                if (NewResultsAvailable)
                    RecoverForces();
                return tzy;
            }
        }
        public double VonMisesStressMax
        {
            get
            {
                if (NewResultsAvailable)
                    RecoverForces();
                return vmisesmax;
            }
        }

        public double Weight
        {
            get
            {
                // Uses the raw thickness, so StiffnessMultiplier has no effect here; Material must
                // be set.
                return area * Material.SpecificWeight * th;
            }
        }
        public TensorSym Stress
        {
            get
            {
                if (NewResultsAvailable)
                    RecoverForces();
                return stress;
            }
        }
        public TensorSym Moment
        {
            get
            {
                if (NewResultsAvailable)
                    RecoverForces();
                return moment;
            }
        }

        // Routine for calculating quad area and centre
        //
        public void Calc()
        {
            // Leaves area, centre and axes unchanged if any node slot is empty.
            if (Node[0] == null || Node[1] == null || Node[2] == null || Node[3] == null)
                return;

            // three directions
            // ortho with Z along the normal
            //
            Csys.Orthonormal3P(Node[0].p, Node[1].p, Node[2].p);

            // area and centre
            //
            if (IsTriangle)
            {
                area = CVector.TriangleArea(Node[0].p, Node[1].p, Node[2].p);
                Centre = CVector.Centroid(Node[0].p, Node[1].p, Node[2].p);
            }
            else
            {
                // The quad area is split along the 0–2 diagonal into two triangles; the centre is
                // the plain average of the four corners, not an area centroid.
                area = CVector.TriangleArea(Node[0].p, Node[1].p, Node[2].p) + CVector.TriangleArea(Node[0].p, Node[2].p, Node[3].p);
                Centre.x = 0.25 * (Node[0].p.x + Node[1].p.x + Node[2].p.x + Node[3].p.x);
                Centre.y = 0.25 * (Node[0].p.y + Node[1].p.y + Node[2].p.y + Node[3].p.y);
                Centre.z = 0.25 * (Node[0].p.z + Node[1].p.z + Node[2].p.z + Node[3].p.z);
            }
        }

        // For Solver/Optimiser
        //
        public double CalculateVirtualWork()
        {
            int i, j;
            double[] usp = new double[24],
                  kusp = new double[24];
            double d;

            d = 0.0;

            // Packs each node's three translations and three rotations into six consecutive slots,
            // the same global order the stiffness matrix uses.
            for (i = 0; i < 4; i++)
            {
                j = i * 6;

                usp[j] = Node[i].u.x;
                usp[j + 1] = Node[i].u.y;
                usp[j + 2] = Node[i].u.z;
                usp[j + 3] = Node[i].r.x;
                usp[j + 4] = Node[i].r.y;
                usp[j + 5] = Node[i].r.z;
            }

            // The result d is uᵀ·K·u over all 24 global freedoms.
            BuildStiffnessMatrix(QuadMatrix);

            for (i = 0; i < 24; i++)
            {
                kusp[i] = 0.0;
                for (j = 0; j < 24; j++)
                    kusp[i] += usp[j] * QuadMatrix[i, j];
            }

            for (i = 0; i < 24; i++)
                d += kusp[i] * usp[i];

            return d;
        }

        /// <summary>
        /// Writes the element stiffness in global axes into _c, overwriting all 24 by 24 entries
        /// unless Material is null, in which case _c is left as it was.
        /// </summary>
        public void BuildStiffnessMatrix(double[,] _c)
        {
            if (Material == null)
                return;

            int i, j;

            // way of checking that this element is a dummy for self weight excitation

            if (Material.IsPureWeightDummyMaterial)
            {

                // clear k matrix
                for (i = 0; i < 24; i++)
                    for (j = 0; j < 24; j++)
                        _c[j, i] = 0.0;

                return;
            }

            // thickness and stress-strain parameters
            int k, l;
            double mu1, mu2;
            // Example: th = 0.01 with multiplier 2 gives 0.02, which raises bending stiffness
            // eightfold because mu2 goes with the cube.
            double thickness = th * StiffnessMultiplier;
            double Em = Material.Em;
            double z;
            double w,
              c1;

            // Local transformation matrix
            //_____________________________________________________________

            mv[0, 0] = Csys.Ex.x;
            mv[0, 1] = Csys.Ex.y;
            mv[0, 2] = Csys.Ex.z;

            mv[1, 0] = Csys.Ey.x;
            mv[1, 1] = Csys.Ey.y;
            mv[1, 2] = Csys.Ey.z;

            mv[2, 0] = Csys.Ez.x;
            mv[2, 1] = Csys.Ez.y;
            mv[2, 2] = Csys.Ez.z;

            // Tm is block diagonal, with one copy of the axis matrix per translation or rotation
            // triple, so Tm times a global vector gives local components.
            for (i = 0; i < 8; i++)
            {
                k = i * 3;
                l = i * 3;
                Tm[l, k] = mv[0, 0];
                Tm[l, k + 1] = mv[0, 1];
                Tm[l, k + 2] = mv[0, 2];
                Tm[l + 1, k] = mv[1, 0];
                Tm[l + 1, k + 1] = mv[1, 1];
                Tm[l + 1, k + 2] = mv[1, 2];
                Tm[l + 2, k] = mv[2, 0];
                Tm[l + 2, k + 1] = mv[2, 1];
                Tm[l + 2, k + 2] = mv[2, 2];
            }

            // Node 0 is set to the local origin directly. Nodes 1 to 3 are transformed into local
            // axes, and only their x and y are used.
            CVector[] n = new CVector[4];
            n[0] = CVector.Origin;
            for (i = 1; i < 4; i++)
            {
                n[i] = Csys.Global2LocalPointOrtho(Node[i].p);
            }

            // k1 and k2 must be cleared on each build because the Ammend methods only add.
            for (j = 0; j < 8; j++)
                for (i = 0; i < 8; i++)
                    k1[j, i] = 0.0;

            for (j = 0; j < 12; j++)
                for (i = 0; i < 12; i++)
                    k2[j, i] = 0.0;

            double[,] jpt = new double[2, 2];
            double detj, detji;
            double[] dnx = new double[4];
            double[] dny = new double[4];

            // mu1 is the shear modulus E/(2(1+ν)), mu2 the bending rigidity E·t³/(12(1−ν²)), and
            // Emt below the membrane rigidity E·t/(1−ν²).
            mu1 = Em / (2.0 * (1.0 + Material.Poisson));
            mu2 = Em * thickness * thickness * thickness / (12.0 * (1.0 - Material.Poisson * Material.Poisson));

            double Emt = Em * thickness / (1.0 - Material.Poisson * Material.Poisson);

            double detjtot = 0.0;
            double t2, t3;

            // A triangle goes through the same integration as a quad whose nodes 2 and 3 share one
            // point.
            if (IsTriangle)
            {

                for (i = 0; i < 4; i++)
                {

                    t2 = s_spt[i];
                    t3 = s_tpt[i];

                    // returns Jacobian and its determinent from the coordinates ar triangle vertices
                    //
                    jpt[0, 0] = 0.25 * (n[1].x * (1.0 - t3) + ((n[2].x - n[3].x) * (1.0 + t3)));
                    jpt[0, 1] = 0.25 * (n[3].x * (1.0 - t2) + (n[2].x - n[1].x) * (1.0 + t2));
                    jpt[1, 0] = 0.25 * (n[2].y - n[3].y) * (1.0 + t3);
                    jpt[1, 1] = 0.25 * (n[2].y * (1.0 + t2) + n[3].y * (1.0 - t2));

                    // detj is the area scale from (s,t) to local (x,y) at this point and
                    // multiplies the point's contribution, since the Gauss weights are one. A zero
                    // detj, as from coincident nodes, makes detji infinite.
                    detj = jpt[0, 0] * jpt[1, 1] - jpt[0, 1] * jpt[1, 0];
                    detji = 1.0 / detj;

                    for (l = 0; l < 4; l++)
                    {
                        // Converts shape derivatives from s and t to local x and y with the
                        // inverse of the 2 by 2 Jacobian.
                        dnx[l] = (jpt[1, 1] * s_dnspt[i, l] - jpt[1, 0] * s_dntpt[i, l]) * detji;
                        dny[l] = (-jpt[0, 1] * s_dnspt[i, l] + jpt[0, 0] * s_dntpt[i, l]) * detji;
                    }

                    // Membrane and bending use all four points. detjtot sums the four detj values,
                    // which equals the element area under unit weights.
                    Ammendk1PlaneStress(Material.Poisson, Emt * detj, dnx, dny, k1);
                    Ammendk2Bending(Material.Poisson, mu2 * detj, dnx, dny, k2);
                    detjtot += detj;
                }

                // Transverse shear uses one point at the centre. This expression is eight times
                // the centre Jacobian determinant: a unit square with n1 = (1,0), n2 = (1,1), n3 =
                // (0,1) gives 1 − 0 + 1 = 2, the centre determinant is 0.25, and detj/8 restores
                // it.
                detj = n[1].x * n[2].y - n[2].y * n[3].x + n[2].x * n[3].y;
                detji = 1.0 / detj;
                detj = detj / 8.0;

                // Centre values of dN/dx and dN/dy written out from the node coordinates, with
                // detji = 1/(8·detJ).
                dnx[0] = -n[3].y * detji;
                dnx[1] = n[2].y * detji;
                dnx[2] = n[3].y * detji;
                dnx[3] = -n[2].y * detji;
                dny[0] = (n[3].x - n[1].x) * detji;
                dny[1] = -n[2].x * detji;
                dny[2] = (n[1].x - n[3].x) * detji;
                dny[3] = n[2].x * detji;

                // The factor is G·t times the 5/6 shear correction, times the single-point weight
                // 4, times the centre determinant.
                Ammendk2Shear(Material.Poisson, 5.0 * mu1 * thickness * detj * 4.0 / 6.0, dnx, dny, k2);

                // Gives the rotation about the normal a small stiffness of 1e-7·E·t·area; without
                // it rows 5, 11, 17 and 23 of kk would be all zero.
                w = 1.0e-7 * Em * thickness * detjtot;

                // The Ammend methods fill only entries on or above the diagonal; these loops
                // mirror them so k1 and k2 are symmetric.
                for (i = 0; i < 8; i++)
                    for (j = i + 1; j < 8; j++)
                        k1[j, i] = k1[i, j];

                for (i = 0; i < 12; i++)
                    for (j = i + 1; j < 12; j++)
                        k2[j, i] = k2[i, j];

                // Scatters the blocks into kk. Terms between membrane and bending slots are never
                // written and stay zero from the static constructor.
                for (i = 0; i < 8; i++)
                    for (j = 0; j < 8; j++)
                        kk[(nlm1[i]), nlm1[j]] = k1[i, j];

                for (i = 0; i < 12; i++)
                    for (j = 0; j < 12; j++)
                        kk[nlm2[i], nlm2[j]] = k2[i, j];

                for (i = 5; i < 24; i = i + 6)
                    kk[i, i] = w;

                // kkT = kk·Tm.
                for (i = 0; i < 24; i++)
                    for (j = 0; j < 24; j++)
                    {

                        c1 = 0.0;

                        for (k = 0; k < 24; k++)
                            c1 += kk[i, k] * Tm[k, j];

                        kkT[i, j] = c1;
                    }

                // Stores Tmᵀ·kk·Tm with row and column swapped; since kk is symmetric the product
                // is too, so this is the same matrix.
                for (i = 0; i < 24; i++)
                    for (j = 0; j < 24; j++)
                    {

                        c1 = 0.0;

                        for (k = 0; k < 24; k++)
                            c1 += Tm[k, i] * kkT[k, j];

                        _c[j, i] = c1;
                    }

                // Thats the end of it
                //
                return;
            }

            // three-dimensional: six d o f per node ...

            for (i = 0; i < 4; i++)
            {

                t2 = s_spt[i];
                t3 = s_tpt[i];

                // returns Jacobian and its determinent from the coordinates ar triangle vertices
                //
                jpt[0, 0] = 0.25 * (n[1].x * (1.0 - t3) + ((n[2].x - n[3].x) * (1.0 + t3)));
                // The Jacobian's first row holds x derivatives and its second row y derivatives
                // with respect to s and t. With node 0 at the origin, no term uses n[1].y, so node
                // 1 is taken to lie on the local x axis.
                jpt[0, 1] = 0.25 * (n[3].x * (1.0 - t2) + (n[2].x - n[1].x) * (1.0 + t2));
                jpt[1, 0] = 0.25 * (n[2].y - n[3].y) * (1.0 + t3);
                jpt[1, 1] = 0.25 * (n[2].y * (1.0 + t2) + n[3].y * (1.0 - t2));

                detj = jpt[0, 0] * jpt[1, 1] - jpt[0, 1] * jpt[1, 0];
                detji = 1.0 / detj;

                for (l = 0; l < 4; l++)
                {
                    dnx[l] = (jpt[1, 1] * s_dnspt[i, l] - jpt[1, 0] * s_dntpt[i, l]) * detji;
                    dny[l] = (-jpt[0, 1] * s_dnspt[i, l] + jpt[0, 0] * s_dntpt[i, l]) * detji;
                }

                Ammendk1PlaneStress(Material.Poisson, Emt * detj, dnx, dny, k1);
                Ammendk2Bending(Material.Poisson, mu2 * detj, dnx, dny, k2);
                detjtot += detj;
            }

            // Same centre-point shear terms as in the triangle branch.
            detj = n[1].x * n[2].y - n[2].y * n[3].x + n[2].x * n[3].y;
            detji = 1.0 / detj;
            detj = detj / 8.0;

            dnx[0] = -n[3].y * detji;
            dnx[1] = n[2].y * detji;
            dnx[2] = n[3].y * detji;
            dnx[3] = -n[2].y * detji;
            dny[0] = (n[3].x - n[1].x) * detji;
            dny[1] = -n[2].x * detji;
            dny[2] = (n[1].x - n[3].x) * detji;
            dny[3] = n[2].x * detji;

            Ammendk2Shear(Material.Poisson, 5.0 * mu1 * thickness * detj * 4.0 / 6.0, dnx, dny, k2);

            z = 1.0e-7 * Em * thickness * detjtot;

            for (i = 0; i < 8; i++)
                for (j = i + 1; j < 8; j++)
                    k1[j, i] = k1[i, j];

            for (i = 0; i < 12; i++)
                for (j = i + 1; j < 12; j++)
                    k2[j, i] = k2[i, j];

            // Freedoms outside nlm1, nlm2 and the drilling diagonal keep their zero from the
            // static constructor.
            for (i = 0; i < 8; i++)
                for (j = 0; j < 8; j++)
                    kk[nlm1[i], nlm1[j]] = k1[i, j];

            for (i = 0; i < 12; i++)
                for (j = 0; j < 12; j++)
                    kk[nlm2[i], nlm2[j]] = k2[i, j];

            for (i = 5; i < 24; i = i + 6)
                kk[i, i] = z;

            // kkT = k * Tmatrix

            for (i = 0; i < 24; i++)
                for (j = 0; j < 24; j++)
                {

                    c1 = 0.0;

                    for (k = 0; k < 24; k++)
                        c1 += kk[i, k] * Tm[k, j];

                    kkT[i, j] = c1;
                }

            // Tk

            for (i = 0; i < 24; i++)
                for (j = 0; j < 24; j++)
                {

                    c1 = 0.0;

                    for (k = 0; k < 24; k++)
                        c1 += Tm[k, i] * kkT[k, j];

                    // _c now holds the element stiffness in global axes.
                    _c[j, i] = c1;
                }
            // written the quad to the actual k matrix
        }

        /// <summary>
        /// Adds the bending stress 6M/t², scaled by _hnorm, to the membrane stress; _hnorm is the
        /// position through the thickness as a fraction of half-thickness, so ±1 are the two faces
        /// and 0 the mid-surface. Example: t = 0.01 and M.XX = 10 give p = 60000 at _hnorm = 1,
        /// adding 600000 to stress.XX.
        /// </summary>
        public void GetStressTensor(ref TensorSym _s, double _hnorm)
        {
            if (NewResultsAvailable)
                RecoverForces();

            // Uses the scaled thickness, matching the value the moments were recovered with.
            double th = this.th * StiffnessMultiplier;
            double Em = this.Material.Em;
            double p;

            p = _hnorm * 6.0 / (th * th);
            _s.XX = stress.XX + moment.XX * p;
            _s.YY = stress.YY + moment.YY * p;
            _s.XY = stress.XY + moment.XY * p;
        }

        /// <summary>
        /// Also builds the principal system of the combined tensor in the element axes and returns
        /// what BuildEigenSystem reports.
        /// </summary>
        public Boolean GetStressTensor(ref TensorSym _s, double _hnorm, ref EigenSystem2D _esys)
        {

            GetStressTensor(ref _s, _hnorm);
            return _s.BuildEigenSystem(ref _esys, Csys);
        }

        /// <summary>
        /// Plane-stress von Mises with σz = 0, adding the transverse shears tzx and tzy from the
        /// last recovery to the in-plane shear; only XX, YY and XY are read from _s.
        /// </summary>
        public double GetVonMisesStress(TensorSym _s)
        {

            if (NewResultsAvailable)
                RecoverForces();

            return Math.Sqrt(0.5 * ((_s.XX - _s.YY) * (_s.XX - _s.YY) + _s.YY * _s.YY +
                      _s.XX * _s.XX + 6.0 * (_s.XY * _s.XY + tzx * tzx + tzy * tzy)));
        }

        public double GetVonMisesStress(double _hnorm)
        {

            TensorSym _s = new TensorSym();
            GetStressTensor(ref _s, _hnorm);
            return GetVonMisesStress(_s);
        }


        /// <summary>
        /// Turns node displacements and rotations into single values at the element centre, using
        /// the same centre derivatives as the stiffness shear term. If Material is null, it only
        /// creates empty tensors, and NewResultsAvailable stays true.
        /// </summary>
        public void RecoverForces()
        {

            if (stress == null)
                stress = new TensorSym();
            if (moment == null)
                moment = new TensorSym();

            if (Material == null)
                return;

            int i;
            double thickness = th * StiffnessMultiplier;
            double Em = this.Material.Em;
            double detj, detji;
            double w;
            double mu1, mu2;

            Tp[0].Zero();

            // Positions, translations and rotations are taken into local axes, with node 0 again
            // placed at the origin.
            for (i = 0; i < 4; i++)
            {

                if (i == 0)
                    Tp[i] = CVector.Origin;
                else
                    Tp[i] = Csys.Global2LocalPointOrtho(Node[i].p);

                Tdu[i] = Csys.Global2LocalVectorOrtho(Node[i].u);
                Tdr[i] = Csys.Global2LocalVectorOrtho(Node[i].r);
            }

            // D is eight times the centre Jacobian determinant, as in BuildStiffnessMatrix; mu1 =
            // −E/((1−ν²)·D) and mu2 = G/D fold the 1/D of the centre derivatives into the material
            // constants.
            detj = Tp[1].x * Tp[2].y - Tp[2].y * Tp[3].x + Tp[2].x * Tp[3].y;
            detji = 1.0 / detj;
            detj = detj / 8.0;
            mu1 = Em * detji / (Material.Poisson * Material.Poisson - 1.0);
            mu2 = Em * 0.5 * detji / (Material.Poisson + 1.0);

            // Membrane values from centre strains of the local x and y translations; they use E,
            // not E·t, so they are stresses rather than forces per width.
            stress.XX = mu1 * (-(Tdu[1].x * Tp[2].y) + Tdu[3].x * Tp[2].y +
            Material.Poisson * ((Tdu[1].y - Tdu[3].y) * Tp[2].x + (Tdu[0].y - Tdu[2].y) * (Tp[1].x - Tp[3].x)) +
            (Tdu[0].x - Tdu[2].x) * Tp[3].y);

            stress.YY = mu1 * (Tdu[1].y * Tp[2].x - Tdu[3].y * Tp[2].x + (Tdu[0].y - Tdu[2].y) * (Tp[1].x - Tp[3].x) +
            Material.Poisson * (-(Tdu[1].x * Tp[2].y) + Tdu[3].x * Tp[2].y + (Tdu[0].x - Tdu[2].x) * Tp[3].y));

            stress.XY = mu2 * (-(Tdu[1].x * Tp[2].x) + Tdu[3].x * Tp[2].x + Tdu[1].y * Tp[2].y - Tdu[3].y * Tp[2].y -
            (Tdu[0].x - Tdu[2].x) * (Tp[1].x - Tp[3].x) + (-Tdu[0].y + Tdu[2].y) * Tp[3].y);

            // Moments per unit width apply t³/12 to the same constants, with rotation components
            // in place of translations.
            w = thickness * thickness * thickness / 12.0;

            moment.XX = w * mu1 * (Material.Poisson * ((-Tp[1].x + Tp[3].x) * (Tdr[0].x - Tdr[2].x) +
            Tp[2].x * (-Tdr[1].x + Tdr[3].x)) +
            Tp[3].y * (Tdr[0].y - Tdr[2].y) + Tp[2].y * (-Tdr[1].y + Tdr[3].y));

            moment.YY = w * mu1 * ((-Tp[1].x + Tp[3].x) * (Tdr[0].x - Tdr[2].x) + Tp[2].x *
            (-Tdr[1].x + Tdr[3].x) + Material.Poisson * (Tp[3].y * (Tdr[0].y - Tdr[2].y) + Tp[2].y *
            (-Tdr[1].y + Tdr[3].y)));

            moment.XY = w * mu2 * (Tp[3].y * (Tdr[0].x - Tdr[2].x) + Tp[2].y *
            (-Tdr[1].x + Tdr[3].x) - (Tp[1].x - Tp[3].x) * (Tdr[0].y - Tdr[2].y) +
            Tp[2].x * (-Tdr[1].y + Tdr[3].y));

            // transverse shear stresses
            //
            tzx = 5.0 * mu2 * (4.0 * Tdu[1].z * Tp[2].y - 4.0 * Tdu[3].z * Tp[2].y - 4.0 * Tdu[0].z * Tp[3].y + 4.0 * Tdu[2].z * Tp[3].y +
            (Tp[1].x * Tp[2].y - Tp[2].y * Tp[3].x + Tp[2].x * Tp[3].y) * (Tdr[0].y + Tdr[1].y + Tdr[2].y + Tdr[3].y)) / 16.0;

            // Like tzx, evaluated at the centre from the normal translations and the sum of all
            // four rotations.
            tzy = -5.0 * mu2 * (4.0 * Tdu[1].z * Tp[2].x - 4.0 * Tdu[3].z * Tp[2].x + 4.0 * Tdu[0].z * (Tp[1].x - Tp[3].x) +
            4.0 * Tdu[2].z * (-Tp[1].x + Tp[3].x) +
            (Tp[1].x * Tp[2].y - Tp[2].y * Tp[3].x + Tp[2].x * Tp[3].y) * (Tdr[0].x + Tdr[1].x + Tdr[2].x + Tdr[3].x)) / 16.0;

            // mean normal displacement
            //
            ww = 0.25 * (Tdu[0].z + Tdu[1].z + Tdu[2].z + Tdu[3].z);

            // Must be cleared before the von Mises calls below: they go through GetStressTensor,
            // which would otherwise call RecoverForces again without end.
            NewResultsAvailable = false;

            // Keeps the larger von Mises value of the two faces, _hnorm = +1 and −1.
            vmisesmax = Math.Max(GetVonMisesStress(1.0), GetVonMisesStress(-1.0));
        }

        // Detect a triangle
        //
        public bool IsTriangle
        {
            get
            {
                // A triangle is marked by the same node object in slots 2 and 3, as in {a, b, c,
                // c}; two separate nodes at equal coordinates do not count.
                return object.ReferenceEquals(Node[2], Node[3]);
            }
        }

        /// <summary>
        /// Adds one Gauss point's plane-stress term, scaled by _mu = E·t/(1−ν²)·detj, into the 8 by
        /// 8 k1; rows 2i and 2i+1 are node i's x and y translations.
        /// </summary>
        private void Ammendk1PlaneStress(double _nu, double _mu, double[] _dnx, double[] _dny, double[,] _k1)
        {
            // _k1 = matrix accumulated, upper triangle only

            int i, id, j, jd;
            double nuMinusOne;

            // Here nuMinusOne = ν−1, so −nuMinusOne/2 = (1−ν)/2 is the shear term of the plane-stress matrix.
            nuMinusOne = _nu - 1.0;

            for (i = 0; i < 4; i++)
            {
                id = i + i;

                for (j = i; j < 4; j++)
                {
                    jd = j + j;

                    _k1[id, jd] += _mu * (_dnx[i] * _dnx[j] - _dny[i] * _dny[j] * nuMinusOne * 0.5);
                    _k1[id + 1, jd + 1] += _mu * (_dny[i] * _dny[j] - _dnx[i] * _dnx[j] * nuMinusOne * 0.5);

                    // On a node's own block only the xy entry above the diagonal is added, and the
                    // mirror fills its partner. (1+ν)/2 is the sum ν + (1−ν)/2 of the two coupling
                    // terms of the other branch.
                    if (i == j)
                    {
                        _k1[id, jd + 1] += _mu * (_dnx[i] * _dny[i] * (1.0 + _nu) * 0.5);
                    }
                    else
                    {
                        _k1[id, jd + 1] += _mu * (-(_dnx[j] * _dny[i] * nuMinusOne) * 0.5 + _dnx[i] * _dny[j] * _nu);
                        _k1[id + 1, jd] += _mu * (-(_dnx[i] * _dny[j] * nuMinusOne) * 0.5 + _dnx[j] * _dny[i] * _nu);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one Gauss point's bending term into k2 using only each node's rotation slots. Slot
        /// id+2 pairs with dN/dx and id+1 with dN/dy; the normal translation slot id is left to
        /// Ammendk2Shear.
        /// </summary>
        private void Ammendk2Bending(double _nu, double _mu, double[] _dnx, double[] _dny, double[,] _k2)
        {
            // _k2 = matrix accumulated, upper triangle only

            int i, id, j, jd;
            double nuMinusOne;

            nuMinusOne = _nu - 1.0;

            for (i = 0; i < 4; i++)
            {
                id = i * 3;

                for (j = i; j < 4; j++)
                {
                    jd = j * 3;

                    _k2[id + 1, jd + 1] += _mu * (_dny[i] * _dny[j] - _dnx[i] * _dnx[j] * nuMinusOne * 0.5);
                    _k2[id + 2, jd + 2] += _mu * (_dnx[i] * _dnx[j] - _dny[i] * _dny[j] * nuMinusOne * 0.5);

                    // −(1+ν)/2 is what the two coupling terms of the other branch sum to when i
                    // equals j.
                    if (i == j)
                    {
                        _k2[id + 1, jd + 2] += _mu * (-(_dnx[i] * _dny[i] * (1.0 + _nu)) * 0.5);
                    }
                    else
                    {
                        _k2[id + 1, jd + 2] += _mu * ((_dnx[i] * _dny[j] * nuMinusOne - 2.0 * _dnx[j] * _dny[i] * _nu) * 0.5);
                        _k2[id + 2, jd + 1] += _mu * ((_dnx[j] * _dny[i] * nuMinusOne - 2.0 * _dnx[i] * _dny[j] * _nu) * 0.5);
                    }
                }
            }
        }

        // Shear

        private void Ammendk2Shear(double _nu, double _mu, double[] _dnx, double[] _dny, double[,] _k2)
        {
            // _k2 = matrix accumulated

            _k2[0, 0] += _mu * (_dnx[0] * _dnx[0] + _dny[0] * _dny[0]);
            _k2[0, 1] += _mu * (-_dny[0] * 0.25);
            _k2[0, 2] += _mu * (_dnx[0] * 0.25);
            _k2[0, 3] += _mu * (_dnx[0] * _dnx[1] + _dny[0] * _dny[1]);
            _k2[0, 4] += _mu * (-_dny[0] * 0.25);
            _k2[0, 5] += _mu * (_dnx[0] * 0.25);
            _k2[0, 6] += _mu * (_dnx[0] * _dnx[2] + _dny[0] * _dny[2]);
            _k2[0, 7] += _mu * (-_dny[0] * 0.25);
            _k2[0, 8] += _mu * (_dnx[0] * 0.25);
            _k2[0, 9] += _mu * (_dnx[0] * _dnx[3] + _dny[0] * _dny[3]);
            _k2[0, 10] += _mu * (-_dny[0] * 0.25);
            _k2[0, 11] += _mu * (_dnx[0] * 0.25 );
            _k2[1, 1] += _mu * 0.0625;
            _k2[1, 3] += _mu * (-_dny[1] * 0.25);
            _k2[1, 4] += _mu * 0.0625;
            _k2[1, 6] += _mu * (-_dny[2] * 0.25);
            _k2[1, 7] += _mu * 0.0625;
            _k2[1, 9] += _mu * (-_dny[3] * 0.25);
            _k2[1, 10] += _mu * 0.0625;
            _k2[2, 2] += _mu * 0.0625;
            _k2[2, 3] += _mu * (_dnx[1] * 0.25);
            _k2[2, 5] += _mu * 0.0625;
            _k2[2, 6] += _mu * (_dnx[2] * 0.25);
            _k2[2, 8] += _mu * 0.0625;
            _k2[2, 9] += _mu * (_dnx[3] * 0.25);
            _k2[2, 11] += _mu * 0.0625;
            _k2[3, 3] += _mu * (_dnx[1] * _dnx[1] + _dny[1] * _dny[1]);
            _k2[3, 4] += _mu * (-_dny[1] * 0.25);
            _k2[3, 5] += _mu * (_dnx[1] * 0.25);
            _k2[3, 6] += _mu * (_dnx[1] * _dnx[2] + _dny[1] * _dny[2]);
            _k2[3, 7] += _mu * (-_dny[1] * 0.25);
            _k2[3, 8] += _mu * (_dnx[1] * 0.25);
            _k2[3, 9] += _mu * (_dnx[1] * _dnx[3] + _dny[1] * _dny[3]);
            _k2[3, 10] += _mu * (-_dny[1] * 0.25);
            _k2[3, 11] += _mu * (_dnx[1] * 0.25);
            _k2[4, 4] += _mu * 0.0625;
            _k2[4, 6] += _mu * (-_dny[2] * 0.25);
            _k2[4, 7] += _mu * 0.0625;
            _k2[4, 9] += _mu * (-_dny[3] * 0.25);
            _k2[4, 10] += _mu * 0.0625;
            
            _k2[5, 5] += _mu * 0.0625;
            _k2[5, 6] += _mu * (_dnx[2] * 0.25);
            _k2[5, 8] += _mu * 0.0625;
            _k2[5, 9] += _mu * (_dnx[3] * 0.25);
            _k2[5, 11] += _mu * 0.0625;
            _k2[6, 6] += _mu * (_dnx[2] * _dnx[2] + _dny[2] * _dny[2]);
            _k2[6, 7] += _mu * (-_dny[2] * 0.25);
            _k2[6, 8] += _mu * (_dnx[2] * 0.25);
            _k2[6, 9] += _mu * (_dnx[2] * _dnx[3] + _dny[2] * _dny[3]);
            _k2[6, 10] += _mu * (-_dny[2] * 0.25);
            _k2[6, 11] += _mu * (_dnx[2] * 0.25);
            _k2[7, 7] += _mu * 0.0625;
            _k2[7, 9] += _mu * (-_dny[3] * 0.25);
            _k2[7, 10] += _mu * 0.0625;
            _k2[8, 8] += _mu * 0.0625;
            _k2[8, 9] += _mu * (_dnx[3] * 0.25);
            _k2[8, 11] += _mu * 0.0625;
            _k2[9, 9] += _mu * (_dnx[3] * _dnx[3] + _dny[3] * _dny[3]);
            _k2[9, 10] += _mu * (-_dny[3] * 0.25);
            _k2[9, 11] += _mu * (_dnx[3] * 0.25);
            _k2[10, 10] += _mu * 0.0625;
            _k2[11, 11] += _mu * 0.0625;

        }

    }
}
