namespace CGeometrica
{
    /// <summary>
    /// Caja alineada con los ejes, definida por sus esquinas mínima y máxima
    /// </summary>
    public class CBBox
    {
        public CVector Min;
        public CVector Max;

        public CBBox()
        {
        }

        public CBBox(CVector _min, CVector _max)
        {
            Min = _min;
            Max = _max;
        }

        /// <summary>
        /// vector de la esquina mínima a la máxima
        /// </summary>
        public CVector Diagonal
        {
            get
            {
                return Max - Min;
            }
        }

        /// <summary>
        /// agranda la caja por cada lado en los márgenes dados
        /// </summary>
        public void Expand(double _dx, double _dy, double _dz)
        {
            Min.Add(-_dx, -_dy, -_dz);
            Max.Add(_dx, _dy, _dz);
        }

        /// <summary>
        /// verdadero si el punto está dentro de la caja o en su borde
        /// </summary>
        public bool Contains(CVector p)
        {
            return p.x >= Min.x && p.x <= Max.x &&
                p.y >= Min.y && p.y <= Max.y &&
                p.z >= Min.z && p.z <= Max.z;
        }
    }
}
