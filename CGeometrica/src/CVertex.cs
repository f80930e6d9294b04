using System.Collections.Generic;

namespace CGeometrica
{
    /// <summary>
    /// Vértice de una malla: posición, normal, coordenadas de textura e índice en la malla
    /// </summary>
    public class CVertex
    {
        /// <summary>
        /// posición
        /// </summary>
        public CVector P;
        /// <summary>
        /// normal
        /// </summary>
        public CVector N;
        /// <summary>
        /// índice del vértice en la lista V de su malla
        /// </summary>
        public int Id;

        private List<CVector> mT = new List<CVector>();

        public CVertex(CVector _p, CVector _n)
        {
            P = _p;
            N = _n;
        }

        /// <summary>
        /// número de juegos de coordenadas de textura
        /// </summary>
        public int TCoords
        {
            get
            {
                return mT.Count;
            }
        }

        /// <summary>
        /// juego i de coordenadas de textura; un vértice sin ese juego da (0,0,0)
        /// </summary>
        public CVector T(int i)
        {
            if (i < mT.Count) return mT[i];
            return CVector.Origin;
        }

        /// <summary>
        /// añade un juego de coordenadas de textura
        /// </summary>
        public void AddT(CVector _t)
        {
            mT.Add(_t);
        }
    }
}
