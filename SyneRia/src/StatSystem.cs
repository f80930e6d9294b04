using System;
using System.Collections.Generic;

namespace SyneRia
{
    /// <summary>
    /// Structural system class
    /// First define structural system (similar to LUSAS)
    /// nodes, members (beams/stef), materials (wood/steal/concrete..),
    /// cross sections (circle, I/H profiles...) and boundary conditions.
    /// Then call SolveSystem();
    /// </summary>
    public class StatSystem : StatSystemBasis
    {
        // COLOR FRAME COLORING MODE
        public enum FRAMECOLORMODE
        {
            NONE=0, // NO COLORING
            AXIAL, //AXIAL FORCE. RED=TENSION, BLUE=COMPRESSION
            BENDING_MOMENT, // BENDING MOMENT
            TORSION, // TORSIONAL MOMENT
            NORMALSTRESS, // NORMAL STRESS IN THE BEAM. RED=TENSION, BLUE=COMPRESSION
            YIELD, // YIELD CRITERION TAKING INTO ACCOUNT AXIAL FORCE AND BENDING MOMENT
            SHEAR,  // MAXIMUM SHEAR IN THE BEAM (N,Qx,Qy,Mx,My,Mz->Qz), WHERE Qx,Qy,Qz LOCAL SHEAR FORCES IN THE 3 LOCAL B.CSYS DIRECTIONS
            DEFLECTION, // DISPLACEMENT MAGNITUDE OF THE MIDDLE POINT OF THE BEAM
            STRESS_TENSION_COMPRESSION, // TAKING INTO ACCOUNT MATERIAL ALLOWABLE TENSION AND COMPRESSIONS STRESS
            STIFFNESS_FACTOR,
            // ADD NEW MEMBER MODES HERE!
            // NUM---must stay last
            NUM
        };

        // MESH COLORING MODE
        public enum MESHCOLORMODE
        {
            NONE = 0,
            VONMISES_STRESS, // von Mises stress colormap
            VONMISES_STRESS_MAX, // von mises stress max colormap
            BENDING_MOMENT, // bending moment colormap
            PRINCIPAL_STRESS, // principal stress colormap
            YIELD, // yield criterion colormap
            DEFLECTION, // displacement magnitude colormap
            NORMAL_DISPLACEMENT, // normal displacement colormap
            STIFFNESS_FACTOR, 
            // ADD NEW MESH MODES HERE!
            // NOTE : NUM---must stay last
            NUM
        };


        // total accumulated weight
        private double m_totalweight;

        // gravity direction used to calculate non-applied deadload
        private CGeometrica.CVector m_gravitydirection=  new CGeometrica.CVector(0.0,0.0,-1.0);

        // "weight changed" flag
        protected bool WeightChanged = true;
  

        // how to determine a new node from new beam definition
        // when should we use an old node and when define a new one?

        // merge any new nodes
        // -uses a slow algorithm to search nearby nodes
        // -beams defined before this variable is set are not affected
        private bool mergenewnodes = true;

        // ignore beams with already defined nodes 
        // or vice versa
        private bool ignoreduplicatebeams = false;

        // minimum beam length
        private double minbeamlength = 0.00001;

        /// <summary>
        /// helper variable
        /// minbeamlength squared 
        /// (faster calculation this way)
        /// </summary>
        private double minbeamlength2 = 0.00001 * 0.00001;

        // node merge tolerance
        private double mergetolerance = 0.00001;

        /// <summary>
        /// helper variable
        /// mergetolerance squared
        /// (faster calculation this way)
        /// </summary>
        private double mergetolerance2 = 0.00001 * 0.00001;

        // maximum squared node displacement;
        private double m_dmaxdisp;

        // total beam length used in optimization
        private double totallength;

        // total quad area used in optimization
        private double totalarea;


        /// <summary>
        /// Extra data connected to systems
        /// </summary>
        public Dictionary<string, object> xtraData = new Dictionary<string, object>();

        /// <summary>
        /// nodes of the system
        /// </summary>
        public PointCollection<StatNode> Nodes = new PointCollection<StatNode>();

        /// <summary>
        /// shell/plate elements of the system
        /// </summary>
        public LinkedList<StatShellQuad> Quads = new LinkedList<StatShellQuad>();

        /// <summary>
        /// beam elements of the system
        /// </summary>
        public LinkedList<StatBeam> Beams = new LinkedList<StatBeam>();

        /// <summary>
        /// defined materials
        /// </summary>
        public List<StatMaterial> Materials = new List<StatMaterial>();

        /// <summary>
        /// defined cross sections
        /// </summary>
        public List<StatCrossSection> CSections = new List<StatCrossSection>();

        /// <summary>
        /// smoothing factor applied to quad densities during optimization
        /// </summary>
        public double QuadSmoothing = 0.5;

        // sparse equation solver
        private Daltevo.SparseSolver Solver = new Daltevo.SparseSolver();

        /// <summary>
        /// minimum density (stiffness multiplier) during optimization
        /// </summary>
        public double OptMinimumDensity = 0.01;

        // beam element stiffness matrix buffer (12x12)
        private static double[] BeamMatrix = new double[144];

        // quad element stiffness matrix buffer (24x24)
        private static double[,] QuadMatrix = new double[24, 24];


        /// <summary>
        /// recalculates total weight of construction
        /// </summary>
        private void RecalculateWeight()
        {
            // Beams always count, but quads without a material are skipped, so this total can
            // differ from the one ApplyDeadLoad builds, which also skips beams lacking a section
            // or material.
            m_totalweight = 0.0;
            foreach (StatBeam b in Beams)
            {
                m_totalweight += b.Weight;
            }

            foreach (StatShellQuad q in Quads)
            {
                if (q.Material != null)
                    m_totalweight += q.Weight;
            }

            // The cached total stays valid until a beam or quad is added, since those are the only
            // places in this class that set WeightChanged again.
            WeightChanged = false;
        }

        /// <summary>
        /// gets total weight of construction
        /// </summary>
        public double TotalWeight
        {
            get
            {
                // The total is rebuilt lazily on first read after any change, so reading it costs
                // a full pass over all elements only once per edit.
                if (WeightChanged)
                    RecalculateWeight();
                return m_totalweight;
            }
        }

        /// <summary>
        /// Determines the direction of gravity for deadweight calculation
        /// </summary>
        public CGeometrica.CVector GravityDirection
        {
            get { return m_gravitydirection; }
            // The vector is normalised here, so the dead-load magnitude depends only on weight and
            // DeadLoadFactor; a zero vector cannot be normalised and should not be assigned.
            set { m_gravitydirection = value; m_gravitydirection.Normalize(); }
        }

        /// <summary>
        /// maximum node displacement
        /// </summary>
        public double MaximumDisplacement { get { return m_dmaxdisp; } }


        /// <summary>
        /// described merge tolerances below:
        /// helper variables use squared values because
        /// sqrt calculation is disabled in beams for performance
        /// with PointCollection, the square of two internal 
        /// distance function are used for node checking
        /// </summary>
        public double PointMergeTolerance
        {
            get { return mergetolerance; }
            // The absolute value is stored for display, while squaring already discards the sign,
            // so a negative tolerance acts like its positive value.
            set { mergetolerance = Math.Abs(value); mergetolerance2 = value * value; }
        }

        public double MinimumBeamLength
        {
            get { return minbeamlength; }
            // Beams shorter than this are rejected by AddBeamNoCalc, which compares squared
            // distances against minbeamlength2.
            set { minbeamlength = Math.Abs(value); minbeamlength2 = value * value; }

        }

        /// <summary>
        /// determines whether AddNode function will merge new nodes with old ones
        /// by default, this is turned on (false == no merge)
        /// </summary>
        public bool MergeNewNodes
        {
            get { return mergenewnodes; }
            set { mergenewnodes = value; }
        }

        /// <summary>
        /// determines whether new beams should be discarded
        /// if a beam is already present between two nodes
        /// </summary>
        public bool IgnoreDuplicateBeams
        {
            get { return ignoreduplicatebeams; }
            set { ignoreduplicatebeams = value; }
        }


        /// <summary>
        /// clears everything but number of load cases
        /// </summary>
        public override void Clear()
        {
            // The solver is cleared too, so GetGlobalStiffnessMatrix returns null until
            // SolveSystem runs again.
            base.Clear();

            Solver.Clear();
            Materials.Clear();
            CSections.Clear();
            Quads.Clear();
            Beams.Clear();
            Nodes.Clear();
        }

        /// <summary>
        /// Clears all applied loads and supports
        /// </summary>
        public override void ResetLoadsAndSupports()
        {
            foreach (StatNode n in Nodes)
            {
                // The loops below cover element loads; nodal dead loads are not reset here because
                // SolveSystem zeroes them before every solve.
                n.AppliedLoad.Zero();
                n.SupportType = BOUNDARYCONDITIONS.NONE;
                n.AppliedDisplacement.Zero();
                n.AppliedRotation.Zero();
            }

            foreach (StatBeam b in Beams)
            {
                b.AppliedLinearLoad.Zero();
            }

            foreach (StatShellQuad b in Quads)
            {
                b.AppliedAreaLoad.Zero();
            }
        }

        /// <summary>
        /// sets unique id to all nodes
        /// ids are equal to indexes in the Nodes array
        /// </summary>
        private void EnumNodes()
        {
            // Ids follow enumeration order and start at zero; SolveSystem uses them as block
            // indices, so node n owns equations n*6 .. n*6+5.
            int k = 0;
            foreach (StatNode n in Nodes)
            {
                n.id = k++;
            }
        }

        /// <summary>
        /// Sets unique id to all elements
        /// </summary>
        private void EnumElements()
        {
            // Beam and quad ids are numbered separately, so a beam and a quad can share the same
            // id.
            int k = 0;
            foreach (StatBeam b in Beams)
            {
                b.id = k++;
            }

            k = 0;
            foreach (StatShellQuad m in Quads)
            {
                m.id = k++;
            }
        }

        /// <summary>
        /// Calculates the equivalent loads for the dead loads
        /// First each member must count its deadload by itself (not evenly splitting the materials over all remaining members)
        /// Take also into account applied area loads on given shells
        /// </summary>
        private void ApplyDeadLoad()
        {
            CGeometrica.CVector f0 = CGeometrica.CVector.Origin;
            CGeometrica.CVector f1 = CGeometrica.CVector.Origin;
            CGeometrica.CVector m0 = CGeometrica.CVector.Origin;
            CGeometrica.CVector m1 = CGeometrica.CVector.Origin;

            // The weight total is rebuilt here as a side effect of load assembly, so TotalWeight
            // read after a solve reflects only elements that received dead load.
            m_totalweight = 0.0;
            foreach (StatBeam b in Beams)
            {
                if (b.CrossSection != null)
                {
                    if (b.CrossSection.Material != null)
                    {
                        m_totalweight += b.Weight;

                        // The beam splits its own weight into end forces and end moments; the
                        // moments are what distinguish this from the simple lumping used for quads
                        // below.
                        b.GenerateEquivalentLoads(ref f0, ref m0, ref f1, ref m1, m_gravitydirection, DeadLoadFactor);
                        // add forces to nodes
                        b.Node0.DeadLoadForce.Add(f0);
                        b.Node1.DeadLoadForce.Add(f1);

                        // add bending moments
                        b.Node0.DeadLoadMoment.Add(m0);
                        b.Node1.DeadLoadMoment.Add(m1);
                    }
                }
            }

            double w; // quad's  weight
            CGeometrica.CVector d; // equivalent load vector
            {
                // calculate weights and equivalent node loads
                double oneoverthree = (1.0 / 3.0);
                foreach (StatShellQuad b in Quads)
                {
                    if (b.Material != null)
                    {
                        // get weight
                        w = b.Weight;
                        m_totalweight += w;

                        // calculate equivalent nodal weight
                        d = m_gravitydirection * w * DeadLoadFactor;
                        // add distributed load to each node
                        d.Add(b.AppliedAreaLoad, b.Area);

                        // A triangle shares the load equally among three corners and a quad among
                        // four; for example, a total load of 12 gives 4 per corner on a triangle
                        // and 3 per corner on a quad.
                        if (b.IsTriangle)
                        {
                            d *= oneoverthree;
                            b.Node[0].DeadLoadForce.Add(d);
                            b.Node[1].DeadLoadForce.Add(d);
                            b.Node[2].DeadLoadForce.Add(d);
                        }
                        else
                        {
                            d *= 0.25;
                            b.Node[0].DeadLoadForce.Add(d);
                            b.Node[1].DeadLoadForce.Add(d);
                            b.Node[2].DeadLoadForce.Add(d);
                            b.Node[3].DeadLoadForce.Add(d);
                        }
                    }
                }
            }

            WeightChanged = false;
        }

        /// <summary>
        /// Returns a 1D array of global stiffness matrix in C++ order.
        /// Note: can only be called after SolveSystem();
        /// </summary>
        /// <returns></returns>
        public double[] GetGlobalStiffnessMatrix()
        {
            // X is allocated only by a solve, so a null X means no matrix has been assembled yet.
            if (Solver.X == null)
                return null;

            int n = Solver.X.Length;
            double[] M = new double[n * n];

            // Column j is written as a contiguous run of n values; for n = 3, entry (i=2, j=1)
            // lands at index 1*3+2 = 5.
            for (uint j = 0; j < n; j++)
            {
                for (uint i = 0; i < n; i++)
                {
                    M[j * n + i] = Solver.GetValue(i, j);
                }
            }

            return M;
        }


        /// <summary>
        /// Returns eigen system from global stiffness matrix.
        /// Note: can only be called after SolveSystem();
        /// </summary>
        public BigEigenSystem GetGlobalEigenSystem(int _number)
        {
            // This builds a dense n*n copy, so memory grows with the square of the
            // degree-of-freedom count (six per node).
            double[] mtx = GetGlobalStiffnessMatrix();
            if (mtx == null)
                return null;

            BigEigenSystem es = new BigEigenSystem();
            // _number is passed straight to Build as the count of eigenpairs requested.
            es.Build(mtx, Solver.X.Length, _number);
            return es;
        }


        /// <summary>
        /// Solves the system with the current loads and supports
        /// Note: apply loads and supports to nodes externally!
        /// </summary>
        public void SolveSystem()
        {
            // start profiler
            StartAnalysis();

            // 1: put consecutive ids to nodes & elements
            EnumNodes();
            EnumElements();

            // 2: build global stiffness matrix
            // clear load values and support conditions
            int nc = 0;
            // Dead loads accumulate with Add, so they must be zeroed here or each solve would
            // stack the previous one's loads.
            foreach (StatNode n in Nodes)
            {
                // clear node values
                n.DeadLoadForce.Zero();
                n.DeadLoadMoment.Zero();
                // Reactions are rebuilt further down only for supported nodes, so a node whose
                // support was removed ends up with null reactions.
                n.Reactions = null;
                // count nodes
                nc++;
            }

            // 3: apply dead loads and weights to nodes
            ApplyDeadLoad();

            // initialize solver
            Solver.Initialize(nc * 6);

            // 4: put global stiffness members to global matrix
            {
                int i, j, jb, noffset, ig;
                int[] nodes = new int[4];
                #region CALCULATE BEAM STIFFNESS
                foreach (StatBeam b in Beams)
                {
                    // BeamMatrix is a single static buffer shared by every instance, so two
                    // systems solving at once would overwrite each other's element matrices.
                    b.BuildStiffnessMatrix(BeamMatrix);
                    b.NewResultsAvailable = true;

                    // get node id's
                    j = b.Node0.id;
                    jb = b.Node1.id;

                    // copy values to global matrix
                    // 12x12 matrix, 2x 6x6 block matrix 
                    for (i = 0; i < 12; i++)
                    {
                        // Local rows 0-5 map to Node0's six global dofs and rows 6-11 to Node1's;
                        // for example, Node1 id 4 with i = 8 gives ig = 4*6+2 = 26.
                        if (i < 6)
                            ig = j * 6 + i;
                        else
                            ig = jb * 6 + i - 6;

                        // Only the lower triangle (k <= i) is passed in, so the solver is assumed
                        // to hold one triangle of a symmetric matrix.
                        for (int k = 0; k <= i; k++)
                        {
                            if (k < 6)
                                 noffset = j * 6 + k;
                            else
                                noffset = jb * 6 + k - 6;                            

                            Solver.AddValue((uint)noffset, (uint)ig, BeamMatrix[i * 12 + k]);
                        }
                    }
                }
                #endregion

                #region CALCULATE PLATE STIFFNESS
                foreach (StatShellQuad q in Quads)
                {
                    // QuadMatrix is likewise a static shared 24x24 buffer.
                    q.BuildStiffnessMatrix(QuadMatrix);
                    q.NewResultsAvailable = true;

                    double sidea = q.Node[0].p.DistanceTo(q.Node[2].p);

                    // put plate stiffness matrix to 
                    // global stiffness matrix
                    if (q.IsTriangle)
                    {
                        // The triangle branch still reads Node[3], so Node[3] must be non-null;
                        // AddQuad rejects null nodes, so this holds for quads built through it.
                        for (i = 0; i < 4; i++)
                            nodes[i] = q.Node[i].id;
                        // 24x24 matrix, 4x4 6x6 block matrix 
                        for (i = 0; i < 24; i++)
                        {
                            // i / 6 picks the corner and i % 6 the dof within it; for example, i =
                            // 13 is corner 2, dof 1.
                            ig = nodes[i / 6] * 6 + i % 6;
                            for (int k = 0; k <= i; k++)
                            {
                                noffset = nodes[k / 6] * 6 + k % 6;
                                Solver.AddValue((uint)noffset, (uint)ig, QuadMatrix[i, k]);
                            }
                        }
                    }
                    else
                    {
                        for (i = 0; i < 4; i++)
                            nodes[i] = q.Node[i].id;
                        // 24x24 matrix, 4x4 6x6 block matrix 
                        for (i = 0; i < 24; i++)
                        {
                            ig = nodes[i / 6] * 6 + i % 6;
                            for (int k = 0; k <= i; k++)
                            {
                                noffset = nodes[k / 6] * 6 + k % 6;
                                Solver.AddValue((uint)noffset, (uint)ig, QuadMatrix[i, k]);
                            }
                        }
                    }

                }
                #endregion
            }

            // put loads to B vector
            foreach (StatNode n in Nodes)
            {
                // forces
                Solver.B[n.id * 6] = n.DeadLoadForce.x + n.AppliedLoad.x;
                // Rotational dofs get only dead-load moments, because the nodes carry no applied
                // moment that could be added here.
                Solver.B[n.id * 6 + 1] = n.DeadLoadForce.y + n.AppliedLoad.y;
                Solver.B[n.id * 6 + 2] = n.DeadLoadForce.z + n.AppliedLoad.z;

                // moments
                Solver.B[n.id * 6 + 3] = n.DeadLoadMoment.x;
                Solver.B[n.id * 6 + 4] = n.DeadLoadMoment.y;
                Solver.B[n.id * 6 + 5] = n.DeadLoadMoment.z;
            }

            //
            // APPLY CONSTRAINTS
            // AddRow() must be called in correct order
            //
            foreach (StatNode n in Nodes)
            {
                // Locking must follow load assembly, since the locked value overrides the B entry
                // set above for that dof.
                if (n.SupportType != BOUNDARYCONDITIONS.NONE)
                {
                    // A fresh ReactionData is created on every solve, so the reaction sums start
                    // from zero.
                    n.Reactions = new ReactionData();

                    if ((n.SupportType & BOUNDARYCONDITIONS.X) != 0)
                    {
                        // The solver records the eliminated stiffness row in FxRow, and
                        // RecoverNodeReactions later multiplies it by the solution to obtain the
                        // reaction.
                        Solver.LockVariableValue((uint)(n.id * 6), n.AppliedDisplacement.x, ref n.Reactions.FxRow);
                        // The prescribed value is also written into u, but the read-back after
                        // solving overwrites all of u and r from X anyway.
                        n.u.x = n.AppliedDisplacement.x;
                    }

                    if ((n.SupportType & BOUNDARYCONDITIONS.Y) != 0)
                    {
                        Solver.LockVariableValue((uint)(n.id * 6 + 1), n.AppliedDisplacement.y, ref n.Reactions.FyRow);
                        n.u.y = n.AppliedDisplacement.y;
                    }

                    if ((n.SupportType & BOUNDARYCONDITIONS.Z) != 0)
                    {
                        Solver.LockVariableValue((uint)(n.id * 6 + 2), n.AppliedDisplacement.z, ref n.Reactions.FzRow);
                        n.u.z = n.AppliedDisplacement.z;
                    }

                    if ((n.SupportType & BOUNDARYCONDITIONS.RXX) != 0)
                    {
                        Solver.LockVariableValue((uint)(n.id * 6 + 3), n.AppliedRotation.x, ref n.Reactions.MxRow);
                        n.r.x = n.AppliedRotation.x;

                    }

                    if ((n.SupportType & BOUNDARYCONDITIONS.RYY) != 0)
                    {
                        Solver.LockVariableValue((uint)(n.id * 6 + 4), n.AppliedRotation.y, ref n.Reactions.MyRow);
                        n.r.y = n.AppliedRotation.y;
                    }

                    if ((n.SupportType & BOUNDARYCONDITIONS.RZZ) != 0)
                    {
                        Solver.LockVariableValue((uint)(n.id * 6 + 5), n.AppliedRotation.z, ref n.Reactions.MzRow);
                        n.r.z = n.AppliedRotation.z;
                    }
                }
            }

            //
            // convert to column major format
            Solver.BuildSparseMatrix();

            // call solver
            Solver.CallPardisoSolver(false);

            // get full results from vector
            m_dmaxdisp = 0.0;
            foreach (StatNode n in Nodes)
            {
                n.u.x = Solver.X[n.id * 6];
                n.u.y = Solver.X[n.id * 6 + 1];
                n.u.z = Solver.X[n.id * 6 + 2];

                // Squared lengths are compared to avoid a square root for every node; only the
                // maximum is rooted afterwards.
                double d = n.u.LengthSquared;
                if (d > m_dmaxdisp)
                    m_dmaxdisp = d;

                // Rotations are left out of the maximum displacement, which measures translations
                // only.
                n.r.x = Solver.X[n.id * 6 + 3];
                n.r.y = Solver.X[n.id * 6 + 4];
                n.r.z = Solver.X[n.id * 6 + 5];
            }

            // convert max disp square
            m_dmaxdisp = Math.Sqrt(m_dmaxdisp);

            // stop profiler
            EndAnalysis(0);
        }

        /// <summary>
        /// gets vector of reaction forces at nodes with supports
        /// only valid after solve system
        /// </summary>
        public void RecoverNodeReactions()
        {
            // Must be called after SolveSystem and at most once per solve: each stored row is
            // consumed (RemoveLast), so a second call adds nothing.
            LinkedList<Daltevo.S_entry> list;
            ReactionData r;

            // get results from vector
            foreach (StatNode n in Nodes)
            {
                if (n.Reactions != null)
                {
                    r = n.Reactions;
                    list = r.FxRow;
                    while (list.Count != 0)
                    {
                        // Each reaction component is the dot product of the saved stiffness row
                        // with the full solution vector.
                        r.Force.x += list.Last.Value.value * Solver.X[list.Last.Value.index];
                        list.RemoveLast();
                    }

                    list = r.FyRow;
                    while (list.Count != 0)
                    {
                        r.Force.y += list.Last.Value.value * Solver.X[list.Last.Value.index];
                        list.RemoveLast();
                    }

                    list = r.FzRow;
                    while (list.Count != 0)
                    {
                        r.Force.z += list.Last.Value.value * Solver.X[list.Last.Value.index];
                        list.RemoveLast();
                    }

                    list = r.MxRow;
                    while (list.Count != 0)
                    {
                        r.Moment.x += list.Last.Value.value * Solver.X[list.Last.Value.index];
                        list.RemoveLast();
                    }

                    list = r.MyRow;
                    while (list.Count != 0)
                    {
                        r.Moment.y += list.Last.Value.value * Solver.X[list.Last.Value.index];
                        list.RemoveLast();
                    }

                    list = r.MzRow;
                    while (list.Count != 0)
                    {
                        r.Moment.z += list.Last.Value.value * Solver.X[list.Last.Value.index];
                        list.RemoveLast();
                    }

                }
            }
        }

        /// <summary>
        /// Creates a new node and adds it to the system. 
        /// It will connect objects later so it must be 
        /// kept until the system deinitializes.
        /// </summary>
        /// <param name="_x">node offset in global x</param>
        /// <param name="_y">node offset in global y</param>
        /// <param name="_z">node offset in global z</param>
        /// <returns>reference to newly created node</returns>
        public StatNode AddNode(double _x, double _y, double _z)
        {
            return AddNode(new CGeometrica.CVector(_x, _y, _z));
        }

        /// <summary>
        /// Creates a new node and adds it to the system. 
        /// It will connect objects later so it must be 
        /// kept until the system deinitializes.
        /// </summary>
        /// <param name="_p">position of node in global coords</param>
        /// <returns>reference to newly created node</returns>
        public StatNode AddNode(CGeometrica.CVector _p)
        {
            StatNode n;

            // Merging returns an existing node within the tolerance, so a caller may get back a
            // node that is already in use and carries its loads and supports.
            if (mergenewnodes)
            {
                // find nearest neighbor node
                n = Nodes.FindNearestNeighbor(_p);

                // check distance to old node
                if (n != null)
                {
                    // The test uses <=, so a point exactly at the tolerance distance is still
                    // merged.
                    if (n.p.DistanceToSqr(_p) <= mergetolerance2)
                        return n;
                }
            }

            // create new node
            n = new StatNode(_p);
            Nodes.Add(n);

            return n;
        }

        /// <summary>
        /// same as above, but sets the support type
        /// if node above already exists, it will only set its support type
        /// </summary>
        /// <param name="_x"></param>
        /// <param name="_y"></param>
        /// <param name="_z"></param>
        /// <param name="_supportType"></param>
        /// <returns></returns>
        public StatNode AddNode(double _x, double _y, double _z, BOUNDARYCONDITIONS _supportType)
        {
            return AddNode(new CGeometrica.CVector(_x, _y, _z), _supportType); // ignore normal special checking              
        }

        /// <summary>
        /// same as above, but sets the support type
        /// if node above already exists, it will only set its support type
        /// </summary>
        /// <param name="_p"></param>
        /// <param name="_supportType"></param>
        /// <returns></returns>
        public StatNode AddNode(CGeometrica.CVector _p, BOUNDARYCONDITIONS _supportType)
        {
            // When the node is merged, this replaces the existing node's support type instead of
            // combining the two.
            StatNode n = this.AddNode(_p); // ignore normal special checking
            if (n != null)
            {
                // add support conditions
                n.SupportType = _supportType;
            }

            return n;
        }

        /// <summary>
        /// Private noncalc AddBeam variant 
        /// (Probably easier to use global Calc() member function afterwards)
        /// </summary>
        /// <param name="_n0"></param>
        /// <param name="_n1"></param>
        /// <param name="_CrossSection"></param>
        /// <returns></returns>
        private StatBeam AddBeamNoCalc(StatNode _n0, StatNode _n1, StatCrossSection _CrossSection)
        {
            // checks cause program crash
            if (_n0 == null || _n1 == null || _n0 == _n1)
                return null;

            // A duplicate is matched in either node order, and the existing beam is returned
            // unchanged, keeping its own cross section rather than taking _CrossSection.
            if (ignoreduplicatebeams)
            {
                // check if this beam already exists
                foreach (StatBeam b in Beams)
                {
                    // This is a linear scan over all beams, so adding many beams this way costs
                    // time quadratic in the beam count.
                    if ((b.Node0 == _n0 && b.Node1 == _n1) ||
                        (b.Node0 == _n1 && b.Node1 == _n0))
                    {
                        return b;
                    }
                }
            }

            // check beam length
            if (_n0.p.DistanceToSqr(_n1.p) < minbeamlength2)
                return null;

            // set pointer to structural system
            StatBeam b2 = new StatBeam(this);

            b2.Node0 = _n0;
            b2.Node1 = _n1;
            b2.CrossSection = _CrossSection;

            // insert beam to list with new beams
            Beams.AddFirst(b2);

            // mark weight as unupdated
            WeightChanged = true;

            return b2;
        }

        /// <summary>
        /// Creates a new beam between specified nodes and adds it to the system
        /// It will connect objects later so it must be kept until the 
        /// system deinitializes.
        /// </summary>
        /// <param name="_n0">node identifier</param>
        /// <param name="_n1">node identifier</param>
        /// <param name="_CrossSection">cross section of the beam (wood/steel I profile etc)</param>
        /// <returns></returns>
        public StatBeam AddBeam(StatNode _n0, StatNode _n1, StatCrossSection _CrossSection)
        {
            StatBeam b = AddBeamNoCalc(_n0, _n1, _CrossSection);
            if (b != null)
                b.Calc(); // calculate local coordinate system, beam length, etc...

            return b;
        }

        // same as above...
        // alow upvector override
        public StatBeam AddBeam(StatNode _n0, StatNode _n1, StatCrossSection _CrossSection, CGeometrica.CVector _upv)
        {
            // The up vector must be set before Calc, because Calc builds the local coordinate
            // system from it.
            StatBeam b = AddBeamNoCalc(_n0, _n1, _CrossSection);
            if (b == null)
                return null;

            b.UpVector = _upv;
            b.Calc(); // calculate local coordinate system, beam length, etc...

            return b;
        }


        /// <summary>
        /// adds a plate/quad
        /// </summary>
        /// <param name="_n0">node reference</param>
        /// <param name="_n1">node reference</param>
        /// <param name="_n2">node reference</param>
        /// <param name="_n3">node reference</param>
        /// <param name="_mat">material of the plate</param>
        /// <param name="_thickness">plate thickness</param>
        /// <returns></returns>
        public StatShellQuad AddQuad(StatNode _n0, StatNode _n1, StatNode _n2, StatNode _n3, StatMaterial _mat, double _thickness)
        {
            // make sure all nodes exist
            if (_n0 == null || _n1 == null || _n2 == null || _n3 == null)
                return null;


            // check for duplicate node pointers
            //
            // triangle  == 0,1,2
            // point order of quad is 
            // 0,1,
            // 3,2,
            //
            StatNode[] n = new StatNode[4] { _n0, _n1, _n2, _n3 };
            // Every pair of the four nodes is compared, so passing the same node twice is
            // rejected. As a result, a triangle cannot be created by repeating a node in this
            // method.
            for (int k = 0; k < 3; k++)
                for (int m = k + 1; m < 4; m++)
                    if (n[k] == n[m])
                        return null;


            // create quad
            StatShellQuad q = new StatShellQuad(this);
            for (int k = 0; k < 4; k++)
                q.Node[k] = n[k];

            q.Material = _mat;
            q.Thickness = _thickness;

            // As with beams, quads are put at the front of the list.
            Quads.AddFirst(q);

            q.Calc();

            WeightChanged = true;

            return q;
        }

        /// <summary>
        /// Sub divides a beam to N new beams with elements of length not shorter than _l
        /// </summary>
        /// <param name="_bm">beam member to split</param>
        /// <param name="_l">new minimum beam length</param>
        public void SubdivideBeamByLength(StatBeam _bm, double _l)
        {
            if (_bm == null)
                return;

            // Truncation sets the element count; for example, Length0 10 and _l 3 give num 3 with
            // each piece 3.33, so no piece is shorter than _l. A count below 2 leaves the beam
            // untouched, and _l = 0 gives a huge count that is then capped.
            int num = (int)(_bm.Length0 / _l);
            if (num < 2)
                return;


            // disable some checks for AddBeam and AddNode functions
            bool tstore = IgnoreDuplicateBeams;
            bool tstore2 = MergeNewNodes;
            double minbeamlengthstore = MinimumBeamLength;
            double minbeamlengthstore2 = minbeamlength2;
            double tolstore = PointMergeTolerance;
            double tolstore2 = mergetolerance2;

            // Merging and length checks are turned off so that the new interior nodes are never
            // snapped onto existing ones and no short piece is rejected. The settings are restored
            // at the end, but an exception in between would leave them changed.
            IgnoreDuplicateBeams = false;
            MergeNewNodes = false;
            MinimumBeamLength = 0.0;
            minbeamlength2 = 0.0;
            PointMergeTolerance = 0.0;
            mergetolerance2 = 0.0;

            // The count is capped, so very long beams are split into at most 1000 pieces.
            if (num > 1000)
                num = 1000;

            StatNode n0 = _bm.Node0, n1 = _bm.Node1, n;
            StatBeam b;
            CGeometrica.CVector axis = _bm.Csys.Ex;
            double len = _bm.Length0 / num;

            // This copies the start position before advancing it along the axis, which the loop
            // below depends on.
            CGeometrica.CVector p = n0.p;
            int k;
            p.Add(axis, len);
            n = AddNode(p);
            // The original beam is shortened to become the first piece, so it keeps its identity
            // and loads.
            _bm.Node1 = n;
            _bm.Calc();

            n0 = n;

            for (k = 1; k < num; k++)
            {
                p.Add(axis, len);

                // The last piece reuses the original end node instead of creating a node at the
                // accumulated position, which avoids any drift from repeated additions.
                if (k == num - 1)
                    n = n1;
                else
                    n = AddNode(p);

                b = AddBeam(n0, n, _bm.CrossSection);
                // ExtraData is shared with the original beam, so all pieces refer to the same
                // object.
                b.ExtraData = _bm.ExtraData;
                b.Calc();

                n0 = n;
            }

            IgnoreDuplicateBeams = tstore;
            MergeNewNodes = tstore2;
            MinimumBeamLength = minbeamlengthstore;
            minbeamlength2 = minbeamlengthstore2;
            PointMergeTolerance = tolstore;
            mergetolerance2 = tolstore2;
        }

        /// <summary>
        /// Adds a new material to the system
        /// </summary>
        /// <param name="_type">type enum (material density, poisson ratio id..)</param>
        /// <param name="_name">material name</param>
        /// <returns></returns>
        public StatMaterial AddMaterial(MATERIALTYPES _type, string _name)
        {
            StatMaterial m = new StatMaterial(_type, _name);
            Materials.Add(m);
            return m;
        }

        /// <summary>
        /// Defines an I profile for internal computer modeling 
        /// (design of profiles by construction laws - EC3)
        /// warning - not very universal, for full list of profiles
        ///           one would have to write additional application
        /// </summary>
        /// <param name="m">reference to material this profile is made of</param>
        /// <param name="_name">name</param>
        /// <returns></returns>
        public virtual StatCrossSection AddSection(StatMaterial m, string _name)
        {
            StatCrossSection cs = new StatCrossSection(_name, m);
            CSections.Add(cs);
            return cs;
        }

        /// <summary>
        /// Do a optimization of structure
        /// </summary>
        /// <param name="_quadsteps">Max iterations for the quad members</param>
        /// <param name="_beamsteps">Max iterations for the beams</param>
        /// <param name="allLoadCases">Optimize for all loadcases then for a certain loadcase</param>
        /// <param name="beamTarget">Target beam volume (between 0 and 1 compared to volume of full material usage)</param>
        /// <param name="quadTarget">Target quad volume (between 0 and 1 compared to volume of full material usage)</param>
        /// <param name="beamPenal"> Material power law expoonent for beams (3 is good to start with)</param>
        /// <param name="quadPenal"> Material power law expoonent for quads (3 is good to start with)</param>
        public void Optimization(int _quadsteps, int _beamsteps, bool allLoadCases,
            double beamTarget, double quadTarget, double beamPenal, double quadPenal)
        {
            // The caller's load case is saved here and restored for the final solve.
            int store = CurrentLoadCase;
            int maxsteps = Math.Max(_beamsteps, _quadsteps);

            // calculate total number of steps we will show 
            // with progress bar
            int totalsteps = maxsteps;
            if (allLoadCases && LoadCases.Count > 1)
                totalsteps *= LoadCases.Count;
            // The extra step counts the final solve after the loop.
            totalsteps++; // IMPORTANT NOTE: We do one additional solving in the optimization, so we can see the final result!!

            StartOptimization(totalsteps);

            // optimize densities
            for (int i = 0; i < maxsteps; i++)
            {
                // exit if user requested
                if (Interrupt)
                    break;

                // Sensitivities are summed over all load cases within one iteration, so they must
                // be reset at the start of each iteration.
                foreach (StatBeam b in Beams)
                    b.Temp2 = 0.0;

                foreach (StatShellQuad quad in Quads)
                    quad.Temp2 = 0.0;

                // calculate all lcs?
                if (allLoadCases && LoadCases.Count > 1)
                {
                    for (int lc = 0; lc < LoadCases.Count; lc++)
                    {
                        // exit if user requested
                        if (Interrupt)
                            break;

                        // set current load case id
                        CurrentLoadCase = lc;

                        // solve system
                        SolveSystem();

                        // Beams and quads can use different iteration counts; once the smaller
                        // count is reached, that element type stops being updated while the other
                        // continues.
                        if (i < _beamsteps)
                        {
                            // after analysis optimization calculation
                            // find volume fraction
                            OptBeamPostAnalysis(beamTarget, beamPenal);
                        }

                        if (i < _quadsteps)
                        {
                            // after analysis optimization calculation
                            // find volume fraction
                            OptQuadPostAnalysis(quadTarget, quadPenal);
                        }
                    }

                }
                else
                {
                    // only for one loadcase
                    SolveSystem();

                    if (i < _beamsteps)
                    {
                        // after analysis optimization calculation
                        // find volume fraction
                        OptBeamPostAnalysis(beamTarget, beamPenal);
                    }

                    if (i < _quadsteps)
                    {
                        // after analysis optimization calculation
                        // find volume fraction
                        OptQuadPostAnalysis(quadTarget, quadPenal);
                    }
                }

                // The densities are redistributed after all load cases have been analysed, so
                // their summed sensitivities are used together.
                if (i < _beamsteps)
                {
                    // find Lagrange multiplier (stiffness) and
                    // create a new distribution
                    DistributeBeamDensities(beamTarget, beamPenal);
                }

                if (i < _quadsteps)
                {
                    // find Lagrange multiplier (stiffness) and
                    // create a new distribution
                    DistributeQuadDensities(quadTarget, quadPenal);
                }
            }

            // resolve for currently selected load case
            // set current load case id
            CurrentLoadCase = store;

            // solve system
            SolveSystem();

            // finish
            EndOptimization();
        }

        /// <summary>
        /// calculates some parameters after analysis is done
        /// </summary>
        /// <param name="_target"></param>
        /// <param name="_penal"></param>
        private void OptBeamPostAnalysis(double _target, double _penal)
        {
            // totallength is rebuilt on each call, so with several load cases it is simply
            // recomputed to the same value.
            totallength = 0.0;

            foreach (StatBeam b in Beams)
            {
                totallength += b.Length0;

                // This adds the compliance sensitivity -p*x^(p-1)*|work|; for example, p = 3, x =
                // 0.5 and work 2 contribute -1.5. Temp2 is therefore never positive.
                b.Temp2 -= _penal * Math.Pow(b.StiffnessMultiplier, _penal - 1.0) * Math.Abs(b.VirtualWork);
            }
        }

        /// <summary>
        /// calculates some parameters after analysis is done
        /// </summary>
        /// <param name="_target"></param>
        /// <param name="_penal"></param>
        private void OptQuadPostAnalysis(double _target, double _penal)
        {
            totalarea = 0.0;

            foreach (StatShellQuad q in Quads)
            {
                totalarea += q.Area;

                // The quad sensitivity works the same way, using virtual work computed on demand.
                q.Temp2 -= _penal * Math.Pow(q.StiffnessMultiplier, _penal - 1.0) * Math.Abs(q.CalculateVirtualWork());
            }
        }

        /// <summary>
        /// find lagrange multiplier (stiffness) of beam elements
        /// for a given volume fraction and распределительное law
        /// </summary>
        /// <param name="_target"></param>
        /// <param name="_penal"></param>
        private void DistributeBeamDensities(double _target, double _penal)
        {
            // This bisects on the Lagrange multiplier between 0 and 1e16 until the interval is
            // narrower than 1e-4. lmid never becomes 0, so the division below stays finite.
            double l1 = 0.0, l2 = 1e16, movelim = 0.05;
            double lmid, totvol = 0.0, stif;

            double reqvol = totallength * _target;
            double min = OptMinimumDensity;

            while ((l2 - l1) > 0.0001)
            {
                lmid = 0.5 * (l1 + l2);
                totvol = 0.0;

                foreach (StatBeam b in Beams)
                {
                    stif = b.StiffnessMultiplier;

                    // calculate new density
                    b.Temp = Math.Max(min, Math.Max(stif - movelim,
                        Math.Min(1.0, Math.Min(stif + movelim,
                        stif * Math.Sqrt(-b.Temp2 / lmid)))));

                    totvol += b.Length0 * b.Temp;
                }

                // Too much volume raises the multiplier, which lowers densities; the loop
                // converges toward totvol near reqvol = target * total length.
                if (totvol - reqvol > 0.0)
                    l1 = lmid;
                else
                    l2 = lmid;
            }

            // save new density
            foreach (StatBeam b in Beams)
                b.StiffnessMultiplier = b.Temp;
        }

        /// <summary>
        /// find lagrange multiplier (stiffness) of quad elements
        /// for a given volume fraction and распределительное law
        /// </summary>
        /// <param name="_target"></param>
        /// <param name="_penal"></param>
        private void DistributeQuadDensities(double _target, double _penal)
        {
            double l1 = 0.0, l2 = 1e16, movelim = 0.05;
            double lmid, stif;
            double totvol = 0.0;

            // The required volume is weighted by area; for example, total area 20 and target 0.4
            // give 8.
            double reqvol = totalarea * _target;
            double min = OptMinimumDensity;

            while ((l2 - l1) > 0.0001)
            {
                lmid = 0.5 * (l1 + l2);
                totvol = 0.0;

                foreach (StatShellQuad q in Quads)
                {
                    stif = q.StiffnessMultiplier;

                    // calculate new density
                    q.Temp = Math.Max(min, Math.Max(stif - movelim,
                                        Math.Min(1.0, Math.Min(stif + movelim,
                                        stif * Math.Sqrt(-q.Temp2 / lmid)))));

                    totvol += q.Area * q.Temp;
                }

                if (totvol - reqvol > 0.0)
                    l1 = lmid;
                else
                    l2 = lmid;
            }


            // save new density
            foreach (StatShellQuad q in Quads)
                q.StiffnessMultiplier = q.Temp;

            // The new densities are blended toward their neighbours' values with QuadSmoothing.
            SmoothQuadStiffness(QuadSmoothing);
        }


        /// <summary>
        /// resets beam stiffness multipliers (densities) to a single value
        /// for optimization
        /// </summary>
        /// <param name="val">starting value</param>
        public void ResetBeamStiffnessFactors(double val)
        {
            foreach (StatBeam b in Beams)
                b.StiffnessMultiplier = val;
        }

        /// <summary>
        /// resets quad stiffness multipliers (densities) to a single value
        /// for optimization
        /// </summary>
        /// <param name="val">starting value</param>
        public void ResetQuadStiffnessFactors(double val)
        {
            foreach (StatShellQuad q in Quads)
                q.StiffnessMultiplier = val;
        }
        

        /// <summary>
        /// Smoothes the quad stiffness multiplier.
        /// Useful for optimization with quad elements.
        /// Smoothing factor should be [0..1]
        /// </summary>
        /// <param name="_sfac"></param>
        public void SmoothQuadStiffness(double _sfac)
        {
            // nothing to interpolate
            if (Quads.Count == 0)
                return;

            // reset nodal values
            foreach (StatNode n in Nodes)
            {
                // Node Temp fields are shared scratch space with the beam smoothing and the
                // interpolation, so they are reset before each use.
                n.Temp = 0.0;
                n.TempCount = 0;
                n.Temp2 = 0.0;
            }

            int k;
            double sm;

            foreach (StatShellQuad q in Quads)
            {
                // get surface stiffness multiplier
                sm = q.StiffnessMultiplier * q.Area;

                // add surface stiffness
                // multiplier to nodes
                for (k = 0; k < 4; k++)
                {
                    // All four corners are used even for triangles, so Node[3] must be a valid
                    // node.
                    q.Node[k].Temp += sm;
                    q.Node[k].TempCount++;
                    q.Node[k].Temp2 += q.Area;
                }

                q.Temp = 0.0;
            }

            // average node stiffness
            foreach (StatNode n in Nodes)
            {
                if (n.TempCount != 0)
                    n.Temp /= n.Temp2;
            }

            // set surface stiffness to
            // mean node stiffness
            foreach (StatShellQuad q in Quads)
            {
                for (k = 0; k < 4; k++)
                    q.Temp += q.Node[k].Temp;

                // The quad target is the plain mean of its four corner values, without area
                // weighting.
                q.Temp *= 0.25;

                // _sfac = 0 keeps the current value and 1 replaces it fully with the averaged one.
                q.StiffnessMultiplier = q.StiffnessMultiplier * (1.0 - _sfac) + _sfac * q.Temp;
            }
        }

        /// <summary>
        /// 
        /// Interpolate the quad stiffness multiplier idsplay from elements to nodes
        /// Useful for dispaying optimization with quads
        /// 
        /// </summary>
        public void InterpolateStiffnessFactorsToNodes()
        {
            // nothing to interpolate
            if (Quads.Count == 0)
                return;

            // reset nodal values
            foreach (StatNode n in Nodes)
            {
                n.Temp = 0.0;
                n.TempCount = 0;
                n.Temp2 = 0.0;
            }

            int k;
            double sm;

            foreach (StatShellQuad q in Quads)
            {
                // get surface stiffness multiplier
                sm = q.StiffnessMultiplier * q.Area;

                // add surface stiffness
                // multiplier to nodes
                for (k = 0; k < 4; k++)
                {
                    // This gives the same area-weighted node average as in smoothing, but the
                    // element densities are left unchanged.
                    q.Node[k].Temp += sm;
                    q.Node[k].TempCount++;
                    q.Node[k].Temp2 += q.Area;
                }
            }

            // average node stiffness
            foreach (StatNode n in Nodes)
            {
                if (n.TempCount != 0)
                    n.Temp /= n.Temp2;
            }


        }

        /// <summary>
        /// Smoothes the beam stiffness multiplier.
        /// Useful for optimization with beam elements.
        /// Smoothing factor should be [0..1]
        /// </summary>
        /// <param name="_sfac"></param>
        public void SmoothBeamStiffness(double _sfac)
        {
            if (Beams.Count == 0)
                return;

            // reset nodal values
            foreach (StatNode n in Nodes)
            {
                n.Temp = 0.0;
                n.TempCount = 0;
                n.Temp2 = 0.0;
            }

            double sm;

            foreach (StatBeam b in Beams)
            {
                // get beam stiffness multiplier
                sm = b.StiffnessMultiplier * b.Length0;

                // add beam stiffness
                // multiplier to nodes
                b.Node0.Temp += sm;
                // Each end node gets a length-weighted contribution of the beam's density.
                b.Node0.TempCount++;
                b.Node0.Temp2 += b.Length0;
                b.Node1.Temp += sm;
                b.Node1.TempCount++;
                b.Node1.Temp2 += b.Length0;

                b.Temp = 0.0;
            }

            // average node stiffness
            foreach (StatNode n in Nodes)
            {
                if (n.TempCount != 0)
                    n.Temp /= n.Temp2;
            }

            // set beam stiffness to
            // mean node stiffness
            foreach (StatBeam b in Beams)
            {
                // The new beam value is the mean of its two end nodes, blended by _sfac.
                b.Temp = (b.Node0.Temp + b.Node1.Temp) * 0.5;
                b.StiffnessMultiplier = b.StiffnessMultiplier * (1.0 - _sfac) + _sfac * b.Temp;
            }
        }
    }
}
