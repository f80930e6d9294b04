/*
 * Models a box as a regular grid of cube finite elements with three displacement unknowns per
 * node, solves it for displacements and stresses, and runs a density-based topology optimization
 * on it. SetDimensions or Subdivide builds the node and cube dictionaries keyed by grid index, and
 * loads and supports are then set on nodes. SolveSystem numbers the nodes, assembles each cube's
 * 24x24 stiffness scaled by its density into the sparse solver, fills the loads and locked
 * unknowns, solves, and copies displacements back. Optimization repeats penalized solves, turns
 * element strain energies into sensitivities in Temp2, redistributes densities by bisection on a
 * multiplier, then smooths them. Stresses are recovered per cube and averaged to nodes for
 * interpolation and stress-line tracing, and cube densities feed a voxel isosurface; the Temp and
 * Temp2 scratch fields are reset by each pass that uses them.
 */
using System;
using System.Collections.Generic;
using CGeometrica;
using Daltevo;

namespace SyneRia
{
    /// <summary>
    /// Node and cube objects share the scratch fields Temp and Temp2, which stress averaging,
    /// orphan removal, node densities and the optimizer all overwrite, so their results must be
    /// read before another of these passes runs.
    /// </summary>
    public class StatSystem3D : StatSystemBasis
    {
        // Enumeration types (visualizer modes)
        public enum MESHCOLORMODE { NONE = 0, STIFFNESS_FACTOR, VONMISES_STRESS, PRINCIPAL_STRESS, DEFLECTION, NUM };
        protected double optMinimumAllowedDensity = 0.01;        // density to hold at this value at all times
        public double OptDensityStep = 0.1;                      // maximum allowed increase/decrease of a density
        public double OptPenalizationFactor = 3;                 // penalization factor
        public int OptDensitySmoothingIterations = 1;            // smoothing iterations per optimization step
        /// <summary>
        /// Blend weight used by AverageDensities: 0 leaves densities unchanged, 1 replaces each
        /// free density with its neighbourhood mean, 0.5 takes the midpoint of the two.
        /// </summary>
        public double OptDensitySmoothingStrength = 0.5;
        public double OptTargetDensityPercent = 0.30;            // target volume percentage
        // Mesh
        public Dictionary<int, StatNode3D> Nodes = new Dictionary<int, StatNode3D>();
        /// <summary>
        /// Keyed by k*CubesPerXYPlane + j*Rx + i; a missing key means a deleted cube, which lookups
        /// here treat as empty space.
        /// </summary>
        public Dictionary<int, StatCube> Cubes = new Dictionary<int, StatCube>();
        // Solver
        private SparseSolver Solver;                             // the sparse FEM solver
        /// <summary>
        /// A single scratch buffer: BuildStiffnessMatrix overwrites it for each cube before that
        /// cube is merged or multiplied, so its content is valid only for the cube just processed.
        /// </summary>
        private double[,] K = new double[24, 24];                // stiffness matrix of a cube element
        // Mesh Isosurface for viualizing
        public CVoxelBox IsoSurface = new CVoxelBox();           // isosurface box
        // Flags
        public bool SolverUsesHardDrive;                           // internal use only: if background saving needed during FEM analysis
        /// <summary>
        /// Stress caches: cleared by SolveSystem and set by the recovery methods so repeated
        /// queries don't recompute.
        /// </summary>
        public bool m_hasCubeStresses;
        public bool m_hasNodeStresses;
        // Mesh Dimensions
        private int Rx;                                          // current resolution X (in number of cubes)
        private int Ry;                                          // current resolution Y
        private int Rz;                                          // current resolution Z
        private int CubesPerXYPlane;
        private int NodesPerXYPlane;
        /// <summary>
        /// Largest nodal displacement length from the last successful solve; SolveSystem keeps the
        /// squared value until the final square root.
        /// </summary>
        private double maxdeflection;
        // Mesh Box
        private CVector Point0;
        private CVector Point1;
        // Mesh Parameters
        private double elementSize;
        private double elementVolume;
        /// <summary>
        /// Cached 1/elementSize so that point-to-index conversions multiply instead of divide.
        /// </summary>
        private double elementSizeInverse;
        // Periodicity
        public bool PeriodicX;
        public bool PeriodicY;
        public bool PeriodicZ;

        public StatSystem3D() : base()
        {
            Solver = new SparseSolver();
            // With a zero factor ApplyDeadLoad adds no self-weight until a caller raises it.
            DeadLoadFactor = 0;
        }

        /// <summary>
        /// Empties the mesh, solver and isosurface and zeroes the resolution counts; Point0 and
        /// elementSize are left as they are, which Subdivide relies on.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            Rx = Ry = Rz = 0;
            CubesPerXYPlane = NodesPerXYPlane = 0;
            IsoSurface.Clear();
            Solver.Clear();
            Nodes.Clear();
            Cubes.Clear();
        }

        public void SetDimensions(double x0, double y0, double z0, double x1, double y1, double z1, int _rx)
        {
            SetDimensions(new CVector(x0, y0, z0), new CVector(x1, y1, z1), _rx);
        }
        /// <summary>
        /// Only the x resolution is given: the element size comes from the x extent, and y and z
        /// get the nearest whole number of cubes of that size, at least one. Example: p0=(0,0,0),
        /// p1=(10,4,3), rx=5 give size 2, Ry=(int)(2+0.5)=2, Rz=(int)(1.5+0.5)=2 and
        /// Point1=(10,4,4).
        /// </summary>
        public void SetDimensions(CVector _p0, CVector _p1, int _rx)
        {
            // Clearing first keeps no node or cube of an earlier grid under a reused key.
            Clear();

            Rx = _rx;
            if (Rx < 1) Rx = 1;

            Point0 = _p0;
            elementSize = (_p1.x - Point0.x) / Rx;
            elementVolume = elementSize * elementSize * elementSize;
            elementSizeInverse = 1.0 / elementSize;
            Ry = (int)((_p1.y - Point0.y) / elementSize + 0.5);
            if (Ry < 1) Ry = 1;
            CubesPerXYPlane = Rx * Ry;
            NodesPerXYPlane = (Rx + 1) * (Ry + 1);

            Rz = (int)((_p1.z - Point0.z) / elementSize + 0.5);
            if (Rz < 1) Rz = 1;

            // Point1 is snapped to whole cubes so MaxPoint, Centre and the isosurface box match
            // the grid exactly.
            Point1.Set(Point0.x + Rx * elementSize, Point0.y + Ry * elementSize, Point0.z + Rz * elementSize);

            int i, j, k; // generic counters


            // Create nodes
            int distRectNumOloops = 0;						// fem distributed rectangle	cube loop
            int nodesCounter = 0;							// fem node					node loop
            // Nodes are created with i fastest, then j, then k, so at this point each id equals
            // its grid key.
            for (k = 0; k <= Rz; k++)
                for (j = 0; j <= Ry; j++)
                    for (i = 0; i <= Rx; i++)
                    {
                        StatNode3D _nd = new StatNode3D();
                        _nd.id = nodesCounter++;
                        _nd.p.Set(Point0.x + i * elementSize, Point0.y + j * elementSize, Point0.z + k * elementSize);
                        Nodes[_nd.id] = _nd;
                    }
			// end create nodes

			// --- MAIN loop
			// create element
			for (k = 0; k < Rz; k++)
                for (j = 0; j < Ry; j++)
                    for (i = 0; i < Rx; i++)
                    {
                        StatCube _cb = new StatCube(this);
                        // build the element nodes
                        int nodeIndex = k * NodesPerXYPlane + j * (Rx + 1) + i;
                        _cb.Nodes[0] = GetNodeById(nodeIndex);
                        _cb.Nodes[1] = GetNodeById(nodeIndex + 1);
                        _cb.Nodes[2] = GetNodeById(nodeIndex + Rx + 2);
                        _cb.Nodes[3] = GetNodeById(nodeIndex + Rx + 1);
                        _cb.Nodes[4] = GetNodeById(nodeIndex + (Rx + 1) * (Ry + 1));
                        _cb.Nodes[5] = GetNodeById(nodeIndex + 1 + (Rx + 1) * (Ry + 1));
                        _cb.Nodes[6] = GetNodeById(nodeIndex + Rx + 2 + (Rx + 1) * (Ry + 1));
                        _cb.Nodes[7] = GetNodeById(nodeIndex + Rx + 1 + (Rx + 1) * (Ry + 1));
                        // --- maintain the load and support data
                        _cb.id = distRectNumOloops;
                        Cubes[_cb.id] = _cb;
                        distRectNumOloops++;
                    }
        }

        /// <summary>
        /// Scatters the cube's stiffness, scaled linearly by density, into the global matrix. Local
        /// unknown i belongs to corner i/3 and axis i%3 and maps to global unknown node.id*3 + i%3.
        /// Only entries with x &gt;= i, one triangle of the symmetric block, are added, and
        /// contributions of cubes sharing a node accumulate in the solver. A null cube is ignored.
        /// </summary>
        public void MergeMatrix(double[,] _Ke, StatCube _b)
		{
			if (_b == null)
                return;

            // Overwrites _Ke with this cube's element matrix; callers pass the shared K buffer.
            _b.BuildStiffnessMatrix(_Ke);


			int i,c=0,x,h;
			for (i = 0; i < 24; i++)
			{
                int nodeIndex = _b.Nodes[i / 3].id;
				h = nodeIndex * 3 + i % 3;
				for (x = i; x < 24; x++)
				{
					nodeIndex = _b.Nodes[x / 3].id;
					c = nodeIndex * 3 + x % 3;
					Solver.AddValue((uint)c, (uint)h, _Ke[x, i] * _b.Density);
				}
			}
        }

        /// <summary>
        /// Same scatter as MergeMatrix but scaled by Density^_penal, which weakens intermediate
        /// densities: density 0.5 with penalization 3 scales the block by 0.125 instead of 0.5.
        /// </summary>
        public void MergeMatrixPenalized(double[,] _Ke, StatCube _b,double _penal)
		{
			if (_b == null)
                return;
            int i, c = 0, x, h;
            double DensityPenalized = Math.Pow(_b.Density, _penal);

			_b.BuildStiffnessMatrix(_Ke);

			for (i = 0; i < 24; i++)
			{
                int nodeIndex = _b.Nodes[i / 3].id;
				h = nodeIndex * 3 + i % 3;
				for (x = i; x < 24; x++)
				{
					nodeIndex = _b.Nodes[x / 3].id;
					c = nodeIndex * 3 + x % 3;
					Solver.AddValue((uint)c, (uint)h, _Ke[x, i] * DensityPenalized);
				}
			}
		}

        // supports & loads ********************************************************
        public override void ResetLoadsAndSupports()
        {
            // Dead loads are left alone here; ApplyDeadLoad rebuilds them on every solve.
            foreach (KeyValuePair<int, StatNode3D> nd in Nodes)
            {
                nd.Value.AppliedLoad.Zero();
                nd.Value.SupportType = BOUNDARYCONDITIONS.NONE;
            }
        }
        /// <summary>
        /// Each cube's weight, element volume times DeadLoadFactor times density times
        /// MatSpecificWeight, is split equally over its 8 corners as a negative z force. Example:
        /// size 2, factor 1, density 1 and specific weight 1 give 8/8 = 1 per corner, so an
        /// interior node shared by 8 cubes carries -8 in z.
        /// </summary>
        public void ApplyDeadLoad()
        {
            if (Nodes.Count == 0) return;

            foreach (KeyValuePair<int, StatNode3D> nd in Nodes)
            {
                // Zeroed first because the loop below accumulates with -=.
                nd.Value.DeadLoad.Zero();
            }

            int counter;
            double smallload = elementSize * elementSize * elementSize * DeadLoadFactor / 8.0;

            // distribute dead loads to the nodes
            foreach (KeyValuePair<int, StatCube> dr in Cubes)
            {
                for (counter = 0; counter < 8; counter++)
                {
                    dr.Value.Nodes[counter].DeadLoad.z -= smallload * dr.Value.Density * dr.Value.MatSpecificWeight;
                }
            }
        }

        // Results of analysis ******************************************************
        public bool HasCubeStresses { get { return m_hasCubeStresses; } }
        public bool HasNodeStresses { get { return m_hasNodeStresses; } }

        /// <summary>
        /// Refreshes each cube's stress tensor through UpdateStressTensor and marks cube stresses
        /// valid until the next solve.
        /// </summary>
        public void RecoverCubeStresses()
        {
            foreach (KeyValuePair<int, StatCube> mm in Cubes)
            {
                mm.Value.UpdateStressTensor();
            }
            m_hasCubeStresses = true;
        }
        /// <summary>
        /// A node's stress becomes the plain mean of the stresses of the 1 to 8 cubes touching it.
        /// Returns at once if already done since the last solve and recovers cube stresses first
        /// when needed; node Temp serves as the counter, overwriting what it held.
        /// </summary>
        public void RecoverNodeStresses()
        {
            if (m_hasNodeStresses) return;

            if (!m_hasCubeStresses) RecoverCubeStresses();

            foreach (KeyValuePair<int, StatNode3D> nd in Nodes)
            {
                nd.Value.Stress.Zero();
                nd.Value.Temp = 0;
            }

            foreach (KeyValuePair<int, StatCube> cb in Cubes)
            {
                for (int i = 0; i < 8; i++)                // for all nodes of the cube
                {
                    cb.Value.Nodes[i].Stress.Add(cb.Value.Stress);
                    cb.Value.Nodes[i].Temp++;
                }
            }
            foreach (KeyValuePair<int, StatNode3D> nd in Nodes)
            {
                // Nodes touched by no cube keep zero stress instead of dividing by zero.
                if (nd.Value.Temp != 0) nd.Value.Stress.Scale(1.0 / nd.Value.Temp);
            }
            m_hasNodeStresses = true;
        }

        /// <summary>
        /// Numbers nodes consecutively in dictionary enumeration order, compacting ids after
        /// deletions; a node's unknowns are id*3 to id*3+2. Periodic ties follow axis by axis in
        /// the order X, Y, Z, so edges and corners inherit through earlier ties: with X and Y
        /// periodic, node (Rx,Ry,k) takes the id of (Rx,0,k), which already carries that of
        /// (0,0,k).
        /// </summary>
        public void EnumerateNodes()
        {
            int i = 0;
            foreach (KeyValuePair<int, StatNode3D> me in Nodes)
            {
                me.Value.id = i;
                i++;
            }

            // --- periodic dimensions
            int j, k;
            if (PeriodicX)
                for (k = 0; k <= Rz; k++)
                    for (j = 0; j <= Ry; j++)
                    {
                        StatNode3D nd = GetNode_ijk(0, j, k);
                        StatNode3D nd1 = GetNode_ijk(this.Rx, j, k);
                        // Lookups go by grid key, so a deleted node on either face just skips that
                        // tie.
                        if (nd != null && nd1 != null)
                            nd1.id = nd.id;
                    }
            if (PeriodicY)
                for (k = 0; k <= Rz; k++)
                    for (i = 0; i <= Rx; i++)
                    {
                        StatNode3D nd = GetNode_ijk(i, 0, k);
                        StatNode3D nd1 = GetNode_ijk(i, this.Ry, k);
                        if (nd != null && nd1 != null)
                            nd1.id = nd.id;
                    }
            if (PeriodicZ)
                for (int ji = 0; ji <= Ry; ji++)
                    for (int ij = 0; ij <= Rx; ij++)
                    {
                        StatNode3D nd = GetNode_ijk(ij, ji, 0);
                        StatNode3D nd1 = GetNode_ijk(ij, ji, this.Rz);
                        if (nd != null && nd1 != null)
                            nd1.id = nd.id;
                    }
        }

        /// <summary>
        /// Runs one linear static analysis; a positive _Penalization selects Density^p scaling,
        /// otherwise stiffness scales linearly with density. Returns 0 without analysing when
        /// interrupted or when there are no nodes, otherwise the solver's result code; on a nonzero
        /// code the nodal displacements keep their previous values.
        /// </summary>
        public int SolveSystem(double _Penalization = -1)
        {
            if (Interrupt) return 0;
            if (Nodes.Count == 0) return 0;

            StartAnalysis();

            maxdeflection = 0;
            m_hasCubeStresses = false;
            m_hasNodeStresses = false;
            int res = 0;

            // Renumbering must come before assembly because every global unknown index is derived
            // from node ids.
            EnumerateNodes();

            // set loads:
            ApplyDeadLoad();

            // Solver
            Solver.Initialize((Rx + 1) * (Ry + 1) * (Rz + 1) * 3);

            // fill in the values of stiffness matrix
            if (_Penalization > 0)
            {
                // The solver was sized for the full grid, (Rx+1)(Ry+1)(Rz+1)*3 unknowns, which is
                // at least the number of ids in use after deletions or periodic ties.
                foreach (KeyValuePair<int, StatCube> cb in Cubes)
                {
                    cb.Value.NewResultsAvailable = true;
                    MergeMatrixPenalized(K, cb.Value, _Penalization);
                }
            }
            else
            {
                foreach (KeyValuePair<int, StatCube> cb in Cubes)
                {
                    cb.Value.NewResultsAvailable = true;
                    MergeMatrix(K, cb.Value);
                }
            }

            StatNode3D b;
            // fill in the forces
            foreach (KeyValuePair<int, StatNode3D> nd in Nodes)
            {
                b = nd.Value;
                // Dead and applied loads are combined per axis at the node's three unknowns.
                Solver.B[b.id * 3] = (b.DeadLoad.x + b.AppliedLoad.x);
                Solver.B[b.id * 3 + 1] = (b.DeadLoad.y + b.AppliedLoad.y);
                Solver.B[b.id * 3 + 2] = (b.DeadLoad.z + b.AppliedLoad.z);
            }

            // fill in the BC's
            foreach (KeyValuePair<int, StatNode3D> nd in Nodes)
            {
                b = nd.Value;
                // SupportType is a set of axis flags: each set flag locks that unknown to zero
                // displacement, and NONE leaves the node free.
                if ((b.SupportType & BOUNDARYCONDITIONS.X) != 0)
                    Solver.LockVariableValue((uint)(b.id * 3 + 0), 0.0);
                if ((b.SupportType & BOUNDARYCONDITIONS.Y) != 0)
                    Solver.LockVariableValue((uint)(b.id * 3 + 1), 0.0);
                if ((b.SupportType & BOUNDARYCONDITIONS.Z) != 0)
                    Solver.LockVariableValue((uint)(b.id * 3 + 2), 0.0);
            }

            // build the native sparse matrix for pardiso
            Solver.BuildSparseMatrix();

            res = Solver.CallPardisoSolver(SolverUsesHardDrive);

            // calling the solver
            if (res != 0)
            {
                EndAnalysis(res);
                return res;
            }

            // store the displacements
            maxdeflection = 0;
            double maxY2;

            foreach (KeyValuePair<int, StatNode3D> nd in Nodes)
            {
                b = nd.Value;
                // Displacements are read back through the same id*3 layout, so tied periodic nodes
                // receive identical values.
                b.u.x = Solver.X[b.id * 3];
                b.u.y = Solver.X[b.id * 3 + 1];
                b.u.z = Solver.X[b.id * 3 + 2];
                maxY2 = b.u.LengthSquared;
                if (maxY2 > maxdeflection) maxdeflection = maxY2;
            }
            maxdeflection = Math.Sqrt(maxdeflection);

            EndAnalysis(0);
            return 0;
        }

        /// <summary>
        /// Restores a fresh optimization start: each cube gets the target fraction and is unfixed,
        /// and all loads and supports are removed.
        /// </summary>
        public void ResetDensitiesSupportsAndLoads()
        {
            ResetDensities(OptTargetDensityPercent);
            ClearNodeLoads();
            ClearNodeSupports();
        }
        public void ClearNodeLoads()
        {
            if (Nodes.Count == 0) return;

            foreach (KeyValuePair<int, StatNode3D> nd in Nodes)
            {
                nd.Value.AppliedLoad.Zero();
            }
        }
        public void ClearNodeSupports()
        {
            if (Nodes.Count == 0) return;

            foreach (KeyValuePair<int, StatNode3D> nd in Nodes)
            {
                nd.Value.SupportType = BOUNDARYCONDITIONS.NONE;
            }
        }

        /// <summary>
        /// Rounds the point to the nearest grid index per axis; because the cast truncates toward
        /// zero, any offset above -1.5 elements below the min corner still gives index 0. Points
        /// farther out, beyond the grid, or at deleted nodes give null.
        /// </summary>
        public StatNode3D FindClosestNode(CVector _p)
        {
            int i0 = (int)((_p.x - Point0.x) * elementSizeInverse + 0.5);
            int j0 = (int)((_p.y - Point0.y) * elementSizeInverse + 0.5);
            int k0 = (int)((_p.z - Point0.z) * elementSizeInverse + 0.5);

            return GetNode_ijk(i0, j0, k0);
        }
        /// <summary>
        /// Truncates to the containing cube; a point exactly on the max face gets index Rx and
        /// yields null, while offsets between -1 and 0 elements still truncate to index 0.
        /// </summary>
        public StatCube FindCube(CVector _p)
        {
            int i0 = (int)((_p.x - Point0.x) * elementSizeInverse);
            int j0 = (int)((_p.y - Point0.y) * elementSizeInverse);
            int k0 = (int)((_p.z - Point0.z) * elementSizeInverse);
            return GetCube_ijk(i0, j0, k0);
        }

        // Mesh Interpolation *******************************************************
        public StatCube GetCube_ijk(int _i, int _j, int _k)
        {
            if (_i < 0 || _i >= Rx || _j < 0 || _j >= Ry || _k < 0 || _k >= Rz) return null;
            return GetCubeById(_k * CubesPerXYPlane + _j * Rx + _i);
        }
        private StatCube GetCubeById(int _id)
        {
            StatCube _cb;
            if (Cubes.TryGetValue(_id, out _cb))
                return _cb;
            return null;
        }
        public StatNode3D GetNode_ijk(int _i, int _j, int _k)
        {
            if (_i < 0 || _i >= Rx + 1 || _j < 0 || _j >= Ry + 1 || _k < 0 || _k >= Rz + 1) return null;
            return GetNodeById(_k * NodesPerXYPlane + _j * (Rx + 1) + _i);
        }
        private StatNode3D GetNodeById(int _id)
        {
            StatNode3D _nd;
            if (Nodes.TryGetValue(_id, out _nd))
                return _nd;
            return null;
        }
        /// <summary>
        /// Trilinear interpolation over the corners in SetDimensions order: _p is the local
        /// position in [0,1] per axis and _ip is 1 - _p, so corner 0 has weight ip.x*ip.y*ip.z and
        /// corner 6 has p.x*p.y*p.z. At the centre (0.5,0.5,0.5) every weight is 1/8, giving the
        /// plain average.
        /// </summary>
        private double GetInterpolatedValue(CVector _p, CVector _ip, double _v0, double _v1, double _v2, double _v3, double _v4, double _v5, double _v6, double _v7)
        {
            return ((_v0 * _ip.x + _v1 * _p.x) * _ip.y + (_v3 * _ip.x + _v2 * _p.x) * _p.y) * _ip.z + ((_v4 * _ip.x + _v5 * _p.x) * _ip.y + (_v7 * _ip.x + _v6 * _p.x) * _p.y) * _p.z;
        }
        /// <summary>
        /// Converts the point to local coordinates relative to corner 0 of its cube and
        /// interpolates each of the six tensor components from the averaged node stresses. Returns
        /// the cube, or null when the point is outside the grid or its cube was deleted, leaving _s
        /// unchanged; GetStressLine uses that null to stop tracing.
        /// </summary>
        public StatCube InterpolateStresses(CVector _p, ref TensorSym3D _s)
        {
            if (!HasNodeStresses) RecoverNodeStresses();

            StatCube cb;
            int i0 = (int)((_p.x - Point0.x) * elementSizeInverse);
            int j0 = (int)((_p.y - Point0.y) * elementSizeInverse);
            int k0 = (int)((_p.z - Point0.z) * elementSizeInverse);
            cb = GetCube_ijk(i0, j0, k0);

            if (cb == null) return null;

            CVector rp = _p - cb.Nodes[0].p, _rp = CVector.Origin;
            rp *= elementSizeInverse;

            _rp.Set(1.0 - rp.x, 1.0 - rp.y, 1.0 - rp.z);

            _s.XX = GetInterpolatedValue(rp, _rp, cb.Nodes[0].Stress.XX, cb.Nodes[1].Stress.XX, cb.Nodes[2].Stress.XX, cb.Nodes[3].Stress.XX, cb.Nodes[4].Stress.XX, cb.Nodes[5].Stress.XX, cb.Nodes[6].Stress.XX, cb.Nodes[7].Stress.XX);
            _s.YY = GetInterpolatedValue(rp, _rp, cb.Nodes[0].Stress.YY, cb.Nodes[1].Stress.YY, cb.Nodes[2].Stress.YY, cb.Nodes[3].Stress.YY, cb.Nodes[4].Stress.YY, cb.Nodes[5].Stress.YY, cb.Nodes[6].Stress.YY, cb.Nodes[7].Stress.YY);
            _s.ZZ = GetInterpolatedValue(rp, _rp, cb.Nodes[0].Stress.ZZ, cb.Nodes[1].Stress.ZZ, cb.Nodes[2].Stress.ZZ, cb.Nodes[3].Stress.ZZ, cb.Nodes[4].Stress.ZZ, cb.Nodes[5].Stress.ZZ, cb.Nodes[6].Stress.ZZ, cb.Nodes[7].Stress.ZZ);
            _s.XY = GetInterpolatedValue(rp, _rp, cb.Nodes[0].Stress.XY, cb.Nodes[1].Stress.XY, cb.Nodes[2].Stress.XY, cb.Nodes[3].Stress.XY, cb.Nodes[4].Stress.XY, cb.Nodes[5].Stress.XY, cb.Nodes[6].Stress.XY, cb.Nodes[7].Stress.XY);
            _s.YZ = GetInterpolatedValue(rp, _rp, cb.Nodes[0].Stress.YZ, cb.Nodes[1].Stress.YZ, cb.Nodes[2].Stress.YZ, cb.Nodes[3].Stress.YZ, cb.Nodes[4].Stress.YZ, cb.Nodes[5].Stress.YZ, cb.Nodes[6].Stress.YZ, cb.Nodes[7].Stress.YZ);
            _s.ZX = GetInterpolatedValue(rp, _rp, cb.Nodes[0].Stress.ZX, cb.Nodes[1].Stress.ZX, cb.Nodes[2].Stress.ZX, cb.Nodes[3].Stress.ZX, cb.Nodes[4].Stress.ZX, cb.Nodes[5].Stress.ZX, cb.Nodes[6].Stress.ZX, cb.Nodes[7].Stress.ZX);

            return cb;
        }
        public void SetNodeLoad(CVector _p, CVector _f)
        {
            SetNodeLoad(FindClosestNode(_p), _f);
        }
        /// <summary>
        /// Replaces any earlier applied load instead of adding to it; a null node, such as from a
        /// point outside the grid, is ignored.
        /// </summary>
        public void SetNodeLoad(StatNode3D _nd, CVector _f)
        {
            if (_nd == null) return;
            _nd.AppliedLoad = _f;
        }
        public void FixNode(CVector _p, BOUNDARYCONDITIONS _fixtype)
        {
            FixNode(FindClosestNode(_p), _fixtype);
        }
        /// <summary>
        /// Replaces the node's support flags as a whole, so passing NONE frees it.
        /// </summary>
        public void FixNode(StatNode3D _nd, BOUNDARYCONDITIONS _fixtype)
        {
            if (_nd == null) return;
            _nd.SupportType = _fixtype;
        }

        /// <summary>
        /// Halves the element size and doubles each resolution within the same box; each existing
        /// cube becomes 8 children with its density, so deleted cubes stay absent. All nodes are
        /// rebuilt, so applied loads and supports do not carry over, and IsDensityFixed is not
        /// copied to the children.
        /// </summary>
        public void Subdivide()
        {
            if (Cubes.Count == 0) return;

            // The old cubes are set aside because Clear empties Cubes; Clear leaves Point0
            // untouched, which the new node positions depend on.
            Dictionary<int, StatCube> oldCubes = this.Cubes;
            this.Cubes = new Dictionary<int, StatCube>();

            int i0;
            int oldrx = this.Rx, oldry = this.Ry, oldrz = this.Rz;
            int i, j, k;
            double oldElSize = this.elementSize;

            this.Clear();

            this.Rx = oldrx * 2;
            this.elementSize = oldElSize * 0.5;
            this.elementSizeInverse = 1.0 / this.elementSize;
            this.Ry = oldry * 2;
            this.Rz = oldrz * 2;
            NodesPerXYPlane = (Rx + 1) * (Ry + 1);
            CubesPerXYPlane = Rx * Ry;

            int q;

            StatNode3D[] Nds = new StatNode3D[27];
            StatCube[] Cbs = new StatCube[8];
            int ind, node_index;
            foreach (KeyValuePair<int, StatCube> cbm in oldCubes)
            {
                // Recovers (i,j,k) from key = k*oldrx*oldry + j*oldrx + i. Example: oldrx=oldry=2
                // and key 5 give k=1, remainder 1, i=1, j=0.
                k = cbm.Key / (oldrx * oldry);
                i0 = cbm.Key % (oldrx * oldry);
                i = i0 % oldrx;
                j = i0 / oldrx;

                // build nodes
                for (q = 0; q < 27; q++)
                {
                    // q walks the 3x3x3 fine nodes of this cube: q/9 picks the z layer, and within
                    // a layer ss%3 steps x and ss/3 steps y from fine index (2i,2j,2k).
                    int rr = k * 2 + q / 9, ss = q % 9, pp = i * 2 + ss % 3, qq = j * 2 + ss / 3;

                    ind = rr * NodesPerXYPlane + qq * (Rx + 1)+pp;
                    Nds[q] = GetNodeById(ind);
                    // Nodes on faces shared with an already processed neighbour exist and are
                    // reused, which keeps the fine mesh connected; new nodes get their ids later
                    // from EnumerateNodes.
                    if (Nds[q] == null)
                    {
                        Nds[q] = new StatNode3D();
                        Nds[q].SupportType = BOUNDARYCONDITIONS.NONE;
                        Nds[q].p.Set(Point0.x + pp * elementSize, Point0.y + qq * elementSize, Point0.z + rr * elementSize);
                        this.Nodes[ind] = Nds[q];
                    }
                }
                // build elements
                for (q = 0; q < 8; q++)
                {
                    // Child q sits at offset (q%2, (q%4)/2, q/4) in fine cubes from (2i,2j,2k),
                    // and its corners follow the SetDimensions order.
                    int rr = k * 2 + q / 4, pp = i * 2 + q % 4 % 2, qq = j * 2 + q % 4 / 2;

                    Cbs[q] = new StatCube(this);
                    node_index = rr * NodesPerXYPlane + qq * (Rx + 1) + pp;
                    Cbs[q].Density = cbm.Value.Density;
                    Cbs[q].Nodes[0] = GetNodeById(node_index);
                    Cbs[q].Nodes[1] = GetNodeById(node_index + 1);
                    Cbs[q].Nodes[2] = GetNodeById(node_index + Rx + 2);
                    Cbs[q].Nodes[3] = GetNodeById(node_index + Rx + 1);
                    Cbs[q].Nodes[4] = GetNodeById(node_index + this.NodesPerXYPlane);
                    Cbs[q].Nodes[5] = GetNodeById(node_index + 1 + this.NodesPerXYPlane);
                    Cbs[q].Nodes[6] = GetNodeById(node_index + Rx + 2 + this.NodesPerXYPlane);
                    Cbs[q].Nodes[7] = GetNodeById(node_index + Rx + 1 + this.NodesPerXYPlane);

                    Cbs[q].id = rr * CubesPerXYPlane + qq * Rx + pp;
                    Cubes[Cbs[q].id] = Cbs[q];
                }
            }
            oldCubes.Clear();
        }
        /// <summary>
        /// Ids are collected first because removing from Cubes while enumerating it would throw;
        /// densities equal to the threshold are kept.
        /// </summary>
        public void DeleteElementsBelowThreshold(double threshold)
        {
            if (Cubes.Count == 0) return;

            List<int> toBeDeleted = new List<int>();

            foreach (KeyValuePair<int, StatCube> _cb in Cubes)
            {
                if (_cb.Value.Density < threshold)
                    toBeDeleted.Add(_cb.Key);
            }
            RemoveCubes(toBeDeleted);
        }
        /// <summary>
        /// Unknown ids are ignored by Dictionary.Remove; nodes left without any cube are dropped
        /// afterwards.
        /// </summary>
        public void RemoveCubes(IEnumerable<int> cubeids)
        {
            foreach (int i in cubeids) Cubes.Remove(i);
            RemoveDisconnectedElements();
            DeleteOrphanNodes();
        }
        /// <summary>
        /// Marks every node -1 in Temp, re-marks corners of remaining cubes with 1, then removes
        /// the still-negative ones, collected first so the dictionary isn't changed during
        /// enumeration.
        /// </summary>
        public void DeleteOrphanNodes()
        {
            if (Nodes.Count == 0) return;
            foreach (KeyValuePair<int, StatNode3D> nd in Nodes)
            {
                nd.Value.Temp = -1;
            }

            int j;
            foreach (KeyValuePair<int, StatCube> cb in Cubes)
            {
                for (j = 0; j < 8; j++)
                    cb.Value.Nodes[j].Temp = 1;
            }

            LinkedList<int> toBeDeleted = new LinkedList<int>();
            foreach (KeyValuePair<int, StatNode3D> nd in Nodes)
            {
                if (nd.Value.Temp < 0)
                    toBeDeleted.AddLast(nd.Key);
            }
            foreach (int i in toBeDeleted)
            {
                Nodes.Remove(i);
            }
        }
        public void RemoveDisconnectedElements()
        {

        }

        /// <summary>
        /// Traces a line along principal direction _dir from _p both ways with a fixed step, each
        /// way stopping at the grid edge or after StressLineMaxSteps. Eigenvectors have arbitrary
        /// sign, so when a new one points against the previous one (negative dot product) the step
        /// sign flips to keep moving the same way.
        /// </summary>
        public StressLine3D GetStressLine(CVector _p, int _dir, double StressLineStep, int StressLineMaxSteps)
        {
            RecoverNodeStresses();

            TensorSym3D _sx = new TensorSym3D();
            StressLine3D _line = new StressLine3D();

            _line.Direction = _dir;
            StressLine3DPoint _linept = new StressLine3DPoint();
            int i = 0;
            CVector stdir = CVector.Origin, EigenVec = CVector.Origin;
            double fx = StressLineStep;
            _linept.p = _p;

            // forward towards principal stress
            for (i = 0, fx = StressLineStep; InterpolateStresses(_linept.p, ref _sx) != null && i < StressLineMaxSteps; i++)
            {
                // Each point records the principal value at its position before the step is taken.
                _linept.ps = _sx.EigenVal(_dir);
                EigenVec = _sx.EigenVec(_dir);
                EigenVec.Normalize();
                _line.Points.AddLast(_linept);
                // Skipped on the first step, where stdir holds no previous direction yet.
                if (i != 0 && stdir * EigenVec < 0)
                    fx = -fx;
                _linept.p.Add(EigenVec, fx);

                stdir = EigenVec;
            }
            // backward towards principal stress
            _linept.p = _p;
            // The backward pass restarts at _p with a negative step; its first point is not stored
            // because the forward pass already has _p, and later points are prepended so the list
            // runs from the backward end to the forward end.
            for (i = 0, fx = -StressLineStep; InterpolateStresses(_linept.p, ref _sx) != null && i < StressLineMaxSteps; i++)
            {
                _linept.ps = _sx.EigenVal(_dir);
                EigenVec = _sx.EigenVec(_dir);
                EigenVec.Normalize();
                if (i != 0)
                {
                    _line.Points.AddFirst(_linept);
                    if (stdir * EigenVec < 0)
                        fx = -fx;
                }
                _linept.p.Add(EigenVec, fx);

                stdir = EigenVec;
            }
            return _line;
        }

        public double ElementVolume { get { return elementVolume; } }
        public int ResolutionX { get { return Rx; } }
        public int ResolutionY { get { return Ry; } }
        public int ResolutionZ { get { return Rz; } }
        public double MaxDeflection { get { return maxdeflection; } }
        public CVector Centre { get { return CVector.MidPoint(Point0, Point1); } }
        public CVector BoxDiagonal { get { return Point1 - Point0; } }
        public double BoxDiagonalLength { get { return Point0.DistanceTo(Point1); } }
        public CVector MinPoint { get { return Point0; } }
        public CVector MaxPoint { get { return Point1; } }

        public double ElementSize { get { return elementSize; } }
        /// <summary>
        /// Setting it raises every lower cube density to the new minimum at once; lowering it
        /// changes no density.
        /// </summary>
        public double OptMinimumAllowedDensity
        {
            get { return optMinimumAllowedDensity; }
            set { optMinimumAllowedDensity = value; CapDensitiesToMinimum(); }
        }

        /// <summary>
        /// Each iteration resets Temp2, solves with penalization for the current load case or, with
        /// allLoadCases and more than one case, for each case in turn so sensitivities add up, then
        /// redistributes densities. StartOptimization gets steps times cases plus one, the extra
        /// step being the final unpenalized solve that leaves results matching the final densities.
        /// A failed solve ends the optimization at once with the saved load case restored.
        /// </summary>
        public void Optimization(int _steps, bool allLoadCases)
        {
            if (Cubes.Count == 0) return;

            int savedLoadCase = CurrentLoadCase;

            if (allLoadCases && LoadCases.Count>1 )
                StartOptimization(_steps * LoadCases.Count + 1);
            else
                StartOptimization(_steps + 1);


            int i;

            for (i = 0; i < _steps; i++)
            {
                // After an interrupt the final SolveSystem also returns at once, since it checks
                // the same flag.
                if (Interrupt) break;

                // reset strain energy
                foreach (KeyValuePair<int, StatCube> cb in Cubes)
                    cb.Value.Temp2 = 0;
                if (allLoadCases && LoadCases.Count > 1)
                {
                    for (int j = 0; j < LoadCases.Count; j++)
                    {
                        CurrentLoadCase = j;
                        int res = SolveSystem(OptPenalizationFactor);
                        if (res != 0) { CurrentLoadCase = savedLoadCase; EndOptimization(); return; }	// abort optimization if analysis fails
                        OptimizationPostAnalysisStep();
                    }
                }
                else
                {
                    int res = SolveSystem(OptPenalizationFactor);
                    if (res != 0) { EndOptimization(); return; }	// abort optimization if analysis fails
                    OptimizationPostAnalysisStep();
                    
                }
                OptimizationRedistribution();
            }

            CurrentLoadCase = savedLoadCase;
            SolveSystem(-1.0);
            CalculateDensitiesAtNodes();

            EndOptimization();
        }

        // called after a finalized analysis step to compute strain energy
        private void OptimizationPostAnalysisStep()
        {
            // Computes u_e^T Ke u_e from the current displacements and adds -p*Density^(p-1) times
            // it to Temp2; Temp2 isn't reset here so load cases accumulate. Example: p=3, density
            // 0.5 and u^T K u = 2 subtract 3*0.25*2 = 1.5.
            int counter;
            double[] ss = new double[24];
            double hlp = 0.0;

            foreach (KeyValuePair<int, StatCube> dr in Cubes)
            {
                // Rebuilt per cube because the shared buffer holds whichever cube was merged last.
                dr.Value.BuildStiffnessMatrix(K);
                MultiplyStiffnessMatrixWithDisplacements(K, dr.Value, ss);
                hlp = 0.0;
                for (counter = 0; counter < 8; counter++)
                {
                    hlp += ss[counter * 3] * dr.Value.Nodes[counter].u.x;
                    hlp += ss[counter * 3 + 1] * dr.Value.Nodes[counter].u.y;
                    hlp += ss[counter * 3 + 2] * dr.Value.Nodes[counter].u.z;
                }
                dr.Value.Temp2 -= OptPenalizationFactor * Math.Pow(dr.Value.Density, OptPenalizationFactor - 1) * hlp;
            }
        }
        // density redistribution
        private void OptimizationRedistribution()
        {
            // Bisection on multiplier lmid from 0 to 1e16 until the interval is under 1e-4, about
            // 67 passes. Each free cube's candidate is Density*sqrt(-Temp2/lmid), limited to a
            // change of OptDensityStep, then to at most 1, then to at least
            // OptMinimumAllowedDensity, which wins over the step limit. A larger lmid lowers every
            // candidate, so a sum above target raises low.
            int MeshSize = Rx * Ry * Rz;
            double low = 0.0, high = 10000000000000000.0;
            double lmid, drsum;
            // The target counts the full grid Rx*Ry*Rz rather than Cubes.Count, and fixed cubes
            // add their own density to the sum.
            double desiredDensity = OptTargetDensityPercent * MeshSize;
            double drx;



            while (high - low > 0.0001)
            {
                lmid = 0.5 * (low + high);
                drsum = 0.0;
                foreach (KeyValuePair<int, StatCube> dr in Cubes)
                {
                    if (dr.Value.IsDensityFixed)
                    {
                        dr.Value.Temp = dr.Value.Density;
                    }
                    else
                    {
                        drx = dr.Value.Density;
                        // Example: density 0.3, -Temp2 = 4 and lmid = 1 give 0.3*2 = 0.6, which
                        // the step 0.1 limits to 0.4.
                        dr.Value.Temp = Math.Max(OptMinimumAllowedDensity, Math.Max(drx - OptDensityStep, Math.Min(1.0, Math.Min(drx + OptDensityStep, drx * Math.Sqrt(-dr.Value.Temp2 / lmid)))));
                    }
                    drsum += dr.Value.Temp;
                }
                if ((drsum - desiredDensity) > 0)
                    low = lmid;
                else
                    high = lmid;
            }
            // Densities change only after bisection settles, because every pass must start from
            // the same old Density and Temp2.
            foreach (KeyValuePair<int, StatCube> dr in Cubes)
            {
                if (!dr.Value.IsDensityFixed)
                    dr.Value.Density = dr.Value.Temp;
            }
            for (int i = 0; i < OptDensitySmoothingIterations; i++)
                AverageDensities();
        }
        /// <summary>
        /// Computes _result = Ke * u_e, where u_e lists each corner's x, y, z displacement in the
        /// MergeMatrix local order, column c = 3*corner + axis.
        /// </summary>
        private void MultiplyStiffnessMatrixWithDisplacements(double[,] _Ke, StatCube _b, double[] _result)
        {
            int i, j, c;
            c = 0;
            for (j = 0; j < 24; j++)
            {
                _result[j] = 0.0;
                c = 0;
                for (i = 0; i < 8; i++)
                {
                    _result[j] += _b.Nodes[i].u.x * _Ke[j, c]; c++;
                    _result[j] += _b.Nodes[i].u.y * _Ke[j, c]; c++;
                    _result[j] += _b.Nodes[i].u.z * _Ke[j, c]; c++;
                }
            }
        }

        // Isosurface ********************************************************************
        public void RebuildIsosurfaceBox()
        {
            // Builds a voxel box enlarged by half an element per side and fills (Rx+2)(Ry+2)(Rz+2)
            // vertices in i-fastest order: inner vertex (i,j,k) stores the id of cube
            // (i-1,j-1,k-1) plus 1 so that 0 can mean no cube, and the outer layer stores 0. With
            // Rx+1 intervals per axis, inner vertices fall on cube centres and the zero shell
            // closes the surface at the grid edge.
            int i, j, k;
            CVector errorc = new CVector(1, 1, 1) * elementSize*0.5;

            IsoSurface.Build(Rx+1, Ry+1, Rz+1, Point0-errorc, Point1+ errorc);
            int counter = 0;
            for (k = 0; k < Rz + 2; k++)
                for (j = 0; j < Ry + 2; j++)
                    for (i = 0; i < Rx + 2; i++)
                    {
                        if (k > 0 && j > 0 && i > 0 && k < Rz + 1 && j < Ry + 1 && i < Rx + 1)
                            IsoSurface.Vertices[counter].ExtraData = (k - 1) * Rx * Ry + (j - 1) * Rx + i - 1 + 1;
                        else
                            IsoSurface.Vertices[counter].ExtraData = 0;
                        counter++;
                    }
        }
        /// <summary>
        /// Rebuilds the box if Clear emptied it, as after SetDimensions or Subdivide. Outer
        /// vertices hold 0, so id-1 = -1 finds no cube and they get value 0, as do vertices whose
        /// cube was deleted.
        /// </summary>
        public void UpdateIsoSurface(double isovalue)
        {
            if (Cubes.Count == 0) return;
            if (IsoSurface.IsEmpty) RebuildIsosurfaceBox();

            int i;
            int ats = (Rx + 2) * (Ry + 2) * (Rz + 2);
            for (i = 0; i < ats; i++)
            {
                if (IsoSurface.Vertices[i].ExtraData!= null)
                {
                    StatCube cb = GetCubeById((int)IsoSurface.Vertices[i].ExtraData - 1);
                    if (cb != null) IsoSurface.Vertices[i].Value = cb.Density;
                    else IsoSurface.Vertices[i].Value = 0;
                }
                else
                    IsoSurface.Vertices[i].Value = 0;
            }
            IsoSurface.UpdateMinMax();
            IsoSurface.IsoValue = isovalue;

            IsoSurface.MakeSurface();
        }
 
        // DENSITY *********************************************************
        public void SetDensity(double _fraction)
        {
            // Fixed densities are kept; unlike ResetDensities this leaves the fixed flags alone
            // and doesn't clamp to the minimum.
            if (Cubes.Count == 0) return;

            foreach (KeyValuePair<int, StatCube> _cb in Cubes)
            {
                if (!_cb.Value.IsDensityFixed)
                {
                    _cb.Value.Density = _fraction;
                }
            }
        }
        /// <summary>
        /// Run by the OptMinimumAllowedDensity setter; fixed cubes are raised too.
        /// </summary>
        public void CapDensitiesToMinimum()
        {
            if (Cubes.Count == 0) return;

            foreach (KeyValuePair<int, StatCube> _cb in Cubes)
            {
                if (_cb.Value.Density < OptMinimumAllowedDensity)
                {
                    _cb.Value.Density = OptMinimumAllowedDensity;
                }
            }
        }
        /// <summary>
        /// Node density becomes the mean density of the 1 to 8 cubes touching it, counted in Temp;
        /// nodes with no cube keep 0.
        /// </summary>
        public void CalculateDensitiesAtNodes()
        {
            if (Cubes.Count == 0) return;

            foreach (KeyValuePair<int, StatNode3D> nd in Nodes)
            {
                nd.Value.Density = 0;
                nd.Value.Temp = 0;
            }
            foreach (KeyValuePair<int, StatCube> cb in Cubes)
            {
                for (int i = 0; i < 8; i++)
                {
                    cb.Value.Nodes[i].Density += cb.Value.Density;
                    cb.Value.Nodes[i].Temp++;
                }
            }
            foreach (KeyValuePair<int, StatNode3D> nd in Nodes)
            {
                if (nd.Value.Temp != 0) nd.Value.Density /= nd.Value.Temp;
            }

        }
        /// <summary>
        /// Each free cube's Temp becomes the mean of its own density and its existing face
        /// neighbours', fixed ones included, so border cubes average over fewer. Densities are
        /// blended only after all means exist, so the result doesn't depend on loop order. Example:
        /// density 1 with six neighbours at 0.3 gives (1+1.8)/7 = 0.4, and strength 0.5 yields 0.7.
        /// </summary>
        public void AverageDensities()
        {
            if (Cubes.Count == 0) return;

            int x, y, z;
            StatCube _cb, cb2;
            double ncopy;
            for (z = 0; z < Rz; z++)
                for (y = 0; y < Ry; y++)
                    for (x = 0; x < Rx; x++)
                    {
                        _cb = GetCube_ijk(x, y, z);
                        if (_cb != null && !_cb.IsDensityFixed)
                        {
                            ncopy = 1;
                            _cb.Temp = _cb.Density;
                            if ((cb2 = GetCube_ijk(x - 1, y, z)) != null) { _cb.Temp += cb2.Density; ncopy += 1.0; }
                            if ((cb2 = GetCube_ijk(x + 1, y, z)) != null) { _cb.Temp += cb2.Density; ncopy += 1.0; }

                            if ((cb2 = GetCube_ijk(x, y - 1, z)) != null) { _cb.Temp += cb2.Density; ncopy += 1.0; }
                            if ((cb2 = GetCube_ijk(x, y + 1, z)) != null) { _cb.Temp += cb2.Density; ncopy += 1.0; }

                            if ((cb2 = GetCube_ijk(x, y, z - 1)) != null) { _cb.Temp += cb2.Density; ncopy += 1.0; }
                            if ((cb2 = GetCube_ijk(x, y, z + 1)) != null) { _cb.Temp += cb2.Density; ncopy += 1.0; }

                            _cb.Temp /= ncopy;
                        }
                    }
            foreach (KeyValuePair<int, StatCube> cb in Cubes)
            {
                if (!cb.Value.IsDensityFixed)
                    cb.Value.Density = cb.Value.Density * (1.0 - OptDensitySmoothingStrength) + OptDensitySmoothingStrength * cb.Value.Temp;
            }
        }
        /// <summary>
        /// Unlike SetDensity, this overwrites fixed cubes too and unfixes them.
        /// </summary>
        public void ResetDensities(double _fraction)
        {
            if (Cubes.Count == 0) return;
            foreach (KeyValuePair<int, StatCube> cb in Cubes)
            {
                cb.Value.Density = _fraction;
                cb.Value.IsDensityFixed = false;
            }
        }
        public void UnfixAllDensities()
        {
            if (Cubes.Count == 0) return;
            foreach (KeyValuePair<int, StatCube> cb in Cubes)
            {
               cb.Value.IsDensityFixed = false;
            }
        }
    }

}
