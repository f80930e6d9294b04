namespace SyneRia
{
    // Bases of the data that C_Mesh carries on each vertex, edge, facet and half-edge (the D
    // member); the derived classes (RVertex, REdge, RFacet, RHalfEdge) hold the data themselves.

    public class CVertexBase
    {
        public CVertexBase() { }
    }

    public class CEdgeBase
    {
        public CEdgeBase() { }
    }

    public class CFacetBase
    {
        public CFacetBase() { }
    }

    public class CHalfEdgeBase
    {
        public CHalfEdgeBase() { }
    }
}
