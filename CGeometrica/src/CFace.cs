namespace CGeometrica
{
    /// <summary>
    /// Cara triangular de una malla; el orden de los vértices V[0], V[1], V[2] da la orientación
    /// </summary>
    public class CFace
    {
        public CVertex[] V = new CVertex[3];

        public CFace(CVertex _v0, CVertex _v1, CVertex _v2)
        {
            V[0] = _v0;
            V[1] = _v1;
            V[2] = _v2;
        }

        public CVector P0 { get { return V[0].P; } }
        public CVector P1 { get { return V[1].P; } }
        public CVector P2 { get { return V[2].P; } }

        /// <summary>
        /// normal sin normalizar: su módulo es el doble del área del triángulo
        /// </summary>
        public CVector Normal
        {
            get
            {
                return CVector.CrossProduct(V[1].P - V[0].P, V[2].P - V[0].P);
            }
        }
    }
}
