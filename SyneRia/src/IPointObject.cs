/*
 * Declares what implementers must expose: a read-only point and its components by index.
 */
using CGeometrica;


namespace SyneRia
{
    public interface IPointObject
    {
        CVector thePoint
        {
            get;
        }
        double XYZ(int i); // El iesimo componente.
    }
}
