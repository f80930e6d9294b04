namespace CGeometrica
{
    /// <summary>
    /// Valor de un campo vectorial muestreado en una rejilla, que sabe interpolarse dentro de una celda
    /// </summary>
    public interface IVectorField<T>
    {
        /// <summary>
        /// asigna la interpolación trilineal de los 8 vértices de una celda, dados con x variando más
        /// rápido, después y, después z; fx, fy, fz son las coordenadas 0..1 dentro de la celda
        /// </summary>
        void TrilinearInterpolation(T v000, T v100, T v010, T v110, T v001, T v101, T v011, T v111, double fx, double fy, double fz);
    }
}
