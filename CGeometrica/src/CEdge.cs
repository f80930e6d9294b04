/*
 * Stores two CVertex references, v0 and v1, as one edge.
 */
namespace CGeometrica
{
    public class CEdge
    {
        public CVertex v0,v1;

        /// <summary>
        /// Keeps both arguments as given, with no null or equality check.
        /// </summary>
        public CEdge(CVertex _v0, CVertex _v1)
        {
            v0=_v0;
            v1=_v1;
        }
    }
}
