namespace SyneRia
{
    /// <summary>
    /// Common base of the finite elements (beams, cubes, plates, shells), next to StatNodeBasis for
    /// the nodes; each element gives its own CentrePoint.
    /// </summary>
    public abstract class StatElementBasis : StatBasis
    {

    }
}
