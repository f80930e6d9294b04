/*
 * Builds a triangle mesh with a per-vertex direction field and solves for two periodic phases
 * whose level lines follow that field. It then turns those phases into a net of nodes, segments,
 * loops and strings, or maps a tiled pattern onto the surface. Build sets up the mesh, the corner
 * records, the edge weights and the field. ReconstructField smooths and scales the field and
 * orients it per corner, and Solve builds and solves a sparse system of four unknowns per vertex
 * and converts the result into corner phases t. CreateNet, GenerateLoops, GenerateStrings and
 * RMapSegments read those phases, and data passes between the steps through the elements' D
 * objects and the Solver and Gradient vectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CGeometrica;
using C_Mesh = SyneRia.C_Mesh<SyneRia.RVertex, SyneRia.RFacet, SyneRia.RHalfEdge, SyneRia.REdge, object>;

namespace SyneRia
{
    public class C_reparam : C_Mesh
    {
        #region DataSection

        public double OmegaMultiplier = 1.0;//Якщо = +1 - виходить буке з 2х сімейств ліній. Якщо = -1 - решітка з 4х сімейств ліній.
        public double OmegaBase = 4.0;
        /// <summary>
        /// ω is the phase rate used in BuildLinearSystem and RecoverPhiTheta. With the defaults it
        /// is 4.0, and an OmegaMultiplier of −1 gives −4.0, which flips the sign of every expected
        /// phase step along an edge.
        /// </summary>
        public double ω => OmegaMultiplier * OmegaBase;

        /// <summary>
        /// Factor applied to frame angles in ApplyFieldSmoothing before they become unit vectors,
        /// and divided out afterwards; 1.0 leaves angles unchanged.
        /// </summary>
        public double SmoothingModulo = 1.0;

        /// <summary>
        /// Descent step in RelaxStep: each free unknown moves by this value times its entry of the
        /// solver matrix times the current vector.
        /// </summary>
        public double GradientRelaxationStep = 0.02;

        /// <summary>
        /// Range of the per-corner t values on each axis after RecoverPhiTheta scales them to
        /// turns; both start as the unit square.
        /// </summary>
        public double[] MinCoords = new double[2];
        public double[] MaxCoords = new double[] { 1.0, 1.0 };

        /// <summary>
        /// Outputs of CreateNet, Reloop and GenerateStrings; ClearNets empties all four together
        /// with the node and segment links stored on mesh elements.
        /// </summary>
        public List<RSNode> NetNodes = new List<RSNode>();
        public List<RSegment> NetSegments = new List<RSegment>();
        public List<RSLoop> NetLoops = new List<RSLoop>();
        public List<RSString> NetStrings = new List<RSString>();

        public double NetDensity = 2.0; //2.0 means 2 points per single unit of texture coordinate.

        /// <summary>
        /// Phase system from BuildLinearSystem, with four unknowns per vertex at Id*4 to Id*4+3:
        /// the cos/sin pair of phase 0, then the pair of phase 1.
        /// </summary>
        public Daltevo.SparseSolver Solver;
        /// <summary>
        /// Working vector for RelaxStep in the same 4-per-vertex layout; Solve sizes it before
        /// BuildLinearSystem because LockNodeVariable writes into Gradient.X.
        /// </summary>
        public C_gradient_method Gradient;

        public double AverageEdgeLength;

        /// <summary>
        /// Blend weight for ApplyFieldSmoothing: neighbour terms are scaled by it and data terms by
        /// one minus it. ReconstructField also passes it as sfactor, so a value of 0 or less skips
        /// smoothing there.
        /// </summary>
        public double SmoothingFactor;
        int m_ifieldsmoothing;
        public bool ScaleField;//Якщо true - виконується скейлінг.

        /// <summary>
        /// Four 4×4 blocks for each pair of corner quarter-turn indices, read by BuildLinearSystem
        /// as RMAT[r0, r1, l, i]. An entry n from 1 to 4 picks cos φ0, sin φ0, cos φ1 or sin φ1 to
        /// couple unknown i of one corner with unknown l of the other. A negative entry negates the
        /// picked value, and 0 means no coupling.
        /// </summary>
        public static int[,,,] RMAT = new int[,,,]{
            {//R_0
                {
                    {-1, 2, 0, 0},
                    {-2, -1, 0, 0},
                    {0, 0, -3, 4},
                    {0, 0, -4, -3},
                },
                {
                    {0, 0, 1, 2},
                    {0, 0, 2, -1},
                    {-3, 4, 0, 0},
                    {-4, -3, 0, 0},
                },
                {
                    {1, 2, 0, 0},
                    {2, -1, 0, 0},
                    {0, 0, 3, 4},
                    {0, 0, 4, -3},
                },
                {
                    {0, 0, -1, 2},
                    {0, 0, -2, -1},
                    {3, 4, 0, 0},
                    {4, -3, 0, 0}
                }
            },
            {//R_1
                {
                    {0, 0, -3, 4},
                    {0, 0, -4, -3},
                    {1, -2, 0, 0},
                    {-2, -1, 0, 0},
                },
                {
                    {-3, 4, 0, 0},
                    {-4, -3, 0, 0},
                    {0, 0, -1, -2},
                    {0, 0, 2, -1},
                },
                {
                    {0, 0, 3, 4},
                    {0, 0, 4, -3},
                    {-1, -2, 0, 0},
                    {2, -1, 0, 0},
                },
                {
                    {3, 4, 0, 0},
                    {4, -3, 0, 0},
                    {0, 0, 1, -2},
                    {0, 0, -2, -1},
                }
            },
            {//R_2
                {
                    {1, -2, 0, 0},
                    {-2, -1, 0, 0},
                    {0, 0, 3, -4},
                    {0, 0, -4, -3},
                },
                {
                    {0, 0, -1, -2},
                    {0, 0, 2, -1},
                    {3, -4, 0, 0},
                    {-4, -3, 0, 0},
                },
                {
                    {-1, -2, 0, 0},
                    {2, -1, 0, 0},
                    {0, 0, -3, -4},
                    {0, 0, 4, -3},
                },
                {
                    {0, 0, 1, -2},
                    {0, 0, -2, -1},
                    {-3, -4, 0, 0},
                    {4, -3, 0, 0}
                }
            },
            {//R_3
                {
                    {0, 0, 3, -4},
                    {0, 0, -4, -3},
                    {-1, 2, 0, 0},
                    {-2, -1, 0, 0},
                },
                {
                    {3, -4, 0, 0},
                    {-4, -3, 0, 0},
                    {0, 0, 1, 2},
                    {0, 0, 2, -1},
                },
                {
                    {0, 0, -3, -4},
                    {0, 0, 4, -3},
                    {1, 2, 0, 0},
                    {2, -1, 0, 0},
                },
                {
                    {-3, -4, 0, 0},
                    {4, -3, 0, 0},
                    {0, 0, -1, 2},
                    {0, 0, -2, -1},
                }
            }
        };
        #endregion

        /// <summary>
        /// Creates the solver and the gradient holder used by Solve; the mesh stays empty until
        /// Build.
        /// </summary>
        public C_reparam() :
            base()
        {
            this.Solver = new Daltevo.SparseSolver();
            this.Gradient = new C_gradient_method();
        }

        public override void Clear()
        {
            base.Clear();
            this.ClearNets();
        }

        /// <summary>
        /// Rebuilds everything from _v and _f: the half-edge mesh, one corner record per half-edge,
        /// a weight L per half-edge, and the direction field. _k is used only when it has one
        /// vector per vertex; otherwise the field comes from vertex curvature.
        /// </summary>
        public void Build(List<CVector> _v, List<int> _f, List<CVector> _k, List<CVector> _fk, bool _useLambda)
        {
            this.Clear();

            this.CreateHalfEdgeDS(_v, _f);

            // elmin, the shortest edge length, becomes the unit for the lambda weights below.
            this.AverageEdgeLength = this.GetAverageEdgeLength();
            double elmin = 0.0, elmax = 0.0;
            this.GetMinMaxEdgeLength(ref elmin, ref elmax);

            // Each half-edge gets its own corner record at its start vertex, so a vertex shared by
            // n faces has n records. Later stages store per-face data there: the quarter-turn
            // index r, the oriented field K and the phases t.
            foreach (EdgeClass e in this.Edges)
            {
                e.Halves[0].D.FVertex = new RFacetVertex(e.Halves[0].Vertex0);
                e.Halves[1].D.FVertex = new RFacetVertex(e.Halves[1].Vertex0);
            }

            CVector x_axis, y_axis;
            double A11, A12, A21, A22, A31, A32;
            foreach (FacetClass face in this.Faces)
            {
                x_axis = face.Xaxis;
                y_axis = face.Yaxis;

                if (_useLambda == true)
                {
                    // A rows are the 2D components of each half-edge vector in the face frame,
                    // divided by elmin. This makes the weights unchanged when the whole mesh is
                    // scaled uniformly.
                    A11 = face.HalfEdge(0).DirectionNorm * x_axis * face.HalfEdge(0).Length / elmin;
                    A12 = face.HalfEdge(0).DirectionNorm * y_axis * face.HalfEdge(0).Length / elmin;
                    A21 = face.HalfEdge(1).DirectionNorm * x_axis * face.HalfEdge(1).Length / elmin;
                    A22 = face.HalfEdge(1).DirectionNorm * y_axis * face.HalfEdge(1).Length / elmin;
                    A31 = face.HalfEdge(2).DirectionNorm * x_axis * face.HalfEdge(2).Length / elmin;
                    A32 = face.HalfEdge(2).DirectionNorm * y_axis * face.HalfEdge(2).Length / elmin;

                    // Each half-edge's L is the dot product of the other two edge vectors, divided
                    // by the product of the 2D cross products that pair this edge with each of
                    // them. Collinear edges make a cross product zero, which gives an infinite or
                    // NaN weight.
                    face.HalfEdge(0).D.L = (A21 * A31 + A22 * A32) / ((A12 * A21 - A11 * A22) * (A12 * A31 - A11 * A32));
                    face.HalfEdge(1).D.L = (A11 * A31 + A12 * A32) / ((A12 * A21 - A11 * A22) * (A21 * A32 - A22 * A31));
                    face.HalfEdge(2).D.L = (A11 * A21 + A12 * A22) / ((A12 * A31 - A11 * A32) * (A22 * A31 - A21 * A32));
                }
                else
                {
                    // Without lambda every half-edge weighs 1, so BuildLinearSystem adds exactly 1
                    // per incidence and uses the raw cos/sin entries.
                    face.HalfEdge(0).D.L = 1.0;
                    face.HalfEdge(1).D.L = 1.0;
                    face.HalfEdge(2).D.L = 1.0;
                }
            }

            // A field of the wrong length is not reported; it falls back to the curvature
            // directions.
            if (_k != null && _k.Count == this.Vertices.Count)
                this.Setfield(_k);
            else
                this.SetToCurvatureField();
        }

        /// <summary>
        /// Copies one direction per vertex into K[0] and sets K[1] to K[0] × normal. It does
        /// nothing when the list is null or its count differs from the vertex count. K[0] is
        /// neither normalized nor projected here; ReconstructField does that if it is called.
        /// </summary>
        public void Setfield(List<CVector> _k)
        {
            if (_k == null || _k.Count != this.Vertices.Count)
                return;

            int i;

            for (i = 0; i < this.Vertices.Count; i++)
            {
                this.Vertices[i].D.K[0] = _k[i];

                // K[1] ends up perpendicular to both K[0] and the vertex normal.
                this.Vertices[i].D.K[1].Cross(_k[i], this.Vertices[i].Normal);
            }

        }

        /// <summary>
        /// Same as Setfield, but K[0] comes from each vertex's first curvature direction.
        /// </summary>
        public void SetToCurvatureField()
        {
            for (int i = 0; i < this.Vertices.Count; i++)
            {
                this.Vertices[i].D.K[0] = this.Vertices[i].Curvature.K[0];
                this.Vertices[i].D.K[1].Cross(this.Vertices[i].D.K[0], this.Vertices[i].Normal);
            }
        }

        /// <summary>
        /// Empties the net lists and detaches net nodes from vertices, edges and faces. CreateNet
        /// calls it first, so the per-vertex and per-edge node lookups start empty.
        /// </summary>
        public void ClearNets()
        {
            this.NetLoops.Clear();
            this.NetSegments.Clear();
            this.NetNodes.Clear();

            foreach (EdgeClass ae in Edges)
            {
                ae.D.Rnodes.Clear();
            }

            foreach (FacetClass af in Faces)
            {
                af.D.Segments.Clear();
                af.D.Rnodes.Clear();
            }

            foreach (VertexClass av in Vertices)
            {
                av.D.Rnode = null;
            }

            this.NetStrings.Clear();
        }

        public void RebuildNets()
        {
        }
        /// <summary>
        /// Smallest of three values. With ties it returns one of the equal values; for example,
        /// Min(2, 2, 5) reaches b &lt; c and returns b = 2.
        /// </summary>
        private double Min(double a, double b, double c)
        {
            if (a < b && a < c)
                return a;
            if (b < c)
                return b;
            return c;
        }
        /// <summary>
        /// Largest of three values, with the same tie handling as Min.
        /// </summary>
        private double Max(double a, double b, double c)
        {
            if (a > b && a > c)
                return a;
            if (b > c)
                return b;
            return c;
        }

        /// <summary>
        /// Builds the net of iso-lines of both texture coordinates. For each face and each multiple
        /// of 1/NetDensity inside its t range, it finds where that level crosses the edges, creates
        /// or reuses nodes there and joins them with segments. It then resolves crossings between
        /// segments in each face, adds the mesh boundary as segments, and moves all segments into
        /// NetSegments. It reads the corner t values written by RecoverPhiTheta.
        /// </summary>
        public void CreateNet()
        {
            this.ClearNets();

            // Boundary vertices get nodes first, flagged IsOnBoundary, so level crossings that
            // land on them reuse these nodes.
            foreach (EdgeClass e in Edges)
            {
                if (e.IsOpen())
                {
                    if (e.Vertex0.D.Rnode == null)
                    {
                        e.Vertex0.D.Rnode = new RSNode(e.Vertex0.P, e.Vertex0);
                        e.Vertex0.D.Rnode.IsOnBoundary = true;
                        this.NetNodes.Add(e.Vertex0.D.Rnode);
                    }
                    if (e.Vertex1.D.Rnode == null)
                    {
                        e.Vertex1.D.Rnode = new RSNode(e.Vertex1.P, e.Vertex1);
                        e.Vertex1.D.Rnode.IsOnBoundary = true;
                        this.NetNodes.Add(e.Vertex1.D.Rnode);
                    }
                }
            }

            foreach (FacetClass F in Faces)
            {
                HalfEdgeClass H = F.HalfEdge0;

                List<RSNode> tmp_rn = new List<RSNode>();
                // k selects the coordinate (0 for t.x, 1 for t.y); each level of that coordinate
                // is one iso-line through the face.
                for (int k = 0; k < 2; k++)
                {
                    // Levels are the integers in [min, max] of NetDensity·t. For example,
                    // NetDensity 2 and corner values 0.3, 1.1 and 0.8 give 0.6 to 2.2, rounded
                    // inward to 1 to 2, so the levels 0.5 and 1.0 are traced.
                    double min = this.NetDensity * this.Min(H.D.FVertex.t[k], H.FaceNext.D.FVertex.t[k], H.FaceNext.FaceNext.D.FVertex.t[k]);
                    double max = this.NetDensity * this.Max(H.D.FVertex.t[k], H.FaceNext.D.FVertex.t[k], H.FaceNext.FaceNext.D.FVertex.t[k]);
                    min = System.Math.Ceiling(min);
                    max = System.Math.Floor(max);
                    for (double t = min; t <= max; t += 1.0)
                    {
                        double tvalue = t / this.NetDensity;
                        // tmp_rn collects the distinct nodes found for this one level inside this
                        // face.
                        tmp_rn.Clear();
                        for (int i = 0; i < 3; i++)
                        {
                            EdgeClass E = F.HalfEdge(i).Edge;
                            RFacetVertex T0 = F.HalfEdge(i).D.FVertex;
                            RFacetVertex T1 = F.HalfEdge(i).FaceNext.D.FVertex;
                            // t_ is the fraction along the half-edge where the level is reached,
                            // and values outside [0, 1] mean this edge is missed. For example,
                            // corner values 0.3 and 1.1 with level 0.5 give t_ = 0.25.
                            double t_ = (tvalue - T0.t[k]) / (T1.t[k] - T0.t[k]);
                            if (t_ < 0.0 || t_ > 1.0)
                                continue;
                            CVector P;
                            // When the coordinate barely changes along the edge, the fraction is
                            // unusable, so the start vertex is taken as the crossing point.
                            if (Math.Abs(T1.t[k] - T0.t[k]) < 0.00000000001)
                            {
                                P = T0.Vertex.P;
                            }
                            else
                            {
                                P = T0.Vertex.P + t_ * (T1.Vertex.P - T0.Vertex.P);
                            }

                            RSNode RN = null;

                            // A crossing within squared distance 1e-7 of an end vertex snaps to
                            // that vertex's node. Otherwise the edge's own node list is searched
                            // with the same tolerance, so a crossing already created from the
                            // neighbouring face can be reused.
                            if (T0.Vertex.P.DistanceToSqr(P) < 0.0000001)
                            {
                                if (T0.Vertex.D.Rnode != null)
                                    RN = T0.Vertex.D.Rnode;
                                else
                                {
                                    RN = new RSNode(P, T0.Vertex);
                                    this.NetNodes.Add(RN);
                                }
                            }
                            else if (T1.Vertex.P.DistanceToSqr(P) < 0.0000001)
                            {
                                if (T1.Vertex.D.Rnode != null)
                                    RN = T1.Vertex.D.Rnode;
                                else
                                {
                                    RN = new RSNode(P, T1.Vertex);
                                    this.NetNodes.Add(RN);
                                }
                            }
                            else if ((RN = E.D.FindSegmentNode(P, 0.0000001)) == null)
                            {
                                RN = new RSNode(P, E);
                                this.NetNodes.Add(RN);
                            }

                            // The first node only starts the list. A second node is joined to the
                            // first, and a third to both, with IsConnectedTo keeping a pair from
                            // being joined twice.
                            if (tmp_rn.Contains(RN) == false)
                            {
                                if (tmp_rn.Count == 1)
                                {
                                    if (tmp_rn[0].IsConnectedTo(RN) == false)
                                        new RSegment(tmp_rn[0], RN, F);
                                }
                                else if (tmp_rn.Count == 2)
                                {
                                    if (tmp_rn[1].IsConnectedTo(RN) == false)
                                        new RSegment(tmp_rn[1], RN, F);
                                    if (tmp_rn[0].IsConnectedTo(RN) == false)
                                        new RSegment(RN, tmp_rn[0], F);
                                }
                                tmp_rn.Add(RN);
                            }
                        }
                    }
                }

                //clear the redundant segments
                List<RSegment> tmp_list = new List<RSegment>();
                // Second pass over this face's segments: every pair is tested for intersection,
                // and the node that Intersects reports is added to NetNodes. Segments whose
                // DeadSplit flag is set are destroyed instead of being compared.
                int js = 0;
                while (js < F.D.Segments.Count)
                {
                    // Faces with more than 500 segments skip the rest of this pass.
                    if (F.D.Segments.Count > 500)
                    {
                        break;
                    }
                    RSegment s0 = F.D.Segments[js];
                    // js is left unchanged after Destroy, so this loop advances only if Destroy
                    // takes the segment out of F.D.Segments.
                    if (s0.DeadSplit == true)
                    {
                        s0.Destroy();
                        continue;
                    }
                    int js1 = js + 1;
                    while (js1 < F.D.Segments.Count)
                    {
                        RSegment s1 = F.D.Segments[js1];
                        if (s1.DeadSplit == true)
                        {
                            s1.Destroy();
                            continue;
                        }
                        js1++;

                        RSNode rn = null;
                        // Once s0 is flagged DeadSplit, the inner loop stops comparing it, and it
                        // is destroyed right after the loop.
                        if (s0.Intersects(s1, out rn) == true)
                        {
                            this.NetNodes.Add(rn);
                            if (s1.DeadSplit == true)
                                tmp_list.Add(s1);
                            if (s0.DeadSplit == true)
                            {
                                tmp_list.Add(s0);
                                break;
                            }
                        }

                    }
                    if (s0.DeadSplit == true)
                    {
                        s0.Destroy();
                        continue;
                    }
                    js++;
                }
                // Segments collected during the pass are destroyed once the whole face has been
                // processed.
                tmp_list.ForEach(x => x.Destroy());

            }
            #region GenerateBoundaryNet
            //Boundaries
            List<RSNode> rntlist = new List<RSNode>();
            // Boundary pass: each open edge's two end nodes and the iso-line nodes on it are
            // sorted by squared distance from Vertex0 and joined in that order. For example, nodes
            // at distances 0, 0.3, 0.7 and 1 give the segments 0–0.3, 0.3–0.7 and 0.7–1.
            foreach (EdgeClass e in Edges)
            {
                if (e.IsOpen())
                {
                    if (e.Vertex0.D.Rnode == null)
                    {
                        e.Vertex0.D.Rnode = new RSNode(e.Vertex0.P, e.Vertex0);
                        NetNodes.Add(e.Vertex0.D.Rnode);
                    }
                    if (e.Vertex1.D.Rnode == null)
                    {
                        e.Vertex1.D.Rnode = new RSNode(e.Vertex1.P, e.Vertex1);
                        NetNodes.Add(e.Vertex1.D.Rnode);
                    }
                    rntlist.Clear();
                    rntlist.Add(e.Vertex0.D.Rnode);
                    rntlist.Add(e.Vertex1.D.Rnode);
                    rntlist.AddRange(e.D.Rnodes);
                    // Squared distances keep the same order as distances and avoid square roots.
                    rntlist.Sort(delegate (RSNode x, RSNode y) { return x.P.DistanceToSqr(e.Vertex0.P).CompareTo(y.P.DistanceToSqr(e.Vertex0.P)); });

                    // The segment goes to whichever half of the edge has a face; an edge with no
                    // face on either side gets no boundary segments.
                    FacetClass f = e.Halves[0].Facet;
                    if (f == null)
                        f = e.Halves[1].Facet;
                    if (f != null)
                    {
                        for (int k = 0; k < rntlist.Count - 1; k++)
                        {
                            if (rntlist[k].IsConnectedTo(rntlist[k + 1]) == false)
                                new RSegment(rntlist[k], rntlist[k + 1], f);
                        }
                    }
                }


            }
            #endregion

            //Copy segments to NetSegments
            foreach (FacetClass f in Faces)
            {
                // All face segments move into NetSegments, and the per-face, per-edge and
                // per-vertex links are replaced or reset, so after CreateNet the net lives only in
                // the Net* lists.
                foreach (RSegment s in f.D.Segments)
                {
                    NetSegments.Add(s);
                }
                f.D.Rnodes = new List<RSNode>();
                f.D.Segments = new List<RSegment>();
            }
            // Dead-split segments are dropped from NetSegments here without a call to Destroy.
            NetSegments.RemoveAll(x => x.DeadSplit == true);
            foreach (EdgeClass e in Edges)
            {
                e.D.Rnodes = new List<RSNode>();}

            foreach (VertexClass v in Vertices)
            {
                v.D.Rnode = null;
            }
        }

        /// <summary>
        /// Loops are built by Reloop, and the loop count it returns is discarded.
        /// </summary>
        public void GenerateLoops()
        {
            this.Reloop();
        }

        /// <summary>
        /// Splits the interior segments into strings. Boundary segments are marked as used and the
        /// rest are queued. Each unmarked segment taken from the end starts a new RSString traced
        /// from it. Segments whose Flag is set by the time they reach the end, for example by an
        /// earlier Trace, are popped without starting a string.
        /// </summary>
        public void GenerateStrings()
        {

            LinkedList<RSegment> RS = new LinkedList<RSegment>();
            foreach (RSegment s in this.NetSegments)
            {
                if (s.IsOnBoundary == true)
                {
                    s.Flag = true;
                }
                else
                {
                    s.Flag = false;
                    RS.AddLast(s);
                }
            }

            // Work proceeds from the end of the list, so the last interior segment of NetSegments
            // starts the first string.
            while (RS.Count != 0)
            {
                if (RS.Last.Value.Flag == true)
                {
                    RS.RemoveLast();
                }
                else
                {
                    RSString st = new RSString();
                    st.Trace(RS.Last.Value);
                    this.NetStrings.Add(st);
                    RS.RemoveLast();
                }
                continue;
            }

        }

        /// <summary>
        /// Groups half-segments into loops. From each half-segment without a loop it follows
        /// FindFaceNext until a dead end or a half-segment already in a loop, then closes the loop.
        /// It returns how many loops were created, including those later destroyed for having fewer
        /// than three half-segments. Afterwards it drops dead-split segments and nodes whose Count
        /// is 0.
        /// </summary>
        private int Reloop()
        {
            int i = 0;
            LinkedList<RHalfSegment> ls = new LinkedList<RHalfSegment>();

            // Both halves of every segment are candidates, so a segment can take part in one loop
            // on each side.
            foreach (RSegment s in NetSegments)
            {
                if (s.S0.Loop == null)
                    ls.AddLast(s.S0);

                if (s.S1.Loop == null)
                    ls.AddLast(s.S1);
            }


            while (ls.Count > 0)
            {
                RHalfSegment r = ls.Last.Value;
                // A half-segment that joined a loop while an earlier loop was traced is skipped
                // when it reaches the end of the list.
                if (r.Loop == null)
                {
                    RSLoop l = new RSLoop();
                    this.NetLoops.Add(l);
                    i++;
                    while (r != null)
                    {
                        l.Add(r);
                        r = r.FindFaceNext();
                        // The walk stops at the first half-segment that already has a loop; if Add
                        // assigns the loop, this includes returning to the start.
                        if (r == null || r.Loop != null)
                        {
                            break;
                        }
                    }
                    l.Close();

                }
                ls.RemoveLast();
            }

            // destroy small loops
            int j = 0;
            // j advances only when the loop is kept, because RemoveAt shifts the next loop into
            // index j.
            while (j < this.NetLoops.Count)
            {
                if (this.NetLoops[j].Count < 3)
                {
                    this.NetLoops[j].Destroy();
                    this.NetLoops.RemoveAt(j);
                    continue;
                }
                j++;
            }
            // Dead-split segments are destroyed before they are removed from the list; then nodes
            // with Count 0 are removed from NetNodes.
            NetSegments.ForEach(x => { if (x.DeadSplit == true) x.Destroy(); });
            NetSegments.RemoveAll(x => x.DeadSplit == true);
            NetNodes.RemoveAll(x => x.Count == 0);

            return i;
        }

        /// <summary>
        /// For each loop, gathers the end nodes N1 of its interior half-segments that have Count at
        /// most 1. Each such node is joined to its nearest other such node with a new segment
        /// unless the two are already connected. A loop with more than one such node is destroyed.
        /// Returns the number of loops destroyed.
        /// </summary>
        private int NormalizeLoops()
        {
            NetNodes.RemoveAll(x => x.Count == 0);

            int nl = 0;
            foreach (RSLoop l in this.NetLoops)
            {

                List<RSNode> rn = new List<RSNode>();
                List<CVector> rv = new List<CVector>();
                for (int i = 0; i < l.Count; i++)
                {
                    if (l[i].Segment.IsOnBoundary == true)
                        continue;
                    RHalfSegment rs = l[i];
                    if (rs.N1.Count <= 1)
                    {
                        CVector tmp;

                        rn.Add(rs.N1);
                        tmp = rs.N1.P - rs.N0.P;
                        tmp.Normalize();
                        rv.Add(tmp);
                    }
                }

                for (int i = 0; i < rn.Count; i++)
                {
                    RSNode rmin = null;
                    double dmin = double.MaxValue;
                    for (int j = 0; j < rn.Count; j++)
                    {
                        if (i != j)
                        {
                            CVector d = rn[j].P - rn[i].P;
                            // The value returned by d.Normalize() serves as the distance compared
                            // below.
                            double ds = d.Normalize();
                            if (ds < dmin)
                            {
                                dmin = ds;
                                rmin = rn[j];
                            }
                        }
                    }
                    // The new segment goes into the face of the nearest node's first half-segment.
                    // For example, ends A, B and C with AB 1, AC 3 and BC 2 give A–B; B–A is then
                    // skipped as already connected, and C joins B.
                    if (rmin != null)
                    {
                        if (rn[i].IsConnectedTo(rmin) == false)
                            NetSegments.Add(new RSegment(rn[i], rmin, rmin[0].Segment.Face));
                    }
                }

                if (rn.Count > 1)
                {
                    l.Destroy();
                    nl++;
                }
            }

            return nl;
        }

        /// <summary>
        /// Assembles the phase system with four unknowns per vertex: a (cos, sin) pair for each
        /// field direction, starting at Id*4. For every half-edge from corner j to corner k, it
        /// adds L² to the diagonals of both ends. It also couples k's four unknowns to j's, using
        /// the cos and sin of the expected steps phi0 and phi1, placed and signed by RMAT[r0, r1].
        /// </summary>
        void BuildLinearSystem()
        {
            this.Solver.Initialize(this.Vertices.Count * 4);
            int i, j, k, l;

            RFacetVertex FVT0, FVT1;
            double[] d_1pi_u01 = new double[4];
            double dval;
            double phi0, phi1;
            int r0, r1;
            foreach (FacetClass FC in Faces)
            {
                for (int ie = 0; ie < 3; ie++)
                {
                    HalfEdgeClass HE = FC.HalfEdge(ie);
                    FVT0 = HE.D.FVertex;
                    FVT1 = HE.FaceNext.D.FVertex;
                    r0 = FVT0.r;
                    r1 = FVT1.r;

                    // phi0 is ω times the half-edge length times the dot product of DirectionNorm
                    // with the sum of both corners' K[0], halved. For example, ω = 4, length 0.1
                    // and unit K[0] parallel to a unit DirectionNorm at both corners give
                    // 0.5·4·2·0.1 = 0.4 rad.
                    phi0 = 0.5 * this.ω * ((FVT1.K[0] + FVT0.K[0]) * HE.DirectionNorm) * HE.Length;
                    phi1 = 0.5 * this.ω * ((FVT1.K[1] + FVT0.K[1]) * HE.DirectionNorm) * HE.Length;

                    d_1pi_u01[0] = Math.Cos(phi0);
                    d_1pi_u01[1] = Math.Sin(phi0);
                    d_1pi_u01[2] = Math.Cos(phi1);
                    d_1pi_u01[3] = Math.Sin(phi1);

                    #region Iterate
                    j = FVT0.Vertex.Id;
                    k = FVT1.Vertex.Id;

                    // i indexes corner k's row unknown and l corner j's column unknown; both run
                    // over cos0, sin0, cos1 and sin1.
                    for (i = 0; i < 4; i++)
                    {
                        this.Solver.AddValue((uint)(k * 4 + i), (uint)(k * 4 + i), HE.D.L * HE.D.L);
                        this.Solver.AddValue((uint)(j * 4 + i), (uint)(j * 4 + i), HE.D.L * HE.D.L);
                        for (l = 0; l < 4; l++)
                        {
                            // RMAT entries are signed 1-based indices into d_1pi_u01. For example,
                            // r0 = 0, r1 = 2, l = 1, i = 0 reads 2, so sin(phi0)·L² goes to row
                            // k*4 and column j*4 + 1.
                            int actual = RMAT[r0, r1, l, i];
                            if (actual == 0)
                                continue;
                            if (actual > 0)
                            {
                                dval = d_1pi_u01[actual - 1];//The case when value is taken from "sin" and "cos" table.
                            }
                            else
                            {
                                dval = -d_1pi_u01[(-actual) - 1];//The case when value is taken from "-sin" and "-cos" table.
                            }
                            this.Solver.AddValue((uint)(k * 4 + i), (uint)(j * 4 + l), dval * HE.D.L * HE.D.L);
                        }
                    }
                    #endregion
                }// ie: all edges
            }

        }

        /// <summary>
        /// Pins vertex 0's first phase to angle 0 as a reference, then solves with conjugate
        /// gradients or the direct solver. Every (cos, sin) pair is rescaled to unit length and the
        /// four values are stored in the vertex's u.
        /// </summary>
        void SolveForUV(bool useCG, int CGIterations)
        {
            this.LockNodeVariable(0, 0, 0.0);
            this.LockNodeVariable(0, 1, 0.0);
            // The callback pulls each pair of the solver's X toward unit length whenever the
            // solver invokes it; see S_gradient_iterator.
            this.Solver.GradientCallbackDelegate = this.S_gradient_iterator;
            this.Solver.BuildSparseMatrix();
            if (useCG == true)
            {
                this.Solver.SolveByCG(CGIterations, true);
            }
            else
            {
                this.Solver.CallPardisoSolver();
            }
            #region NormalizeUVs
            // Pairs are divided by their length, so (3, 4) becomes (0.6, 0.8). A pair that comes
            // out exactly zero is left as zero, and Atan22 later returns 0 for it.
            for (int i = 0; i < Enumerable.Count(this.Vertices); i++)
            {
                double D = Math.Sqrt(this.Solver.X[i * 4] * this.Solver.X[i * 4] + this.Solver.X[i * 4 + 1] * this.Solver.X[i * 4 + 1]);
                if (D != 0.0)
                {
                    this.Solver.X[i * 4] = this.Solver.X[i * 4] / D;
                    this.Solver.X[i * 4 + 1] = this.Solver.X[i * 4 + 1] / D;
                }
                D = Math.Sqrt(this.Solver.X[i * 4 + 2] * this.Solver.X[i * 4 + 2] + this.Solver.X[i * 4 + 3] * this.Solver.X[i * 4 + 3]);
                if (D != 0.0)
                {
                    this.Solver.X[i * 4 + 2] = this.Solver.X[i * 4 + 2] / D;
                    this.Solver.X[i * 4 + 3] = this.Solver.X[i * 4 + 3] / D;
                }
                this.Vertices[i].D.u[0, 0] = this.Solver.X[i * 4];
                this.Vertices[i].D.u[0, 1] = this.Solver.X[i * 4 + 1];
                this.Vertices[i].D.u[1, 0] = this.Solver.X[i * 4 + 2];
                this.Vertices[i].D.u[1, 1] = this.Solver.X[i * 4 + 3];
            }
            #endregion
        }

        /// <summary>
        /// Math.Atan2 takes y first, so this returns the angle of the point (y, x). For u = (cos a,
        /// sin a) it gives π/2 − a, wrapped into (−π, π]; for example, u = (1, 0) gives π/2.
        /// </summary>
        double Atan22(double x, double y)
        {
            double angl;

            angl = Math.Atan2(x, y);

            return angl;
        }

        /// <summary>
        /// Rotates a 2D vector by r quarter turns counterclockwise, treating any r other than 0, 1
        /// or 2 as 3. For example, (1, 0) with r = 1 becomes (0, 1).
        /// </summary>
        CVector2 RotateVector(CVector2 k, int r)
        {
            if (r == 0)
                return k;
            if (r == 1)
                return new CVector2(-k.y, k.x);
            if (r == 2)
                return new CVector2(-k.x, -k.y);
            return new CVector2(k.y, -k.x);
        }

        /// <summary>
        /// Turns each vertex's u pairs into per-corner phases t and makes them consistent inside
        /// each face. Walking the three edges, the next corner's t is rotated by its r and shifted
        /// by whole 2π turns to lie nearest to the previous corner's t plus the expected step. A
        /// face whose corner 0 moves by more than 0.01 after the walk is marked singular. Finally t
        /// is scaled to turns, and MinCoords/MaxCoords collect its range.
        /// </summary>
        void RecoverPhiTheta()
        {
            RFacetVertex FVT0, FVT1;
            double dbl, dbl_u01, dbl_u10;
            CVector2 dv_acc;
            dv_acc = new CVector2();

            double div2pi = 0.15915494309189535;

            MinCoords[0] = double.MaxValue;
            MaxCoords[0] = double.MinValue;
            MinCoords[1] = double.MaxValue;
            MaxCoords[1] = double.MinValue;

            foreach (FacetClass FC in this.Faces)
            {
                FC.D.IsSingular = false;

                // Every corner starts from its vertex's phases, so the same vertex gets
                // independent t values in each of its faces.
                for (int i0 = 0; i0 < 3; i0++)
                {
                    FVT0 = FC.HalfEdge(i0).D.FVertex;
                    FVT0.t.x = Atan22(FVT0.Vertex.D.u[0, 0], FVT0.Vertex.D.u[0, 1]);
                    FVT0.t.y = Atan22(FVT0.Vertex.D.u[1, 0], FVT0.Vertex.D.u[1, 1]);

                    // Kb is the scaled field expressed in the face's 2D frame, and it is rotated
                    // together with t below.
                    FVT0.Kb[0].x = FVT0.Vertex.D.KScaled[0] * FC.Xaxis;
                    FVT0.Kb[0].y = FVT0.Vertex.D.KScaled[0] * FC.Yaxis;
                    FVT0.Kb[1].x = FVT0.Vertex.D.KScaled[1] * FC.Xaxis;
                    FVT0.Kb[1].y = FVT0.Vertex.D.KScaled[1] * FC.Yaxis;
                }

                // Corner 0's starting t is saved to detect a mismatch after one walk around the
                // face.
                dv_acc.x = FC.HalfEdge(0).D.FVertex.t.x;
                dv_acc.y = FC.HalfEdge(0).D.FVertex.t.y;

                for (int i0 = 0; i0 < 3; i0++)
                {
                    HalfEdgeClass HE = FC.HalfEdge(i0);

                    FVT0 = HE.D.FVertex;
                    FVT1 = HE.FaceNext.D.FVertex;

                    // The third step (i0 = 2) rotates and shifts corner 0 itself. With r = 0 from
                    // RecomputeSystem the rotation does nothing, so any change comes from the 2π
                    // shift.
                    int r = FVT1.r;
                    FVT1.t = RotateVector(FVT1.t, r);
                    FVT1.Kb[0] = RotateVector(FVT1.Kb[0], r);
                    FVT1.Kb[1] = RotateVector(FVT1.Kb[1], r);

                    dbl_u01 = 0.0;
                    dbl_u10 = 0.0;

                    CVector2 se1 = new CVector2(FC.HalfEdge(i0).DirectionNorm * FC.Xaxis, FC.HalfEdge(i0).DirectionNorm * FC.Yaxis);
                    se1.Normalize();
                    double kappaT = 2.0;

                    // dbl is how far the next phase lies from the previous phase plus the expected
                    // step, and rounding −dbl/(2π) gives the whole turns to add. For example, t0 =
                    // 0.1, t1 = 6.2 and a step of 0.2 give dbl = 5.9 and floor(−0.94 + 0.5) = −1,
                    // so t1 becomes about −0.083.
                    dbl = FVT1.t.x - FVT0.t.x - 0.5 * this.ω * ((FVT0.K[0] + FVT1.K[0]) * HE.DirectionNorm) * HE.Length;
                    dbl_u01 = Math.Floor(-dbl / (kappaT * Math.PI) + 0.5);
                    dbl = FVT1.t.y - FVT0.t.y - 0.5 * this.ω * ((FVT0.K[1] + FVT1.K[1]) * HE.DirectionNorm) * HE.Length;
                    dbl_u10 = Math.Floor(-dbl / (kappaT * Math.PI) + 0.5);

                    FVT1.t.x += kappaT * dbl_u01 * Math.PI;
                    FVT1.t.y += kappaT * dbl_u10 * Math.PI;
                }

                // dv_acc becomes corner 0's original phase minus its value after the walk; a
                // whole-turn difference means the phases wind around inside the face.
                dv_acc.Subtract(FC.HalfEdge0.D.FVertex.t);
                if (Math.Abs(dv_acc.x) > 0.01 || Math.Abs(dv_acc.y) > 0.01)
                {
                    FC.D.IsSingular = true;
                }

                for (int i0 = 0; i0 < 3; i0++)
                {
                    FVT0 = FC.HalfEdge(i0).D.FVertex;

                    // Multiplying by 1/(2π) expresses t in turns, so integer t values mark where
                    // CreateNet and RMapSegments place net lines and pattern tiles.
                    FVT0.t.x = FVT0.t.x * div2pi;
                    FVT0.t.y = FVT0.t.y * div2pi;

                    if (this.MinCoords[0] > FVT0.t.x)
                        this.MinCoords[0] = FVT0.t.x;
                    if (this.MaxCoords[0] < FVT0.t.x)
                        this.MaxCoords[0] = FVT0.t.x;
                    if (this.MinCoords[1] > FVT0.t.y)
                        this.MinCoords[1] = FVT0.t.y;
                    if (this.MaxCoords[1] < FVT0.t.y)
                        this.MaxCoords[1] = FVT0.t.y;
                }
            }

            // Edge singular flags are cleared only for open edges here.
            foreach (EdgeClass E in this.Edges)
            {
                if (E.IsOpen() == true)
                    E.D.IsSingular = false;
            }
        }

        /// <summary>
        /// Seeds the relaxation vector with the unit pairs from SolveForUV, using the solver's
        /// layout of four values per vertex.
        /// </summary>
        void SolveForUVGradient()
        {
            int i;

            for (i = 0; i < this.Vertices.Count; i++)
            {
                this.Gradient.X[i * 4] = this.Vertices[i].D.u[0, 0];
                this.Gradient.X[i * 4 + 1] = this.Vertices[i].D.u[0, 1];
                this.Gradient.X[i * 4 + 2] = this.Vertices[i].D.u[1, 0];
                this.Gradient.X[i * 4 + 3] = this.Vertices[i].D.u[1, 1];
            }

        }

        /// <summary>
        /// Runs the given number of plain descent steps, then one more that copies the result into
        /// u and recomputes t, so a count of 0 still gives one step with recovery.
        /// </summary>
        public void Relaxation(int steps)
        {
            for (int i = 0; i < steps; i++)
            {
                this.RelaxStep(false);
            }

            this.RelaxStep(true);

        }

        /// <summary>
        /// One gradient-descent step on the phase unknowns. Each free (cos, sin) pair moves against
        /// the solver matrix times the current vector by GradientRelaxationStep, then is pulled
        /// slightly toward unit length. Nothing happens when Gradient has not been sized for the
        /// current vertex count.
        /// </summary>
        public void RelaxStep(bool _recover)
        {
            if (this.Gradient.X == null || this.Gradient.NumberOfXs != this.Vertices.Count * 4)
                return;

            // MultiplyVector uses the matrix built in SolveForUV, so that solve must have run
            // before relaxing.
            this.Solver.MultiplyVector(this.Gradient.X, this.Gradient.Gradient);


            int vindex, vertid;
            double rnorm;

            vindex = 0;
            vertid = 0;

            // vindex walks the unknowns two at a time, and vindex / 4 is the owning vertex. For
            // example, vindex 6 is the phase-1 pair of vertex 1.
            for (; vindex < this.Gradient.NumberOfXs; vindex += 2)
            {
                vertid = vindex / 4;

                // Fixed vertices, set by LockNodeVariable, are not stepped; their values are
                // rewritten from the stored u.
                if (this.Vertices[vertid].D.IsFixed == true)
                {
                    int pos = vindex % 2;
                    this.Gradient.X[vindex] = this.Vertices[vertid].D.u[pos, 0];
                    this.Gradient.X[vindex + 1] = this.Vertices[vertid].D.u[pos, 1];
                }
                else
                {
                    // rnorm is the squared length before the step, and the correction x·(rnorm −
                    // 1) shrinks pairs longer than 1 and grows shorter ones. For example, a length
                    // of 1.2 gives rnorm 1.44, so each component drops by 1e-6·x·0.44.
                    rnorm = this.Gradient.X[vindex] * this.Gradient.X[vindex] + this.Gradient.X[vindex + 1] * this.Gradient.X[vindex + 1];
                    this.Gradient.X[vindex] = this.Gradient.X[vindex] - this.GradientRelaxationStep * this.Gradient.Gradient[vindex];
                    this.Gradient.X[vindex + 1] = this.Gradient.X[vindex + 1] - this.GradientRelaxationStep * this.Gradient.Gradient[vindex + 1];
                    this.Gradient.X[vindex] -= this.SmallMultiplierForNonLinearTerm * this.Gradient.X[vindex] * (rnorm - 1.0);
                    this.Gradient.X[vindex + 1] -= this.SmallMultiplierForNonLinearTerm * this.Gradient.X[vindex + 1] * (rnorm - 1.0);
                }
            }


            // The relaxed pairs go into u without renormalizing, which Atan22 ignores since its
            // angle does not depend on the pair's length.
            if (_recover == true)
            {
                vindex = 0;
                for (; vindex < this.Vertices.Count; vindex++)
                {
                    this.Vertices[vindex].D.u[0, 0] = this.Gradient.X[vindex * 4 + 0];
                    this.Vertices[vindex].D.u[0, 1] = this.Gradient.X[vindex * 4 + 1];
                    this.Vertices[vindex].D.u[1, 0] = this.Gradient.X[vindex * 4 + 2];
                    this.Vertices[vindex].D.u[1, 1] = this.Gradient.X[vindex * 4 + 3];
                }

                this.RecoverPhiTheta();
            }
        }

        /// <summary>
        /// Smooths the first field direction by solving a system with one 2D vector per vertex that
        /// encodes K[0]'s angle in the vertex frame, multiplied by SmoothingModulo. Neighbour terms
        /// ask each vector to match its neighbour after the frame change across the edge, and data
        /// terms pull toward the current angle. The weights come from SmoothingFactor; sfactor only
        /// decides whether to run.
        /// </summary>
        public void ApplyFieldSmoothing(double sfactor, bool useCG, int CGIterations)
        {
            if (sfactor <= 0.0)
                return;

            Daltevo.SparseSolver LS = new Daltevo.SparseSolver();
            LS.Initialize(this.Vertices.Count * 2);

            double sim = this.SmoothingFactor;

            for (int i = 0; i < this.Faces.Count; i++)
            {
                for (int k = 0; k < 3; k++)
                {
                    RFacetVertex fv0 = this.Faces[i].HalfEdge(k).D.FVertex;
                    RFacetVertex fv1 = this.Faces[i].HalfEdge(k).FaceNext.D.FVertex;

                    // dx and dy are the cosine part and the normal-projected cross product of the
                    // turn from one vertex's Xaxis to the next.
                    double dx = fv0.Vertex.Xaxis * fv1.Vertex.Xaxis;
                    double dy = CGeometrica.CVector.CrossProduct(fv0.Vertex.Xaxis, fv1.Vertex.Xaxis) * this.Faces[i].Normal;

                    // The signed angle between neighbouring vertex frames, measured about the face
                    // normal, is multiplied by SmoothingModulo. Example: modulo 4 makes a 90° turn
                    // count as 360°. That makes quarter-turn-equivalent directions agree.
                    double ang = Math.Atan2(dy, dx);
                    ang = ang * this.SmoothingModulo;
                    dx = Math.Cos(ang);
                    dy = Math.Sin(ang);
                    // L is cos² + sin², so it equals 1 up to rounding.
                    double L = dx * dx + dy * dy;

                    uint idVx0 = (uint)(fv0.Vertex.Id * 2);
                    uint idVy0 = (uint)(fv0.Vertex.Id * 2 + 1);
                    uint idVx1 = (uint)(fv1.Vertex.Id * 2);
                    uint idVy1 = (uint)(fv1.Vertex.Id * 2 + 1);

                    // Each half-edge adds dv·(z0 − R·z1) to vertex 0's rows, with R = [[dx, dy],
                    // [−dy, dx]] applied to vertex 1's vector, and dv to vertex 1's diagonal. dv
                    // is the half-edge weight L times SmoothingFactor.
                    double dv = this.Faces[i].HalfEdge(k).D.L * sim;

                    LS.AddValue(idVx0, idVx0, dv * L);
                    LS.AddValue(idVy0, idVy0, dv * L);
                    LS.AddValue(idVx1, idVx1, dv);
                    LS.AddValue(idVy1, idVy1, dv);
                    LS.AddValue(idVx0, idVx1, -dv * dx);
                    LS.AddValue(idVy0, idVy1, -dv * dx);
                    LS.AddValue(idVx0, idVy1, -dv * dy);
                    LS.AddValue(idVy0, idVx1, dv * dy);
                }
            }

            int Kindex;
            for (int i = 0; i < this.Vertices.Count; i++)
            {
                Kindex = 0;
                // Each vertex's current K[0] angle, multiplied by the modulo in the same way, is the
                // target that the data term pulls toward.
                double dx = this.Vertices[i].D.K[Kindex] * this.Vertices[i].Xaxis;
                double dy = this.Vertices[i].D.K[Kindex] * this.Vertices[i].Yaxis;

                double ang = Math.Atan2(dy, dx);
                ang = ang * this.SmoothingModulo;
                dx = Math.Cos(ang);
                dy = Math.Sin(ang);
                double L = 1.0;

                // The data weight is 1 minus SmoothingFactor. For example, SmoothingFactor 0.3
                // gives edge weights 0.3·L and a pull of weight 0.7 toward the scaled angle.
                double dv = L * (1.0 - sim);

                int id = this.Vertices[i].Id;

                LS.B[id * 2 + 0] = dv * dx;
                LS.B[id * 2 + 1] = dv * dy;
                LS.AddValue((uint)(id * 2), (uint)(id * 2), dv);
                LS.AddValue((uint)(id * 2 + 1), (uint)(id * 2 + 1), dv);

            }

            // The vertex with Id 0 is pinned to angle 0, so after solving its K[0] lies along its
            // Xaxis.
            LS.LockVariableValue(0, Math.Cos(0.0));
            LS.LockVariableValue(1, Math.Sin(0.0));


            LS.GradientCallbackDelegate = this.S_gradient_iterator;
            LS.BuildSparseMatrix();
            if (useCG == true)
            {
                LS.SolveByCG(CGIterations, true);
            }
            else
            {
                LS.CallPardisoSolver();
            }

            #region NormalizeUVs
            int i0;

            for (i0 = 0; i0 < Enumerable.Count(this.Vertices); i0++)
            {
                // Atan2 returns an angle in (−π, π], so after the division K[0] lies within
                // π/SmoothingModulo of Xaxis. For example, modulo 4 and a solved angle of 120°
                // give 30°.
                double angle = Math.Atan2(LS.X[i0 * 2 + 1], LS.X[i0 * 2]);
                // Dividing by the modulo undoes the multiplication applied when the system was built.
                angle = angle / this.SmoothingModulo;
                // K[0] is rebuilt as a unit vector and K[1] as normal × K[0], so the earlier
                // length of K[0] is lost here; ReconstructField stores it in Scaling first.
                this.Vertices[i0].D.K[0] = Math.Sin(angle) * this.Vertices[i0].Yaxis + Math.Cos(angle) * this.Vertices[i0].Xaxis;
                this.Vertices[i0].D.K[0].Normalize();
                this.Vertices[i0].D.K[1].Cross(this.Vertices[i0].Normal, this.Vertices[i0].D.K[0]);
                this.Vertices[i0].D.K[1].Normalize();
            }
            #endregion
        }

        public void SmoothField()
        { }

        /// <summary>
        /// Computes a positive per-vertex scale DeCurlScaling. Each face adds stiffness entries
        /// from its 2D edge coordinates and a right-hand side from how much K[0]'s angle turns
        /// across it, after matching the three angles up to quarter turns. The solved values are
        /// exponentiated and divided by their mean.
        /// </summary>
        void UpdateFieldScaling(bool useCG, int CGIterations)
        {
            if (this.Vertices.Count == 0)
                return;
            for (int i = 0; i < this.Vertices.Count; i++)
            {
                this.Vertices[i].D.DeCurlScaling = 1.0;
            }
            // With ScaleField false every DeCurlScaling stays 1; an empty mesh returns before even
            // that.
            if (!this.ScaleField)
                return;

            Daltevo.SparseSolver LS = new Daltevo.SparseSolver();
            LS.Initialize(this.Vertices.Count);
            // X starts at 1 as the initial guess for the iterative path.
            for (int i = 0; i < this.Vertices.Count; i++)
            { LS.X[i] = 1.0; }

            double ang0, ang1, ang2;
            double dif0, dif1, dif2;
            double dval;

            CVector xa = new CVector();
            CVector ya = new CVector();
            CVector yac = new CVector();
            CVector e01 = new CVector();
            CVector e02 = new CVector();
            foreach (FacetClass f in this.Faces)
            {
                // The face frame places vertex 0 at the origin, vertex 1 at (E100, 0) on xa and
                // vertex 2 at (E201, E211); e02 holds Point(1) − Point(0) and e01 holds Point(2) −
                // Point(0).
                e02.Difference(f.Point(1), f.Point(0));
                e01.Difference(f.Point(2), f.Point(0));

                xa = e02;
                xa.Normalize();

                yac.Cross(e02, e01);

                ya.Cross(yac, xa);
                ya.Normalize();

                double E100 = e02 * xa;
                double E201 = e01 * xa;
                double E211 = e01 * ya;
                // When f.Area is the triangle's area, E100·E211 equals twice it, so the factor
                // dval·E100·E211 used below is 1/2.
                dval = 1.0 / (4.0 * f.Area);

                int vn0 = f.Vertex(0).Id;
                int vn1 = f.Vertex(1).Id;
                int vn2 = f.Vertex(2).Id;

                // Each vertex pair of the face is added once with the lower corner first. Each
                // diagonal is the squared length of the opposite edge divided by 4·Area; for
                // example, vertex 2's diagonal uses E100².
                LS.AddValue((uint)vn0, (uint)vn0, dval * ((E100 - E201) * (E100 - E201) + E211 * E211));
                LS.AddValue((uint)vn0, (uint)vn1, dval * ((E100 - E201) * E201 - E211 * E211));
                LS.AddValue((uint)vn0, (uint)vn2, dval * ((-E100 + E201) * E100));
                LS.AddValue((uint)vn1, (uint)vn1, dval * (E201 * E201 + E211 * E211));
                LS.AddValue((uint)vn1, (uint)vn2, dval * (-E100 * E201));
                LS.AddValue((uint)vn2, (uint)vn2, dval * (E100 * E100));

                // These are the angles of K[0] in the face frame, mapped to [0, 2π).
                ang0 = Math.Atan2(f.Vertex(0).D.K[0] * ya, f.Vertex(0).D.K[0] * xa);
                ang1 = Math.Atan2(f.Vertex(1).D.K[0] * ya, f.Vertex(1).D.K[0] * xa);
                ang2 = Math.Atan2(f.Vertex(2).D.K[0] * ya, f.Vertex(2).D.K[0] * xa);
                if (ang0 < 0.0)
                    ang0 += 2.0 * Math.PI;
                if (ang1 < 0.0)
                    ang1 += 2.0 * Math.PI;
                if (ang2 < 0.0)
                    ang2 += 2.0 * Math.PI;

                dif0 = ang1;
                dif1 = ang2;
                // ang1 and ang2 are replaced by the shift j·π/2 (j from −4 to 4) that lies closest
                // to ang0. For example, ang0 = 0.1 and ang1 = 4.8 give j = −3 and 4.8 − 4.712 =
                // 0.088.
                for (int j = -4; j <= 4; j++)
                {
                    double difT0 = ang1 + j * Math.PI * 0.5;
                    double difT1 = ang2 + j * Math.PI * 0.5;
                    if (Math.Abs(difT0 - ang0) < Math.Abs(dif0 - ang0))
                        dif0 = difT0;
                    if (Math.Abs(difT1 - ang0) < Math.Abs(dif1 - ang0))
                        dif1 = difT1;
                }

                ang1 = dif0;
                ang2 = dif1;

                // Each vertex receives the angle difference along its opposite edge: vertex 0 gets
                // ang2 − ang1, vertex 1 gets ang0 − ang2 and vertex 2 gets ang1 − ang0.
                dif2 = ang2 - ang1;
                dif1 = ang0 - ang2;
                dif0 = ang1 - ang0;

                LS.B[vn0] += dval * dif2 * E100 * E211;
                LS.B[vn1] += dval * dif1 * E100 * E211;
                LS.B[vn2] += dval * dif0 * E100 * E211;
            }

            // Vertex Id 0's log-scale is pinned to 0, giving it a raw scale of 1 before the mean
            // division.
            LS.LockVariableValue(0, 0.0);
            LS.BuildSparseMatrix();
            if (useCG == true)
            {
                LS.SolveByCG(CGIterations, true);
            }
            else
            {
                LS.CallPardisoSolver(false);
            }

            double maxscale = 0.0;
            double eavgscale = 0.0;
            for (int i = 0; i < this.Vertices.Count; i++)
            {
                // exp keeps every scale positive. For example, raw scales 1, 2 and 3 average 2 and
                // become 0.5, 1 and 1.5.
                this.Vertices[i].D.DeCurlScaling = Math.Exp(LS.X[i]);
                if (this.Vertices[i].D.DeCurlScaling > maxscale)
                    maxscale = this.Vertices[i].D.DeCurlScaling;
                eavgscale += this.Vertices[i].D.DeCurlScaling;
            }
            eavgscale /= this.Vertices.Count;
            // maxscale is reused to hold 1/mean; the guard needs only one positive scale, which
            // exp supplies for any non-empty mesh.
            if (maxscale > 0.0)
            {
                maxscale = 1.0 / eavgscale;
                for (int i = 0; i < this.Vertices.Count; i++)
                {
                    this.Vertices[i].D.DeCurlScaling *= maxscale;
                }
            }
        }

        /// <summary>
        /// KScaled is K times both Scaling and DeCurlScaling. RecoverPhiTheta and RecomputeSystem
        /// read KScaled, and BuildLinearSystem reads the per-corner K that RecomputeSystem copies
        /// from it.
        /// </summary>
        void ApplyFieldScaling()
        {

            for (int i = 0; i < this.Vertices.Count; i++)
            {
                this.Vertices[i].D.KScaled[0] = this.Vertices[i].D.K[0] * (this.Vertices[i].D.DeCurlScaling * this.Vertices[i].D.Scaling);
                this.Vertices[i].D.KScaled[1] = this.Vertices[i].D.K[1] * (this.Vertices[i].D.DeCurlScaling * this.Vertices[i].D.Scaling);
            }
        }

        /// <summary>
        /// Prepares the field for Solve. It records each K[0]'s length, makes K[0] and K[1] an
        /// orthonormal tangent pair, smooths with the direct solver, computes and applies the
        /// scales, and orients the field per corner. Each step reads what the previous one wrote.
        /// </summary>
        public void ReconstructField()
        {
            //Рекостукція поля напрямків
            for (int i = 0; i < this.Vertices.Count; i++)
            {
                // The length of K[0] becomes its magnitude factor; a zero vector is replaced by eX
                // with a scale of 0.001.
                this.Vertices[i].D.Scaling = this.Vertices[i].D.K[0].Length;
                if (this.Vertices[i].D.Scaling == 0.0)
                {
                    this.Vertices[i].D.K[0].eX();
                    this.Vertices[i].D.Scaling = 0.001;
                }
                // K[1] = normal × K[0], then K[0] = K[1] × normal removes any normal part of K[0],
                // leaving a unit tangent pair.
                this.Vertices[i].D.K[1].Cross(this.Vertices[i].Normal, this.Vertices[i].D.K[0]);
                this.Vertices[i].D.K[1].Normalize();
                this.Vertices[i].D.K[0].Cross(this.Vertices[i].D.K[1], this.Vertices[i].Normal);
                this.Vertices[i].D.K[0].Normalize();
            }
            // The direct solver is chosen, so the iteration count of 500 only matters on the CG
            // path, which is not taken here.
            this.ApplyFieldSmoothing(this.SmoothingFactor, false, 500);
            this.UpdateFieldScaling(false, 500);
            this.ApplyFieldScaling();
            this.RecomputeSystem();
        }

        /// <summary>
        /// For each face, chooses for every corner the quarter turn r that best aligns its field
        /// with corner 0's K[0]. The vertex's KScaled pair is stored in the corner's K, reordered
        /// and reversed to match. Corner 0 takes r = 0.
        /// </summary>
        void RecomputeSystem()
        {
            #region RecOrient
            foreach (FacetClass FC in Faces)
            {
                for (int i0 = 0; i0 < 3; i0++)
                {
                    double dp1, dp2;
                    int sim;
                    int sim10;
                    if (i0 != 0)
                    {
                        // The larger of |dp1| and |dp2| and its sign pick r: +dp1 gives 0, −dp1
                        // gives 2, +dp2 gives 3 and −dp2 gives 1. For example, dp1 = 0.1 and dp2 =
                        // −0.9 give r = 1, and K[0] = −KScaled[1] then has dot product +0.9 with
                        // corner 0's K[0].
                        dp1 = FC.Vertex(i0).D.KScaled[0] * FC.Vertex(0).D.KScaled[0];
                        dp2 = FC.Vertex(i0).D.KScaled[1] * FC.Vertex(0).D.KScaled[0];
                        if (Math.Abs(dp1) > Math.Abs(dp2))
                        {
                            if (dp1 > 0.0)
                            {
                                sim10 = 0;
                            }
                            else
                            {
                                sim10 = 2;
                            }
                        }
                        else
                        {
                            if (dp2 > 0.0)
                            {
                                sim10 = 3;
                            }
                            else
                            {
                                sim10 = 1;
                            }
                        }
                        sim = sim10;
                        FC.HalfEdge(i0).D.FVertex.r = sim10;
                    }
                    else
                    {
                        FC.HalfEdge(i0).D.FVertex.r = 0;
                        sim = 0;
                    }

                    // Each case makes the corner's K[0] point the same way as corner 0's; r is
                    // later the RMAT block index and the turn count in RecoverPhiTheta.
                    switch (sim)
                    {
                        case 0:
                            FC.HalfEdge(i0).D.FVertex.K[0] = FC.Vertex(i0).D.KScaled[0];
                            FC.HalfEdge(i0).D.FVertex.K[1] = FC.Vertex(i0).D.KScaled[1];
                            break;
                        case 1:
                            FC.HalfEdge(i0).D.FVertex.K[0] = FC.Vertex(i0).D.KScaled[1];
                            FC.HalfEdge(i0).D.FVertex.K[1] = FC.Vertex(i0).D.KScaled[0];
                            FC.HalfEdge(i0).D.FVertex.K[0].Reverse();
                            break;
                        case 2:
                            FC.HalfEdge(i0).D.FVertex.K[0] = FC.Vertex(i0).D.KScaled[0];
                            FC.HalfEdge(i0).D.FVertex.K[1] = FC.Vertex(i0).D.KScaled[1];
                            FC.HalfEdge(i0).D.FVertex.K[0].Reverse();
                            FC.HalfEdge(i0).D.FVertex.K[1].Reverse();
                            break;
                        case 3:
                            FC.HalfEdge(i0).D.FVertex.K[0] = FC.Vertex(i0).D.KScaled[1];
                            FC.HalfEdge(i0).D.FVertex.K[1] = FC.Vertex(i0).D.KScaled[0];
                            FC.HalfEdge(i0).D.FVertex.K[1].Reverse();
                            break;
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Full phase solve. It sizes Gradient first because LockNodeVariable writes into it, then
        /// builds and solves the system and converts the result to corner phases. When
        /// RelaxationSteps &gt; 0 it refines by descent and recovers the phases again. It reads the
        /// corner r and K from RecomputeSystem, so that data must already be in place.
        /// </summary>
        public void Solve(bool useCG, int CGIterations, int RelaxationSteps)
        {
            this.Gradient.Initialize(this.Vertices.Count * 4);

            //Build
            this.BuildLinearSystem();
            //Solve
            this.SolveForUV(useCG, CGIterations);
            //Recover Phi and Theta
            this.RecoverPhiTheta();

            //Build Gradient
            this.SolveForUVGradient();
            //Relax
            if (RelaxationSteps > 0)
                this.Relaxation(RelaxationSteps);

        }

        /// <summary>
        /// Fixes phase _var (clamped to 0 or 1) of vertex _id to angle ang. It marks the vertex
        /// fixed so RelaxStep skips it, stores (cos, sin) in u, and locks the two solver unknowns.
        /// Ids outside the vertex range are ignored. For example, _id 0, _var 0 and ang 0 lock
        /// unknowns 0 and 1 to 1 and 0.
        /// </summary>
        void LockNodeVariable(int _id, int _var, double ang)
        {
            int varFixed = _var;


            if (varFixed < 0)
                varFixed = 0;
            if (varFixed > 1)
                varFixed = 1;
            if (_id >= this.Vertices.Count || _id < 0)
                return;

            this.Vertices[_id].D.IsFixed = true;
            this.Vertices[_id].D.u[varFixed, 0] = Math.Cos(ang);
            this.Vertices[_id].D.u[varFixed, 1] = Math.Sin(ang);

            this.Solver.LockVariableValue((uint)(_id * 4 + varFixed * 2), Math.Cos(ang));
            this.Solver.LockVariableValue((uint)(_id * 4 + 1 + varFixed * 2), Math.Sin(ang));
            this.SetGradientNodeVariable(_id, _var, ang);

        }

        /// <summary>
        /// Writes the same (cos, sin) into both the Gradient and the Solver vectors at _id·4 +
        /// _var·2, so both must already be sized.
        /// </summary>
        void SetGradientNodeVariable(int _id, int _var, double ang)
        {
            this.Gradient.X[_id * 4 + _var * 2] = Math.Cos(ang);
            this.Gradient.X[_id * 4 + _var * 2 + 1] = Math.Sin(ang);
            this.Solver.X[_id * 4 + _var * 2] = Math.Cos(ang);
            this.Solver.X[_id * 4 + _var * 2 + 1] = Math.Sin(ang);
        }

        /// <summary>
        /// Solver callback that pulls every consecutive pair of X toward unit length by
        /// SmallMultiplierForNonLinearTerm·x·(|pair|² − 1). It serves both the 4-per-vertex phase
        /// system and the 2-per-vertex smoothing system, whose pairs are also (cos, sin). A null X
        /// is skipped.
        /// </summary>
        void S_gradient_iterator(Daltevo.SparseSolver _lsys)
        {
            if (_lsys.X == null)
                return;
            int i;
            double d;

            i = 0;
            for (; i < _lsys.X.Length; i += 2)
            {
                d = _lsys.X[i] * _lsys.X[i] + _lsys.X[i + 1] * _lsys.X[i + 1];
                _lsys.X[i] -= this.SmallMultiplierForNonLinearTerm * _lsys.X[i] * (d - 1.0);
                _lsys.X[i + 1] -= this.SmallMultiplierForNonLinearTerm * _lsys.X[i + 1] * (d - 1.0);
            }
        }

        /// <summary>
        /// Strength of the unit-length pull in RelaxStep and S_gradient_iterator; at 1e-6 it
        /// corrects only a little per step.
        /// </summary>
        double SmallMultiplierForNonLinearTerm = 0.000001;

        /// <summary>
        /// Maps a texture-space pattern onto the surface. Pattern coordinates are tiled by every
        /// integer offset that can reach a face's t range and converted to coordinates (a, b)
        /// relative to the corner phases. They are then placed at Vertex0 + a·x + b·y, offset along
        /// the interpolated normal. Points go to outpt and clipped segments to s, both appended,
        /// and a point on a shared edge passes the test in both faces.
        /// </summary>
        public void RMapSegments(List<PatternSegment> ps, List<PatternSegment> s, List<CVector> inpt, List<CVector> outpt)
        {
            foreach (FacetClass f in Faces)
            {
                CVector2 v0 = f.HalfEdge0.D.FVertex.t;
                CVector2 v1 = f.HalfEdge0.FaceNext.D.FVertex.t;
                CVector2 v2 = f.HalfEdge0.FaceNext.FaceNext.D.FVertex.t;
                CVector2 v10 = v1 - v0;
                CVector2 v20 = v2 - v0;
                // det is the 2D determinant of the two phase edges; a face with collinear phases
                // cannot be inverted and is skipped.
                double det = v10.y * v20.x - v10.x * v20.y;
                if (det == 0.0)
                    continue;
                det = 1.0 / det;

                // x follows half-edge 0 from Vertex0 and y follows half-edge 2 reversed, so both
                // start at Vertex0.
                CVector x, y;
                x = f.HalfEdge0.Direction;
                y = f.HalfEdge2.Direction;
                y.Reverse();

                double minx = Min(v0.x, v1.x, v2.x);
                double miny = Min(v0.y, v1.y, v2.y);
                double maxx = Max(v0.x, v1.x, v2.x);
                double maxy = Max(v0.y, v1.y, v2.y);

                // The tile range is widened by one on each side so shifted pattern coordinates
                // near the face's edges are still reached. For example, t.x from 2.3 to 3.6 gives
                // x0 from 1 to 5.
                int xmin = (int)Math.Floor(minx) - 1;
                int xmax = (int)Math.Ceiling(maxx) + 1;
                int ymin = (int)Math.Floor(miny) - 1;
                int ymax = (int)Math.Ceiling(maxy) + 1;

                CVector p = CVector.Origin;
                CVector q = CVector.Origin;
                for (int i = 0; i < inpt.Count; i++)
                {
                    for (int y0 = ymin; y0 <= ymax; y0++)
                    {
                        for (int x0 = xmin; x0 <= xmax; x0++)
                        {
                            CVector2 v = new CVector2(x0 + inpt[i].x - v0.x, y0 + inpt[i].y - v0.y);
                            // Solves v = a·v10 + b·v20 by Cramer's rule, and the point is inside
                            // when a ≥ 0, b ≥ 0 and a + b ≤ 1. For example, corner phases (0,0),
                            // (1,0) and (0,1) with the point (0.25, 0.5) give a = 0.25 and b =
                            // 0.5.
                            v.Set((v20.x * v.y - v20.y * v.x) * det, (v10.y * v.x - v10.x * v.y) * det);
                            if (v.x < 0.0 || v.y < 0.0 || (v.x + v.y) > 1.0)
                                continue;
                            // Vertex normals are blended with the weights (1 − a − b, a, b) and
                            // normalized, and the pattern's z is the distance moved along that
                            // normal.
                            CVector n = f.Vertex0.Normal * (1.0 - v.x - v.y) + f.Vertex1.Normal * v.x + f.Vertex2.Normal * v.y;
                            n.Normalize();
                            p = f.Vertex0.P + x * v.x + y * v.y + n * inpt[i].z;
                            outpt.Add(p);
                        }
                    }
                }

                CVector ip = CVector.Origin;
                CVector iq = CVector.Origin;
                foreach (PatternSegment s1 in ps)
                {
                    for (int y0 = ymin; y0 <= ymax; y0++)
                    {
                        for (int x0 = xmin; x0 <= xmax; x0++)
                        {
                            // Both segment ends are shifted by the tile offset and converted like
                            // the points, with z carried through unchanged.
                            CVector tp0 = new CVector(x0 + s1.p0.x - v0.x, y0 + s1.p0.y - v0.y, s1.p0.z);
                            CVector tp1 = new CVector(x0 + s1.p1.x - v0.x, y0 + s1.p1.y - v0.y, s1.p1.z);
                            tp0.Set((v20.x * tp0.y - v20.y * tp0.x) * det, (v10.y * tp0.x - v10.x * tp0.y) * det, tp0.z);
                            tp1.Set((v20.x * tp1.y - v20.y * tp1.x) * det, (v10.y * tp1.x - v10.x * tp1.y) * det, tp1.z);
                            CVector d = tp1 - tp0;

                            // In the start-inside branch the whole segment is kept when the end is
                            // inside too; otherwise it is clipped. Clipping tries the edge b = 0,
                            // then a = 0, then a + b = 1, and takes the first crossing that lies
                            // on its edge.
                            if (tp0.x >= 0.0 && tp0.y >= 0.0 && (tp0.x + tp0.y) <= 1.0)
                            {
                                ip = f.Vertex0.Normal * (1.0 - tp0.x - tp0.y) + f.Vertex1.Normal * tp0.x + f.Vertex2.Normal * tp0.y;
                                ip.Normalize(tp0.z);
                                p = f.Vertex0.P + x * tp0.x + y * tp0.y + ip;
                                if (tp1.x >= 0.0 && tp1.y >= 0.0 && (tp1.x + tp1.y) <= 1.0)
                                {
                                    iq = f.Vertex0.Normal * (1.0 - tp1.x - tp1.y) + f.Vertex1.Normal * tp1.x + f.Vertex2.Normal * tp1.y;
                                    iq.Normalize(tp1.z);
                                    q = f.Vertex0.P + x * tp1.x + y * tp1.y + iq;
                                    PatternSegment segment = new PatternSegment(p, q);
                                    s.Add(segment);
                                }
                                else
                                {
                                    // For a segment leaving the face, only crossings ahead of the
                                    // start (t_ ≥ 0) count, and the cut point's z is interpolated
                                    // with the same t_.
                                    double t0 = 0.0;
                                    double t1 = 0.0;
                                    double t_ = 0.0;
                                    if (d.y != 0.0)
                                    {
                                        if ((t_ = -tp0.y / d.y) >= 0.0)
                                        {
                                            t0 = tp0.x + d.x * t_;
                                            if (t0 >= 0.0 && t0 <= 1.0)
                                            {
                                                iq = f.Vertex0.Normal * (1.0 - t0) + f.Vertex1.Normal * t0;
                                                iq.Normalize(tp0.z + d.z * t_);
                                                q = f.Vertex0.P + x * t0 + iq;
                                                PatternSegment segment = new PatternSegment(p, q);
                                                s.Add(segment);
                                                continue;
                                            }
                                        }
                                    }
                                    if (d.x != 0.0)
                                    {
                                        if ((t_ = -tp0.x / d.x) >= 0.0)
                                        {
                                            t1 = tp0.y + d.y * t_;
                                            if (t1 >= 0.0 && t1 <= 1.0)
                                            {
                                                iq = f.Vertex0.Normal * (1.0 - t1) + f.Vertex2.Normal * t1;
                                                iq.Normalize(tp0.z + d.z * t_);
                                                q = f.Vertex0.P + y * t1 + iq;
                                                PatternSegment segment = new PatternSegment(p, q);
                                                s.Add(segment);
                                                continue;
                                            }
                                        }
                                    }

                                    // The edge a + b = 1 is used without a range check when
                                    // neither other edge gave a crossing.
                                    t_ = (1.0 - tp0.x - tp0.y) / (d.x + d.y);
                                    t0 = tp0.x + d.x * t_;
                                    t1 = tp0.y + d.y * t_;
                                    iq = f.Vertex0.Normal * (1.0 - t0 - t1) + f.Vertex1.Normal * t0 + f.Vertex2.Normal * t1;
                                    iq.Normalize(tp0.z + d.z * t_);
                                    q = f.Vertex0.P + x * t0 + y * t1 + iq;
                                    PatternSegment segment1 = new PatternSegment(p, q);
                                    s.Add(segment1);
                                }
                            }
                            else if (tp1.x >= 0.0 && tp1.y >= 0.0 && (tp1.x + tp1.y) <= 1.0)
                            {
                                iq = f.Vertex0.Normal * (1.0 - tp1.x - tp1.y) + f.Vertex1.Normal * tp1.x + f.Vertex2.Normal * tp1.y;
                                iq.Normalize(tp1.z);
                                q = f.Vertex0.P + x * tp1.x + y * tp1.y + iq;
                                double t0 = 0.0;
                                double t1 = 0.0;
                                double t_ = 0.0;
                                if (d.y != 0.0)
                                {
                                    // For a segment entering the face, only crossings before the
                                    // end (t_ ≤ 1) count.
                                    if ((t_ = -tp0.y / d.y) <= 1.0)
                                    {
                                        t0 = tp0.x + d.x * t_;
                                        if (t0 >= 0.0 && t0 <= 1.0)
                                        {
                                            ip = f.Vertex0.Normal * (1.0 - t0) + f.Vertex1.Normal * t0;
                                            ip.Normalize(tp0.z + d.z * t_);
                                            p = f.Vertex0.P + x * t0 + ip;
                                            PatternSegment segment = new PatternSegment(p, q);
                                            s.Add(segment);
                                            continue;
                                        }
                                    }
                                }
                                if (d.x != 0.0)
                                {
                                    if ((t_ = -tp0.x / d.x) <= 1.0)
                                    {
                                        t1 = tp0.y + d.y * t_;
                                        if (t1 >= 0.0 && t1 <= 1.0)
                                        {
                                            ip = f.Vertex0.Normal * (1.0 - t1) + f.Vertex2.Normal * t1;
                                            ip.Normalize(tp0.z + d.z * t_);
                                            p = f.Vertex0.P + y * t1 + ip;
                                            PatternSegment segment = new PatternSegment(p, q);
                                            s.Add(segment);
                                            continue;
                                        }
                                    }
                                }

                                t_ = (1.0 - tp0.x - tp0.y) / (d.x + d.y);
                                t0 = tp0.x + d.x * t_;
                                t1 = tp0.y + d.y * t_;
                                ip = f.Vertex0.Normal * (1.0 - t0 - t1) + f.Vertex1.Normal * t0 + f.Vertex2.Normal * t1;
                                ip.Normalize(tp0.z + d.z * t_);
                                p = f.Vertex0.P + x * t0 + y * t1 + ip;
                                PatternSegment segment1 = new PatternSegment(p, q);
                                s.Add(segment1);
                            }
                            else
                            {
                                // Neither end is inside, so crossings with b = 0 and a = 0 within
                                // the segment's span are collected.
                                p = f.Vertex0.P + x * tp0.x + y * tp0.y;
                                q = f.Vertex0.P + x * tp1.x + y * tp1.y;
                                List<CVector> tlst = new List<CVector>();
                                double t0 = 0.0;
                                double t1 = 0.0;
                                double t_ = 0.0;
                                if (d.y != 0.0)
                                {
                                    t_ = -tp0.y / d.y;
                                    if (t_ >= 0.0 && t_ <= 1.0)
                                    {
                                        t0 = tp0.x + d.x * t_;
                                        if (t0 >= 0.0 && t0 <= 1.0)
                                        {
                                            ip = f.Vertex0.Normal * (1.0 - t0) + f.Vertex1.Normal * t0;
                                            ip.Normalize(tp0.z + d.z * t_);
                                            tlst.Add(f.Vertex0.P + x * t0 + ip);
                                        }
                                    }
                                }
                                if (d.x != 0.0)
                                {
                                    t_ = -tp0.x / d.x;
                                    if (t_ >= 0.0 && t_ <= 1.0)
                                    {
                                        t1 = tp0.y + d.y * t_;
                                        if (t1 >= 0.0 && t1 <= 1.0)
                                        {
                                            ip = f.Vertex0.Normal * (1.0 - t1) + f.Vertex2.Normal * t1;
                                            ip.Normalize(tp0.z + d.z * t_);
                                            tlst.Add(f.Vertex0.P + y * t1 + ip);
                                        }
                                    }
                                }
                                // A single crossing on b = 0 or a = 0 is completed by the crossing
                                // on a + b = 1, if that crossing lies within the segment's span.
                                if (tlst.Count == 1)
                                {
                                    t_ = (1.0 - tp0.x - tp0.y) / (d.x + d.y);
                                    if (t_ >= 0.0 && t_ <= 1.0)
                                    {
                                        t0 = tp0.x + d.x * t_;
                                        t1 = tp0.y + d.y * t_;
                                        ip = f.Vertex0.Normal * (1.0 - t0 - t1) + f.Vertex1.Normal * t0 + f.Vertex2.Normal * t1;
                                        ip.Normalize(tp0.z + d.z * t_);
                                        tlst.Add(f.Vertex0.P + x * t0 + y * t1 + ip);
                                    }
                                }
                                // A segment is added only when two crossings were found; with none
                                // on b = 0 or a = 0 nothing is added.
                                if (tlst.Count == 2)
                                {
                                    PatternSegment segment1 = new PatternSegment(tlst[0], tlst[1]);
                                    s.Add(segment1);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
