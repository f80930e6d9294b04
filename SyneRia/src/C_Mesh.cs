/*
 * Builds and queries a triangle mesh stored as a half-edge structure, with a payload of a type
 * parameter attached to each vertex, facet, half-edge and edge. CreateHalfEdgeDS turns a point
 * list and index triplets into vertices, edges that each own two sister half-edges, and facets
 * whose three half-edges form a FaceNext cycle, while each vertex keeps a circular list of its
 * outgoing half-edges. Facet normals, areas and local frames are computed first, and vertex
 * normals and frames are then derived from them. Curvature and direction tensors follow the same
 * path: each facet fits a 2D symmetric tensor from its vertex normals, and each vertex averages
 * its facets' tensors by area in its own frame. Iso-line helpers cut facets along a level of a
 * vertex texture coordinate.
 */
using System;
using System.Collections.Generic;
using CGeometrica;
using Daltevo;

namespace SyneRia
{

    // thin mesh
    public class C_Mesh<Vtype, Ftype, HEtype, Etype, Mdata> 
        where Vtype : CVertexBase, new()
        where Ftype : CFacetBase, new()
        where HEtype : CHalfEdgeBase, new()
        where Etype : CEdgeBase, new()

    {
        /// <summary>
        /// Each element class carries a payload D of the matching type parameter, created with
        /// new() when the element is built. Info holds one mesh-wide Mdata value that this class
        /// never assigns. After CreateHalfEdgeDS, each element's Id equals its position in these
        /// lists.
        /// </summary>
        public List<EdgeClass> Edges = new List<EdgeClass>();
        public List<FacetClass> Faces = new List<FacetClass>();
        public List<VertexClass> Vertices = new List<VertexClass>();
        public Mdata Info;

        public C_Mesh()
        {
        }

        //input vertices coordinates, and the face array (triplets)
        public C_Mesh(List<CVector> _v, List<int> _f)

        {
            // CreateHalfEdgeDS is virtual, so a derived override runs here, before the derived
            // constructor's own body.
            CreateHalfEdgeDS(_v, _f);
        }

        public virtual void Clear()
        {
            Edges.Clear();
            Faces.Clear();
            Vertices.Clear();
        }

        public virtual void CreateHalfEdgeDS(List<CVector> _v, List<int> _f)
        {
            // Clearing first makes a rebuild replace the old mesh instead of appending to it. The
            // map below pairs a directed vertex pair with the half-edge still waiting for the face
            // on its other side.
            Clear();
            var S2Saddle = new Dictionary<ulong, HalfEdgeClass>();

            for (int i = 0; i < _v.Count; i++)
            {
                var v = new VertexClass();
                v.Id = Vertices.Count;
                v.P = _v[i];
                Vertices.Add(v);
            }

            // _f is read in triplets, so its count must be a multiple of three and every index
            // must be a position in _v.
            for (int i = 0; i < _f.Count; i += 3)
            {
                var f = new FacetClass();
                f.Id = Faces.Count;
                Faces.Add(f);

                int[] v = { _f[i], _f[i + 1], _f[i + 2] };

                HalfEdgeClass[] hes = new HalfEdgeClass[3];
                for (int i1 = 0; i1 < 3; i1++)
                {
                    int a = v[i1];
                    int b = v[(i1 + 1) % 3];

                    // s1 keys the directed pair a→b, with a in the low 32 bits and b in the high
                    // bits, and s2 keys the reverse. For a=1, b=2, s1 = 1 + 2·2^32 and s2 = 2 +
                    // 1·2^32.
                    ulong s1 = (((ulong)a) | ((ulong)(b) << 32));
                    ulong s2 = (((ulong)b) | ((ulong)(a) << 32));

                    HalfEdgeClass he;
                    // A hit means an earlier face already created this edge running b→a and stored
                    // its second half under this key. For faces (0,1,2) then (2,1,3), the second
                    // face's 2→1 step finds the half stored by 1→2, so the mesh ends with five
                    // edges, not six.
                    if (!S2Saddle.TryGetValue(s1, out he))
                    {
                        // The new edge's first half runs a→b for this face. Its second half is
                        // parked under the reverse key, so a neighbouring face with consistent
                        // winding picks it up.
                        var e = new EdgeClass(Vertices[a], Vertices[b]);
                        e.Id = Edges.Count;
                        Edges.Add(e);
                        he = e.Halves[0];
                        S2Saddle[s2] = e.Halves[1];
                    }
                    else
                    {
                        // A half-edge belongs to one facet only, so a matched entry is consumed.
                        // Halves that are never matched keep Facet null and mark the boundary.
                        S2Saddle.Remove(s1);

                    }

                    he.Facet = f;
                    hes[i1] = he;
                }
                // The three half-edges form a closed FaceNext cycle in the triplet's order, which
                // fixes the facet's orientation and its local X axis.
                f.HalfEdge0 = hes[0];
                hes[0].FaceNext = hes[1];
                hes[1].FaceNext = hes[2];
                hes[2].FaceNext = hes[0];
            }

            // Facet normals and areas go first because vertex normals are weighted sums of them.
            CaclulateFaceNormals();
            CaclulateVertexNormals();
        }

        public double GetAverageEdgeLength()
        {
            // An empty mesh yields 0 rather than dividing by zero.
            if (Edges.Count == 0) return 0;
            double s = 0;
            for (int i = 0; i < Edges.Count; i++)
            {
                s += Edges[i].Length;
            }
            return s / Edges.Count;
        }

        public void GetMinMaxEdgeLength(ref double min, ref double max)
        {
            // With no edges both outputs are set to 0 instead of keeping the extreme starting
            // values used below.
            if (Edges.Count == 0)
            {
                min = 0;
                max = 0;
                return;
            }

            min = double.MaxValue;
            max = double.MinValue;

            for (int i = 0; i < Edges.Count; i++)
            {
                if (min > Edges[i].Length)
                {
                    min = Edges[i].Length;
                }
                if (max < Edges[i].Length)
                {
                    max = Edges[i].Length;
                }
            }
        }

        public void RemoveOrphanVertices()
        {
            // A vertex with no outgoing half-edge belongs to no edge. After removal each Id is
            // reset to the vertex's new list index. Edges and facets point at vertex objects, not
            // Ids, so their links stay valid.
            Vertices.RemoveAll(x => x.HalfEdge0 == null);
            for (int i = 0; i < Vertices.Count; i++)
            {
                Vertices[i].Id = i;
            }
        }

        public void CaclulateFaceNormals()
        {
            foreach (var f in Faces)
            {
                f.CalculateNormal();
            }
        }

        public void CaclulateVertexNormals()
        {
            foreach (var v in Vertices)
            {
                v.CalculateNormal();
            }
        }




        /// <summary>
        /// Symmetric 2D tensor that also keeps its two eigenvector directions K in global
        /// coordinates, computed for the coordinate system passed to Update.
        /// </summary>
        public class TensorEigenSystem : TensorSym
        {
            public CVector[] K = { new CVector(), new CVector() }; //dir0

            public virtual void Update(CCoordSystem csys)
            {
                // Same sequence as FacetClass.SetTensor: the discriminant, then the eigen system
                // in csys, then the global eigenvectors copied into K.
                UpdateDiscriminant();
                var es = new EigenSystem2D();
                BuildEigenSystem(ref es, csys);
                K[0] = es.VectorGlobal[0];
                K[1] = es.VectorGlobal[1];
            }
        }

        /// <summary>
        /// Tensor whose eigenvalues are stored as the principal curvatures k alongside their
        /// directions K. k is only current after Update.
        /// </summary>
        public class CurvatureData : TensorEigenSystem
        {
            public double[] k = { 0, 0 };  //2-normal-curvatures

            public double Gaussian
            {
                get
                {
                    // For example, k = {2, 0.5} gives Gaussian 1 and Mean 1.25.
                    return k[0] * k[1];
                }
            }

            public double Mean
            {
                get
                {
                    return 0.5 * (k[0] + k[1]);
                }
            }

            public override void Update(CCoordSystem csys)
            {
                UpdateDiscriminant();
                var es = new EigenSystem2D();
                BuildEigenSystem(ref es, csys);
                k[0] = es.Values[0];
                k[1] = es.Values[1];
                K[0] = es.VectorGlobal[0];
                K[1] = es.VectorGlobal[1];
            }
        }





        /// <summary>
        /// Mesh vertex. Its outgoing half-edges form a circular doubly linked list through
        /// VertexNext and VertexPrevious, starting at HalfEdge0, in the order edges were appended
        /// rather than by angle. The loops below visit each outgoing half-edge once, including
        /// boundary ones whose Facet is null.
        /// </summary>
        public class VertexClass
        {
            public int Id;

            //The spatial position of this vertex
            public CVector P = new CVector();
            public CVector Normal = new CVector(0, 0, 1);
            /// <summary>
            /// Two parameter values per vertex, read by the iso-line code through index dir_.
            /// </summary>
            public double[] TCoords = { 0, 0 };
            /// <summary>
            /// Scalar field sampled at the vertex, whose differences GetValueGradient reads.
            /// </summary>
            public double Value;
            public Vtype D;
            //one outward pointing half-edge of this vertex
            public HalfEdgeClass HalfEdge0;
            private CurvatureData curvature;
            /// <summary>
            /// Both tensors are created on first use by their properties.
            /// </summary>
            private TensorEigenSystem tensor;

            //local coordinate system, xaxis, normal ...
            //this describes the 2D coordinate system, that this vertex is part of 
            public CVector Xaxis = new CVector(1, 0, 0);
            /// <summary>
            /// CalculateNormal rebuilds this frame; UpdateSurrounding changes Normal without
            /// touching it.
            /// </summary>
            public CVector Yaxis = new CVector(0, 1, 0);

            public VertexClass()
            {
                D = new Vtype();
            }

            public double X
            {
                get { return P.x; }
                set { P.x = value; }
            }
            public double Y
            {
                get { return P.y; }
                set { P.y = value; }
            }
            public double Z
            {
                get { return P.z; }
                set { P.z = value; }
            }

            public TensorEigenSystem Tensor
            {
                get
                {
                    if (tensor == null)
                        tensor = new TensorEigenSystem();
                    return tensor;
                }

                // The setter copies xx, yy and xy into this vertex's own instance, so later
                // changes to the passed object don't reach it. K is not copied.
                set
                {
                    if (tensor == null)
                        tensor = new TensorEigenSystem();

                    tensor.xx = value.xx;
                    tensor.yy = value.yy;
                    tensor.xy = value.xy;
                }
            }

            public CCoordSystem CoordSystem
            {
                get
                {
                    // A new system is built on each access from the current position and axes.
                    return new CCoordSystem(P, Xaxis, Yaxis, Normal);
                }
            }

            /// <summary>
            /// Shared default returned for a vertex whose curvature can't be computed because it
            /// has no half-edge. Being static, it is the same object for every such vertex.
            /// </summary>
            static CurvatureData DefCData = new CurvatureData();
            public CurvatureData Curvature
            {
                get
                {
                    // The computed value is cached. Later normal changes don't refresh it, but
                    // assigning null makes the next read recompute it.
                    if (curvature == null)
                        CalculateCurvatureData();

                    if (curvature != null)
                        return curvature;
                    return DefCData;
                }

                set
                {
                    curvature = value;
                }
            }

            public void GetValueGradient(ref CVector _gradient)
            {
                // For an isolated vertex the gradient argument is left untouched.
                if (HalfEdge0 == null) return;
                var he = HalfEdge0;
                _gradient.Zero();

                do
                {
                    // Each unit edge direction is added, scaled by the value difference over the
                    // edge length, as an unnormalised sum. A neighbour 2 units away along +x whose
                    // Value is higher by 4 contributes (2,0,0).
                    _gradient.Add(he.DirectionNorm, (he.Vertex1.Value - Value) / he.Length);
                    he = he.VertexNext;
                } while (he != HalfEdge0);
            }

            public bool IsOnBoundary()
            {
                // An isolated vertex counts as boundary. Otherwise, any outgoing edge missing a
                // facet on either side makes the vertex a boundary vertex.
                if (HalfEdge0 == null) return true;
                HalfEdgeClass he = HalfEdge0;
                do
                {
                    if (he.Facet == null || he.Sister.Facet == null)
                        return true;
                    he = he.VertexNext;
                } while (he != HalfEdge0);

                return false;
            }

            //area weighted average of the neighbor vertex normal
            public void CalculateNormal()
            {
                if (HalfEdge0 == null) return;
                var he = HalfEdge0;
                Normal.Zero();
                do
                {
                    // Boundary half-edges have no facet and add nothing.
                    if (he.Facet != null)
                    {
                        // he is the outgoing edge and FaceNext.FaceNext is the incoming edge of
                        // the same facet at this vertex. 2·Area/(|a|²|b|²) therefore equals
                        // sinθ/(|a|·|b|) for the corner angle θ, so facets with short edges at the
                        // vertex weigh more.
                        Normal.Add(he.Facet.Normal, 2 * he.Facet.Area / (he.Length * he.Length * he.FaceNext.FaceNext.Length * he.FaceNext.FaceNext.Length));
                    }
                    he = he.VertexNext;
                } while (he != HalfEdge0);
                Normal.Normalize();
                // The reference axis is X when the normal lies mostly along Z, and Z otherwise,
                // which keeps it far from parallel to the normal. Xaxis then completes the frame
                // from Yaxis and Normal.
                if (Math.Abs(Normal.z) > 0.5)
                    Yaxis.Cross(Normal, new CVector(1, 0, 0));
                else
                    Yaxis.Cross(Normal, new CVector(0, 0, 1));
                Yaxis.Normalize();
                Xaxis.Cross(Yaxis, Normal);
                Xaxis.Normalize();
            }

            public void InterpolateTensor()
            {
                if (HalfEdge0 == null) return;
                var he = HalfEdge0;
                double area = 0;
                var csys = CoordSystem;
                TensorSym tsorTemp = new TensorSym();
                // The Tensor getter creates the instance if needed, so Zero always has an object
                // to clear.
                Tensor.Zero();

                do
                {
                    if (he.Facet != null && he.Facet.Tensor != null)
                    {
                        // Each facet tensor, stored in that facet's frame, is rotated into this
                        // vertex's frame and added with the facet's area as weight. Areas 1 and 3
                        // end up with weights 0.25 and 0.75 after the scaling below.
                        he.Facet.Tensor.ChangeBasis(he.Facet.CoordSystem, csys, ref tsorTemp);
                        Tensor.Add(tsorTemp, he.Facet.Area);
                        area += he.Facet.Area;
                    }
                    he = he.VertexNext;
                } while (he != HalfEdge0);


                // With no adjacent facet the tensor stays zero and K is not updated.
                if (area != 0)
                {
                    Tensor.Scale(1 / area);
                    Tensor.Update(CoordSystem);
                }

            }

            //area weighted average of the curvature data of surrounding triangles
            //without the use of virutal edges
            public void CalculateCurvatureData()
            {
                // For an isolated vertex curvature stays null, so the Curvature property falls
                // back to the shared default.
                if (HalfEdge0 == null) return;
                if (curvature == null)
                    curvature = new CurvatureData();
                var he = HalfEdge0;
                double area = 0;
                var csys = CoordSystem;
                TensorSym tsor = new TensorSym();

                curvature.Zero();

                do
                {
                    if (he.Facet != null)
                    {
                        // Reading he.Facet.Curvature runs the facet's least-squares fit if it
                        // isn't cached yet. That fit uses the current vertex normals, so normals
                        // must be computed before this.
                        he.Facet.Curvature.ChangeBasis(he.Facet.CoordSystem, csys, ref tsor);
                        curvature.Add(tsor, he.Facet.Area);
                        area += he.Facet.Area;
                    }
                    he = he.VertexNext;
                } while (he != HalfEdge0);


                // With no facets the zeroed tensor is kept, without an eigen update.
                if (area != 0)
                {
                    curvature.Scale(1 / area);
                    curvature.Update(csys);
                }
            }


            //Number of edges connected to this vertex
            public int GetValence()
            {
                if (HalfEdge0 == null) return 0;
                int result = 0;
                var he = HalfEdge0;
                do
                {
                    result++;
                    he = he.VertexNext;
                } while (he != HalfEdge0);
                return result;
            }

            public double GetAverageEdgeLength()
            {
                if (HalfEdge0 == null) return 0;
                int result = 0;
                double avg = 0;
                var he = HalfEdge0;
                do
                {
                    result++;
                    avg += he.Edge.Length;
                    he = he.VertexNext;
                } while (he != HalfEdge0);
                // Dividing by the valence is safe here: the ring starts at HalfEdge0, so the count
                // is at least one.
                return avg / result;
            }

            //The newly created half-edge is appended at the end of outgoing half-edge list
            public void AppendEdge(HalfEdgeClass newHalfEdge)
            {
                // The new half-edge is inserted just before HalfEdge0 in the ring, which is its
                // end. A first half-edge links to itself in both directions.
                newHalfEdge.Vertex0 = this;
                if (HalfEdge0 == null)
                {
                    HalfEdge0 = newHalfEdge;
                    HalfEdge0.VertexPrevious = HalfEdge0;
                    HalfEdge0.VertexNext = HalfEdge0;
                }
                else
                {
                    var he = HalfEdge0.VertexPrevious;
                    he.VertexNext = newHalfEdge;
                    newHalfEdge.VertexPrevious = he;
                    HalfEdge0.VertexPrevious = newHalfEdge;
                    newHalfEdge.VertexNext = HalfEdge0;
                }
            }

            //called when neighborhood of the vertex has been modified
            public void UpdateSurrounding()
            {
                if (HalfEdge0 == null) return;
                var he = HalfEdge0;
                do
                {
                    // Edge lengths and directions are refreshed first, since facet normals and
                    // areas are computed from them.
                    he.Edge.Calculate();
                    he = he.VertexNext;
                } while (he != HalfEdge0);

                he = HalfEdge0;
                Normal.Zero();
                do
                {
                    if (he.Facet != null)
                    {
                        he.Facet.CalculateNormal();
                        // Unlike CalculateNormal, facet normals are summed here without weights,
                        // and Xaxis and Yaxis keep their old values.
                        Normal += he.Facet.Normal;
                    }
                    he = he.VertexNext;
                } while (he != HalfEdge0);
                Normal.Normalize();
            }

            public HalfEdgeClass GetLastEdge()
            {
                if (HalfEdge0 == null) return null;
                var he = HalfEdge0;
                do
                {
                    // Walks until the next half-edge is HalfEdge0 and returns the last one in the
                    // ring. With a single outgoing half-edge, that is HalfEdge0 itself.
                    he = he.VertexNext;
                } while (he.VertexNext != HalfEdge0);
                return he;
            }




        }

        /// <summary>
        /// Directed half of an edge. Sister is the opposite half, FaceNext cycles the three halves
        /// of a facet, and VertexNext/VertexPrevious cycle the halves leaving the same vertex.
        /// </summary>
        public class HalfEdgeClass
        {
            //This half-edge starts from here
            public VertexClass Vertex0;

            //the edge that contain this half-edge
            public EdgeClass Edge;

            //the oppsite half-edge of the same edge
            public HalfEdgeClass Sister;

            //a consecutive half-edge for traversing faces
            public HalfEdgeClass FaceNext;

            //the another half-edge connected to this start vertex
            public HalfEdgeClass VertexNext;

            //the another half-edge connected to this start vertex
            public HalfEdgeClass VertexPrevious;

            //the face that this half-edge belongs to.
            public FacetClass Facet;

            public HEtype D;


            public HalfEdgeClass()
            {
                D = new HEtype();
            }
            //The end vertex of this half-edge
            public VertexClass Vertex1
            {
                // The end vertex comes from the sister, which starts where this half-edge ends.
                get { return Sister.Vertex0; }
            }

            //The normal interpolated between Vertex0 and Vertex1 at parameter _t
            public CVector NormalAt(double _t)
            {
                var result = new CVector();
                // Linear blend of the two end normals, renormalised. _t = 0 gives Vertex0's normal
                // direction.
                result.Sum(Vertex0.Normal, 1 - _t, Vertex1.Normal, _t);
                result.Normalize();
                return result;
            }

            public HalfEdgeClass FacePrevious
            {
                get
                {
                    // In a triangle, two steps forward equal one step back.
                    return FaceNext.FaceNext;
                }
            }

            //the length of this half-edge
            public double Length
            {
                get { return Edge.Length; }
            }

            //A unit vector with the direction of this half-edge
            public CVector DirectionNorm
            {
                get
                {
                    // The edge stores one unit direction, from its Vertex0 to its Vertex1. The
                    // second half returns a negated copy of it.
                    if (this == Edge.Halves[0])
                        return Edge.Direction;
                    else
                        return new CVector(-Edge.Direction.x, -Edge.Direction.y, -Edge.Direction.z);
                }
            }

            //A uvw vector starting from Vertex0 to Vertex1
            public CVector Direction
            {
                get
                {
                    return Vertex1.P - Vertex0.P;
                }
            }

            //replace this half-edge by the other one, called when remeshing
            public void Merge(HalfEdgeClass Other)
            {
                // This half-edge takes over Other's start vertex, facet and place in the face
                // cycle. The half-edge before Other in the triangle, two FaceNext steps from
                // Other, now points to this one. Edge, Sister and vertex-ring links are left
                // unchanged.
                Vertex0 = Other.Vertex0;
                Facet = Other.Facet;
                FaceNext = Other.FaceNext;
                if (Facet != null)
                {
                    if (Facet.HalfEdge0 == Other) Facet.HalfEdge0 = this;
                    Other.FaceNext.FaceNext.FaceNext = this;
                }

            }


            public VertexClass OppositeVertexInFace()
            {
                if (Facet == null || FaceNext == null)
                    return null;
                // The vertex not on this half-edge is the start of the triangle's third half-edge.
                return FaceNext.FaceNext.Vertex0;
            }


            public bool GetIsoPoint(int dir_, double v_, ref CVector p_)
            {

                // s1 and s2 are the signed offsets of the two end values from the level v_, in
                // component dir_.
                double s1 = Vertex0.TCoords[dir_] - v_;
                double s2 = Sister.Vertex0.TCoords[dir_] - v_;

                // The same strict sign at both ends means the level doesn't cross this edge. An
                // end exactly on the level gives a product of 0 and counts as a crossing.
                if (s1 * s2 > 0) return false;

                // This is reached only when both offsets are zero. The whole edge then lies on the
                // level, and its midpoint is returned.
                if (s1 == s2)
                {
                    p_.Mid(Vertex0.P, Sister.Vertex0.P);
                    return true;
                }

                //linear interpolation:
                //v0 (1-t) + v1 t = v
                //->
                var t = -s1 / (s2 - s1);
                // For s1 = −1 and s2 = 3, t = 0.25, a point a quarter of the way from Vertex0.
                p_.Sum(Vertex0.P, (1 - t), Sister.Vertex0.P, t);
                return true;
            }
        }

        /// <summary>
        /// Undirected edge owning two sister half-edges. Length and Direction are cached by
        /// Calculate and must be refreshed whenever an end vertex moves.
        /// </summary>
        public class EdgeClass
        {
            public HalfEdgeClass[] Halves;
            public Etype D;
            public double Length;
            public int Id;
            public CVector Direction;

            public EdgeClass(VertexClass _v0, VertexClass _v1)
            {
                Halves = new HalfEdgeClass[2];
                Halves[0] = new HalfEdgeClass();
                Halves[1] = new HalfEdgeClass();
                Halves[0].Edge = this;
                Halves[1].Edge = this;
                Halves[0].Sister = Halves[1];
                Halves[1].Sister = Halves[0];
                // AppendEdge sets each half's Vertex0, which Calculate reads through Vertex0 and
                // Vertex1, so it must run before Calculate.
                _v0.AppendEdge(Halves[0]);
                _v1.AppendEdge(Halves[1]);
                Calculate();
                D = new Etype();
            }

            //startvertex of the first half-edge
            public VertexClass Vertex0
            {
                get
                {
                    return Halves[0].Vertex0;
                }
            }
            //startvertex of the second half-edge
            public VertexClass Vertex1
            {
                get
                {
                    return Halves[1].Vertex0;
                }
            }

            //called when this edge length is changed
            public void Calculate()
            {
                Direction.Difference(Vertex1.P, Vertex0.P);
                // The return value of Normalize is kept as Length, the distance before
                // normalising.
                Length = Direction.Normalize();
            }

            public bool IsOpen()
            {
                // An edge is open when at least one side lacks a facet, which puts it on the mesh
                // boundary.
                return Halves[0].Facet == null || Halves[1].Facet == null;
            }


            //cosine of the angle between the normals of the two adjacent facets
            public double GetFacetAngleCosine()
            {
                // Open edges report −1, the same value that two opposite normals would give.
                if (IsOpen()) return -1.0; ;
                // Dot product of unit normals: 1 for coplanar facets with the same orientation.
                return Halves[0].Facet.Normal * Halves[1].Facet.Normal;
            }

        }



        /// <summary>
        /// Triangle facet with a local frame: X runs along HalfEdge0, the normal comes from the
        /// first two edges, Y from the normal and X, and the origin is the centroid. Center, Yaxis
        /// and Normal are only current after CalculateNormal.
        /// </summary>
        public class FacetClass
        {
            public int Id;
            public CVector Normal = new CVector();
            public double Area;
            public CVector Center = new CVector();
            public CVector Yaxis = new CVector();
            public TensorEigenSystem tensor;
            public HalfEdgeClass HalfEdge0;
            public Ftype D;

            /// <summary>
            /// The solver and the matrix buffer are static, so all facets of this mesh type share
            /// them. Ctemp is fully rewritten on each fit.
            /// </summary>
            static LSquares LSQSolver = new LSquares();
            static double[] Ctemp = new double[18];
            private CurvatureData cdata;
            static CurvatureData DefCData = new CurvatureData();

            public FacetClass() { D = new Ftype(); }

            public TensorEigenSystem Tensor
            {
                get {
                    if (tensor == null)
                    {
                        tensor = new TensorEigenSystem();
                    }
                    return tensor; 
                }
            }

            public CVector Xaxis { get { return HalfEdge0.DirectionNorm; } }

            public HalfEdgeClass HalfEdge1
            {
                get { return HalfEdge0.FaceNext; }
            }

            public HalfEdgeClass HalfEdge2
            {
                get { return HalfEdge0.FaceNext.FaceNext; }
            }

            public VertexClass Vertex0
            {
                get { return HalfEdge0.Vertex0; }
            }

            public VertexClass Vertex1
            {
                get { return HalfEdge0.FaceNext.Vertex0; }
            }

            public VertexClass Vertex2
            {
                get { return HalfEdge0.FaceNext.FaceNext.Vertex0; }
            }

            public CCoordSystem CoordSystem
            {
                get
                {
                    return new CCoordSystem(Center, Xaxis, Yaxis, Normal);
                }
            }

            /// <summary>
            /// Without sourcecsys, the components are taken as already in this facet's frame.
            /// Otherwise they are converted from sourcecsys into the facet tensor. In both cases
            /// the eigen directions are then recomputed in the facet frame.
            /// </summary>
            public void SetTensor(double xx, double xy, double yy, CCoordSystem sourcecsys)
            {
                var destcsys = CoordSystem;
                if (sourcecsys == null)
                {
                    Tensor.xx = xx;
                    Tensor.xy = xy;
                    Tensor.yy = yy;
                }
                else
                {
                    TensorSym tSym = new TensorSym();
                    tSym.xx = xx;
                    tSym.xy = xy;
                    tSym.yy = yy;
                    TensorSym idest = Tensor;
                    // idest refers to the facet's own tensor, so ChangeBasis writes the converted
                    // components straight into it.
                    tSym.ChangeBasis(sourcecsys, destcsys, ref idest);

                }

                Tensor.UpdateDiscriminant();
                EigenSystem2D es = new EigenSystem2D();

                Tensor.BuildEigenSystem(ref es, destcsys);

                Tensor.K[0] = es.VectorGlobal[0];
                Tensor.K[1] = es.VectorGlobal[1];
            }


            //interpolate the tensor at the arbitrary point
            public void TensorAt(CVector p, ref TensorSym t)
            {
            }

            public CurvatureData Curvature

            {
                get
                {
                    // The fit runs lazily and is cached like the vertex curvature. Later normal
                    // changes don't refresh it unless Curvature is set to null.
                    if (cdata == null) CalculateCurvatureData();
                    if (cdata != null) return cdata;
                    return DefCData;
                }
                set { cdata = value; }
            }

            void CalculateCurvatureData()
            {
                if (cdata == null)
                    cdata = new CurvatureData();
                // cdata is itself a TensorSym, so the fit writes into it directly. A failed fit
                // leaves the values it already held.
                TensorSym tensorTemp = cdata;

                ComputeCurvatureTensor(ref tensorTemp);

                CCoordSystem csys = new CCoordSystem(Center, Xaxis, Yaxis, Normal);
                cdata.Update(csys);
            }


            //calculate curvature tensor by change of normal directions inside this facet
            private bool ComputeCurvatureTensor(ref TensorSym _tensor)
            {
                // Builds a 6-by-3 least-squares matrix whose columns start at offsets 0, 6 and 12,
                // for xx, xy and yy. For edge i with in-plane components (ex, ey), row 2i reads
                // xx·ex + xy·ey and row 2i+1 reads xy·ex + yy·ey. Together the two rows model the
                // change of normal along that edge as the symmetric tensor applied to the edge
                // vector.
                for (int i = 0; i < 3; i++)
                {
                    Ctemp[i * 2] = HalfEdge(i).DirectionNorm * Xaxis * HalfEdge(i).Length;
                    Ctemp[i * 2 + 6] = HalfEdge(i).DirectionNorm * Yaxis * HalfEdge(i).Length;
                    Ctemp[i * 2 + 12] = 0;
                    Ctemp[i * 2 + 1] = 0;
                    Ctemp[i * 2 + 7] = Ctemp[i * 2];
                    Ctemp[i * 2 + 13] = Ctemp[i * 2 + 6];
                }
                double[] x = new double[3];
                double[] b = new double[6];


                // Normal differences follow the face cycle. d1 runs along HalfEdge(0), from
                // Vertex(0) to Vertex(1), and d2 and d3 run along the next two half-edges,
                // matching row pairs 0-1, 2-3 and 4-5.
                var d1 = Vertex(1).Normal - Vertex(0).Normal;
                var d2 = Vertex(2).Normal - Vertex(1).Normal;
                var d3 = Vertex(0).Normal - Vertex(2).Normal;

                b[0] = d1 * Xaxis;
                b[1] = d1 * Yaxis;
                b[2] = d2 * Xaxis;
                b[3] = d2 * Yaxis;
                b[4] = d3 * Xaxis;
                b[5] = d3 * Yaxis;

                var r = LSQSolver.Compute(Ctemp, 6, 3, x, b);

                // If the solver reports failure, the tensor keeps its previous components.
                if (r)
                {
                    _tensor.XX = x[0];
                    _tensor.XY = x[1];
                    _tensor.YY = x[2];
                }

                return r;
            }

            //Get the half-edge 0:=HalfEdge, 1:=Next, 2:=Prev to the face
            //which has start vertex at Vertex(0)
            public HalfEdgeClass HalfEdge(int i)
            {
                // Indices outside 0..2 give null, and so does a facet without half-edges.
                if (HalfEdge0 == null) return null;
                if (i == 0) return HalfEdge0;
                else if (i == 1) return HalfEdge0.FaceNext;
                else if (i == 2) return HalfEdge0.FaceNext.FaceNext;
                return null;
            }

            //Get a start vertex of a half-edge attached to a face
            public VertexClass Vertex(int i)
            {
                var he = HalfEdge(i);
                if (he != null)
                    return he.Vertex0;
                else
                    return null;
            }

            //Get a cordinate of a start vertex of a half-edge attached to a face
            public CVector Point(int i)
            {
                // Needs an index from 0 to 2, since Vertex returns null otherwise.
                return Vertex(i).P;
            }

            //recalculate the normal direction when the vertex position is changed
            public void CalculateNormal()
            {
                if (HalfEdge0 == null) return;
                // Both inputs are unit vectors, so Normalize returns sinθ of the corner at
                // Vertex0, and Area = ½·sinθ·|a|·|b|. Legs 3 and 4 at a right angle give an area
                // of 6.
                Normal.Cross(HalfEdge0.DirectionNorm, HalfEdge0.FaceNext.DirectionNorm);
                Area = 0.5 * Normal.Normalize() * HalfEdge0.Length * HalfEdge0.FaceNext.Length;
                // Yaxis depends on Xaxis, which is HalfEdge0's direction, so it must be recomputed
                // whenever edge directions change.
                Yaxis.Cross(Normal, Xaxis);
                Yaxis.Normalize();
                Center = CVector.Centroid(
                    HalfEdge0.Vertex0.P,
                    HalfEdge0.FaceNext.Vertex0.P,
                    HalfEdge0.FaceNext.FaceNext.Vertex0.P);
            }

            /// <summary>
            /// Finds where the level v_ of TCoords[dir_] crosses this triangle: the first crossing
            /// edge fills p0_ and the second fills p1_. It returns true only when two crossings are
            /// found, and p0_ may already have been written when it returns false.
            /// </summary>
            public bool GetIsoLine(int dir_, double v_, ref CVector p0_, ref CVector p1_)
            {

                bool b = false;

                for (int i = 0; i < 3; i++)
                {
                    if (!b)
                    {
                        if (HalfEdge(i).GetIsoPoint(dir_, v_, ref p0_))
                            b = true;
                    }
                    else
                    {
                        if (HalfEdge(i).GetIsoPoint(dir_, v_, ref p1_))
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Straight segment given by its two end points.
        /// </summary>
        public class PatternSegment
        {
            public CVector p0, p1;

            public PatternSegment(CVector _p0, CVector _p1)
            {
                p0 = _p0;
                p1 = _p1;
            }

            public PatternSegment(double x0, double y0, double z0, double x1, double y1, double z1)
            {
                p0 = new CVector(x0, y0, z0);
                p1 = new CVector(x1, y1, z1);
            }


        }
    }
}
