/*
 * Holds the conversion factors between inches and meters.
 */
namespace MonolithLib
{
    public class MLUnits
    {
        public const double INCHES2M = 0.0254;
        public const double M2INCHES = 1.0 / INCHES2M;
    }
}
