/*
 * Defines per-element data for a half-edge mesh (the Mesh alias) and a graph of line segments
 * drawn over its facets. RSNode is a point anchored to one mesh vertex, edge or facet, and it
 * registers itself with each facet it touches. RSegment joins two nodes within one facet through a
 * pair of RHalfSegments, and each half lists itself in its start node. Crossings are found in the
 * facet's local 2D frame, which may reuse or create a node and splits both segments. RSLoop chains
 * half-segments through FaceNext and marks corners, RSString gathers nearly collinear
 * half-segments across facets, and C_gradient_method holds equal-length X and Gradient arrays.
 */
using System;
using System.Collections.Generic;

using CGeometrica;
using System.Windows.Forms;

using Mesh = SyneRia.C_Mesh<SyneRia.RVertex, SyneRia.RFacet, SyneRia.RHalfEdge, SyneRia.REdge, object>;

namespace SyneRia
{
    /// <summary>
    /// The constructor gives u a 2×2 shape and fills K and KScaled with two fresh vectors each.
    /// Both scale factors start at 1.
    /// </summary>
    public class RVertex : CVertexBase
    {
        public double[,] u;
        public CVector[] K;
        public CVector[] KScaled;
        public double DeCurlScaling;
        public double Scaling;
        public bool IsFixed;
        public RSNode Rnode;

        public RVertex()
        {
            u = new double[2, 2];
            K = new CVector[2];
                K[0] = new CVector();
                K[1] = new CVector();
            KScaled = new CVector[2];
                KScaled[0] = new CVector();
                KScaled[1] = new CVector();
            DeCurlScaling = 1.0;
            Scaling = 1.0;
        }

    }

    public class RFacetVertex
    {
        public Mesh.VertexClass Vertex;
        public int r;
        public CVector2 t;
        public CVector[] K;
        public CVector2[] Kb;

        public RFacetVertex(Mesh.VertexClass _vxd)
        {

            t = new CVector2();
            K = new CVector[2];
                K[0] = new CVector();
                K[1] = new CVector();
            Kb = new CVector2[2];
                Kb[0] = new CVector2();
                Kb[1] = new CVector2();

            Vertex = _vxd;
        }

        public RVertex RVertex { get { return Vertex.D; } }

        /// <summary>
        /// θ and φ are read/write views of t.x and t.y, so setting them changes t.
        /// </summary>
        public double θ { get { return t.x; } set { t.x = value; } }
        public double φ { get { return t.y; } set { t.y = value; } }

    }

    public class REdge : CEdgeBase
    {
        public bool IsSingular;
        public List<RSNode> Rnodes = new List<RSNode>();
        /// <summary>
        /// Linear scan that returns the first node whose squared distance to p is below tol2, or
        /// null. tol2 is squared, so 0.000001 means a distance of 0.001.
        /// </summary>
        public RSNode FindSegmentNode(CVector p, double tol2)
        {

            for(int i=0;i<Rnodes.Count;i++)
            {
                if (Rnodes[i].P.DistanceToSqr(p) < tol2)
                    return Rnodes[i];
            }

            return null;


        }

        public REdge() : base () { }

    }

    public class RHalfEdge : CHalfEdgeBase
    {

        public RFacetVertex FVertex;
        public double L = 1.0;

        public RHalfEdge() : base() { }

    }


    public class RFacet : CFacetBase
    {
        public bool IsSingular;
        public List<RSegment> Segments = new List<RSegment>();
        public List<RSNode> Rnodes = new List<RSNode>();

        public RFacet() : base() { }

        /// <summary>
        /// Same search, but over every node registered with this facet, whether anchored to a
        /// vertex, an edge or the facet itself.
        /// </summary>
        public RSNode FindSegmentNode(CVector p, double tol2)
        {

            for (int i = 0; i < Rnodes.Count; i++)
            {
                if (Rnodes[i].P.DistanceToSqr(p) < tol2)
                    return Rnodes[i];
            }

            return null;


        }
    }

    public class C_gradient_method
    {
        public double[] X;
        public double[] Gradient;

        public C_gradient_method() { }

        /// <summary>
        /// Clears, then allocates both arrays at the same length, zero-filled. After Clear,
        /// NumberOfXs reports 0.
        /// </summary>
        public void Initialize(int _numebrOfXs) {

            Clear();
            X = new double[_numebrOfXs];
            Gradient = new double[_numebrOfXs];
        }

        public void Clear()
        {
            X = null;
            Gradient = null;
        }

        public int NumberOfXs
        {
            get {

                if (X == null) return 0;
                return X.Length;
                
            }
        }

    }

    

    /// <summary>
    /// The node is itself the list of half-segments that start at it. anchor holds one mesh
    /// element, and the constructor used decides which of Edge, Face or Vertex returns it.
    /// </summary>
    public class RSNode : List<RHalfSegment>
    {

        private Object anchor;
        public bool IsOnBoundary;


        public CVector P;
        public CVector Normal;


        /// <summary>
        /// Registers with the edge and with each adjacent facet that exists. The normal is the
        /// normalized sum of the two end-vertex normals.
        /// </summary>
        public RSNode(CVector _p, Mesh.EdgeClass _e)
        {
            
            _e.D.Rnodes.Add(this);

            P = _p;
            Edge = _e;
            Normal = Edge.Vertex0.Normal + Edge.Vertex1.Normal;
            Normal.Normalize();

            if(_e.IsOpen()) IsOnBoundary = true;

            if(_e.Halves[0].Facet!=null) _e.Halves[0].Facet.D.Rnodes.Add(this);
            if(_e.Halves[1].Facet!=null) _e.Halves[1].Facet.D.Rnodes.Add(this);

        }

        /// <summary>
        /// A facet-anchored node is listed only on that facet and keeps IsOnBoundary false.
        /// </summary>
        public RSNode(CVector _p, Mesh.FacetClass _f)
        {

            P = _p;
            Face = _f;
            Normal = Face.Normal;

            _f.D.Rnodes.Add(this);

        }

        /// <summary>
        /// Walks the half-edge ring around the vertex via VertexNext until it returns to HalfEdge0,
        /// adding the node to each facet met. A vertex with no half-edge gets the Rnode link but
        /// joins no facet.
        /// </summary>
        public RSNode(CVector _p, Mesh.VertexClass _v)
        {

            P = _p;
            Vertex = _v;
            Normal = Vertex.Normal;

            _v.D.Rnode = this;

            IsOnBoundary = _v.IsOnBoundary();

            Mesh.HalfEdgeClass he = _v.HalfEdge0;

            if (he == null) return;

            do
            {
                if (he.Facet != null)
                    he.Facet.D.Rnodes.Add(this);

                he = he.VertexNext;


            }
            while (he != _v.HalfEdge0);

        }

        /// <summary>
        /// Iterates a copy because RSegment.Destroy removes half-segments from this node's own
        /// list. The node stays registered in edge and facet lists.
        /// </summary>
        public void Destroy()
        {

            List<RHalfSegment> segs = new List<RHalfSegment>();
            segs.AddRange(this);

            segs.ForEach(delegate(RHalfSegment x)
            {
                x.Segment.Destroy();
            });

        }

        /// <summary>
        /// Every segment puts a half in both of its nodes, so checking outgoing ends covers links
        /// in either direction. Passing this node itself also returns true.
        /// </summary>
        public bool IsConnectedTo(RSNode n2)
        {
            if (n2 == this) return true;

            foreach (RHalfSegment i in this)
            {
                if (i.N1 == n2) return true;
            }

            return false;
        }

        //Anchored
        public Mesh.EdgeClass Edge { get { return anchor as Mesh.EdgeClass; } set { anchor = value; } }
        /// <summary>
        /// Each setter replaces the single anchor, and each getter returns null when the anchor is
        /// another element kind.
        /// </summary>
        public Mesh.FacetClass Face { get { return anchor as Mesh.FacetClass; } set { anchor = value; } }
        public Mesh.VertexClass Vertex { get { return anchor as Mesh.VertexClass; } set { anchor = value; } }

    }

    /// <summary>
    /// A managed segment. Consists of two <see cref="RHalfSegment"/>'s.
    /// Should belong to a <see cref="Mesh.FacetClass"/>.
    /// </summary>
    public class RSegment
    {

        /// <summary>
        /// LocalP0 and LocalP1 are the nodes' coordinates in the facet plane, relative to Point(0)
        /// along Xaxis and Yaxis. Intersects relies on them.
        /// </summary>
        public CVector2 LocalP0;
        public CVector2 LocalP1;
        public CVector2 LocalAxis;
        public RHalfSegment S0;
        public RHalfSegment S1;
        public Mesh.FacetClass Face; //Must be available
        public bool Flag;
        public bool DeadSplit;


        /// <summary>
        /// Creates both halves, each entering its start node's list, links them as sisters and
        /// records the segment in the facet.
        /// </summary>
        public RSegment(RSNode _n0, RSNode _n1, Mesh.FacetClass _f)
        {

            S0 = new RHalfSegment(_n0, this);
            S1 = new RHalfSegment(_n1, this);
            S0.Sister = S1;
            S1.Sister = S0;

            _f.D.Segments.Add(this);

            Face = _f;
            // Projection by dot products. For example, with Point(0)=(1,1,0), Xaxis=(1,0,0) and
            // Yaxis=(0,1,0), a node at (3,2,5) maps to (2,1).
            LocalP0 = new CVector2((_n0.P - _f.Point(0)) * _f.Xaxis, (_n0.P - _f.Point(0)) * _f.Yaxis);
            LocalP1 = new CVector2((_n1.P - _f.Point(0)) * _f.Xaxis, (_n1.P - _f.Point(0)) * _f.Yaxis);
            LocalAxis = LocalP1 - LocalP0;

        }

        public bool IsOnBoundary { get { return N0.IsOnBoundary && N1.IsOnBoundary; } }

        /// <summary>
        /// Note that actions with <see cref="RSNode"/>'s or <see cref="Mesh.FacetClass"/> 
        /// may be affected by removing an object of this type.
        /// </summary>
        
        public void Destroy()
        {

            // Unregisters from the facet and both nodes. Loop and FaceNext links on the halves are
            // left as they are.
            Face.D.Segments.Remove(this);
            N0.Remove(this.S0);
            N1.Remove(this.S1);

        }

        public bool SharesNode(RSegment s2)
        {
            return N0 == s2.N0 || N0 == s2.N1 || N1 == s2.N0 || N1 == s2.N1;
        }

        /// <summary>
        /// Solves for parameter s on this segment and t on s2, both required in [0,1]. Segments
        /// sharing a node or parallel ones (Denom 0) are rejected. Example: this from (0,0) to
        /// (2,0) and s2 from (1,-1) to (1,1) give Denom −4 and s = t = 0.5, so P is the 3D midpoint
        /// of this segment.
        /// </summary>
        public bool Intersects(RSegment s2, out RSNode newn)
        {

            newn = null;

            if (SharesNode(s2)) return false;

            double Denom = s2.LocalAxis.x * LocalAxis.y - LocalAxis.x * s2.LocalAxis.y;
            if (Denom == 0.0) return false;

            double s = (s2.LocalAxis.y * (LocalP0.x - s2.LocalP0.x) - s2.LocalAxis.x * (LocalP0.y - s2.LocalP0.y)) / Denom;
            if (s < 0.0 || s > 1.0) return false;

            double t = (LocalAxis.y * (LocalP0.x - s2.LocalP0.x) - LocalAxis.x * (LocalP0.y - s2.LocalP0.y)) / Denom;
            if (t < 0.0 || t > 1.0) return false;

            CVector P = N0.P + s * (N1.P - N0.P);

            // An existing facet node within 0.001 is reused before a new facet-anchored node is
            // made, so repeated crossings at one point share a node.
            newn = Face.D.FindSegmentNode(P, 0.000001);
            if (newn == null) newn = new RSNode(P,Face);

            // Each original segment stays registered in its facet and nodes with DeadSplit set.
            // The new sub-segments are added beside it.
            Split(newn);
            s2.Split(newn);
            return true;

        }

        /// <summary>
        /// Returns false when nd is already an endpoint. A sub-segment is skipped when its end is
        /// already linked to nd, which keeps duplicate segments from forming.
        /// </summary>
        public bool Split(RSNode nd)
        {

            if (nd == N0 || nd == N1) return false;

            if(!N0.IsConnectedTo(nd)) new RSegment(N0, nd, Face);
            if(!N1.IsConnectedTo(nd)) new RSegment(nd, N1, Face);

            DeadSplit = true;

            return true;
        }

        /// <summary>
        /// Open while either half has not been taken into a loop.
        /// </summary>
        public bool IsOpen { get { return S0.Loop == null || S1.Loop == null; } }

        public RSNode N0 { get { return S0.N0; } }
        public RSNode N1 { get { return S1.N0; } }
        public CVector P0 { get { return S0.N0.P; } }
        public CVector P1 { get { return S1.N0.P; } }
        public CVector Axis { get { return S1.N0.P - S0.N0.P; } }

    }

    public class RHalfSegment
    {

        public RSNode N0;
        public RSegment Segment;
        public RHalfSegment Sister;
        public RSLoop Loop;
        public RHalfSegment FaceNext;

        public RHalfSegment(RSNode _n, RSegment _s)
        {
            Segment = _s;
            N0 = _n;
            N0.Add(this);
        }

        public CVector P0 { get { return N0.P; } }
        public CVector P1 { get { return N1.P; } }
        public CVector Axis { get { return N1.P - N0.P; } }
        public RSNode N1 { get { return Sister.N0; } }



        /// <summary>
        /// Right most rule is being used.
        /// </summary>
        public RHalfSegment FindFaceNext()
        {

            // A lone outgoing half at N1 can only be this one's sister, so at a dead end the walk
            // turns back.
            if (N1.Count == 1) return N1[0];

            RHalfSegment next = null;
            double minangle = double.MaxValue;

            for (int i = 0; i < N1.Count; i++)
            {
                // Otherwise the half leading straight back to N0 is excluded, and the one with the
                // smallest AngleWith wins.
                if (N1[i].N1 != N0)
                {
                    double angle = AngleWith(N1[i]);
                    if (angle < minangle)
                    {
                        minangle = angle;
                        next = N1[i];
                    }
                }
            }

            return next;
            
        }

        /// <summary>
        /// Measures the turn from the reversed direction (N1→N0) to s, counter-clockwise about
        /// N0.Normal, in [0, 2π). With normal +z and this running along +x, going straight gives π,
        /// turning to −y gives π/2 and turning to +y gives 3π/2, so the smallest angle is the
        /// sharpest turn toward −y.
        /// </summary>
        public double AngleWith(RHalfSegment s)
        {

            CVector v0 = N0.P - N1.P;
            CVector v1 = s.N1.P - s.N0.P;

            double c = v0 * v1; //Dot product
            double si = CVector.CrossProduct(v0, v1) * N0.Normal;

            double angle = Math.Atan2(si, c);
            if (angle < 0.0) angle += 2.0 * Math.PI;

            return angle;

        }


    }

    

    public class RSLoop : List<RHalfSegment>
    {

        public List<RHalfSegment> Corners = new List<RHalfSegment>();

        /// <summary>
        /// A half already in some loop is ignored. Otherwise it is appended and the previous last
        /// half's FaceNext is pointed at it.
        /// </summary>
        public new void Add(RHalfSegment s)
        {

            if (s.Loop != null)
                return;

            RHalfSegment Last = null;
            if (Count > 0)
            {
                Last = this[Count - 1];
                Last.FaceNext = s;
            }

            base.Add(s);
            s.Loop = this;

        }

        public void Destroy()
        {

            Corners.Clear();
            foreach (RHalfSegment i in this)
            {
                i.Loop = null;
                i.FaceNext = null;
            }
            Clear();
        }

        public RHalfSegment First { get { if (Count > 0) return this[0]; return null; } }
        public RHalfSegment Last { get { if (Count > 0) return this[Count - 1]; return null; } }

        public bool Close()
        {

            FindCorners();

            if (Last.N1 == First.N0) return true;
            return false;

        }

        public void FindCorners()
        {

            if (Count == 0)
                return;

            Corners.Clear();

            // Closes the FaceNext chain into a cycle, whether or not the geometry closes.
            Last.FaceNext = First;

            if (Count < 3) return;

            foreach (RHalfSegment i in this)
            {

                // A node where more than two halves start is always a corner. Otherwise only turns
                // scored above the threshold count. The threshold exceeds the π of a straight run,
                // so a 3π/2 turn qualifies and straight runs or turns scored below π do not.
                if (i.N1.Count > 2) { Corners.Add(i.FaceNext); continue; }

                double angle = i.AngleWith(i.FaceNext);

                if (angle > 4.39822971502571)
                    Corners.Add(i.FaceNext);

            }

        }
    }

    /// <summary>
    /// Half segments not on the same face but inline.
    /// The end node is the shared one.
    /// </summary>
    public class RSString : LinkedList<RHalfSegment>
    {

        /// <summary>
        /// The seed is flagged and added, then the string grows forward from S0's end and backward
        /// from S1's end. Flags are never cleared here, so segments used by earlier strings stay
        /// excluded.
        /// </summary>
        public void Trace(RSegment s)
        {

            s.Flag = true;
            AddLast(s.S0);

            RHalfSegment rs = s.S0;
            // The direction is recomputed from each newly added half, so gradual bends can be
            // followed.
            while (rs != null)
                rs = Trace(rs, rs.Axis.Normalized);

            rs = s.S1;
            while (rs != null)
                rs = TraceBack(rs, rs.Axis.Normalized);

        }

        private RHalfSegment FindNext(RSNode n, CVector dir)
        {

            // Picks the unflagged outgoing half best aligned with dir, and only if the cosine
            // exceeds 0.7. For dir=(1,0,0), a direction of (0.8,0.6,0) is accepted and (0.6,0.8,0)
            // is not.
            double maxdot = double.MinValue;
            RHalfSegment next = null;

            foreach (RHalfSegment i in n)
            {

                if (i.Segment.Flag) continue;

                double dot = i.Axis.Normalized * dir;
                if (dot > maxdot && dot > 0.7)
                {
                    maxdot = dot;
                    next = i;
                }

            }

            return next;

        }

        private RHalfSegment Trace(RHalfSegment s, CVector dir)
        {

            RHalfSegment next = FindNext(s.N1, dir);
            if (next != null)
            {
                next.Segment.Flag = true;
                AddLast(next);
            }

            return next;

        }

        private RHalfSegment TraceBack(RHalfSegment s, CVector dir)
        {

            RHalfSegment next = FindNext(s.N1, dir);
            if (next != null)
            {
                next.Segment.Flag = true;
                // The sister is pushed to the front so that every half in the list points in the
                // seed's S0 direction.
                AddFirst(next.Sister);
            }

            return next;

        }

    }

}
