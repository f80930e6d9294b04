/*
 * Models a rectangular plate as a regular grid of equal square elements, solves it for node
 * displacements and runs a density-based layout optimization on it. SetDimensions or Subdivide
 * builds nodes and quads keyed by grid index. SolveSystem numbers the nodes, adds dead load and
 * sums each quad's copy of the one shared element matrix K into the sparse solver. It then applies
 * loads and supports, solves and writes the displacements back to the nodes. Stresses, density
 * contours and stress lines are derived afterwards, with stress recovery cached until the next
 * solve; Optimization repeats penalized solves, turns element strain energy into sensitivities and
 * resizes densities under a total-density target, and the node and quad Temp fields are scratch
 * space shared by several methods, valid only until the next such call.
 */
using System;
using System.Collections.Generic;
using CGeometrica;

namespace SyneRia
{
    /// <summary>
    /// Nodes and quads live in dictionaries keyed by their row-major grid index, so a removed quad
    /// or node leaves a gap that GetQuad and GetNode report as null.
    /// </summary>
    public class StatSystem2D : StatSystemBasis
    {
        public enum MESHCOLORMODE
        {
            STIFFNESS_FACTOR,
            VONMISES_STRESS,
            PRINCIPAL_STRESS,
            DEFLECTION,
            NUM
        }

        /// <summary>
        /// Set once element stresses have been computed and cleared by every SolveSystem call, so
        /// RecoverQuadStresses does its work at most once per solution.
        /// </summary>
        public bool m_hasQuadStresses;                 //internal bool flag
        /// <summary>
        /// Same caching rule for the per-node averages built by RecoverNodeStresses.
        /// </summary>
        public bool m_hasNodeStresses;                 //internal bool flag
        public Dictionary<int, StatNode2D> Nodes;           //nodes
        public Dictionary<int, StatPlate2DSquare> Quads;    //quads

        double maxdeflection;
        /// <summary>
        /// Edge length of every square element; elementSizeInverse caches its reciprocal for
        /// mapping coordinates to grid indices.
        /// </summary>
        double elementSize;
        double elementSizeInverse;

        /// <summary>
        /// When set, EnumerateNodes gives each node on the right edge the id of the left-edge node
        /// in the same row, so both share degrees of freedom; PeriodicY does the same for the top
        /// and bottom edges.
        /// </summary>
        public bool PeriodicX;
        public bool PeriodicY;

        /// <summary>
        /// Element count along x; each node row holds Rx + 1 nodes, which is the stride used in
        /// every node index.
        /// </summary>
        int Rx; //resolution X
        int Ry; //resolution Y

        CVector2 Point0;
        CVector2 Point1; //Point_0 is smallest, point_1 is largest

        Daltevo.SparseSolver Solver;

        int[,] conn = new int[4, 2] { {-1,0},{1,0},{0,-1},{0,1}};

        public LinkedList<ContourSegment> ContourSegments;

        /// <summary>
        /// SetDimensions and Subdivide overwrite both values with 0.3 element lengths and three
        /// times the larger resolution.
        /// </summary>
        public double StressLineStep = 0.2;
        public int StressLineMaxSteps = 30;
        public LinkedList<StressLine2D> StressLines;     //2d stress functions

        /// <summary>
        /// Densities stay within OptMinimumAllowedDensity and 1 and move by at most OptDensityStep
        /// per step, stiffness scales with density to the power OptPenalizationFactor, and
        /// densities are driven to sum to OptTargetDensityPercent times Rx * Ry.
        /// </summary>
        public double OptMinimumAllowedDensity = 0.01;
        public double OptDensityStep = 0.1;
        public double OptPenalizationFactor = 3.0;
        public int OptDensitySmoothingIterations = 1;
        public double OptDensitySmoothingStrength = 0.5;
        public double OptTargetDensityPercent = 0.3;

        /// <summary>
        /// Element stiffness matrix shared by all quads, which works because every element has the
        /// same size, material and thickness; degrees of freedom run x0, y0, x1, y1, ... over the
        /// quad's four corners.
        /// </summary>
        double[,] K = new double[8, 8];
        double thickness = 1.0;
        StatMaterial material; 

        public StatSystem2D()
        {
            Nodes = new Dictionary<int, StatNode2D>();
            Quads = new Dictionary<int, StatPlate2DSquare>();

            ContourSegments = new LinkedList<ContourSegment>();
            StressLines = new LinkedList<StressLine2D>();
            material = new StatMaterial(MATERIALTYPES.STEEL, "steel");

            // K must exist before any solve, so it is filled here from the default steel material
            // and thickness 1.
            ReBuildStiffnessMatrix();
            Solver = new Daltevo.SparseSolver();

            // With a zero factor ApplyDeadLoad still runs but adds no self weight.
            DeadLoadFactor = 0;
        }

        /// <summary>
        /// Called by the Thickness and Material setters so K always matches the current section and
        /// material.
        /// </summary>
        public void ReBuildStiffnessMatrix()
        {
            StatPlate2DSquare.BuildStiffnessMatrix(K, material, Thickness);
        }
    
        /// <summary>
        /// Empties nodes, quads, stress lines, contour and solver state and zeroes the resolution;
        /// Point0 keeps its value, which Subdivide relies on when placing new nodes.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Nodes.Clear();
            Quads.Clear();

            Rx = 0;
            Ry = 0;

            ClearStressLines();
            ClearContour();

            Solver.Clear();
        }

        public void SetDimensions(double x0, double y0, double x1, double y1, int _rx)
        {
            SetDimensions(new CVector2(x0, y0), new CVector2(x1, y1), _rx);
        }

        public void SetDimensions(CVector2 _p0, CVector2 _p1, int _rx)
        {
            // Clearing first means any earlier mesh, loads and supports are discarded.
            Clear();
                        
            Rx = _rx;
            if (Rx < 1) { Rx = 1; }

            Point0 = _p0;            

            // The element size comes from the width alone and Ry is the height rounded to whole
            // elements, so Point1.y may move. For example (0,0) to (10,4.2) with Rx = 5 gives size
            // 2, Ry = (int)(2.1 + 0.5) = 2 and Point1 = (10,4).
            elementSize = (_p1.x - Point0.x) / Rx;
            elementSizeInverse = 1.0 / elementSize;
            Ry = (int)((_p1.y - Point0.y)/elementSize + 0.5);
            if (Ry < 1) { Ry = 1; }
                        
            Point1.Set(Point0.x + Rx * elementSize, Point0.y + Ry * elementSize);

            int i, j;
            int id = 0;
            int nodeid = 0;

            // Nodes are numbered row by row from the bottom-left, id = j * (Rx + 1) + i, and that
            // number is also the dictionary key.
            for (j = 0; j <= Ry; j++)
            {
                for (i = 0; i <= Rx; i++)
                {
                    StatNode2D nd = new StatNode2D(new CVector2(Point0.x + i * elementSize, Point0.y + j * elementSize));
                    nd.id = nodeid;
                    Nodes[nodeid] = nd;
                    nodeid++;
                }
            }

            for (j = 0; j < Ry; j++)
            {
                for (i = 0; i < Rx; i++)
                {
                    int nodenum;
                    StatPlate2DSquare b = new StatPlate2DSquare(this);
                    // Corners go counter-clockwise from the bottom-left node; with Rx = 5 the
                    // first quad uses nodes 0, 1, 7 and 6. The quad id j * Rx + i is what
                    // Subdivide later decodes back into i and j.
                    nodenum = j * (Rx + 1) + i;
                    b.nd[0] = GetNode(nodenum);
                    b.nd[1] = GetNode(nodenum + 1);
                    b.nd[2] = GetNode(nodenum + Rx + 2);
                    b.nd[3] = GetNode(nodenum + Rx + 1);

                    b.id = id;
                    Quads[id] = b;

                    id++;
                }
            }

            StressLineStep = elementSize * 0.3;
            StressLineMaxSteps = 3 * Math.Max(Rx, Ry);
        }

        /// <summary>
        /// Adds one quad's element matrix, scaled linearly by its density, to the solver. Global
        /// index is node id * 2 + component, so EnumerateNodes must have run; only entries with i
        /// &gt;= j are passed, so each symmetric pair is sent once.
        /// </summary>
        private void MergeMatrix(double[,] _Ke, StatPlate2DSquare _b)
        {
            if (_b == null) return;
            int i, j;
            for (j = 0; j < 8; j++)
            {
                int tj1, tj2;
                int thisnd = _b.nd[j / 2].id;
                tj1 = thisnd * 2 + j % 2;

                for (i = j; i < 8; i++)
                {
                    int thatnd = _b.nd[i / 2].id;
                    tj2 = thatnd * 2 + i % 2;

                    Solver.AddValue((uint)tj2, (uint)tj1, _Ke[j, i]*_b.Density);
                }
            }
        }

        /// <summary>
        /// Same assembly but scaled by Density to the power _penal, which weakens intermediate
        /// densities: density 0.5 with penalty 3 keeps 0.125 of the stiffness.
        /// </summary>
        private void MergeMatrixPenalized(double[,] _Ke, StatPlate2DSquare _b, double _penal)
        {
            if (_b == null) return;
            uint i, j;
            uint tj1, tj2;
            double tempd = Math.Pow(_b.Density, _penal); 
            for (j = 0; j < 8; j++)
            {
                uint thisnd = (uint)_b.nd[j / 2].id;
                tj1 = thisnd * 2 + j % 2;

                for (i = j; i < 8; i++)
                {
                    uint thatnd = (uint)_b.nd[i / 2].id;
                    tj2 = thatnd * 2 + i % 2;

                    Solver.AddValue(tj2, tj1, _Ke[j, i] * tempd);
                }
            }
        }

        /// <summary>
        /// Removes every applied load, support and prescribed displacement; ClearNodeLoads plus
        /// ClearNodeSupports do the same in two steps.
        /// </summary>
        public override void ResetLoadsAndSupports()
        {
            foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
            {
                _n.Value.AppliedLoad.Zero();
                _n.Value.SupportType = BOUNDARYCONDITIONS.NONE;
                _n.Value.AppliedDisplacement.Zero();
            }
        }

        /// <summary>
        /// Dense copy of the global matrix with size (2N)^2. N=1000 nodes already needs 4,000,000
        /// doubles. Entries are summed, so a node shared by several quads collects every quad's
        /// contribution.
        /// </summary>
        public double[] GetGlobalStiffnessMatrix()
        {
            // Renumbering first keeps ids dense so every index fits inside width.
            EnumerateNodes();
            int i, j;
            int width = Nodes.Count * 2;
            double[] V = new double[width * width];
            StatPlate2DSquare b;

            foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
            {
                b = _q.Value;
                int tj1, tj2;
                for (j = 0; j < 8; j++)
                {
                    int thatnd = b.nd[j / 2].id;
                    tj2 = thatnd * 2 + j % 2;

                    for (i = j; i < 8; i++)
                    {
                        int thisnd = b.nd[i / 2].id;
                        tj1 = thisnd * 2 + i % 2;

                        // The index is row * width + column; the mirrored entry is written only
                        // off the diagonal so diagonal terms are not counted twice.
                        V[tj1 * width + tj2] += K[j, i] * b.Density;
                        if (i != j) V[tj2 * width + tj1] += K[j, i] * b.Density;
                    }

                }
            }

            return V;
        }

        public void ApplyDeadLoad()
        {
            if (Nodes.Count == 0) return;
            int i;
            // Zeroing first stops repeated solves from stacking dead load.
            foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
                _n.Value.DeadLoad.Zero();

            // Each quad's weight is split evenly over its 4 nodes. For example, a 2x2 element with
            // thickness 1, specific weight 78.5 and factor 1 gives avgload = 4*78.5/4 = 78.5 at
            // each corner.
            double avgload = elementSize * elementSize * thickness * Material.SpecificWeight * DeadLoadFactor / 4.0;
            // Load acts in negative y and is scaled by each quad's density, so a quad at density
            // 0.3 gives 30% of its full weight to each corner.
            foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
                for (i = 0; i < 4; i++)
                    _q.Value.nd[i].DeadLoad.y -= avgload * _q.Value.Density;
        }

        public bool HasQuadStresses { get { return m_hasQuadStresses; } }
        public bool HasNodeStresses { get { return m_hasNodeStresses; } }

        private void RecoverQuadStresses()
        {
            // Runs each quad's UpdateStressTensor once; the flag skips the loop until SolveSystem
            // clears it.
            if (m_hasQuadStresses) return;
            if (Nodes.Count == 0) return;
            foreach(KeyValuePair<int, StatPlate2DSquare> _q in Quads)
                _q.Value.UpdateStressTensor();

            m_hasQuadStresses = true;
        }

        /// <summary>
        /// Node stress is the plain mean of the stresses of the quads touching the node, with Temp
        /// counting them, so a corner node takes one quad's value and an interior node the mean of
        /// four. Nodes with no quad keep zero stress.
        /// </summary>
        public void RecoverNodeStresses()
        {
            if (m_hasNodeStresses) return;
            RecoverQuadStresses();

            int i;
            foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
            {
                _n.Value.Temp = 0.0;
                _n.Value.Stress.Zero();
            }

            foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
            {
                for (i = 0; i < 4; i++)
                {
                    _q.Value.nd[i].Stress.Add(_q.Value.Stress);
                    _q.Value.nd[i].Temp += 1.0;
                }
            }

            foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
            {
                if (_n.Value.Temp != 0.0)
                    _n.Value.Stress.Scale(1.0 / _n.Value.Temp);
            }
                       
            m_hasNodeStresses = true;
        }

        public double MaxDeflection { get { return maxdeflection; } }

        /// <summary>
        /// Solves the current loads for displacements. A positive _Penalization assembles with
        /// density to that power, while the default -1 uses density linearly. Does nothing when
        /// interrupted or when there are no nodes.
        /// </summary>
        public void SolveSystem(bool Compliance, double _Penalization = -1.0)
        {
            if (Interrupt) return;
            if (Nodes.Count == 0) return;
            StartAnalysis();
            maxdeflection = 0.0;

            // New displacements make cached stresses stale.
            m_hasQuadStresses = false;
            m_hasNodeStresses = false;

            double w;

            // Numbering must come before Initialize and assembly because the solver size and every
            // matrix and load index are derived from node ids.
            EnumerateNodes();

            ApplyDeadLoad();

            Solver.Initialize(Nodes.Count * 2);

            if (_Penalization > 0)
            {
                foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
                    MergeMatrixPenalized(K, _q.Value, _Penalization);
            }
            else
            {
                foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
                    MergeMatrix(K, _q.Value);
            }

            foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
            {
                Solver.B[_n.Value.id * 2] += _n.Value.DeadLoad.x + _n.Value.AppliedLoad.x;
                Solver.B[_n.Value.id * 2 + 1] += _n.Value.DeadLoad.y + _n.Value.AppliedLoad.y;

                // In compliance mode each loaded degree of freedom gets an extra 0.1 on its
                // diagonal, a small spring tying it to the ground.
                if (Compliance)
                {
                    if (_n.Value.AppliedLoad.x != 0)
                        Solver.AddValue((uint)(_n.Value.id * 2), (uint)(_n.Value.id * 2), 0.1);
                    if (_n.Value.AppliedLoad.y != 0)
                        Solver.AddValue((uint)(_n.Value.id * 2 + 1), (uint)(_n.Value.id * 2 + 1), 0.1);
                }
            }

            foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
            {
                // SupportType is a bit set: the X and Y bits each lock one component to its
                // prescribed displacement, and the same value is copied into u so the starting
                // vector below agrees with the lock.
                if ((_n.Value.SupportType & BOUNDARYCONDITIONS.X) != 0)
                {
                    Solver.LockVariableValue((uint)(_n.Value.id * 2), _n.Value.AppliedDisplacement.x);
                    _n.Value.u.x = _n.Value.AppliedDisplacement.x; 
                }
                if ((_n.Value.SupportType & BOUNDARYCONDITIONS.Y) != 0)
                {
                    Solver.LockVariableValue((uint)(_n.Value.id * 2 + 1), _n.Value.AppliedDisplacement.y);
                    _n.Value.u.y = _n.Value.AppliedDisplacement.y; 
                }
            }
            
            // The solver starts from each node's current displacement, which is the last solution
            // or the locked value.
            foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
            { 
                Solver.X[_n.Value.id*2] = _n.Value.u.x;
                Solver.X[_n.Value.id * 2+1] = _n.Value.u.y;
            }

            Solver.BuildSparseMatrix();
            Solver.CallPardisoSolver(false);

            // maxdeflection tracks the largest squared length and takes one square root at the
            // end; displacements (3,4) and (1,1) give max(25, 2) = 25 and MaxDeflection 5.
            foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
            {
                _n.Value.u.x = Solver.X[_n.Value.id * 2];
                _n.Value.u.y = Solver.X[_n.Value.id * 2 + 1];
                w = _n.Value.u.LengthSquared;
                if (w > maxdeflection) maxdeflection = w;
            }
            maxdeflection = Math.Sqrt(maxdeflection);
            EndAnalysis(0);
        }

        /// <summary>
        /// Splits every quad into four, doubling both resolutions and halving the element size.
        /// Each child keeps its parent's density; grid cells with no quad stay empty, and loads,
        /// supports and stress results are lost because Clear discards the old nodes.
        /// </summary>
        public void Subdivide()
        {
            if (Quads.Count == 0) return;
            var quadsold = Quads;

            // Quads is replaced before Clear so that Clear empties the new dictionary and the old
            // quads survive for the loop below.
            Quads = new Dictionary<int,StatPlate2DSquare>();

            int origrx = Rx;
            int origry = Ry;
            double origen = elementSize;
           
            Clear();
           
            Rx = origrx * 2;
            elementSize = origen * 0.5;
            elementSizeInverse = 1.0 / elementSize;
            Ry = origry * 2;

            int i, j, k, l, m, n, kloop;
            StatNode2D[] nodearray = new StatNode2D[9];
            StatPlate2DSquare[] quadarray = new StatPlate2DSquare[4];
            int nodenum;

            foreach (KeyValuePair<int, StatPlate2DSquare> _qk in quadsold)
            {
                StatPlate2DSquare q = _qk.Value;
                // The parent's grid position is decoded from its key, which SetDimensions and this
                // method set to j * Rx + i; with origrx = 5, key 7 gives i = 2, j = 1.
                i = _qk.Key % origrx;
                j = _qk.Key / origrx;

                // Walks the 3x3 node block covering the parent in the doubled grid; nodes already
                // made for a neighbouring parent are found through GetNode and reused, so shared
                // edges stay connected. Their id fields are assigned only when EnumerateNodes
                // runs.
                for (kloop = 0; kloop < 9; kloop++)
                {
                    k = i * 2 + kloop % 3;
                    l = j * 2 + kloop / 3;

                    nodenum = l * (Rx + 1) + k;
                    nodearray[kloop] = GetNode(nodenum);
                    if (nodearray[kloop] == null)
                    {
                        nodearray[kloop] = new StatNode2D(new CVector2(Point0.x + k * elementSize, Point0.y + l * elementSize));
                        Nodes[nodenum] = nodearray[kloop];
                    }
                }

                // Child kloop sits at offset (kloop % 2, kloop / 2) in the fine grid and uses the
                // same corner order and id rule as SetDimensions.
                for (kloop = 0; kloop < 4; kloop++)
                {
                    m = i * 2 + kloop % 2;
                    n = j * 2 + kloop / 2;

                    quadarray[kloop] = new StatPlate2DSquare(this);

                    nodenum = n * (Rx + 1) + m;
                    quadarray[kloop].Density = q.Density;

                    quadarray[kloop].nd[0] = GetNode(nodenum);
                    quadarray[kloop].nd[1] = GetNode(nodenum + 1);
                    quadarray[kloop].nd[2] = GetNode(nodenum + Rx + 2);
                    quadarray[kloop].nd[3] = GetNode(nodenum + Rx + 1);

                    quadarray[kloop].id = n * Rx + m;
                    Quads[quadarray[kloop].id] = quadarray[kloop];
                }

                }

            quadsold.Clear();
            
            StressLineStep = elementSize * 0.3;
            StressLineMaxSteps = 3 * Math.Max(Rx, Ry);
        }

        private void DeleteElementPercentage(double _p)
        {
        }

        /// <summary>
        /// Removes quads whose density is below _threshold, then nodes no longer used by any quad.
        /// Keys are collected first because removing entries while enumerating a Dictionary throws.
        /// </summary>
        public void DeleteElementsBelowThreshold(double _threshold)
        {
            if (Quads.Count == 0) return;
            LinkedList<int> quadsToDelete = new LinkedList<int>();

            foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
                if (_q.Value.Density < _threshold)
                    quadsToDelete.AddLast(_q.Key);

            foreach (int _i in quadsToDelete)
                Quads.Remove(_i);

            RemoveDisconnectedElements();
            DeleteOrphanNodes();
        }

        public void DeleteOrphanNodes()
        {
            if (Nodes.Count == 0) return;
            int i;
            LinkedList<int> nodesToDelete = new LinkedList<int>();

            // Temp is -1 for every node, then 1 for each node referenced by a quad; nodes still
            // negative belong to no quad.
            foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
                _n.Value.Temp = -1.0;

            foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
                for (i = 0; i < 4; i++)
                    _q.Value.nd[i].Temp = 1.0;

            foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
                if (_n.Value.Temp < 0) 
                    nodesToDelete.AddLast(_n.Key);

            foreach (int _i in nodesToDelete)
                Nodes.Remove(_i);
        }
    
        private void RemoveDisconnectedElements()
        {
        }

        private int FindDisconnectedElementsPass()
        {
            return 0;
        }

        /// <summary>
        /// Also unfixes every density, because ResetDensities clears IsDensityFixed.
        /// </summary>
        public void ResetDensitiesSupportsAndLoads()
        {
            ResetDensities(OptTargetDensityPercent);
            ClearNodeLoads();
            ClearNodeSupports();
        }

        public void ClearNodeLoads()
        {
            foreach(KeyValuePair<int, StatNode2D> _n in Nodes)
                _n.Value.AppliedLoad.Zero();
        }

        public void ClearNodeSupports()
        {
            foreach(KeyValuePair<int, StatNode2D> _n in Nodes)
            {
                _n.Value.SupportType = BOUNDARYCONDITIONS.NONE;
                _n.Value.AppliedDisplacement.Zero();
            }
        }
                
        /// <summary>
        /// Rounds to the nearest grid node. With Point0 at the origin and element size 2, point
        /// (3.1, 0.9) gives i = (int)(1.55 + 0.5) = 2 and j = (int)(0.95) = 0. Indices outside the
        /// grid, or a deleted node, give null.
        /// </summary>
        public StatNode2D FindClosestNodes(CVector2 _p)
        {
            if(Nodes.Count == 0) return null;

            int i = (int)((_p.x - Point0.x) * elementSizeInverse + 0.5);
            int j = (int)((_p.y - Point0.y) * elementSizeInverse + 0.5);

            return GetNode(i, j);
        }

        public StatPlate2DSquare FindQuad(CVector2 _p)
        {
            if (Quads.Count == 0) return null;
            // The cast below truncates toward zero, so points up to one element left of or below
            // Point0 would otherwise map to index 0; they are rejected here instead. Points past
            // Point1 get an index of Rx or Ry, and GetQuad returns null.
            if (_p.x < Point0.x || _p.y < Point0.y) return null;
            int i = (int)((_p.x - Point0.x) * elementSizeInverse);
            int j = (int)((_p.y - Point0.y) * elementSizeInverse);

            return GetQuad(i, j);
           
        }

        public StatPlate2DSquare GetQuad(int _i, int _j)
        {
            // The range check keeps an out-of-row index from reaching a quad in another row, since
            // the id alone cannot tell i = Rx from the next row's i = 0.
            if (_i < 0 || _i >= Rx || _j < 0 || _j >= Ry)
                return null;
            return GetQuad(_j * Rx + _i);
        }

        private StatPlate2DSquare GetQuad(int _id)
        {
            StatPlate2DSquare tryGetval;
            
            if (Quads.TryGetValue(_id, out tryGetval))
                return tryGetval;
            else
                return null;
            
        }

        public StatNode2D GetNode(int _i, int _j)
        {
            // Same guard for nodes, with Rx + 1 nodes per row and Ry + 1 rows.
            if (_i < 0 || _i >= Rx + 1 || _j < 0 || _j >= Ry + 1) 
                return null;
            return GetNode(_j * (Rx + 1) + _i);
        }

        private StatNode2D GetNode(int _id)
        {
            StatNode2D tryGetval;

            if (Nodes.TryGetValue(_id, out tryGetval))
                return tryGetval;
            else
                return null;
        }
        
        /// <summary>
        /// Gives nodes consecutive ids in dictionary enumeration order, then merges periodic edges
        /// by copying ids, so two nodes with one id share both solver variables. The X pass runs
        /// first, so with both flags the top-right corner copies the bottom-right id, which already
        /// equals the bottom-left one: all four corners end up with one id.
        /// </summary>
        public void EnumerateNodes()
        {
            int i = 0; 
            int j;
            foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
            {
                _n.Value.id = i++;
            }

            StatNode2D nd0, nd1;
            if (PeriodicX)
            {
                for (i = 0; i <= Ry; i++)
                {
                    nd0 = GetNode(0, i);
                    nd1 = GetNode(Rx, i);
                    if (nd0!=null && nd1!=null)
                        nd1.id = nd0.id;
                }
            }

            if (PeriodicY)
            {
                for (j = 0; j <= Rx; j++)
                {
                    nd0 = GetNode(j, 0);
                    nd1 = GetNode(j, Ry);
                    if (nd0!=null && nd1!=null)
                        nd1.id = nd0.id;
                }
            }
        }

        /// <summary>
        /// Places a force at the node nearest _p; a point off the grid is ignored because the
        /// lookup returns null.
        /// </summary>
        private void SetNodeLoad(CVector2 _p, CVector2 _f)
        {
            SetNodeLoad(FindClosestNodes(_p), _f);
        }

        private void SetNodeLoad(StatNode2D _nd, CVector2 _f)
        {           
            if (_nd == null) return;
            _nd.AppliedLoad = _f;
        }

        private void FixNode(CVector2 _p, BOUNDARYCONDITIONS _fixtype)
        {
            FixNode(FindClosestNodes(_p),  _fixtype);
        }

        /// <summary>
        /// Replaces the node's support bits; the prescribed displacement is left unchanged.
        /// </summary>
        private void FixNode(StatNode2D _nd, BOUNDARYCONDITIONS _fixtype)
        {
            if (_nd == null) return;
            _nd.SupportType = _fixtype;
        }
                       
        /// <summary>
        /// Node density is the mean density of the quads touching it, with Temp as the counter;
        /// CalculateContour reads these node values, so this must run first.
        /// </summary>
        public void CalculateDensitiesAtNodes()
        {
            if (Quads.Count == 0) return;

            foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
            {
                _n.Value.Density = 0.0;
                _n.Value.Temp = 0;
            }

            int i;
            foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
            {
                for (i = 0; i < 4; i++)
                {
                    _q.Value.nd[i].Density += _q.Value.Density;
                    _q.Value.nd[i].Temp ++;
                }
            }

            foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
            {
                if (_n.Value.Temp > 0) _n.Value.Density /= _n.Value.Temp;
            }
        }

        /// <summary>
        /// Builds density iso-lines one quad at a time. Each edge whose end densities lie strictly
        /// on opposite sides of _ContourValue yields a crossing at the linearly interpolated
        /// position; a corner exactly on the value gives no crossing.
        /// </summary>
        public void CalculateContour(double _ContourValue)
        {
            ClearContour();

            if (Quads.Count == 0) return;
            int i, j;
            double[] dd = new double[4];
            CVector2[] pp = new CVector2[4];
            int pcnt = 0;
            double tt;
            ContourSegment cs;
            for (i = 0; i < 4; i++)
                dd[i] = 0.0;

            foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
            {
                for (i = 0; i < 4; i++)
                {
                    dd[i] = _q.Value.nd[i].Density - _ContourValue;
                }

                pcnt = 0;
                // j runs one ahead of i and wraps to 0, so the edges visited are 0-1, 1-2, 2-3 and
                // 3-0.
                j = 1;
                for (i = 0; i < 4; i++)
                {
                    if (j == 4) j = 0;
                    if (dd[i] * dd[j] < 0.0)
                    {
                        // tt is the fraction along the edge where the difference crosses zero:
                        // differences 0.2 and -0.6 give tt = 0.2 / 0.8 = 0.25.
                        tt = dd[i] / (dd[i] - dd[j]);
                        pp[pcnt].x = _q.Value.nd[i].p.x + tt * (_q.Value.nd[j].p.x - _q.Value.nd[i].p.x);
                        pp[pcnt].y = _q.Value.nd[i].p.y + tt * (_q.Value.nd[j].p.y - _q.Value.nd[i].p.y);
                        pcnt++;
                    }
                    j++;
                }

                // Consecutive crossings are joined: two crossings give one segment, and a quad
                // with four crossings gives three segments 0-1, 1-2 and 2-3.
                for (i = 1; i < pcnt; i++)
                {
                    cs = new ContourSegment();
                    cs.p0 = pp[i - 1];
                    cs.p1 = pp[i];
                    ContourSegments.AddLast(cs);
                }
            }
        }

        public void ClearContour()
        {
            ContourSegments.Clear();
        }

        public void ClearStressLines()
        {
            StressLines.Clear();
        }

        /// <summary>
        /// Seeds stress lines from a sparse sample of quads, in both principal directions. TempFlag
        /// bit 1 marks a quad crossed by a direction-0 line and bit 2 by a direction-1 line; seeds
        /// in already crossed quads are skipped, which keeps lines apart.
        /// </summary>
        public void RebuildStressLines()
        {
            RecoverNodeStresses();
            ClearStressLines();
            if (Quads.Count == 0) return;

            foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
            {
                _q.Value.TempFlag = 0;
            }

            int xloop=0, yloop=0;
            int samplestep = 0;
            CVector2 d = Point1 - Point0;
            double maxside = Math.Max(d.x, d.y);
            maxside /= 20;
            // The sample step is about one twentieth of the box's longer side, counted in
            // elements: a 100 by 50 box with element size 1 gives (int)(5 + 0.7) = 5.
            samplestep = (int)(maxside / elementSize + 0.7);
            if (samplestep < 1) samplestep = 1;
            
            StatPlate2DSquare q;
            for (yloop = 0; yloop < Ry; yloop += samplestep)
            {
                for (xloop = 0; xloop < Rx; xloop += samplestep)
                {
                    q = GetQuad(xloop, yloop);
                    if (q == null)
                        continue;

                    if ((q.TempFlag & 1) == 0)
                    {
                        AddStressLine(q.Centre, 0);
                    }
                    if ((q.TempFlag & 2) == 0)
                    {
                        AddStressLine(q.Centre, 1);
                    }

                }
            }
        }

        /// <summary>
        /// Bilinear interpolation of node stresses inside the quad holding _p. rx and ry are local
        /// coordinates from the bottom-left corner nd[0], each in [0,1); at 0.5 and 0.5 the result
        /// is the mean of the four corners. Returns null with _s unchanged when _p is outside the
        /// mesh or in a removed quad.
        /// </summary>
        public StatPlate2DSquare InterpolateStresses(CVector2 _p, ref TensorSym _s)
        {
            RecoverNodeStresses();
            StatPlate2DSquare ee = FindQuad(_p);
            if (ee == null) return null;

            double rx = (_p.x - ee.nd[0].p.x) * elementSizeInverse;
            double ry = (_p.y - ee.nd[0].p.y) * elementSizeInverse;

            _s.XX = (ee.nd[0].Stress.XX * (1.0 - rx) + ee.nd[1].Stress.XX * rx) * (1.0 - ry) + ry * (ee.nd[3].Stress.XX * (1.0 - rx) + ee.nd[2].Stress.XX * rx);
            _s.YY = (ee.nd[0].Stress.YY * (1.0 - rx) + ee.nd[1].Stress.YY * rx) * (1.0 - ry) + ry * (ee.nd[3].Stress.YY * (1.0 - rx) + ee.nd[2].Stress.YY * rx);
            _s.XY = (ee.nd[0].Stress.XY * (1.0 - rx) + ee.nd[1].Stress.XY * rx) * (1.0 - ry) + ry * (ee.nd[3].Stress.XY * (1.0 - rx) + ee.nd[2].Stress.XY * rx);

            return ee;
        }

        /// <summary>
        /// Lines with fewer than two points are dropped, though the quads they touched stay
        /// flagged.
        /// </summary>
        public StressLine2D AddStressLine(CVector2 _p, int _dir)
        {
            StressLine2D sf = GetStressLine(_p, _dir);
            if (sf != null && sf.Points.Count > 1)
            {
                StressLines.AddLast(sf);
                return sf;
            }
            return null;
        }

        /// <summary>
        /// Traces a principal stress trajectory through _p, first forward then backward, each pass
        /// stopping when it leaves the mesh or after StressLineMaxSteps points.
        /// </summary>
        public StressLine2D GetStressLine(CVector2 _p, int _dir)
        {
            RecoverNodeStresses();
            
            TensorSym s = new TensorSym();
            StressLine2D sf = new StressLine2D();
            sf.Direction = _dir;

            StatPlate2DSquare q;
            StressLine2DPoint sp;
            sp = new StressLine2DPoint();
            int count = 0;
            CVector2 oldvec = CVector2.Origin;
            CVector2 vec = CVector2.Origin;
            double step = StressLineStep;
            // _dir 0 sets TempFlag bit 1 and _dir 1 sets bit 2, matching the checks in
            // RebuildStressLines.
            byte checkpass = (byte)(_dir + 1);

            sp.p = _p;
            count = 0;
            step = StressLineStep;
            while ((q = InterpolateStresses(sp.p, ref s)) != null && count < StressLineMaxSteps)
            {
                sp.ps = s.EigenVal(_dir);
                vec = s.EigenVec(_dir);
                vec.Normalize();
                sf.Points.AddLast(sp);
                // An eigenvector's sign is arbitrary, so when the new direction points against the
                // previous one (negative product) the step sign is flipped to keep walking the
                // same way.
                if (count != 0 && oldvec * vec < 0.0) step = -step;
                sp.p.Add(vec, step);
                oldvec = vec;
                q.TempFlag |= checkpass;
                count++;
            }

            sp.p = _p;
            count = 0;
            step = -StressLineStep;
            while ((q = InterpolateStresses(sp.p, ref s)) != null && count < StressLineMaxSteps)
            {
                sp.ps = s.EigenVal(_dir);
                vec = s.EigenVec(_dir);
                vec.Normalize();
                // The first point of the backward pass is the seed, already stored by the forward
                // pass, so it is skipped; later points are prepended so the list runs from the
                // backward end to the forward end.
                if (count != 0)
                {
                    sf.Points.AddFirst(sp);
                    if (oldvec * vec < 0.0) step = -step;
                }
                sp.p.Add(vec, step);
                oldvec = vec;
                q.TempFlag |= checkpass;
                count++;
            }
            return sf;
        }
             
        /// <summary>
        /// Runs _steps rounds of solve, sensitivity and density update, then restores the original
        /// load case, solves once with linear density scaling and averages densities to nodes for
        /// contours.
        /// </summary>
        public void Optimization(int _steps, bool allLoadCases, bool Compliance)
        {
            if (Quads.Count == 0) return;
            int origloadcase = CurrentLoadCase;
            if (allLoadCases && LoadCases.Count>1)
                StartOptimization(_steps*LoadCases.Count + 1);
            else
                StartOptimization(_steps+1);
            int k;
            for (k = 0; k < _steps; k++)
            {
                if(Interrupt)break;

                foreach(KeyValuePair<int, StatPlate2DSquare> _q in Quads)
                {
                    // Temp2 holds each quad's sensitivity for this round; it is reset because the
                    // analysis steps below accumulate into it.
                    _q.Value.Temp2 = 0;
                }

                int i;
                double[] tempd;
                double tempint;
                StatPlate2DSquare q;
                int curloop;               

                // With compliance and several load cases, case 1 is solved first and its
                // displacements kept in u2, then case 0; each sensitivity is p * density^(p - 1),
                // p being OptPenalizationFactor, times the product of K u from case 0 with u2,
                // assigned directly rather than summed.
                if (Compliance && LoadCases.Count>1)
                {
                    CurrentLoadCase = 1;
                    SolveSystem(Compliance, OptPenalizationFactor);
                    foreach (KeyValuePair<int, StatNode2D> _n in Nodes)
                    { _n.Value.u2 = _n.Value.u; }

                    CurrentLoadCase = 0;
                    SolveSystem(Compliance, OptPenalizationFactor);

                    tempd = new double[8];

                    foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
                    {
                        q = _q.Value;
                        double tempdensity = Math.Pow(q.Density, OptPenalizationFactor);
                        MultiplyStiffnessMatrixWithDisplacements(K, q, tempd);

                        tempint = 0.0;
                        for (i = 0; i < 4; i++)
                        {
                            tempint += tempd[i * 2] * q.nd[i].u2.x;
                            tempint += tempd[i * 2 + 1] * q.nd[i].u2.y;
                        }
                        q.Temp2 = OptPenalizationFactor * Math.Pow(q.Density, OptPenalizationFactor - 1.0) * tempint;
                    }
                }
                else if (allLoadCases && LoadCases.Count > 1)
                {
                    // Each load case subtracts its own term, so Temp2 ends as the sum over all
                    // cases.
                    for(curloop = 0;curloop<LoadCases.Count; curloop++)
                    {
                        CurrentLoadCase = curloop;
                        SolveSystem(Compliance, OptPenalizationFactor);
                        OptimizationPostAnalysisStep(Compliance);
                    }
                }
                else
                {
                    SolveSystem(Compliance, OptPenalizationFactor);
                    OptimizationPostAnalysisStep(Compliance);
                }

                OptimizationRedistribution(Compliance);
            }

            CurrentLoadCase = origloadcase;
            SolveSystem(Compliance);
            CalculateDensitiesAtNodes();
            EndOptimization();
        }

        /// <summary>
        /// For every quad, Temp2 decreases by p * density^(p - 1) * u^T K u, with u the quad's
        /// eight node displacements and p OptPenalizationFactor.
        /// </summary>
        private void OptimizationPostAnalysisStep(bool Compliance)
        {
            int i;
            double[] tempd = new double[8];
            double tempint = 0.0;
            foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
            {
                StatPlate2DSquare q = _q.Value;
                double tempdensity = Math.Pow(q.Density, OptPenalizationFactor);
                MultiplyStiffnessMatrixWithDisplacements(K, q, tempd);

                tempint = 0.0;
                for (i = 0; i < 4; i++)
                {
                    tempint += tempd[i * 2] * q.nd[i].u.x;
                    tempint += tempd[i * 2 + 1] * q.nd[i].u.y;
                }
                q.Temp2 -= OptPenalizationFactor * Math.Pow(q.Density, OptPenalizationFactor - 1.0) * tempint;
            }
        }

        /// <summary>
        /// Finds the multiplier med by bisection so that the new densities sum to
        /// OptTargetDensityPercent times Rx * Ry, the full grid count: 0.3 on a 20 by 10 grid
        /// targets 60. A total above the target means med is too small, so low moves up.
        /// </summary>
        private void OptimizationRedistribution(bool Compliance)
        {
            int i;
            double low, high, med, temp, tempfrac;
            StatPlate2DSquare q;

            if (Compliance)
            {
                int qnum = Rx * Ry;
                low = 0;
                high = 1e16;
                double targetq = OptTargetDensityPercent * (double)qnum;
                while ((high - low) / (high + low) > 0.0001 && high > 1e-40)
                {
                    med = (low + high) * 0.5;
                    temp = 0.0;

                    foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
                    {
                        q = _q.Value;
                        tempfrac = q.Density;
                        if (q.IsDensityFixed)
                        {
                            q.Temp = q.Density;
                        }
                        else
                        {
                            // In this branch Temp2 may have either sign, so the ratio is floored
                            // at 1e-10 before the 0.3 power; the loop ends on a relative gap of
                            // 1e-4 or when high falls below 1e-40.
                            q.Temp = tempfrac*Math.Pow(Math.Max(1e-10, -q.Temp2 / med), 0.3);

                            if (q.Temp > tempfrac + OptDensityStep) q.Temp = tempfrac + OptDensityStep;

                            if (q.Temp > 1.0) q.Temp = 1.0;
                            if (q.Temp < tempfrac - OptDensityStep) q.Temp = tempfrac - OptDensityStep;
                            if (q.Temp < OptMinimumAllowedDensity) q.Temp = OptMinimumAllowedDensity;
                        }
                        temp += q.Temp;
                    }

                    if (temp - targetq > 0.0) low = med;
                    else high = med;
                }
            }
            else
            {
                int qnum = Rx * Ry;
                low = 0;
                high = 1e16;
                double targetq = OptTargetDensityPercent * (double)qnum;
                while (high - low > 0.0001)
                {
                    med = (low + high) * 0.5;
                    temp = 0.0;

                    foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
                    {
                        q = _q.Value;
                        tempfrac = q.Density;

                        if (q.IsDensityFixed)
                        {
                            q.Temp = q.Density;
                        }
                        else
                        {
                            // Each density is scaled by the square root of -Temp2 / med and then
                            // clamped: density 0.3 with ratio 4 gives 0.6, cut back to 0.4 by a
                            // step of 0.1, and never above 1 or below the minimum.
                            q.Temp = tempfrac * Math.Sqrt(-q.Temp2 / med);

                            if (q.Temp > tempfrac + OptDensityStep) q.Temp = tempfrac + OptDensityStep;
                            if (q.Temp > 1.0) q.Temp = 1.0;
                            if (q.Temp < tempfrac - OptDensityStep) q.Temp = tempfrac - OptDensityStep;
                            if (q.Temp < OptMinimumAllowedDensity) q.Temp = OptMinimumAllowedDensity;
                        }
                        temp += q.Temp;
                    }

                    if (temp - targetq > 0.0) low = med;
                    else high = med;
                }
            }

            // Densities are written only after the bisection settles, since every trial above must
            // start from the old values; fixed quads keep theirs but still count toward the total.
            foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
            {
                q = _q.Value;
                if (!q.IsDensityFixed) q.Density = q.Temp;
            }

            for (i = 0; i < OptDensitySmoothingIterations; i++)
            {
                AverageDensities();
            }
        }

        /// <summary>
        /// Writes _Ke times the quad's displacement vector, ordered x0, y0, x1, y1, ..., into
        /// _result; K is not scaled by density here, so callers add the density factor themselves.
        /// </summary>
        private void MultiplyStiffnessMatrixWithDisplacements(double[,] _Ke, StatPlate2DSquare _b, double[] _result)
        {

            int j;
            int k;
            int cc = 0;

            for (k = 0; k < 8; k++)
            {
                _result[k] = 0.0;
                cc = 0;
                for (j = 0; j < 4; j++)
                {
                    _result[k] += _b.nd[j].u.x * _Ke[k, cc];
                    cc++;
                    _result[k] += _b.nd[j].u.y * _Ke[k, cc];
                    cc++;
                }
            }
        }

        /// <summary>
        /// Sets every quad not marked fixed to _fraction; unlike ResetDensities it leaves fixed
        /// quads and their flags alone.
        /// </summary>
        private void SetDensity(double _fraction)
        {
            foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
            {
                if (!_q.Value.IsDensityFixed)
                {
                    _q.Value.Density = _fraction;
                }
            }
        }

        /// <summary>
        /// One smoothing pass: each free quad's Temp is the mean of its own density and its
        /// existing edge neighbours, fixed ones included. All means are taken before any density
        /// changes, so the walk order does not matter, and the blend then moves density toward the
        /// mean: strength 0.5, density 1 and mean 0.6 give 0.8.
        /// </summary>
        public void AverageDensities()
        {
            if (Quads.Count == 0) return;
            int i, j;
            for (j = 0; j < Ry; j++)
            {
                for (i = 0; i < Rx; i++)
                {
                    double c;
                    StatPlate2DSquare q = GetQuad(i, j), ref_q;
                    if (q != null && !q.IsDensityFixed)
                    {
                        c = 1.0;
                        q.Temp = q.Density;
                        if ((ref_q = GetQuad(i - 1, j)) != null)
                        {
                            q.Temp += ref_q.Density;
                            c += 1.0;
                        }
                        if ((ref_q = GetQuad(i + 1, j)) != null)
                        {
                            q.Temp += ref_q.Density;
                            c += 1.0;
                        }
                        if ((ref_q = GetQuad(i, j - 1)) != null)
                        {
                            q.Temp += ref_q.Density;
                            c += 1.0;
                        }
                        if ((ref_q = GetQuad(i, j + 1)) != null)
                        {
                            q.Temp += ref_q.Density;
                            c += 1.0;
                        }
                        q.Temp /= c;
                    }
                }
            }

            foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
            {
                if (!_q.Value.IsDensityFixed)
                {
                    _q.Value.Density = _q.Value.Density * (1.0 - OptDensitySmoothingStrength) + OptDensitySmoothingStrength * _q.Value.Temp;
                }
            }
        }

        /// <summary>
        /// Sets every quad to _fraction and clears all fixed flags.
        /// </summary>
        public void ResetDensities(double _fraction)
        {
            foreach (KeyValuePair<int, StatPlate2DSquare> _q in Quads)
            {
                _q.Value.Density = _fraction;
                _q.Value.IsDensityFixed = false;
            }
        }

        public double ElementArea { get { return elementSize * elementSize; } }
        public double ElementSize { get { return elementSize; } }

        public double Thickness
        {
            get { return thickness; }
            set 
            { 
                thickness = value;
                ReBuildStiffnessMatrix();
            }
        }

        public StatMaterial Material
        {
            get
            {
                return material;
            }
            set
            {
                material = value;
                ReBuildStiffnessMatrix();
            }

        }

        /// <summary>
        /// Thickness * E / (24 * (1 - Poisson^2)), or 0 without a material: E = 210000, Poisson 0.3
        /// and thickness 1 give 210000 / 21.84, about 9615.4.
        /// </summary>
        private double StiffnessMatrixMultiplier
        { get { if (material == null) return 0.0; return Thickness * material.Em / (24 * (1 - material.Poisson * material.Poisson)); } }

        public int ResolutionX { get { return Rx; } }
        public int ResolutionY { get { return Ry; } }
        public CVector2 Centre { get { return CVector2.MidPoint(Point0, Point1); } }
        public CVector2 BoxDiagonal { get { return Point1 - Point0; } }
        public double BoxDiagonalLength { get { return Point0.DistanceTo(Point1); } }
        public CVector2 MinPoint { get { return Point0; } }
        public CVector2 MaxPoint { get { return Point1; } }
    }
}
